/*
 * Three linked records: a GiftCard owns a Movimenti list of GiftCard_Mov, and each GiftCard_Mov
 * owns a TipoPagamento list of GiftCard_Pag. No constructor creates these lists, so both stay null
 * until assigned, and callers must check before iterating. Each child also has an integer field,
 * ID_Testata or ID_Mov, that nothing here sets or relates to a parent ID.
 */
using System;
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    public class GiftCard:Common.Business.EntityBase
    {
        public int ID { get; set; }
        public TipoVoucher TipoVoucher { get; set; }
        public long NumCard { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string PIN { get; set; }
        public string Stato { get; set; }
        public string Gift_ID { get; set; }
        public string EmailPIN { get; set; }
        public string Descrizione { get; set; }
        public DateTime DataEmissione { get; set; }
        public string magazzino { get; set; }
        public string TipoGiftCard { get; set; }
        public string isDiscCard { get; set; }
        public DateTime DataScadenza { get; set; }
        public List<GiftCard_Mov> Movimenti { get; set; }
    }

    public class GiftCard_Mov : Common.Business.EntityBase
    {
        public int ID { get; set; }
        public int ID_Testata { get; set; }
        public decimal Importo { get; set; }
        public string Note { get; set; }
        public string CassCode { get; set; }
        public string CassName { get; set; }
        public DateTime Data { get; set; }
        public string TipoUtilizzo { get; set; }
        public string UID_Utilizzo { get; set; }
        /// <summary>
        /// AGGCONT is a plain int with no range enforced here.
        /// </summary>
        public int AGGCONT { get; set; }
        public string Magazzino { get; set; }
        public string UID { get; set; }
        public List<GiftCard_Pag> TipoPagamento { get; set; }
    }

    public class GiftCard_Pag : Common.Business.EntityBase
    {
        public int ID { get; set; }
        public int ID_Mov { get; set; }
        public string CODPAG { get; set; }
        public decimal Importo { get; set; }
        public int NumCassa { get; set; }
        public string CodDivisa { get; set; }
        /// <summary>
        /// Nothing here derives ImportoInDivisa from Importo and CambioInDivisa; the three are set
        /// independently, so keeping them consistent is up to the caller.
        /// </summary>
        public decimal CambioInDivisa { get; set; }
        public decimal ImportoInDivisa { get; set; }
        public DateTime Data { get; set; }
        public string Magazzino { get; set; }
    }
}
