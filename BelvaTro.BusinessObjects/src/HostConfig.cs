/*
 * Carries per-host settings as plain settable properties with no constructor. Every string starts
 * as null, every number as zero and DataRT as DateTime.MinValue until a caller fills them. Unlike
 * most types here it does not derive from EntityBase. Most settings are string flags rather than
 * bool, so callers compare text values, and the type itself enforces no allowed set.
 */
using System;

namespace BelvaTro.BusinessObjects
{
    public class HostConfig
    {
        /// <summary>
        /// Int32 is the same type as int, so the spelling has no effect.
        /// </summary>
        public Int32 SOA_ID { get; set; }

        public string HostName { get; set; }

        public int SlpCode { get; set; }

        /// <summary>
        /// A short, so it cannot hold values above 32767.
        /// </summary>
        public short NumCassa { get; set; }

        public string UserID { get; set; }

        public string Magazzino { get; set; }

        public string MagazzinoVis { get; set; }

        public string GestApriChiudi { get; set; }

        public string TipoArrotondamento { get; set; }

        public string RfidDefault { get; set; }

        public string BOFF_ConsInt { get; set; }

        public string BOFF_OrdTrasf { get; set; }

        public string BOFF_RiscMerce { get; set; }

        public string BOFF_TrasfStock { get; set; }

        public string BOFF_CambioMagazz { get; set; }

        public string BOFF_RipSostituz { get; set; }

        public string DirectRate { get; set; }

        public string PagInDivisa { get; set; }

        public string ControlloGiacenza { get; set; }

        public string ControlloAlertGiacenza { get; set; }

        public string TipoControlloGiac { get; set; }

        public string ModPag_GiftCard { get; set; }

        public string ModPag_AccontoFinanziario { get; set; }

        public string BOFF_CaricoInt { get; set; }

        public string BOFF_Consegna { get; set; }

        public string BOFF_ResoF { get; set; }

        public string UsoVoucherEsclusivo { get; set; }

        public string DatiEstesiDDT { get; set; }

        public string BOFF_CambioTg { get; set; }

        public string GestChiusuraEstesa { get; set; }

        public string BOFF_DdtF { get; set; }

        public string BOFF_OrdrB2C { get; set; }

        public string BOFF_ResB2C { get; set; }

        public string Intercompany { get; set; }

        public string Inventario { get; set; }

        public string AccettaDati { get; set; }

        public string PrintGiftOnFP { get; set; }

        public string PrintAFOnFP { get; set; }

        public string PrintFidelityOnFP { get; set; }

        public string Cassaforte { get; set; }

        public string RiportoSaldoFondoCassa { get; set; }

        public string MatricolaStampante { get; set; }

        /// <summary>
        /// A DateTime value type, so an unset value reads as DateTime.MinValue, not null, and a
        /// null check cannot find it.
        /// </summary>
        public DateTime DataRT { get; set; }

        public string MCE_Enabled { get; set; }

        /// <summary>
        /// A short, not a string flag like GestChiusuraEstesa, so its unset value is 0.
        /// </summary>
        public short TipoChiusuraEstesa { get; set; }

        public string CassaMaster { get; set; }

        public string IdCassaMaster { get; set; }
    }
}
