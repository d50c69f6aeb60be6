using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace BelvaTro.Common
{
    public static class SysUtils
    {
        /// <summary>
        /// Cartella dell'eseguibile in esecuzione (quella dell'assembly di ingresso, o della libreria
        /// quando non c'è un eseguibile gestito).
        /// </summary>
        public static string GetRunningAppPath()
        {
            Assembly asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return Path.GetDirectoryName(asm.Location);
        }

        /// <summary>
        /// Legge una risorsa incorporata nell'assembly: il nome esatto, altrimenti la risorsa il cui
        /// nome termina con "." + fileName. Null se non esiste.
        /// </summary>
        public static Stream ExtractFileStream(string fileName, Assembly assembly)
        {
            string nome = assembly.GetManifestResourceNames()
                .FirstOrDefault(r => r.Equals(fileName, StringComparison.OrdinalIgnoreCase) || r.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase));
            return nome == null ? null : assembly.GetManifestResourceStream(nome);
        }

        /// <summary>
        /// Sequenza casuale di indici (da sequenceMin a sequenceMax compresi) per la richiesta di accesso.
        /// </summary>
        public static int[] GetSequenceRequest(int sequenceMin, int sequenceMax, int sequenceLength)
        {
            int[] sequenza = new int[sequenceLength];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < sequenceLength; i++)
                {
                    rng.GetBytes(buffer);
                    sequenza[i] = sequenceMin + (int)(BitConverter.ToUInt32(buffer, 0) % (uint)(sequenceMax - sequenceMin + 1));
                }
            }
            return sequenza;
        }

        /// <summary>
        /// Stringa formata dai caratteri del token nelle posizioni della sequenza (un indice oltre la
        /// lunghezza del token riparte dall'inizio).
        /// </summary>
        public static string GetIndexedString(int[] sequence, string clientToken)
        {
            StringBuilder sb = new StringBuilder();
            foreach (int indice in sequence)
                sb.Append(clientToken[indice % clientToken.Length]);
            return sb.ToString();
        }
    }
}
