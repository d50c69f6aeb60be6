using System.Runtime.Serialization;

namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// Esito della creazione del pacchetto software: indirizzo da cui scaricarlo o messaggio di errore.
    /// </summary>
    [DataContract]
    public class CreateSwUpdateResult
    {
        [DataMember]
        public bool Result { get; set; }

        [DataMember]
        public string Uri { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
