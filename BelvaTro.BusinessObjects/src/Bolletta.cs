/*
 * Plain data holder for one document and its lines. It carries header identifiers, separate date
 * and time fields, discounts and totals, an optional Card reference, the numbers of a linked
 * return document and the RigaBolletta rows in Righe. It has no logic, and only ZNumScoReso and
 * MatricolaRtScoReso get non-default starting values.
 */
using System;
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    public class Bolletta : BelvaTro.Common.Business.EntityBase
    {
        public long Inviato { get; set; }
        public Guid UniqueID { get; set; }
        public int ID_Locale { get; set; }
        public DateTime DatSco { get; set; }
        public DateTime OraSco { get; set; }
        public int NumSco { get; set; }
        public int NumCas { get; set; }
        public string CodMag { get; set; }
        public Card CardRef { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string CassCode { get; set; }
        public string CassName { get; set; }
        public decimal Abbuono { get; set; }
        public decimal Sconto1 { get; set; }
        public decimal Sconto2 { get; set; }
        public int TotQta { get; set; }
        public decimal TotSco { get; set; }
        public decimal TotPag { get; set; }
        public int NumFat { get; set; }
        public int SerFat { get; set; }
        public string SerFatName { get; set; }
        public string DocCur { get; set; }
        public string Note { get; set; }
        public string Stato { get; set; }
        public DateTime DataChiusura { get; set; }
        public int TotResi { get; set; }
        public decimal ImpScMerce { get; set; }
        public string CodVet { get; set; }
        public int StaRic { get; set; }
        public string CoFi { get; set; }
        /// <summary>
        /// Starts at -1 rather than the int default 0 that every other int here keeps, so a freshly
        /// built instance reports -1 until this is assigned.
        /// </summary>
        public int ZNumScoReso { get; set; } = -1;
        public int NumScoReso { get; set; }
        public DateTime DatScoReso { get; set; }
        public string CodFidelity { get; set; }
        //*** Matricola RT dello scontrino di reso
        public string MatricolaRtScoReso { get; set; } = string.Empty;

        /// <summary>
        /// No initializer: a new Bolletta has Righe set to null, so a list must be assigned before
        /// rows can be added.
        /// </summary>
        public List<RigaBolletta> Righe { get; set; }
    }
}
