using System;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessLayer;
using BelvaTro.Common;

using BelvaTro.BusinessObjects;

#region mineZo
namespace BelvaTro.BusinessLayer._prileBex
{
    public class ErroremineZo
    {
        public ErroremineZo()
        {
            // Thirty slots cover indexes 0 to 29 per the existing comment; a Tg setter can still
            // replace the array with one of another length, so readers should check Length.
            Tg = new int[30]; // 30 perchè il max attuale è 29
        }


        public string cd_TipDoc { get; set; }
        public string NumDoc { get; set; }
        public string RifRiga { get; set; }

        public DateTime DataDoc { get; set; }

        public string ReturnValue { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Holds non-blocking notices, such as a row searched for but not found, kept apart from
        /// ErrorMessage.
        /// </summary>
        public string Note { get; set; } //per comunicazioni non importanti tipo quando si cerca la riga, ma non la si trova, va bene lo stesso, non è un errore bloccante      
        public int id_barcode { get; set; } //per gestire il codice barcode 

        public int[] Tg { get; set; } //Per contenere le note varie in tinyint
        public string cd_magNeg { get; set; } // per conservare i magazzini ricavati da conto
        public string cd_magDest { get; set; }

    }
}
#endregion mineZo
