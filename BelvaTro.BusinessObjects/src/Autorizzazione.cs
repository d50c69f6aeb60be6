/*
 * A serializable record that links a Funzione key to a Valore string and a Usercode.
 * AuthUtility.HasFunction treats only "Y" as granted.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    [Serializable]
    public class Autorizzazione : EntityBase
    {
        public Funzione Chiave { get; set; }
        public string Valore { get; set; }
        public string Usercode { get; set; }
    }
}
