/*
 * Models a package with its dimensions and their units. Its lines sit in Righe as PackList_Righe,
 * and each of those holds PackList_Docmis entries in Taglie, which gives a three-level tree.
 */
using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class PackList : EntityBase
    {
        public PackList()
        {
            // PackageTyp starts empty and Weight at zero, so neither is null. Righe is created
            // empty so callers can add lines without a null check. ObjType gets the fixed string
            // "10002", the same value PackList_Righe uses.
            PackageTyp = "";
            Weight = decimal.Zero;
            ObjType = "10002";
            Righe = new List<PackList_Righe>();
        }

        public int DocEntry { get; set; }

        public int DocNum { get; set; }

        public int PackageNum { get; set; }

        public string PackageTyp { get; set; }

        public decimal Weight { get; set; }

        public int WeightUnit { get; set; }

        public decimal Height { get; set; }

        public int HeightUnit { get; set; }

        public decimal Width { get; set; }

        public int WidthUnit { get; set; }

        public decimal Length { get; set; }

        public int LengthUnit { get; set; }

        public string ObjType { get; set; }

        public int LogInstanc { get; set; }

        public List<PackList_Righe> Righe { get; set; }
    }
}
