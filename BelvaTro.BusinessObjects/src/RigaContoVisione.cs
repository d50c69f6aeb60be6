/*
 * Holds one conto visione line as public auto-properties with no behaviour. The members fall into
 * pricing fields, the goods-shipment pair CodMagTo and Stato, and lot data. The class shares many
 * member names with RigaBolletta. Among other differences it has no Guid, CodSve, SCodSve or promo
 * members, and some shared names differ in type or casing. Nothing keeps the amounts consistent,
 * and unset dates stay DateTime.MinValue.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Rappresenta una riga del conto visione.
    /// </summary>
    public class RigaContoVisione : EntityBase
    {
        #region Proprietà
        public Int32 ID { get; set; }
        public int ID_Locale { get; set; }
        public int ID_Riga { get; set; }
        public string Barcode { get; set; }
        public string CodMag { get; set; }
        public int NumCas { get; set; }
        public string DocCur { get; set; }
        public decimal CamDiv { get; set; }
        public DateTime DatSco { get; set; }
        public int SlpCode { get; set; }
        public string SlpName { get; set; }
        public string ItemCode { get; set; }
        public BelvaTro.BusinessObjects.TipoRiga TipRiga { get; set; }
        public string Causale { get; set; }
        public string Note { get; set; }
        public string ItemName { get; set; }
        public string Codtag { get; set; }
        public string CodTagOpe { get; set; }
        public Int32 IndTag { get; set; }
        public Int32 LstPrz { get; set; }
        public decimal PrzLst { get; set; }
        public decimal Sco1Lst { get; set; }
        public decimal Sco2Lst { get; set; }
        public decimal BaseLinePrice { get; set; }
        public decimal BaseLineDsc { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Qta { get; set; }
        public decimal ScoRig1 { get; set; }
        public decimal ScoRig2 { get; set; }
        public decimal ScoRig3 { get; set; }
        public decimal ScoRig4 { get; set; }
        public decimal ScoTes1 { get; set; }
        public decimal ScoTes2 { get; set; }
        public string CodIva { get; set; }
        public decimal PrcIva { get; set; }
        public decimal ValRiga { get; set; }
        public decimal NetRiga { get; set; }
        public decimal ImpSconto { get; set; }
        public decimal AbbRiga { get; set; }
        public decimal InmPrice { get; set; }
        public decimal ScoApp1 { get; set; }
        public decimal ScoApp2 { get; set; }
        /// <summary>
        /// PrezzoNetto is a string here, whereas RigaBolletta declares a Boolean with the same
        /// name. Copying between the two types by name therefore needs an explicit conversion.
        /// </summary>
        public string PrezzoNetto { get; set; }
        #endregion

        #region Proprietà spedizione merce
        /// <summary>
        /// CodMagTo and Stato are free strings, and this class enforces no set of allowed Stato
        /// values.
        /// </summary>
        public string CodMagTo { get; set; }
        public string Stato { get; set; }
        #endregion

        public string Seriale { get; set; }

        public string BatchNum { get; set; }

        /// <summary>
        /// ScontoMerce has a capital M, unlike Scontomerce in RigaBolletta, so case-sensitive name
        /// matching will not pair them.
        /// </summary>
        public string ScontoMerce { get; set; }

        public DateTime DataScadenzaLotto { get; set; }
    }
}
