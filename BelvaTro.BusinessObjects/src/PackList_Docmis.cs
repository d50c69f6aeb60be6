/*
 * The leaf entry of a PackList tree, listed in PackList_Righe.Taglie, with an item code, an IndTag
 * index and a quantity.
 */
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class PackList_Docmis : EntityBase
    {
        public PackList_Docmis()
        {
            // ItemCode and ObjType start empty, not null, and ObjType gets no fixed value, unlike
            // in PackList_Righe.
            this.ItemCode = "";
            ObjType = "";
        }

        public int DocEntry { get; set; }

        public int PackageNum { get; set; }

        public string ObjType { get; set; }

        public string ItemCode { get; set; }

        public int IndTag { get; set; }

        public decimal Quantity { get; set; }
    }
}
