/*
 * A flat gift card movement row keyed by a long NumCard, with no nested payment list, unlike
 * GiftCard_Mov. Every value is set directly, with no defaults.
 */
using System;

namespace BelvaTro.BusinessObjects
{
    public class MovimentoGiftCard : Common.Business.EntityBase
    {
        public int ID { get; set; }
        public long NumCard { get; set; }
        public string Descrizione { get; set; }
        public DateTime Data { get; set; }
        public decimal Importo { get; set; }
        public string Note { get; set; }
        public string Magazzino { get; set; }
        public string CassCode { get; set; }
        public string CassName { get; set; }
        public string UID { get; set; }
    }
}
