/*
 * Builds the shared BLManager singleton once and checks that GetBusinessManager returns the
 * subclass from the custom assembly when one exists and the base type otherwise. Other test
 * classes also obtain the manager through Manager.
 */
using System.IO;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.BusinessIntelligence;
using BelvaTro.Common.Business;
using Xunit;

namespace BelvaTro.Tests
{
    public class BLManagerTests
    {
        /// <summary>
        /// This lock serializes the check-and-initialize sequence, so parallel callers cannot
        /// initialize the singleton twice.
        /// </summary>
        private static readonly object inizializzazione = new object();

        /// <summary>
        /// BLManager come lo inizializza il server: base 003 e 008, personalizzazione 004 (file accanto ai test).
        /// </summary>
        internal static BLManager Manager()
        {
            lock (inizializzazione)
            {
                BLManager bl = BLManager.GetInstance();
                // The Inizialized check lets every later call return the existing manager. The
                // custom assembly is registered before Initialize loads the base assemblies.
                if (!bl.Inizialized)
                {
                    string dir = Path.GetDirectoryName(typeof(BLManagerTests).Assembly.Location);
                    bl.SetCustomAssembly(Path.Combine(dir, "BelvaTro.BusinessLayer.prileBex.dll"));
                    bl.Initialize(new[] { Path.Combine(dir, "BelvaTro.BusinessLayer.dll"), Path.Combine(dir, "BelvaTro.BusinessLayer.Server.dll") }, "BelvaTro.Tests", "");
                }
                return bl;
            }
        }

        [Fact]
        public void LaClasseDelClienteVinceSullaBase()
        {
            ReportGiacenza report = Manager().GetBusinessManager<ReportGiacenza>();
            Assert.Equal("ReportGiacenzamineZo", report.GetType().Name);

            ArticoliBL articoli = Manager().GetBusinessManager<ArticoliBL>();
            Assert.Equal("ArticoliBLmineZo", articoli.GetType().Name);

            TaglieBL taglie = Manager().GetBusinessManager<TaglieBL>();
            // TaglieBL has no override in the custom assembly, so the base type is returned
            // unchanged.
            Assert.Equal(typeof(TaglieBL), taglie.GetType());
        }
    }
}
