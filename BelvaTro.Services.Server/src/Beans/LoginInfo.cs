using System.Runtime.Serialization;

namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// Esito del login: Result indica se la sequenza è corretta, Message il testo per il client.
    /// </summary>
    [DataContract]
    public class LoginInfo
    {
        public LoginInfo(bool result, string message)
        {
            Result = result;
            Message = message;
        }

        [DataMember]
        public bool Result { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
