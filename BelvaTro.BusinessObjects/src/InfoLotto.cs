/*
 * One batch record: item, BatchNum, warehouse, quantity and three dates. Unset dates read as
 * DateTime.MinValue and unset strings as null.
 */
using System;

namespace BelvaTro.BusinessObjects
{
    public class InfoLotto : Common.Business.EntityBase
    {
        public string ItemCode { get; set; }
        public string BatchNum { get; set; }
        public string WhsCode { get; set; }
        public decimal Quantity { get; set; }
        public DateTime InDate { get; set; }
        public DateTime ExpDate { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
