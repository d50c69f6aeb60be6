/*
 * Defines a card record and an equality comparer for it. Card holds identity and contact data,
 * fiscal, administrative and delivery addresses, discount values and a list of CardFidelity
 * entries. CardComparer treats two cards as the same when their NumCard values match, so Distinct
 * or a HashSet<Card> built with it drops duplicates by card number. GetScontoTestata merges two
 * discount fields into one header discount, and Clone builds a new Card by copying a fixed set of
 * properties one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Equality rests on NumCard alone, so every other field, including ID and CardCode, is ignored
    /// by hashed collections and LINQ set operators that use this comparer.
    /// </summary>
    public class CardComparer : IEqualityComparer<Card>
    {
        /// <summary>
        /// Neither argument may be null: both are dereferenced to read NumCard, so a null argument
        /// throws NullReferenceException instead of returning false. Example: two Card objects with
        /// NumCard 1001 but different Nome compare equal, and Distinct keeps only the first one it
        /// meets.
        /// </summary>
        public bool Equals(Card emp1, Card emp2)
        {
            if (emp1.NumCard == emp2.NumCard)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hashes the same single field that Equals compares, which keeps the rule that equal cards
        /// share a hash code; a null obj throws here as well.
        /// </summary>
        public int GetHashCode(Card obj)
        {
            return obj.NumCard.GetHashCode();
        }
    }

    /// <summary>
    /// Mutable card record marked Serializable for runtime serializers that honour the attribute.
    /// Nullable dates such as DataNascita and DataScadenza hold null when unknown, while
    /// non-nullable numbers such as Fido, NFigli or ScontoTessera fall back to 0.
    /// </summary>
    [Serializable]
    public class Card : BelvaTro.Common.Business.EntityBase, ICloneable
    {
        public int ID { get; set; }
        /// <summary>
        /// This is the key CardComparer uses for both equality and hashing. Changing it on a card
        /// already stored in a HashSet or Dictionary built with that comparer leaves the entry
        /// filed under its old hash.
        /// </summary>
        public long NumCard { get; set; }
        public string CardCode { get; set; }
        public string WhsCode { get; set; }
        public string TipoCard { get; set; }
        public string Titolo { get; set; }
        public string Nome { get; set; }
        public string SecNome { get; set; }
        public string Cognome { get; set; }
        public string Via { get; set; }
        public string Cap { get; set; }
        public string Localita { get; set; }
        public string CodeProvincia { get; set; }
        public string Provincia { get; set; }
        public string CodeNazione { get; set; }
        public string Nazione { get; set; }
        public string Cellulare { get; set; }
        public string Telefono { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public DateTime? DataNascita { get; set; }
        public DateTime? DataRegistrazione { get; set; }
        public DateTime? DataScadenza { get; set; }
        public DateTime? DataRinnovo { get; set; }
        public DateTime? DataAttivazione { get; set; }
        public long LinkedCard { get; set; }
        public string PrjCode { get; set; }
        public string Sesso { get; set; }
        public string Nationality { get; set; }
        public string StatoCivile { get; set; }
        public string Professione { get; set; }
        public string ProfAltro { get; set; }
        public int NFigli { get; set; }
        public int NucleoFam { get; set; }
        public string Reparto { get; set; }
        public decimal Sconto1 { get; set; }
        public decimal Sconto2 { get; set; }
        public decimal Sconto1Tot { get; set; }
        public decimal Sconto2Tot { get; set; }
        public string Privacy0 { get; set; }
        public string Privacy1 { get; set; }
        public string Privacy2 { get; set; }
        public string Privacy3 { get; set; }
        public string Privacy4 { get; set; }
        public string Privacy5 { get; set; }
        public string Privacy6 { get; set; }
        public string Privacy7 { get; set; }
        public string Privacy8 { get; set; }
        public string Misura1 { get; set; }
        public string Misura2 { get; set; }
        public string Misura3 { get; set; }
        public string Misura4 { get; set; }
        public string Misura5 { get; set; }
        public string Misura6 { get; set; }
        public string Misura7 { get; set; }
        public string Misura8 { get; set; }
        public int OnServer { get; set; }
        public string ToSync { get; set; }
        public string CoFi { get; set; }
        public string PIva { get; set; }
        public string NumCivico { get; set; }
        public string PassPortNum { get; set; }
        public DateTime? PassPortScad { get; set; }
        /// <summary>
        /// Indica quale tab della sezione dati fiscali è aperta:
        /// Y: Cliente persona Fisica
        /// N: Cliente non persona Fisica
        /// </summary>
        public string PersonaFisica { get; set; }
        public string RagSociale { get; set; }
        public string ViaFiscale { get; set; }
        public string NumCivicoFisc { get; set; }
        public string CapFiscale { get; set; }
        public string LocalitaFisc { get; set; }
        public string CodeProvinciaFisc { get; set; }
        public string ProvinciaFisc { get; set; }
        public string CodeNazioneFisc { get; set; }
        public string NazioneFisc { get; set; }
        public string ViaAmminist { get; set; }
        public string NumCivicoAmminist { get; set; }
        public string CapAmminist { get; set; }
        public string LocalitaAmminist { get; set; }
        public string CodeProvinciaAmminist { get; set; }
        public string ProvinciaAmminist { get; set; }
        public string CodeNazioneAmminist { get; set; }
        public string NazioneAmminist { get; set; }

        public string ViaConsegna { get; set; }
        public string NumCivicoConsegna { get; set; }
        public string CapConsegna { get; set; }
        public string LocalitaConsegna { get; set; }
        public string CodeProvinciaConsegna { get; set; }
        public string CodeNazioneConsegna { get; set; }
        public string EsenzioneIVA { get; set; }
        public string CodiceSAP { get; set; }
        public string DocumentoNum { get; set; }
        public string TipoDocumento { get; set; }
        public string TipoDocumentoOther { get; set; }
        public DateTime? ScadDocumento { get; set; }
        public decimal Fido { get; set; }
        public string FidoStandard { get; set; }
        public string CoFiFattura { get; set; }
        public string PIvaFattura { get; set; }
        public string CardID { get; set; }
        public string Note { get; set; }
        public decimal ScontoRaggiunto { get; set; }
        public string FidelityAttiva { get; set; }
        public bool PuntiBonus { get; set; }
        public bool IsServer { get; set; } = false; //Se la card proviene da un server SAP

        /// <summary>
        /// The constructor sets this to an empty list, so it is non-null on a new Card unless a
        /// caller later assigns null.
        /// </summary>
        public List<CardFidelity> Fidelities { get; set; }

        public short SlpCode { get; set; }
        public int DocEntry { get; set; }
        public string TFDocumentNumber { get; set; }
        public string TFDocumentType { get; set; }
        public string TFDocumentCountry { get; set; }
        public DateTime? TFDocumentExpiryDate { get; set; }
        public string PECAddr { get; set; }
        public string IPACodePA { get; set; }
        public string BarcodeTesseraSconto { get; set; }
        public decimal ScontoTessera { get; set; }
        public DateTime? DataInserimento { get; set; }
        public DateTime? DataAggiornamento { get; set; }

        public bool IsNew { get; set; }

        public string IsPhygital { get; set; }

        //*** Per ottenere lo sconto di testata da applicare sulle righe dei documenti
        public decimal GetScontoTestata()
        {
            // Returns the larger of the two values, never their sum. Example: Sconto1Tot 10 and
            // ScontoRaggiunto 15 give 15, and with both at 0 the result is 0.
            return Math.Max(Sconto1Tot, ScontoRaggiunto);
        }

        public Card()
        {
            // Fidelities is the only member the constructor initializes; every string property
            // starts as null.
            Fidelities = new List<CardFidelity>();
        }

        /// <summary>
        /// Returns the copy typed as object, so callers must cast it back to Card. Each value is
        /// copied by plain assignment. Every copied value is a string, a value type or a nullable
        /// value, so the copy shares no mutable object with the source. The clone keeps the fresh
        /// empty Fidelities list from its constructor rather than the source's entries.
        /// </summary>
        public object Clone()
        {
            // Properties not assigned below keep the values of a new Card. These include SecNome,
            // Nationality, IsServer, IsNew, IsPhygital, PECAddr, IPACodePA, BarcodeTesseraSconto,
            // ScontoTessera, DataInserimento and DataAggiornamento, plus any state held in
            // EntityBase. A property added to Card reaches the clone only if an assignment for it
            // is added here.
            Card oCard = new Card();
            oCard.ID = this.ID;
            oCard.NumCard = this.NumCard;
            oCard.CardCode = this.CardCode;
            oCard.WhsCode = this.WhsCode;
            oCard.TipoCard = this.TipoCard;
            oCard.Titolo = this.Titolo;
            oCard.Nome = this.Nome;
            oCard.Cognome = this.Cognome;
            oCard.Via = this.Via;
            oCard.Cap = this.Cap;
            oCard.Localita = this.Localita;
            oCard.CodeProvincia = this.CodeProvincia;
            oCard.Provincia = this.Provincia;
            oCard.CodeNazione = this.CodeNazione;
            oCard.Nazione = this.Nazione;
            oCard.Cellulare = this.Cellulare;
            oCard.Telefono = this.Telefono;
            oCard.Fax = this.Fax;
            oCard.Email = this.Email;
            oCard.DataNascita = this.DataNascita;
            oCard.DataRegistrazione = this.DataRegistrazione;
            oCard.DataScadenza = this.DataScadenza;
            oCard.DataRinnovo = this.DataRinnovo;
            oCard.DataAttivazione = this.DataAttivazione;
            oCard.LinkedCard = this.LinkedCard;
            oCard.PrjCode = this.PrjCode;
            oCard.Sesso = this.Sesso;
            oCard.StatoCivile = this.StatoCivile;
            oCard.Professione = this.Professione;
            oCard.ProfAltro = this.ProfAltro;
            oCard.NFigli = this.NFigli;
            oCard.NucleoFam = this.NucleoFam;
            oCard.Reparto = this.Reparto;
            oCard.Sconto1 = this.Sconto1;
            oCard.Sconto2 = this.Sconto2;
            oCard.Sconto1Tot = this.Sconto1Tot;
            oCard.Sconto2Tot = this.Sconto2Tot;
            oCard.Privacy0 = this.Privacy0;
            oCard.Privacy1 = this.Privacy1;
            oCard.Privacy2 = this.Privacy2;
            oCard.Privacy3 = this.Privacy3;
            oCard.Privacy4 = this.Privacy4;
            oCard.Privacy5 = this.Privacy5;
            oCard.Privacy6 = this.Privacy6;
            oCard.Privacy7 = this.Privacy7;
            oCard.Privacy8 = this.Privacy8;
            oCard.Misura1 = this.Misura1;
            oCard.Misura2 = this.Misura2;
            oCard.Misura3 = this.Misura3;
            oCard.Misura4 = this.Misura4;
            oCard.Misura5 = this.Misura5;
            oCard.Misura6 = this.Misura6;
            oCard.Misura7 = this.Misura7;
            oCard.Misura8 = this.Misura8;
            oCard.OnServer = this.OnServer;
            oCard.ToSync = this.ToSync;
            oCard.CoFi = this.CoFi;
            oCard.PIva = this.PIva;
            oCard.NumCivico = this.NumCivico;
            oCard.PassPortNum = this.PassPortNum;
            oCard.PassPortScad = this.PassPortScad;

            oCard.PersonaFisica = this.PersonaFisica;
            oCard.RagSociale = this.RagSociale;
            oCard.ViaFiscale = this.ViaFiscale;
            oCard.NumCivicoFisc = this.NumCivicoFisc;
            oCard.CapFiscale = this.CapFiscale;
            oCard.LocalitaFisc = this.LocalitaFisc;
            oCard.CodeProvinciaFisc = this.CodeProvinciaFisc;
            oCard.ProvinciaFisc = this.ProvinciaFisc;
            oCard.CodeNazioneFisc = this.CodeNazioneFisc;
            oCard.NazioneFisc = this.NazioneFisc;
            oCard.ViaAmminist = this.ViaAmminist;
            oCard.NumCivicoAmminist = this.NumCivicoAmminist;
            oCard.CapAmminist = this.CapAmminist;
            oCard.LocalitaAmminist = this.LocalitaAmminist;
            oCard.CodeProvinciaAmminist = this.CodeProvinciaAmminist;
            oCard.ProvinciaAmminist = this.ProvinciaAmminist;
            oCard.CodeNazioneAmminist = this.CodeNazioneAmminist;
            oCard.NazioneAmminist = this.NazioneAmminist;

            oCard.ViaConsegna = this.ViaConsegna;
            oCard.NumCivicoConsegna = this.NumCivicoConsegna;
            oCard.CapConsegna = this.CapConsegna;
            oCard.LocalitaConsegna = this.LocalitaConsegna;
            oCard.CodeProvinciaConsegna = this.CodeProvinciaConsegna;
            oCard.CodeNazioneConsegna = this.CodeNazioneConsegna;
            oCard.EsenzioneIVA = this.EsenzioneIVA;
            oCard.CodiceSAP = this.CodiceSAP;
            oCard.DocumentoNum = this.DocumentoNum;
            oCard.TipoDocumento = this.TipoDocumento;
            oCard.TipoDocumentoOther = this.TipoDocumentoOther;
            oCard.ScadDocumento = this.ScadDocumento;
            oCard.Fido = this.Fido;
            oCard.FidoStandard = this.FidoStandard;
            oCard.CoFiFattura = this.CoFiFattura;
            oCard.PIvaFattura = this.PIvaFattura;
            oCard.CardID = this.CardID;
            oCard.Note = this.Note;

            oCard.ScontoRaggiunto = this.ScontoRaggiunto;
            oCard.FidelityAttiva = this.FidelityAttiva;

            oCard.PuntiBonus = this.PuntiBonus;

            oCard.SlpCode = this.SlpCode;
            oCard.DocEntry = this.DocEntry;
            oCard.TFDocumentNumber = this.TFDocumentNumber;
            oCard.TFDocumentType = this.TFDocumentType;
            oCard.TFDocumentCountry = this.TFDocumentCountry;
            oCard.TFDocumentExpiryDate = this.TFDocumentExpiryDate;
            return oCard;
        }

    }
}
