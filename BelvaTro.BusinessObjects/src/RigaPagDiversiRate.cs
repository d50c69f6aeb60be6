/*
 * Stores one line pairing a CodPag with an Importo, a CodDiv and a CamDiv, plus NumCas and CodMag,
 * as plain auto-properties.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class RigaPagDiversiRate : EntityBase
    {
        public Int32 ID_RIGA { get; set; }

        public Int32 ID_LOCALE { get; set; }
        public string CodPag { get; set; }
        public decimal Importo { get; set; }
        public int NumCas { get; set; }
        public string CodDiv { get; set; }
        public decimal CamDiv { get; set; }
        public string CodMag { get; set; }
    }
}
