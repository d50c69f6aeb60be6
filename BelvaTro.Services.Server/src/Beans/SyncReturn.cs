using System.Runtime.Serialization;

namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// Stato di un ordine accodato: esito, messaggio, dati e numero SAP (-1 finché l'ordine non è stato eseguito).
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

        [DataMember]
        public int NumSAP { get; set; }
    }
}
