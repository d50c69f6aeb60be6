/*
 * Data holder for a numbering series: document type, series code, the current number as a 32-bit
 * int, prefix and suffix, a date range and a default flag; unset dates stay DateTime.MinValue.
 */
using System;

namespace BelvaTro.BusinessObjects
{
    public class Numeratore : BelvaTro.Common.Business.EntityBase
    {

        public string DocTip { get; set; }
        public string CodNum { get; set; }
        public Int32 Numer { get; set; }
        public DateTime DatNum { get; set; }
        public string PreNum { get; set; }
        public string SufNum { get; set; }
        public string NotNm { get; set; }
        public DateTime DataInNm { get; set; }
        public DateTime DataFinNm { get; set; }
        public bool DefaultNm { get; set; }

    }
}
