using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// Esito booleano di un servizio con gli eventuali errori di validazione.
    /// </summary>
    [DataContract]
    public class BoolServiceResult
    {
        public BoolServiceResult(bool result, List<ServiceValidationError> validationErrors)
        {
            Result = result;
            ValidationErrors = validationErrors ?? new List<ServiceValidationError>();
        }

        [DataMember]
        public bool Result { get; set; }

        [DataMember]
        public List<ServiceValidationError> ValidationErrors { get; set; }
    }
}
