/*
 * Holds the totals of one closing row: counts of receipts and documents, takings by payment type,
 * cash and safe balances, a bank deposit, a note and a list of Corrispettivi. Equals decides
 * sameness on thirteen decimal totals only.
 */
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Classe ChiusuraGiornataEstesaNewRow
    /// </summary>
    public class ChiusuraGiornataEstesaNewRow
    {
        public int NumeroScontrini { get; set; }
        public decimal TotCorrispettivi { get; set; }
        public decimal TotCorrispettiviRT { get; set; }
        public decimal CorrispettiviEmerg { get; set; }
        public decimal Contanti { get; set; }
        public decimal Bancomat { get; set; }
        public decimal CartaCred { get; set; }
        public decimal ACredito { get; set; }
        public decimal Voucher { get; set; }
        public decimal Assegni { get; set; }
        public decimal Ticket { get; set; }
        public decimal Altro { get; set; }
        public decimal FondoCassaFinale { get; set; }
        public decimal Cassaforte { get; set; }
        public int NumeroTaxFree { get; set; }
        public int NumeroFatture { get; set; }
        public int NumeroNoteCredito { get; set; }
        public decimal VersamentoBanca { get; set; }
        /// <summary>
        /// AuthNote starts as an empty string, unlike the other reference members.
        /// </summary>
        public string AuthNote { get; set; } = string.Empty;
        /// <summary>
        /// CorrispettivoDetail has no initialiser and stays null until assigned.
        /// </summary>
        public List<Corrispettivi> CorrispettivoDetail { get; set; }

        /// <summary>
        /// The counts (NumeroScontrini, NumeroTaxFree, NumeroFatture, NumeroNoteCredito),
        /// VersamentoBanca, AuthNote and CorrispettivoDetail do not take part, so rows that differ
        /// only in those fields compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ChiusuraGiornataEstesaNewRow rowComparer = obj as ChiusuraGiornataEstesaNewRow;
            // The cast with as returns null for null or for an object of another type, so both
            // cases return false, while a derived instance passes the cast.
            if (rowComparer == null)
                return false;
            // Decimal != compares numeric value, not scale, so Contanti 10.0m and 10.00m count as
            // equal.
            if (
                this.Contanti != rowComparer.Contanti ||
                this.Bancomat != rowComparer.Bancomat ||
                this.ACredito != rowComparer.ACredito ||
                this.CartaCred != rowComparer.CartaCred ||
                this.Altro != rowComparer.Altro ||
                this.Voucher != rowComparer.Voucher ||
                this.Assegni != rowComparer.Assegni ||
                this.Ticket != rowComparer.Ticket ||
                this.Cassaforte != rowComparer.Cassaforte ||
                this.FondoCassaFinale != rowComparer.FondoCassaFinale ||
                this.TotCorrispettivi != rowComparer.TotCorrispettivi ||
                this.TotCorrispettiviRT != rowComparer.TotCorrispettiviRT ||
                this.CorrispettiviEmerg != rowComparer.CorrispettiviEmerg)
                return false;
            return true;
        }
    }
}
