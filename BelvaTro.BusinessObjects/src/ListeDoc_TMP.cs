/*
 * Holds one flat record mixing item fields, quantities, prices, discount values and document and
 * list positions, with no nested lists and no methods beyond its property accessors.
 */
using System;
using BelvaTro.Common;
using BelvaTro.Common.Business;


namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// No constructor is declared, so every string property starts null and every number 0, unlike
    /// ListeDoc and ListeDoc_Righe, which set empty strings.
    /// </summary>
    public class ListeDoc_TMP:EntityBase
    {
        public int ID { get; set; }

        public decimal Tick { get; set; }

        public string sel { get; set; }

        public string ItemCode { get; set; }

        public string Referenza { get; set; }

        public string Colore { get; set; }

        public string Variante { get; set; }

        public string CampAcqu { get; set; }

        public string Col_Forn { get; set; }

        public string DescRef { get; set; }

        public string CodNum { get; set; }

        public string Numerata { get; set; }

        public decimal QunatityNum { get; set; }

        public decimal QtaNumRisc { get; set; }
        
        public string CodTag { get; set; }

        public int IndTag { get; set; }

        public string CodTagOpe { get; set; }

        public string Mis { get; set; }

        public decimal Quantity { get; set; }

        public decimal QtaRisc { get; set; }

        public int DocEntry { get; set; }

        public int LineNum { get; set; }

        public string ObjType { get; set; }

        public string ItemName { get; set; }

        public int DocNum { get; set; }

        /// <summary>
        /// Diff is a stored value, not computed from Quantity, QtaRisc or any other property, so
        /// whoever fills the record must set it.
        /// </summary>
        public decimal Diff { get; set; }

        public decimal Price { get; set; }

        /// <summary>
        /// Sconto and Sconto1 through Sconto6 are independent decimals; nothing here combines them
        /// or derives one from another.
        /// </summary>
        public decimal Sconto { get; set; }

        public decimal Sconto1 { get; set; }

        public decimal Sconto2 { get; set; }

        public decimal Sconto3 { get; set; }

        public decimal Sconto4 { get; set; }

        public decimal Sconto5 { get; set; }

        public decimal Sconto6 { get; set; }

        public int LineLista { get; set; }

        public int TagLineLista { get; set; }

        public string IsDraft { get; set; }

        public int TagLineNum { get; set; }

        public int ListaNum { get; set; }

        public decimal QtaOrdine { get; set; }

        public string CardCode { get; set; }

        public short Operatore { get; set; }

        /// <summary>
        /// Left unset, DataLista holds DateTime.MinValue, not the fixed early date ListeDoc gives
        /// DataDec.
        /// </summary>
        public System.DateTime DataLista { get; set; }

        public string VatGroup { get; set; }

        public decimal VatPrcnt { get; set; }

        public string Progetto { get; set; }

        public string CentroDiCosto { get; set; }

        public string COGSCentroDiCosto { get; set; }

        public string FreeTxt { get; set; }

        public decimal INMPrice { get; set; }

        public string WhsCode { get; set; }      
    }
}
