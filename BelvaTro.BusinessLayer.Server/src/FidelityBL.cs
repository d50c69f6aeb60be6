/*
 * Keeps loyalty point movements for cards and works out levels, points, discounts and vouchers
 * from them, always summing over the card's family as defined by FAMIGLIA. A sale is recorded by
 * SalvaMovimFidelityVendita, which finds the family head, asks CalcolaPunti for points via
 * GetLivelloByVendita and GetPunti, writes an earn movement and, when vouchers were spent, a
 * negative use movement and marks those vouchers used. Semester totals come from SommaSemestre
 * over the window built by LimitiSemestre, clipped by DATA_INIZIALE, and levels come from the
 * LIVELLO_ rows parsed by GetLivelli. Configuration is read from SYS_FIDELITY_CFG again on each
 * use, so changes apply at once. Manual vouchers are movements with a barcode, expiry and state,
 * looked up and marked by the voucher methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

using BelvaTro.BusinessLayer;
using BelvaTro.BusinessObjects;
using BelvaTro.Common;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Fidelity del server: movimenti punti delle card (PELBEVO_FIDELITY_MOV), conto virtuale, livelli e
    /// buoni fidelity. Tutto si calcola sulla famiglia della card (il capofamiglia e le card collegate) e
    /// secondo le righe di configurazione SYS_FIDELITY_CFG:
    /// PUNTI_PER_EURO (punti per euro di vendita; un punto vale un euro di buono),
    /// LIVELLO_n ("soglia;percentuale": sconto raggiunto quando il valore del semestre arriva alla soglia),
    /// DURATA, DATA_INIZIALE, DATA_ATTIVAZIONE_CLIENTE, ACCREDITA_PUNTI_BENVENUTO, PUNTI_BENVENUTO, DURATA_BUONI
    /// (giorni di validità di un buono).
    /// </summary>
    public class FidelityBL : BaseBL
    {
        /// <summary>
        /// Semestre di accumulo: gennaio-giugno o luglio-dicembre.
        /// </summary>
        public enum SemestreAccumulo
        {
            /// <summary>
            /// LimitiSemestre reads Precedente as the half-year just before the current one.
            /// </summary>
            Corrente = 0,
            Precedente = 1
        }

        private const string FAMIGLIA = "NumCard IN (SELECT numCard FROM PELBEVO_CARD WHERE linkedCard = @capofamiglia OR numCard = @capofamiglia)";

        #region movimenti di una vendita

        /// <summary>
        /// Indica se la vendita ha già movimenti fidelity.
        /// </summary>
        public bool ckMovFidelity(Vendita cerca_vendita)
        {
            // True as soon as one movement of any type refers to the sale.
            string sql = "SELECT COUNT(*) FROM PELBEVO_FIDELITY_MOV WHERE idScontrino = @idscontrino";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "idscontrino", DbType.Int32, cerca_vendita.ID);
                return Convert.ToInt32(database.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// Elimina i movimenti di accumulo ("E") e di utilizzo ("U") scritti per la vendita.
        /// </summary>
        public void DeleteMovFidelity(Vendita cerca_vendita)
        {
            // Only earn and use movements go; other types, such as manual vouchers written with
            // "M", stay even if they carry this sale's ID.
            string sql = "DELETE FROM PELBEVO_FIDELITY_MOV WHERE idScontrino = @idscontrino AND TipoMov IN ('E', 'U')";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "idscontrino", DbType.Int32, cerca_vendita.ID);
                database.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Scrive i movimenti fidelity della vendita: i punti accumulati ("E") e i punti dei buoni
        /// fidelity utilizzati ("U", negativi).
        /// </summary>
        public virtual bool SalvaMovimFidelityVendita(Vendita vendita)
        {
            bool valid = true;
            try
            {
                // A sale without a card is not an error: nothing is written and the result is
                // true.
                if (vendita.CardRef == null || vendita.CardRef.NumCard == 0)
                {
                    return true;
                }
                long capofamiglia = GetCapoFamiglia(vendita.CardRef);
                decimal punti = CalcolaPunti(capofamiglia, vendita);
                if (punti != 0)
                {
                    ObjFidelity m = NuovoMovimento(vendita, "E", "VENDITA");
                    m.Punti = punti;
                    // Valore carries the sale amount so that the semester value summed by
                    // SommaSemestre grows with each sale that earned points; a sale with zero
                    // points adds nothing to that value.
                    m.Valore = GetImportoVendita(vendita);
                    valid = InsertMovFidelity(m);
                }

                decimal abbuono = GetAbbuonoVendita(vendita);
                if (abbuono > 0)
                {
                    ObjFidelity u = NuovoMovimento(vendita, "U", "UTILIZZO");
                    // Points are stored negative with Valore 0, so spending a voucher lowers the
                    // points balance but not the semester value that decides the level.
                    u.Punti = -1 * abbuono;
                    u.Valore = 0;
                    // The insert runs first and is combined with the earlier result, so a failed
                    // earn movement keeps the overall result false.
                    valid = InsertMovFidelity(u) && valid;
                    // Runs after the use movement; vouchers are marked by the barcodes on the sale
                    // rows, not by the amount.
                    SegnaBuoniUtilizzati(vendita);
                }
            }
            catch (Exception ex)
            {
                valid = false;
                Logger.Error("Errore durante la scrittura del movimento fidelity. " + ex.Message);
                ValidationErrors.Add(new ValidationError("FID01", "Errore durante la scrittura del movimento fidelity. " + ex.Message));
            }
            return valid;
        }

        /// <summary>
        /// Scrive un movimento fidelity; il suo ID_LOCALE è l'ID assegnato dal database.
        /// </summary>
        public bool InsertMovFidelity(ObjFidelity m)
        {
            // The ID from SCOPE_IDENTITY is positive for every inserted row, so this is true
            // whenever the insert returns.
            return ScriviMovimento(m, null, DBNull.Value) > 0;
        }

        #endregion

        #region punti, livelli e importi

        /// <summary>
        /// Punti della vendita, se la vendita raggiunge un livello della configurazione.
        /// </summary>
        public virtual decimal CalcolaPunti(long CapoFamiglia, Vendita vendita)
        {
            decimal vdpRaggiunto = 0;
            decimal sconto = 0;
            decimal valoreEffettivo = 0;
            decimal percentualeSconto = 0;
            // Points are given only when the semester value plus this sale reaches some level;
            // below the lowest threshold the result is 0.
            if (GetLivelloByVendita(vendita, CapoFamiglia, ref vdpRaggiunto, ref sconto, ref valoreEffettivo, ref percentualeSconto))
            {
                // The value before the sale is passed but GetPunti here works only from the sale
                // value and the previous semester's percentage.
                return GetPunti(vdpRaggiunto, valoreEffettivo, GetScontoSemestrePrec(CapoFamiglia));
            }
            return 0;
        }

        /// <summary>
        /// Livello raggiunto dalla famiglia con la vendita: valore del semestre prima della vendita
        /// (vdpRaggiunto), valore della vendita che conta per la fidelity, percentuale di sconto del
        /// livello e sconto che ne viene sulla vendita. Falso se nessun livello è raggiunto.
        /// </summary>
        public bool GetLivelloByVendita(Vendita vendita, long capoFamiglia, ref decimal vdpRaggiunto, ref decimal sconto, ref decimal valoreEffettivo, ref decimal percenutaleSconto)
        {
            // The level is looked up on the value after the sale, for example 900 already reached
            // plus a 200 sale gives 1100, which with a single level 1000;10 sets percenutaleSconto
            // to 10 and sconto to 20.00.
            valoreEffettivo = GetImportoVendita(vendita);
            vdpRaggiunto = GetValoreRaggiunto(SemestreAccumulo.Corrente, capoFamiglia);
            decimal? percentuale = GetPercentualeLivello(vdpRaggiunto + valoreEffettivo);
            if (percentuale == null)
            {
                // When no level is reached the ref values for percentage and discount keep what
                // the caller passed in.
                return false;
            }
            percenutaleSconto = percentuale.Value;
            sconto = Math.Round(valoreEffettivo * percenutaleSconto / 100, 2);
            return true;
        }

        /// <summary>
        /// Punti per il valore effettivo della vendita (PUNTI_PER_EURO), ridotti della percentuale di
        /// sconto già goduta dal semestre precedente.
        /// </summary>
        public virtual decimal GetPunti(decimal valore_di_partenza, decimal valoreEffettivo, decimal scontoSemestrePrec)
        {
            // A missing or unparsable PUNTI_PER_EURO falls back to 1 point per euro.
            decimal puntiPerEuro = GetCfgDecimal("PUNTI_PER_EURO", 1);
            // Example: a 200 sale at 1 point per euro with 10 percent from the previous semester
            // gives 200 * 1 * 90 / 100 = 180.00 points.
            return Math.Round(valoreEffettivo * puntiPerEuro * (100 - scontoSemestrePrec) / 100, 2);
        }

        /// <summary>
        /// Valore delle vendite accumulato dalla famiglia nel semestre.
        /// </summary>
        public virtual decimal GetValoreRaggiunto(SemestreAccumulo semestre, long capofamiglia)
        {
            return SommaSemestre("Valore", semestre, capofamiglia);
        }

        /// <summary>
        /// Saldo punti della famiglia nel semestre (accumuli meno utilizzi).
        /// </summary>
        public virtual decimal GetPuntiRaggiunti(SemestreAccumulo semestre, long capofamiglia)
        {
            // Use movements are negative, so this is earned points minus spent points in the
            // window.
            return SommaSemestre("Punti", semestre, capofamiglia);
        }

        /// <summary>
        /// Percentuale di sconto del livello raggiunto dalla famiglia nel semestre precedente.
        /// </summary>
        public virtual decimal GetScontoSemestrePrec(long capofamiglia)
        {
            // No level reached in the previous half-year gives 0 percent.
            decimal? percentuale = GetPercentualeLivello(GetValoreRaggiunto(SemestreAccumulo.Precedente, capofamiglia));
            return percentuale ?? 0;
        }

        /// <summary>
        /// Valore in euro del buono che la famiglia può usare: i punti del semestre (un punto, un euro).
        /// </summary>
        public virtual decimal GetBuonoApplicabile(long capofamiglia, SemestreAccumulo semestre)
        {
            decimal punti = GetPuntiRaggiunti(semestre, capofamiglia);
            // A negative balance is shown as a voucher of 0, never as a debt.
            return punti > 0 ? punti : 0;
        }

        /// <summary>
        /// Importo della vendita che conta per la fidelity.
        /// </summary>
        public virtual decimal GetImportoVendita(Vendita vendita)
        {
            return vendita.TotSco;
        }

        /// <summary>
        /// Importo dei buoni fidelity usati nella vendita (righe normali segnate come buono fidelity).
        /// </summary>
        public virtual decimal GetAbbuonoVendita(Vendita vendita)
        {
            // Only normal rows flagged "Y" count; a null row list gives 0.
            decimal abbuono = 0;
            if (vendita.Righe != null)
            {
                foreach (RigaVendita riga in vendita.Righe)
                {
                    if (riga.TipRiga == TipoRiga.Normale && riga.BuonoFidelity == "Y")
                    {
                        abbuono += riga.NetRiga;
                    }
                }
            }
            // The absolute value of the summed net amounts is returned, for example rows of -10
            // and -5 give 15.
            return Math.Abs(abbuono);
        }

        #endregion

        #region situazione della card

        /// <summary>
        /// Capofamiglia della card: la card a cui è collegata, o la card stessa.
        /// </summary>
        public long GetCapoFamiglia(Card obj)
        {
            string sql = "SELECT linkedCard FROM PELBEVO_CARD WHERE numCard = @numcard";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "numcard", DbType.Int64, obj.NumCard);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    // An unknown card number throws here, which also stops every family-based
                    // query that calls this first.
                    if (!dr.Read())
                    {
                        throw new Exception("La card " + obj.NumCard.ToString() + " non esiste");
                    }
                    long linked = DataUtils.ReadInt64(dr["linkedCard"]);
                    // A linkedCard of 0 or less means the card heads its own family.
                    return linked > 0 ? linked : obj.NumCard;
                }
            }
        }

        /// <summary>
        /// Movimenti fidelity della famiglia della card, in ordine di data.
        /// </summary>
        public virtual DataTable GetSituazioneCard(Card card)
        {
            DataTable dt = new DataTable();
            // ID_LOCALE breaks ties between movements with the same Data.
            string sql = "SELECT * FROM PELBEVO_FIDELITY_MOV WHERE " + FAMIGLIA + " ORDER BY Data, ID_LOCALE";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "capofamiglia", DbType.Int64, GetCapoFamiglia(card));
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    dt.Load(dr);
                }
            }
            return dt;
        }

        /// <summary>
        /// Righe delle vendite che hanno dato movimenti fidelity alla famiglia della card.
        /// </summary>
        public virtual DataTable GetDettaglioVendSituazioneCard(Card card)
        {
            DataTable dt = new DataTable();
            string sql = @"SELECT * FROM PELBEVO_VEN_R WHERE ID_TESTATA IN
                           (SELECT idScontrino FROM PELBEVO_FIDELITY_MOV WHERE " + FAMIGLIA + @" AND idScontrino <> 0)
                           ORDER BY DATSCO, ID_LOCALE";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "capofamiglia", DbType.Int64, GetCapoFamiglia(card));
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    dt.Load(dr);
                }
            }
            return dt;
        }

        /// <summary>
        /// Conto virtuale della vendita: valore e sconto raggiunti, sconto dopo la vendita e del livello
        /// successivo, buono disponibile e quanto se ne può usare sulla vendita.
        /// </summary>
        public InfoFidelityObj GetContoVirtuale(Vendita vendita)
        {
            // Unlike SalvaMovimFidelityVendita, a sale without a card is an error here.
            if (vendita.CardRef == null || vendita.CardRef.NumCard == 0)
            {
                throw new Exception("La vendita non ha una card fidelity");
            }
            return ContoVirtuale(GetCapoFamiglia(vendita.CardRef), GetImportoVendita(vendita));
        }

        /// <summary>
        /// Conto virtuale della card, senza vendita.
        /// </summary>
        public InfoFidelityObj GetCVSituazCard(Card obj)
        {
            // With a sale value of 0, ScontoNuovo equals ScontoAttuale and the whole voucher
            // counts as usable.
            return ContoVirtuale(GetCapoFamiglia(obj), 0);
        }

        /// <summary>
        /// Configurazione fidelity (SYS_FIDELITY_CFG).
        /// </summary>
        public FidelityCfg GetFidelityCfg()
        {
            Dictionary<string, string> cfg = LeggiCfg();
            FidelityCfg obj = new FidelityCfg();
            // DURATA and DURATA_BUONI are cast to short and default to 0 when missing or not a
            // number.
            obj.Durata = (short)ValoreCfg(cfg, "DURATA", 0);
            obj.DurataBuoni = (short)ValoreCfg(cfg, "DURATA_BUONI", 0);
            obj.PuntiBenvenuto = ValoreCfg(cfg, "PUNTI_BENVENUTO", 0);
            // Flags are true only for the exact value "Y" after trimming; missing rows give false.
            obj.AccreditaPuntiBenvenuto = cfg.ContainsKey("ACCREDITA_PUNTI_BENVENUTO") && cfg["ACCREDITA_PUNTI_BENVENUTO"] == "Y";
            obj.DataAttivazioneCliente = cfg.ContainsKey("DATA_ATTIVAZIONE_CLIENTE") && cfg["DATA_ATTIVAZIONE_CLIENTE"] == "Y";
            DateTime data;
            // DATA_INIZIALE must be written as yyyy-MM-dd; any other form leaves DataIniziale
            // unset, so SommaSemestre applies no starting date.
            if (cfg.ContainsKey("DATA_INIZIALE") && DateTime.TryParseExact(cfg["DATA_INIZIALE"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out data))
            {
                obj.DataIniziale = data;
            }
            return obj;
        }

        #endregion

        #region buoni fidelity

        /// <summary>
        /// Buono fidelity manuale: un movimento di punti con un barcode (quello dato o "BF" + ID_LOCALE),
        /// valido per DURATA_BUONI giorni.
        /// </summary>
        public bool InsertBuonoManuale(ObjFidelity obj)
        {
            // Zero or negative points throw before anything is read or written.
            if (obj.Punti <= 0)
            {
                throw new Exception("Il buono fidelity manuale deve avere punti positivi");
            }
            CardBL cardBL = BLManager.GetInstance().GetBusinessManager<CardBL>();
            cardBL.SetDatabase(database);
            if (cardBL.GetCard(obj.NumCard) == null)
            {
                throw new Exception("La card " + obj.NumCard.ToString() + " non esiste");
            }
            // Empty type and cause get "M" and "MANUALE", and an unset date becomes now, before
            // the expiry is derived from it.
            if (string.IsNullOrEmpty(obj.TipoMov)) obj.TipoMov = "M";
            if (string.IsNullOrEmpty(obj.CauMov)) obj.CauMov = "MANUALE";
            if (obj.Data == DateTime.MinValue) obj.Data = DateTime.Now;
            short durata = GetFidelityCfg().DurataBuoni;
            // Expiry is the movement's date plus DURATA_BUONI days, for example 30 days after the
            // issue day; 0 or less stores NULL, which GetBuonoByBarcode treats as never expiring.
            object fineValidita = durata > 0 ? (object)obj.Data.Date.AddDays(durata) : DBNull.Value;

            // An empty barcode is stored as NULL first because the generated one needs the ID the
            // insert returns.
            long idLocale = ScriviMovimento(obj, string.IsNullOrEmpty(obj.Barcode) ? null : obj.Barcode, fineValidita);
            if (string.IsNullOrEmpty(obj.Barcode))
            {
                // The ID is padded to ten digits, so ID 42 gives "BF0000000042"; the later update
                // writes it onto the row just inserted.
                obj.Barcode = "BF" + idLocale.ToString("D10");
                string sql = "UPDATE PELBEVO_FIDELITY_MOV SET Barcode = @barcode WHERE ID = @id";
                using (DbCommand cmd = database.GetSqlStringCommand(sql))
                {
                    database.AddInParameter(cmd, "barcode", DbType.String, obj.Barcode);
                    database.AddInParameter(cmd, "id", DbType.Int32, (int)idLocale);
                    database.ExecuteNonQuery(cmd);
                }
            }
            return true;
        }

        /// <summary>
        /// Valore in euro del buono fidelity con quel barcode, se non è usato né scaduto.
        /// </summary>
        public decimal GetBuonoByBarcode(string barCode)
        {
            string sql = "SELECT Punti, Stato, FineValidita FROM PELBEVO_FIDELITY_MOV WHERE Barcode = @barcode";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "barcode", DbType.String, barCode);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    // Only the first row with the barcode is read; the checks below run in order:
                    // missing, then used, then expired.
                    if (!dr.Read())
                    {
                        throw new Exception("Il buono fidelity " + barCode + " non esiste");
                    }
                    if (DataUtils.ReadString(dr["Stato"]) == "U")
                    {
                        throw new Exception("Il buono fidelity " + barCode + " è già stato utilizzato");
                    }
                    // FineValidita is compared with today, so a voucher stays usable through its
                    // last day.
                    if (dr["FineValidita"] != DBNull.Value && (DateTime)dr["FineValidita"] < DateTime.Today)
                    {
                        throw new Exception("Il buono fidelity " + barCode + " è scaduto");
                    }
                    // The points are returned as the euro value, one point per euro.
                    return DataUtils.ReadDecimal(dr["Punti"]);
                }
            }
        }

        /// <summary>
        /// Numero e punti totali dei buoni fidelity emessi con la vendita.
        /// </summary>
        public long[] GetBuoniEmessi(int idVendita)
        {
            string sql = "SELECT COUNT(*) AS Numero, ISNULL(SUM(Punti), 0) AS Punti FROM PELBEVO_FIDELITY_MOV WHERE idScontrino = @idvendita AND Barcode IS NOT NULL";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "idvendita", DbType.Int32, idVendita);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    dr.Read();
                    // The points total is truncated, not rounded, so 12.75 becomes 12.
                    return new long[] { Convert.ToInt64(dr["Numero"]), (long)Math.Truncate(DataUtils.ReadDecimal(dr["Punti"])) };
                }
            }
        }

        /// <summary>
        /// Buoni fidelity emessi con la vendita, con il loro valore in euro.
        /// </summary>
        public FidelityCardInfoFP[] GetBuoniEmessiByVendita(int idVendita)
        {
            List<FidelityCardInfoFP> buoni = new List<FidelityCardInfoFP>();
            string sql = @"SELECT ID_LOCALE, TipoMov, Punti, Barcode, FineValidita FROM PELBEVO_FIDELITY_MOV
                           WHERE idScontrino = @idvendita AND Barcode IS NOT NULL ORDER BY ID_LOCALE";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "idvendita", DbType.Int32, idVendita);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        FidelityCardInfoFP buono = new FidelityCardInfoFP();
                        buono.IdLocale = Convert.ToInt64(dr["ID_LOCALE"]);
                        buono.TipoMov = DataUtils.ReadString(dr["TipoMov"]);
                        buono.Punti = DataUtils.ReadDecimal(dr["Punti"]);
                        buono.Valore = buono.Punti;
                        buono.Barcode = DataUtils.ReadString(dr["Barcode"]);
                        // A NULL expiry is reported as the last possible date, meaning no expiry.
                        buono.FineValidita = dr["FineValidita"] == DBNull.Value ? DateTime.MaxValue.Date : (DateTime)dr["FineValidita"];
                        buoni.Add(buono);
                    }
                }
            }
            return buoni.ToArray();
        }

        /// <summary>
        /// Segna come stampato il buono fidelity.
        /// </summary>
        public void SetBuonoStampato(long idLocale)
        {
            string sql = "UPDATE PELBEVO_FIDELITY_MOV SET Stampato = 'Y' WHERE ID_LOCALE = @idlocale AND Barcode IS NOT NULL";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "idlocale", DbType.Int32, (int)idLocale);
                // No row updated means the ID is unknown or the movement has no barcode; both
                // throw.
                if (database.ExecuteNonQuery(cmd) == 0)
                {
                    throw new Exception("Il buono fidelity " + idLocale.ToString() + " non esiste");
                }
            }
        }

        #endregion

        #region personalizzazioni

        /// <summary>
        /// Punto di estensione per il livello del cliente: la base non ha personalizzazioni.
        /// </summary>
        public object CustomMethod1(int soaid, string dbName, AddOnType p2, object[] parametri)
        {
            // Every CustomMethod here throws NotSupportedException with the method name in the
            // message.
            throw new NotSupportedException(NessunaPersonalizzazione("CustomMethod1"));
        }

        public object CustomMethod2(int soaid, string dbName, AddOnType p2, object[] parametri)
        {
            throw new NotSupportedException(NessunaPersonalizzazione("CustomMethod2"));
        }

        public object CustomMethod3(int soaid, string dbName, AddOnType p2, object[] parametri)
        {
            throw new NotSupportedException(NessunaPersonalizzazione("CustomMethod3"));
        }

        public object CustomMethod4(int soaid, string dbName, AddOnType p2, object[] parametri)
        {
            throw new NotSupportedException(NessunaPersonalizzazione("CustomMethod4"));
        }

        private static string NessunaPersonalizzazione(string metodo)
        {
            return "Nessuna personalizzazione fidelity gestisce " + metodo;
        }

        #endregion

        #region supporto

        // I buoni fidelity letti alle righe della vendita non si possono più usare.
        private void SegnaBuoniUtilizzati(Vendita vendita)
        {
            string sql = "UPDATE PELBEVO_FIDELITY_MOV SET Stato = 'U', DataUtilizzo = @data WHERE Barcode = @barcode";
            foreach (RigaVendita riga in vendita.Righe)
            {
                // Only rows flagged "Y" that carry a barcode mark a voucher; the use date is the
                // sale date, not the time of writing.
                if (riga.BuonoFidelity == "Y" && !string.IsNullOrEmpty(riga.BarcodeFidelity))
                {
                    using (DbCommand cmd = database.GetSqlStringCommand(sql))
                    {
                        database.AddInParameter(cmd, "data", DbType.DateTime, vendita.DatSco);
                        database.AddInParameter(cmd, "barcode", DbType.String, riga.BarcodeFidelity);
                        database.ExecuteNonQuery(cmd);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a movement from the sale's date, card, register and ID; points, value and barcode
        /// are left to the caller.
        /// </summary>
        private ObjFidelity NuovoMovimento(Vendita vendita, string tipoMov, string cauMov)
        {
            ObjFidelity m = new ObjFidelity();
            m.TipoMov = tipoMov;
            m.CauMov = cauMov;
            m.Data = vendita.DatSco;
            m.Note = "";
            m.NumCard = vendita.CardRef.NumCard;
            m.NumCas = vendita.NumCas;
            m.IDScontrino = vendita.ID;
            return m;
        }

        // Scrive il movimento e restituisce il suo ID, che diventa anche ID_LOCALE.
        private long ScriviMovimento(ObjFidelity m, string barcode, object fineValidita)
        {
            // New rows start with Stato 'A' and Stampato 'N'; SCOPE_IDENTITY returns the ID of
            // this insert in the same batch.
            string sql = @"INSERT INTO PELBEVO_FIDELITY_MOV (NumCard, idScontrino, Data, Punti, Valore, TipoMov, CauMov, Note, NumCas, UID, Barcode, Stato, Stampato, FineValidita)
                           VALUES (@numcard, @idscontrino, @data, @punti, @valore, @tipomov, @caumov, @note, @numcas, @uid, @barcode, 'A', 'N', @finevalidita);
                           SELECT CAST(SCOPE_IDENTITY() AS int)";
            int id;
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "numcard", DbType.Int64, m.NumCard);
                database.AddInParameter(cmd, "idscontrino", DbType.Int32, m.IDScontrino);
                // An unset date becomes the current time.
                database.AddInParameter(cmd, "data", DbType.DateTime, m.Data == DateTime.MinValue ? DateTime.Now : m.Data);
                database.AddInParameter(cmd, "punti", DbType.Decimal, m.Punti);
                database.AddInParameter(cmd, "valore", DbType.Decimal, m.Valore);
                database.AddInParameter(cmd, "tipomov", DbType.String, m.TipoMov);
                database.AddInParameter(cmd, "caumov", DbType.String, m.CauMov);
                database.AddInParameter(cmd, "note", DbType.String, m.Note ?? "");
                database.AddInParameter(cmd, "numcas", DbType.Int32, m.NumCas);
                database.AddInParameter(cmd, "uid", DbType.String, (object)m.UID ?? DBNull.Value);
                database.AddInParameter(cmd, "barcode", DbType.String, (object)barcode ?? DBNull.Value);
                database.AddInParameter(cmd, "finevalidita", DbType.DateTime, fineValidita);
                id = Convert.ToInt32(database.ExecuteScalar(cmd));
            }
            // ID_LOCALE is set to the new ID in a second statement, so until it runs the row has
            // no ID_LOCALE of its own.
            sql = "UPDATE PELBEVO_FIDELITY_MOV SET ID_LOCALE = ID WHERE ID = @id";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, id);
                database.ExecuteNonQuery(cmd);
            }
            return id;
        }

        private InfoFidelityObj ContoVirtuale(long capofamiglia, decimal valoreVendita)
        {
            InfoFidelityObj info = new InfoFidelityObj();
            DateTime inizio, fine;
            LimitiSemestre(SemestreAccumulo.Corrente, out inizio, out fine);
            // The previous semester's percentage is a floor: both current and new discount take
            // the larger of it and the level reached now.
            decimal scontoPrec = GetScontoSemestrePrec(capofamiglia);

            // fine is the first day of the next semester, so one day less gives the last day of
            // the current one, for example 30 June.
            info.DataScadenza = fine.AddDays(-1);
            info.ValoreVendita = valoreVendita;
            info.ValoreAttuale = GetValoreRaggiunto(SemestreAccumulo.Corrente, capofamiglia);
            info.ScontoAttuale = Math.Max(GetPercentualeLivello(info.ValoreAttuale) ?? 0, scontoPrec);
            info.ScontoNuovo = Math.Max(GetPercentualeLivello(info.ValoreAttuale + valoreVendita) ?? 0, scontoPrec);
            info.ScontoProssimo = info.ScontoNuovo;
            // Levels are walked by rising threshold; the first one above the value after the sale
            // with a higher percentage becomes ScontoProssimo, otherwise it stays equal to
            // ScontoNuovo.
            foreach (KeyValuePair<decimal, decimal> livello in GetLivelli())
            {
                if (livello.Key > info.ValoreAttuale + valoreVendita && livello.Value > info.ScontoNuovo)
                {
                    info.ScontoProssimo = livello.Value;
                    break;
                }
            }
            info.ValBuono = GetBuonoApplicabile(capofamiglia, SemestreAccumulo.Corrente);
            // The usable amount is capped by the sale, for example a voucher of 30 on a sale of 20
            // gives 20 with 10 left; with no sale value the whole voucher is shown.
            info.ValoreMaxBuono = valoreVendita > 0 ? Math.Min(info.ValBuono, valoreVendita) : info.ValBuono;
            info.Residuo = info.ValBuono - info.ValoreMaxBuono;
            return info;
        }

        // Somma di una colonna dei movimenti della famiglia nel semestre (e non prima di DATA_INIZIALE).
        private decimal SommaSemestre(string colonna, SemestreAccumulo semestre, long capofamiglia)
        {
            DateTime inizio, fine;
            LimitiSemestre(semestre, out inizio, out fine);
            DateTime? dataIniziale = GetFidelityCfg().DataIniziale;
            // A DATA_INIZIALE later than the semester start moves the start forward, so movements
            // before it are ignored.
            if (dataIniziale.HasValue && dataIniziale.Value > inizio)
            {
                inizio = dataIniziale.Value;
            }
            // The window is half-open, from inizio included to fine excluded; the column name is
            // inserted into the text and is only ever "Valore" or "Punti" in the calls shown.
            string sql = "SELECT ISNULL(SUM(" + colonna + "), 0) FROM PELBEVO_FIDELITY_MOV WHERE " + FAMIGLIA + " AND Data >= @inizio AND Data < @fine";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "capofamiglia", DbType.Int64, capofamiglia);
                database.AddInParameter(cmd, "inizio", DbType.DateTime, inizio);
                database.AddInParameter(cmd, "fine", DbType.DateTime, fine);
                return DataUtils.ReadDecimal(database.ExecuteScalar(cmd));
            }
        }

        private static void LimitiSemestre(SemestreAccumulo semestre, out DateTime inizio, out DateTime fine)
        {
            DateTime oggi = DateTime.Today;
            // Months 1 to 6 start on 1 January, 7 to 12 on 1 July; for a day in March the window
            // is 1 January to 1 July, and Precedente moves it back to 1 July to 1 January.
            inizio = new DateTime(oggi.Year, oggi.Month <= 6 ? 1 : 7, 1);
            if (semestre == SemestreAccumulo.Precedente)
            {
                inizio = inizio.AddMonths(-6);
            }
            fine = inizio.AddMonths(6);
        }

        // Livelli della configurazione (soglia -> percentuale), per soglia crescente.
        private SortedList<decimal, decimal> GetLivelli()
        {
            SortedList<decimal, decimal> livelli = new SortedList<decimal, decimal>();
            foreach (KeyValuePair<string, string> riga in LeggiCfg())
            {
                if (!riga.Key.StartsWith("LIVELLO_", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string[] parti = riga.Value.Split(';');
                decimal soglia, percentuale;
                // A LIVELLO_ row must be exactly two invariant-culture numbers separated by ';',
                // for example "1000;10"; any other form throws, so a bad row stops every call that
                // needs levels.
                if (parti.Length != 2
                    || !decimal.TryParse(parti[0], NumberStyles.Number, CultureInfo.InvariantCulture, out soglia)
                    || !decimal.TryParse(parti[1], NumberStyles.Number, CultureInfo.InvariantCulture, out percentuale))
                {
                    throw new Exception("Livello fidelity " + riga.Key + " non valido: " + riga.Value);
                }
                // Two rows with the same threshold keep only the one read later.
                livelli[soglia] = percentuale;
            }
            return livelli;
        }

        // Percentuale del livello più alto la cui soglia è raggiunta dal valore; null se nessuno.
        private decimal? GetPercentualeLivello(decimal valore)
        {
            decimal? percentuale = null;
            foreach (KeyValuePair<decimal, decimal> livello in GetLivelli())
            {
                // Levels are ascending, so the last one whose threshold is reached wins; with
                // levels 500;5 and 1000;10 a value of 700 gives 5 and 300 gives null.
                if (livello.Key <= valore)
                {
                    percentuale = livello.Value;
                }
            }
            return percentuale;
        }

        private decimal GetCfgDecimal(string code, decimal predefinito)
        {
            return ValoreCfg(LeggiCfg(), code, predefinito);
        }

        private static decimal ValoreCfg(Dictionary<string, string> cfg, string code, decimal predefinito)
        {
            decimal valore;
            // A missing code or a value that does not parse gives the default.
            if (cfg.ContainsKey(code) && decimal.TryParse(cfg[code], NumberStyles.Number, CultureInfo.InvariantCulture, out valore))
            {
                return valore;
            }
            return predefinito;
        }

        private Dictionary<string, string> LeggiCfg()
        {
            // Codes are matched without regard to case, and the table is read again on every call.
            Dictionary<string, string> cfg = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, "SELECT Code, Valore FROM SYS_FIDELITY_CFG"))
            {
                while (dr.Read())
                {
                    // Values are trimmed, and a code that appears twice keeps the last value read.
                    cfg[DataUtils.ReadString(dr["Code"])] = DataUtils.ReadString(dr["Valore"]).Trim();
                }
            }
            return cfg;
        }

        #endregion
    }
}
