/*
 * Holds configuration for a client database: company and price-list numbers, up to three sync
 * endpoints each with its own port, timing and size limits, flags that switch individual sync
 * areas on or off, and nested settings for suspended receipts, tax free and country. Unlike most
 * types here, it does not derive from EntityBase. It has only public read/write properties and the
 * implicit parameterless constructor, which is the shape XmlSerializer needs.
 */
using System;
using System.Xml.Serialization;

namespace BelvaTro.BusinessObjects
{
    public class ClientDBConfig
    {
        public string Azienda { get; set; }
        public int IDIntercompany { get; set; }
        public int Listino { get; set; }
        /// <summary>
        /// SyncSoa, SyncSoa2 and SyncSoa3 each pair with the Porta_ property of the same suffix; a
        /// port that is never set stays 0.
        /// </summary>
        public string SyncSoa { get; set; }
        public int Porta_SyncSoa { get; set; }
        public string SyncSoa2 { get; set; }     
        public int Porta_SyncSoa2 { get; set; }
        public string SyncSoa3 { get; set; }
        public int Porta_SyncSoa3 { get; set; }
        public long TimeOut { get; set; }
        public long DimParti { get; set; }
        public long MaxChoose { get; set; }
        public int MaxSyncTime { get; set; }
        /// <summary>
        /// Unset DateTime values here are DateTime.MinValue, not null.
        /// </summary>
        public DateTime FromSyncTime { get; set; }
        public DateTime ToSyncTime { get; set; }
        public string CodCliente { get; set; }
        public string DescrizioneCliente { get; set; }
        public string DescrizioneBreveCliente { get; set; }
        public int PriceDec { get; set; }
        public string HostName { get; set; }
        public AddOnType AddOnType { get; set; }
        public bool SyncCard { get; set; }
        public bool SyncDocument { get; set; }
        public bool SyncVendite { get; set; }
        public bool SyncContovisione { get; set; }
        public bool SyncMovimenticassa { get; set; }
        public bool SyncPayment { get; set; }
        public bool SyncFatture { get; set; }
        public bool SyncGiornate { get; set; }
        public int CtgImg1 { get; set; }
        public int CtgImg2 { get; set; }
        public string ServerCode { get; set; }
        public int SyncSOAID { get; set; }
        public string Version { get; set; }
        public string ControlloFido { get; set; }
        public Int16 SuitAddOnType { get; set; }
        public string ModificaCard { get; set; }
        public GestioneScontrinoSospeso ScontrinoSospeso { get; set; }
        public string CodeNazione { get; set; }
        public Nazione Nazione { get; set; }
        public GestioneTaxFree TaxFree { get; set; }
        public int Listino2 { get; set; }
        public bool Replica { get; set; }
        //*** Timer trasferimenti
        public int SyncTrasfTimer { get; set; }
        public string NumerSede { get; set; }
        public string IsRtFiscal { get; set; }
        public string ListinoMaster { get; set; }
    }
}
