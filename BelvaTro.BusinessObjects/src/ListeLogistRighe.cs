/*
 * Row record for a logistic list: item codes, several quantity columns, an operation tag index and
 * a source document reference made of DocEntry, LineNum and ObjType. The constructor replaces null
 * with an empty string for every string property, so code that shows or compares a new row never
 * meets a null string.
 */
namespace BelvaTro.BusinessObjects
{
    //UTILIZZATA PER VISUALIZZARE LE RIGHE DELLA LISTA LOGISTICA
    public class ListeLogistRighe : BelvaTro.Common.Business.EntityBase
    {
        /// <summary>
        /// Only string properties are set; the numeric fields, including every quantity, stay at 0.
        /// </summary>
        public ListeLogistRighe()
        {
            ItemCode = "";
            Referenza = "";
            Colore = "";
            Variante = "";
            CampAcqu = "";
            DescrRef = "";
            CodNum = "";
            CodTagOpe = "";
            ObjType = "";
        }
        public int ID { get; set; }
        public int ID_Testata { get; set; }
        public string ItemCode { get; set; }
        public string Referenza { get; set; }
        public string Colore { get; set; }
        public string Variante { get; set; }
        public string CampAcqu { get; set; }
        public string DescrRef { get; set; }
        public string CodNum { get; set; }
        public decimal QtaNum { get; set; }
        public decimal QtaNumRif { get; set; }
        public int IndTag { get; set; }
        public string CodTagOpe { get; set; }
        public decimal Quantity { get; set; }
        public decimal QtaRif { get; set; }
        public decimal QtaOrdine { get; set; }
        public decimal QtaNumRisc { get; set; }
        public decimal QtaRisc { get; set; }
        public int DocEntry { get; set; }
        public int LineNum { get; set; }
        public string ObjType { get; set; }
        public int NumTrans { get; set; }
    }
}
