using System;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Classe contenente i campi utente di una sezione Fedeltà
    /// </summary>
    public class FidelityCardInfoFP
    {
        /// <summary>
        /// Local identifier of the movement.
        /// </summary>
        public long IdLocale { get; set; }
        public string TipoMov { get; set; }
        public decimal Punti { get; set; }
        public decimal Valore { get; set; }
        public Vendita Vendita { get; set; }
        public string Barcode { get; set; }
        /// <summary>
        /// Not nullable; a movement with no expiry holds DateTime.MinValue.
        /// </summary>
        public DateTime FineValidita { get; set; }
    }
}
