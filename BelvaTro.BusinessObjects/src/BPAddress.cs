/*
 * A plain address record for a CardCode with street, number, zip, city, country, state, AdresType
 * and LineNum. It has no defaults, so strings start null and LineNum starts at zero.
 */
using System;

namespace BelvaTro.BusinessObjects
{
    public class BPAddress
    {
        public string Address { get; set; }
        public string CardCode { get; set; }
        public String Street { get; set; }
        public String  StreetNo { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string AdresType { get; set; }
        public int LineNum { get; set; }
    }

}
