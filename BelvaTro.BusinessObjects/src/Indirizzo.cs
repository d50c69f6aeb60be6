/*
 * Postal address whose constructor runs the EntityBase constructor and then sets all six strings
 * to "", so they read as empty rather than null until assigned.
 */
namespace BelvaTro.BusinessObjects
{
    public class Indirizzo : Common.Business.EntityBase
    {
        public Indirizzo()
            : base()
        {
            Street = "";
            StreetNo = "";
            City = "";
            ZipCode = "";
            Country = "";
            State = "";
        }
        public string Street { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string StreetNo { get; set; }
    }
}
