using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Rappresenta una riga delle operazioni di vendita.
    /// </summary>
    [Serializable]
    public class RigaVendita : EntityBase,ICloneable
    {
        #region Proprietà

        /// <summary>
        /// Sale line. Serializable and ICloneable. Clone gives a field-by-field copy, and Copy
        /// overwrites another instance.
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
        public BelvaTro.BusinessObjects.TipoRiga TipRiga { get; set; }
        public string ItemName { get; set; }
        public string Codtag { get; set; }
        public string CodTagOpe { get; set; }
        public Int32 IndTag { get; set; }

        /// <summary>
        /// Listino
        /// </summary>
        public Int32 LstPrz { get; set; }
        public string Causale { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// Prezzo netto del listino utilizzato
        /// </summary>
        public decimal PrzLst { get; set; }
        /// <summary>
        /// Sconto 1 del listino utilizzato
        /// </summary>
        public decimal Sco1Lst { get; set; }
        /// <summary>
        /// Sconto 2 del listino utilizzato
        /// </summary>
        public decimal Sco2Lst { get; set; }
        public decimal BaseLinePrice { get; set; }
        public decimal BaseLineDsc { get; set; }
        /// <summary>
        /// Prezzo unitario
        /// </summary>
        public decimal UnitPrice { get; set; }

        /// <summary>
        /// Prezzo unitario al netto delle scontistiche
        /// </summary>
        public decimal UnitPriceAftDsc { get; set; }
        public decimal Qta { get; set; }

        public decimal ScoRig1 { get; set; }
        public decimal ScoRig2 { get; set; }
        public decimal ScoRig3 { get; set; }
        public decimal ScoRig4 { get; set; }
        public decimal ScoTes1 { get; set; }
        public decimal ScoTes2 { get; set; }
        public string CodSve { get; set; }
        public string SCodSve { get; set; }

        /// <summary>
        /// Codice promo applicata a questa riga.
        /// </summary>
        public string CodPromo { get; set; }
        public string CodIva { get; set; }
        public decimal PrcIva { get; set; }

        /// <summary>
        /// Importo riga pima degli sconti di riga e degli sconti di testata
        /// </summary>
        public decimal ValRiga { get; set; }

        /// <summary>
        /// Importo riga dopo aver applicato sconti di riga e sconti di testata
        /// </summary>
        public decimal NetRiga { get; set; }

        /// <summary>
        /// Importo riga dopo aver applicato sconti di riga
        /// </summary>
        public decimal NetRigaNoScoTes { get; set; }

        /// <summary>
        /// Sconto in importo riga
        /// </summary>
        public decimal ImpSconto { get; set; }
        public decimal AbbRiga { get; set; }
        public decimal InmPrice { get; set; }
        public decimal ScoApp1 { get; set; }
        public decimal ScoApp2 { get; set; }
        /// <summary>
        /// A string here, though RigaBolletta keeps the same name as a Boolean.
        /// </summary>
        public string PrezzoNetto { get; set; }

        /// <summary>
        /// Per la vendita graduale
        /// </summary>
        public string Seriale { get; set; }

        /// <summary>
        /// Per la vendita graduale
        /// </summary>
        public string BaseType { get; set; }
        public int BaseId { get; set; }

        /// <summary>
        /// Riepilogo degli sconti merce associati a questa riga.
        /// </summary>
        public string ScontoMerce { get; set; }

        public string BuonoFidelity { get; set; }

        public string BatchNum { get; set; }

        public DateTime DataScadenzaLotto { get; set; }

        /// <summary>
        /// Indica se la riga è stata completamente rimborsata.
        /// </summary>
        public string Rimborsato { get; set; }

        public string Uid_Rimborso { get; set; }


        /// <summary>
        /// IDlocale dell'interscambio di provenienza del reso
        /// </summary>
        public int IDIntercReso { get; set; }

        /// <summary>
        /// Numero operazione (NumSco) cui appartiene la riga di reso
        /// </summary>
        public int NumScoReso { get; set; }

        /// <summary>
        /// Cassa cui appartiene la riga di origine (come finisce la fattura: _N, _1, _2 ecc.
        /// </summary>
        public int NumCasReso { get; set; }

        /// <summary>
        /// Numero riga della bolletta da cui arriva il reso
        /// </summary>
        public int NumRigaReso { get; set; }

        public int IdLocaleSospeso { get; set; }

        public string BarcodeFidelity { get; set; }
        public string BarcodePromo { get; set; }

        public int DocEntryOrd { get; set; }

        public string ObjTypeOrd { get; set; }

        public string BarcodeTesseraSconto { get; set; }
        #endregion

        #region Proprietà spedizione merce

        public int Reparto { get; set; }

        #endregion

        #region Gestione degli sconti

        public string CodBruciatura { get; set; }

        #endregion

        #region Promo x3

        public int IdCluster { get; set; }

        public string TipoClusterPromo { get; set; }

        public int IdPremio { get; set; }

        public int Fase { get; set; }

        public string ArticoloOriginale { get; set; }

        #endregion

        #region TDC

        /// <summary>
        /// Descrzione da stampare sullo scontrino fiscale (inserita solo nel caso di articoli EAN128)
        /// </summary>
        public string DescrizioneScontrino { get; set; }
        #endregion

        #region IClonable Members

        /// <summary>
        /// Builds a new RigaVendita and copies the listed properties one by one, so the result is
        /// always a base RigaVendita even when this is a subclass. Any property added to the class
        /// is not copied unless it is also listed here. Reference-typed values are shared, not
        /// duplicated.
        /// </summary>
        public virtual object Clone()
        {
            RigaVendita clone = new RigaVendita();
            clone.AbbRiga = this.AbbRiga;
            clone.Barcode = this.Barcode;
            clone.BaseId = this.BaseId;
            clone.BaseLineDsc = this.BaseLineDsc;
            clone.BaseLinePrice = this.BaseLinePrice;
            clone.BaseType = this.BaseType;
            clone.BatchNum = this.BatchNum;
            clone.BuonoFidelity = this.BuonoFidelity;
            clone.CamDiv = this.CamDiv;
            clone.Causale = this.Causale;
            clone.CodIva = this.CodIva;
            clone.CodMag = this.CodMag;
            clone.CodPromo = this.CodPromo;
            clone.CodSve = this.CodSve;
            clone.Codtag = this.Codtag;
            clone.CodTagOpe = this.CodTagOpe;
            clone.DataScadenzaLotto = this.DataScadenzaLotto;
            clone.DatSco = this.DatSco;
            clone.DocCur = this.DocCur;
            clone.Guid = this.Guid;
            clone.ID = this.ID;
            clone.ID_Locale = this.ID_Locale;
            clone.ID_Riga = this.ID_Riga;
            clone.IDIntercReso = this.IDIntercReso;
            clone.IdLocaleSospeso = this.IdLocaleSospeso;
            clone.ImpSconto = this.ImpSconto;
            clone.IndTag = this.IndTag;
            clone.InmPrice = this.InmPrice;
            clone.ItemCode = this.ItemCode;
            clone.ItemName = this.ItemName;
            clone.LstPrz = this.LstPrz;
            clone.NetRiga = this.NetRiga;
            clone.NetRigaNoScoTes = this.NetRigaNoScoTes;
            clone.Note = this.Note;
            clone.NumCas = this.NumCas;
            clone.NumCasReso = this.NumCasReso;
            clone.NumScoReso = this.NumScoReso;
            clone.NumRigaReso = this.NumRigaReso;
            clone.PrcIva = this.PrcIva;
            clone.PrezzoNetto = this.PrezzoNetto;
            clone.PrzLst = this.PrzLst;
            clone.Qta = this.Qta;
            clone.Rimborsato = this.Rimborsato;
            clone.Uid_Rimborso = this.Uid_Rimborso;
            clone.BarcodeTesseraSconto = this.BarcodeTesseraSconto;
            clone.Reparto = this.Reparto;
            clone.Sco1Lst = this.Sco1Lst;
            clone.Sco2Lst = this.Sco2Lst;
            clone.ScoApp1 = this.ScoApp1;
            clone.ScoApp2 = this.ScoApp2;
            clone.SCodSve = this.SCodSve;
            clone.ScontoMerce = this.ScontoMerce;
            clone.ScoRig1 = this.ScoRig1;
            clone.ScoRig2 = this.ScoRig2;
            clone.ScoRig3 = this.ScoRig3;
            clone.ScoRig4 = this.ScoRig4;
            clone.ScoTes1 = this.ScoTes1;
            clone.ScoTes2 = this.ScoTes2;
            clone.Seriale = this.Seriale;
            clone.SlpCode = this.SlpCode;
            clone.SlpName = this.SlpName;
            clone.TipRiga = this.TipRiga;
            clone.UnitPrice = this.UnitPrice;
            clone.UnitPriceAftDsc = this.UnitPriceAftDsc;
            clone.ValRiga = this.ValRiga;
            clone.BarcodeFidelity = this.BarcodeFidelity;
            clone.BarcodePromo = this.BarcodePromo;
            clone.DocEntryOrd = this.DocEntryOrd;
            clone.ObjTypeOrd = this.ObjTypeOrd;
            clone.CodBruciatura = this.CodBruciatura;
            clone.IdCluster = this.IdCluster;
            clone.TipoClusterPromo = this.TipoClusterPromo;
            clone.IdPremio = this.IdPremio;
            clone.Fase = this.Fase;
            clone.ArticoloOriginale = this.ArticoloOriginale;

            clone.DescrizioneScontrino = this.DescrizioneScontrino;

            // The ExtProperties entries are added to the clone's own dictionary, so the two
            // dictionaries are separate, but the values in them are the same objects.
            foreach (var kvp in this.ExtProperties)
            {
                clone.ExtProperties.Add(kvp.Key, kvp.Value);
            }

            return clone;
        }

        /// <summary>
        /// sovrascrive i dati nell'oggetto to con i dati presenti in this.
        /// </summary>
        /// <param name="to"></param>
        public void Copy(RigaVendita to)
        {
            // Reflects over the runtime type of this, not of to. SetValue only succeeds if to is
            // that runtime type or derives from it, and it copies every public instance property
            // that has a setter, including ones added later.
            var p = this.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

            foreach (var prop in p)
            {
                // This is a shallow copy, so to ends up sharing the same reference-typed values as
                // this.
                prop.SetValue(to, prop.GetValue(this));
            }

            // Keys already in to are overwritten, and new keys are added. Keys that exist only in
            // to stay as they are, so the two dictionaries are merged, not replaced.
            foreach (var kvp in this.ExtProperties)
            {
                if (to.ExtProperties.ContainsKey(kvp.Key))
                    to.ExtProperties[kvp.Key] = kvp.Value;
                else
                    to.ExtProperties.Add(kvp.Key, kvp.Value);
            }
        }
        #endregion
    }
}
