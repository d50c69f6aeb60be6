using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace BelvaTro.Common.Data
{
    /// <summary>
    /// Sorgente di un elemento dello zip letto da uno stream in memoria.
    /// </summary>
    public class StaticSource : IStaticDataSource
    {
        private readonly MemoryStream stream;

        public StaticSource(MemoryStream ms)
        {
            stream = ms;
        }

        public Stream GetSource()
        {
            return stream;
        }
    }
}
