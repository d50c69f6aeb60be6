using System.Runtime.Serialization;

namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// Parte di un pacchetto di aggiornamento: i byte da StartPos in poi, e se è l'ultima parte.
    /// </summary>
    [DataContract]
    public class PartialUpdate
    {
        [DataMember]
        public int IDUpdate { get; set; }

        [DataMember]
        public int StartPos { get; set; }

        [DataMember]
        public byte[] Data { get; set; }

        [DataMember]
        public bool Completed { get; set; }
    }
}
