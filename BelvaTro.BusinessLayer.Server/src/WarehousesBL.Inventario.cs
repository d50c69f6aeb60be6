/*
 * Manages store inventory counts. WriteTestataInventario creates a header row. WriteInventario
 * then saves it repeatedly, upserting counted quantities per item and size, barcode readings and
 * imported readings inside one transaction. For each counted row it computes the book stock at the
 * inventory date from the 4S movement database and stores it as OnHandBefRett.
 * creaReportDifferenze compares that stock with the counted quantity, priced from a price list, in
 * a report batch keyed by a ticks value that GetRep_INVENTARIO reads back, while
 * GetGiacenzaDettaglio4S copies the same 4S movements line by line under a tick. The
 * CheckInventario methods are the existence tests that choose between UPDATE and INSERT.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Inventario del negozio: testate (PELBEVO_INVENTARIO_T), righe contate per articolo/taglia (_R), letture dei
    /// barcode (_D), importazioni (_IMP), giacenze alla data e report differenze (PELBEVO_Tmp_Rep_INVENTARIO per ticks).
    /// </summary>
    public partial class WarehousesBL
    {
        /// <summary>
        /// Testate inventario del magazzino del negozio (tabella "TESTATE").
        /// </summary>
        public virtual DataTable GetGestioneInventario(int SOAID)
        {
            // The warehouse is resolved from the store id, so only that warehouse's headers are
            // returned, in ID order.
            return LeggiTabella("SELECT * FROM PELBEVO_INVENTARIO_T WHERE whscode = @whscode ORDER BY ID", "TESTATE", "whscode", GetMagazzino(SOAID));
        }

        /// <summary>
        /// Scrive una nuova testata inventario (stato aperto, magazzino del negozio se non indicato) e ne restituisce l'ID.
        /// </summary>
        public int WriteTestataInventario(DataTable testata, int soaid, string azienda, AddOnType addonType)
        {
            this.ValidationErrors.Clear();
            // Without a header row nothing is written, and the method returns -1 with WHSINV01.
            if (testata == null || testata.Rows.Count == 0)
            {
                this.ValidationErrors.Add(new ValidationError("WHSINV01", "Testata inventario mancante"));
                return -1;
            }
            DataRow t = testata.Rows[0];
            object v;
            // A whscode in the header overrides the store's warehouse.
            string whscode = (v = Valore(t, "whscode")) != null ? v.ToString() : GetMagazzino(soaid);

            // The INSERT and SELECT @@IDENTITY run as one batch, so ExecuteScalar returns the ID
            // generated by this insert.
            string query = @"INSERT INTO PELBEVO_INVENTARIO_T (DataInv, DataChiusura, whscode, stato, Description, AllChecked, filtro, InvRepDiff)
                             VALUES (@DataInv, NULL, @whscode, @stato, @Description, @AllChecked, @filtro, @InvRepDiff)
                             SELECT @@IDENTITY AS ID";
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                // Defaults for a missing or DBNull column: today's date with the time stripped for
                // DataInv, 'O' for stato, empty Description, 'N' for AllChecked and InvRepDiff,
                // and NULL filtro; DataChiusura always starts as NULL.
                database.AddInParameter(cmd, "DataInv", DbType.DateTime, (v = Valore(t, "DataInv")) != null ? ((DateTime)v).Date : DateTime.Today);
                database.AddInParameter(cmd, "whscode", DbType.String, whscode);
                database.AddInParameter(cmd, "stato", DbType.String, (v = Valore(t, "stato")) != null ? v.ToString() : "O");
                database.AddInParameter(cmd, "Description", DbType.String, (v = Valore(t, "Description")) != null ? v.ToString() : "");
                database.AddInParameter(cmd, "AllChecked", DbType.String, (v = Valore(t, "AllChecked")) != null ? v.ToString() : "N");
                database.AddInParameter(cmd, "filtro", DbType.Binary, Valore(t, "filtro") ?? DBNull.Value);
                database.AddInParameter(cmd, "InvRepDiff", DbType.String, (v = Valore(t, "InvRepDiff")) != null ? v.ToString() : "N");
                // The identity value comes back as a decimal, and Convert.ToInt32 turns it into
                // the returned ID.
                return Convert.ToInt32(database.ExecuteScalar(cmd));
            }
        }

        /// <summary>
        /// Salva testata, righe contate, letture e importazioni dell'inventario in una transazione (aggiorna le righe
        /// esistenti, inserisce le nuove); la giacenza prima della rettifica è quella alla data inventario.
        /// </summary>
        public virtual bool WriteInventario(DataTable testata, DataTable righe_R, DataTable righe_D, DataTable imp, int SOAID, string azienda, AddOnType addonType)
        {
            this.ValidationErrors.Clear();
            // A missing header returns false without adding any validation error.
            if (testata == null || testata.Rows.Count == 0)
                return false;

            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    DataRow t = testata.Rows[0];
                    int idinv = Convert.ToInt32(t["ID"]);
                    // The header must already exist, as created by WriteTestataInventario;
                    // otherwise the transaction is rolled back and false is returned with
                    // WHSINV02.
                    if (CheckInventario_T(idinv).Rows.Count == 0)
                    {
                        this.ValidationErrors.Add(new ValidationError("WHSINV02", "Inventario " + idinv.ToString() + " non trovato"));
                        trans.Rollback();
                        return false;
                    }
                    object v;
                    // Every header field is overwritten, and a missing DataChiusura sets the
                    // column back to NULL, clearing any stored closing date.
                    using (DbCommand cmd = database.GetSqlStringCommand(@"UPDATE PELBEVO_INVENTARIO_T SET stato = @stato, Description = @Description, AllChecked = @AllChecked,
                                                                          DataChiusura = @DataChiusura, InvRepDiff = @InvRepDiff WHERE ID = @ID"))
                    {
                        database.AddInParameter(cmd, "ID", DbType.Int32, idinv);
                        database.AddInParameter(cmd, "stato", DbType.String, (v = Valore(t, "stato")) != null ? v.ToString() : "O");
                        database.AddInParameter(cmd, "Description", DbType.String, (v = Valore(t, "Description")) != null ? v.ToString() : "");
                        database.AddInParameter(cmd, "AllChecked", DbType.String, (v = Valore(t, "AllChecked")) != null ? v.ToString() : "N");
                        database.AddInParameter(cmd, "DataChiusura", DbType.DateTime, Valore(t, "DataChiusura") ?? DBNull.Value);
                        database.AddInParameter(cmd, "InvRepDiff", DbType.String, (v = Valore(t, "InvRepDiff")) != null ? v.ToString() : "N");
                        database.ExecuteNonQuery(cmd, trans);
                    }

                    // righe_R is iterated without a null check, so it is required, while righe_D
                    // and imp below are optional.
                    foreach (DataRow r in righe_R.Rows)
                    {
                        string itemcode = r["Itemcode"].ToString();
                        int indTag = Convert.ToInt32(r["IndTag"]);
                        string whscode = r["WhsCode"].ToString();
                        // The row's own DataInv wins; otherwise the header's DataInv is cast to
                        // DateTime, so the header must carry it as a date.
                        DateTime dataInv = (v = Valore(r, "DataInv")) != null ? (DateTime)v : (DateTime)t["DataInv"];
                        // The book stock is recomputed from 4S on every save, as of that date, and
                        // stored as OnHandBefRett, replacing the value written by earlier saves.
                        decimal giacenza = getInventoryForItem(itemcode, indTag, dataInv.ToString("yyyyMMdd"), whscode);
                        // The key is (IDInv, Itemcode, IndTag, whscode): an existing row is
                        // updated, otherwise one is inserted, so saving the same count twice does
                        // not duplicate it.
                        string stm = CheckInventario_R(idinv, itemcode, indTag, whscode).Rows.Count > 0
                            ? @"UPDATE PELBEVO_INVENTARIO_R SET DataInv = @DataInv, ItemName = @ItemName, ItmsGrpCod = @ItmsGrpCod, ItmsGrpNam = @ItmsGrpNam,
                                Rilevato = @Rilevato, OnHandBefRett = @OnHandBefRett, Contato = @Contato
                                WHERE IDInv = @IDInv AND Itemcode = @Itemcode AND IndTag = @IndTag AND whscode = @whscode"
                            : @"INSERT INTO PELBEVO_INVENTARIO_R (IDInv, DataInv, whscode, Itemcode, ItemName, ItmsGrpCod, ItmsGrpNam, IndTag, Rilevato, OnHandBefRett, Contato)
                                VALUES (@IDInv, @DataInv, @whscode, @Itemcode, @ItemName, @ItmsGrpCod, @ItmsGrpNam, @IndTag, @Rilevato, @OnHandBefRett, @Contato)";
                        using (DbCommand cmd = database.GetSqlStringCommand(stm))
                        {
                            database.AddInParameter(cmd, "IDInv", DbType.Int32, idinv);
                            database.AddInParameter(cmd, "DataInv", DbType.DateTime, dataInv);
                            database.AddInParameter(cmd, "whscode", DbType.String, whscode);
                            database.AddInParameter(cmd, "Itemcode", DbType.String, itemcode);
                            database.AddInParameter(cmd, "ItemName", DbType.String, Valore(r, "ItemName") ?? DBNull.Value);
                            database.AddInParameter(cmd, "ItmsGrpCod", DbType.Int32, Valore(r, "ItmsGrpCod") ?? DBNull.Value);
                            database.AddInParameter(cmd, "ItmsGrpNam", DbType.String, Valore(r, "ItmsGrpNam") ?? DBNull.Value);
                            database.AddInParameter(cmd, "IndTag", DbType.Int32, indTag);
                            // Rilevato is mandatory and must convert to decimal; Contato defaults
                            // to 'Y' for counted rows.
                            database.AddInParameter(cmd, "Rilevato", DbType.Decimal, Convert.ToDecimal(r["Rilevato"]));
                            database.AddInParameter(cmd, "OnHandBefRett", DbType.Decimal, giacenza);
                            database.AddInParameter(cmd, "Contato", DbType.String, Valore(r, "Contato") ?? "Y");
                            database.ExecuteNonQuery(cmd, trans);
                        }
                    }

                    if (righe_D != null)
                    {
                        foreach (DataRow r in righe_D.Rows)
                        {
                            string barcode = r["Barcode"].ToString(), wscd = r["WhsCode"].ToString(), oper = r["Operatore"].ToString(), ubic = r["Ubicazione"].ToString();
                            // Barcode readings are keyed by inventory, barcode, warehouse,
                            // operator and location; for an existing reading Rilevato is replaced,
                            // not added to.
                            string stm = CheckInventario_D(idinv, barcode, wscd, oper, ubic).Rows.Count > 0
                                ? "UPDATE PELBEVO_INVENTARIO_D SET Rilevato = @Rilevato WHERE IDInv = @IDInv AND Barcode = @Barcode AND Whscode = @Whscode AND Operatore = @Operatore AND Ubicazione = @Ubicazione"
                                : "INSERT INTO PELBEVO_INVENTARIO_D (IDInv, Barcode, Whscode, Operatore, Ubicazione, Rilevato) VALUES (@IDInv, @Barcode, @Whscode, @Operatore, @Ubicazione, @Rilevato)";
                            using (DbCommand cmd = database.GetSqlStringCommand(stm))
                            {
                                database.AddInParameter(cmd, "IDInv", DbType.Int32, idinv);
                                database.AddInParameter(cmd, "Barcode", DbType.String, barcode);
                                database.AddInParameter(cmd, "Whscode", DbType.String, wscd);
                                database.AddInParameter(cmd, "Operatore", DbType.String, oper);
                                database.AddInParameter(cmd, "Ubicazione", DbType.String, ubic);
                                database.AddInParameter(cmd, "Rilevato", DbType.Decimal, Convert.ToDecimal(r["Rilevato"]));
                                database.ExecuteNonQuery(cmd, trans);
                            }
                        }
                    }

                    if (imp != null)
                    {
                        foreach (DataRow r in imp.Rows)
                        {
                            int idimp = Convert.ToInt32(r["IdImp"]);
                            string barcode = r["Barcode"].ToString(), wscd = r["WhsCode"].ToString(), oper = r["Operatore"].ToString(), ubic = r["Ubicazione"].ToString();
                            // Imported readings add IdImp to the same key, so the same barcode and
                            // location can appear once per import.
                            bool esiste = CheckInventario_IMP(idinv, idimp, barcode, wscd, oper, ubic).Rows.Count > 0;
                            string stm = esiste
                                ? @"UPDATE PELBEVO_INVENTARIO_IMP SET DataImp = @DataImp, Rilevato = @Rilevato, Contato = @Contato, NonImp = @NonImp, Descrizione = @Descrizione
                                    WHERE IdImp = @IdImp AND IdInv = @IdInv AND Barcode = @Barcode AND Whscode = @Whscode AND Operatore = @Operatore AND Ubicazione = @Ubicazione"
                                : @"INSERT INTO PELBEVO_INVENTARIO_IMP (IdImp, IdInv, DataImp, Barcode, Whscode, Rilevato, Contato, Ubicazione, Operatore, NonImp, Descrizione)
                                    VALUES (@IdImp, @IdInv, @DataImp, @Barcode, @Whscode, @Rilevato, @Contato, @Ubicazione, @Operatore, @NonImp, @Descrizione)";
                            using (DbCommand cmd = database.GetSqlStringCommand(stm))
                            {
                                // the imported row keeps the number it came with (IdImp is not an identity), as the customer layer writes it
                                database.AddInParameter(cmd, "IdImp", DbType.Int32, idimp);
                                database.AddInParameter(cmd, "IdInv", DbType.Int32, idinv);
                                // Defaults: DataImp is the current time, Contato and NonImp are
                                // 'N', and Descrizione is empty.
                                database.AddInParameter(cmd, "DataImp", DbType.DateTime, Valore(r, "DataImp") ?? DateTime.Now);
                                database.AddInParameter(cmd, "Barcode", DbType.String, barcode);
                                database.AddInParameter(cmd, "Whscode", DbType.String, wscd);
                                database.AddInParameter(cmd, "Rilevato", DbType.Decimal, Convert.ToDecimal(r["Rilevato"]));
                                database.AddInParameter(cmd, "Contato", DbType.String, Valore(r, "Contato") ?? "N");
                                database.AddInParameter(cmd, "Ubicazione", DbType.String, ubic);
                                database.AddInParameter(cmd, "Operatore", DbType.String, oper);
                                database.AddInParameter(cmd, "NonImp", DbType.String, Valore(r, "NonImp") ?? "N");
                                database.AddInParameter(cmd, "Descrizione", DbType.String, Valore(r, "Descrizione") ?? "");
                                database.ExecuteNonQuery(cmd, trans);
                            }
                        }
                    }
                    // The commit comes only after the header and all three row sets are written,
                    // so a failure in any row leaves none of them saved.
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // On error the transaction is rolled back, the message is logged and the
                    // exception rethrown, so callers get an exception rather than false.
                    trans.Rollback();
                    Logger.Error("WarehousesBL --> WriteInventario: " + ex.Message);
                    throw;
                }
            }
        }

        public DataTable CheckInventario_T(int idinv)
        {
            // Callers use this and the checks below only as existence tests, looking at
            // Rows.Count.
            return LeggiTabella("SELECT * FROM PELBEVO_INVENTARIO_T WHERE ID = @ID", "INVENTARIO_T", "ID", idinv);
        }

        public DataTable CheckInventario_R(int idinv, string itemcode, int indTag, string whscode)
        {
            // Same key that WriteInventario uses to decide between UPDATE and INSERT on counted
            // rows; indTag is bound as Int32 through LeggiTabella's type mapping.
            return LeggiTabella("SELECT * FROM PELBEVO_INVENTARIO_R WHERE IDInv = @IDInv AND Itemcode = @Itemcode AND IndTag = @IndTag AND whscode = @whscode",
                "INVENTARIO_R", "IDInv", idinv, "Itemcode", itemcode, "IndTag", indTag, "whscode", whscode);
        }

        public DataTable CheckInventario_D(int idinv, string barcode, string wscd, string oper, string ubic)
        {
            return LeggiTabella("SELECT * FROM PELBEVO_INVENTARIO_D WHERE IDInv = @IDInv AND Barcode = @Barcode AND Whscode = @Whscode AND Operatore = @Operatore AND Ubicazione = @Ubicazione",
                "INVENTARIO_D", "IDInv", idinv, "Barcode", barcode, "Whscode", wscd, "Operatore", oper, "Ubicazione", ubic);
        }

        public DataTable CheckInventario_IMP(int idinv, int idimp, string barcode, string wscd, string oper, string ubic)
        {
            // IdImp is part of the key here, unlike the barcode-reading check above.
            return LeggiTabella("SELECT * FROM PELBEVO_INVENTARIO_IMP WHERE IdImp = @IdImp AND IdInv = @IdInv AND Barcode = @Barcode AND Whscode = @Whscode AND Operatore = @Operatore AND Ubicazione = @Ubicazione",
                "INVENTARIO_IMP", "IdImp", idimp, "IdInv", idinv, "Barcode", barcode, "Whscode", wscd, "Operatore", oper, "Ubicazione", ubic);
        }

        /// <summary>
        /// Filtro articoli dell'inventario (serializzato in PELBEVO_INVENTARIO_T.filtro).
        /// </summary>
        public Filtro DeserializzaFiltro(byte[] filtro)
        {
            // This delegates to the ArticoliBL instance from BLManager, so the accepted bytes are
            // whatever that class's DeserializzaFiltro reads.
            return BLManager.GetInstance().GetBusinessManager<ArticoliBL>().DeserializzaFiltro(filtro);
        }

        // Database 4S (movimenti di magazzino) della company: connessione MINEZO<catalogo>.
        private Database GetDatabase4S()
        {
            // The 4S database is chosen by the main database's catalog: catalog X uses the
            // connection string named MINEZO followed by X, which must exist in configuration, and
            // a new SqlDatabase is built on every call.
            string azienda = new SqlConnectionStringBuilder(this.database.ConnectionString).InitialCatalog;
            return new SqlDatabase(ConfigurationManager.ConnectionStrings["MINEZO" + azienda].ConnectionString);
        }

        /// <summary>
        /// Giacenza 4S dell'articolo nella taglia (Tg1..Tg30 = IndTag) e magazzino alla data (yyyyMMdd): somma con segno
        /// dei movimenti fino a quella data.
        /// </summary>
        public decimal getInventoryForItem(string itemcode, int indTag, string dtr, string whscode)
        {
            // Only sizes 1 to 30 have Tg columns; any other value returns 0 without querying,
            // which also keeps the concatenated column name within Tg1..Tg30.
            if (indTag < 1 || indTag > 30)
                return 0;
            Database db4s = GetDatabase4S();
            // Rows with segno '-' are subtracted and all others added, with a NULL size counted as
            // 0. Example: a movement of 5 and a '-' movement of 2 give 3. NOLOCK reads without
            // waiting on locks held by writers.
            string query = "SELECT SUM(CASE WHEN segno = '-' THEN -ISNULL(Tg" + indTag.ToString() + ", 0) ELSE ISNULL(Tg" + indTag.ToString() + @", 0) END)
                            FROM VS_MagCapMovB1 WITH (NOLOCK) WHERE Id_BarCode = @ItemCode AND Cd_MagCap = @magazzino AND DataDoc <= @data";
            using (DbCommand cmd = db4s.GetSqlStringCommand(query))
            {
                db4s.AddInParameter(cmd, "ItemCode", DbType.String, itemcode);
                db4s.AddInParameter(cmd, "magazzino", DbType.String, whscode);
                // dtr must be exactly yyyyMMdd or ParseExact throws FormatException; the bound
                // value is midnight of that day, and DataDoc <= @data compares against it.
                db4s.AddInParameter(cmd, "data", DbType.DateTime, DateTime.ParseExact(dtr, "yyyyMMdd", null));
                object giacenza = db4s.ExecuteScalar(cmd);
                // SUM over no rows gives NULL, which is returned as 0.
                return giacenza == null || giacenza == DBNull.Value ? 0 : Convert.ToDecimal(giacenza);
            }
        }

        /// <summary>
        /// Scrive in PELBEVO_TMPGIACDETERP, sotto il tick, i movimenti 4S degli articoli nel magazzino fino alla data
        /// inventario (una riga per taglia, quantità con segno): la loro somma è la giacenza alla data.
        /// </summary>
        public void GetGiacenzaDettaglio4S(string[] itemCodes, string sMag, long tICKS, string dataInv)
        {
            Database db4s = GetDatabase4S();
            DateTime data;
            // An empty dataInv means today; yyyyMMdd is tried first, then a general
            // DateTime.Parse, which throws on text it cannot read.
            if (string.IsNullOrEmpty(dataInv))
                data = DateTime.Today;
            else if (!DateTime.TryParseExact(dataInv, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out data))
                data = DateTime.Parse(dataInv);
            string query4s = @"SELECT * FROM VS_MagCapMovB1 WITH (NOLOCK) WHERE Id_BarCode = @ItemCode AND Cd_MagCap = @magazzino AND DataDoc <= @data";
            string insert = @"INSERT INTO PELBEVO_TMPGIACDETERP (Tick, ItemCode, TipoDoc, ObjType, Causale, Num_Doc, Data_reg, Magazzino, Indtag, Qta, Segno, PrezzoUni, Docentry)
                              VALUES (@Tick, @ItemCode, @TipoDoc, '0', @Causale, @Num_Doc, @Data_reg, @Magazzino, @Indtag, @Qta, @Segno, 0, 0)";
            // Each item's movements are read separately, and each insert below runs as its own
            // command without a transaction.
            foreach (string itemCode in itemCodes)
            {
                DataTable mov = new DataTable();
                using (DbCommand cmd = db4s.GetSqlStringCommand(query4s))
                {
                    db4s.AddInParameter(cmd, "ItemCode", DbType.String, itemCode);
                    db4s.AddInParameter(cmd, "magazzino", DbType.String, sMag);
                    db4s.AddInParameter(cmd, "data", DbType.DateTime, data);
                    using (IDataReader reader = db4s.ExecuteReader(cmd))
                    {
                        // All view columns are loaded, so the size columns and the optional ones
                        // can be probed by name.
                        mov.Load(reader);
                    }
                }
                foreach (DataRow m in mov.Rows)
                {
                    string segno = DataUtils.ReadString(m["segno"], false, true);
                    // Each movement row is split into one insert per size with a non-zero
                    // quantity; a missing size column counts as 0. Example: a '-' movement with
                    // Tg3 = 2 and Tg5 = 1 yields rows Indtag 3 / Qta -2 and Indtag 5 / Qta -1.
                    for (int tg = 1; tg <= 30; tg++)
                    {
                        string col = "Tg" + tg.ToString();
                        int qta = mov.Columns.Contains(col) ? DataUtils.ReadInt(m[col]) : 0;
                        if (qta == 0) continue;
                        using (DbCommand cmd = database.GetSqlStringCommand(insert))
                        {
                            database.AddInParameter(cmd, "Tick", DbType.Int64, tICKS);
                            database.AddInParameter(cmd, "ItemCode", DbType.String, itemCode);
                            // Document type, cause and number are optional view columns and are
                            // written as empty strings when absent; ObjType, PrezzoUni and
                            // Docentry are fixed at '0', 0 and 0 in the insert.
                            database.AddInParameter(cmd, "TipoDoc", DbType.String, mov.Columns.Contains("Cd_TipDoc") ? DataUtils.ReadString(m["Cd_TipDoc"], false, true) : "");
                            database.AddInParameter(cmd, "Causale", DbType.String, mov.Columns.Contains("DesCau") ? DataUtils.ReadString(m["DesCau"], false, true) : "");
                            database.AddInParameter(cmd, "Num_Doc", DbType.String, mov.Columns.Contains("NumDoc") ? DataUtils.ReadString(m["NumDoc"], false, true) : "");
                            // DataDoc is read with a plain indexer, so the view result must
                            // contain it.
                            database.AddInParameter(cmd, "Data_reg", DbType.DateTime, m["DataDoc"]);
                            database.AddInParameter(cmd, "Magazzino", DbType.String, sMag);
                            database.AddInParameter(cmd, "Indtag", DbType.Int32, tg);
                            // The stored quantity already carries the sign, and Segno is kept
                            // alongside it.
                            database.AddInParameter(cmd, "Qta", DbType.Int32, segno == "-" ? -qta : qta);
                            database.AddInParameter(cmd, "Segno", DbType.String, segno);
                            database.ExecuteNonQuery(cmd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Crea il report differenze dell'inventario (rilevato contro giacenza prima della rettifica, valorizzati al
        /// listino) e ne restituisce i ticks con cui rileggerlo.
        /// </summary>
        public virtual long creaReportDifferenze(int idinv, string listino, string dataInv, int SOAID, string azienda, AddOnType addonType, string SERBAR = "")
        {
            // DateTime.Now.Ticks labels this report's rows, and the same value must be passed to
            // GetRep_INVENTARIO to read them.
            long ticks = DateTime.Now.Ticks;
            // One report row per inventory row: Qty is the book stock and QtyInvnt the counted
            // quantity, and the differences are counted minus book, split into positive and
            // negative parts and priced at the list price, which is 0 through the LEFT JOIN when
            // the item has no price in that list. Example: book 10, counted 7 and price 20 give
            // QtyDiff -3, ListPriceDiff -60, QtyNegDiff 3, ListPriceNegDiff 60 and ListPriceInvnt
            // 140.
            string query = @"INSERT INTO PELBEVO_Tmp_Rep_INVENTARIO (entita, idinv, INDTAG, Qty, QtyInvnt, ListPriceInvnt, QtyDiff, ListPriceDiff, QtyPosDiff, ListPricePosDiff,
                                 QtyNegDiff, ListPriceNegDiff, LstPrice, ItemCode, ItemName, GrpArticolo, Magazzino, TICKS)
                             SELECT '(I) INVENTARIO', R.IDInv, R.IndTag, ISNULL(R.OnHandBefRett, 0), ISNULL(R.Rilevato, 0), ISNULL(R.Rilevato, 0) * ISNULL(P.Price, 0),
                                 ISNULL(R.Rilevato, 0) - ISNULL(R.OnHandBefRett, 0), (ISNULL(R.Rilevato, 0) - ISNULL(R.OnHandBefRett, 0)) * ISNULL(P.Price, 0),
                                 CASE WHEN ISNULL(R.Rilevato, 0) >= ISNULL(R.OnHandBefRett, 0) THEN ISNULL(R.Rilevato, 0) - ISNULL(R.OnHandBefRett, 0) ELSE 0 END,
                                 CASE WHEN ISNULL(R.Rilevato, 0) >= ISNULL(R.OnHandBefRett, 0) THEN (ISNULL(R.Rilevato, 0) - ISNULL(R.OnHandBefRett, 0)) * ISNULL(P.Price, 0) ELSE 0 END,
                                 CASE WHEN ISNULL(R.Rilevato, 0) < ISNULL(R.OnHandBefRett, 0) THEN ISNULL(R.OnHandBefRett, 0) - ISNULL(R.Rilevato, 0) ELSE 0 END,
                                 CASE WHEN ISNULL(R.Rilevato, 0) < ISNULL(R.OnHandBefRett, 0) THEN (ISNULL(R.OnHandBefRett, 0) - ISNULL(R.Rilevato, 0)) * ISNULL(P.Price, 0) ELSE 0 END,
                                 ISNULL(P.Price, 0), R.Itemcode, R.ItemName, R.ItmsGrpNam, R.whscode, @ticks
                             FROM PELBEVO_INVENTARIO_R R
                             LEFT OUTER JOIN ITM1 P ON P.ItemCode = R.Itemcode AND P.PriceList = @listino
                             WHERE R.IDInv = @idinv";
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(cmd, "ticks", DbType.Int64, ticks);
                // listino must be an integer string, or int.Parse throws before anything is
                // written.
                database.AddInParameter(cmd, "listino", DbType.Int32, int.Parse(listino));
                database.AddInParameter(cmd, "idinv", DbType.Int32, idinv);
                database.ExecuteNonQuery(cmd);
            }
            return ticks;
        }

        /// <summary>
        /// Righe del report differenze inventario scritte con i ticks indicati.
        /// </summary>
        public DataTable GetRep_INVENTARIO(int soaid, long ticks)
        {
            // Reads only the batch written under the given ticks, ordered by item and then by
            // size.
            return LeggiTabella("SELECT * FROM PELBEVO_Tmp_Rep_INVENTARIO WHERE TICKS = @ticks ORDER BY ItemCode, INDTAG", "REP_INVENTARIO", "ticks", ticks);
        }
    }
}
