/*
 * Carries print options and results: layout bytes, copy count, preview flag, the produced pdf
 * bytes and a success flag.
 */
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class ObjStampeDoc : EntityBase
    {
        public ObjStampeDoc()
        {
            this.Layout = null;
            // A new instance asks for one copy with Preview "Y" and result false, and pdf stays
            // null until it is filled.
            this.NumCopie = 1;
            this.Preview = "Y";
            this.result = false;
        }

        public byte[] Layout { get; set; }

        public int NumCopie { get; set; }

        public string Preview { get; set; }

        public byte[] pdf { get; set; }

        public bool result { get; set; }
    }
}
