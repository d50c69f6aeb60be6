/*
 * Holds one row linking CodTag, CodNaz and IndTag to a Misura, as plain auto-properties.
 */
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class RigaTagliaUniversale : EntityBase
    {
        public string CodTag { get; set; }
        public string CodNaz { get; set; }
        public int IndTag { get; set; }
        public string Misura { get; set; }
    }
}
