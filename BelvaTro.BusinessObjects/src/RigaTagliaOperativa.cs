/*
 * Holds one row keyed by CodTagOpe and IndTag, with its Misura, MisuraOpe and CodNaz. It also
 * keeps DatCre and DatUpd stamps and short UserIdCre and UserIdUpd values, all as plain
 * auto-properties.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class RigaTagliaOperativa : EntityBase
    {
        public string CodTagOpe { get; set; }
        public int IndTag { get; set; }
        public string MisuraOpe { get; set; }
        public string Misura { get; set; }
        public string CodNaz { get; set; }
        public DateTime DatCre { get; set; }
        public short UserIdCre { get; set; }
        public DateTime DatUpd { get; set; }
        public short UserIdUpd { get; set; }
    }
}
