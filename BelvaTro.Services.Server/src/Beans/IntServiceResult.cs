using System.Collections.Generic;
using System.Runtime.Serialization;
using BelvaTro.Services.Beans;

namespace BelvaTro.Server.Services.Beans
{
    /// <summary>
    /// Esito intero di un servizio (es. DocEntry del pagamento) con gli eventuali errori di validazione.
    /// </summary>
    [DataContract]
    public class IntServiceResult
    {
        public IntServiceResult(int result, List<ServiceValidationError> validationErrors)
        {
            Result = result;
            ValidationErrors = validationErrors ?? new List<ServiceValidationError>();
        }

        [DataMember]
        public int Result { get; set; }

        [DataMember]
        public List<ServiceValidationError> ValidationErrors { get; set; }
    }
}
