using System.Runtime.Serialization;

namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// Configurazione del client (SOAID) sull'azienda: magazzino del punto vendita, accettazione dei
    /// dati delle card e possibilità di modificare card di altri magazzini ("Y"/"N").
    /// </summary>
    [DataContract]
    public class DBConfiguration
    {
        [DataMember]
        public int SOAID { get; set; }

        [DataMember]
        public string Azienda { get; set; }

        [DataMember]
        public string Magazzino { get; set; }

        [DataMember]
        public bool AccettaDati { get; set; }

        [DataMember]
        public string ModificaCard { get; set; }
    }
}
