/*
 * A plain partner record with codes, contact fields, currency and VAT fields. Unlike most classes
 * here it does not derive from EntityBase, and its strings are null until set.
 */
namespace BelvaTro.BusinessObjects
{
    public class BusinessPartner
    {

        public string CardCode { get; set; }
        public string CardName { get; set; }
        /// <summary>
        /// CardType, VatStatus and CmpPrivate are free strings, and nothing here limits the values
        /// they accept.
        /// </summary>
        public string CardType { get; set; }
        /// <summary>
        /// GroupCode and GroupNum are separate short fields that are set independently.
        /// </summary>
        public short GroupCode { get; set; }
        public string CmpPrivate { get; set; }
        public string City { get; set; }
        public string Address { get; set; }
        public string ZipCode { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Fax { get; set; }
        public string E_Mail { get; set; }
        public string Cellular { get; set; }
        public string LicTradNum { get; set; }
        public string Free_Text { get; set; }
        public string Currency { get; set; }
        public short GroupNum { get; set; }
        public string VatStatus { get; set; }
        public string ECVatGroup { get; set; }
    }
}
