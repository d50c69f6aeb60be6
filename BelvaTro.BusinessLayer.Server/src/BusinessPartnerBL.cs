/*
 * Creates and updates customer cards together with the SAP business partner they map to, and
 * answers read queries on partners, addresses, credit limit, balance and discount data. Creation
 * and update follow one path: PreparaCard fills a missing partner code into the card row, CardBL
 * validates the card, ScriviBP opens the SAP company named after the connection's database and
 * calls CreateBP or AggiornaBP, which both fill the partner through ImpostaDatiBP, and only then
 * does CardBL store the card. Failures are collected in ValidationErrors, which each create or
 * update call clears first. Credit-limit changes write a history row and the card update in one
 * transaction.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using SAPbobsCOM;

using BelvaTro.BusinessLayer;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Common.SAP;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Clienti del server: la card (PELBEVO_CARD) e il business partner SAP (OCRD/CRD1) a cui corrisponde,
    /// scritto tramite DI API; indirizzi, dati, fido e suo storico, validità, saldo, sconto raggiunto e
    /// tessera sconto del cliente.
    /// </summary>
    public class BusinessPartnerBL : BaseBL
    {
        /// <summary>
        /// Codice del business partner SAP associato alla card; stringa vuota se la card non ne ha.
        /// </summary>
        public string GetCardCode(long cardCode)
        {
            // Stays empty when no card has that number, so callers get "" rather than an exception
            // for an unknown card.
            string result = "";
            string sql = "SELECT CardCode FROM PELBEVO_CARD WHERE numCard = @numcard";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "numcard", DbType.Int64, cardCode);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        result = DataUtils.ReadString(dr["CardCode"]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Indica se il business partner esiste in SAP (OCRD).
        /// </summary>
        public bool BPExists(string cardCode)
        {
            string sql = "SELECT COUNT(*) FROM OCRD WHERE CardCode = @cardcode";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "cardcode", DbType.String, cardCode);
                // Any matching row counts, so the result is true exactly when COUNT(*) is 1 or
                // more.
                return Convert.ToInt32(database.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// Crea la card e il business partner SAP che le corrisponde. La card senza codice BP prende il
        /// codice "C" + numero card. Il BP si scrive solo se la card è valida, la card solo se il BP c'è.
        /// </summary>
        public virtual bool CreaCard(DataRow card, int SOAID, bool accettaDati, bool forzaPrefissoPIVA, bool forzaLunghezzaPIVA, bool forzaCF)
        {
            // Clearing first means the list holds only the errors of this call, including any from
            // CardBL copied in below.
            ValidationErrors.Clear();
            CardBL cardBL = GetCardBL();
            // PreparaCard may write a generated code into the caller's row, so the same row passed
            // to RegistraCard later already carries the partner code used in SAP.
            Card c = PreparaCard(cardBL, card);

            if (!cardBL.ValidaCard(c, forzaPrefissoPIVA, forzaLunghezzaPIVA, forzaCF))
            {
                ValidationErrors.AddRange(cardBL.GetLastValidationErrors());
                return false;
            }
            // Always asks for creation; if the partner already exists CreateBP still returns true
            // but leaves BPBLERROR04 in ValidationErrors, so a successful call can come back with
            // that message in the list.
            if (!ScriviBP(c, true))
            {
                return false;
            }
            // Runs only after the partner step succeeded; if it fails here the partner written
            // just before stays in SAP and the card errors are appended.
            if (!cardBL.RegistraCard(card, SOAID, accettaDati, forzaPrefissoPIVA, forzaLunghezzaPIVA, forzaCF))
            {
                ValidationErrors.AddRange(cardBL.GetLastValidationErrors());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Come CreaCard, con i dati estesi della card (fidelity e negozi); restituisce l'esito della
        /// registrazione della card (negativo se non creata).
        /// </summary>
        public int CreaCardExtended(DataSet cardDS, int soaid, bool accettaDati, bool p3, bool p4, bool p5)
        {
            ValidationErrors.Clear();
            CardBL cardBL = GetCardBL();
            // Only the first row of the PELBEVO_CARD table is used; a DataSet without that table
            // or with no rows throws before any validation.
            DataRow card = cardDS.Tables["PELBEVO_CARD"].Rows[0];
            Card c = PreparaCard(cardBL, card);

            if (!cardBL.ValidaCard(c, p3, p4, p5))
            {
                ValidationErrors.AddRange(cardBL.GetLastValidationErrors());
                return -1;
            }
            if (!ScriviBP(c, true))
            {
                return -1;
            }
            // A negative result is returned as is after copying CardBL's errors; any other value
            // is passed back unchanged.
            int result = cardBL.RegistraCardExtended(cardDS, card, soaid, accettaDati, p3, p4, p5);
            if (result < 0)
            {
                ValidationErrors.AddRange(cardBL.GetLastValidationErrors());
            }
            return result;
        }

        /// <summary>
        /// Aggiorna la card e il suo business partner SAP (creato se non c'è ancora).
        /// </summary>
        public bool AggiornaCard(DataRow row, bool p1, bool p2, bool p3)
        {
            ValidationErrors.Clear();
            CardBL cardBL = GetCardBL();
            Card c = PreparaCard(cardBL, row);
            // Checked before validation and with the code PreparaCard may just have generated, so
            // a card whose partner is missing in SAP gets one created instead of failing the
            // update.
            bool nuovoBP = !BPExists(c.CardCode);

            if (!cardBL.ValidaCard(c, p1, p2, p3))
            {
                ValidationErrors.AddRange(cardBL.GetLastValidationErrors());
                return false;
            }
            if (!ScriviBP(c, nuovoBP))
            {
                return false;
            }
            if (!cardBL.AggiornaCard(row, p1, p2, p3))
            {
                ValidationErrors.AddRange(cardBL.GetLastValidationErrors());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Come AggiornaCard, con i dati estesi della card.
        /// </summary>
        public bool AggiornaCardExtended(DataSet cardDS, bool p1, bool p2, bool p3)
        {
            ValidationErrors.Clear();
            CardBL cardBL = GetCardBL();
            DataRow row = cardDS.Tables["PELBEVO_CARD"].Rows[0];
            Card c = PreparaCard(cardBL, row);
            // Same choice as in AggiornaCard: a missing partner is created, an existing one is
            // updated.
            bool nuovoBP = !BPExists(c.CardCode);

            if (!cardBL.ValidaCard(c, p1, p2, p3))
            {
                ValidationErrors.AddRange(cardBL.GetLastValidationErrors());
                return false;
            }
            if (!ScriviBP(c, nuovoBP))
            {
                return false;
            }
            if (!cardBL.AggiornaCardExtended(cardDS, row, p1, p2, p3))
            {
                ValidationErrors.AddRange(cardBL.GetLastValidationErrors());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Crea il business partner (cliente) della card tramite DI API. Un BP già esistente va bene così com'è.
        /// </summary>
        public virtual bool CreateBP(SAPbobsCOM.Company company, Card card)
        {
            if (BPExists(card.CardCode))
            {
                // Reported as a message, but the method still answers true so that card creation
                // can go on with the partner already in SAP; its data is not updated on this path.
                ValidationErrors.Add(new ValidationError("BPBLERROR04", "Business partner " + card.CardCode + " esistente già in archivio"));
                return true;
            }
            BusinessPartners oBP = (BusinessPartners)company.GetBusinessObject(BoObjectTypes.oBusinessPartners);
            oBP.CardCode = card.CardCode;
            // The customer type is set only on creation; AggiornaBP leaves the partner's type as
            // it is.
            oBP.CardType = BoCardTypes.cCustomer;
            ImpostaDatiBP(oBP, card);
            if (oBP.Add() != 0)
            {
                // The DI API error code is appended to the message code, so an error code of -10
                // becomes "BPBLERROR03-10", with the company's own description as text.
                ValidationErrors.Add(new ValidationError("BPBLERROR03" + company.GetLastErrorCode().ToString(), company.GetLastErrorDescription()));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Aggiorna tramite DI API il business partner della card.
        /// </summary>
        public virtual bool AggiornaBP(SAPbobsCOM.Company company, Card card)
        {
            BusinessPartners oBP = (BusinessPartners)company.GetBusinessObject(BoObjectTypes.oBusinessPartners);
            // GetByKey loads the existing partner into oBP; without it the Update below would have
            // nothing to change.
            if (!oBP.GetByKey(card.CardCode))
            {
                ValidationErrors.Add(new ValidationError("BPBLERROR06", "Il business partner " + card.CardCode + " non esiste in archivio"));
                return false;
            }
            ImpostaDatiBP(oBP, card);
            if (oBP.Update() != 0)
            {
                ValidationErrors.Add(new ValidationError("BPBLERROR05" + company.GetLastErrorCode().ToString(), company.GetLastErrorDescription()));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Indirizzi del business partner del tipo richiesto (fatturazione o spedizione), da CRD1.
        /// </summary>
        public DataTable GetIndirizzi(string cardCode, BoAddressType baseAddressType)
        {
            DataTable dt = new DataTable("CRD1");
            string sql = "SELECT * FROM CRD1 WHERE CardCode = @cardcode AND AdresType = @adrestype ORDER BY LineNum";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "cardcode", DbType.String, cardCode);
                // BillTo maps to "B" and every other address type to "S".
                database.AddInParameter(cmd, "adrestype", DbType.String, baseAddressType == BoAddressType.bo_BillTo ? "B" : "S");
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    dt.Load(dr);
                }
            }
            return dt;
        }

        /// <summary>
        /// Anagrafica del business partner (OCRD).
        /// </summary>
        public DataTable GetBP(string cardCode)
        {
            DataTable dt = new DataTable("OCRD");
            string sql = "SELECT * FROM OCRD WHERE CardCode = @cardcode";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "cardcode", DbType.String, cardCode);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    dt.Load(dr);
                }
            }
            return dt;
        }

        /// <summary>
        /// Fido della card: quello del tipo card se la card usa il fido standard, altrimenti il suo.
        /// </summary>
        public decimal GetFidoCard(long dati)
        {
            CardBL cardBL = GetCardBL();
            // LeggiCard throws for an unknown card number; the choice between the card-type limit
            // and the card's own limit is left to CardBL.GetFidoCard.
            return cardBL.GetFidoCard(LeggiCard(cardBL, dati));
        }

        /// <summary>
        /// Indica se la card usa il fido standard del suo tipo ("Y") o un fido proprio ("N").
        /// </summary>
        public string GetFidoStandard(long dati)
        {
            Card card = LeggiCard(GetCardBL(), dati);
            // A card with no flag counts as "N", the same default AggiornaFido stores.
            return string.IsNullOrEmpty(card.FidoStandard) ? "N" : card.FidoStandard;
        }

        /// <summary>
        /// Assegna alla card il fido indicato (e il flag fido standard) e ne registra la variazione nello
        /// storico con il cassiere che l'ha fatta.
        /// </summary>
        public bool AggiornaFido(Card c, string cassCode, string cassName)
        {
            CardBL cardBL = GetCardBL();
            Card attuale = LeggiCard(cardBL, c.NumCard);
            // The card is read before this check, so an unknown card number throws first; a
            // negative limit throws before anything is written.
            if (c.Fido < 0)
            {
                throw new Exception("Il fido della card " + c.NumCard.ToString() + " non può essere negativo");
            }
            string fidoStandard = string.IsNullOrEmpty(c.FidoStandard) ? "N" : c.FidoStandard;

            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                // History row and card update share this transaction; if either command throws,
                // Commit is never reached and disposing the transaction rolls both back.
                using (DbTransaction tran = conn.BeginTransaction())
                {
                    string sql = @"INSERT INTO PELBEVO_CARD_FIDOSTORICO (NumCard, Data, FidoPrecedente, Fido, CassCode, CassName)
                                   VALUES (@numcard, @data, @fidoprecedente, @fido, @casscode, @cassname)";
                    using (DbCommand cmd = database.GetSqlStringCommand(sql))
                    {
                        database.AddInParameter(cmd, "numcard", DbType.Int64, c.NumCard);
                        database.AddInParameter(cmd, "data", DbType.DateTime, DateTime.Now);
                        // The previous value is the effective limit of the card as stored now,
                        // computed by CardBL from the card's flag, not simply its own Fido column.
                        database.AddInParameter(cmd, "fidoprecedente", DbType.Decimal, cardBL.GetFidoCard(attuale));
                        database.AddInParameter(cmd, "fido", DbType.Decimal, c.Fido);
                        database.AddInParameter(cmd, "casscode", DbType.String, cassCode ?? "");
                        database.AddInParameter(cmd, "cassname", DbType.String, cassName ?? "");
                        database.ExecuteNonQuery(cmd, tran);
                    }
                    // The card's own Fido column is overwritten even when the flag is "Y"; which
                    // value applies is decided later by GetFidoCard.
                    sql = "UPDATE PELBEVO_CARD SET Fido = @fido, FidoStandard = @fidostandard, ToSync = 'Y', DataAggiornamento = @data WHERE numCard = @numcard";
                    using (DbCommand cmd = database.GetSqlStringCommand(sql))
                    {
                        database.AddInParameter(cmd, "fido", DbType.Decimal, c.Fido);
                        database.AddInParameter(cmd, "fidostandard", DbType.String, fidoStandard);
                        database.AddInParameter(cmd, "data", DbType.DateTime, DateTime.Now);
                        database.AddInParameter(cmd, "numcard", DbType.Int64, c.NumCard);
                        database.ExecuteNonQuery(cmd, tran);
                    }
                    tran.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// Storico delle variazioni di fido della card, dalla più recente.
        /// </summary>
        public DataTable GetStoricoFidi(Card c)
        {
            DataTable dt = new DataTable("PELBEVO_CARD_FIDOSTORICO");
            // Rows with the same Data are ordered by ID descending, so the last inserted comes
            // first.
            string sql = "SELECT * FROM PELBEVO_CARD_FIDOSTORICO WHERE NumCard = @numcard ORDER BY Data DESC, ID DESC";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "numcard", DbType.Int64, c.NumCard);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    dt.Load(dr);
                }
            }
            return dt;
        }

        /// <summary>
        /// Un business partner è valido se esiste, è attivo e non è bloccato.
        /// </summary>
        public bool IsBpValid(string cardCode)
        {
            // A NULL validFor counts as active and a NULL frozenFor as not frozen; an unknown code
            // gives COUNT 0 and so false.
            string sql = @"SELECT COUNT(*) FROM OCRD WHERE CardCode = @cardcode
                           AND ISNULL(validFor, 'Y') = 'Y' AND ISNULL(frozenFor, 'N') <> 'Y'";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "cardcode", DbType.String, cardCode);
                return Convert.ToInt32(database.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// Saldo contabile del business partner (OCRD.Balance).
        /// </summary>
        public decimal GetSaldo(string cardCode)
        {
            // ISNULL turns a NULL balance into 0, so only a missing partner makes the read below
            // fail.
            string sql = "SELECT ISNULL(Balance, 0) AS Balance FROM OCRD WHERE CardCode = @cardcode";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "cardcode", DbType.String, cardCode);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (!dr.Read())
                    {
                        // Unlike BPExists or IsBpValid, an unknown partner here is an exception,
                        // not a false or zero result.
                        throw new Exception("Il business partner " + cardCode + " non esiste");
                    }
                    return DataUtils.ReadDecimal(dr["Balance"]);
                }
            }
        }

        /// <summary>
        /// Sconto raggiunto dalla card.
        /// </summary>
        public decimal GetScontoRaggiuntoCard(long dati)
        {
            return LeggiCard(GetCardBL(), dati).ScontoRaggiunto;
        }

        /// <summary>
        /// Tessera sconto associata al cliente; una tessera vuota (non attiva) se il cliente non ne ha.
        /// </summary>
        public object GetTesseraSconto(long dati)
        {
            string barcode = null;
            // Newest card by DataEmissione first; only the first row is read.
            string sql = "SELECT NumTessera FROM SYS_TESSERE WHERE NumCard = @numcard ORDER BY DataEmissione DESC";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "numcard", DbType.Int64, dati);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        barcode = DataUtils.ReadString(dr["NumTessera"]);
                    }
                }
            }
            // No row for the customer yields an empty TesseraSconto rather than null.
            if (barcode == null)
            {
                return new TesseraSconto();
            }
            TessereBL tessereBL = BLManager.GetInstance().GetBusinessManager<TessereBL>();
            // TessereBL is pointed at the same database so the barcode lookup runs against the
            // same data this class reads.
            tessereBL.SetDatabase(database);
            return tessereBL.GetTesseraScontoByBarcode(barcode);
        }

        /// <summary>
        /// Every caller gets CardBL set to this object's database before use, so card reads and
        /// writes go to the same database as the partner queries.
        /// </summary>
        protected CardBL GetCardBL()
        {
            CardBL cardBL = BLManager.GetInstance().GetBusinessManager<CardBL>();
            cardBL.SetDatabase(database);
            return cardBL;
        }

        /// <summary>
        /// Turns a null from CardBL.GetCard into an exception naming the card number, so callers
        /// never see a null card.
        /// </summary>
        private Card LeggiCard(CardBL cardBL, long numCard)
        {
            Card card = cardBL.GetCard(numCard);
            if (card == null)
            {
                throw new Exception("La card " + numCard.ToString() + " non esiste");
            }
            return card;
        }

        // La card senza codice business partner prende "C" + numero card.
        private Card PreparaCard(CardBL cardBL, DataRow row)
        {
            // A blank or whitespace-only code is replaced, for example NumCard 1234 becomes
            // "C1234"; the value is written into the row itself, not only into the returned Card.
            if (DataUtils.ReadString(row["CardCode"]).Trim() == "")
            {
                row["CardCode"] = "C" + Convert.ToInt64(row["NumCard"]).ToString();
            }
            return cardBL.PopolaCard(row);
        }

        // Crea o aggiorna il BP della card sulla company SAP del database.
        private bool ScriviBP(Card card, bool nuovo)
        {
            // The SAP company is chosen by the database name in the connection string, so the
            // partner is written to the company of the same database this object queries.
            string dbName = new SqlConnectionStringBuilder(database.ConnectionString).InitialCatalog;
            CompanyManager.CompanyBean bean = CompanyManager.GetInstance().GetCompany(dbName);
            if (bean == null)
            {
                ValidationErrors.Add(new ValidationError("BPBLERROR01", "Company SAP " + dbName + " non disponibile"));
                return false;
            }
            // The finally block releases the company after create or update returns or throws, so
            // a failed DI API call does not keep it taken.
            try
            {
                return nuovo ? CreateBP(bean.Company, card) : AggiornaBP(bean.Company, card);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del BP " + card.CardCode + ". " + ex.Message);
                Logger.Error(ex);
                ValidationErrors.Add(new ValidationError("BPBLERROR02", "Errore nella scrittura del BP " + card.CardCode + ". " + ex.Message));
                return false;
            }
            finally
            {
                CompanyManager.GetInstance().ReleaseCompany(bean);
            }
        }

        private void ImpostaDatiBP(BusinessPartners oBP, Card card)
        {
            // Company name when present, otherwise surname and first name; Trim drops the space
            // when one of the two is empty.
            string cardName = !string.IsNullOrEmpty(card.RagSociale) ? card.RagSociale : (card.Cognome + " " + card.Nome).Trim();
            // Names longer than 100 characters are cut to the first 100, for example a
            // 120-character name keeps its first 100.
            oBP.CardName = cardName.Length > 100 ? cardName.Substring(0, 100) : cardName;
            oBP.FederalTaxID = card.PIva;
            oBP.AdditionalID = card.CoFi;
            oBP.Phone1 = card.Telefono;
            oBP.EmailAddress = card.Email;
            oBP.Cellular = card.Cellulare;
            // Only "N" makes the partner a company; any other value, including null, makes it
            // private.
            oBP.CompanyPrivate = card.PersonaFisica == "N" ? BoCardCompanyTypes.cCompany : BoCardCompanyTypes.cPrivate;
            if (!string.IsNullOrEmpty(card.Via))
            {
                oBP.Addresses.SetCurrentLine(0);
                oBP.Addresses.AddressName = "Principale";
                oBP.Addresses.AddressType = BoAddressType.bo_BillTo;
                oBP.Addresses.Street = card.Via;
                oBP.Addresses.StreetNo = card.NumCivico;
                oBP.Addresses.City = card.Localita;
                oBP.Addresses.ZipCode = card.Cap;
                oBP.Addresses.State = card.CodeProvincia;
                oBP.Addresses.Country = card.CodeNazione;
            }
        }
    }
}
