using System.Runtime.Serialization;

namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// Dati che il client comunica al server sulla propria installazione.
    /// </summary>
    [DataContract]
    public class ClientData
    {
        [DataMember]
        public string HostName { get; set; }

        [DataMember]
        public string Version { get; set; }
    }
}
