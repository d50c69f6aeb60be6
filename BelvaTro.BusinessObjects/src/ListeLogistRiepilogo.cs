/*
 * Pairs an ID with a DocEntry, ObjType and Boolean Stato; with no constructor, ObjType starts
 * null.
 */
using System;
using BelvaTro.Common;
using BelvaTro.Common.Business;


namespace BelvaTro.BusinessObjects
{
    public class ListeLogistRiepilogo:EntityBase
    {
        public int ID { get; set; }

        public int DocEntry { get; set; }

        public string ObjType { get; set; }

        public Boolean Stato { get; set; }

    }
}
