/*
 * An EntityBase record for a card with a 64-bit NumCard and string flags such as Attivo and
 * Predefinita.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class CardFidelity:EntityBase
    {
        public Int64 NumCard { get; set; }
        public string CodFidelity { get; set; }
        public string Attivo { get; set; }
        /// <summary>
        /// These dates are nullable, so null means not set, whereas a non-nullable DateTime would
        /// start at DateTime.MinValue.
        /// </summary>
        public DateTime? DataAssociazioneCliente { get; set; }
        public int ID_Cluster { get; set; }
        public DateTime? DataInserimento { get; set; }
        public DateTime? DataAggiornamento { get; set; }
        public string Predefinita { get; set; }
        public string Canale { get; set; }
        public DateTime? DataBlocco { get; set; }
        public string NegozioBlocco { get; set; }
        public int OnServer { get; set; }
    }
}
