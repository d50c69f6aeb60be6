/*
 * A numbering series with name, initial and next number, prefix, suffix, validity window, block
 * state and a list of DocSerie. The constructor marks it IsNew and starts both counters at 1. It
 * sets validity from 1 January to 31 December of the current year at midnight. DataBlocco takes
 * the current date and time, while Bloccato stays false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class SysNumeratore : EntityBase
    {
        public SysNumeratore()
        {
            IsNew = true;
            Series = 0;
            SeriesName = "";
			InitialNum = 1;
			NextNumber = 1;
            Prefisso = "";
            Suffisso = "";
            InizioValidita = new DateTime(DateTime.Today.Year, 1, 1);
            FineValidita = new DateTime(DateTime.Today.Year, 12, 31);
            DataBlocco = DateTime.Now;
            TipiDocumenti = new List<DocSerie>();
        }
        public bool IsNew { get; set; }
        public short Series { get; set; }
        public string SeriesName { get; set; }
        public int InitialNum { get; set; }
        public int NextNumber { get; set; }
        public string Prefisso {get; set;}
        public string Suffisso { get; set; }
        public DateTime InizioValidita { get; set; }
        public DateTime FineValidita { get; set; }
        public bool Bloccato { get; set; }
        public DateTime DataBlocco { get; set; }
        public List<DocSerie> TipiDocumenti { get; set; }
    }

    public class DocToSerie
    {
        public string TipoDoc { get; set; }
        public string DescTipoDoc { get; set; }
        public bool Attivo { get; set; }

        /// <summary>
        /// DocToSerie pairs a document type code and description with an Attivo flag. Its empty
        /// constructor leaves both strings null and Attivo false.
        /// </summary>
        public DocToSerie()
        {

        }
    }
}
