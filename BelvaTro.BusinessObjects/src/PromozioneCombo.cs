/*
 * One combination entry of a promotion, tied to it by CodPromo and Numero, with an item filter, an
 * article count and a quantity.
 */
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class PromozioneCombo : EntityBase
    {
        public PromozioneCombo()
        {
            // FiltroCombo starts non-null, Quantity at 1 and NumArticoli at 0, while FiltroByte
            // stays null.
            this.FiltroCombo = new Filtro();
            this.Quantity = 1;
            this.NumArticoli = 0;
        }

        public int ID { get; set; }

        public string CodPromo { get; set; }

        public string Numero { get; set; }

        public Filtro FiltroCombo { get; set; }

        public byte[] FiltroByte { get; set; }

        public int NumArticoli { get; set; }

        public int Quantity { get; set; }
    }
}
