/*
 * Document header and row classes. The header holds numbering, business partner, dates, currency,
 * totals, payment, shipping and billing addresses and transport fields, plus a list of
 * SAPDocumentRow lines. Both constructors replace nulls with empty strings and use -1 as the
 * starting value for address codes, salesperson, payment group and the base-document links on
 * rows, while header dates start at today. Header Clone copies a chosen set of header fields, then
 * clones each row through SAPDocumentRow.Clone in order, so the copy owns separate row objects.
 * Any field that either Clone does not assign comes back at its constructor default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class SAPDocument : EntityBase, ICloneable
    {
        public int Series { get; set; }
        public string U_MOV_NUM_DOC { get; set; }
        public int DocEntry { get; set; }
        public int DocNum { get; set; }
        public string CardCode { get; set; }
        public string CardName { get; set; }
        public string LicTradNum { get; set; }
        public string ObjType { get; set; }
        public string NumAtCard { get; set; }
        public DateTime DocDueDate { get; set; }
        public DateTime DocDate { get; set; }
        public DateTime TaxDate { get; set; }
        public DateTime DataIn { get; set; }
        public string Comments { get; set; }
        public string DocCurrency { get; set; }
        public double DocRate { get; set; }
        public string ShipToCode { get; set; }
        public string PayToCode { get; set; }
        public string CampAcq { get; set; }
        public string Brand { get; set; }
        public string Causale { get; set; }
        public string WhsCode { get; set; }
        public string TipoFornitura { get; set; }
        public string IsVenditaDettaglio { get; set; }
        public double DocTotal { get; set; }
        public double DiscountPercent { get; set; }
        public string CodeDlvry { get; set; }
        public int SlpCode { get; set; }
        public string PaymentMethod { get; set; }
        public int PaymentGroupCode { get; set; }
        public string StreetS { get; set; }//strada spedizione
        public string CityS { get; set; }//comune spedizione
        public string ZipCodeS { get; set; }//- Cap 
        public string CountyS { get; set; }//provincia spedizione
        public string StateS { get; set; }//regione spedizione
        public string CountryS { get; set; }//codice nazione
        public string StreetNoS { get; set; }//civico spedizione
        public string StreetB { get; set; }//strada fattura
        public string CityB { get; set; }//comune fattura
        public string ZipCodeB { get; set; }//cap fattura
        public string CountyB { get; set; }//provincia fattura
        public string StateB { get; set; }//regione fattura
        public string CountryB { get; set; }//codice nazione
        public string StreetNoB { get; set; }//civico fatturazione
        public string U_PELBEVO_VETTORE { get; set; }
        /// <summary>
        /// These transport numbers are double here, while RiparazioniSostituzioni declares the
        /// same-named fields as decimal. Moving values between the two needs an explicit
        /// conversion.
        /// </summary>
        public double U_PELBEVO_PESO { get; set; }
        public double U_PELBEVO_PESONETTO { get; set; }
        public double U_PELBEVO_COLLI { get; set; }
        public string U_PELBEVO_PORTO { get; set; }
        public string U_PELBEVO_CURATRASP { get; set; }
        public string U_PELBEVO_NATURAIMBAL { get; set; }
        public string U_PELBEVO_NOTE_MERCE { get; set; }
        public string U_PELBEVO_AUTORIZ { get; set; }
        public double U_PELBEVO_IMP_ASSICUR { get; set; }

        /// <summary>
        /// Clone iterates over this list, and the constructor ensures it is never null on a new
        /// document.
        /// </summary>
        public List<SAPDocumentRow> RigheDocumento { get; set; }

        /// <summary>
        /// Every header string except CardName and LicTradNum starts empty, so code reading the
        /// others needs no null check.
        /// </summary>
        public SAPDocument()
        {
            Series = 0;
            DocEntry = 0;
            DocNum = 0;
            CardCode = "";
            ObjType = "";
            NumAtCard = "";
            // All four dates start at today's local date at midnight.
            DocDate = DateTime.Now.Date;
            DocDueDate = DateTime.Now.Date;
            TaxDate = DateTime.Now.Date;
            DataIn = DateTime.Now.Date;
            Comments = "";
            DocCurrency = "";
            DocRate = 0;
            // Both address codes start as the string "-1", and SlpCode and PaymentGroupCode as the
            // number -1. DocTotal and DiscountPercent stay 0.
            ShipToCode = "-1";
            PayToCode = "-1";
            CampAcq = "";
            Brand = "";
            Causale = "";
            WhsCode = "";
            CodeDlvry = "";
            TipoFornitura = "";
            IsVenditaDettaglio = "N";
            SlpCode = -1;
            PaymentMethod = "";
            PaymentGroupCode = -1;
            StreetS = "";//strada spedizione
            StateS = "";//regione spedizione
            CityS = "";//comune spedizione
            StreetNoS = "";//civico spedizione
            CountryS = "";//codice nazione
            CountyS = "";//provincia spedizione
            ZipCodeS = "";//- Cap 
            StreetB = "";//strada fattura
            StateB = "";//regione fattura
            CityB = "";//comune fattura
            StreetNoB = "";//civico fatturazione
            CountryB = "";//codice nazione
            CountyB = "";//provincia fattura
            ZipCodeB = "";//cap fattura
            U_PELBEVO_NATURAIMBAL = "";
            U_PELBEVO_PESO = 0;
            U_PELBEVO_PESONETTO = 0;
            U_PELBEVO_COLLI = 0;
            U_PELBEVO_NOTE_MERCE = "";
            U_PELBEVO_PORTO = "";
            U_PELBEVO_CURATRASP = "";
            U_PELBEVO_VETTORE = "";
            U_PELBEVO_AUTORIZ = "";
            U_PELBEVO_IMP_ASSICUR = 0;
            U_MOV_NUM_DOC = "";
			RigheDocumento = new List<SAPDocumentRow>();
        }

        public object Clone()
        {
            // The copy starts from constructor defaults, so header fields not assigned below keep
            // them. DocEntry and DocNum stay 0, CardName and LicTradNum stay null, and nothing
            // from EntityBase is copied.
            SAPDocument cd = new SAPDocument();
            cd.Series = this.Series;
            cd.U_MOV_NUM_DOC = this.U_MOV_NUM_DOC;
            cd.CardCode = this.CardCode;
            cd.ObjType = this.ObjType;
            cd.NumAtCard = this.NumAtCard;
            cd.DocDueDate = this.DocDueDate;
            cd.DocDate = this.DocDate;
            cd.TaxDate = this.TaxDate;
            cd.DataIn = this.DataIn;
            cd.Comments = this.Comments;
            cd.DocCurrency = this.DocCurrency;
            cd.DocRate = this.DocRate;
            cd.ShipToCode = this.ShipToCode;
            cd.PayToCode = this.PayToCode;
            cd.CampAcq = this.CampAcq;
            cd.Brand = this.Brand;
            cd.Causale = this.Causale;
            cd.WhsCode = this.WhsCode;
            cd.TipoFornitura = this.TipoFornitura;
            cd.IsVenditaDettaglio = this.IsVenditaDettaglio;
            cd.DocTotal = this.DocTotal;
            cd.DiscountPercent = this.DiscountPercent;
            cd.CodeDlvry = this.CodeDlvry;
            cd.SlpCode = this.SlpCode;
            cd.PaymentMethod = this.PaymentMethod;
            cd.PaymentGroupCode = this.PaymentGroupCode;
            cd.StreetS = this.StreetS;
            cd.CityS = this.CityS;
            cd.ZipCodeS = this.ZipCodeS;
            cd.CountyS = this.CountyS;
            cd.StateS = this.StateS;
            cd.CountryS = this.CountryS;
            cd.StreetNoS = this.StreetNoS;
            cd.StreetB = this.StreetB;
            cd.StateB = this.StateB;
            cd.CityB = this.CityB;
            cd.StreetNoB = this.StreetNoB;
            cd.CountryB = this.CountryB;
            cd.CountyB = this.CountyB;
            cd.ZipCodeB = this.ZipCodeB;
            cd.U_PELBEVO_NATURAIMBAL = this.U_PELBEVO_NATURAIMBAL;
            cd.U_PELBEVO_PESO = this.U_PELBEVO_PESO;
            cd.U_PELBEVO_COLLI = this.U_PELBEVO_COLLI;
            cd.U_PELBEVO_NOTE_MERCE = this.U_PELBEVO_NOTE_MERCE;
            cd.U_PELBEVO_PORTO = this.U_PELBEVO_PORTO;
            cd.U_PELBEVO_CURATRASP = this.U_PELBEVO_CURATRASP;
            cd.U_PELBEVO_VETTORE = this.U_PELBEVO_VETTORE;
            cd.U_PELBEVO_AUTORIZ = this.U_PELBEVO_AUTORIZ;
            cd.U_PELBEVO_IMP_ASSICUR = this.U_PELBEVO_IMP_ASSICUR;
            cd.U_PELBEVO_PESONETTO = this.U_PELBEVO_PESONETTO;

            // Rows are cloned one by one in the same order. The copy gets a new list, and changing
            // a cloned row never touches the source row.
            for (int i=0; i<this.RigheDocumento.Count; i++)
            {
                SAPDocumentRow srcDocRow = this.RigheDocumento[i];
                SAPDocumentRow destDocRow = new SAPDocumentRow();
                // The cast is needed because ICloneable.Clone returns object.
                destDocRow = (SAPDocumentRow)srcDocRow.Clone();
                cd.RigheDocumento.Add(destDocRow);
            }           
            return cd;
        }
    }

    /// <summary>
    /// One document line, with item, quantity, prices, VAT, discount, serial and batch number,
    /// salesperson and a base-document link made of BaseEntry, BaseType and BaseLine.
    /// </summary>
    public class SAPDocumentRow : EntityBase, ICloneable
    {
        public int LineNum { get; set; }
        public string ItemCode { get; set; }
        public int BaseEntry { get; set; }
        public int BaseType { get; set; }
        public int BaseLine { get; set; }
        public string VatGroup { get; set; }
        public double VatPercent { get; set; }
        public int IndTag { get; set; }
        public double Quantity { get; set; }
        public double UnitPrice { get; set; }
        public double DiscountPercent { get; set; }
        public double PriceAfterVAT { get; set; }
        public string FreeText { get; set; }
        public int SlpCode { get; set; }
        public string InternalSerialNumber { get; set; }
        public string BatchNumber { get; set; }
        /// <summary>
        /// These four are decimal, while Quantity, UnitPrice, DiscountPercent and PriceAfterVAT are
        /// double. C# has no implicit conversion between the two, so mixing them in arithmetic
        /// needs a cast.
        /// </summary>
        public decimal U_SYS_PRZEFFT { get; set; }
        public decimal U_SYS_AGIOAPP { get; set; }
		public decimal NetRiga { get; set; }
		public decimal PrzLst { get; set; }
        public string U_SYS_RETAIL_REF { get; set; }


        public SAPDocumentRow()
        {
            // The three base links and SlpCode start at -1, LineNum at 0 and IndTag at 1. Amounts
            // stay 0.
            BaseLine = -1;
            BaseEntry = -1;
            BaseType = -1;
            SlpCode = -1;
            LineNum = 0;
            IndTag = 1;
            ItemCode = "";
            VatGroup = "";
            InternalSerialNumber = "";
            BatchNumber = "";
            U_SYS_PRZEFFT = 0;
            U_SYS_AGIOAPP = 0;
            FreeText = "";
	        NetRiga = 0;
	        PrzLst = 0;
            U_SYS_RETAIL_REF = "";

        }

        public object Clone()
        {
            // Copies every row field except VatPercent, NetRiga, PrzLst and U_SYS_RETAIL_REF. In
            // the clone these come back at 0, 0, 0 and empty from the constructor, and nothing
            // from EntityBase is copied.
            SAPDocumentRow cloned = new SAPDocumentRow();
            cloned.LineNum = this.LineNum;
            cloned.ItemCode = this.ItemCode;
            cloned.BaseEntry = this.BaseEntry;
            cloned.BaseType = this.BaseType;
            cloned.BaseLine = this.BaseLine;
            cloned.VatGroup = this.VatGroup;
            cloned.IndTag = this.IndTag;
            cloned.SlpCode = this.SlpCode;
            cloned.Quantity = this.Quantity;
            cloned.UnitPrice = this.UnitPrice;
            cloned.DiscountPercent = this.DiscountPercent;
            cloned.PriceAfterVAT = this.PriceAfterVAT;
            cloned.FreeText = this.FreeText;
            cloned.InternalSerialNumber = this.InternalSerialNumber;
            cloned.BatchNumber = this.BatchNumber;
            cloned.U_SYS_PRZEFFT = this.U_SYS_PRZEFFT;
            cloned.U_SYS_AGIOAPP = this.U_SYS_AGIOAPP;
            return cloned;
        }
    }
}
