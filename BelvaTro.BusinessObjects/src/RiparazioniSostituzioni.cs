/*
 * Repair or replacement document. The header holds return warehouse, dates, series and number,
 * destination address, reason code and transport fields, plus a list of
 * RiparazioniSostituzioni_Righe rows. Each row carries item, attributes, quantity, price,
 * destination warehouse and base-document links. The header constructor gives every string an
 * empty value and sets dates to today and Stato to "O". Rows have no constructor, so their strings
 * are null and their numbers zero until set.
 */
using BelvaTro.Common.Business;
using System;
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    public class RiparazioniSostituzioni : EntityBase
    {
        public RiparazioniSostituzioni()
        {
            this.MagazReso = "";
            // Both dates start at today's date with no time part.
            this.DocDate = DateTime.Today.Date;
            this.TaxDate = DateTime.Today.Date;
            this.Numero = 0;
            this.IsFattProForma = "N";
            // This starts at -1, while DocEntry and Serie are left at 0.
            this.DocEntryCreato = -1;
            this.Stato = "O"; //O=aperto C=chiuso
            // This is the same "-1" string default that SAPDocument uses for ShipToCode and
            // PayToCode.
            this.ShipToCode = "-1";
            StreetS = "";
            StateS = "";
            CityS = "";
            StreetNoS = "";
            CountryS = "";
            CountyS = "";
            ZipCodeS = "";
            this.Causale = "";
            this.CausaleDes = "";
            this.U_PELBEVO_FORN_RESO = "";
            this.U_PELBEVO_NATURAIMBAL = "";
            this.U_PELBEVO_PESO = 0;
            this.U_PELBEVO_COLLI = 0;
            this.U_PELBEVO_NOTE_MERCE = "";
            this.U_PELBEVO_PORTO = "";
            this.U_PELBEVO_CURATRASP = "";
            this.U_PELBEVO_VETTORE = "";
            this.U_PELBEVO_AUTORIZ = "";
            this.U_PELBEVO_IMP_ASSICUR = 0;
            this.NumAtCard = "";

            // The header is never created with a null Righe, so rows can be added right away.
            this.Righe = new List<RiparazioniSostituzioni_Righe>();
        }

        public int DocEntry { get; set; }
        public int DocEntryCreato { get; set; }
        public string MagazReso { get; set; }
        public int Serie { get; set; }
        public int Numero { get; set; }
        public string IsFattProForma { get; set; }
        public string Stato { get; set; }
        public DateTime DocDate { get; set; }
        public DateTime TaxDate { get; set; }
        public string ShipToCode { get; set; }
        public string StreetS { get; set; }
        public string CityS { get; set; }
        public string ZipCodeS { get; set; }
        public string CountyS { get; set; }
        public string StateS { get; set; }
        public string CountryS { get; set; }
        public string StreetNoS { get; set; }
        public string Causale { get; set; }
        public string CausaleDes { get; set; }
        public string U_PELBEVO_FORN_RESO { get; set; }
        public string U_PELBEVO_VETTORE { get; set; }
        public decimal U_PELBEVO_PESO { get; set; }
        public decimal U_PELBEVO_COLLI { get; set; }
        public string U_PELBEVO_PORTO { get; set; }
        public string U_PELBEVO_CURATRASP { get; set; }
        public string U_PELBEVO_NATURAIMBAL { get; set; }
        public string U_PELBEVO_NOTE_MERCE { get; set; }
        public string U_PELBEVO_AUTORIZ { get; set; }
        public decimal U_PELBEVO_IMP_ASSICUR { get; set; }
        //habtm righe
        public List<RiparazioniSostituzioni_Righe> Righe { get; set; }
        public string NumAtCard { get; set; }
    }

    public class RiparazioniSostituzioni_Righe : EntityBase
    {
        public int DocEntry { get; set; }
        public int LineNum { get; set; }
        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public string Referenza { get; set; }
        public string Colore { get; set; }
        public string Variante { get; set; }
        public string CampAcqu { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public int IndTag { get; set; }
        public string MagDest { get; set; }
        public int ID_PELBEVO_RIPARAZIONI { get; set; }
        /// <summary>
        /// Both default to 0 because this class has no constructor, unlike SAPDocumentRow, whose
        /// base links start at -1.
        /// </summary>
        public int DocEntryBase { get; set; }
        public int LineNumBase { get; set; }
    }
}
