/*
 * Holds one prima nota line as auto-properties on EntityBase. Credit and Debit are separate
 * decimals, and nothing here forces only one to be non-zero or balances the lines.
 */
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Rappresenta una riga della prima nota.
    /// </summary>
    public class RigaPrimaNota : EntityBase
    {
        #region Proprietà
        public string AcctCode { get; set; }
        public decimal Credit { get; set; }
        public decimal Debit { get; set; }
        public string VatGroup { get; set; }
        public string ShortName { get; set; }
        public string Descrizione { get; set; }
        public decimal BaseSum { get; set; }
        public int Ordine { get; set; }
        public string CentroDiCosto { get; set; }
        #endregion
    }
}
