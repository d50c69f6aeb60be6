/*
 * Describes a tax code with its decimal Rate and a NaturaEsenzione value, as a settable EntityBase
 * record with no logic.
 */
using System;
using System.Xml.Serialization;
using BelvaTro.Common.Business;
using BelvaTro.Common.Retail;

namespace BelvaTro.BusinessObjects
{
    public class Iva : EntityBase
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public Decimal Rate { get; set; }

        public string Category { get; set; }

        public NaturaEsenzione Natura { get; set; }
    }
}
