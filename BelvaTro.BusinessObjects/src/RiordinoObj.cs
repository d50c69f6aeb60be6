/*
 * Header and row data for a reorder calculation. The RiordinoObj header holds supplier, central
 * warehouse, coverage days, sales-week window, lead time and minimum purchase, plus a list of
 * RiordinoRiga rows. Each row carries per-item, per-warehouse stock, sales, order and requirement
 * figures. The header constructor starts with 60 coverage days, a 4-week window, MinAcq 1 and
 * Stato "O", and leaves FiltroArticoli and PuntiVendita null. Rows start with IndTag 1, BloccoMag
 * "N" and TipoVendita "1". Their numbers stay zero and their dates stay DateTime.MinValue until
 * loaded.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class RiordinoObj : EntityBase
    {

        public int ID { get; set; }
        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public short UserSign { get; set; }
        public DateTime Data { get; set; }
        public string CardCode { get; set; }
        public byte[] FiltroArticoli { get; set; }
        public byte[] PuntiVendita { get; set; }
        public string MagCentrale { get; set; }
        public int GGCopertura { get; set; }
        public int SettimaneUltVend { get; set; }
        public string Stato { get; set; }
        public int LeadTime { get; set; }
        public decimal MinAcq { get; set; }
        public string AT { get; set; }
        public string SO { get; set; }
        public string CH { get; set; }
        public List<RiordinoRiga> Righe { get; set; }

        public RiordinoObj()
        {
            Codice = "";
            Descrizione = "";
            // Today's local date, with the time cut to midnight.
            Data = DateTime.Now.Date;
            CardCode = "";
            MagCentrale = "";
            GGCopertura = 60;
            SettimaneUltVend = 4;
            Stato = "O";
            LeadTime = 0;
            MinAcq = 1;
            // These flags are one-letter strings rather than booleans. AT starts as "Y", while SO
            // and CH start as "N".
            AT = "Y";
            SO = "N";
            CH = "N";
            // A new header always has an empty, non-null row list, so rows can be added without a
            // null check.
            Righe = new List<RiordinoRiga>();
        }
    }

    public class RiordinoRiga : EntityBase
    {
        public int ID { get; set; }
        public string ItemCode { get; set; }
        public int IndTag { get; set; }
        public string WhsCode { get; set; }
        public decimal QtaImballo { get; set; }
        public decimal QtaMinAcq { get; set; }
        public decimal QtaMinStock { get; set; }
        public decimal VendAnnoPrec { get; set; }
        public decimal VendAnnoCorr { get; set; }
        public decimal VendUltSettAnnoPrec { get; set; }
        public decimal VendUltSettAnnoCorr { get; set; }
        public decimal Giacenza { get; set; }
        public decimal ImpegantoCli { get; set; }
        public decimal OrdFornOpen { get; set; }
        public string BloccoMag { get; set; }
        public string TipoVendita { get; set; }
        public int IndicePresenza { get; set; }
        public decimal VendMediaSett { get; set; }
        public decimal Fabbisogno { get; set; }
        public int GGCopertura { get; set; }
        public decimal ValVendAnnoCorr { get; set; }
        public decimal GiacMagExp { get; set; }
        public DateTime DataUltEntrata { get; set; }
        public DateTime DataUltVendita { get; set; }
        public decimal VendutoTot { get; set; }
        public string Fatto { get; set; }
        public int DocEntryOT { get; set; }
        public decimal ValVendAnnoPrec { get; set; }
        public decimal QtaReso { get; set; }
        public decimal OrdGlobale { get; set; }

        public RiordinoRiga()
        {
            ItemCode = "";
            IndTag = 1;
            WhsCode = "";
            BloccoMag = "N";
            TipoVendita = "1";
        }
    }
}
