/*
 * Holds a code, a country and a name as a settable EntityBase record with no logic.
 */
using BelvaTro.Common.Business;
using System.Xml.Serialization;

namespace BelvaTro.BusinessObjects
{
    public class Provincia : EntityBase
    {
        public string Code { get; set; }

        public string Country { get; set; }

        public string Name { get; set; }
    }
}
