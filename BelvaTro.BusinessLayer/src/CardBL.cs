/*
 * Manages customer card records stored in PELBEVO_CARD. It builds new cards, checks them, inserts
 * and updates them, reads them back into Card objects and searches them, and it keeps them in step
 * with a remote gateway that assigns server ids. Creation runs NuovaCard, which takes the next
 * number in a range, then RegistraCard, which checks the range, calls ValidaCard and finally
 * ScriviCard; the Extended variants send the card through the gateway first and then link fidelity
 * and store rows to the server record. The methods work on the inherited database field, and most
 * write paths report problems by adding to the shared ValidationErrors list, which ValidaCard and
 * ScaricaCardDaR1Engine clear on entry, so callers must read it right after the call that failed.
 * The class also builds SQL filter text over business partner tables and reads addresses, prefixes
 * and carriers for them.
 */
using BelvaTro.BusinessObjects;
using BelvaTro.Common;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using TelnoVex.R1Engine.BL.Contracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using BelvaTro.Common.Logging;
using System.Text.RegularExpressions;
using TelnoVex.R1Engine.BL;

namespace BelvaTro.BusinessLayer
{
    /// <summary>
    /// Implementa la BL del componente Card
    /// </summary>
    public class CardBL : BaseBL
    {

        /// <summary>
        /// Builds an unsaved card with the next number in SOAID's range. The number is 0 when the
        /// range is missing or full, and ValidaCard then rejects it.
        /// </summary>
        public virtual Card NuovaCard(int SOAID)
        {
            // Every text field gets an empty string instead of null because later code calls Trim
            // on several of them without a null check: ValidaCard trims Nome, Cognome and
            // RagSociale, and ModificaCard trims CardID before deciding whether to update it. A
            // caller that builds a Card by hand instead of using this method must fill those
            // fields the same way, or validation and update throw before any check or statement
            // runs.
            Card card = new Card();
            // The number is the highest number already stored in the SOAID range plus one, and
            // nothing is written here, so the number only becomes taken when ScriviCard later
            // inserts the row. If the range row is missing or the range is used up the value is 0,
            // which ValidaCard turns into the CRDBL02 error.
            card.NumCard = GetNextCardNumber(SOAID);
            card.CardCode = "";
            card.PIva = "";
            card.CoFi = "";
            card.Cellulare = "";
            // The nine privacy flags, Privacy0 to Privacy8, all start as "N" here. ScriviCard and
            // ModificaCard write each of them back as a string column, while PopolaCard turns a
            // NULL flag into an empty string rather than "N", so a card read back from a row with
            // NULL flags does not look like a freshly built one.
            card.Privacy0 = "N";
            card.Privacy1 = "N";
            card.Privacy2 = "N";
            card.Privacy3 = "N";
            card.Privacy4 = "N";
            card.Privacy5 = "N";
            card.Privacy6 = "N";
            card.Privacy7 = "N";
            card.Privacy8 = "N";
            card.Misura1 = "";
            card.Misura2 = "";
            card.Misura3 = "";
            card.Misura4 = "";
            card.Misura5 = "";
            card.Misura6 = "";
            card.Misura7 = "";
            card.Misura8 = "";
            card.Cap = "";
            card.Cognome = "";
            card.Nome = "";
            card.ProfAltro = "";
            card.Professione = "";
            card.CodeProvincia = "";
            card.Provincia = "";
            card.Reparto = "";
            card.Sesso = "";
            card.StatoCivile = "";
            card.Telefono = "";
            card.Fax = "";
            card.PrjCode = "";
            card.LinkedCard = 0;
            card.Localita = "";
            card.CodeNazione = "";
            card.Nazione = "";
            card.Titolo = "";
            card.Via = "";
            card.WhsCode = "";
            // A new card starts flagged for sync. SetCardToSync later flips the same column
            // between "Y" and "N", and PopolaCard reads a NULL value in that column as "N".
            card.ToSync = "Y";
            // -1 marks a card with no server id yet. GetCardByR1EngineID never matches it.
            card.OnServer = -1;
            card.NFigli = 0;
            card.NucleoFam = 0;
            card.NumCivico = "";
            card.PassPortNum = "";
            // PersonaFisica "Y" drives several checks in ValidaCard: Nome and Cognome become
            // required, RagSociale is not, and the 16-character CoFi rule can apply when the
            // resolved country is Italy. A caller registering a company must switch it to "N",
            // which makes RagSociale required instead and turns the name and CoFi length checks
            // off.
            card.PersonaFisica = "Y";
            card.RagSociale = "";
            card.ViaFiscale = "";
            card.NumCivicoFisc = "";
            card.CapFiscale = "";
            card.LocalitaFisc = "";
            card.CodeProvinciaFisc = "";
            card.ProvinciaFisc = "";
            card.CodeNazioneFisc = "";
            card.NazioneFisc = "";
            card.NumCivicoAmminist = "";
            card.CapAmminist = "";
            card.ViaAmminist = "";
            card.LocalitaAmminist = "";
            card.CodeProvinciaAmminist = "";
            card.ProvinciaAmminist = "";
            card.CodeNazioneAmminist = "";
            card.NazioneAmminist = "";
            card.EsenzioneIVA = "";
            card.CodiceSAP = "";
            card.DocumentoNum = "";
            card.TipoDocumento = "";
            card.TipoDocumentoOther = "";
            // Fido 0 together with FidoStandard "Y" below means the stored credit limit normally
            // comes from the card type: ScriviCard writes the type's Fido instead of this value
            // whenever TipoCard is not null, and GetFidoCard does the same when TipoCard is a
            // non-empty string. With TipoCard left unset the card's own Fido is what gets stored.
            card.Fido = 0;
            card.CardID = "";
            card.ViaConsegna = "";
            card.NumCivicoConsegna = "";
            card.CapConsegna = "";
            card.LocalitaConsegna = "";
            card.CodeProvinciaConsegna = "";
            card.CodeNazioneConsegna = "";
            card.ScontoRaggiunto = 0;
            card.FidelityAttiva = "N";
            card.FidoStandard = "Y";
            // SlpCode -1 is the same value PopolaCard uses when the slpcode column is NULL,
            // missing or of another type, so -1 reads as no value throughout this class. Neither
            // ScriviCard nor ModificaCard writes this field, so it is only ever read from the
            // table.
            card.SlpCode = -1;
            // DataRegistrazione is set here so the DTREG check in ValidaCard passes for a card
            // built by this method. DataAttivazione is not set at all; AttivaCard fills it later,
            // and ModificaCard never moves a stored activation day back to an earlier one.
            card.DataRegistrazione = DateTime.Today;
            // Renewal defaults to two years after today.
            card.DataRinnovo = DateTime.Today.AddYears(2);
            card.PECAddr = "";
            card.IPACodePA = "";

            // The discount card barcode and its value are written only by
            // AggiornaTesseraScontoCard, which stores the barcode in the TesseraSconto column.
            // ScriviCard and ModificaCard leave both columns alone, so these defaults never reach
            // the table on insert.
            card.BarcodeTesseraSconto = "";
            card.ScontoTessera = 0;

            // Both timestamps use Now, with the time of day, while the registration date uses
            // Today. ScriviCard stores both of them; ModificaCard stores only DataAggiornamento
            // and takes it from the card, so a caller updating a card must refresh that field
            // itself or the previous value is written back unchanged.
            card.DataInserimento = System.DateTime.Now;
            card.DataAggiornamento = System.DateTime.Now;
            return card;
        }

        /// <summary>
        /// Registers a new card: range check, then validation, then insert. It returns false when
        /// any step fails, and the reasons are left in ValidationErrors.
        /// </summary>
        public virtual bool RegistraCard(Card card, int SOAID, bool forzaPrefissoPIVA, bool forzaLunghezzaPIVA, bool forzaCF, bool checkRange = true)
        {
            // Stays false on every failure path: an out-of-range number with checkRange on, a
            // failed ValidaCard, or a failed insert in ScriviCard. The reasons for each are left
            // in ValidationErrors.
            bool result = false;

            // The non-short-circuit & always runs IsValidRange. With checkRange false the range
            // error is skipped and validation proceeds.
            if (!IsValidRange(card.NumCard, SOAID) & checkRange)
            {
                ValidationErrors.Add(
                        new ValidationError("CRDBL03", "Il numero card si trova in un intervallo non valido", "NumCard"));
            }
            else
            {
                // ValidaCard clears ValidationErrors before running its checks, so errors left on
                // this instance by an earlier call are dropped on this path. In the other branch
                // ValidaCard is never reached, so the caller sees the CRDBL03 range error together
                // with anything left over from before.
                if (ValidaCard(card, forzaPrefissoPIVA, forzaLunghezzaPIVA, forzaCF))
                {
                    // ScriviCard returns true only after the insert ran; on an exception it logs,
                    // adds CRDBL01 to ValidationErrors and returns false, so the caller reads the
                    // database message from the error list.
                    result = ScriviCard(card);
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Same flow as the Card overload, but the card is first built from a DataRow and the range
        /// check is turned off by accettaDati instead of checkRange. Here the short-circuit
        /// &amp;&amp; is used, so the range check still runs first, and accettaDati only matters
        /// when the number falls outside the range.
        /// </summary>
        public virtual bool RegistraCard(DataRow card, int SOAID, bool accettaDati, bool forzaPrefissoPIVA, bool forzaLunghezzaPIVA, bool forzaCF)
        {
            bool result = false;
            // PopolaCard(DataRow) casts numcard to long and reads the base columns without a
            // guard, so the row must come from a table shaped like PELBEVO_CARD: a missing base
            // column throws ArgumentException and a numcard that is not Int64 throws
            // InvalidCastException before any check runs.
            Card cardtemp = PopolaCard(card);

            // accettaDati skips the range check. Data already numbered elsewhere can then be
            // stored with a number outside this SOAID's range.
            if (!IsValidRange(cardtemp.NumCard, SOAID) && !accettaDati)
            {
                ValidationErrors.Add(
                        new ValidationError("CRDBL03", "Il numero card non si trova in un intervallo valido", "NumCard"));
            }
            else
            {
                if (ValidaCard(cardtemp, forzaPrefissoPIVA, forzaLunghezzaPIVA, forzaCF))
                {
                    result = ScriviCard(cardtemp);
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Registra la card sul server.
        /// </summary>
        /// <param name="cardobj"></param>
        /// <param name="card"></param>
        /// <param name="SOAID"></param>
        /// <param name="accettaDati"></param>
        /// <param name="forzaPrefissoPIVA"></param>
        /// <param name="forzaLunghezzaPIVA"></param>
        /// <param name="forzaCF"></param>
        /// <returns></returns>
        public virtual int RegistraCardExtended(DataSet cardobj, DataRow card, int SOAID, bool accettaDati,
            bool forzaPrefissoPIVA, bool forzaLunghezzaPIVA, bool forzaCF)
        {
            // The return value packs the outcome: -1 on any failure (range, validation, server
            // rejection or failed local insert), the server's id when the gateway accepted the
            // card, and 1 when the card was stored locally only. Callers must test for -1 rather
            // than for an id above 1, since 1 is also a success.
            int result = -1;
            Card cardtemp = PopolaCard(card);

            if (!IsValidRange(cardtemp.NumCard, SOAID) && !accettaDati)
            {
                ValidationErrors.Add(
                        new ValidationError("CRDBL03", "Il numero card non si trova in un intervallo valido", "NumCard"));
            }
            else
            {
                if (ValidaCard(cardtemp, forzaPrefissoPIVA, forzaLunghezzaPIVA, forzaCF))
                {
                    // The gateway object comes from GetInstance and Init binds it to this
                    // instance's database before use, the same way every other gateway call in
                    // this class does.
                    R1EngineGatewayAPI r1EngineAPI = R1EngineGatewayAPI.GetInstance();
                    r1EngineAPI.Init("*", database);
                    ClienteContract contract = new ClienteContract();
                    bool onlyValue = false;

                    // onlyValue is set by MakeClienteContract. When it is true the card is sent to
                    // the server. Otherwise the card is stored locally only, and OnServer is set
                    // to 1.
                    contract = r1EngineAPI.MakeClienteContract(cardobj, card, true, ref onlyValue);
                    if (onlyValue)
                    {
                        // SaveCliente posts the contract built from the whole dataset. httpResult
                        // is the only success test used; when it is false nothing is written
                        // locally and at most one server message is copied into ValidationErrors.
                        ContractResult<ClienteContract> response = r1EngineAPI.SaveCliente<ClienteContract>(contract);
                        if (response.httpResult)
                        {
                            // The id the server assigned is kept both as the card's OnServer value
                            // and as this method's return value.
                            int idRrigine = response.contract.Id;
                            // OnServer takes the server id before the insert, so the local row is
                            // linked to the server record from the start.
                            cardtemp.OnServer = idRrigine;
                            // A failed local insert returns -1 even though the server already
                            // holds the record.
                            result = !ScriviCard(cardtemp) ? -1 : idRrigine;

                            // The fidelity BL is fetched from BLManager and pointed at this
                            // instance's database, so fidelity rows go to the same database as the
                            // card row inserted just above.
                            FidelityCardBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityCardBL>();

                            fidelityBL.SetDatabase(database);
                            // The dataset must contain a table with this name: DataSet.Tables
                            // returns null for an unknown name, and the Rows.Count test and the
                            // loop below would then throw after the card was already saved on the
                            // server and locally.
                            System.Data.DataTable dtFidelities = cardobj.Tables["SYS_CLIENTI_FIDELITY"];
                            fidelityBL.RegistraFidelities(dtFidelities, SOAID);

                            // When the card has a CardID but the dataset has no fidelity rows, one
                            // default active fidelity is created from the CardID. This keeps the
                            // CardID usable as a loyalty code.
                            if (cardtemp.CardID.Trim() != "" && dtFidelities.Rows.Count == 0)
                            {
                                List<CardFidelity> listfid = new List<CardFidelity>();
                                CardFidelity fid = new CardFidelity();
                                fid.CodFidelity = cardtemp.CardID;
                                fid.NumCard = cardtemp.NumCard;
                                fid.Attivo = "Y";
                                fid.ID_Cluster = 1;
                                fid.Canale = "N";
                                fid.NegozioBlocco = null;
                                fid.DataAssociazioneCliente = cardtemp.DataRegistrazione;
                                fid.DataBlocco = null;
                                fid.Predefinita = "Y";
                                // This expects the server response to contain a fidelity with the
                                // same code as CardID. FirstOrDefault returning null here throws.
                                fid.OnServer =
                                response.contract.Fidelities.Where(p => p.CodFidelity == cardtemp.CardID)
                                    .FirstOrDefault()
                                    .Id;
                                listfid.Add(fid);
                                fidelityBL.ScriviFidelities(listfid);
                            }

                            // After the fidelity rows are written, each one is given the server id
                            // of its fidelity. The UPDATE matches on card number and fidelity code
                            // together, so the same code stored on another card is not touched.
                            string commandText = @"UPDATE [SYS_CLIENTI_FIDELITY]
                                       SET [OnServer] = @OnServer                                
                                     WHERE NumCard = @numCard and CodFidelity = @CodFidelity";

                            using (DbCommand cmd = database.GetSqlStringCommand(commandText))
                            {
                                database.AddInParameter(cmd, "numCard", DbType.Int64);
                                database.AddInParameter(cmd, "CodFidelity", DbType.String);
                                database.AddInParameter(cmd, "OnServer", DbType.Int32);

                                DataRow RigaRow = null;
                                // Each fidelity row is linked to the server id that the response
                                // returned for the same CodFidelity. The parameters are declared
                                // once and only their values change per row.
                                for (int n = 0; n <= dtFidelities.Rows.Count - 1; n++)
                                {
                                    RigaRow = dtFidelities.Rows[n];
                                    database.SetParameterValue(cmd, "numCard", RigaRow["NumCard"]);
                                    database.SetParameterValue(cmd, "CodFidelity", RigaRow["CodFidelity"]);
                                    // The code is cast to string, so a NULL CodFidelity in the
                                    // dataset throws InvalidCastException here. The lookup takes
                                    // the first server fidelity with the same code, and the match
                                    // is exact and case-sensitive, as string equality is in C#.
                                    database.SetParameterValue(cmd, "OnServer",
                                        response.contract.Fidelities.Where(p => p.CodFidelity == (string)RigaRow["CodFidelity"])
                                        .FirstOrDefault()
                                        .Id);
                                    // One statement runs per fidelity row on the same command
                                    // object. A row whose number and code match nothing in the
                                    // table updates zero rows without raising an error.
                                    database.ExecuteNonQuery(cmd);
                                }
                            }

                            // The store link is inserted only if it is not already there, so
                            // repeated registrations from the same WhsCode do not duplicate it.
                            commandText = @" IF NOT EXISTS (select * from SYS_CLIENTI_NEGOZI where [NumCard] = @NumCard and [CodMag] = @CodMag)
                                 INSERT INTO [SYS_CLIENTI_NEGOZI]
                                   ([NumCard], [CodMag])
                                 VALUES
                                   ( @NumCard, @CodMag)";
                            // NumCard and WhsCode are read from the incoming DataRow, not from
                            // cardtemp, so the row must carry both columns; numcard holds the same
                            // value PopolaCard copied into the card.
                            using (DbCommand cmd = database.GetSqlStringCommand(commandText))
                            {
                                database.AddInParameter(cmd, "NumCard", DbType.Int64, card["numcard"]);
                                database.AddInParameter(cmd, "CodMag", DbType.String, card["WhsCode"]);
                                database.ExecuteNonQuery(cmd);
                            }
                        }
                        else
                        {
                            // Only the first server validation message is kept. The card is not
                            // written locally in this case and the result stays -1.
                            if (response.ValidationResults != null && response.ValidationResults.Count > 0)
                            {
                                // The error carries an empty property name because it comes from
                                // the server response, not from a check on a local field.
                                ValidationErrors.Add(
                                    new ValidationError("CRR1E01", response.ValidationResults[0].Message, ""));
                            }
                        }
                    }
                    else
                    {
                        // Cards not sent to the server get OnServer 1 rather than a server id. The
                        // result is then 1 on success.
                        cardtemp.OnServer = 1;
                        // The fidelity and store steps below run whatever ScriviCard returned;
                        // only the return value reflects a failed insert.
                        result = !ScriviCard(cardtemp) ? -1 : 1;

                        // In this local-only path the fidelity rows are registered, but no default
                        // fidelity is created from CardID and no fidelity OnServer values are
                        // updated, since there is no server response to take ids from.
                        FidelityCardBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityCardBL>();

                        fidelityBL.SetDatabase(database);
                        System.Data.DataTable dtFidelities = cardobj.Tables["SYS_CLIENTI_FIDELITY"];
                        fidelityBL.RegistraFidelities(dtFidelities, SOAID);

                        // Same guarded insert of the card to store link as the server path, with
                        // the NumCard and WhsCode values taken from the incoming row.
                        string commandText = @" IF NOT EXISTS (select * from SYS_CLIENTI_NEGOZI where [NumCard] = @NumCard and [CodMag] = @CodMag)
                                 INSERT INTO [SYS_CLIENTI_NEGOZI]
                                   ([NumCard], [CodMag])
                                 VALUES
                                   ( @NumCard, @CodMag)";
                        using (DbCommand cmd = database.GetSqlStringCommand(commandText))
                        {
                            database.AddInParameter(cmd, "NumCard", DbType.Int64, card["numcard"]);
                            database.AddInParameter(cmd, "CodMag", DbType.String, card["WhsCode"]);
                            database.ExecuteNonQuery(cmd);
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Aggiorna la card sull server ed in locale.
        /// </summary>
        /// <param name="cardobj"></param>
        /// <param name="card"></param>
        /// <returns></returns>
        public virtual bool AggiornaCardExtended(DataSet cardobj, DataRow card,
            bool forzaPrefissoPIVA, bool forzaLunghezzaPIVA, bool forzaCF)
        {
            // Unlike registration there is no range check here, and the return is a plain bool
            // that is true only when ModificaCard updated a row. A server rejection returns false
            // with the server message in ValidationErrors and leaves the local row unchanged.
            bool result = false;
            Logger.Log("CardBL - AggiornaCard");
            Card cardtemp = PopolaCard(card);

            Logger.Log("CardBL - ValidaCard");
            if (ValidaCard(cardtemp, forzaPrefissoPIVA, forzaLunghezzaPIVA, forzaCF))
            {
                R1EngineGatewayAPI r1EngineAPI = R1EngineGatewayAPI.GetInstance();
                r1EngineAPI.Init("*", database);
                ClienteContract contract = new ClienteContract();
                bool onlyValue = false;

                // The third argument is false here where RegistraCardExtended passes true; what it
                // changes lies inside MakeClienteContract. onlyValue again decides between the
                // server path and the local-only path below.
                contract = r1EngineAPI.MakeClienteContract(cardobj, card, false, ref onlyValue);
                
                if (onlyValue)
                {
                    ContractResult<ClienteContract> response = r1EngineAPI.UpdateCliente<ClienteContract>(contract);
                    if (response.httpResult)
                    {
                        int idRrigine = response.contract.Id;

                        Logger.Log("CardBL - ModificaCard");
                        // ModificaCard runs only after the server accepted the update. The
                        // fidelity steps below run whatever it returned, and its result alone
                        // decides what this method returns.
                        result = ModificaCard(cardtemp);

                        FidelityCardBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityCardBL>();

                        fidelityBL.SetDatabase(database);
                        System.Data.DataTable dtFidelities = cardobj.Tables["SYS_CLIENTI_FIDELITY"];
                        // Fidelities are registered here with SOAID 1, not the caller's range.
                        fidelityBL.RegistraFidelities(dtFidelities, 1);

                        // As in registration, a card with a CardID and no fidelity rows in the
                        // dataset gets a default fidelity, whose OnServer is the id the server
                        // returned for that same code.
                        if (cardtemp.CardID.Trim() != "" && dtFidelities.Rows.Count == 0)
                        {
                            List<CardFidelity> listfid = new List<CardFidelity>();
                            CardFidelity fid = new CardFidelity();
                            fid.CodFidelity = cardtemp.CardID;
                            fid.NumCard = cardtemp.NumCard;
                            fid.Attivo = "Y";
                            fid.ID_Cluster = 1;
                            fid.Canale = "N";
                            fid.NegozioBlocco = null;
                            fid.DataAssociazioneCliente = cardtemp.DataRegistrazione;
                            fid.DataBlocco = null;
                            fid.Predefinita = "Y";
                            fid.OnServer =
                            response.contract.Fidelities.Where(p => p.CodFidelity == cardtemp.CardID)
                                .FirstOrDefault()
                                .Id;
                            listfid.Add(fid);
                            fidelityBL.ScriviFidelities(listfid);
                        }

                        // Each fidelity row from the dataset is then linked to its server id with
                        // the same per-row UPDATE that RegistraCardExtended uses.
                        string commandText = @"UPDATE [SYS_CLIENTI_FIDELITY]
                                       SET [OnServer] = @OnServer                                
                                     WHERE NumCard = @numCard and CodFidelity = @CodFidelity";

                        using (DbCommand cmd = database.GetSqlStringCommand(commandText))
                        {
                            database.AddInParameter(cmd, "numCard", DbType.Int64);
                            database.AddInParameter(cmd, "CodFidelity", DbType.String);
                            database.AddInParameter(cmd, "OnServer", DbType.Int32);

                            DataRow RigaRow = null;
                            for (int n = 0; n <= dtFidelities.Rows.Count - 1; n++)
                            {
                                RigaRow = dtFidelities.Rows[n];
                                database.SetParameterValue(cmd, "numCard", RigaRow["NumCard"]);
                                database.SetParameterValue(cmd, "CodFidelity", RigaRow["CodFidelity"]);
                                database.SetParameterValue(cmd, "OnServer", 
                                       response.contract.Fidelities.Where(p => p.CodFidelity == (string)RigaRow["CodFidelity"])
                                       .FirstOrDefault()
                                       .Id);
                                database.ExecuteNonQuery(cmd);
                            }
                        }
                    }
                    else
                    {
                        // On rejection only the first server message is kept, and neither the card
                        // nor the fidelities are changed locally.
                        if (response.ValidationResults != null && response.ValidationResults.Count > 0)
                        {
                            ValidationErrors.Add(
                                        new ValidationError("CRR1E01", response.ValidationResults[0].Message, ""));
                        }
                    }
                }
                else
                {
                    Logger.Log("CardBL - ModificaCard");
                    // OnServer is not touched in this path because ModificaCard's UPDATE does not
                    // include that column, so the value stored at registration stays.
                    result = ModificaCard(cardtemp);

                    FidelityCardBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityCardBL>();

                    fidelityBL.SetDatabase(database);
                    System.Data.DataTable dtFidelities = cardobj.Tables["SYS_CLIENTI_FIDELITY"];
                    fidelityBL.RegistraFidelities(dtFidelities, 1);

                    if (cardtemp.CardID.Trim() != "" && dtFidelities.Rows.Count == 0)
                    {
                        List<CardFidelity> listfid = new List<CardFidelity>();
                        CardFidelity fid = new CardFidelity();
                        fid.CodFidelity = cardtemp.CardID;
                        fid.NumCard = cardtemp.NumCard;
                        fid.Attivo = "Y";
                        fid.ID_Cluster = 1;
                        fid.Canale = "N";
                        fid.NegozioBlocco = null;
                        fid.DataAssociazioneCliente = cardtemp.DataRegistrazione;
                        fid.DataBlocco = null;
                        fid.Predefinita = "Y";
                        // With no server call, the default fidelity is marked with OnServer 1, as
                        // the card is in RegistraCardExtended.
                        fid.OnServer = 1;
                        listfid.Add(fid);
                        fidelityBL.ScriviFidelities(listfid);
                    }
                }
            }

            return result;
        }




        /// <summary>
        /// Aggiorna la card.
        /// </summary>
        /// <param name="card"></param>
        /// <param name="forzaPrefissoPIVA"></param>
        /// <param name="forzaLunghezzaPIVA"></param>
        /// <returns></returns>
        public virtual bool AggiornaCard(Card card, bool forzaPrefissoPIVA, bool forzaLunghezzaPIVA, bool forzaCF)
        {
            // Validation then update, with no range check and no server call. The card number
            // itself cannot change here, because NumCard is the key in the WHERE clause of the
            // update.
            bool result = false;

            if (ValidaCard(card, forzaPrefissoPIVA, forzaLunghezzaPIVA, forzaCF))
            {
                result = ModificaCard(card);
            }

            return result;
        }

        /// <summary>
        /// Pushes the card to the server first. A server failure is only logged, and the local
        /// CardCode update still runs.
        /// </summary>
        public virtual bool AggiornaCardCode(Card card)
        {
            // Returns true only when the local UPDATE matched at least one row; the server step
            // never affects the result.
            bool result = false;
            string updateCommand = @"UPDATE [PELBEVO_CARD] SET [CardCode] = @cardcode  WHERE numcard = @numcard";

            try
            {
                try
                {
                    // The inner try isolates the gateway: any exception there, including one from
                    // Init, is logged with the card number and the method goes on to the local
                    // update.
                    R1EngineGatewayAPI r1EngineAPI = R1EngineGatewayAPI.GetInstance();
                    r1EngineAPI.Init("*", database);
                    ContractResult<ClienteContract> r = r1EngineAPI.ClienteByNumCard<ClienteContract>(card.NumCard);

                    // When the server has no record for this number, or the call fails, nothing is
                    // sent. When it does have one, UpdateCliente sends the fetched contract back;
                    // CardCode itself is not placed on the contract in this method.
                    if (r.httpResult && r.contract != null)
                    {
                        ClienteContract contract = r.contract;
                        // The contract read from the server is sent back unchanged except for
                        // NumCard, so this only re-syncs the server copy.
                        contract.NumCard = card.NumCard;

                        ContractResult<ClienteContract> response = r1EngineAPI.UpdateCliente<ClienteContract>(contract);
                        if (response.httpResult)
                        {
                            Logger.Log("Aggiornato CLIENTE  " + contract.NumCard.ToString() + " CardID " + contract.CardID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Errore aggiornamento cardcode CLIENTE " + card.NumCard.ToString() + ": " + ex.Message, database);
                }

                // The local update changes only CardCode and runs whether or not the server step
                // succeeded.
                using (DbCommand cmd = database.GetSqlStringCommand(updateCommand))
                {
                    database.AddInParameter(cmd, "numcard", DbType.Int64, card.NumCard);
                    database.AddInParameter(cmd, "cardcode", DbType.String, card.CardCode);

                    cmd.CommandText = updateCommand;
                    int retval = database.ExecuteNonQuery(cmd);

                    // Zero rows affected means no card has this number. It is reported as CRDBL06
                    // rather than as an exception.
                    if (retval > 0)
                    {
                        result = true;
                        Logger.Log("Aggiornata CARD " + card.NumCard.ToString() + " CardID " + card.CardID);
                    }
                    else
                    {
                        ValidationErrors.Add(
                            new ValidationError("CRDBL06",
                                "Nessuna card aggiornata con il numero " + card.NumCard.ToString()));
                    }
                }
            }
            catch (DbException ex)
            {
                // Only DbException is turned into CRDBL05; any other exception from the local
                // update reaches the caller. ValidationErrors is not cleared in this method, so
                // new errors are added after any earlier ones.
                ValidationErrors.Add(
                            new ValidationError("CRDBL05",
                                ex.Message));
            }

            return result;
        }

        /// <summary>
        /// Aggiorna la card per il documento di fornitura
        /// </summary>
        /// <param name="card"></param>
        /// <param name="forzaPrefissoPIVA"></param>
        /// <param name="forzaLunghezzaPIVA"></param>
        /// <returns></returns>
        public virtual bool AggiornaCard(DataRow card, bool forzaPrefissoPIVA, bool forzaLunghezzaPIVA, bool forzaCF)
        {
            // Works like the Card overload once PopolaCard has built the card from the row, and
            // logs each step; the row must meet the same column rules as in RegistraCard's DataRow
            // overload.
            bool result = false;

            Logger.Log("CardBL - AggiornaCard");
            Card cardtemp = PopolaCard(card);

            Logger.Log("CardBL - ValidaCard");
            if (ValidaCard(cardtemp, forzaPrefissoPIVA, forzaLunghezzaPIVA, forzaCF))
            {
                Logger.Log("CardBL - ModificaCard");
                result = ModificaCard(cardtemp);
            }

            return result;
        }

        public virtual void SetCardToSync(long numCard, bool toSync)
        {
            // toSync maps to the single characters "Y" and "N", the same values NuovaCard and
            // PopolaCard use for this column.
            string syncValue = toSync ? "Y" : "N";
            // numCard is a long and syncValue is one of two literals, so only those values reach
            // the concatenated SQL.
            string sqlq = "Update PELBEVO_CARD set ToSync = '" + syncValue + "' where numcard = " + numCard.ToString();
            // The number of rows affected is not checked and nothing goes to ValidationErrors; a
            // database error reaches the caller.
            database.ExecuteNonQuery(CommandType.Text, sqlq);

        }

        public virtual bool AggiornaScontoRaggCard(Card card,bool toSync)
        {
            // Writes only ScontoRaggiunto and leaves every other column as stored. Returns true
            // when a row matched, adds CRDBL06 when none did, and adds CRDBL05 on a database
            // error.
            bool result = false;
            string updateCommand = @"UPDATE [PELBEVO_CARD] SET [ScontoRaggiunto] = @ScontoRaggiunto 
                           WHERE numcard = @numcard";
            try
            {
                using (DbCommand cmd = database.GetSqlStringCommand(updateCommand))
                {
                    database.AddInParameter(cmd, "numcard", DbType.Int64, card.NumCard);
                    database.AddInParameter(cmd, "ScontoRaggiunto", DbType.Decimal, card.ScontoRaggiunto);

                    cmd.CommandText = updateCommand;
                    int retval = database.ExecuteNonQuery(cmd);

                    if (retval > 0)
                    {
                        result = true;
                        Logger.Error("Aggiornato Sconto Raggiunto CARD " + card.NumCard.ToString() + " CardID " + card.CardID);
                    }
                    else
                    {
                        ValidationErrors.Add(
                            new ValidationError("CRDBL06",
                                "Nessuna card aggiornata con il numero " + card.NumCard.ToString()));
                    }                }
            }
            catch (DbException ex)
            {
                ValidationErrors.Add(new ValidationError("CRDBL05", ex.Message));
            }

            return result;
        }

        public virtual bool AggiornaTesseraScontoCard(Card card, bool toSync)
        {
            // Writes the discount card barcode into the TesseraSconto column and its value into
            // ScontoTessera, and nothing else. The result and the error codes follow
            // AggiornaScontoRaggCard.
            bool result = false;
            string updateCommand = @"UPDATE [PELBEVO_CARD] SET [TesseraSconto] = @TesseraSconto, [ScontoTessera] = @ScontoTessera 
                           WHERE numcard = @numcard";
            try
            {
                using (DbCommand cmd = database.GetSqlStringCommand(updateCommand))
                {
                    database.AddInParameter(cmd, "numcard", DbType.Int64, card.NumCard);
                    database.AddInParameter(cmd, "TesseraSconto", DbType.String, card.BarcodeTesseraSconto);
                    database.AddInParameter(cmd, "ScontoTessera", DbType.Decimal, card.ScontoTessera);

                    cmd.CommandText = updateCommand;
                    int retval = database.ExecuteNonQuery(cmd);

                    if (retval > 0)
                    {
                        result = true;
                        Logger.Error("Aggiornata Tessera Sconto CARD " + card.NumCard.ToString() + " CardID " + card.CardID);
                    }
                    else
                    {
                        ValidationErrors.Add(
                            new ValidationError("CRDBL06",
                                "Nessuna card aggiornata con il numero " + card.NumCard.ToString()));
                    }
                }
            }
            catch (DbException ex)
            {
                ValidationErrors.Add(new ValidationError("CRDBL05", ex.Message));
            }

            return result;
        }

        /// <summary>
        /// Implementa la modifica della Card
        /// </summary>
        /// <param name="card"></param>
        /// <returns></returns>
        protected virtual bool ModificaCard(Card card)
        {
            // The SET list leaves out several columns, so this update never changes them:
            // CardCode, WhsCode, onServer, Fido, FidoStandard, DataInserimento, IsPhygital,
            // ScontoRaggiunto and the discount card columns. Those are written on insert by
            // ScriviCard or by the dedicated update methods in this class.
            bool result = false;
            // The CASE keeps the later activation day and compares days only. Example: if the
            // stored day is later than the new one, the stored value stays; if the new day is the
            // same or later, the new value, time included, is written. A NULL stored value fails
            // the comparison, so the new value is written.
            string updateCommand = @"UPDATE [PELBEVO_CARD] SET [tipoCard] = @tipocard, [titolo] = @titolo,[nome] = @nome,[secnome] = @secnome, [nationality] = @nationality,[cognome] = @cognome,
                         [via] = @via,[cap] = @cap,[localita] = @localita,[provincia] = @provincia,[nazione] = @nazione,[cellulare] = @cellulare,
                         [telefono] = @telefono,[fax] = @fax,[email] = @email,[dataNascita] = @datanascita,[dataRegistrazione] = @dataregistrazione,
                         [dataAttivazione] = case when cast(@dataattivazione as Date) < cast([dataAttivazione] as Date) then [dataAttivazione] else @dataattivazione end ,
                         [dataScadenza] = @datascadenza,[dataRinnovo] = @datarinnovo,[linkedCard] = @linkedcard,[prjcode] = @prjcode,[sesso] = @sesso,
                         [statoCivile] = @statocivile,[professione] = @professione,[profaltro] = @profaltro,[nfigli] = @nfigli,[nucleofam] = @nucleofam,
                         [reparto] = @reparto,[sconto1] = @sconto1,[sconto2] = @sconto2,[sconto1Tot] = @sconto1tot,[sconto2Tot] = @sconto2tot,[privacy0] = @privacy0,
                         [privacy1] = @privacy1,[privacy2] = @privacy2,[privacy3] = @privacy3,[privacy4] = @privacy4,[privacy5] = @privacy5,[privacy6] = @privacy6,[privacy7] = @privacy7,[privacy8] = @privacy8,
                         [misura1] = @misura1,[misura2] = @misura2,[misura3] = @misura3,[misura4] = @misura4,[misura5] = @misura5,[misura6] = @misura6,[misura7] = @misura7,
                         [misura8] = @misura8, [toSync] = @tosync, [CoFi] = @cofi,[PIva] = @piva, 
                         [NumCivico]=@numcivico, [PassPortNum]=@passportnum,[PassPortScad]=@passportscad, [PersonaFisica]=@personafisica, [RagSociale]=@ragsociale, 
                          [ViaFiscale]=@viafiscale, [NumCivicoFisc]=@numcivicofisc, [CapFiscale]=@capfiscale, [LocalitaFisc]=@localitafisc,[ProvinciaFisc]=@provinciafisc, 
                          [NazioneFisc]=@nazionefisc, [ViaAmminist]=@viaamminist, [NumCivicoAmminist]=@numcivicoamminist, [CapAmminist]=@capamminist, 
                          [LocalitaAmminist]=@localitaamminist, [ProvinciaAmminist]=@provinciaamminist, [NazioneAmminist]=@nazioneamminist, [EsenzioneIVA]=@esenzioneiva, 
                          [CodiceSAP]=@codicesap, [DocumentoNum]=@documentonum, [TipoDocumento]=@tipodocumento, [ScadDocumento]=@scaddocumento,
                          [TipoDocumentoOther]=@tipodocumentoother, [Note]=@note, [FidelityAttiva]= @FidelityAttiva, 
                          [CodeProvincia]=@codeprovincia, [CodeProvinciaFisc]=@codeprovinciafisc, [CodeProvinciaAmminist]=@codeprovinciaamminist,
                          [CodeNazione]=@codenazione, [CodeNazioneFisc]=@codenazionefisc, [CodeNazioneAmminist]=@codenazioneamminist, 
                          [ViaConsegna]=@viaconsegna, [NumCivicoConsegna]=@numcivicoconsegna, [CapConsegna]=@capconsegna, [LocalitaConsegna]=@localitaconsegna, [CodeProvinciaConsegna]=@codeprovinciaconsegna, [CodeNazioneConsegna]=@codenazioneconsegna,
                          [PECAddr]=@PECAddr, [IPACodePA]=@IPACodePA , [DataAggiornamento] = @DataAggiornamento ";

            // The WHERE clause is kept apart so the optional CardID column can be appended to the
            // SET list before it.
            string whereCondition = " WHERE numcard = @numcard";

            try
            {
                using (DbCommand cmd = database.GetSqlStringCommand(updateCommand))
                {
                    database.AddInParameter(cmd, "numcard", DbType.Int64, card.NumCard);
                    database.AddInParameter(cmd, "tipocard", DbType.String, card.TipoCard);
                    database.AddInParameter(cmd, "titolo", DbType.String, card.Titolo);
                    database.AddInParameter(cmd, "nome", DbType.String, card.Nome);
                    database.AddInParameter(cmd, "secnome", DbType.String, card.SecNome);
                    database.AddInParameter(cmd, "cognome", DbType.String, card.Cognome);
                    database.AddInParameter(cmd, "via", DbType.String, card.Via);
                    database.AddInParameter(cmd, "cap", DbType.String, card.Cap);
                    database.AddInParameter(cmd, "localita", DbType.String, card.Localita);
                    database.AddInParameter(cmd, "codeprovincia", DbType.String, card.CodeProvincia);
                    database.AddInParameter(cmd, "provincia", DbType.String, card.Provincia);
                    database.AddInParameter(cmd, "codenazione", DbType.String, card.CodeNazione);
                    database.AddInParameter(cmd, "nazione", DbType.String, card.Nazione);
                    database.AddInParameter(cmd, "cellulare", DbType.String, card.Cellulare);
                    database.AddInParameter(cmd, "telefono", DbType.String, card.Telefono);
                    database.AddInParameter(cmd, "fax", DbType.String, card.Fax);
                    database.AddInParameter(cmd, "email", DbType.String, card.Email);
                    database.AddInParameter(cmd, "datanascita", DbType.DateTime, card.DataNascita);
                    database.AddInParameter(cmd, "dataregistrazione", DbType.DateTime, card.DataRegistrazione);
                    database.AddInParameter(cmd, "dataattivazione", DbType.DateTime, card.DataAttivazione);
                    database.AddInParameter(cmd, "datascadenza", DbType.DateTime, card.DataScadenza);
                    database.AddInParameter(cmd, "datarinnovo", DbType.DateTime, card.DataRinnovo);
                    database.AddInParameter(cmd, "nationality", DbType.String, card.Nationality);
                    database.AddInParameter(cmd, "linkedcard", DbType.Int64, card.LinkedCard);
                    database.AddInParameter(cmd, "prjcode", DbType.String, card.PrjCode);
                    database.AddInParameter(cmd, "sesso", DbType.String, card.Sesso);
                    database.AddInParameter(cmd, "statocivile", DbType.String, card.StatoCivile);
                    database.AddInParameter(cmd, "professione", DbType.String, card.Professione);
                    database.AddInParameter(cmd, "profaltro", DbType.String, card.ProfAltro);
                    database.AddInParameter(cmd, "nfigli", DbType.Int32, card.NFigli);
                    database.AddInParameter(cmd, "nucleofam", DbType.Int32, card.NucleoFam);
                    database.AddInParameter(cmd, "reparto", DbType.String, card.Reparto);
                    database.AddInParameter(cmd, "sconto1", DbType.Decimal, card.Sconto1);
                    database.AddInParameter(cmd, "sconto2", DbType.Decimal, card.Sconto2);
                    database.AddInParameter(cmd, "sconto1tot", DbType.Decimal, card.Sconto1Tot);
                    database.AddInParameter(cmd, "sconto2tot", DbType.Decimal, card.Sconto2Tot);
                    database.AddInParameter(cmd, "privacy0", DbType.String, card.Privacy0);
                    database.AddInParameter(cmd, "privacy1", DbType.String, card.Privacy1);
                    database.AddInParameter(cmd, "privacy2", DbType.String, card.Privacy2);
                    database.AddInParameter(cmd, "privacy3", DbType.String, card.Privacy3);
                    database.AddInParameter(cmd, "privacy4", DbType.String, card.Privacy4);
                    database.AddInParameter(cmd, "privacy5", DbType.String, card.Privacy5);
                    database.AddInParameter(cmd, "privacy6", DbType.String, card.Privacy6);
                    database.AddInParameter(cmd, "privacy7", DbType.String, card.Privacy7);
                    database.AddInParameter(cmd, "privacy8", DbType.String, card.Privacy8);
                    database.AddInParameter(cmd, "misura1", DbType.String, card.Misura1);
                    database.AddInParameter(cmd, "misura2", DbType.String, card.Misura2);
                    database.AddInParameter(cmd, "misura3", DbType.String, card.Misura3);
                    database.AddInParameter(cmd, "misura4", DbType.String, card.Misura4);
                    database.AddInParameter(cmd, "misura5", DbType.String, card.Misura5);
                    database.AddInParameter(cmd, "misura6", DbType.String, card.Misura6);
                    database.AddInParameter(cmd, "misura7", DbType.String, card.Misura7);
                    database.AddInParameter(cmd, "misura8", DbType.String, card.Misura8);
                    database.AddInParameter(cmd, "tosync", DbType.String, card.ToSync);
                    database.AddInParameter(cmd, "cofi", DbType.String, card.CoFi);
                    database.AddInParameter(cmd, "piva", DbType.String, card.PIva);
                    database.AddInParameter(cmd, "numcivico", DbType.String, card.NumCivico);
                    database.AddInParameter(cmd, "passportnum", DbType.String, card.PassPortNum);
                    database.AddInParameter(cmd, "passportscad", DbType.DateTime, card.PassPortScad);
                    database.AddInParameter(cmd, "personafisica", DbType.String, card.PersonaFisica);
                    database.AddInParameter(cmd, "ragsociale", DbType.String, card.RagSociale);
                    database.AddInParameter(cmd, "viafiscale", DbType.String, card.ViaFiscale);
                    database.AddInParameter(cmd, "numcivicofisc", DbType.String, card.NumCivicoFisc);
                    database.AddInParameter(cmd, "capfiscale", DbType.String, card.CapFiscale);
                    database.AddInParameter(cmd, "localitafisc", DbType.String, card.LocalitaFisc);
                    database.AddInParameter(cmd, "codeprovinciafisc", DbType.String, card.CodeProvinciaFisc);
                    database.AddInParameter(cmd, "provinciafisc", DbType.String, card.ProvinciaFisc);
                    database.AddInParameter(cmd, "codenazionefisc", DbType.String, card.CodeNazioneFisc);
                    database.AddInParameter(cmd, "nazionefisc", DbType.String, card.NazioneFisc);
                    database.AddInParameter(cmd, "viaamminist", DbType.String, card.ViaAmminist);
                    database.AddInParameter(cmd, "numcivicoamminist", DbType.String, card.NumCivicoAmminist);
                    database.AddInParameter(cmd, "capamminist", DbType.String, card.CapAmminist);
                    database.AddInParameter(cmd, "localitaamminist", DbType.String, card.LocalitaAmminist);
                    database.AddInParameter(cmd, "codeprovinciaamminist", DbType.String, card.CodeProvinciaAmminist);
                    database.AddInParameter(cmd, "provinciaamminist", DbType.String, card.ProvinciaAmminist);
                    database.AddInParameter(cmd, "codenazioneamminist", DbType.String, card.CodeNazioneAmminist);
                    database.AddInParameter(cmd, "nazioneamminist", DbType.String, card.NazioneAmminist);
                    database.AddInParameter(cmd, "esenzioneiva", DbType.String, card.EsenzioneIVA);
                    database.AddInParameter(cmd, "codicesap", DbType.String, card.CodiceSAP);
                    database.AddInParameter(cmd, "documentonum", DbType.String, card.DocumentoNum);
                    database.AddInParameter(cmd, "tipodocumento", DbType.String, card.TipoDocumento);
                    database.AddInParameter(cmd, "tipodocumentoother", DbType.String, card.TipoDocumentoOther);
                    database.AddInParameter(cmd, "scaddocumento", DbType.DateTime, card.ScadDocumento);
                    database.AddInParameter(cmd, "viaconsegna", DbType.String, card.ViaConsegna);
                    database.AddInParameter(cmd, "numcivicoconsegna", DbType.String, card.NumCivicoConsegna);
                    database.AddInParameter(cmd, "capconsegna", DbType.String, card.CapConsegna);
                    database.AddInParameter(cmd, "localitaconsegna", DbType.String, card.LocalitaConsegna);
                    database.AddInParameter(cmd, "codeprovinciaconsegna", DbType.String, card.CodeProvinciaConsegna);
                    database.AddInParameter(cmd, "codenazioneconsegna", DbType.String, card.CodeNazioneConsegna);
                    // CardID is added to the SET list only when filled, so an empty CardID never
                    // blanks the stored one. This must be appended before the WHERE clause below.
                    if (card.CardID.Trim() != "")
                    {
                        updateCommand += " , [CardID] = @cardid ";
                        database.AddInParameter(cmd, "cardid", DbType.String, card.CardID);
                    }
                    // The WHERE clause has to be the last fragment. Anything added to
                    // updateCommand after this line would land after the condition.
                    updateCommand += whereCondition;

                    // These parameters belong to the base SET text written above, so adding them
                    // after the WHERE clause was appended does not matter; only the command text
                    // has to be complete before the statement runs.
                    database.AddInParameter(cmd, "note", DbType.String, card.Note);
                    database.AddInParameter(cmd, "FidelityAttiva", DbType.String, card.FidelityAttiva);
                    database.AddInParameter(cmd, "PECAddr", DbType.String, card.PECAddr);
                    database.AddInParameter(cmd, "IPACodePA", DbType.String, card.IPACodePA);
                    database.AddInParameter(cmd, "DataAggiornamento", DbType.DateTime, card.DataAggiornamento); 

                    // The text is reassigned because the command was created before the optional
                    // CardID column and the WHERE clause were added.
                    cmd.CommandText = updateCommand;
                    // The number of rows matched decides the result: zero means no card has this
                    // number and is reported as CRDBL06, not as an exception.
                    int retval = database.ExecuteNonQuery(cmd);

                    if (retval > 0)
                    {
                        result = true;
                        Logger.Error("Aggiornata CARD " + card.NumCard.ToString() + " CardID " + card.CardID);
                    }
                    else
                    {
                        ValidationErrors.Add(
                            new ValidationError("CRDBL06",
                                "Nessuna card aggiornata con il numero " + card.NumCard.ToString()));
                    }
                }

                // The tax free document fields are written in a separate statement. Any failure
                // here is swallowed and does not change the result of the main update.
                try
                {
                    // Aggiorna i campi del documento tax free non previsti nella update precedente
                    string q_stored = @"UPDATE PELBEVO_CARD 
                                      SET TFDocumentNumber = @tfdocnumentnumber, TFDocumentType = @tfdocumenttype, TFDocumentCountry = @tfdocumentcountry, TFDocumentExpiryDate = @tfdocumentexpirydate
                                      WHERE NumCard = @numcard";

                    // This second statement runs even when the main update matched no row, in
                    // which case it matches none either.
                    using (DbCommand cmd = database.GetSqlStringCommand(q_stored))
                    {
                        database.AddInParameter(cmd, "tfdocnumentnumber", DbType.String, card.TFDocumentNumber);
                        database.AddInParameter(cmd, "tfdocumenttype", DbType.String, card.TFDocumentType);
                        database.AddInParameter(cmd, "tfdocumentcountry", DbType.String, card.TFDocumentCountry);
                        database.AddInParameter(cmd, "tfdocumentexpirydate", DbType.DateTime, card.TFDocumentExpiryDate);
                        database.AddInParameter(cmd, "numcard", DbType.Int64, card.NumCard);
                        database.ExecuteNonQuery(cmd);
                    }
                }
                catch (Exception)
                {

                }
            }
            catch (DbException ex)
            {
                // Only database exceptions from the main update are caught and reported as
                // CRDBL05; any other exception reaches the caller.
                ValidationErrors.Add(
                            new ValidationError("CRDBL05",
                                ex.Message));
            }
            return result;
        }

        /// <summary>
        /// Implementa l'attivazione della card
        /// </summary>
        /// <param name="card"></param>
        /// <param name="dataAttivazione"></param>
        public void AttivaCard(Card card, DateTime dataAttivazione)
        {
            // Only a card never activated is changed. A card already activated keeps its first
            // date in the database.
            string updateCommand = @"UPDATE [PELBEVO_CARD] SET [DataAttivazione] = @dataattivazione
                           WHERE numcard = @numcard and DataAttivazione is null";

            // The rows affected are not checked and nothing is added to ValidationErrors; a
            // database error reaches the caller.
            using (DbCommand cmd = database.GetSqlStringCommand(updateCommand))
            {
                database.AddInParameter(cmd, "numcard", DbType.Int64, card.NumCard);
                database.AddInParameter(cmd, "dataattivazione", DbType.DateTime, dataAttivazione);
                database.ExecuteNonQuery(cmd);
            }

            // The in-memory card takes the new date even when the row already had one, so it can
            // differ from the stored value.
            card.DataAttivazione = dataAttivazione;
        }

        /// <summary>
        /// FidoStandard "Y" takes the credit limit from the card type. Without a card type the
        /// card's own Fido is used whatever the flag says.
        /// </summary>
        public decimal GetFidoCard(Card card)
        {
            // When FidoStandard is "Y" and TipoCard is set, the type must exist in
            // PELBEVO_CARD_TIPO, because GetTipoCard returns null for an unknown code and reading
            // Fido would then throw. Example: TipoCard "B" with FidoStandard "N" and Fido 500
            // returns 500; with FidoStandard "Y" it returns the Fido of type "B", which is 0 when
            // that column is NULL or absent.
            decimal result = 0;
            if (!string.IsNullOrEmpty(card.TipoCard))
            {
                if (card.FidoStandard == "Y")
                {
                    result = GetTipoCard(card.TipoCard).Fido;
                }
                else
                {
                    result = card.Fido;
                }
            }
            else
            {
                result = card.Fido;
            }
            return result;
        }

        public List<Card> GetListaCard()
        {
            List<Card> lista = new List<Card>();
            // Loads every card with the nolock hint, so rows from uncommitted transactions can
            // appear; each row goes through PopolaCard(IDataReader).
            string sql = @"Select * from pelbevo_card with(nolock)";
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
            {
                while (dr.Read())
                {
                    lista.Add(PopolaCard(dr));
                }
            }
            return lista;
        }


        /// <summary>
        /// Implementa la validazione sulla card
        /// </summary>
        /// <param name="card"></param>
        /// <returns></returns>
        public virtual bool ValidaCard(Card card, bool forzaPrefissoPIVA, bool forzaLunghezzaPIVA, bool forzaCF)
        {
            // The error list is cleared first, so this result reflects only the checks below.
            // Callers must read ValidationErrors after this call, not before.
            ValidationErrors.Clear();
            // A NumCard of 0 is what GetNextCardNumber returns when no range is set or the range
            // is used up. That is why the message names the range.
            if (card.NumCard == 0)
            {
                ValidationErrors.Add(new ValidationError("CRDBL02",
                                "Nessun intervallo configurato per le card o intervallo terminato",
                                "NumCard"));
            }
            // The name checks and the RagSociale check compare PersonaFisica with "Y" or "N"
            // exactly, so any other value requires none of the three fields. Nome, Cognome and
            // RagSociale must not be null, because Trim is called on each of them.
            if (card.Nome.Trim().Equals("") && card.PersonaFisica == "Y")
            {
                ValidationErrors.Add(new ValidationError("CRDBL04", "Nome obbligatorio",
                                "Nome"));
            }
            if (card.Cognome.Trim().Equals("") && card.PersonaFisica == "Y")
            {
                ValidationErrors.Add(new ValidationError("CRDBL05", "Cognome obbligatorio",
                               "Cognome"));
            }

            if (card.RagSociale.Trim().Equals("") && card.PersonaFisica == "N")
            {
                ValidationErrors.Add(new ValidationError("CRDBL06", "Ragione sociale obbligatoria",
                               "RagSociale"));
            }

            Logger.Debug("ValidaCard - GetCardByCardID");
            // GetCardByCardID returns null for a blank CardID, so a card without a CardID never
            // conflicts here.
            Card card2 = GetCardByCardID(card.CardID);

            // The same CardID on a different card is rejected. Matching our own NumCard is
            // allowed, so an update does not collide with itself.
            if (card2 != null && card2.NumCard != card.NumCard)
            {
                ValidationErrors.Add(new ValidationError("CRDBL07",
                                "Card ID già assegnato al cliente " + card2.NumCard.ToString(),
                                "CardID"));
            }

            Logger.Debug("ValidaCard - IndirizziBL");
            // The address BL is fetched from BLManager and bound to this instance's database;
            // every country and province lookup below goes through it.
            IndirizziBL indbl = BLManager.GetInstance().GetBusinessManager<IndirizziBL>();
            indbl.SetDatabase(database);


            // For each address kind the country check comes first and the Italy province rule sits
            // in its else branch. Example: a CodeNazione "XX" that is not found gives CRDBL08
            // only, while "IT" with an empty province gives CRDBL08A. An empty country code passes
            // both checks.
            if (!string.IsNullOrEmpty(card.CodeNazione) && indbl.GetNazione(card.CodeNazione) == null)
            {
                ValidationErrors.Add(new ValidationError("CRDBL08",
                                "Codice nazione inesistente: " + card.CodeNazione,
                                "CodeNazione"));
            }
            else if (card.CodeNazione == "IT" && string.IsNullOrEmpty(card.CodeProvincia))
            {
                ValidationErrors.Add(new ValidationError("CRDBL08A",
                                "Codice provincia obbligatorio se nazione Italia",
                                "CodeProvincia"));
            }

            if (!string.IsNullOrEmpty(card.CodeNazioneFisc) && indbl.GetNazione(card.CodeNazioneFisc) == null)
            {
                ValidationErrors.Add(new ValidationError("CRDBL09",
                                "Codice nazione fiscale inesistente: " + card.CodeNazioneFisc,
                                "CodeNazioneFisc"));
            }
            else if (card.CodeNazioneFisc == "IT" && string.IsNullOrEmpty(card.CodeProvinciaFisc))
            {
                ValidationErrors.Add(new ValidationError("CRDBL09A",
                                "Codice provincia obbligatorio se nazione Italia",
                                "CodeProvinciaFisc"));
            }

            if (!string.IsNullOrEmpty(card.CodeNazioneAmminist) && indbl.GetNazione(card.CodeNazioneAmminist) == null)
            {
                ValidationErrors.Add(new ValidationError("CRDBL10",
                                "Codice nazione amministrativo inesistente: " + card.CodeNazioneAmminist,
                                "CodeNazioneAmminist"));
            }
            else if (card.CodeNazioneAmminist == "IT" && string.IsNullOrEmpty(card.CodeProvinciaAmminist))
            {
                ValidationErrors.Add(new ValidationError("CRDBL10A",
                                "Codice provincia obbligatorio se nazione Italia",
                                "CodeProvinciaAmminist"));
            }

            if (!string.IsNullOrEmpty(card.CodeNazioneConsegna) && indbl.GetNazione(card.CodeNazioneConsegna) == null)
            {
                ValidationErrors.Add(new ValidationError("CRDBLCNS1",
                                "Codice nazione consegna inesistente: " + card.CodeNazioneConsegna,
                                "CodeNazioneConsegna"));
            }
            else if (card.CodeNazioneConsegna == "IT" && string.IsNullOrEmpty(card.CodeProvinciaConsegna))
            {
                ValidationErrors.Add(new ValidationError("CRDBLCNS2",
                                "Codice provincia obbligatorio se nazione Italia",
                                "CodeProvinciaConsegna"));
            }

            // Each filled province code is looked up together with its country, and the province
            // checks run even when the country check above already failed, so one bad address can
            // add two errors.
            if (!string.IsNullOrEmpty(card.CodeProvincia))
            {
                BelvaTro.BusinessObjects.Provincia prov = indbl.GetProvincia(card.CodeProvincia, card.CodeNazione);
                if (prov == null)
                {
                    ValidationErrors.Add(new ValidationError("CRDBL11",
                                    "Codice provincia inesistente: " + card.CodeProvincia,
                                    "CodeProvincia"));
                }
                else
                {
                    // The province lookup is keyed on the card's country as well. A province that
                    // exists under another country is still reported as inconsistent.
                    if (prov.Country != card.CodeNazione)
                    {
                        ValidationErrors.Add(new ValidationError("CRDBL11A",
                                        "Codice nazione non coerente",
                                        "CodeProvincia"));
                    }
                }
            }
            if (!string.IsNullOrEmpty(card.CodeProvinciaFisc))
            {
                BelvaTro.BusinessObjects.Provincia prov = indbl.GetProvincia(card.CodeProvinciaFisc, card.CodeNazioneFisc);
                if (prov == null)
                {
                    ValidationErrors.Add(new ValidationError("CRDBL12",
                                    "Codice provincia fiscale inesistente: " + card.CodeProvinciaFisc,
                                    "CodeProvinciaFisc"));
                }
                else
                {
                    if (prov.Country != card.CodeNazioneFisc)
                    {
                        ValidationErrors.Add(new ValidationError("CRDBL12A",
                                        "Codice nazione fiscale non coerente",
                                        "CodeProvinciaFisc"));
                    }
                }
            }
            if (!string.IsNullOrEmpty(card.CodeProvinciaAmminist))
            {
                BelvaTro.BusinessObjects.Provincia prov = indbl.GetProvincia(card.CodeProvinciaAmminist, card.CodeNazioneAmminist);
                if (prov == null)
                {
                    ValidationErrors.Add(new ValidationError("CRDBL13",
                                    "Codice provincia amministrativo inesistente: " + card.CodeProvinciaAmminist,
                                    "CodeProvinciaAmminist"));
                }
                else
                {
                    if (prov.Country != card.CodeNazioneAmminist)
                    {
                        ValidationErrors.Add(new ValidationError("CRDBL13A",
                                        "Codice nazione amministrativo non coerente",
                                        "CodeProvinciaAmminist"));
                    }
                }
            }
            if (!string.IsNullOrEmpty(card.CodeProvinciaConsegna))
            {
                BelvaTro.BusinessObjects.Provincia prov = indbl.GetProvincia(card.CodeProvinciaConsegna, card.CodeNazioneConsegna);
                if (prov == null)
                {
                    ValidationErrors.Add(new ValidationError("CRDBLCNS3",
                                    "Codice provincia consegna inesistente: " + card.CodeProvinciaConsegna,
                                    "CodeProvinciaConsegna"));
                }
                else
                {
                    if (prov.Country != card.CodeNazioneConsegna)
                    {
                        ValidationErrors.Add(new ValidationError("CRDBLCNS4",
                                        "Codice nazione consegna non coerente",
                                        "CodeProvinciaConsegna"));
                    }
                }
            }
            Logger.Debug("ValidaCard - CF e PIVA");
            Nazione naz = null;


            // The country for the VAT and tax code checks is the fiscal country, then the main
            // country, and Italy when neither is set or found.
            if (!string.IsNullOrEmpty(card.CodeNazioneFisc))
            {
                // A fiscal country code that is filled but not found falls straight back to Italy
                // below; the main CodeNazione is not tried in that case.
                naz = indbl.GetNazione(card.CodeNazioneFisc);
            }
            else if (!string.IsNullOrEmpty(card.CodeNazione))
            {
                naz = indbl.GetNazione(card.CodeNazione);
            }

            // GetNazione("IT") must find a row, because naz is dereferenced in the PIva and CoFi
            // checks below without a null check.
            if (naz == null)
                naz = indbl.GetNazione("IT");

            Logger.Debug("ValidaCard - CRDBL14");
            if (!string.IsNullOrEmpty(card.PIva))
            {
                // PadRight(2) lets Substring succeed on a one-character value. That value then
                // fails the country lookup and gets CRDBL14 instead of throwing.
                string chiavePIVA = card.PIva.PadRight(2).Substring(0, 2);
                // The first two characters of PIva must be a known country code. Example:
                // "IT12345678903" looks up "IT", while "12345678903" looks up "12", which is not
                // found and gives CRDBL14.
                BelvaTro.BusinessObjects.Nazione naz2 = indbl.GetNazione(chiavePIVA);

                if (naz2 == null)
                {
                    ValidationErrors.Add(new ValidationError("CRDBL14", "I primi due caratteri devono essere un codice paese valido [" + naz.Code + "]",
                                    "PIva"));
                }
                else
                {
                    Logger.Debug("ValidaCard - PIVAPRE");
                    // A prefix that differs from the card's country is accepted only when
                    // forzaPrefissoPIVA is set. The length check then uses the prefix's own
                    // country.
                    if (naz.Code != naz2.Code && !forzaPrefissoPIVA)
                    {
                        string valerr = "I primi due caratteri [" + naz2.Code + "] non corrispondono al codice paese " + naz.Name + " [" + naz.Code + "]";
                        ValidationErrors.Add(new ValidationError("PIVAPRE", valerr, "PIva"));
                    }
                    else if (naz2.TaxIdDigits > 0 && naz2.TaxIdDigits != card.PIva.Length - 2 && !forzaLunghezzaPIVA)
                    {
                        string valerr = "La partita IVA deve contenere " + naz2.TaxIdDigits.ToString() + " caratteri dopo il codice paese";
                        ValidationErrors.Add(new ValidationError("PIVALEN", valerr, "PIva"));
                    }
                    else
                    {
                        // The Italian checksum runs only when neither the prefix nor the length is
                        // forced. Otherwise the digit count is not guaranteed to be 11.
                        if (naz2.Code.ToUpper().Equals("IT") && !forzaLunghezzaPIVA && !forzaPrefissoPIVA)
                        {
                            try
                            {
                                Regex r = new Regex("^[0-9]+$"); //se i numeri sono solo numeri                            
                                // The first 11 characters after the "IT" prefix go into a
                                // checksum. Digits at odd positions are doubled, and 9 is taken
                                // off when the result is over 9. The total must be a multiple of
                                // 10. Example: for IT12345678903 the sum is 1+4+3+8+5+3+7+7+9+0+3
                                // = 50, so the number is valid. A shorter number makes the indexer
                                // throw, and the catch below reports it as PIVA_IT.
                                string numeroPIVA = card.PIva.Substring(2).Trim();
                                // Only digits are accepted after the prefix; letters or inner
                                // spaces give the PIVA_IT error about characters. Characters after
                                // the eleventh are not summed, so a longer all-digit value is
                                // judged on its first eleven digits.
                                if (r.IsMatch(numeroPIVA))
                                {
                                    int sommaCifre = 0;

                                    for (int i = 0; i < 11; i++)
                                    {
                                        int x = numeroPIVA[i] - '0';
                                        if ((i & 1) == 1)
                                        {
                                            x *= 2;
                                            if (x > 9)
                                                x -= 9;
                                        }

                                        sommaCifre += x;
                                    }

                                    if (sommaCifre % 10 != 0)
                                        ValidationErrors.Add(new ValidationError("PIVA_IT", "Partita IVA non valida", "PIva"));
                                }
                                else
                                {
                                    ValidationErrors.Add(new ValidationError("PIVA_IT", "Caratteri immessi non consentiti per la P.IVA", "PIva"));
                                }
                            }
                            catch (Exception)
                            {
                                ValidationErrors.Add(new ValidationError("PIVA_IT", "Partita IVA non valida", "PIva"));
                            }
                        }
                    }
                }
            }

            Logger.Debug("ValidaCard - CFLEN");
            // The 16-character tax code rule applies only to a natural person whose resolved
            // country is Italy, and only when forzaCF is off.
            if (!string.IsNullOrEmpty(card.CoFi) && card.PersonaFisica.Equals("Y") && card.CoFi.Trim().Length != 16 && naz.Code == "IT" && !forzaCF)
            {
                ValidationErrors.Add(new ValidationError("CFLEN", "Lunghezza Codice fiscale errata", "CoFi"));
            }

            // DataRegistrazione is nullable. NuovaCard sets it to today, but cards built from rows
            // or from the server may leave it empty.
            if (card.DataRegistrazione == null || !card.DataRegistrazione.HasValue)
            {
                ValidationErrors.Add(new ValidationError("DTREG", "Data di Registrazione obbligatoria", "DataRegistrazione"));
            }


            Logger.Debug("ValidaCard - END");
            Logger.Debug("ValidaCard - ValidationErrors.Count: " + ValidationErrors.Count);
            // Every collected error is logged at debug level with its code, text and field before
            // the result is returned.
            foreach (var error in ValidationErrors)
            {
                Logger.Debug("Errore Creazione card " + card.NumCard + ": Codice errore: " + error.ErrorCode + " Descrizione errore: " + error.ErrorDescription + " Campo: " + error.PropertyName);
            }
            // True only when no check added an error; the errors stay in ValidationErrors for the
            // caller to read.
            return ValidationErrors.Count == 0;
        }

        /// <summary>
        /// Implementa l'ottenimento del numero successivo della card in base all'intervallo assegnato al server
        /// </summary>
        /// <param name="SOAID"></param>
        /// <returns></returns>
        public virtual long GetNextCardNumber(int SOAID)
        {
            long nextCard = 0;
            long minCardNo = 0;
            long maxCardNo = 0;

            // SOAID is an int, so only a number reaches the concatenated SQL. If several range
            // rows share a SOAID, only the first one read is used.
            string sqlIntCard = "Select ISNULL(codefrom, 0) as codefrom, ISNULL(codeto, 0) as codeto from pelbevo_card_range where soaid = " + SOAID.ToString();
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, sqlIntCard))
            {
                if (dr.Read())
                {
                    // The casts to long require codefrom and codeto to be bigint columns. ISNULL
                    // keeps that type.
                    minCardNo = (long)dr[0];
                    maxCardNo = (long)dr[1];
                }
            }
            // Both ends of the range must be positive. A missing row or a NULL bound leaves 0, and
            // the card number stays 0.
            if (minCardNo > 0 && maxCardNo > 0)
            {
                // ISNULL on MAX returns min-1 when the range has no cards yet, so the first number
                // issued is the range start. Example: for range 1000..1999 the empty range gives
                // 999 and the next number is 1000. When 1999 is already used, val equals maxCardNo
                // and the result stays 0.
                string sqlGetNexcard = "SELECT isnull(MAX(numCard), " + (minCardNo - 1).ToString() + ") as numcard FROM PELBEVO_CARD Where numcard >= " + minCardNo.ToString()
                                + " and numcard <=" + maxCardNo.ToString();
                // The scalar is cast to long, so numcard must be a bigint column. Numbers are
                // always the maximum plus one, and gaps inside the range are never reused.
                // Example: range 1000..1999 holding 1000 and 1500 yields 1501, and 1001 stays
                // free.
                long val = (long)database.ExecuteScalar(CommandType.Text, sqlGetNexcard);
                if (val < maxCardNo)
                {
                    nextCard = val + 1;
                }
            }
            return nextCard;
        }

        /// <summary>
        /// Implementa l'ottenimento della card basandosi sul numero della card
        /// </summary>
        /// <param name="numeroCard"></param>
        /// <returns></returns>
        public virtual Card GetCard(long numeroCard)
        {
            // Returns null when no row has this number, so callers must test for null before use.
            Card card = null;
            string sql = "Select * from PELBEVO_CARD with(nolock) where numcard = " + numeroCard.ToString();
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
            {
                if (dr.Read())
                {
                    card = PopolaCard(dr);
                }
            }

            return card;
        }

        /// <summary>
        /// Returns the head of the family plus every card linked to it, whichever family member's
        /// number is passed in. The head is the card with no LinkedCard.
        /// </summary>
        public List<Card> GetCardFamiglia(long numcard)
        {
            List<Card> listacardfamiglia = new List<Card>();
            Card cardtemp = null;

            long capofamigla = 0;
            // For the head the row gives its own number. For a member it gives LinkedCard. TOP 1
            // has no ORDER BY, so when several rows match, the one used is left to the server.
            // With no match the head stays 0 and the second query looks for numcard 0.
            string sql = @"SELECT Top 1 case isnull(linkedcard,0) when 0 then numcard else linkedcard end as capofamiglia 
                          FROM [PELBEVO_CARD]
                          where numcard = " + numcard.ToString() + " or linkedcard = " + numcard.ToString();
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
            {
                if (dr.Read())
                {
                    // Example: head 10 with members 11 and 12 whose LinkedCard is 10. Passing 11
                    // matches row 11 and gives 10; passing 10 matches all three rows and each
                    // gives 10. The cast needs numcard and linkedcard to be bigint columns.
                    capofamigla = (long)dr["capofamiglia"];
                }
            }

            // Each matching row is then loaded in full by GetCard, so a family of n cards costs n
            // plus two queries.
            sql = @"SELECT NumCard FROM [PELBEVO_CARD]
                    where numcard = " + capofamigla.ToString() + " or linkedcard = " + capofamigla.ToString();
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
            {
                while (dr.Read())
                {
                    // The head variable is reused here for each member's number; the head itself
                    // is in the result because its own row matches numcard.
                    capofamigla = (long)dr["NumCard"];
                    cardtemp = null;
                    // Each card is reloaded with a separate query while this reader is still open.
                    cardtemp = GetCard(capofamigla);
                    listacardfamiglia.Add(cardtemp);
                }
            }

            return listacardfamiglia;
        }

        /// <summary>
        /// Implementa l'ottenimento della card basandosi sul CardID
        /// </summary>
        /// <param name="cardID"></param>
        /// <returns></returns>
        public virtual Card GetCardByCardID(string cardID)
        {
            // Returns the first matching row, or null when the CardID is blank or not used by any
            // card.
            Card card = null;
            // An empty or blank CardID never matches, so cards without a CardID do not collide in
            // ValidaCard.
            if (!string.IsNullOrEmpty(cardID) && !cardID.Trim().Equals(""))
            {
                string strsql = "Select * from PELBEVO_CARD with(nolock) where CardID = @cardid";
                using (DbCommand com = database.GetSqlStringCommand(strsql))
                {
                    database.AddInParameter(com, "cardid", DbType.String, cardID);
                    using (IDataReader dr = database.ExecuteReader(com))
                    {
                        if (dr.Read())
                        {
                            card = PopolaCard(dr);
                        }
                    }
                }
            }

            return card;
        }


        public virtual Card GetCardByR1EngineID(int id)
        {
            Card card = null;

            // Ids of 0 or below are not looked up. This covers the -1 that NuovaCard gives a card
            // not yet on the server.
            if (id > 0)
            {
                // Unlike the other lookups this query has no nolock hint. If several rows share an
                // OnServer value, the first one read is returned.
                string strsql = "Select * from PELBEVO_CARD where OnServer = @id";
                using (DbCommand com = database.GetSqlStringCommand(strsql))
                {
                    database.AddInParameter(com, "id", DbType.Int32, id);
                    using (IDataReader dr = database.ExecuteReader(com))
                    {
                        if (dr.Read())
                        {
                            card = PopolaCard(dr);
                        }
                    }
                }
            }

            return card;

        }

        /// <summary>
        /// Implementa l'ottenimento della card basandosi sul CardcCode
        /// </summary>
        /// <param name="CardCode"></param>
        /// <returns></returns>
        public virtual Card GetCardByCardCode(string CardCode)
        {
            Card card = null;
            // CardCode must not be null here, because Trim is called on it directly.
            if (!CardCode.Trim().Equals(""))
            {
                // Returns null for a blank CardCode or when no card has it; with several matches
                // the first row read is returned.
                string strsql = "Select * from PELBEVO_CARD with(nolock) where CardCode = @cardcode";
                using (DbCommand com = database.GetSqlStringCommand(strsql))
                {
                    database.AddInParameter(com, "cardcode", DbType.String, CardCode);
                    using (IDataReader dr = database.ExecuteReader(com))
                    {
                        if (dr.Read())
                        {
                            card = PopolaCard(dr);
                        }
                    }
                }
            }

            return card;
        }

        /// <summary>
        /// Get card by TFDocNumber
        /// </summary>
        /// <param name="tfDocNumber"></param>
        /// <returns></returns>
        public virtual Card GetCardByTFDocumentNumber(string tfDocNumber)
        {
            Card card = null;
            // Null, empty or whitespace document numbers return null without running a query.
            if (!string.IsNullOrWhiteSpace(tfDocNumber))
            {
                string strsql = "Select * from PELBEVO_CARD with(nolock) where TFDocumentNumber = @TFDocumentNumber";
                using (DbCommand com = database.GetSqlStringCommand(strsql))
                {
                    database.AddInParameter(com, "@TFDocumentNumber", DbType.String, tfDocNumber);
                    using (IDataReader dr = database.ExecuteReader(com))
                    {
                        if (dr.Read())
                        {
                            card = PopolaCard(dr);
                        }
                    }
                }
            }

            return card;
        }

        /// <summary>
        /// Implementa l'ottenimento della card basandosi sul numero della card
        /// </summary>
        /// <param name="numeroCard"></param>
        /// <returns></returns>
        public System.Data.DataTable GetDTCard(long numeroCard)
        {
            // DataTable.Load takes every column of the matching row; with no match the table has
            // the columns but no rows.
            System.Data.DataTable card = new System.Data.DataTable();
            string sql = "Select * from PELBEVO_CARD where numcard = " + numeroCard.ToString();
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
            {
                card.Load(dr);
            }

            return card;
        }
        /// <summary>
        /// Implementa l'ottenimento dei dati della tipo card
        /// </summary>
        /// <param name="codice"></param>
        /// <returns></returns>
        public TipoCard GetTipoCard(string codice)
        {
            // Looks a type up by code whatever its stato, unlike GetListaTipoCard, which leaves
            // out types with stato 'C'. Returns null when the code is not found.
            TipoCard tc = null;
            string strq = "SELECT * FROM PELBEVO_CARD_TIPO WHERE CODICE=@codice";
            using (DbCommand com = database.GetSqlStringCommand(strq))
            {
                database.AddInParameter(com, "codice", DbType.String, codice);
                using (IDataReader dr = database.ExecuteReader(com))
                {
                    if (dr.Read())
                    {
                        tc = PopolaTipoCard(dr);
                    }
                }
            }
            return tc;
        }

        /// <summary>
        /// Implementa l'ottenimento dati delle vendite
        /// </summary>
        /// <param name="numeroCard"></param>
        /// <returns></returns>
        public virtual System.Data.DataTable GetVendutoCard(long numeroCard)
        {
            System.Data.DataTable venduto = new System.Data.DataTable();
            // Returns every sales header for the card with three columns renamed Data, Totale and
            // Pagato; the rows are neither filtered further nor ordered.
            string sql = "Select DATSCO AS Data, TOTSCO AS Totale, TOTPAG as Pagato  FROM Pelbevo_VEN_T WHERE numcard=" + numeroCard.ToString();
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
            {
                venduto.Load(dr);
            }
            return venduto;
        }

        public virtual List<TipoCard> GetListaTipoCard()
        {
            List<TipoCard> lista = new List<TipoCard>();
            // Types whose stato is 'C' are left out; all others are returned as read by
            // PopolaTipoCard.
            string sql = @"Select * from PELBEVO_CARD_TIPO with(nolock) Where stato <> 'C'";
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
            {
                while (dr.Read())
                {
                    lista.Add(PopolaTipoCard(dr));
                }
            }

            return lista;
        }

        /// <summary>
        /// Implementa l'ottenimento del prezzo esente iva se card esentata
        /// </summary>
        /// <param name="card"></param>
        /// <param name="prezzo"></param>
        /// <param name="ivaPrezzo"></param>
        /// <returns></returns>
        public virtual decimal AdeguaPrezzo(Card card, decimal prezzo, decimal ivaPrezzo)
        {
            // The price is moved from the rate it was given at to the card's exemption rate. The
            // rounding keeps 5 decimals. Example: 122 at 22% gives a net 100. At rate 0 that is
            // 100, and at rate 10 it is 110.
            decimal retval = prezzo;
            // PopolaCard gives an empty string rather than null. Whether an empty code finds a
            // rate depends on GetIva, and no rate leaves the price unchanged.
            if (card.EsenzioneIVA != null)
            {

                ArticoliBL artbl = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                artbl.SetDatabase(database);

                Iva iva = artbl.GetIva(card.EsenzioneIVA);
                // The price is converted only when a rate was found and it differs from the given
                // one; when they match, the input is returned as given, without rounding.
                if (iva != null && ivaPrezzo != iva.Rate)
                {
                    decimal prezzono = (prezzo / (1 + (ivaPrezzo / 100)));
                    retval = prezzono * (1 + (iva.Rate / 100));
                    retval = Math.Round(retval, 5, MidpointRounding.AwayFromZero);
                }
            }

            return retval;
        }

        /// <summary>
        /// Implementa il test esistenza P.IVA
        /// </summary>
        /// <param name="piva"></param>
        /// <param name="numCard"></param>
        /// <returns></returns>
        public virtual bool ExistsPIva(string piva, long numCard)
        {
            bool trovato = false;
            // The card passed in is excluded, so a card's own VAT number does not count as a
            // duplicate.
            string sql = "Select count(*) from pelbevo_card where piva = @piva and numcard <> " + numCard.ToString();
            using (DbCommand com = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(com, "piva", DbType.String, piva);
                using (IDataReader dr = database.ExecuteReader(com))
                {
                    // The count is read through ToString and int.Parse, and any count above zero
                    // means another card already uses the value.
                    if (dr.Read() && int.Parse(dr[0].ToString()) > 0)
                        trovato = true;
                }
            }
            return trovato;
        }

        public virtual bool ExistsCoFi(string codiceFiscale, long numCard)
        {
            bool trovato = false;
            // Same rule as ExistsPIva but on CoFi: the given numCard is excluded. A number that
            // matches no card, such as 0 for a card not yet numbered, makes the count cover every
            // row.
            string sql = "Select count(*) from pelbevo_card where cofi = @cofi and numcard <> " + numCard.ToString();
            using (DbCommand com = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(com, "cofi", DbType.String, codiceFiscale);
                using (IDataReader dr = database.ExecuteReader(com))
                {
                    if (dr.Read() && int.Parse(dr[0].ToString()) > 0)
                        trovato = true;
                }
            }
            return trovato;
        }

        /// <summary>
        /// Implementa il test esistenza del codice card
        /// </summary>
        /// <param name="cardcode"></param>
        /// <returns></returns>
        public virtual bool ExistsCard(string cardcode)
        {
            bool trovato = false;
            // Unlike the PIva and CoFi checks, no card is excluded, so a card's own CardCode
            // counts as existing.
            string sql = "Select count(*) from pelbevo_card with(nolock) where CardCode = @cardc ";
            using (DbCommand com = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(com, "cardc", DbType.String, cardcode);
                using (IDataReader dr = database.ExecuteReader(com))
                {
                    if (dr.Read() && int.Parse(dr[0].ToString()) > 0)
                        trovato = true;
                }
            }
            return trovato;
        }

        /// <summary>
        /// Implementa la ricerca delle card sui principali campi anagrafici, di contatto e documento.
        /// </summary>
        /// <param name="chiave"></param>
        /// <param name="SoloPadri"></param>
        /// <returns></returns>
        public virtual List<Card> SearchCardGlobal(string chiave, bool SoloPadri)
        {
            List<Card> lista = new List<Card>();
            // The matched numbers go into a temp table that is created, read and dropped in one
            // batch, so each call needs a fresh session-scope name.
            string sql = @"select NumCard into #PELBEVO_CARD_GlobalFilter 
                    FROM PELBEVO_CARD with(nolock)
                    Where CAST(ISNULL(numCard, 0) as nvarchar) + ' ' + ISNULL(tipoCard, '')
                            + ' ' + ISNULL(titolo, '') + ' ' + ISNULL(nome, '') + ' ' + ISNULL(cognome, '') + ' '
                            + ISNULL(RagSociale, '') + ' ' + ISNULL(PIva, '') + ' ' + ISNULL(CoFi, '') + ' '
                            + ISNULL(PIvaFattura, '') + ' ' + ISNULL(CoFiFattura, '') + ' ' + ISNULL(via, '') + ' '
                            + ISNULL(cap, '') + ' ' + ISNULL(localita, '') + ' ' + ISNULL(nazione, '') + ' '
                            + ISNULL(cellulare, '') + ' ' + ISNULL(telefono, '') + ' ' + ISNULL(email, '') + ' '
                            + CAST(ISNULL(linkedCard, 0) as nvarchar) + ' ' + ISNULL(prjcode, '') + ' '
                            + ISNULL(sesso, '') + ' ' + ISNULL(statoCivile, '') + ' ' + CAST(ISNULL(nfigli, 0) as nvarchar)
                            + ' ' + ISNULL(misura1, '') + ' ' + ISNULL(misura2, '') + ' ' + ISNULL(misura3, '') + ' '
                            + ISNULL(misura4, '') + ' ' + ISNULL(misura5, '') + ' ' + ISNULL(misura6, '') + ' '
                            + ISNULL(misura7, '') + ' ' + ISNULL(misura8, '') + ' ' + ISNULL(CardID, '') + ' ' 
                            + ISNULL(PassPortNum, '') + ' ' + ISNULL(TFDocumentNumber, '')
                            LIKE @chiave";
            // The SoloPadri condition joins the WHERE of the first statement, so only head cards,
            // whose LinkedCard is 0 or NULL, reach the temp table.
            if (SoloPadri)
            {
                sql += " and isnull(LinkedCard, 0) = 0 ";
            }
            // The second statement returns the matched cards through the join, and the temp table
            // is dropped in the same batch; the reader receives the rows of the select.
            sql += @" select * from pelbevo_Card a join #PELBEVO_CARD_GlobalFilter b on a.numCard = b.numCard 
                      drop table  #PELBEVO_CARD_GlobalFilter ";

            // Only the key is upper-cased; the concatenated columns are not, so whether lowercase
            // stored text matches depends on the column collation.
            using (DbCommand com = database.GetSqlStringCommand(sql))
            {
                // Spaces in the key become wildcards, so the words must appear in this order
                // across the concatenated fields. Example: "mario rossi" becomes %MARIO%ROSSI%.
                database.AddInParameter(com, "chiave", DbType.String, "%" + chiave.ToUpper().Replace(" ", "%") + "%");
                using (IDataReader dr = database.ExecuteReader(com))
                {
                    while (dr.Read())
                    {
                        lista.Add(PopolaCard(dr));
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Implementa la ricerca delle card sui campi passati in TipoFiltro
        /// </summary>
        /// <param name="chiave"></param>
        /// <param name="SoloPadri"></param>
        /// <param name="TipoFiltro"></param>
        /// <returns></returns>
        public virtual List<Card> SearchCardGlobal(string chiave, bool SoloPadri, string TipoFiltro)
        {
            List<Card> lista = new List<Card>();

            // TipoFiltro is a list of column names separated by '/'. Empty entries are skipped,
            // and brackets are escaped before each name is quoted.
            string[] filtro = TipoFiltro.Split('/');

            string sql = @"select NumCard into #PELBEVO_CARD_GlobalFilter 
                            FROM PELBEVO_CARD with(nolock)
                            Where ";
            for (int i = 0; i <= filtro.Length - 1; i++)
            {
                string f = filtro[i];
                if (!f.Equals(""))
                {
                    // The first entry decides where the ' ' separator starts. An empty first entry
                    // followed by others leaves the expression starting with "+".
                    if (i == 0)
                    {
                        // Example: TipoFiltro "nome/cognome" builds ISNULL([nome], '') + ' ' +
                        // ISNULL([cognome], '') LIKE @chiave. Every name must be a PELBEVO_CARD
                        // column, or the query fails when it runs.
                        sql += " ISNULL([" + f.Trim().Replace("]", "]]") + "], '')";
                    }
                    else
                    {
                        sql += " + ' ' + ISNULL([" + f.Trim().Replace("]", "]]") + "], '')";
                    }
                }
            }
            sql += " LIKE @chiave";

            if (SoloPadri)
            {
                sql += " and isnull(LinkedCard, 0) = 0 ";
            }
            sql += @" select * from pelbevo_Card a join #PELBEVO_CARD_GlobalFilter b on a.numCard = b.numCard 
                      drop table  #PELBEVO_CARD_GlobalFilter ";

            using (DbCommand com = database.GetSqlStringCommand(sql))
            {
                // The key gets the same treatment as in the other overload: upper-cased, spaces
                // turned into %, and wrapped in %. Any % or _ typed into the key keeps its LIKE
                // meaning.
                database.AddInParameter(com, "chiave", DbType.String, "%" + chiave.ToUpper().Replace(" ", "%") + "%");
                using (IDataReader dr = database.ExecuteReader(com))
                {
                    while (dr.Read())
                    {
                        lista.Add(PopolaCard(dr));
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Implementa la ricerca delle card sui campi nome cognome
        /// </summary>
        /// <param name="chiave"></param>
        /// <param name="SoloPadri"></param>
        /// <returns></returns>
        public virtual List<Card> SearchNome(string chiave, bool SoloPadri)
        {
            // Each word is a separate LIKE, so words can match in any order and in any of the
            // three fields. Two consecutive spaces give an empty word, which becomes %% and
            // matches every row.
            string[] nomedicomponi = chiave.Split(' ');
            // Example: "rossi mario" gives @nome0 = %ROSSI% and @nome1 = %MARIO%, and a row must
            // match both. The UPPER call in the SQL makes the match independent of letter case in
            // the stored text.
            List<Card> lista = new List<Card>();
            string sql = @"SELECT * FROM PELBEVO_CARD 
                          Where UPPER(ISNULL(nome,'') + ' ' +  ISNULL(cognome,'') + ' ' + ISNULL(RagSociale,'')) LIKE @nome0";
            for (int n = 1; n < nomedicomponi.Length; n++)
            {
                sql = sql + @"
AND UPPER(ISNULL(nome,'') + ' ' +  ISNULL(cognome,'') + ' ' + ISNULL(RagSociale,'')) LIKE @nome" + n.ToString();
            }
            // As in SearchCardGlobal, SoloPadri keeps only cards whose LinkedCard is 0 or NULL.
            if (SoloPadri)
            {
                sql += " and isnull(LinkedCard, 0) = 0 ";
            }

            using (DbCommand com = database.GetSqlStringCommand(sql))
            {
                for (int n = 0; n < nomedicomponi.Length; n++)
                {
                    database.AddInParameter(com, "nome" + n.ToString(), DbType.String, "%" + nomedicomponi[n].ToUpper().Replace(" ", "%") + "%");
                }
                using (IDataReader dr = database.ExecuteReader(com))
                {
                    while (dr.Read())
                    {
                        lista.Add(PopolaCard(dr));
                    }
                }
            }
            return lista;
        }

        public virtual List<Card> SearchCardR1Engine(string chiave, bool SoloPadri, string TipoFiltro)
        {
            // Returns an empty list when the server answers without results or with httpResult
            // false; exceptions, including gateway failures, reach the caller because the catch
            // rethrows them.
            List<Card> lista = new List<Card>();
            Card cardtemp = new Card();

            try
            {
                R1EngineGatewayAPI r1EngineAPI = R1EngineGatewayAPI.GetInstance();
                r1EngineAPI.Init("*", database);

                ContractSearchResponseResult<ClienteContract> response = r1EngineAPI.ClientiFilter<ClienteContract>(chiave, SoloPadri, TipoFiltro);

                if (response.ContractSearchResponse != null && response.httpResult)
                {
                    foreach (ClienteContract contract in response.ContractSearchResponse.Results)
                    {
                        cardtemp = new Card();
                        // Each contract is turned into a Card by the gateway's MakeCard; the list
                        // comes from the server only, and nothing is read or written locally.
                        cardtemp = r1EngineAPI.MakeCard((ClienteContract)contract);
                        lista.Add(cardtemp);
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }

            return lista;
        }

        /// <summary>
        /// Downloads a card from the server only when the number is not already local. It returns
        /// true when nothing failed, including when the card was already present.
        /// </summary>
        public virtual bool ScaricaCardDaR1Engine(int idEngine, long numcard)
        {
            ValidationErrors.Clear();
            try
            {
                // A card already present locally by number is left as it is, and no server call is
                // made.
                Card onClient = GetCard(numcard);

                if (onClient == null)
                {
                    R1EngineGatewayAPI r1EngineAPI = R1EngineGatewayAPI.GetInstance();

                    // The server record is fetched by its server id, not by numcard; numcard is
                    // used only for the local presence test and in the log text. When the server
                    // call fails or returns no contract the method still returns true.
                    ContractResult<ClienteContract> response = r1EngineAPI.Cliente<ClienteContract>(idEngine);
                    if (response.httpResult && response.contract != null)
                    {
                        Card card = r1EngineAPI.MakeCard(response.contract);

                        // The prefix, length and tax code checks are forced and the range check is
                        // skipped, so server data is accepted as it is.
                        if (RegistraCard(card, 0, true, true, true, false))
                        {
                            Logger.Log(string.Format("Card {0} scaricata dal server", numcard));
                        }
                        else
                        {
                            // RegistraCard's errors stay in ValidationErrors, so the method
                            // returns false, and only the first error is logged.
                            if (ValidationErrors.Count > 0)
                            {
                                string err = ValidationErrors[0].ErrorDescription;
                                Logger.Error(string.Format("Card {0} non scaricata dal server:{1}", numcard, err));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                ValidationErrors.Add(new ValidationError("CRDBL01", ex.Message));
            }

            return ValidationErrors.Count == 0;
        }

        /// <summary>
        /// implementa la valifica dell'intervallo di validitàw della card
        /// </summary>
        /// <param name="cardNum"></param>
        /// <param name="SOAID"></param>
        /// <returns></returns>
        protected virtual bool IsValidRange(long cardNum, int SOAID)
        {
            bool result = false;
            // Both bounds are inclusive and read with GetInt64, so codefrom and codeto must be
            // bigint columns. Example: range 1000..1999 accepts 1000 and 1999 and rejects 2000. A
            // NULL bound reads as 0.
            string sql = "Select ISNULL(codefrom, 0) as codefrom, ISNULL(codeto, 0) as codeto from pelbevo_card_range where soaid = " + SOAID.ToString();
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
            {
                if (dr.Read())
                {
                    // With no range row for SOAID the result stays false, so every number is out
                    // of range.
                    result = ((cardNum >= dr.GetInt64(0)) && cardNum <= dr.GetInt64(1));
                }
            }

            return result;
        }

        /// <summary>
        /// Implementa la scrittura della card
        /// </summary>
        /// <param name="card"></param>
        /// <returns></returns>
        protected virtual bool ScriviCard(Card card)
        {
            bool result = false;
            // Inserts one PELBEVO_CARD row from every mapped field. The parameters are added by
            // name, so their order below need not follow the column list. A duplicate card number
            // or any other database error is caught below and reported as CRDBL01.
            string insertCommand = @"INSERT INTO [PELBEVO_CARD] ([numCard],[CardCode],[tipoCard],[titolo],[nome],[cognome],[via],[cap],[localita],[provincia],[nazione],[cellulare],[telefono],[fax],[email],[dataNascita],[dataRegistrazione],[dataAttivazione],[dataScadenza],[dataRinnovo],[linkedCard],[prjcode],[sesso],[statoCivile],[professione],[profaltro],[nfigli],[nucleofam],[reparto],[sconto1],[sconto2],[sconto1Tot],[sconto2Tot],[privacy0],[privacy1],[privacy2],[privacy3],[privacy4],[privacy5],[privacy6],[misura1],[misura2],[misura3],[misura4],[misura5],[misura6],[misura7],[misura8],[onServer],[toSync],[CoFi],[PIva],[WhsCode],[NumCivico],[PassPortNum],[PassPortScad],[PersonaFisica],[RagSociale],[ViaFiscale],[NumCivicoFisc],[CapFiscale],[LocalitaFisc],[ProvinciaFisc],[NazioneFisc],[ViaAmminist],[NumCivicoAmminist],[CapAmminist],[LocalitaAmminist],[ProvinciaAmminist],[NazioneAmminist],[EsenzioneIVA],[CodiceSAP],[DocumentoNum],[TipoDocumento],[ScadDocumento],[Fido],[TipoDocumentoOther],[CardID],[Note],[FidelityAttiva], [FidoStandard], [CodeNazione],[CodeNazioneFisc],[CodeNazioneAmminist],[CodeProvincia],[CodeProvinciaFisc],[CodeProvinciaAmminist], [ViaConsegna], [NumCivicoConsegna], [CapConsegna], [LocalitaConsegna], [CodeProvinciaConsegna], [CodeNazioneConsegna],[secnome],[nationality],[privacy7],[privacy8], [PECAddr],[IPACodePA],[DataInserimento],[DataAggiornamento],[IsPhygital],[ScontoRaggiunto]) VALUES(@numcard,@cardcode,@tipocard,@titolo,@nome,@cognome,@via,@cap,@localita,@provincia,@nazione,@cellulare,@telefono,@fax,@email,@datanascita,@dataregistrazione,@dataattivazione,@datascadenza,@datarinnovo,@linkedcard,@prjcode,@sesso,@statocivile,@professione,@profaltro,@nfigli,@nucleofam,@reparto,@sconto1,@sconto2,@sconto1tot,@sconto2tot,@privacy0,@privacy1,@privacy2,@privacy3,@privacy4,@privacy5,@privacy6,@misura1,@misura2,@misura3,@misura4,@misura5,@misura6,@misura7,@misura8,@onserver,@tosync,@cofi,@piva,@whscode,@numcivico,@passportnum,@passportscad,@personafisica,@ragsociale,@viafiscale,@numcivicofisc,@capfiscale,@localitafisc,@provinciafisc,@nazionefisc,@viaamminist,@numcivicoamminist,@capamminist,@localitaamminist,@provinciaamminist,@nazioneamminist,@esenzioneiva,@codicesap,@documentonum,@tipodocumento,@scaddocumento,@fido,@tipodocumentoother,@cardid,@note,@FidelityAttiva,@FidoStandard, @codenazione,@codenazionefisc,@codenazioneamminist,@codeprovincia,@codeprovinciafisc,@codeprovinciaamminist, @viaconsegna, @numcivicoconsegna, @capconsegna, @localitaconsegna, @codeprovinciaconsegna, @codenazioneconsegna, @secnome, @nationality,@privacy7,@privacy8,@PECAddr,@IPACodePA,@DataInserimento,@DataAggiornamento,@IsPhygital,@ScontoRaggiunto)";
            try
            {
                using (DbCommand cmd = database.GetSqlStringCommand(insertCommand))
                {
                    database.AddInParameter(cmd, "numcard", DbType.Int64, card.NumCard);
                    database.AddInParameter(cmd, "cardcode", DbType.String, card.CardCode);
                    database.AddInParameter(cmd, "tipocard", DbType.String, card.TipoCard);
                    database.AddInParameter(cmd, "titolo", DbType.String, card.Titolo);
                    database.AddInParameter(cmd, "nome", DbType.String, card.Nome);
                    database.AddInParameter(cmd, "secnome", DbType.String, card.SecNome);
                    database.AddInParameter(cmd, "cognome", DbType.String, card.Cognome);
                    // Via is cut to 100 characters on insert only. ModificaCard writes it
                    // untruncated.
                    database.AddInParameter(cmd, "via", DbType.String, StringUtils.Truncate(card.Via, 100));
                    database.AddInParameter(cmd, "cap", DbType.String, card.Cap);
                    database.AddInParameter(cmd, "localita", DbType.String, card.Localita);
                    database.AddInParameter(cmd, "provincia", DbType.String, card.Provincia);
                    database.AddInParameter(cmd, "nazione", DbType.String, card.Nazione);
                    database.AddInParameter(cmd, "cellulare", DbType.String, card.Cellulare);
                    database.AddInParameter(cmd, "telefono", DbType.String, card.Telefono);
                    database.AddInParameter(cmd, "fax", DbType.String, card.Fax);
                    database.AddInParameter(cmd, "email", DbType.String, card.Email);
                    database.AddInParameter(cmd, "nationality", DbType.String, card.Nationality);
                    database.AddInParameter(cmd, "datanascita", DbType.DateTime, card.DataNascita);
                    database.AddInParameter(cmd, "dataregistrazione", DbType.DateTime, card.DataRegistrazione);
                    database.AddInParameter(cmd, "dataattivazione", DbType.DateTime, card.DataAttivazione);
                    database.AddInParameter(cmd, "datascadenza", DbType.DateTime, card.DataScadenza);
                    database.AddInParameter(cmd, "datarinnovo", DbType.DateTime, card.DataRinnovo);
                    database.AddInParameter(cmd, "linkedcard", DbType.Int64, card.LinkedCard);
                    database.AddInParameter(cmd, "prjcode", DbType.String, card.PrjCode);
                    database.AddInParameter(cmd, "sesso", DbType.String, card.Sesso);
                    database.AddInParameter(cmd, "statocivile", DbType.String, card.StatoCivile);
                    database.AddInParameter(cmd, "professione", DbType.String, card.Professione);
                    database.AddInParameter(cmd, "profaltro", DbType.String, card.ProfAltro);
                    database.AddInParameter(cmd, "nfigli", DbType.Int32, card.NFigli);
                    database.AddInParameter(cmd, "nucleofam", DbType.Int32, card.NucleoFam);
                    database.AddInParameter(cmd, "reparto", DbType.String, card.Reparto);
                    database.AddInParameter(cmd, "sconto1", DbType.Decimal, card.Sconto1);
                    database.AddInParameter(cmd, "sconto2", DbType.Decimal, card.Sconto2);
                    database.AddInParameter(cmd, "sconto1tot", DbType.Decimal, card.Sconto1Tot);
                    database.AddInParameter(cmd, "sconto2tot", DbType.Decimal, card.Sconto2Tot);
                    database.AddInParameter(cmd, "privacy0", DbType.String, card.Privacy0);
                    database.AddInParameter(cmd, "privacy1", DbType.String, card.Privacy1);
                    database.AddInParameter(cmd, "privacy2", DbType.String, card.Privacy2);
                    database.AddInParameter(cmd, "privacy3", DbType.String, card.Privacy3);
                    database.AddInParameter(cmd, "privacy4", DbType.String, card.Privacy4);
                    database.AddInParameter(cmd, "privacy5", DbType.String, card.Privacy5);
                    database.AddInParameter(cmd, "privacy6", DbType.String, card.Privacy6);
                    database.AddInParameter(cmd, "privacy7", DbType.String, card.Privacy7);
                    database.AddInParameter(cmd, "privacy8", DbType.String, card.Privacy8);
                    database.AddInParameter(cmd, "misura1", DbType.String, card.Misura1);
                    database.AddInParameter(cmd, "misura2", DbType.String, card.Misura2);
                    database.AddInParameter(cmd, "misura3", DbType.String, card.Misura3);
                    database.AddInParameter(cmd, "misura4", DbType.String, card.Misura4);
                    database.AddInParameter(cmd, "misura5", DbType.String, card.Misura5);
                    database.AddInParameter(cmd, "misura6", DbType.String, card.Misura6);
                    database.AddInParameter(cmd, "misura7", DbType.String, card.Misura7);
                    database.AddInParameter(cmd, "misura8", DbType.String, card.Misura8);
                    database.AddInParameter(cmd, "onserver", DbType.Int32, card.OnServer);
                    database.AddInParameter(cmd, "tosync", DbType.String, card.ToSync);
                    database.AddInParameter(cmd, "cofi", DbType.String, card.CoFi);
                    database.AddInParameter(cmd, "piva", DbType.String, card.PIva);
                    database.AddInParameter(cmd, "whscode", DbType.String, card.WhsCode);
                    database.AddInParameter(cmd, "numcivico", DbType.String, card.NumCivico);
                    database.AddInParameter(cmd, "passportnum", DbType.String, card.PassPortNum);
                    database.AddInParameter(cmd, "passportscad", DbType.DateTime, card.PassPortScad);
                    database.AddInParameter(cmd, "personafisica", DbType.String, card.PersonaFisica);
                    database.AddInParameter(cmd, "ragsociale", DbType.String, card.RagSociale);
                    database.AddInParameter(cmd, "viafiscale", DbType.String, card.ViaFiscale);
                    database.AddInParameter(cmd, "numcivicofisc", DbType.String, card.NumCivicoFisc);
                    database.AddInParameter(cmd, "capfiscale", DbType.String, card.CapFiscale);
                    database.AddInParameter(cmd, "localitafisc", DbType.String, card.LocalitaFisc);
                    database.AddInParameter(cmd, "provinciafisc", DbType.String, card.ProvinciaFisc);
                    database.AddInParameter(cmd, "nazionefisc", DbType.String, card.NazioneFisc);
                    database.AddInParameter(cmd, "viaamminist", DbType.String, card.ViaAmminist);
                    database.AddInParameter(cmd, "numcivicoamminist", DbType.String, card.NumCivicoAmminist);
                    database.AddInParameter(cmd, "capamminist", DbType.String, card.CapAmminist);
                    database.AddInParameter(cmd, "localitaamminist", DbType.String, card.LocalitaAmminist);
                    database.AddInParameter(cmd, "provinciaamminist", DbType.String, card.ProvinciaAmminist);
                    database.AddInParameter(cmd, "nazioneamminist", DbType.String, card.NazioneAmminist);
                    database.AddInParameter(cmd, "esenzioneiva", DbType.String, card.EsenzioneIVA);
                    database.AddInParameter(cmd, "codicesap", DbType.String, card.CodiceSAP);
                    database.AddInParameter(cmd, "documentonum", DbType.String, card.DocumentoNum);
                    database.AddInParameter(cmd, "tipodocumento", DbType.String, card.TipoDocumento);
                    database.AddInParameter(cmd, "tipodocumentoother", DbType.String, card.TipoDocumentoOther);
                    database.AddInParameter(cmd, "scaddocumento", DbType.DateTime, card.ScadDocumento);
                    database.AddInParameter(cmd, "codenazione", DbType.String, card.CodeNazione);
                    database.AddInParameter(cmd, "codenazionefisc", DbType.String, card.CodeNazioneFisc);
                    database.AddInParameter(cmd, "codenazioneamminist", DbType.String, card.CodeNazioneAmminist);
                    database.AddInParameter(cmd, "codeprovincia", DbType.String, card.CodeProvincia);
                    database.AddInParameter(cmd, "codeprovinciafisc", DbType.String, card.CodeProvinciaFisc);
                    database.AddInParameter(cmd, "codeprovinciaamminist", DbType.String, card.CodeProvinciaAmminist);
                    database.AddInParameter(cmd, "viaconsegna", DbType.String, card.ViaConsegna);
                    database.AddInParameter(cmd, "numcivicoconsegna", DbType.String, card.NumCivicoConsegna);
                    database.AddInParameter(cmd, "capconsegna", DbType.String, card.CapConsegna);
                    database.AddInParameter(cmd, "localitaconsegna", DbType.String, card.LocalitaConsegna);
                    database.AddInParameter(cmd, "codeprovinciaconsegna", DbType.String, card.CodeProvinciaConsegna);
                    database.AddInParameter(cmd, "codenazioneconsegna", DbType.String, card.CodeNazioneConsegna);

                    // With the standard credit flag and a card type, the type's limit is stored
                    // instead of the card's own value.
                    if (card.FidoStandard == "Y" && card.TipoCard != null)
                    {
                        if (card.TipoCard != null)
                        {
                            database.AddInParameter(cmd, "fido", DbType.Decimal, GetTipoCard(card.TipoCard).Fido);
                        }
                        else
                        {
                            database.AddInParameter(cmd, "fido", DbType.Decimal, 0);
                        }
                    }
                    else
                    {
                        database.AddInParameter(cmd, "fido", DbType.Decimal, card.Fido);
                    }

                    database.AddInParameter(cmd, "cardid", DbType.String, card.CardID);
                    database.AddInParameter(cmd, "note", DbType.String, card.Note);
                    database.AddInParameter(cmd, "FidelityAttiva", DbType.String, card.FidelityAttiva);
                    database.AddInParameter(cmd, "FidoStandard", DbType.String, card.FidoStandard);
                    database.AddInParameter(cmd, "PECAddr", DbType.String, card.PECAddr);
                    database.AddInParameter(cmd, "IPACodePA", DbType.String, card.IPACodePA);
                    database.AddInParameter(cmd, "DataInserimento", DbType.DateTime, card.DataInserimento);
                    database.AddInParameter(cmd, "DataAggiornamento", DbType.DateTime, card.DataAggiornamento);
                    database.AddInParameter(cmd, "IsPhygital", DbType.String, card.IsPhygital);
                    database.AddInParameter(cmd, "ScontoRaggiunto", DbType.Decimal, card.ScontoRaggiunto);

                    // result becomes true only after this statement ran without an exception.
                    database.ExecuteNonQuery(cmd);

                    result = true;
                }

                // The tax free fields use a second statement, and a failure there is only logged.
                // The card row stays inserted.
                try
                {
                    // Aggiorna i campi del documento tax free non previsti nella insert precedente
                    string q_stored = @"UPDATE PELBEVO_CARD 
                                      SET TFDocumentNumber = @tfdocnumentnumber, TFDocumentType = @tfdocumenttype, TFDocumentCountry = @tfdocumentcountry, TFDocumentExpiryDate = @tfdocumentexpirydate
                                      WHERE NumCard = @numcard";

                    using (DbCommand cmd = database.GetSqlStringCommand(q_stored))
                    {
                        database.AddInParameter(cmd, "tfdocnumentnumber", DbType.String, card.TFDocumentNumber);
                        database.AddInParameter(cmd, "tfdocumenttype", DbType.String, card.TFDocumentType);
                        database.AddInParameter(cmd, "tfdocumentcountry", DbType.String, card.TFDocumentCountry);
                        database.AddInParameter(cmd, "tfdocumentexpirydate", DbType.DateTime, card.TFDocumentExpiryDate);
                        database.AddInParameter(cmd, "numcard", DbType.Int64, card.NumCard);
                        database.ExecuteNonQuery(cmd);
                    }
                }
                catch(Exception e)
                {
                    Logger.Error(e);
                }
                FidelityCardBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityCardBL>();
                fidelityBL.SetDatabase(database);
                // Fidelities are written after the card row exists, and with the same database as
                // the card.
                fidelityBL.ScriviFidelities(card.Fidelities);
            }
            catch (Exception exsql)
            {

                // The exception text goes to ValidationErrors under CRDBL01, after being logged.
                Logger.Error(exsql);
                ValidationErrors.Add(
                            new ValidationError("CRDBL01",
                                exsql.Message));
            }
            return result;
        }
        

        /// <summary>
        /// Implementa la popolazione della card da una dataReader
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public virtual Card PopolaCard(IDataReader dr)
        {
            // The base columns up to FidoStandard are read without a guard, so the reader must
            // return them all, or a missing one throws. Columns added later are read inside try
            // blocks, each after its default is set, so a missing column leaves that default.
            Card card = new Card();
            // numcard must be bigint and not NULL, because the cast has no DBNull guard.
            card.NumCard = (long)dr["numcard"];
            card.CardCode = (dr["cardcode"] != DBNull.Value) ? (string)dr["cardcode"] : "";
            // TipoCard becomes null for NULL, unlike the text fields, which become empty strings;
            // GetFidoCard and ScriviCard test for this.
            card.TipoCard = (dr["tipocard"] != DBNull.Value) ? (string)dr["tipocard"] : null;
            card.Titolo = (dr["titolo"] != DBNull.Value) ? (string)dr["titolo"] : "";
            card.Nome = (dr["nome"] != DBNull.Value) ? (string)dr["nome"] : "";
            card.Cognome = (dr["cognome"] != DBNull.Value) ? (string)dr["cognome"] : "";
            card.Via = (dr["via"] != DBNull.Value) ? (string)dr["via"] : "";
            card.Cap = (dr["cap"] != DBNull.Value) ? (string)dr["cap"] : "";
            card.Localita = (dr["localita"] != DBNull.Value) ? (string)dr["localita"] : "";
            card.Provincia = (dr["provincia"] != DBNull.Value) ? (string)dr["provincia"] : "";
            card.Nazione = (dr["nazione"] != DBNull.Value) ? (string)dr["nazione"] : "";
            card.Cellulare = (dr["cellulare"] != DBNull.Value) ? (string)dr["cellulare"] : "";
            card.Telefono = (dr["telefono"] != DBNull.Value) ? (string)dr["telefono"] : "";
            card.Fax = (dr["fax"] != DBNull.Value) ? (string)dr["fax"] : "";
            card.Email = (dr["email"] != DBNull.Value) ? (string)dr["email"] : "";
            // Nullable dates are assigned only when the column has a value, so a NULL leaves the
            // property at its Card default.
            if (dr["datanascita"] != DBNull.Value)
                card.DataNascita = (DateTime)dr["datanascita"];
            if (dr["dataregistrazione"] != DBNull.Value)
                card.DataRegistrazione = (DateTime)dr["dataregistrazione"];
            if (dr["datascadenza"] != DBNull.Value)
                card.DataScadenza = (DateTime)dr["datascadenza"];
            if (dr["datarinnovo"] != DBNull.Value)
                card.DataRinnovo = (DateTime)dr["datarinnovo"];
            // LinkedCard 0 marks a family head; GetCardFamiglia and the SoloPadri searches use the
            // same 0-or-NULL rule.
            card.LinkedCard = (dr["linkedcard"] != DBNull.Value) ? (long)dr["linkedcard"] : 0;
            card.PrjCode = (dr["prjcode"] != DBNull.Value) ? (string)dr["prjcode"] : "";
            card.Sesso = (dr["nationality"] != DBNull.Value) ? (string)dr["nationality"] : "";
            card.Sesso = (dr["sesso"] != DBNull.Value) ? (string)dr["sesso"] : "";
            card.StatoCivile = (dr["statocivile"] != DBNull.Value) ? (string)dr["statocivile"] : "";
            card.Professione = (dr["professione"] != DBNull.Value) ? (string)dr["professione"] : "";
            card.ProfAltro = (dr["profaltro"] != DBNull.Value) ? (string)dr["profaltro"] : "";
            // The int and decimal casts require int and decimal columns; another numeric type
            // throws InvalidCastException here, outside any try block.
            card.NFigli = (dr["nfigli"] != DBNull.Value) ? (int)dr["nfigli"] : 0;
            card.NucleoFam = (dr["nucleofam"] != DBNull.Value) ? (int)dr["nucleofam"] : 0;
            card.Reparto = (dr["reparto"] != DBNull.Value) ? (string)dr["reparto"] : "";
            card.Sconto1 = (dr["sconto1"] != DBNull.Value) ? (decimal)dr["sconto1"] : 0;
            card.Sconto2 = (dr["sconto2"] != DBNull.Value) ? (decimal)dr["sconto2"] : 0;
            card.Sconto1Tot = (dr["sconto1tot"] != DBNull.Value) ? (decimal)dr["sconto1tot"] : 0;
            card.Sconto2Tot = (dr["sconto2tot"] != DBNull.Value) ? (decimal)dr["sconto2tot"] : 0;
            card.Privacy0 = (dr["privacy0"] != DBNull.Value) ? (string)dr["privacy0"] : "";
            card.Privacy1 = (dr["privacy1"] != DBNull.Value) ? (string)dr["privacy1"] : "";
            card.Privacy2 = (dr["privacy2"] != DBNull.Value) ? (string)dr["privacy2"] : "";
            card.Privacy3 = (dr["privacy3"] != DBNull.Value) ? (string)dr["privacy3"] : "";
            card.Privacy4 = (dr["privacy4"] != DBNull.Value) ? (string)dr["privacy4"] : "";
            card.Privacy5 = (dr["privacy5"] != DBNull.Value) ? (string)dr["privacy5"] : "";
            card.Privacy6 = (dr["privacy6"] != DBNull.Value) ? (string)dr["privacy6"] : "";
            card.Privacy7 = (dr["privacy7"] != DBNull.Value) ? (string)dr["privacy7"] : "";
            card.Privacy8 = (dr["privacy8"] != DBNull.Value) ? (string)dr["privacy8"] : "";
            card.Misura1 = (dr["misura1"] != DBNull.Value) ? (string)dr["misura1"] : "";
            card.Misura2 = (dr["misura2"] != DBNull.Value) ? (string)dr["misura2"] : "";
            card.Misura3 = (dr["misura3"] != DBNull.Value) ? (string)dr["misura3"] : "";
            card.Misura4 = (dr["misura4"] != DBNull.Value) ? (string)dr["misura4"] : "";
            card.Misura5 = (dr["misura5"] != DBNull.Value) ? (string)dr["misura5"] : "";
            card.Misura6 = (dr["misura6"] != DBNull.Value) ? (string)dr["misura6"] : "";
            card.Misura7 = (dr["misura7"] != DBNull.Value) ? (string)dr["misura7"] : "";
            card.Misura8 = (dr["misura8"] != DBNull.Value) ? (string)dr["misura8"] : "";
            // A NULL OnServer reads as 0, which differs from the -1 that NuovaCard gives a new
            // card.
            card.OnServer = (dr["onserver"] != DBNull.Value) ? (int)dr["onserver"] : 0;
            card.ToSync = (dr["tosync"] != DBNull.Value) ? (string)dr["tosync"] : "N";
            card.CoFi = (dr["cofi"] != DBNull.Value) ? (string)dr["cofi"] : "";
            card.PIva = (dr["piva"] != DBNull.Value) ? (string)dr["piva"] : "";
            card.WhsCode = (dr["whscode"] != DBNull.Value) ? (string)dr["whscode"] : "";
            card.NumCivico = (dr["numcivico"] != DBNull.Value) ? (string)dr["numcivico"] : "";
            card.PassPortNum = (dr["passportnum"] != DBNull.Value) ? (string)dr["passportnum"] : "";
            if (dr["passportscad"] != DBNull.Value)
                card.PassPortScad = (DateTime)dr["passportscad"];
            // A NULL PersonaFisica reads as "Y", so ValidaCard then treats the card as a natural
            // person.
            card.PersonaFisica = (dr["personafisica"] != DBNull.Value) ? (string)dr["personafisica"] : "Y";
            card.RagSociale = (dr["ragsociale"] != DBNull.Value) ? (string)dr["ragsociale"] : "";
            card.ViaFiscale = (dr["viafiscale"] != DBNull.Value) ? (string)dr["viafiscale"] : "";
            card.NumCivicoFisc = (dr["numcivicofisc"] != DBNull.Value) ? (string)dr["numcivicofisc"] : "";
            card.CapFiscale = (dr["capfiscale"] != DBNull.Value) ? (string)dr["capfiscale"] : "";
            card.LocalitaFisc = (dr["localitafisc"] != DBNull.Value) ? (string)dr["localitafisc"] : "";
            card.ProvinciaFisc = (dr["provinciafisc"] != DBNull.Value) ? (string)dr["provinciafisc"] : "";
            card.NazioneFisc = (dr["nazionefisc"] != DBNull.Value) ? (string)dr["nazionefisc"] : "";
            card.ViaAmminist = (dr["viaamminist"] != DBNull.Value) ? (string)dr["viaamminist"] : "";
            card.NumCivicoAmminist = (dr["numcivicoamminist"] != DBNull.Value) ? (string)dr["numcivicoamminist"] : "";
            card.CapAmminist = (dr["capamminist"] != DBNull.Value) ? (string)dr["capamminist"] : "";
            card.LocalitaAmminist = (dr["localitaamminist"] != DBNull.Value) ? (string)dr["localitaamminist"] : "";
            card.ProvinciaAmminist = (dr["provinciaamminist"] != DBNull.Value) ? (string)dr["provinciaamminist"] : "";
            card.NazioneAmminist = (dr["nazioneamminist"] != DBNull.Value) ? (string)dr["nazioneamminist"] : "";
            card.EsenzioneIVA = (dr["esenzioneiva"] != DBNull.Value) ? (string)dr["esenzioneiva"] : "";
            card.CodiceSAP = (dr["codicesap"] != DBNull.Value) ? (string)dr["codicesap"] : "";
            card.DocumentoNum = (dr["documentonum"] != DBNull.Value) ? (string)dr["documentonum"] : "";
            card.TipoDocumento = (dr["tipodocumento"] != DBNull.Value) ? (string)dr["tipodocumento"] : "";
            card.TipoDocumentoOther = (dr["tipodocumentoother"] != DBNull.Value) ? (string)dr["tipodocumentoother"] : "";
            if (dr["scaddocumento"] != DBNull.Value)
                card.ScadDocumento = (DateTime)dr["scaddocumento"];
            card.Fido = (dr["fido"] != DBNull.Value) ? (decimal)dr["fido"] : 0;
            card.Note = (dr["Note"] != DBNull.Value) ? (string)dr["Note"] : "";
            card.ScontoRaggiunto = (dr["ScontoRaggiunto"] != DBNull.Value) ? (decimal)dr["ScontoRaggiunto"] : 0;
            card.FidelityAttiva = (dr["FidelityAttiva"] != DBNull.Value) ? (string)dr["FidelityAttiva"] : "N";
            card.FidoStandard = (dr["FidoStandard"] != DBNull.Value) ? (string)dr["FidoStandard"] : "Y";
            // CardID sits in its own try block, so a reader without the column yields an empty
            // CardID instead of an exception.
            try
            {
                card.CardID = (dr["CardID"] != DBNull.Value) ? (string)dr["CardID"] : "";
            }
            catch (Exception)
            {
                card.CardID = "";
            }
            // These codes are reset before the guarded read, so a reader without the columns
            // yields empty codes rather than stale or null ones.
            card.CodeNazione = "";
            card.CodeNazioneFisc = "";
            card.CodeNazioneAmminist = "";
            card.CodeProvincia = "";
            card.CodeProvinciaFisc = "";
            card.CodeProvinciaAmminist = "";

            // If one of the six code columns is missing, the ones read before it keep their values
            // and the rest stay empty, because the block stops at the first failure.
            try
            {
                card.CodeNazione = (dr["codenazione"] != DBNull.Value) ? (string)dr["codenazione"] : "";
                card.CodeNazioneFisc = (dr["codenazionefisc"] != DBNull.Value) ? (string)dr["codenazionefisc"] : "";
                card.CodeNazioneAmminist = (dr["codenazioneamminist"] != DBNull.Value) ? (string)dr["codenazioneamminist"] : "";
                card.CodeProvincia = (dr["codeprovincia"] != DBNull.Value) ? (string)dr["codeprovincia"] : "";
                card.CodeProvinciaFisc = (dr["codeprovinciafisc"] != DBNull.Value) ? (string)dr["codeprovinciafisc"] : "";
                card.CodeProvinciaAmminist = (dr["codeprovinciaamminist"] != DBNull.Value) ? (string)dr["codeprovinciaamminist"] : "";
            }
            catch (Exception)
            {
            }

            try
            {
                card.Nationality = (dr["nationality"] != DBNull.Value) ? (string)dr["nationality"] : "";
                card.SecNome = (dr["secnome"] != DBNull.Value) ? (string)dr["secnome"] : "";
            }
            catch (Exception)
            {
            }

            card.SlpCode = -1;
            try
            {
                // slpcode must be a smallint column. Any other type fails the cast and leaves -1.
                card.SlpCode = (dr["slpcode"] != DBNull.Value) ? (short)dr["slpcode"] : (short)-1;
            }
            catch (Exception)
            {
            }

            // DocEntry -1 means no value; it stays -1 when the column is NULL, missing or not an
            // int.
            card.DocEntry = -1;
            try
            {
                card.DocEntry = (dr["DocEntry"] != DBNull.Value) ? (int)dr["DocEntry"] : -1;
            }
            catch (Exception)
            {
            }

            // Delivery address fields get empty defaults before the guarded read, for the same
            // reason as the code fields above.
            card.ViaConsegna = "";
            card.NumCivicoConsegna = "";
            card.CapConsegna = "";
            card.LocalitaConsegna = "";
            card.CodeProvinciaConsegna = "";
            card.CodeNazioneConsegna = "";
            try
            {
                card.ViaConsegna = (dr["ViaConsegna"] != DBNull.Value) ? (string)dr["ViaConsegna"] : "";
                card.NumCivicoConsegna = (dr["NumCivicoConsegna"] != DBNull.Value) ? (string)dr["NumCivicoConsegna"] : "";
                card.CapConsegna = (dr["CapConsegna"] != DBNull.Value) ? (string)dr["CapConsegna"] : "";
                card.LocalitaConsegna = (dr["LocalitaConsegna"] != DBNull.Value) ? (string)dr["LocalitaConsegna"] : "";
                card.CodeProvinciaConsegna = (dr["CodeProvinciaConsegna"] != DBNull.Value) ? (string)dr["CodeProvinciaConsegna"] : "";
                card.CodeNazioneConsegna = (dr["CodeNazioneConsegna"] != DBNull.Value) ? (string)dr["CodeNazioneConsegna"] : "";
            }
            catch (Exception)
            {
            }

            try
            {
                // DataAttivazione is read before PuntiBonus in the same try, so a missing
                // PuntiBonus column still leaves the activation date set. PuntiBonus must be a bit
                // column for the bool cast.
                if (dr["DataAttivazione"] != DBNull.Value)
                    card.DataAttivazione = (DateTime)dr["DataAttivazione"];
                card.PuntiBonus = (dr["PuntiBonus"] != DBNull.Value) ? (bool)dr["PuntiBonus"] : false;
            }
            catch (Exception)
            {
            }

            try
            {
                card.TFDocumentCountry = (dr["TFDocumentCountry"] != DBNull.Value) ? (string)dr["TFDocumentCountry"] : "";
                card.TFDocumentNumber = (dr["TFDocumentNumber"] != DBNull.Value) ? (string)dr["TFDocumentNumber"] : "";
                card.TFDocumentType = (dr["TFDocumentType"] != DBNull.Value) ? (string)dr["TFDocumentType"] : "";
                // The expiry date stays null for NULL, so tax free data without an expiry is kept
                // as no value rather than a default date.
                card.TFDocumentExpiryDate = (dr["TFDocumentExpiryDate"] != DBNull.Value) ? (DateTime?)dr["TFDocumentExpiryDate"] : null;
            }
            catch (Exception)
            {
            }

            try
            {
                card.PECAddr = dr["PECAddr"] != DBNull.Value ? (string)dr["PECAddr"] : "";
                card.IPACodePA = dr["IPACodePA"] != DBNull.Value ? (string)dr["IPACodePA"] : "";
            }
            catch (Exception)
            {
            }

            try
            {
                // When these columns are NULL or missing, the two timestamps keep the Card
                // defaults.
                if (dr["DataInserimento"] != DBNull.Value)
                    card.DataInserimento = (System.DateTime)dr["DataInserimento"];
                if (dr["DataAggiornamento"] != DBNull.Value)
                    card.DataAggiornamento = (System.DateTime)dr["DataAggiornamento"];
            }
            catch (Exception)
            {

            }

            return card;
        }

        /// <summary>
        /// Implementa la popolazione della card da DataRow
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public virtual Card PopolaCard(DataRow dr)
        {
            // Mirrors the reader overload field by field for a DataRow. Differences: CardID is
            // checked with Columns.Contains, Privacy7 and Privacy8 are read in a try block, and
            // IsPhygital is read. A missing base column throws ArgumentException from the DataRow
            // indexer.
            Card card = new Card();
            // numcard must be a non-NULL Int64 value in the row's table; RegistraCard and the
            // Extended methods rely on this cast for the rows they receive from callers.
            card.NumCard = (long)dr["numcard"];
            card.CardCode = (dr["cardcode"] != DBNull.Value) ? (string)dr["cardcode"] : "";
            card.TipoCard = (dr["tipocard"] != DBNull.Value) ? (string)dr["tipocard"] : null;
            card.Titolo = (dr["titolo"] != DBNull.Value) ? (string)dr["titolo"] : "";
            card.Nome = (dr["nome"] != DBNull.Value) ? (string)dr["nome"] : "";
            card.Cognome = (dr["cognome"] != DBNull.Value) ? (string)dr["cognome"] : "";
            card.Via = (dr["via"] != DBNull.Value) ? (string)dr["via"] : "";
            card.Cap = (dr["cap"] != DBNull.Value) ? (string)dr["cap"] : "";
            card.Localita = (dr["localita"] != DBNull.Value) ? (string)dr["localita"] : "";
            card.Provincia = (dr["provincia"] != DBNull.Value) ? (string)dr["provincia"] : "";
            card.Nazione = (dr["nazione"] != DBNull.Value) ? (string)dr["nazione"] : "";
            card.Cellulare = (dr["cellulare"] != DBNull.Value) ? (string)dr["cellulare"] : "";
            card.Telefono = (dr["telefono"] != DBNull.Value) ? (string)dr["telefono"] : "";
            card.Fax = (dr["fax"] != DBNull.Value) ? (string)dr["fax"] : "";
            card.Email = (dr["email"] != DBNull.Value) ? (string)dr["email"] : "";
            if (dr["datanascita"] != DBNull.Value)
                card.DataNascita = (DateTime)dr["datanascita"];
            if (dr["dataregistrazione"] != DBNull.Value)
                card.DataRegistrazione = (DateTime)dr["dataregistrazione"];
            if (dr["datascadenza"] != DBNull.Value)
                card.DataScadenza = (DateTime)dr["datascadenza"];
            if (dr["datarinnovo"] != DBNull.Value)
                card.DataRinnovo = (DateTime)dr["datarinnovo"];
            card.LinkedCard = (dr["linkedcard"] != DBNull.Value) ? (long)dr["linkedcard"] : 0;
            card.PrjCode = (dr["prjcode"] != DBNull.Value) ? (string)dr["prjcode"] : "";
            card.Sesso = (dr["sesso"] != DBNull.Value) ? (string)dr["sesso"] : "";
            card.StatoCivile = (dr["statocivile"] != DBNull.Value) ? (string)dr["statocivile"] : "";
            card.Professione = (dr["professione"] != DBNull.Value) ? (string)dr["professione"] : "";
            card.ProfAltro = (dr["profaltro"] != DBNull.Value) ? (string)dr["profaltro"] : "";
            card.NFigli = (dr["nfigli"] != DBNull.Value) ? (int)dr["nfigli"] : 0;
            card.NucleoFam = (dr["nucleofam"] != DBNull.Value) ? (int)dr["nucleofam"] : 0;
            card.Reparto = (dr["reparto"] != DBNull.Value) ? (string)dr["reparto"] : "";
            card.Sconto1 = (dr["sconto1"] != DBNull.Value) ? (decimal)dr["sconto1"] : 0;
            card.Sconto2 = (dr["sconto2"] != DBNull.Value) ? (decimal)dr["sconto2"] : 0;
            card.Sconto1Tot = (dr["sconto1tot"] != DBNull.Value) ? (decimal)dr["sconto1tot"] : 0;
            card.Sconto2Tot = (dr["sconto2tot"] != DBNull.Value) ? (decimal)dr["sconto2tot"] : 0;
            card.Privacy0 = (dr["privacy0"] != DBNull.Value) ? (string)dr["privacy0"] : "";
            card.Privacy1 = (dr["privacy1"] != DBNull.Value) ? (string)dr["privacy1"] : "";
            card.Privacy2 = (dr["privacy2"] != DBNull.Value) ? (string)dr["privacy2"] : "";
            card.Privacy3 = (dr["privacy3"] != DBNull.Value) ? (string)dr["privacy3"] : "";
            card.Privacy4 = (dr["privacy4"] != DBNull.Value) ? (string)dr["privacy4"] : "";
            card.Privacy5 = (dr["privacy5"] != DBNull.Value) ? (string)dr["privacy5"] : "";
            card.Privacy6 = (dr["privacy6"] != DBNull.Value) ? (string)dr["privacy6"] : "";
            card.Misura1 = (dr["misura1"] != DBNull.Value) ? (string)dr["misura1"] : "";
            card.Misura2 = (dr["misura2"] != DBNull.Value) ? (string)dr["misura2"] : "";
            card.Misura3 = (dr["misura3"] != DBNull.Value) ? (string)dr["misura3"] : "";
            card.Misura4 = (dr["misura4"] != DBNull.Value) ? (string)dr["misura4"] : "";
            card.Misura5 = (dr["misura5"] != DBNull.Value) ? (string)dr["misura5"] : "";
            card.Misura6 = (dr["misura6"] != DBNull.Value) ? (string)dr["misura6"] : "";
            card.Misura7 = (dr["misura7"] != DBNull.Value) ? (string)dr["misura7"] : "";
            card.Misura8 = (dr["misura8"] != DBNull.Value) ? (string)dr["misura8"] : "";
            card.OnServer = (dr["onserver"] != DBNull.Value) ? (int)dr["onserver"] : 0;
            card.ToSync = (dr["tosync"] != DBNull.Value) ? (string)dr["tosync"] : "N";
            card.CoFi = (dr["cofi"] != DBNull.Value) ? (string)dr["cofi"] : "";
            card.PIva = (dr["piva"] != DBNull.Value) ? (string)dr["piva"] : "";
            card.WhsCode = (dr["whscode"] != DBNull.Value) ? (string)dr["whscode"] : "";
            card.NumCivico = (dr["numcivico"] != DBNull.Value) ? (string)dr["numcivico"] : "";
            card.PassPortNum = (dr["passportnum"] != DBNull.Value) ? (string)dr["passportnum"] : "";
            if (dr["passportscad"] != DBNull.Value)
                card.PassPortScad = (DateTime)dr["passportscad"];
            card.PersonaFisica = (dr["personafisica"] != DBNull.Value) ? (string)dr["personafisica"] : "Y";
            card.RagSociale = (dr["ragsociale"] != DBNull.Value) ? (string)dr["ragsociale"] : "";
            card.ViaFiscale = (dr["viafiscale"] != DBNull.Value) ? (string)dr["viafiscale"] : "";
            card.NumCivicoFisc = (dr["numcivicofisc"] != DBNull.Value) ? (string)dr["numcivicofisc"] : "";
            card.CapFiscale = (dr["capfiscale"] != DBNull.Value) ? (string)dr["capfiscale"] : "";
            card.LocalitaFisc = (dr["localitafisc"] != DBNull.Value) ? (string)dr["localitafisc"] : "";
            card.ProvinciaFisc = (dr["provinciafisc"] != DBNull.Value) ? (string)dr["provinciafisc"] : "";
            card.NazioneFisc = (dr["nazionefisc"] != DBNull.Value) ? (string)dr["nazionefisc"] : "";
            card.ViaAmminist = (dr["viaamminist"] != DBNull.Value) ? (string)dr["viaamminist"] : "";
            card.NumCivicoAmminist = (dr["numcivicoamminist"] != DBNull.Value) ? (string)dr["numcivicoamminist"] : "";
            card.CapAmminist = (dr["capamminist"] != DBNull.Value) ? (string)dr["capamminist"] : "";
            card.LocalitaAmminist = (dr["localitaamminist"] != DBNull.Value) ? (string)dr["localitaamminist"] : "";
            card.ProvinciaAmminist = (dr["provinciaamminist"] != DBNull.Value) ? (string)dr["provinciaamminist"] : "";
            card.NazioneAmminist = (dr["nazioneamminist"] != DBNull.Value) ? (string)dr["nazioneamminist"] : "";
            card.EsenzioneIVA = (dr["esenzioneiva"] != DBNull.Value) ? (string)dr["esenzioneiva"] : "";
            card.CodiceSAP = (dr["codicesap"] != DBNull.Value) ? (string)dr["codicesap"] : "";
            card.DocumentoNum = (dr["documentonum"] != DBNull.Value) ? (string)dr["documentonum"] : "";
            card.TipoDocumento = (dr["tipodocumento"] != DBNull.Value) ? (string)dr["tipodocumento"] : "";
            card.TipoDocumentoOther = (dr["tipodocumentoother"] != DBNull.Value) ? (string)dr["tipodocumentoother"] : "";
            if (dr["scaddocumento"] != DBNull.Value)
                card.ScadDocumento = (DateTime)dr["scaddocumento"];
            card.Fido = (dr["fido"] != DBNull.Value) ? (decimal)dr["fido"] : 0;
            card.Note = (dr["Note"] != DBNull.Value) ? (string)dr["Note"] : "";
            card.ScontoRaggiunto = (dr["ScontoRaggiunto"] != DBNull.Value) ? (decimal)dr["ScontoRaggiunto"] : 0;
            card.FidelityAttiva = (dr["FidelityAttiva"] != DBNull.Value) ? (string)dr["FidelityAttiva"] : "N";
            card.FidoStandard = (dr["FidoStandard"] != DBNull.Value) ? (string)dr["FidoStandard"] : "Y";
            // Delivery fields are reset here, before the CardID read, and filled by the guarded
            // block further down.
            card.ViaConsegna = "";
            card.NumCivicoConsegna = "";
            card.CapConsegna = "";
            card.LocalitaConsegna = "";
            card.CodeProvinciaConsegna = "";
            card.CodeNazioneConsegna = "";
            try
            {
                // Columns.Contains avoids the exception a DataRow throws for a missing column.
                card.CardID = (dr.Table.Columns.Contains("CardID") && dr["CardID"] != DBNull.Value) ? (string)dr["CardID"] : "";
            }
            catch (Exception)
            {
                card.CardID = "";
            }
            card.CodeNazione = "";
            card.CodeNazioneFisc = "";
            card.CodeNazioneAmminist = "";
            card.CodeProvincia = "";
            card.CodeProvinciaFisc = "";
            card.CodeProvinciaAmminist = "";

            try
            {
                card.CodeNazione = (dr["codenazione"] != DBNull.Value) ? (string)dr["codenazione"] : "";
                card.CodeNazioneFisc = (dr["codenazionefisc"] != DBNull.Value) ? (string)dr["codenazionefisc"] : "";
                card.CodeNazioneAmminist = (dr["codenazioneamminist"] != DBNull.Value) ? (string)dr["codenazioneamminist"] : "";
                card.CodeProvincia = (dr["codeprovincia"] != DBNull.Value) ? (string)dr["codeprovincia"] : "";
                card.CodeProvinciaFisc = (dr["codeprovinciafisc"] != DBNull.Value) ? (string)dr["codeprovinciafisc"] : "";
                card.CodeProvinciaAmminist = (dr["codeprovinciaamminist"] != DBNull.Value) ? (string)dr["codeprovinciaamminist"] : "";
            }
            catch (Exception)
            {
            }

            card.SlpCode = -1;
            try
            {
                card.SlpCode = (dr["slpcode"] != DBNull.Value) ? (short)dr["slpcode"] : (short)-1;
            }
            catch (Exception)
            {
            }

            try
            {
                card.Privacy7 = (dr["privacy7"] != DBNull.Value) ? (string)dr["privacy7"] : "";
                card.Privacy8 = (dr["privacy8"] != DBNull.Value) ? (string)dr["privacy8"] : "";
            }
            catch (Exception)
            {
            }

            try
            {
                card.Nationality = (dr["nationality"] != DBNull.Value) ? (string)dr["nationality"] : "";
                card.SecNome = (dr["secnome"] != DBNull.Value) ? (string)dr["secnome"] : "";
            }
            catch (Exception)
            {
            }

            card.DocEntry = -1;
            try
            {
                card.DocEntry = (dr["DocEntry"] != DBNull.Value) ? (int)dr["DocEntry"] : -1;
            }
            catch (Exception)
            {
            }

            try
            {
                card.ViaConsegna = (dr["ViaConsegna"] != DBNull.Value) ? (string)dr["ViaConsegna"] : "";
                card.NumCivicoConsegna = (dr["NumCivicoConsegna"] != DBNull.Value) ? (string)dr["NumCivicoConsegna"] : "";
                card.CapConsegna = (dr["CapConsegna"] != DBNull.Value) ? (string)dr["CapConsegna"] : "";
                card.LocalitaConsegna = (dr["LocalitaConsegna"] != DBNull.Value) ? (string)dr["LocalitaConsegna"] : "";
                card.CodeProvinciaConsegna = (dr["CodeProvinciaConsegna"] != DBNull.Value) ? (string)dr["CodeProvinciaConsegna"] : "";
                card.CodeNazioneConsegna = (dr["CodeNazioneConsegna"] != DBNull.Value) ? (string)dr["CodeNazioneConsegna"] : "";
            }
            catch (Exception)
            {
            }

            try
            {
                if (dr["DataAttivazione"] != DBNull.Value)
                    card.DataAttivazione = (DateTime)dr["DataAttivazione"];
                card.PuntiBonus = (dr["PuntiBonus"] != DBNull.Value) ? (bool)dr["PuntiBonus"] : false;
            }
            catch (Exception)
            {
            }

            try
            {
                card.TFDocumentCountry = (dr["TFDocumentCountry"] != DBNull.Value) ? (string)dr["TFDocumentCountry"] : "";
                card.TFDocumentNumber = (dr["TFDocumentNumber"] != DBNull.Value) ? (string)dr["TFDocumentNumber"] : "";
                card.TFDocumentType = (dr["TFDocumentType"] != DBNull.Value) ? (string)dr["TFDocumentType"] : "";
                card.TFDocumentExpiryDate = (dr["TFDocumentExpiryDate"] != DBNull.Value) ? (DateTime?)dr["TFDocumentExpiryDate"] : null;
            }
            catch (Exception)
            {
            }

            try
            {
                card.PECAddr = dr["PECAddr"] != DBNull.Value ? (string)dr["PECAddr"] : "";
                card.IPACodePA = dr["IPACodePA"] != DBNull.Value ? (string)dr["IPACodePA"] : "";
            }
            catch (Exception)
            {
            }

            try
            {
                if (dr["DataInserimento"] != DBNull.Value)
                    card.DataInserimento = (System.DateTime)dr["DataInserimento"];
                if (dr["DataAggiornamento"] != DBNull.Value)
                    card.DataAggiornamento = (System.DateTime)dr["DataAggiornamento"];
            }
            catch(Exception)
            {

            }

            try
            {
                // IsPhygital is assigned only when the value is not NULL, so a NULL keeps the Card
                // default.
                if(dr["IsPhygital"] != DBNull.Value)
                {
                    card.IsPhygital = (string)dr["IsPhygital"];
                }
            }
            catch(Exception)
            {

            }

            return card;
        }

        /// <summary>
        /// Implementa la cancellazione della card
        /// </summary>
        /// <param name="numcard"></param>
        public virtual void EliminaCard(long numcard)
        {
            // Only the card row is deleted; fidelity and store link rows for the same number are
            // not touched by this method. CRDBL10 is also the code ValidaCard uses for an unknown
            // administrative country, so the code alone does not tell the two apart.
            try
            {
                string deletecom = "Delete from pelbevo_card where numcard = " + numcard.ToString();
                database.ExecuteNonQuery(CommandType.Text, deletecom);
            }
            catch (Exception ex)
            {
                ValidationErrors.Add(new ValidationError("CRDBL10", ex.Message));
            }
        }

        /// <summary>
        /// Implementa la popolazione della tipo card da datareader
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        protected virtual TipoCard PopolaTipoCard(IDataReader dr)
        {
            // Reads a card type. A missing ListPrezzi column leaves -1, and a missing FIDO column
            // leaves 0.
            TipoCard tipocard = new TipoCard();
            // codice is cast without a DBNull check, so every type row must have a code.
            tipocard.Codice = (string)dr["codice"];
            if (dr["datin"] != DBNull.Value)
                tipocard.DatIn = (DateTime)dr["datin"];
            if (dr["datfn"] != DBNull.Value)
                tipocard.DatFin = (DateTime)dr["datfn"];
            tipocard.Nome = (dr["nome"] != DBNull.Value) ? (string)dr["nome"] : "";
            tipocard.Note = (dr["note"] != DBNull.Value) ? (string)dr["note"] : "";
            tipocard.Sco1Riga = (dr["sco1riga"] != DBNull.Value) ? (decimal)dr["sco1riga"] : 0;
            tipocard.Sco2Riga = (dr["sco2riga"] != DBNull.Value) ? (decimal)dr["sco2riga"] : 0;
            tipocard.ScoTot1 = (dr["scotot1"] != DBNull.Value) ? (decimal)dr["scotot1"] : 0;
            tipocard.ScoTot2 = (dr["scotot2"] != DBNull.Value) ? (decimal)dr["scotot2"] : 0;
            tipocard.STATO = (dr["stato"] != DBNull.Value) ? (string)dr["stato"] : "";
            tipocard.Listino = -1;
            try
            {
                tipocard.Listino = (dr["ListPrezzi"] != DBNull.Value) ? (int)dr["ListPrezzi"] : -1;
            }
            catch (Exception)
            {
            }
            try
            {
                tipocard.Fido = (dr["FIDO"] != DBNull.Value) ? (decimal)dr["FIDO"] : 0;
            }
            catch (Exception)
            {
            }

            return tipocard;
        }

        /// <summary>
        /// Raddoppia gli apici di un valore da inserire in una stringa SQL
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(object value)
        {
            // Single quotes are doubled so the value can sit inside a quoted SQL literal. Example:
            // O'Brien becomes O''Brien.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Implementa la generazione della query di filtro business partner
        /// </summary>
        /// <param name="myfiltroBP"></param>
        /// <returns></returns>
        public virtual string GetQueryPerFiltro(FiltroBP myfiltroBP)
        {
            // The one-argument form restricts the query to customers by passing true.
            return GetQueryPerFiltro(myfiltroBP, true);
        }

        /// <summary>
        /// Implementa la generazione della query di filtro business partner
        /// </summary>
        /// <param name="myfiltroBP"></param>
        /// <param name="condizione"></param>
        /// <returns></returns>
        public virtual string GetQueryPerFiltro(FiltroBP myfiltroBP, bool condizione)
        {
            // The query text is returned, not run; PopolaListaBP runs it. Starting with 1=1 lets
            // every filter begin with "and".
            string condiz = "Select cardcode from ocrd  where  1=1 ";

            if (condizione)
            {
                condiz += @" and Cardtype='C' ";
            }

            // A blank "from" or "to" code leaves that side of the range open.
            if (myfiltroBP.CardCodeDa != "")
            {
                condiz = condiz + @" and Cardcode>='" + EscapeSql(myfiltroBP.CardCodeDa) + "' ";
            }
            // Several fragments start with "and" without a leading space; they rely on the text
            // before them ending in a space or a closing parenthesis, which SQL Server accepts.
            if (myfiltroBP.CardCodeA != "")
            {
                condiz = condiz + @"and Cardcode<='" + EscapeSql(myfiltroBP.CardCodeA) + "' ";
            }

            if (myfiltroBP.Aree.Count != 0)
            {
                condiz += @"and Territory in (";
                // Example: Aree holding "N" and "S" adds and Territory in ( 'N' ,'S'). Each value
                // is quoted and escaped by EscapeSql.
                for (int n = 0; n <= myfiltroBP.Aree.Count - 1; n++)
                {
                    if (n != 0)
                    {
                        condiz = condiz + @" ,'" + EscapeSql(myfiltroBP.Aree[n]) + "'";
                    }
                    else
                    {
                        condiz = condiz + @" '" + EscapeSql(myfiltroBP.Aree[n]) + "'";
                    }
                }
                condiz += @")";
            }

            if (myfiltroBP.PickPackPriority.Count != 0)
            {
                // NULL Priority and GroupCode values are compared as -1, so a filter list
                // containing -1 also selects rows where the column is NULL.
                condiz += @"and isnull(Priority,-1) in (";
                for (int n = 0; n <= myfiltroBP.PickPackPriority.Count - 1; n++)
                {
                    if (n != 0)
                    {
                        condiz = condiz + @" ,'" + EscapeSql(myfiltroBP.PickPackPriority[n]) + "'";
                    }
                    else
                    {
                        condiz = condiz + @" '" + EscapeSql(myfiltroBP.PickPackPriority[n]) + "'";
                    }
                }
                condiz += @")";
            }

            if (myfiltroBP.GruppiBP.Count != 0)
            {
                condiz += @"and isnull(GroupCode,-1) in (";
                for (int n = 0; n <= myfiltroBP.GruppiBP.Count - 1; n++)
                {
                    if (n != 0)
                    {
                        condiz = condiz + @" ,'" + EscapeSql(myfiltroBP.GruppiBP[n]) + "'";
                    }
                    else
                    {
                        condiz = condiz + @" '" + EscapeSql(myfiltroBP.GruppiBP[n]) + "'";
                    }
                }
                condiz += @")";
            }

            return condiz;
        }

        /// <summary>
        /// Implementa la generazione della query di filtro business partner per clienti o fornitori
        /// </summary>
        /// <param name="myfiltroBP"></param>
        /// <param name="fornitori"></param>
        /// <returns></returns>
        public virtual string GetQueryPerFiltroCliForn(FiltroBP myfiltroBP, bool fornitori)
        {
            // Same filters as GetQueryPerFiltro, but the partner type is always fixed: 'S' when
            // fornitori is true, 'C' otherwise.
            string condiz = "Select cardcode from ocrd  where  1=1 ";

            if (fornitori)
            {
                condiz += @" and Cardtype='S' ";
            }
            else if (!fornitori)
            {
                condiz += @" and Cardtype='C' ";
            }

            if (myfiltroBP.CardCodeDa != "")
            {
                condiz = condiz + @" and Cardcode>='" + EscapeSql(myfiltroBP.CardCodeDa) + "' ";
            }
            if (myfiltroBP.CardCodeA != "")
            {
                condiz = condiz + @"and Cardcode<='" + EscapeSql(myfiltroBP.CardCodeA) + "' ";
            }

            if (myfiltroBP.Aree.Count != 0)
            {
                condiz += @"and Territory in (";
                for (int n = 0; n <= myfiltroBP.Aree.Count - 1; n++)
                {
                    if (n != 0)
                    {
                        condiz = condiz + @" ,'" + EscapeSql(myfiltroBP.Aree[n]) + "'";
                    }
                    else
                    {
                        condiz = condiz + @" '" + EscapeSql(myfiltroBP.Aree[n]) + "'";
                    }
                }
                condiz += @")";
            }

            if (myfiltroBP.PickPackPriority.Count != 0)
            {
                condiz += @"and isnull(Priority,-1) in (";
                for (int n = 0; n <= myfiltroBP.PickPackPriority.Count - 1; n++)
                {
                    if (n != 0)
                    {
                        condiz = condiz + @" ,'" + EscapeSql(myfiltroBP.PickPackPriority[n]) + "'";
                    }
                    else
                    {
                        condiz = condiz + @" '" + EscapeSql(myfiltroBP.PickPackPriority[n]) + "'";
                    }
                }
                condiz += @")";
            }

            if (myfiltroBP.GruppiBP.Count != 0)
            {
                condiz += @"and isnull(GroupCode,-1) in (";
                for (int n = 0; n <= myfiltroBP.GruppiBP.Count - 1; n++)
                {
                    if (n != 0)
                    {
                        condiz = condiz + @" ,'" + EscapeSql(myfiltroBP.GruppiBP[n]) + "'";
                    }
                    else
                    {
                        condiz = condiz + @" '" + EscapeSql(myfiltroBP.GruppiBP[n]) + "'";
                    }
                }
                condiz += @")";
            }
            return condiz;
        }

        /// <summary>
        /// Implementa l'ottenugento della query dal filtro BP
        /// </summary>
        /// <param name="myfiltrobp"></param>
        /// <returns></returns>
        public virtual string GetQueryBP(FiltroBP myfiltrobp)
        {
            // The one-argument form restricts the query to customers.
            return GetQueryBP(myfiltrobp, true);
        }

        /// <summary>
        /// Implementa l'ottenugento della query dal filtro BP
        /// </summary>
        /// <param name="myfiltrobp"></param>
        /// <param name="soloclienti"></param>
        /// <returns></returns>
        public virtual string GetQueryBP(FiltroBP myfiltrobp, bool soloclienti)
        {
            // Example: Cardcode holding "C1" and "C2" adds and cardcode in ( 'C1' ,'C2'); distinct
            // keeps each code once in the result.
            string condiz = @"Select distinct cardcode from ocrd  where 1=1 ";

            if (soloclienti)
            {
                condiz += " and cardtype='C'";
            }
            // An empty code list does not return every partner. It filters on the single code
            // 'NOENTRY' instead.
            if (myfiltrobp.Cardcode.Count != 0)
            {
                condiz += @"and cardcode in (";
                for (int n = 0; n <= myfiltrobp.Cardcode.Count - 1; n++)
                {
                    if (n != 0)
                    {
                        condiz = condiz + @" ,'" + EscapeSql(myfiltrobp.Cardcode[n]) + "'";
                    }
                    else
                    {
                        condiz = condiz + @" '" + EscapeSql(myfiltrobp.Cardcode[n]) + "'";
                    }
                }
                condiz += @")";
            }
            else
            {
                condiz += @"and cardcode in ('NOENTRY') ";
            }
            return condiz;
        }


        /// <summary>
        /// Implementa la popolazione della lista del BP da reader
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual List<string> PopolaListaBP(string query)
        {
            // Runs any SQL text and expects a cardcode column of string type. If reading fails
            // partway, the codes already read stay in the list and the error goes to
            // ValidationErrors as CRDBL01.
            List<string> lista = new List<string>();
            try
            {
                using (IDataReader dr = database.ExecuteReader(CommandType.Text, query))
                {
                    while (dr.Read())
                    {
                        lista.Add((string)dr["cardcode"]);
                    }
                }
            }
            catch (Exception ex)
            {
                ValidationErrors.Add(
                            new ValidationError("CRDBL01",
                                ex.Message));
            }

            return lista;
        }

        public virtual List<BPAddress> GetBPAddresses(string cardCode, BPAddressType tipo)
        {
            // Every exception is swallowed, so a failure returns an empty or partial list with
            // nothing in ValidationErrors.
            List<BPAddress> lista = new List<BPAddress>();
            try
            {
                string strq = @"Select * from CRD1 where CardCode = @cardcode";

                // Delivery addresses have AdresType 'S'. Every other type requested reads 'B'.
                if (tipo == BPAddressType.Consegna)
                {
                    strq += " and AdresType = 'S'";
                }
                else
                {
                    strq += " and AdresType = 'B'";
                }

                using (DbCommand com = database.GetSqlStringCommand(strq))
                {
                    database.AddInParameter(com, "cardcode", DbType.String, cardCode);
                    using (IDataReader dr = database.ExecuteReader(com))
                    {
                        while (dr.Read())
                        {
                            lista.Add(PopolaBPAddress(dr));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return lista;
        }


        private BPAddress PopolaBPAddress(IDataReader dr)
        {
            BPAddress addr = new BPAddress();
            // Address, AdresType and CardCode use ToString directly, and a DBNull value gives an
            // empty string that way. LineNum must be an int column, and NULL gives -1.
            addr.Address = dr["Address"].ToString();
            addr.AdresType = dr["AdresType"].ToString();
            addr.CardCode = dr["CardCode"].ToString();
            addr.City = DBNull.Value.Equals(dr["City"]) ? "" : dr["City"].ToString();
            addr.Country = DBNull.Value.Equals(dr["Country"]) ? "" : dr["Country"].ToString();
            addr.State = DBNull.Value.Equals(dr["State"]) ? "" : dr["State"].ToString();
            addr.Street = DBNull.Value.Equals(dr["Street"]) ? "" : dr["Street"].ToString();
            addr.StreetNo = DBNull.Value.Equals(dr["StreetNo"]) ? "" : dr["StreetNo"].ToString();
            addr.ZipCode = DBNull.Value.Equals(dr["ZipCode"]) ? "" : dr["ZipCode"].ToString();
            addr.LineNum = DBNull.Value.Equals(dr["LineNum"]) ? -1 : (int)dr["LineNum"];

            return addr;
        }

        public virtual string PrefixFromNationality(string CodeNazione)
        {
            string sql = "Select u_prefix  from OCRY  where code= @code";
            string nomeazioneprefix = "";
            using (DbCommand com = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(com, "code", DbType.String, CodeNazione);
                using (IDataReader dr = database.ExecuteReader(com))
                {
                    // If several rows match, the last one read gives the prefix. No row gives an
                    // empty string.
                    while (dr.Read())
                    {
                        nomeazioneprefix = DBNull.Value.Equals(dr["u_prefix"]) ? "" : dr["u_prefix"].ToString();

                    }
                }
            }

            return nomeazioneprefix;

        }

        public virtual List<Vettore> GetVettori(string cardtype, int groupcode)
        {
            List<Vettore> elvettori = new List<Vettore>();

            // groupcode is an int, so only a number reaches the concatenated SQL. cardtype is
            // passed as a parameter.
            string sql = "Select cardcode, cardname from OCRD where cardtype= @cardtype and groupcode= " + groupcode.ToString();
            using (DbCommand com = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(com, "cardtype", DbType.String, cardtype);
                using (IDataReader dr = database.ExecuteReader(com))
                {
                    while (dr.Read())
                    {

                        // A NULL code or name becomes an empty string.
                        Vettore temp = new Vettore();
                        temp.Code = (dr["cardcode"] != DBNull.Value) ? (string)dr["cardcode"] : "";
                        temp.Name = (dr["cardname"] != DBNull.Value) ? (string)dr["cardname"] : "";
                        elvettori.Add(temp);
                    }
                }
            }
            return elvettori;
        }

        public virtual List<TaxFreeDocumentType> GetTFDocumentTypeList()
        {
            List<TaxFreeDocumentType> listTFDTypes = new List<TaxFreeDocumentType>();
            // The four document types are fixed in code; no table is read, and a new list is built
            // on each call.
            TaxFreeDocumentType temp = new TaxFreeDocumentType();

            temp.Code = "PA"; temp.Value = "Passport";
            listTFDTypes.Add(temp);
            temp = new TaxFreeDocumentType();
            temp.Code = "IC"; temp.Value = "IdentityCard";
            listTFDTypes.Add(temp);
            temp = new TaxFreeDocumentType();
            temp.Code = "DL"; temp.Value = "DriverLicense";
            listTFDTypes.Add(temp);
            temp = new TaxFreeDocumentType();
            temp.Code = "OT"; temp.Value = "Other";
            listTFDTypes.Add(temp);

            return listTFDTypes;
        }

        public bool IsTaxFreeGenericCustomer(Card card)
        {
            // The setting is read on each call; a blank setting means no card is the generic
            // customer.
            var gb_generic_customer = DBProperties.GetInstance().GetStringValue("", "GB_GENERIC_CUSTOMER", "RetailOne", "");

            // The customer is generic only when the property is set and equals this NumCard. A
            // setting that is not numeric makes Convert.ToInt64 throw.
            return !string.IsNullOrWhiteSpace(gb_generic_customer) && card.NumCard == Convert.ToInt64(gb_generic_customer);
        }
    }
}
