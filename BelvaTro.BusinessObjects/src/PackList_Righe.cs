/*
 * The middle level of a PackList tree: one item line whose Taglie list holds PackList_Docmis
 * entries.
 */
using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class PackList_Righe : EntityBase
    {
        public PackList_Righe()
        {
            // ItemCode starts empty and ObjType takes the same "10002" as PackList.
            ItemCode = "";

            ObjType = "10002";
            // Created empty, so entries can be added at once.
            Taglie = new List<PackList_Docmis>();
        }

        public int DocEntry { get; set; }

        public int PackageNum { get; set; }

        public string ItemCode { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// A short here, while PackList.LogInstanc is an int.
        /// </summary>
        public short LogInstanc { get; set; }

        public string ObjType { get; set; }

        public List<PackList_Docmis> Taglie { get; set; }
    }
}
