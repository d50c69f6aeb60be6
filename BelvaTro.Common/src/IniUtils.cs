/*
 * Reads one value from an INI file by scanning its lines in order. It tracks the current section
 * header and matches section and key names case-insensitively.
 */
using System;
using System.IO;

namespace BelvaTro.Common
{
    public static class IniUtils
    {
        /// <summary>
        /// Valore della chiave nella sezione del file INI; stringa vuota se manca.
        /// </summary>
        public static string ReadIniData(string sezione, string chiave, string fileIni)
        {
            // Lines before the first header belong to no section and are never matched.
            string sezioneCorrente = null;
            foreach (string riga in File.ReadAllLines(fileIni))
            {
                string r = riga.Trim();
                if (r.StartsWith("[") && r.EndsWith("]"))
                    sezioneCorrente = r.Substring(1, r.Length - 2).Trim();
                else if (sezioneCorrente != null && sezioneCorrente.Equals(sezione, StringComparison.OrdinalIgnoreCase) && r.Contains("="))
                {
                    int uguale = r.IndexOf('=');
                    // Only the first '=' splits the line, so a value may itself contain '='. The
                    // value comes back untrimmed, so 'Path = C:\a' gives ' C:\a'. The first
                    // matching key wins, and a missing file makes ReadAllLines throw instead of
                    // returning empty.
                    if (r.Substring(0, uguale).Trim().Equals(chiave, StringComparison.OrdinalIgnoreCase))
                        return r.Substring(uguale + 1);
                }
            }
            return "";
        }
    }
}
