/*
 * Models a header, Riallineamento, whose rows RiallineamentoRighe each hold RiallineamentoTaglie
 * entries keyed by WhsCode and IndTag. RiallineamentoTmp flattens one entry together with its row
 * and header ID into a single row with a Tick. DatiEstesiRiallineamento holds a subset of the
 * header's text fields. The header and row constructors seed their string flags with text values
 * and create the child lists empty, so those members hold no null on a new object. Byte-array
 * members stay null.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common.Business;
using BelvaTro.BusinessObjects;

namespace BelvaTro.BusinessObjects
{
    public class Riallineamento:EntityBase
    {
        
        public Riallineamento()
        {
            this.Codice = "";
            this.Descrizione = "";
            // All three dates come from DateTime.Now.Date, which is local time at midnight of the
            // day the object is built.
            this.Data = DateTime.Now.Date;
            this.DataDal = DateTime.Now.Date;
            this.DataAl = DateTime.Now.Date;
            // The flags are text. PriorityIDP, NonAzzerare, PropostaDaVendute, GiacViagg,
            // MantieniAssortimento and NoArtAdUno start as "N", SoloDeposito as "Y" and Stato as
            // "O", while TipoArticolo and TipoMag start as "1".
            this.PriorityIDP = "N";
            this.NonAzzerare = "N";
            this.Stato = "O";
            this.MagDeposito = "";
            this.SoloDeposito = "Y";
            this.PropostaDaVendute = "N";
            this.CampAcqu = "";
            this.TipoArticolo = "1";
            this.TipoMag = "1";
            this.GiacViagg = "N";
            this.MagazManuale = "";
            this.Brand = "";
            this.Causale = "";
            this.TipoFornitura = "";
            this.CampAcqu = "";
            this.RifDocumento = "";
            this.Comment = "";
            this.MantieniAssortimento = "N";
            this.NoArtAdUno = "N";
            // Righe starts empty. PriorValVend and RiallStoc get no value here and stay null,
            // unlike the other strings.
            Righe = new List<RiallineamentoRighe>();
        }

        public int ID { get; set; }

        public string Codice { get; set; }

        public string Descrizione { get; set; }

        public short UserSign { get; set; }

        public DateTime Data { get; set; }

        public DateTime DataDal { get; set; }

        public DateTime DataAl { get; set; }

        public string PriorityIDP { get; set; }

        public string Stato { get; set; }

        public string MagDeposito { get; set; }

        /// <summary>
        /// None of these byte arrays is set in the constructor, so each is null on a new object.
        /// </summary>
        public byte[] FiltroArticoli { get; set; }

        public byte[] PuntiVendita { get; set; }

        public byte[] PriorityPDV { get; set; }

        public byte[] Cluster { get; set; }


        public byte[] GruppiMagazzini { get; set; }

        public string MagazManuale { get; set; }

        public string NonAzzerare { get; set; }

        public string SoloDeposito { get; set; }

        public string PropostaDaVendute { get; set; }

        public string CampAcqu { get; set; }

        public string TipoArticolo { get; set; }

        public string PriorValVend { get; set; }

        public string RiallStoc { get; set; }

        public string TipoMag { get; set; }

        public string GiacViagg { get; set; }

        /// <summary>
        /// A decimal that starts at zero, because the constructor does not set it.
        /// </summary>
        public decimal Incremento { get; set; }

        public string Brand { get; set; }

        public string Causale { get; set; }

        public string RifDocumento { get; set; }

        public string TipoFornitura { get; set; }

        public string Comment { get; set; }

        public string MantieniAssortimento { get; set; }

        public string NoArtAdUno { get; set; }

        public List<RiallineamentoRighe> Righe { get; set; }
    }

    /// <summary>
    /// Does not derive from EntityBase. It carries Brand, Causale, TipoFornitura, RifDocumento,
    /// CampAcqu and Comment as on Riallineamento, plus CausaleDes, and all of them start empty.
    /// </summary>
    public class DatiEstesiRiallineamento
    {
        public DatiEstesiRiallineamento()
        {
            this.Brand = "";
            this.Causale = "";
            this.CausaleDes = "";
            this.TipoFornitura = "";
            this.CampAcqu = "";
            this.RifDocumento = "";
            this.Comment = "";
        }

        public string Brand { get; set; }

        public string Causale { get; set; }

        public string CausaleDes { get; set; }

        public string TipoFornitura { get; set; }

        public string RifDocumento { get; set; }

        public string CampAcqu { get; set; }

        public string Comment { get; set; }
    }


    public class RiallineamentoRighe: EntityBase
    {
        public RiallineamentoRighe()
        {
            ItemCode = "";
            // Fatto starts as "N", like the header flags, and Taglie is created empty.
            Fatto = "N";
            Taglie = new List<RiallineamentoTaglie>();
        }

        public int ID { get; set; }

        public int LineNum { get; set; }

        public string ItemCode { get; set; } 

        public string Fatto { get; set; }

        public decimal QuantityDeposito { get; set; }

        public decimal VendutoPDV { get; set; }

        public decimal DisponibPDV { get; set; }

        public List<RiallineamentoTaglie> Taglie { get; set; }
    }

    /// <summary>
    /// Has no constructor, so WhsCode is null and the numbers are zero until set.
    /// </summary>
    public class RiallineamentoTaglie: EntityBase
    {      
        public int ID { get; set; }

        public int LineNum { get; set; }

        public string WhsCode { get; set; } // path magazzino

        public int IndTag { get; set; }

        public decimal QuantityDisp { get; set; }

        public decimal VendutoPDV { get; set; }
    }

    /// <summary>
    /// One flat row per entry: ID_Testata for the header, ItemCode, LineNum and Fatto from the row,
    /// and the RiallineamentoTaglie fields. Tick is a long here, unlike PackList_TMP's decimal.
    /// </summary>
    public class RiallineamentoTmp : EntityBase
    {
        public long Tick { get; set; }

        public int ID_Testata { get; set; }

        public string ItemCode { get; set; }

        public int LineNum { get; set; }

        public string Fatto { get; set; }

        public string WhsCode { get; set; } // path magazzino

        public int IndTag { get; set; }

        public decimal QuantityDisp { get; set; }

        public decimal VendutoPDV { get; set; }
    }
}
