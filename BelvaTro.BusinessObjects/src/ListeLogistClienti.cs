/*
 * Pairs an integer ID with a CardCode that the constructor starts as an empty string.
 */
using BelvaTro.Common;
using BelvaTro.Common.Business;


namespace BelvaTro.BusinessObjects
{
    public class ListeLogistClienti:EntityBase
    {
        public ListeLogistClienti()
        {
            CardCode = "";
        }

        public int ID { get; set; }

        public string CardCode { get; set; }
    }
}
