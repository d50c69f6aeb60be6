/*
 * Six decimal amounts and three string codes with no logic. Unset decimals read as 0 and unset
 * strings as null.
 */
namespace BelvaTro.BusinessObjects
{
    public class FiltroSvendita : Common.Business.EntityBase
    {
        public decimal Price { get; set; }
        public decimal ListPrice { get; set; }
        public decimal SvPrice { get; set; }
        public decimal AppliedSco1 { get; set; }
        public decimal AppliedSco2 { get; set; }
        public decimal ScoVal { get; set; }

        public string IdSve { get; set; }
        public string CodSve { get; set; }
        public string SubCodSve { get; set; }
    }
}
