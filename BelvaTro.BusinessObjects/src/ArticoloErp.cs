/*
 * Holds an article as it is exchanged with the ERP side, with every field typed as string,
 * including the cost figures, so values stay in text form until someone converts them. Each CARAnn
 * code sits next to a matching DESC_CARAnn text, and names such as ItmsGrpNam and FirmName carry
 * names where Articolo carries numeric codes.
 */
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class ArticoloErp : EntityBase
    {
        public string ItemCode { get; set; }
        public string REFERENZA { get; set; }
        public string COLORE { get; set; }
        public string VARIANTE { get; set; }
        public string CAMPACQU { get; set; }
        public string CODTAGOPE { get; set; }
        public string REF_FORN { get; set; }
        public string COL_FORN { get; set; }
        public string ItemName { get; set; }
        public string ItmsGrpNam { get; set; }
        /// <summary>
        /// VatGourpSa is spelled exactly as in ArticoloExtended, so mapping by property name lines
        /// the two classes up.
        /// </summary>
        public string VatGourpSa { get; set; }
        public string CardCode { get; set; }
        public string BuyUnitMsr { get; set; }
        public string SalUnitMsr { get; set; }
        public string VatGroupPu { get; set; }
        public string FirmName { get; set; }
        /// <summary>
        /// Each CARAnn code is followed by its DESC_CARAnn description, and the pattern repeats
        /// from 01 to 16.
        /// </summary>
        public string CARA01 { get; set; }
        public string DESC_CARA01 { get; set; }
        public string CARA02 { get; set; }
        public string DESC_CARA02 { get; set; }
        public string CARA03 { get; set; }
        public string DESC_CARA03 { get; set; }
        public string CARA04 { get; set; }
        public string DESC_CARA04 { get; set; }
        public string CARA05 { get; set; }
        public string DESC_CARA05 { get; set; }
        public string CARA06 { get; set; }
        public string DESC_CARA06 { get; set; }
        public string CARA07 { get; set; }
        public string DESC_CARA07 { get; set; }
        public string CARA08 { get; set; }
        public string DESC_CARA08 { get; set; }
        public string CARA09 { get; set; }
        public string DESC_CARA09 { get; set; }
        public string CARA10 { get; set; }
        public string DESC_CARA10 { get; set; }
        public string CARA11 { get; set; }
        public string DESC_CARA11 { get; set; }
        public string CARA12 { get; set; }
        public string DESC_CARA12 { get; set; }
        public string CARA13 { get; set; }
        public string DESC_CARA13 { get; set; }
        public string CARA14 { get; set; }
        public string DESC_CARA14 { get; set; }
        public string CARA15 { get; set; }
        public string DESC_CARA15 { get; set; }
        public string CARA16 { get; set; }
        public string DESC_CARA16 { get; set; }
        /// <summary>
        /// CostoFOB through Ricarico are strings here but decimals in Articolo, so copying between
        /// the two needs parsing, and that parsing is culture-sensitive for the decimal separator.
        /// </summary>
        public string CostoFOB { get; set; }
        public string NoloFOB { get; set; }
        public string DazioFOB { get; set; }
        public string LAVINTERNE { get; set; }
        public string CostoBase { get; set; }
        public string Ricarico { get; set; }
        public string Trasporto { get; set; }
        public string Divisa { get; set; }
        public string Azienda { get; set; }
    }
}
