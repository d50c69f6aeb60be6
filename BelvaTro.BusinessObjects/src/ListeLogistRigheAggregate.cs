/*
 * Reduced row that keeps the item, quantity and source document fields also found on
 * ListeLogistRighe. There is no constructor, so its strings start as null, not as empty strings as
 * in ListeLogistRighe.
 */
namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Classe utilizzata per effettuare un'Aggregazione per sottotestata di ListeLogistRighe
    /// </summary>
    public class ListeLogistRigheAggregate : BelvaTro.Common.Business.EntityBase
    {
        public string ItemCode { get; set; }
        public decimal Quantity { get; set; }
        public int DocEntry { get; set; }
        public int LineNum { get; set; }
        public string ObjType { get; set; }
        public string Referenza { get; set; }
        public string Colore { get; set; }
        public string Variante { get; set; }
        public string CampAcqu { get; set; }
        public string CodNum { get; set; }
        public decimal QtaNum { get; set; }
    }
}
