namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Dati di testata di un documento SAP di contabilizzazione oltre a cliente, data e righe: magazzino
    /// del negozio, riferimento, note e causale.
    /// </summary>
    public class DocumentExt
    {
        public DocumentExt()
        {
            CodMag = "";
            NumAtCard = "";
            Comments = "";
            Causale = "";
        }

        public string CodMag { get; set; }

        public string NumAtCard { get; set; }

        public string Comments { get; set; }

        public string Causale { get; set; }
    }
}
