/*
 * One tier of a promotion with several vouchers, keyed by CodPromo and Numero, carrying three
 * decimal values.
 */
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class PromozioneMultiBuono : EntityBase
    {
        public PromozioneMultiBuono()
        {
            // Zero is already the default for decimals, so these lines change nothing you can see.
            // ApplicaSoloSuArtNonPromo is a string here and stays null, unlike the Boolean of the
            // same name in BuonoPromozione.
            this.ValMinSco = decimal.Zero;
            this.PercBuono = decimal.Zero;
            this.ValBuono = decimal.Zero;
        }

        public int ID { get; set; }

        public string CodPromo { get; set; }

        public string Numero { get; set; }

        public decimal ValMinSco { get; set; }

        public decimal PercBuono { get; set; }

        public decimal ValBuono { get; set; }

        public string ApplicaSoloSuArtNonPromo { get; set; }
    }
}
