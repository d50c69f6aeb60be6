/*
 * Extends a conto visione line with item attributes, sixteen characteristic slots, cost figures
 * and an Iva reference, all as plain auto-properties. It redeclares ID, ItemCode, ItemName and
 * CodTagOpe, which hides the inherited members of the same names. Each instance then holds two
 * independent copies of those values. Which copy is read or written depends on whether the
 * reference is typed as RigaContoVisione or as RigaContoVisioneExt.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Rappresenta una riga del conto visione. Utilizato per la gestione del magazzino
    /// </summary>
    public class RigaContoVisioneExt : RigaContoVisione
    {
        

        public Int32 ID { get; set; }

        #region articolo
        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public string Referenza { get; set; }
        public string Colore { get; set; }
        public string Variante { get; set; }
        public string CampAcqu { get; set; }
        public string Basico { get; set; }
        public string CodTagOpe { get; set; }
        public string Ref_Forn { get; set; }
        public string Col_Forn { get; set; }
        public string Ricerca { get; set; }
        public DateTime DataInCons { get; set; }
        #endregion

        #region Caratteristiche

        public string Cara01 { get; set; }
        public string Cara02 { get; set; }
        public string Cara03 { get; set; }
        public string Cara04 { get; set; }
        public string Cara05 { get; set; }
        public string Cara06 { get; set; }
        public string Cara07 { get; set; }
        public string Cara08 { get; set; }
        public string Cara09 { get; set; }
        public string Cara10 { get; set; }
        public string Cara11 { get; set; }
        public string Cara12 { get; set; }
        public string Cara13 { get; set; }
        public string Cara14 { get; set; }
        public string Cara15 { get; set; }
        public string Cara16 { get; set; }
        #endregion

        #region costi

        /// <summary>
        /// The cost decimals are stored independently. CostoBase and Ricarico are not derived here
        /// from the FOB, freight or duty values.
        /// </summary>
        public decimal CostoFOB { get; set; }
        public decimal NoloFOB { get; set; }
        public decimal DazioFOB { get; set; }
        public decimal LavInterne { get; set; }
        public decimal CostoBase { get; set; }
        public decimal Ricarico { get; set; }

        /// <summary>
        /// Iva is null until it is assigned, so code that reads its members needs it set first.
        /// </summary>
        public Iva Iva { get; set; }

        #endregion


        public string StatoTemp { get; set; }

        /// <summary>
        /// Misura
        /// </summary>
        public string Misura { get; set; }


        /// <summary>
        /// IDSOSPESO is a separate integer from both ID properties.
        /// </summary>
        public Int32 IDSOSPESO { get; set; }
    }
}
