/*
 * Provides an extension method that checks a list of Autorizzazione for a given Funzione.
 */
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    public static class AuthUtility
    {
        /// <summary>
        /// The first entry whose Chiave equals funzione decides the result, which is true only when
        /// Valore is exactly "Y" (case-sensitive). Later duplicates are ignored, and no match
        /// returns false.
        /// </summary>
        public static bool HasFunction(this List<Autorizzazione> autorizzazioni,Funzione funzione)
        {
            foreach (Autorizzazione f in autorizzazioni)
            {
                if (f.Chiave == funzione)
                    return (f.Valore.Equals("Y"));
            }
            return false;
        }
    }
}
