/*
 * A flat row that joins the package fields of PackList with the entry fields of PackList_Docmis
 * (ItemCode, IndTag, Quantity) under the same property names, plus a Tick. It has no constructor,
 * so its strings start null rather than empty.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class PackList_TMP : EntityBase
    {
        /// <summary>
        /// A decimal here, whereas RiallineamentoTmp.Tick is a long.
        /// </summary>
        public Decimal Tick { get; set; }

        public int DocEntry { get; set; }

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

        public string ItemCode { get; set; }

        public int IndTag { get; set; }

        public string ObjType { get; set; }

        public decimal Quantity { get; set; }
    }
}
