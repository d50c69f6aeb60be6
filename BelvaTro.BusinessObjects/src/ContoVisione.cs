/*
 * Data holder for a document whose lines are in Righe. It repeats most of the Bolletta header
 * fields (card, cashier, discounts, totals) and adds transfer references, a destination warehouse
 * code, a delivery note number and an advance amount. There is no constructor or initializer, so
 * every string, the CardRef and the Righe list start as null and every number as 0.
 */
using System;
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    public class ContoVisione : BelvaTro.Common.Business.EntityBase
    {

        public int ID { get; set; }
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
        public string CodPag { get; set; }
        public int SerFat { get; set; }
        public string SerFatName { get; set; }
        public string DocCur { get; set; }
        public string Note { get; set; }
        public string StatoVis { get; set; }
        public DateTime DataChiusura { get; set; }
        public int TotResi { get; set; }
        public int IdSco { get; set; }
        public int Updated { get; set; }
        /// <summary>
        /// The transfer number is decimal while its series SerTrsf is int. The three _R fields
        /// below form a second set of the same number, series and series-name values.
        /// </summary>
        public decimal NumTrsf { get; set; }
        public int SerTrsf { get; set; }
        public string SerTrsfNm { get; set; }
        public decimal NumTrsf_R { get; set; }
        public int SerTrsf_R { get; set; }
        public string SerTrsfNm_R { get; set; }
        public string CodMagTo { get; set; }
        public string Tipo { get; set; }
        public int NumDDt { get; set; }
        public decimal ImpScMerce { get; set; }
        public string CodVet { get; set; }
        public int StaRic { get; set; }
        public decimal Acconto { get; set; }
        public List<RigaContoVisione> Righe { get; set; }
        public int PhygitalID { get; set; }

    }
}
