/*
 * Settings for a label printing run: series, Listino and Listino2 values, format, source document,
 * label count, preview and header/footer options, price reference date, warehouse and
 * RigaEtichette rows. There is no constructor, so Righe and all strings stay null until set. Every
 * member except Righe and StampaEtichetteDa is a public field, not a property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class StampaEticehtte : EntityBase
    {
        public int ID;
        public int Serie;
        public int Listino;
        public int Listino2;
        public string Formato;
        public int DocType;
        public int DocEntry;
        public int DocNum;
        public string CardCode;
        public string CardName;
        public DateTime DocDate;
        public string note;
        public int NumEtichette;
        public bool ShowPreview;
        public bool ShowHeadLabel;
        public bool ShowFootLabel;
        public long Tick;
        public DateTime DataRifPrezzo;
        public string Magazzino;
        public List<RigaEtichette> Righe { get; set; }
        public int StampaEtichetteDa { get; set; }
    }
}
