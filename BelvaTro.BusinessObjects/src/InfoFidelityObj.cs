/*
 * Serializable entity with one DateTime and eight decimal amounts, and no logic or defaults. Unset
 * amounts read as 0, and DataScadenza reads as DateTime.MinValue.
 */
using System;

namespace BelvaTro.BusinessObjects
{
    [Serializable]
    public class InfoFidelityObj : Common.Business.EntityBase
    {
        public DateTime DataScadenza { get; set; }
        public decimal ValoreAttuale { get; set; }
        public decimal ScontoAttuale { get; set; }
        public decimal ScontoNuovo { get; set; }
        public decimal ScontoProssimo { get; set; }
        public decimal ValBuono { get; set; }
        public decimal Residuo { get; set; }
        public decimal ValoreMaxBuono { get; set; }
        public decimal ValoreVendita { get; set; }
    }
}
