using System;
using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Issued voucher; the Importo here is the credit value the customer can spend.
    /// </summary>
    public class BuonoPromozione : EntityBase
    {
        ///<summary>
        /// PK
        /// </summary>
        public int ID { get; set; }

        ///<summary>
        /// Info riferimento a OCPR
        /// </summary>
        public String BarCode { get; set; }

        ///<summary>
        /// Valore CREDITOR buono
        /// </summary>
        public decimal Importo { get; set; }

        ///<summary>
        /// Data Generazione
        /// </summary>
        public DateTime DataEmissione { get; set; }

        ///<summary>
        /// ID_Locale generazione sul pos
        /// </summary>
        public int Id_locale_Emissione { get; set; }

        ///<summary>
        /// Magazzino Emissione
        /// </summary>
        public String Mag_Emissione { get; set; }

        ///<summary>
        /// Da data
        /// </summary>
        public DateTime UtilizzabileDa { get; set; }

        ///<summary>
        /// A Data
        /// </summary>
        public DateTime UtilizzabileA { get; set; }

        ///<summary>
        /// Num card x cui vale il buono
        /// </summary>
        public Int64 NumCard { get; set; }

        ///<summary>
        /// Stato buono (A attivo, U utilizzato)
        /// </summary>
        public String Stato { get; set; }

        ///<summary>
        /// Codice della promozione
        /// </summary>
        public String CodPromo { get; set; }

        ///<summary>
        /// Articolo Credito di BelvaTro
        /// </summary>
        public String ItemCodeUtilizzoBuono { get; set; }

        ///<summary>
        ///  Valore minimo SCONTRINO x utilizzare il buono
        /// </summary>
        public decimal ValMinimoScontrApplicazione { get; set; }

        ///<summary>
        ///  Se Y il buono non vale su articoli IN promozione
        /// </summary>
        public Boolean ApplicaSoloSuArtNonPromo { get; set; }

        ///<summary>
        /// TipoPromo
        /// </summary>
        public String TipoPromo { get; set; }
        /// <summary>
        /// Not initialised; null means no list was loaded.
        /// </summary>
        public List<String> ArticoliPremio { get; set; }
    }
    /// <summary>
    /// Unlike BuonoPromozione, ApplicaSoloSuArtNonPromo here is a Y/N string, not a bool, so
    /// mapping between them needs a conversion.
    /// </summary>
    public class BuonoPromozioneDetail : EntityBase
    {
        ///<summary>
        /// ID riga buono per id di tipo sconto 
        /// </summary>
        public int ID { get; set; }
        ///<summary>
        /// Id Riferimento per Tipo sconto (3)
        /// </summary>
        public int ID_T { get; set; }
        public decimal Importo { get; set; }
        public int Id_locale_Emissione { get; set; }
        public decimal ValMinimoScontrApplicazione { get; set; }
		public String ApplicaSoloSuArtNonPromo { get; set; }
    }
}
