/*
 * Filter entity with two single strings, CardCodeDa and CardCodeA, and four string lists. The
 * constructor creates the four lists empty but leaves both single strings null.
 */
using System;
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    [Serializable]
    public class FiltroBP : Common.Business.EntityBase
    {
        public string CardCodeDa;
        public string CardCodeA;
        public List<string> Cardcode;
        public List<string> Aree;
        public List<string> PickPackPriority;
        public List<string> GruppiBP;
        public FiltroBP()
        {
            Cardcode = new List<string>();
            Aree = new List<string>();
            PickPackPriority = new List<string>();
            GruppiBP = new List<string>();
        }
    }
}
