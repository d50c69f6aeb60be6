using System.Runtime.Serialization;

namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// Stato di un ordine accodato: esito, messaggio e dati restituiti.
    /// </summary>
    [DataContract]
    public class SyncReturn
    {
        [DataMember]
        public bool Result { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public byte[] Dati { get; set; }
    }
}
