using System;
using BelvaTro.Common.Retail.Models;

namespace BelvaTro.Common.Retail.Interfacce
{
    /// <summary>
    /// The three file queries take a date and each return a single RTFile.
    /// </summary>
    public interface IRTStatus
    {
        RTStatus GetRtStatus();

        /*
         * Restituisce una lista di File attualmente in attesa di essere inviati
         */
        RTFile GetFilesToSend(DateTime date);

        /*
         * Restituisce una lista di File già inviati o comunque non più al centro di spcnso
         */
        RTFile GetOldFiles(DateTime date);

        /*
         * Restituisce una lista di File rifiutati da spcnso
         */
        RTFile GetRejectedFiles(DateTime date);
    }
}
