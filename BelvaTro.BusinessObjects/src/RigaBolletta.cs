/*
 * Carries the values of one bolletta line as public auto-properties on top of EntityBase, with no
 * logic of its own. Nothing here validates, computes or links fields, so totals, discounts and tax
 * values agree only as far as the code that fills them makes them agree. Value-type members start
 * at their defaults: an unset amount reads 0, a flag false and a date DateTime.MinValue. String
 * members start null.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Rappresenta una riga della bolletta.
    /// </summary>
    public class RigaBolletta : EntityBase
    {
        #region Proprietà

        /// <summary>
        /// ID, ID_Locale and ID_Riga are independent integers. The class does not derive one from
        /// another or check any of them for uniqueness.
        /// </summary>
        public Int32 ID { get; set; }
        public int ID_Locale { get; set; }
        public int ID_Riga { get; set; }
        public string Guid { get; set; }
        public string Barcode { get; set; }
        public string CodMag { get; set; }
        public int NumCas { get; set; }
        public string DocCur { get; set; }
        public decimal CamDiv { get; set; }
        public DateTime DatSco { get; set; }
        public int SlpCode { get; set; }
        public string SlpName { get; set; }
        public string ItemCode { get; set; }
        /// <summary>
        /// TipRiga is an enum value, so a new instance holds the enum's zero value until it is set.
        /// </summary>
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
        /// <summary>
        /// UnitPrice, Qta, the ScoRig and ScoTes values and the resulting ValRiga and NetRiga are
        /// each stored separately. Changing Qta does not update ValRiga or NetRiga.
        /// </summary>
        public decimal UnitPrice { get; set; }
        public decimal Qta { get; set; }
        public decimal ScoRig1 { get; set; }
        public decimal ScoRig2 { get; set; }
        public decimal ScoRig3 { get; set; }
        public decimal ScoRig4 { get; set; }
        public decimal ScoTes1 { get; set; }
        public decimal ScoTes2 { get; set; }
        public string CodSve { get; set; }
        public string SCodSve { get; set; }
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
        /// PrezzoNetto is a Boolean here and defaults to false.
        /// </summary>
        public Boolean PrezzoNetto { get; set; }

        public string Scontomerce { get; set; }

        public string UID { get; set; }

        public string Seriale { get; set; }

        public string BatchNum { get; set; }

        /// <summary>
        /// DataScadenzaLotto is non-nullable, so a line with no lot expiry keeps DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime DataScadenzaLotto { get; set; }

        public int IDIntercReso { get; set; }

        public int NumScoReso { get; set; }

        public int NumCasReso { get; set; }
        public int NumRigaReso { get; set; }

        public string CodBruciatura { get; set; }

        #region Promo x3

        /// <summary>
        /// The Promo x3 integers default to 0, and nothing here tells an unset value apart from an
        /// explicit 0.
        /// </summary>
        public int IdCluster { get; set; }
        public string TipoClusterPromo { get; set; }
        public int IdPremio { get; set; }
        public int Fase { get; set; }

        public string ArticoloOriginale { get; set; }

        #endregion

        #region Promo IT

        public string CodPromo { get; set; }

        #endregion
        #endregion
    }
}
