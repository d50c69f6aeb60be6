using System.Runtime.Serialization;

namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// Errore di validazione restituito al client insieme all'esito di un servizio.
    /// </summary>
    [DataContract]
    public class ServiceValidationError
    {
        public ServiceValidationError(string errorCode, string errorDescription)
        {
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
        }

        [DataMember]
        public string ErrorCode { get; set; }

        [DataMember]
        public string ErrorDescription { get; set; }
    }
}
