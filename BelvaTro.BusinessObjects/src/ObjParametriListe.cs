/*
 * Holds three dates, a series number and a flag as parameters, and its constructor seeds them so
 * an untouched instance already has values.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class ObjParametriListe : EntityBase
    {
        public ObjParametriListe()
        {
            // Each date is read from DateTime.Now.Date when the object is built, which is local
            // time cut to midnight.
            this.DocDate = DateTime.Now.Date;
            this.TaxDate = DateTime.Now.Date;
            this.DocDueDate = DateTime.Now.Date;
            // Starts at -1 rather than 0, so an untouched Serie differs from series 0.
            this.Serie = -1;
            this.BPDiverso = false;
        }
        
        public DateTime DocDate { get; set; }

        public DateTime TaxDate { get; set; }

        public DateTime DocDueDate { get; set; }

        public int Serie { get; set; }

        public bool BPDiverso { get; set; }
    }
}
