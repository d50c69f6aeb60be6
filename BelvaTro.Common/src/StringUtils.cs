/*
 * Provides small string helpers: case-insensitive literal replacement, taking characters from
 * either end of a string, and joining lists with commas and optional delimiters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BelvaTro.Common
{
    public static class StringUtils
    {
        public static string ReplaceCaseInsensitive(string testo, string cerca, string sostituisci)
        {
            // Escaping the search text makes it literal, and doubling '$' keeps the replacement
            // literal too. For example, replacing 'eur' with '$5' in 'Eur 3' gives '$5 3'.
            return Regex.Replace(testo, Regex.Escape(cerca), sostituisci.Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        public static string Left(string testo, int lunghezza)
        {
            // A length equal to or above the text length returns the text unchanged. A negative
            // length makes Substring throw, and the same holds in Right.
            return testo.Length <= lunghezza ? testo : testo.Substring(0, lunghezza);
        }

        public static string Right(string testo, int lunghezza)
        {
            return testo.Length <= lunghezza ? testo : testo.Substring(testo.Length - lunghezza);
        }

        public static string Truncate(string testo, int lunghezza)
        {
            // Unlike Left, this returns null for null input instead of throwing.
            return testo == null ? null : Left(testo, lunghezza);
        }

        /// <summary>
        /// Elenco separato da virgole, ogni valore racchiuso tra i delimitatori dati ("" per nessuno).
        /// </summary>
        public static string GetCommaSeparatedList(List<string> lista, string delimitatore)
        {
            // With delimiter "'" the list a, b becomes 'a','b'. An empty list gives an empty
            // string.
            return string.Join(",", lista.Select(s => delimitatore + s + delimitatore));
        }

        public static string GetLista(List<string> lista)
        {
            return GetCommaSeparatedList(lista, "");
        }
    }
}
