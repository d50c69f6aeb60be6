/*
 * A serializable set of six Sconto values for a CardCode, tagged with the ScontiFrom source they
 * came from.
 */
using System;

namespace BelvaTro.BusinessObjects
{
    [Serializable]
    public class BpS1
    {
        /// <summary>
        /// No member has the value 0, so default(ScontiFrom) is not a named member.
        /// </summary>
        public enum ScontiFrom
        {
            ScontiDalBrand = 1,
            ScontiPersonalizzati = 2,
            ScontiDaListino = 3
        }

        /// <summary>
        /// Sets CardCode to "" and ScontiImpostati to ScontiPersonalizzati, so a new instance never
        /// carries the unnamed 0 enum value.
        /// </summary>
        public BpS1()
        {
            CardCode = "";
            Sconto1 = 0;
            Sconto2 = 0;
            Sconto3 = 0;
            Sconto4 = 0;
            Sconto5 = 0;
            Sconto6 = 0;
            ScontiImpostati = ScontiFrom.ScontiPersonalizzati;
        }
        public string CardCode { get; set; }
        public decimal Sconto1 { get; set; }
        public decimal Sconto2 { get; set; }
        public decimal Sconto3 { get; set; }
        public decimal Sconto4 { get; set; }
        public decimal Sconto5 { get; set; }
        public decimal Sconto6 { get; set; }
        public ScontiFrom ScontiImpostati { get; set; }
    }
}
