/*
 * A discount card definition with code, name, spending limit, discount, Durata and Validita modes,
 * barcode, sales points and an associated card number. The constructor starts it with Attivo "N",
 * zero limit and discount, Durata AdEsaurimentoLimiteSpesa and Validita PrimoUtilizzo.
 * PuntiVendita stays null, while NumCardAssociato and ValSpesaRaggiunta stay 0. The class is
 * marked Serializable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using BelvaTro.Common.Business;


namespace BelvaTro.BusinessObjects
{
    [Serializable]
    public class TesseraSconto : EntityBase
    {

		public TesseraSconto()
		{
			Codice = "";
			Nome = "";
            Data = DateTime.Now.Date;
			Attivo = "N";
			LimiteSpesa = 0;
			Sconto = 0;
			Durata = TypePeriodicitaDurata.AdEsaurimentoLimiteSpesa;
            Validita = TypeInizioValidita.PrimoUtilizzo;
            Barcode = "";
            DatiObbligatori = "N";
            NrPuntiVendita = 0;
		}

		public string Codice { get; set; } 
		public string Nome { get; set; } 
		public string Attivo { get; set; }
		public decimal LimiteSpesa { get; set; }
		public decimal Sconto { get; set; }
		public TypePeriodicitaDurata Durata { get; set; }
        public TypeInizioValidita Validita { get; set; }
		public DateTime Data { get; set; }
        public byte[] PuntiVendita { get; set; }
		public string Barcode { get; set; }
		public string DatiObbligatori { get; set; }
		public long NumCardAssociato { get; set; }
		//conteggi a display
		public int NrPuntiVendita { get; set; }
        public decimal ValSpesaRaggiunta { get; set; }
    }
}
