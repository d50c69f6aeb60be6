using System;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Classe Fornitore per i servizi telefonici.
    /// </summary>
    public class FornitoreServizio
    {
      
        public String Codice { get; set; }
        public String Descrizione { get; set; }
    }
}
