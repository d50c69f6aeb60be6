/*
 * A gift card list row with a field-by-field Clone. All eleven properties are numbers, dates or
 * strings, so the copy shares no changeable state with its source.
 */
using System;

namespace BelvaTro.BusinessObjects
{
    public class ElencoGiftCard : Common.Business.EntityBase,ICloneable
    {
        public int ID { get; set; }
        public long NumCard { get; set; }
        public string Descrizione { get; set; }
        public DateTime DataEmissione { get; set; }
        public decimal Residuo { get; set; }
        public decimal Importo { get; set; }
        public string TipoGiftCard { get; set; }
        public string Magazzino { get; set; }
        public string Cliente { get; set; }
        public string isDiscCard { get; set; }
        public DateTime DataScadenza { get; set; }

        /// <summary>
        /// Builds a new instance and assigns each of the eleven properties by hand. A property
        /// added to the class later is left at its default in the clone unless a line is added
        /// here.
        /// </summary>
        public object Clone()
        {
            ElencoGiftCard e = new ElencoGiftCard();

            e.ID= ID;
            e.NumCard = NumCard;
            e.Descrizione= Descrizione;
            e.DataEmissione= DataEmissione;
            e.Residuo= Residuo;
            e.Importo= Importo;
            e.TipoGiftCard = TipoGiftCard;
            e.Magazzino= Magazzino;
            e.Cliente= Cliente;
            e.isDiscCard= isDiscCard;
            e.DataScadenza= DataScadenza;
            return e;
        }
    }
}
