/*
 * Country record. TaxIdDigits and NumericISOCode are short, so any value above 32767 cannot be
 * stored.
 */
namespace BelvaTro.BusinessObjects
{
    public class Nazione : Common.Business.EntityBase
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public short TaxIdDigits { get; set; }
        public short NumericISOCode { get; set; }
        public string IcaoCode { get; set; }
    }
}
