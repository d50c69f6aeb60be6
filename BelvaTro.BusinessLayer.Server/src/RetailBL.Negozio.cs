/*
 * Covers shop-side requests of RetailBL: four overridable placeholder methods, advance payments on
 * suspended sales, goods taken on approval, promo vouchers, day closing, card visits and changing
 * a client's warehouse. Most writes are idempotent: on approval, promo voucher and day-closing
 * uploads look for an existing record first and return its ID instead of inserting again. Uploads
 * arrive as zipped DataSet or DataTable payloads and are read through DataUtils. Multi-row writes
 * use a transaction where shown. The warehouse change also writes to the separate BELVATRO_COMMON
 * database resolved from the Enterprise Library container.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Acconti sui sospesi, conti visione, buoni promo, chiusura giornata, passaggi e codice del negozio.
    /// </summary>
    public partial class RetailBL
    {
        #region Metodi personalizzabili

        /// <summary>
        /// All four CustomMethod entry points are virtual and do nothing in this class except throw
        /// NotSupportedException with the SOAID. A subclass must override the one it wants to
        /// serve.
        /// </summary>
        public virtual object CustomMethod1(int soaid, string dbName, AddOnType addOnType, object[] parametri)
        {
            throw new NotSupportedException("CustomMethod1: nessuna personalizzazione gestisce la richiesta (SOAID " + soaid.ToString() + ")");
        }

        public virtual object CustomMethod2(int soaid, string dbName, AddOnType addOnType, object[] parametri)
        {
            throw new NotSupportedException("CustomMethod2: nessuna personalizzazione gestisce la richiesta (SOAID " + soaid.ToString() + ")");
        }

        public virtual object CustomMethod3(int soaid, string dbName, AddOnType addOnType, object[] parametri)
        {
            throw new NotSupportedException("CustomMethod3: nessuna personalizzazione gestisce la richiesta (SOAID " + soaid.ToString() + ")");
        }

        public virtual object CustomMethod4(int soaid, string dbName, AddOnType addOnType, object[] parametri)
        {
            throw new NotSupportedException("CustomMethod4: nessuna personalizzazione gestisce la richiesta (SOAID " + soaid.ToString() + ")");
        }

        #endregion

        #region Acconti

        /// <summary>
        /// La riga di acconto (riga idriga della vendita idlocale del magazzino e della cassa) se non
        /// è ancora stata chiusa, altrimenti null.
        /// </summary>
        public RigaVendita GetAcconto(int idlocale, int idriga, string whscode, int cassa)
        {
            // An id of 0 from GetIdVendita is treated as no matching sale, and the result is null.
            int id = GetIdVendita(whscode, idlocale, cassa);
            if (id == 0)
            {
                return null;
            }
            Vendita vendita = GetVendita(id);
            // A null Rimborsato counts as still open. The result is null when the row is missing
            // or already refunded.
            return vendita.Righe.FirstOrDefault(r => r.ID_Riga == idriga && r.Rimborsato != "Y");
        }

        /// <summary>
        /// Chiude l'acconto: la riga diventa rimborsata con l'uid della vendita che lo ha usato.
        /// False se l'acconto non c'è o è già chiuso.
        /// </summary>
        public bool ChiudiAcconto(int idlocale, int idriga, string whscode, int cassa, string uid)
        {
            // ISNULL applies the same open rule in SQL. Because of the Rimborsato filter, a second
            // call for the same row updates nothing and returns false.
            string sql = @"UPDATE PELBEVO_VEN_R SET Rimborsato = 'Y', UID_RIMBORSO = @uid 
                           where ID_TESTATA = (Select ID from PELBEVO_VEN_T where CodMag = @codmag and ID_LOCALE = @idlocale and NUMCAS = @numcas) 
                           and ID_Riga = @idriga and isnull(Rimborsato, 'N') <> 'Y'";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                // new Guid throws for a string that is not a GUID, before any update runs.
                database.AddInParameter(cmd, "uid", DbType.Guid, new Guid(uid));
                database.AddInParameter(cmd, "codmag", DbType.String, whscode);
                database.AddInParameter(cmd, "idlocale", DbType.Int32, idlocale);
                database.AddInParameter(cmd, "numcas", DbType.Int32, cassa);
                database.AddInParameter(cmd, "idriga", DbType.Int32, idriga);
                return database.ExecuteNonQuery(cmd) > 0;
            }
        }

        #endregion

        #region Conto visione

        /// <summary>
        /// Registra un conto visione (TESTATA e RIGHE di ContoVisione / RigaContoVisione): la merce
        /// resta aperta (STATO 'A', AGGMAG -1) finché non si chiude. Torna l'ID locale, o un codice
        /// d'errore negativo (-1 dati mancanti).
        /// </summary>
        public int InsertContoVisione(int localID, byte[] dati, string dbName, AddOnType addOnType)
        {
            ValidationErrors.Clear();
            // A missing RIGHE table becomes an empty table, so a conto visione with only a header
            // is stored without rows.
            DataSet ds = DataUtils.GetDSFromZipBytes(dati);
            DataTable testata = ds.Tables["TESTATA"];
            DataTable righe = ds.Tables["RIGHE"] ?? new DataTable("RIGHE");
            if (testata == null || testata.Rows.Count == 0)
            {
                ValidationErrors.Add(new ValidationError("CVIS01", "Testata del conto visione " + localID.ToString() + " assente"));
                return -1;
            }
            DataRow t = testata.Rows[0];
            // Duplicate check on localID plus shop, outside the transaction. A resent upload
            // writes nothing and returns the same localID.
            using (DbCommand cmd = database.GetSqlStringCommand("Select count(*) from PELBEVO_CVIS_T where Id_locale = @id and CodMag = @codmag"))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, localID);
                database.AddInParameter(cmd, "codmag", DbType.String, Valore(t, "CodMag"));
                if (Convert.ToInt32(database.ExecuteScalar(cmd)) > 0)
                {
                    Logger.Warning("Conto visione " + localID.ToString() + " già registrato");
                    return localID;
                }
            }
            long numCard = 0;
            // The card number is read only when a CARD table has a first row with a non-null
            // NumCard. Otherwise 0 is stored.
            if (ds.Tables.Contains("CARD") && ds.Tables["CARD"].Rows.Count > 0 && Valore(ds.Tables["CARD"].Rows[0], "NumCard") != DBNull.Value)
            {
                numCard = Convert.ToInt64(ds.Tables["CARD"].Rows[0]["NumCard"]);
            }
            // Header and rows are written in one transaction, so a failing row leaves no header
            // behind.
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"INSERT INTO PELBEVO_CVIS_T (Id_locale, CodMag, NUMSCO, DatSco, NumCard, Cognome, Nome, NumCassa)
                                            VALUES (@id, @codmag, @numsco, @datsco, @numcard, @cognome, @nome, @numcassa)";
                        database.AddInParameter(cmd, "id", DbType.Int32, localID);
                        database.AddInParameter(cmd, "codmag", DbType.String, Valore(t, "CodMag"));
                        database.AddInParameter(cmd, "numsco", DbType.Int32, Valore(t, "NumSco"));
                        database.AddInParameter(cmd, "datsco", DbType.DateTime, Valore(t, "DatSco"));
                        database.AddInParameter(cmd, "numcard", DbType.Int64, numCard);
                        database.AddInParameter(cmd, "cognome", DbType.String, Valore(t, "Cognome"));
                        database.AddInParameter(cmd, "nome", DbType.String, Valore(t, "Nome"));
                        database.AddInParameter(cmd, "numcassa", DbType.Int32, Valore(t, "NumCas"));
                        database.ExecuteNonQuery(cmd, tran);
                    }
                    foreach (DataRow r in righe.Rows)
                    {
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            // Every row starts open (STATO 'A') with AGGMAG -1. CloseContoVisione
                            // later changes only rows still in state 'A'.
                            cmd.CommandText = @"INSERT INTO PELBEVO_CVIS_R (Id_Locale, Riga, CODMAG, ItemCode, INDTAG, Qta, UNITPRICE, AGGMAG, STATO)
                                                VALUES (@id, @riga, @codmag, @itemcode, @indtag, @qta, @unitprice, -1, 'A')";
                            database.AddInParameter(cmd, "id", DbType.Int32, localID);
                            database.AddInParameter(cmd, "riga", DbType.Int32, Valore(r, "ID_Riga"));
                            database.AddInParameter(cmd, "codmag", DbType.String, Valore(t, "CodMag"));
                            database.AddInParameter(cmd, "itemcode", DbType.String, Valore(r, "ItemCode"));
                            database.AddInParameter(cmd, "indtag", DbType.Int32, Valore(r, "IndTag"));
                            database.AddInParameter(cmd, "qta", DbType.Decimal, Valore(r, "Qta"));
                            database.AddInParameter(cmd, "unitprice", DbType.Decimal, Valore(r, "UnitPrice"));
                            database.ExecuteNonQuery(cmd, tran);
                        }
                    }
                    tran.Commit();
                }
                catch (Exception)
                {
                    tran.Rollback();
                    // Unlike the missing-header case, database errors are rethrown after the
                    // rollback rather than turned into a negative code.
                    throw;
                }
            }
            // The return value is the caller's own localID. No new ID is generated here.
            return localID;
        }

        /// <summary>
        /// Chiude il conto visione ID: le righe inviate prendono il loro stato (Stato della riga, 'C'
        /// se non indicato), senza righe si chiude tutto il conto visione. Errore se non c'è.
        /// </summary>
        public void CloseContoVisione(int iD, byte[] dati, string dbName, AddOnType addOnType)
        {
            ValidationErrors.Clear();
            DataSet ds = DataUtils.GetDSFromZipBytes(dati);
            DataTable testata = ds.Tables["TESTATA"];
            DataTable righe = ds.Tables["RIGHE"];
            // Without a header row the shop code is NULL. An "= NULL" comparison matches nothing
            // in SQL, so such a call always ends in CVIS02.
            object codMag = testata != null && testata.Rows.Count > 0 ? Valore(testata.Rows[0], "CodMag") : DBNull.Value;
            int aperte;
            using (DbCommand cmd = database.GetSqlStringCommand(
                "Select count(*) from PELBEVO_CVIS_R where Id_Locale = @id and CODMAG = @codmag and STATO = 'A'"))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, iD);
                database.AddInParameter(cmd, "codmag", DbType.String, codMag);
                // Only open rows are counted. A conto visione whose rows are all closed is
                // reported the same way as a missing one.
                aperte = Convert.ToInt32(database.ExecuteScalar(cmd));
            }
            if (aperte == 0)
            {
                ValidationErrors.Add(new ValidationError("CVIS02", "Conto visione " + iD.ToString() + " non trovato o già chiuso"));
                return;
            }
            List<DataRow> daChiudere = righe == null ? new List<DataRow>() : righe.Rows.Cast<DataRow>().ToList();
            string sql = "UPDATE PELBEVO_CVIS_R SET STATO = @stato where Id_Locale = @id and CODMAG = @codmag and STATO = 'A'";
            // With no rows sent, every open row of this conto visione is closed with 'C' in one
            // update.
            if (daChiudere.Count == 0)
            {
                using (DbCommand cmd = database.GetSqlStringCommand(sql))
                {
                    database.AddInParameter(cmd, "stato", DbType.String, "C");
                    database.AddInParameter(cmd, "id", DbType.Int32, iD);
                    database.AddInParameter(cmd, "codmag", DbType.String, codMag);
                    database.ExecuteNonQuery(cmd);
                }
                return;
            }
            foreach (DataRow r in daChiudere)
            {
                // Each row sent is matched on Riga as well. Rows already closed are skipped by the
                // STATO 'A' filter, so resending a row changes nothing.
                using (DbCommand cmd = database.GetSqlStringCommand(sql + " and Riga = @riga"))
                {
                    object stato = Valore(r, "Stato");
                    // A null, empty or 'A' Stato is written as 'C'. Any other value is stored as
                    // sent, which means the row stays open only if the value is 'A'.
                    database.AddInParameter(cmd, "stato", DbType.String, stato == DBNull.Value || (string)stato == "" || (string)stato == "A" ? "C" : stato);
                    database.AddInParameter(cmd, "id", DbType.Int32, iD);
                    database.AddInParameter(cmd, "codmag", DbType.String, codMag);
                    database.AddInParameter(cmd, "riga", DbType.Int32, Valore(r, "ID_Riga"));
                    database.ExecuteNonQuery(cmd);
                }
            }
        }

        #endregion

        #region Buoni promo

        /// <summary>
        /// Registra un buono promo emesso dalla cassa (tabella di BuonoPromozione); torna l'ID del
        /// buono. Lo stesso barcode non viene registrato due volte.
        /// </summary>
        public int InsertBuonoPromo(int localID, byte[] dati)
        {
            // The payload is a single table whose first record is mapped onto BuonoPromozione by
            // DataUtils.
            DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);
            BuonoPromozione buono = (BuonoPromozione)DataUtils.GetObjectFormDataTable(typeof(BuonoPromozione), dt);
            // The lookup uses a PromozioniBL bound to this instance's database, so the duplicate
            // check reads the same tables the insert writes.
            PromozioniBL promozioniBL = BLManager.GetInstance().GetBusinessManager<PromozioniBL>();
            promozioniBL.SetDatabase(database);
            // The barcode is the duplicate key: when it already exists the stored ID is returned
            // and nothing is written.
            BuonoPromozione esistente = promozioniBL.GetBuonoByBarcode(buono.BarCode);
            if (esistente != null)
            {
                Logger.Warning("Buono promo " + buono.BarCode + " già registrato con ID " + esistente.ID.ToString());
                return esistente.ID;
            }
            // ID_PROMO is the highest PROMOZIONE.ID with the sent code, or NULL when no promotion
            // has it. SCOPE_IDENTITY returns the identity created by this insert, which
            // ExecuteScalar reads back as the new ID.
            string sql = @"INSERT INTO PELBEVO_PROMO_BUONI (ID_PROMO, BarCode, Importo, DataEmissione, Id_locale_Emissione, Mag_Emissione,
                               UtilizzabileDa, UtilizzabileA, NumCard, Stato, CodPromo, ItemCodeUtilizzoBuono, ValMinimoScontrApplicazione,
                               ApplicaSoloSuArtNonPromo, TipoPromo)
                           VALUES ((Select max(ID) from PROMOZIONE where Codice = @codpromo), @barcode, @importo, @dataemissione, @idlocale, @magemissione,
                               @utilizzabileda, @utilizzabilea, @numcard, @stato, @codpromo, @itemcode, @valminimo, @solononpromo, @tipopromo)
                           SELECT SCOPE_IDENTITY() AS ID";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "codpromo", DbType.String, buono.CodPromo);
                database.AddInParameter(cmd, "barcode", DbType.String, buono.BarCode);
                database.AddInParameter(cmd, "importo", DbType.Decimal, buono.Importo);
                database.AddInParameter(cmd, "dataemissione", DbType.DateTime, DataSql(buono.DataEmissione));
                database.AddInParameter(cmd, "idlocale", DbType.Int32, localID);
                database.AddInParameter(cmd, "magemissione", DbType.String, buono.Mag_Emissione);
                database.AddInParameter(cmd, "utilizzabileda", DbType.DateTime, DataSql(buono.UtilizzabileDa));
                database.AddInParameter(cmd, "utilizzabilea", DbType.DateTime, DataSql(buono.UtilizzabileA));
                database.AddInParameter(cmd, "numcard", DbType.Int64, buono.NumCard);
                // An empty status is stored as 'A', the state that GetBuoniUtilizzabiliByID treats
                // as active.
                database.AddInParameter(cmd, "stato", DbType.String, string.IsNullOrEmpty(buono.Stato) ? "A" : buono.Stato);
                database.AddInParameter(cmd, "itemcode", DbType.String, buono.ItemCodeUtilizzoBuono);
                database.AddInParameter(cmd, "valminimo", DbType.Decimal, buono.ValMinimoScontrApplicazione);
                // The bool is stored back as 'Y' or 'N', the values GetBuonoByBarcode reads.
                database.AddInParameter(cmd, "solononpromo", DbType.String, buono.ApplicaSoloSuArtNonPromo ? "Y" : "N");
                database.AddInParameter(cmd, "tipopromo", DbType.String, buono.TipoPromo);
                return Convert.ToInt32(database.ExecuteScalar(cmd));
            }
        }

        /// <summary>
        /// Dates earlier than DataUtils.MinimumSqlDate, such as an unset DateTime, are stored as
        /// NULL. The usability query then treats them as open bounds.
        /// </summary>
        private static object DataSql(DateTime data)
        {
            return data < DataUtils.MinimumSqlDate ? (object)DBNull.Value : data;
        }

        /// <summary>
        /// Registra le quote del buono promo di capienza id_T (tabella di BuonoPromozioneDetail),
        /// emesse dalla vendita locale localID.
        /// </summary>
        public bool InsertBuonoPromoDetail(int localID, int id_T, byte[] dati)
        {
            // Every row of the payload becomes one detail line of voucher id_T. An empty table
            // writes nothing and still returns true.
            DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);
            string sql = @"INSERT INTO PELBEVO_PROMO_BUONI_DETAIL (ID_T, ID_LOCALE, Importo, Id_locale_Emissione, ValMinimoScontrApplicazione, ApplicaSoloSuArtNonPromo)
                           VALUES (@idt, @idlocale, @importo, @idlocaleemissione, @valminimo, @solononpromo)";
            foreach (DataRow r in dt.Rows)
            {
                using (DbCommand cmd = database.GetSqlStringCommand(sql))
                {
                    database.AddInParameter(cmd, "idt", DbType.Int32, id_T);
                    database.AddInParameter(cmd, "idlocale", DbType.Int32, localID);
                    database.AddInParameter(cmd, "importo", DbType.Decimal, Valore(r, "Importo"));
                    database.AddInParameter(cmd, "idlocaleemissione", DbType.Int32, Valore(r, "Id_locale_Emissione"));
                    database.AddInParameter(cmd, "valminimo", DbType.Decimal, Valore(r, "ValMinimoScontrApplicazione"));
                    database.AddInParameter(cmd, "solononpromo", DbType.String, Valore(r, "ApplicaSoloSuArtNonPromo"));
                    database.ExecuteNonQuery(cmd);
                }
            }
            // True whenever no insert threw. The number of rows written is not checked.
            return true;
        }

        #endregion

        #region Chiusura giornata

        /// <summary>
        /// Registra la chiusura della giornata di una cassa (tabella PELBEVO_RETAIL_DAY e le tabelle
        /// figlie della chiusura) con RetailDayBL; torna l'ID della chiusura. La stessa chiusura (UID)
        /// inviata di nuovo torna l'ID già registrato.
        /// </summary>
        public long ChiusuraGiornata(long localID, byte[] dati)
        {
            ValidationErrors.Clear();
            // The header table is required. Without it the method throws instead of returning an
            // error code.
            DataSet ds = DataUtils.GetDSFromZipBytes(dati);
            DataTable testata = ds.Tables["PELBEVO_RETAIL_DAY"];
            if (testata == null || testata.Rows.Count == 0)
            {
                throw new Exception("Chiusura giornata " + localID.ToString() + " senza testata PELBEVO_RETAIL_DAY");
            }
            // Only the header is mapped here. The child tables are attached below before the whole
            // object is handed to RetailDayBL.
            RetailDay giornata = (RetailDay)DataUtils.GetObjectFormDataTable(typeof(RetailDay), testata);
            // The duplicate check runs only when the closing has a UID. new Guid throws if the UID
            // is not a GUID.
            if (!string.IsNullOrEmpty(giornata.UID))
            {
                using (DbCommand cmd = database.GetSqlStringCommand("Select max(ID_LOCALE) from PELBEVO_RETAIL_DAY where UID = @uid"))
                {
                    database.AddInParameter(cmd, "uid", DbType.Guid, new Guid(giornata.UID));
                    object id = database.ExecuteScalar(cmd);
                    if (id != null && id != DBNull.Value)
                    {
                        Logger.Warning("Chiusura giornata " + giornata.UID + " già registrata con ID " + id.ToString());
                        // A closing already stored under the same UID returns its ID_LOCALE and
                        // writes nothing.
                        return Convert.ToInt64(id);
                    }
                }
            }
            // Each child table is optional. A table that was not sent leaves the matching list on
            // RetailDay as it was after mapping.
            if (ds.Tables.Contains("PELBEVO_RETAIL_DAY_EXT"))
                giornata.Retail_Day_Ext = DataUtils.GetListFromDataTable<RetailDayExt>(ds.Tables["PELBEVO_RETAIL_DAY_EXT"]);
            if (ds.Tables.Contains("PELBEVO_RETAIL_DAY_DETAIL"))
                giornata.Retail_Day_Detail = DataUtils.GetListFromDataTable<RetailDay_Detail>(ds.Tables["PELBEVO_RETAIL_DAY_DETAIL"]);
            if (ds.Tables.Contains("PELBEVO_RETAIL_DAY_DETAIL_RT"))
                giornata.Retail_Day_Detail_RT = DataUtils.GetListFromDataTable<RetailDay_DetailRT>(ds.Tables["PELBEVO_RETAIL_DAY_DETAIL_RT"]);
            if (ds.Tables.Contains("PELBEVO_RETAIL_DAY_DETAIL_TIPO_RT"))
                giornata.Retail_Day_Detail_RT_Tipo = DataUtils.GetListFromDataTable<RetailDay_DetailRT_Tipo>(ds.Tables["PELBEVO_RETAIL_DAY_DETAIL_TIPO_RT"]);
            if (ds.Tables.Contains("PELBEVO_RETAIL_DAY_DOCTOTAL"))
                giornata.Retail_Day_DocTotal = DataUtils.GetListFromDataTable<RetailDay_DocTotal>(ds.Tables["PELBEVO_RETAIL_DAY_DOCTOTAL"]);
            if (ds.Tables.Contains("PELBEVO_RETAIL_DAY_INCASSI_VENDITE"))
                giornata.Retail_Day_IncassiVendite = DataUtils.GetListFromDataTable<RetailDay_IncassiVendite>(ds.Tables["PELBEVO_RETAIL_DAY_INCASSI_VENDITE"]);

            // RetailDayBL is bound to this instance's database before SetRetailDay writes the
            // header and its child tables.
            RetailDayBL retailDayBL = BLManager.GetInstance().GetBusinessManager<RetailDayBL>();
            retailDayBL.SetDatabase(database);
            int idChiusura = retailDayBL.SetRetailDay(giornata, "");
            // A negative result copies RetailDayBL's errors into this instance and throws with the
            // first error's text, or with a generic message when none was recorded.
            if (idChiusura < 0)
            {
                ValidationErrors.AddRange(retailDayBL.GetLastValidationErrors());
                throw new Exception(retailDayBL.GetLastValidationErrors().Count > 0
                    ? retailDayBL.GetLastValidationErrors()[0].ErrorDescription
                    : "Chiusura giornata " + localID.ToString() + " non registrata");
            }
            return idChiusura;
        }

        #endregion

        #region Card e negozio

        /// <summary>
        /// Registra il passaggio della card nel negozio (SYS_CLIENTI_NEGOZI, una riga per negozio).
        /// </summary>
        public bool InsertPassaggioNegozio(long numCard, string codMag)
        {
            // The IF NOT EXISTS guard keeps one row per card and shop pair, so repeated visits add
            // nothing. The method always returns true once no exception was thrown.
            string sql = @"IF NOT EXISTS (select * from SYS_CLIENTI_NEGOZI where [NumCard] = @NumCard and [CodMag] = @CodMag)
                             INSERT INTO [SYS_CLIENTI_NEGOZI] ([NumCard], [CodMag]) VALUES (@NumCard, @CodMag)";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "NumCard", DbType.Int64, numCard);
                database.AddInParameter(cmd, "CodMag", DbType.String, codMag);
                database.ExecuteNonQuery(cmd);
            }
            return true;
        }

        /// <summary>
        /// True se nel mese corrente la card ha già avuto lo sconto compleanno: una riga di una sua
        /// vendita con una promozione di tipo COMPLEANNO.
        /// </summary>
        public bool IsScontoCompleannoApplicato(long numcard)
        {
            // Counts sale rows, not sales. Any row of the card's sales in the month that carries a
            // COMPLEANNO promotion makes the result true.
            string sql = @"Select count(*) from PELBEVO_VEN_T t 
                           join PELBEVO_VEN_R r on r.ID_TESTATA = t.ID 
                           join PROMOZIONE p on p.Codice = r.CODPROMO 
                           where t.NUMCARD = @numcard and p.TipoPromo = 'COMPLEANNO' 
                           and t.DATSCO >= @inizio and t.DATSCO < @fine";
            // The window runs from the first day of the current month up to the first day of the
            // next month, end excluded. A call on day 15 covers day 1 to the last day of the same
            // month.
            DateTime inizio = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "numcard", DbType.Int64, numcard);
                database.AddInParameter(cmd, "inizio", DbType.DateTime, inizio);
                database.AddInParameter(cmd, "fine", DbType.DateTime, inizio.AddMonths(1));
                return Convert.ToInt32(database.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// Cambia il codice del negozio del client: il magazzino newcode (che deve esistere
        /// nell'azienda) diventa il suo nel database comune; torna il codice precedente, "-1" con
        /// l'errore se non si può.
        /// </summary>
        public string WhsChange(string newcode, int soaid)
        {
            ValidationErrors.Clear();
            // The warehouse must exist in OWHS of this instance's database before anything
            // changes.
            using (DbCommand cmd = database.GetSqlStringCommand("Select count(*) from OWHS where WhsCode = @whscode"))
            {
                database.AddInParameter(cmd, "whscode", DbType.String, newcode);
                if (Convert.ToInt32(database.ExecuteScalar(cmd)) == 0)
                {
                    ValidationErrors.Add(new ValidationError("WHSCHG01", "Il magazzino " + newcode + " non esiste"));
                    return "-1";
                }
            }
            // A null from GetWarehouseExt is taken to mean the SOAID is unknown. Otherwise the
            // value is the warehouse code returned to the caller.
            string vecchio = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>().GetWarehouseExt(soaid);
            if (vecchio == null)
            {
                ValidationErrors.Add(new ValidationError("WHSCHG02", "Client " + soaid.ToString() + " non trovato"));
                return "-1";
            }
            // The new code is written to PELBEVO_SYNC_T in the BELVATRO_COMMON database from the
            // Enterprise Library container, not in this instance's database. The number of rows
            // updated is not checked.
            Database coreDatabase = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
            using (DbCommand cmd = coreDatabase.GetSqlStringCommand("Update PELBEVO_SYNC_T set Magazzino = @whscode where SOA_ID = @soaid"))
            {
                coreDatabase.AddInParameter(cmd, "whscode", DbType.String, newcode);
                coreDatabase.AddInParameter(cmd, "soaid", DbType.Int32, soaid);
                coreDatabase.ExecuteNonQuery(cmd);
            }
            // The change is logged with the old and new code, and the old code is returned as the
            // success value.
            Logger.Log("Client " + soaid.ToString() + ": magazzino " + vecchio + " -> " + newcode);
            return vecchio;
        }

        #endregion
    }
}
