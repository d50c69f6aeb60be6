using System;
using System.Runtime.Serialization;

namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// Pacchetto di aggiornamento (database o software) disponibile per un client.
    /// </summary>
    [DataContract]
    public class PackUpdate
    {
        [DataMember]
        public int IDUpdate { get; set; }

        [DataMember]
        public string Descrizione { get; set; }

        [DataMember]
        public DateTime Data { get; set; }

        [DataMember]
        public long Size { get; set; }
    }
}
