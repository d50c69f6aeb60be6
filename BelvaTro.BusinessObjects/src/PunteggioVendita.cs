using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// One line of loyalty points per sale row; Liquidato starts false, meaning not yet settled.
    /// </summary>
    public class PunteggioVendita : EntityBase
    {
        ///<summary>
        /// Identificativo univoco della riga
        /// </summary>
        public int ID { get; set; }

        ///<summary>
        /// Codice magazzino
        /// </summary>
        public String CodMag { get; set; }

        ///<summary>
        /// Num Cassa
        /// </summary>
        public short NumCas { get; set; }

        ///<summary>
        /// Id_locale della testata vendita, può contenere un null
        /// </summary>
        public int IDLocale { get; set; }

        ///<summary>
        /// NumRigaDocumento
        /// </summary>
        public int RigaVendita { get; set; }

        ///<summary>
        /// SommaDegliSconti - il totale di spesa di un cliente 
        /// </summary>
        public decimal TotSco { get; set; }

        ///<summary>
        /// Punti Card
        /// </summary>
        public decimal Punti { get; set; }

        ///<summary>
        /// Sommatoria dell'imponibile
        /// </summary>
        public decimal Imponibile { get; set; }

        ///<summary>
        /// Num Card
        /// </summary>
        public long NumCard { get; set; }

        ///<summary>
        /// Tipo Punteggio (Vendita, scadenza o bonus inperiale)
        /// </summary>
        public TipoPuntegio Tipo { get; set; }

        ///<summary>
        /// Y Liquidato, N da liquidare
        /// </summary>
        public Boolean Liquidato { get; set; } = false;
    }
}
