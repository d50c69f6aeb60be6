/*
 * A series numbering record for one TipoDoc and WhsCode, keyed by an ID that starts at -1.
 * Counters, prefix, suffix and current-year validity get the same defaults as in SysNumeratore.
 * SendToPV starts as "N" and Indicator as the string "-1". Unlike SysNumeratore, it has no IsNew
 * flag, block state or document-type list.
 */
using System;
using System.ComponentModel.DataAnnotations;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class SysNumeratoreTMP : EntityBase 
    {
        public SysNumeratoreTMP()
        {
            ID = -1;
            Series = 0;
            SeriesName = "";
            InitialNum = 1;
            NextNumber = 1;
            Prefisso = "";
            Suffisso = "";
            InizioValidita = new DateTime(DateTime.Today.Year, 1, 1);
            FineValidita = new DateTime(DateTime.Today.Year, 12, 31);
            TipoDoc = "";
            WhsCode = "";
            SendToPV = "N";
            Indicator = "-1";
        }

        public int ID { get; set; }
        public short Series { get; set; }
        public string SeriesName { get; set; }
        public int InitialNum { get; set; }
        public int NextNumber { get; set; }
        public string Prefisso {get; set;}
        public string Suffisso { get; set; }
        public DateTime InizioValidita { get; set; }
        public DateTime FineValidita { get; set; }
        public string TipoDoc { get; set; }
        public string WhsCode { get; set; }
        public string SendToPV { get; set; }
        public string Indicator { get; set; }
    }
}
