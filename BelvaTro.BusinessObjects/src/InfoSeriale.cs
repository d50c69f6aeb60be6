/*
 * Shaped like InfoLotto but with DistNumber instead of BatchNum and only one date. Unset strings
 * are null.
 */
using System;

namespace BelvaTro.BusinessObjects
{
    public class InfoSeriale : Common.Business.EntityBase
    {
        public string ItemCode { get; set; }
        public string DistNumber { get; set; }
        public string WhsCode { get; set; }
        public decimal Quantity { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
