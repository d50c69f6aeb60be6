/*
 * A price, a nested FiltroSvendita that stays null until set, six scorig and scolist decimals and
 * an isPrezzoNetto flag. No logic ties them together.
 */
namespace BelvaTro.BusinessObjects
{
    public class InfoPrezzoRetail : Common.Business.EntityBase
    {
        public decimal prezzo { get; set; }
        public FiltroSvendita svendita { get; set; }
        public decimal scorig1 { get; set; }
        public decimal scorig2 { get; set; }
        public decimal scorig3 { get; set; }
        public decimal scorig4 { get; set; }
        public decimal scolist1 { get; set; }
        public decimal scolist2 { get; set; }
        public bool isPrezzoNetto { get; set; }
    }
}
