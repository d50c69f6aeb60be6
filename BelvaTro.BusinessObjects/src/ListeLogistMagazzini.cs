/*
 * Pairs an integer ID with a WhsCode, which the constructor sets to an empty string rather than
 * null.
 */
using BelvaTro.Common;
using BelvaTro.Common.Business;


namespace BelvaTro.BusinessObjects
{
    public class ListeLogistMagazzini:EntityBase
    {
        public int ID { get; set; }

        public string WhsCode { get; set; }

        public ListeLogistMagazzini()
        {
            WhsCode = "";
        }
    }
}
