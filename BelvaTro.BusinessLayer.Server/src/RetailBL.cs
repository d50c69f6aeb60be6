using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Vendite del server: registrazione di scontrini, bollette e fatture inviati dalle casse (DataSet
    /// zippati di VenditeBL: TESTATA, RIGHE, PAGAMENTI), modifica di una vendita e del suo stato di
    /// pagamento, stato di contabilizzazione, lettura delle vendite.
    /// </summary>
    public partial class RetailBL : BaseBL
    {
        #region Colonne di PELBEVO_VEN_T / _R / _P e i nomi con cui arrivano dalla cassa

        // colonna del database, poi i nomi possibili nella tabella inviata (proprietà di Vendita)
        private static readonly string[][] colonneTestata = new string[][] {
            new[] { "ABBUONO" }, new[] { "Address" }, new[] { "Address2" }, new[] { "CASSAOFF", "CassaScollegata" },
            new[] { "CASSCODE" }, new[] { "CASSNAME" }, new[] { "CCCircuito", "PosAcqid" }, new[] { "CodMag" },
            new[] { "CODPAG" }, new[] { "CODVET" }, new[] { "COFI" }, new[] { "COFILOTSC" }, new[] { "Cognome" },
            new[] { "DATSCO" }, new[] { "DatScoReso" }, new[] { "DOCCUR" }, new[] { "ECRCOD" }, new[] { "ECRDESC" },
            new[] { "ID_STORNATO" }, new[] { "IMPBUONI" }, new[] { "IMPSCMERCE" }, new[] { "MatricolaRt" },
            new[] { "MatricolaRtScoReso" }, new[] { "Nome" }, new[] { "NOTE" }, new[] { "NUMCAS" },
            new[] { "NUMCASFATT" }, new[] { "Numfat" }, new[] { "NUMNCRE" }, new[] { "NUMRIC" }, new[] { "NUMSCO" },
            new[] { "NumScoReso" }, new[] { "OPNUM", "PosOpn" }, new[] { "ORASCO" }, new[] { "POSPAM", "PosPAN" },
            new[] { "POSTID", "PosTid" }, new[] { "RtType" }, new[] { "SCONTO1" }, new[] { "SCONTO2" },
            new[] { "SERFAT" }, new[] { "SERFATNAME" }, new[] { "SignatureCode" }, new[] { "STAN", "PosSTAN" },
            new[] { "STARIC" }, new[] { "STATO" }, new[] { "TipoCard", "PosCardId" }, new[] { "TOTPAG" },
            new[] { "TOTQTA" }, new[] { "TOTRESI" }, new[] { "TOTSCO" }, new[] { "U_FIDELITY", "CodFidelity" },
            new[] { "ZnumSco" }, new[] { "ZNumScoReso" } };

        /// <summary>
        /// Each entry puts the PELBEVO_VEN_R column first, which is also the SQL parameter name,
        /// and then any other name the sent table may use. AggiungiColonne takes the first name it
        /// finds, so a table with only IdLocaleSospeso still fills IDSOSPESO. Columns the till does
        /// not send are left out of the INSERT.
        /// </summary>
        private static readonly string[][] colonneRighe = new string[][] {
            new[] { "abbriga" }, new[] { "ARTICOLO_ORIGINALE", "ArticoloOriginale" }, new[] { "BARCODE" },
            new[] { "BARCODEFIDELITY" }, new[] { "BARCODEPROMO" }, new[] { "BASEID" }, new[] { "BASELINEDSC" },
            new[] { "BASELINEPRICE" }, new[] { "BASETYPE" }, new[] { "BATCHNUM" }, new[] { "BUONOFIDELITY" },
            new[] { "CAMDIV" }, new[] { "CAUSALE" }, new[] { "CODBRUCIATURA" }, new[] { "CODIVA" }, new[] { "CODMAG" },
            new[] { "CODPROMO" }, new[] { "CODSVE" }, new[] { "CODTAG" }, new[] { "CODTAGOPE" }, new[] { "Datsco" },
            new[] { "DOCCUR" }, new[] { "DocEntryOrd" }, new[] { "IDCLUSTER" }, new[] { "IDINTERCRESO" },
            new[] { "IDPREMIO" }, new[] { "IDSOSPESO", "IdLocaleSospeso" }, new[] { "ID_LOCALE" }, new[] { "ID_Riga" },
            new[] { "IMPSCONTO" }, new[] { "INDTAG" }, new[] { "INMPRICE" }, new[] { "ItemCode" }, new[] { "ITEMNAME" },
            new[] { "LSTPRZ" }, new[] { "NETRIGA" }, new[] { "NETRIGANOSCOTES" }, new[] { "NOTE" }, new[] { "NUMCAS" },
            new[] { "NUMCASRESO" }, new[] { "NUMSCORESO" }, new[] { "ObjTypeOrd" }, new[] { "PRCIVA" },
            new[] { "PREZZONETTO" }, new[] { "PRZLST" }, new[] { "Qta" }, new[] { "REPARTO" }, new[] { "Rimborsato" },
            new[] { "SCO1LST" }, new[] { "SCO2LST" }, new[] { "SCOAPP1" }, new[] { "SCOAPP2" }, new[] { "SCODSVE" },
            new[] { "SCONTOMERCE" }, new[] { "SCORIG1" }, new[] { "SCORIG2" }, new[] { "SCORIG3" }, new[] { "SCORIG4" },
            new[] { "SCOTES1" }, new[] { "SCOTES2" }, new[] { "SERIALE" }, new[] { "SLPCODE" }, new[] { "SLPNAME" },
            new[] { "TIPOCLUSTERPROMO" }, new[] { "UNITPRICE" }, new[] { "UNITPRICEAFTDSC" }, new[] { "VALRIGA" } };

        /// <summary>
        /// Payment column map, used both for till tables and for the one-row tables that
        /// UpdateVendita builds from Pagamento objects. For those tables the aliases matter, for
        /// example PosSTAN is written to STAN and PosOpn to OPNUM.
        /// </summary>
        private static readonly string[][] colonnePagamenti = new string[][] {
            new[] { "CAMDIV" }, new[] { "CCCircuito", "PosAcqid" }, new[] { "CODDIV" }, new[] { "CODMAG" },
            new[] { "CODPAG" }, new[] { "ID_LOCALE" }, new[] { "ID_RIGA" }, new[] { "IMPDIV" }, new[] { "IMPORTO" },
            new[] { "NUMCAS" }, new[] { "NUMSCO" }, new[] { "NUMTICKET" }, new[] { "OPNUM", "PosOpn" },
            new[] { "POSPAM", "PosPAN" }, new[] { "POSTID", "PosTid" }, new[] { "STAN", "PosSTAN" },
            new[] { "TipoCard", "PosCardId" } };

        #endregion

        #region Registrazione vendite

        /// <summary>
        /// Registra uno scontrino; torna l'ID della vendita sul server.
        /// </summary>
        public int InsertScontrino(int localID, byte[] dati)
        {
            // Takes the same path as InsertBolletta and InsertFattura. The ID returned may belong
            // to an earlier copy of the same sale, because SyncSco does not write a sale twice.
            return RegistraVendita(localID, dati);
        }

        /// <summary>
        /// Registra una bolletta; torna l'ID della vendita sul server.
        /// </summary>
        public int InsertBolletta(int localID, byte[] dati)
        {
            return RegistraVendita(localID, dati);
        }

        /// <summary>
        /// Registra una fattura: la vendita e la numerazione della fattura (PELBEVO_VEN_F, tipo 'F').
        /// </summary>
        public int InsertFattura(int localID, byte[] dati)
        {
            // RegistraVendita either returns a server ID or throws, so the guard only protects
            // against a non-positive identity.
            int id = RegistraVendita(localID, dati);
            if (id > 0)
            {
                // Writes one invoice-number row per store, till and invoice number. The till is
                // NUMCASFATT when it is set, otherwise NUMCAS: NUMCAS 3 with NUMCASFATT 0 gives
                // till 3, and NUMCASFATT 5 gives till 5. Numfat goes into both ID_LOCALE and
                // NUMFAT. Nothing is written when Numfat is null or 0, and nothing is written when
                // the row already exists, so sending the same invoice again does not duplicate it.
                string sql = @"INSERT INTO PELBEVO_VEN_F (codmag, NUMCAS, ID_LOCALE, tipo, NUMFAT, DATFAT)
                               Select t.CodMag, case when isnull(t.NUMCASFATT, 0) = 0 then t.NUMCAS else t.NUMCASFATT end, t.Numfat, 'F', t.Numfat, t.DATSCO
                               from PELBEVO_VEN_T t 
                               where t.ID = @id and isnull(t.Numfat, 0) > 0 
                               and not exists (Select 1 from PELBEVO_VEN_F f where f.codmag = t.CodMag and f.ID_LOCALE = t.Numfat and f.tipo = 'F'
                                               and f.NUMCAS = case when isnull(t.NUMCASFATT, 0) = 0 then t.NUMCAS else t.NUMCASFATT end)";
                // Runs on its own command outside the sale transaction. If this insert fails, the
                // sale stays registered and the exception reaches the caller.
                using (DbCommand cmd = database.GetSqlStringCommand(sql))
                {
                    database.AddInParameter(cmd, "id", DbType.Int32, id);
                    database.ExecuteNonQuery(cmd);
                }
            }
            return id;
        }

        /// <summary>
        /// Apre il DataSet zippato della cassa e lo passa a SyncSco.
        /// </summary>
        private int RegistraVendita(int localID, byte[] dati)
        {
            // Clears the errors of the previous call, so a caller reading ValidationErrors sees
            // only this sale's errors.
            ValidationErrors.Clear();
            DataSet ds = DataUtils.GetDSFromZipBytes(dati);
            DataTable testata = ds.Tables["TESTATA"];
            // Only the first header row is used later. An empty or missing header stops the sale
            // before anything is written.
            if (testata == null || testata.Rows.Count == 0)
            {
                throw new Exception("Testata della vendita " + localID.ToString() + " assente");
            }
            // il numero locale della vendita va nella testata quando la cassa non lo ha messo
            if (!testata.Columns.Contains("ID_Locale"))
            {
                // The column is added only when it is missing. An ID_Locale column that exists but
                // holds DBNull stays as it is, and then Convert.ToInt32 in SyncSco throws.
                testata.Columns.Add("ID_Locale", typeof(int));
                testata.Rows[0]["ID_Locale"] = localID;
            }
            // Missing tables become empty ones, so a sale with no lines or payments still writes
            // its header and the loops in SyncSco simply run zero times.
            DataTable righe = ds.Tables["RIGHE"] ?? new DataTable("RIGHE");
            DataTable pagamenti = ds.Tables["PAGAMENTI"] ?? new DataTable("PAGAMENTI");
            DataTable rate = ds.Tables["RATE"] ?? new DataTable("RATE");
            return SyncSco(testata, righe, pagamenti, rate, ds);
        }

        /// <summary>
        /// Keeps the whole DataSet available to derived classes. This base version drops it and the
        /// RATE table, and the four-table overload reads the CARD table through testata.DataSet
        /// instead.
        /// </summary>
        protected virtual int SyncSco(DataTable testata, DataTable righe, DataTable pagamenti, DataTable rate, DataSet dati)
        {
            return SyncSco(testata, righe, pagamenti, rate);
        }

        /// <summary>
        /// Scrive testata, righe e pagamenti di una vendita in una transazione e torna l'ID della
        /// vendita. La stessa vendita (magazzino, cassa, ID locale) inviata di nuovo non viene scritta
        /// due volte: torna l'ID già registrato. Se la vendita ha una card con fidelity attiva ne
        /// scrive i movimenti punti.
        /// </summary>
        protected virtual int SyncSco(DataTable testata, DataTable righe, DataTable pagamenti, DataTable rate)
        {
            // The sale is keyed on store, till and local ID, and these are read from the first
            // header row only.
            DataRow t = testata.Rows[0];
            string codMag = Valore(t, "CodMag") as string;
            // A missing or null NUMCAS becomes 0, and that value is used both for the duplicate
            // check and as the stored till number.
            int numCas = Convert.ToInt32(Valore(t, "NUMCAS") == DBNull.Value ? 0 : Valore(t, "NUMCAS"));
            int idLocale = Convert.ToInt32(Valore(t, "ID_LOCALE"));

            // Done before opening the transaction. Two identical sends that run at the same moment
            // are not serialized by this check.
            int idEsistente = GetIdVendita(codMag, idLocale, numCas);
            if (idEsistente > 0)
            {
                Logger.Warning("Vendita " + idLocale.ToString() + " del magazzino " + codMag + " cassa " + numCas.ToString()
                    + " già registrata con ID " + idEsistente.ToString());
                // A resent sale writes nothing and does not rerun the fidelity step; the caller
                // just receives the original ID.
                return idEsistente;
            }

            // The card number comes from the header's NumCard when that is present, otherwise from
            // the first row of a CARD table, otherwise it is 0.
            long numCard = 0;
            if (Valore(t, "NumCard") != DBNull.Value)
            {
                numCard = Convert.ToInt64(Valore(t, "NumCard"));
            }
            else if (testata.DataSet != null && testata.DataSet.Tables.Contains("CARD") && testata.DataSet.Tables["CARD"].Rows.Count > 0)
            {
                object nc = Valore(testata.DataSet.Tables["CARD"].Rows[0], "NumCard");
                numCard = nc == DBNull.Value ? 0 : Convert.ToInt64(nc);
            }

            int idVendita;
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                // Header, lines and payments commit together or not at all, so a half-written sale
                // never becomes visible.
                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        // The fixed columns are listed first. AggiungiColonne skips any map entry
                        // already in the list, so the computed ID_LOCALE and the generated UID win
                        // over values sent in the table.
                        List<string> colonne = new List<string> { "ID_LOCALE", "NUMCARD", "UID" };
                        database.AddInParameter(cmd, "ID_LOCALE", DbType.Int32, idLocale);
                        database.AddInParameter(cmd, "NUMCARD", DbType.Int64, numCard);
                        object uid = Valore(t, "UID");
                        // A missing or empty UID gets a fresh Guid; otherwise the text is parsed,
                        // and a malformed string throws and rolls the sale back.
                        database.AddInParameter(cmd, "UID", DbType.Guid, uid == DBNull.Value || (string)uid == "" ? Guid.NewGuid() : new Guid((string)uid));
                        AggiungiColonne(cmd, t, colonneTestata, colonne, "ID_LOCALE");
                        // Column names are bracketed and the parameters share their names. For
                        // example, the list {ID_LOCALE, NUMCARD, UID, ABBUONO} gives "INSERT INTO
                        // PELBEVO_VEN_T ([ID_LOCALE], [NUMCARD], [UID], [ABBUONO]) VALUES
                        // (@ID_LOCALE, @NUMCARD, @UID, @ABBUONO)". SCOPE_IDENTITY in the same
                        // batch then returns the new ID.
                        cmd.CommandText = "INSERT INTO PELBEVO_VEN_T (" + string.Join(", ", colonne.Select(c => "[" + c + "]"))
                            + ") VALUES (" + string.Join(", ", colonne.Select(c => "@" + c)) + ") SELECT SCOPE_IDENTITY() AS ID";
                        // The new header ID becomes ID_TESTATA of every line and payment below.
                        idVendita = Convert.ToInt32(database.ExecuteScalar(cmd, tran));
                    }

                    foreach (DataRow r in righe.Rows)
                    {
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            // ID_TESTATA, AGGMAG, TipRiga and UID_RIMBORSO are always set here and
                            // are never taken from the map.
                            List<string> colonne = new List<string> { "ID_TESTATA", "AGGMAG", "TipRiga", "UID_RIMBORSO" };
                            database.AddInParameter(cmd, "ID_TESTATA", DbType.Int32, idVendita);
                            // riga non ancora contabilizzata
                            database.AddInParameter(cmd, "AGGMAG", DbType.Int32, -1);
                            // Turns the sent line type into its one-letter code. An unknown type
                            // throws here, which rolls back the whole sale.
                            database.AddInParameter(cmd, "TipRiga", DbType.String, GetCodiceTipoRiga(Valore(r, "TipRiga")));
                            object uidRimborso = Valore(r, "UID_RIMBORSO");
                            // An empty or missing refund UID is stored as NULL rather than as an
                            // empty Guid.
                            database.AddInParameter(cmd, "UID_RIMBORSO", DbType.Guid,
                                uidRimborso == DBNull.Value || uidRimborso.ToString() == "" ? (object)DBNull.Value : new Guid(uidRimborso.ToString()));
                            AggiungiColonne(cmd, r, colonneRighe, colonne, null);
                            cmd.CommandText = "INSERT INTO PELBEVO_VEN_R (" + string.Join(", ", colonne.Select(c => "[" + c + "]"))
                                + ") VALUES (" + string.Join(", ", colonne.Select(c => "@" + c)) + ")";
                            database.ExecuteNonQuery(cmd, tran);
                        }
                    }

                    // Each payment row gets its own INSERT with only the columns the till sent,
                    // tied to the new header through ID_Testata.
                    foreach (DataRow p in pagamenti.Rows)
                    {
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            List<string> colonne = new List<string> { "ID_Testata" };
                            database.AddInParameter(cmd, "ID_Testata", DbType.Int32, idVendita);
                            AggiungiColonne(cmd, p, colonnePagamenti, colonne, null);
                            cmd.CommandText = "INSERT INTO PELBEVO_VEN_P (" + string.Join(", ", colonne.Select(c => "[" + c + "]"))
                                + ") VALUES (" + string.Join(", ", colonne.Select(c => "@" + c)) + ")";
                            database.ExecuteNonQuery(cmd, tran);
                        }
                    }
                    // Reached only after every line and payment has been written, so the commit
                    // covers the full sale.
                    tran.Commit();
                }
                catch (Exception)
                {
                    // The rollback removes the header already inserted, and the rethrow means the
                    // caller receives no ID for a sale that was not saved.
                    tran.Rollback();
                    throw;
                }
            }

            // i movimenti fidelity si scrivono a vendita salvata, fuori dalla transazione
            try
            {
                // The sale is read back through VenditeBL so that the card and its fidelity flag
                // come from the database, not from the sent tables.
                Vendita vendita = GetVendita(idVendita);
                if (vendita.CardRef != null && vendita.CardRef.FidelityAttiva == "Y")
                {
                    FidelityBL blFidelity = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                    blFidelity.SetDatabase(database);
                    // When ckMovFidelity returns true, the existing movements of the sale are
                    // deleted before saving, so the points are not written twice for one sale.
                    if (blFidelity.ckMovFidelity(vendita))
                    {
                        blFidelity.DeleteMovFidelity(vendita);
                    }
                    blFidelity.SalvaMovimFidelityVendita(vendita);
                }
            }
            catch (Exception ex)
            {
                // A fidelity failure is only logged: the sale is already committed and its ID is
                // still returned.
                Logger.Error("SCRITTURA PUNTI FIDELITY ID VENDITA SERVER " + idVendita.ToString() + " " + ex.Message);
            }
            return idVendita;
        }

        /// <summary>
        /// Valore della colonna (cercata senza badare a maiuscole), DBNull se la colonna non c'è.
        /// </summary>
        private static object Valore(DataRow row, string colonna)
        {
            // Makes an absent column and a null value look the same, so optional till columns can
            // be read without checking their presence first.
            return row.Table.Columns.Contains(colonna) ? row[colonna] : DBNull.Value;
        }

        /// <summary>
        /// Aggiunge al comando le colonne della mappa presenti nella riga inviata.
        /// </summary>
        private void AggiungiColonne(DbCommand cmd, DataRow row, string[][] mappa, List<string> colonne, string esclusa)
        {
            // Builds one parameter for each map entry that the row can fill, and keeps the column
            // list in the same order as the parameters.
            foreach (string[] m in mappa)
            {
                // Skips columns already set by the caller and the excluded one, so a fixed value
                // is never overwritten or added twice.
                if (m[0] == esclusa || colonne.Contains(m[0]))
                {
                    continue;
                }
                // The first matching name wins. For {"U_FIDELITY", "CodFidelity"}, a table holding
                // both columns supplies U_FIDELITY.
                string origine = m.FirstOrDefault(n => row.Table.Columns.Contains(n));
                if (origine == null)
                {
                    continue;
                }
                object valore = row[origine];
                DbType tipo = DbType.String;
                // The DbType follows the .NET type of the sent column; double is sent as Decimal,
                // and types not listed here fall through to text.
                Type tipoColonna = row.Table.Columns[origine].DataType;
                if (tipoColonna == typeof(int)) tipo = DbType.Int32;
                else if (tipoColonna == typeof(long)) tipo = DbType.Int64;
                else if (tipoColonna == typeof(short)) tipo = DbType.Int16;
                else if (tipoColonna == typeof(decimal) || tipoColonna == typeof(double)) tipo = DbType.Decimal;
                else if (tipoColonna == typeof(bool)) tipo = DbType.Boolean;
                else if (tipoColonna == typeof(DateTime))
                {
                    tipo = DbType.DateTime;
                    // le date non valorizzate (DateTime.MinValue) non entrano in un datetime SQL
                    if (valore != DBNull.Value && (DateTime)valore < DataUtils.MinimumSqlDate)
                    {
                        // The column is still written, but as NULL, so the database receives no
                        // out-of-range date.
                        valore = DBNull.Value;
                    }
                }
                else if (valore != DBNull.Value)
                {
                    // Values of other types, for example Guid or char, are sent as their ToString
                    // text, while DBNull stays null.
                    valore = valore.ToString();
                }
                // The name and the parameter are added together, which keeps the column list and
                // the VALUES list aligned.
                colonne.Add(m[0]);
                database.AddInParameter(cmd, m[0], tipo, valore);
            }
        }

        /// <summary>
        /// Codice di una lettera del tipo riga come lo legge VenditeBL.GetTipoRiga.
        /// </summary>
        private static string GetCodiceTipoRiga(object tipoRiga)
        {
            if (tipoRiga == DBNull.Value)
            {
                // A line with no type is treated as a plain sale line ("V").
                return "V";
            }
            if (tipoRiga is string && ((string)tipoRiga).Length == 1 && !char.IsDigit(((string)tipoRiga)[0]))
            {
                // A single non-digit character is taken as an already coded letter and passed
                // through unchecked.
                return (string)tipoRiga;
            }
            // Anything else must be a number: "3" converts to 3 and maps through TipoRiga, while
            // text such as "AB" makes Convert.ToInt32 throw.
            switch ((TipoRiga)Convert.ToInt32(tipoRiga))
            {
                case TipoRiga.ARTICOLO: return "A";
                case TipoRiga.BUONO: return "B";
                case TipoRiga.RESO: return "R";
                case TipoRiga.VENDITA: return "V";
                case TipoRiga.BUONO_GENERICO: return "G";
                case TipoRiga.GIFTCARD: return "O";
                case TipoRiga.PLASTICA_FEDELTA: return "P";
                case TipoRiga.BATCH_STORNO: return "Q";
                case TipoRiga.BATCH_PROMOZIONALE: return "T";
                case TipoRiga.ABBUONO: return "C";
                case TipoRiga.OMAGGIO: return "X";
                case TipoRiga.CLUSTERPREMIO: return "K";
                // An enum value with no letter also throws, and inside SyncSco that rolls the sale
                // back.
                default: throw new Exception(string.Format("Tipo riga '{0}' non gestito", tipoRiga));
            }
        }

        /// <summary>
        /// ID sul server della vendita di un magazzino e una cassa con quell'ID locale, 0 se non c'è.
        /// </summary>
        private int GetIdVendita(string codMag, int idLocale, int numCas)
        {
            // Same key as the duplicate check in SyncSco: store, local ID and till.
            string sql = "Select ID from PELBEVO_VEN_T where CodMag = @codmag and ID_LOCALE = @idlocale and NUMCAS = @numcas";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "codmag", DbType.String, codMag);
                database.AddInParameter(cmd, "idlocale", DbType.Int32, idLocale);
                database.AddInParameter(cmd, "numcas", DbType.Int32, numCas);
                object id = database.ExecuteScalar(cmd);
                // No matching row gives 0, which callers read as "not registered".
                return id == null || id == DBNull.Value ? 0 : Convert.ToInt32(id);
            }
        }

        #endregion

        #region Lettura e modifica

        /// <summary>
        /// La vendita con righe, pagamenti e card (VenditeBL), null se non c'è.
        /// </summary>
        public Vendita GetVendita(int iD)
        {
            // The VenditeBL manager is pointed at this class's database, so the read sees the same
            // data the insert just committed.
            VenditeBL venditeBL = BLManager.GetInstance().GetBusinessManager<VenditeBL>();
            venditeBL.SetDatabase(database);
            return venditeBL.GetVenditaById(iD);
        }

        /// <summary>
        /// Aggiorna nella transazione i dati fiscali (scontrino RT) della vendita.
        /// </summary>
        public bool UpdateRTSale(int iD, DataRow datirt, ref DbTransaction tran_v)
        {
            string sql = @"UPDATE PELBEVO_VEN_T SET NUMSCO = @numsco, RtType = @rttype, ZnumSco = @znumsco, MatricolaRt = @matricolart 
                           WHERE ID = @id";
            // The command runs on the transaction's connection, so the update belongs to the
            // caller's transaction and commits or rolls back with it.
            using (DbCommand cmd = tran_v.Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                // The number values are converted from whatever the row holds, for example the
                // strings that UpdateVendita stores; a non-numeric or null value throws.
                database.AddInParameter(cmd, "numsco", DbType.Int32, Convert.ToInt32(datirt["NUMSCO"]));
                database.AddInParameter(cmd, "rttype", DbType.String, datirt["RtType"]);
                database.AddInParameter(cmd, "znumsco", DbType.Int32, Convert.ToInt32(datirt["ZNumSco"]));
                database.AddInParameter(cmd, "matricolart", DbType.String, datirt["MatricolaRt"]);
                database.AddInParameter(cmd, "id", DbType.Int32, iD);
                // True only when a header with that ID was updated.
                return database.ExecuteNonQuery(cmd, tran_v) > 0;
            }
        }

        /// <summary>
        /// Aggiorna una vendita registrata: rimborso, sospeso e reparto delle righe, card, numeri e
        /// dati fiscali della testata, pagamenti (sostituiti). False, con l'errore, se la vendita non c'è.
        /// </summary>
        public virtual bool UpdateVendita(Vendita vendita)
        {
            ValidationErrors.Clear();
            bool retval = false;
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"UPDATE PELBEVO_VEN_T SET numcard = @numcard, numfat = @numfat, nome = @nome, cognome = @cognome,
                                            codpag = @codpag, numncre = @numncre, id_stornato = @id_stornato, SERFAT = @SERFAT,
                                            SERFATNAME = @SERFATNAME, NUMCASFATT = @NUMCASFATT WHERE id = @id";
                        // A sale without a card stores card number 0, which is the same value
                        // SyncSco uses for no card.
                        database.AddInParameter(cmd, "numcard", DbType.Int64, vendita.CardRef != null ? vendita.CardRef.NumCard : 0);
                        database.AddInParameter(cmd, "numfat", DbType.Int32, vendita.NumFat);
                        database.AddInParameter(cmd, "nome", DbType.String, vendita.Nome);
                        database.AddInParameter(cmd, "cognome", DbType.String, vendita.Cognome);
                        database.AddInParameter(cmd, "codpag", DbType.String, vendita.CodPag);
                        database.AddInParameter(cmd, "numncre", DbType.Int32, vendita.NUMNCRE);
                        database.AddInParameter(cmd, "id_stornato", DbType.Int32, vendita.ID_STORNATO);
                        database.AddInParameter(cmd, "SERFAT", DbType.Int32, vendita.SerFat);
                        database.AddInParameter(cmd, "SERFATNAME", DbType.String, vendita.SerFatName);
                        database.AddInParameter(cmd, "NUMCASFATT", DbType.Int32, vendita.NumCasFatt);
                        database.AddInParameter(cmd, "id", DbType.Int32, vendita.ID);
                        // Zero rows means no header with that ID, so nothing else is touched and
                        // RETUP02 explains the false result.
                        if (database.ExecuteNonQuery(cmd, tran) == 0)
                        {
                            ValidationErrors.Add(new ValidationError("RETUP02", "Nessuna vendita con l'id specificato: " + vendita.ID.ToString()));
                            tran.Rollback();
                            // The early return still disposes the connection through the using
                            // block.
                            return false;
                        }
                    }

                    foreach (RigaVendita riga in vendita.Righe)
                    {
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            // Only the suspension ID and the department always change. Refund
                            // fields are written only for lines that carry a refund UID, so other
                            // lines keep their stored refund data.
                            cmd.CommandText = @"UPDATE pelbevo_ven_r SET IDSOSPESO = @idsospeso, reparto = @reparto"
                                + (riga.Uid_Rimborso != "" ? ", Rimborsato = @rimborsato, uid_rimborso = @uid_rimborso" : "")
                                + " WHERE id_testata = @id_testata and id_riga = @id_riga";
                            database.AddInParameter(cmd, "idsospeso", DbType.Int32, riga.IdLocaleSospeso);
                            database.AddInParameter(cmd, "reparto", DbType.Int32, riga.Reparto);
                            if (riga.Uid_Rimborso != "")
                            {
                                database.AddInParameter(cmd, "rimborsato", DbType.String, riga.Rimborsato);
                                database.AddInParameter(cmd, "uid_rimborso", DbType.Guid, new Guid(riga.Uid_Rimborso));
                            }
                            database.AddInParameter(cmd, "id_testata", DbType.Int32, vendita.ID);
                            database.AddInParameter(cmd, "id_riga", DbType.Int32, riga.ID_Riga);
                            // A line ID with no stored line updates nothing, and no error is
                            // raised for it.
                            database.ExecuteNonQuery(cmd, tran);
                        }
                    }

                    // Copies the fiscal fields into a one-row table so that UpdateRTSale can be
                    // reused inside this transaction; the columns default to string.
                    DataTable dtRTInfo = new DataTable();
                    dtRTInfo.Columns.Add("NUMSCO");
                    dtRTInfo.Columns.Add("RtType");
                    dtRTInfo.Columns.Add("ZNumSco");
                    dtRTInfo.Columns.Add("MatricolaRt");
                    DataRow datirt = dtRTInfo.NewRow();
                    datirt["NUMSCO"] = vendita.NumSco;
                    datirt["RtType"] = vendita.RtType;
                    datirt["ZNumSco"] = vendita.ZNumSco;
                    datirt["MatricolaRt"] = vendita.MatricolaRt;
                    // The method's result comes from this fiscal update; the line and payment
                    // steps only affect it by throwing.
                    retval = UpdateRTSale(vendita.ID, datirt, ref tran);

                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        // Payments are replaced, not merged: every stored payment of the sale is
                        // deleted and the ones in vendita.Pagamenti are written again.
                        cmd.CommandText = "DELETE FROM PELBEVO_VEN_P WHERE ID_Testata = @id";
                        database.AddInParameter(cmd, "id", DbType.Int32, vendita.ID);
                        database.ExecuteNonQuery(cmd, tran);
                    }
                    foreach (Pagamento pagamento in vendita.Pagamenti)
                    {
                        // Turns the Pagamento into a one-row table whose column names come from
                        // the object, so the aliases in colonnePagamenti map them to database
                        // columns.
                        DataTable dtPag = DataUtils.GetDataTableFromObject(typeof(Pagamento), pagamento);
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            List<string> colonne = new List<string> { "ID_Testata" };
                            database.AddInParameter(cmd, "ID_Testata", DbType.Int32, vendita.ID);
                            AggiungiColonne(cmd, dtPag.Rows[0], colonnePagamenti, colonne, null);
                            cmd.CommandText = "INSERT INTO PELBEVO_VEN_P (" + string.Join(", ", colonne.Select(c => "[" + c + "]"))
                                + ") VALUES (" + string.Join(", ", colonne.Select(c => "@" + c)) + ")";
                            database.ExecuteNonQuery(cmd, tran);
                        }
                    }
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // Unlike SyncSco, errors are not rethrown: the caller gets false and the
                    // RETUP03 message, and the rollback leaves the sale as it was.
                    retval = false;
                    ValidationErrors.Add(new ValidationError("RETUP03", "Errore durante l'aggiornamento vendita " + vendita.ID.ToString() + ", " + ex.Message));
                    tran.Rollback();
                }
            }
            return retval;
        }

        /// <summary>
        /// Registra lo stato di pagamento di vendite con pagamento differito (PELBEVO_VENPAG_T, per
        /// magazzino, cassa e ID locale), i suoi pagamenti (PELBEVO_VENPAG_P, sostituiti) e i seriali
        /// venduti (PELBEVO_VEN_S).
        /// </summary>
        public bool CambiaStatoPagamento(DataTable venditaTesta, DataTable venditaPag, DataTable venditaS)
        {
            ValidationErrors.Clear();
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    // Each header row is keyed by ID_LOCALE, CODMAG and NUMCAS, which is the
                    // till's identity for the sale, not the server ID.
                    foreach (DataRow t in venditaTesta.Rows)
                    {
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            // Updates the existing status row for the key or inserts one, so
                            // sending the same status again leaves a single row.
                            cmd.CommandText = @"IF EXISTS (Select 1 from PELBEVO_VENPAG_T where ID_LOCALE = @idlocale and CODMAG = @codmag and NUMCAS = @numcas)
                                                  UPDATE PELBEVO_VENPAG_T SET DATPAG = @datpag, CODPAG = @codpag, TIPOPAG = @tipopag, TOTPAG = @totpag, Stato = @stato
                                                  where ID_LOCALE = @idlocale and CODMAG = @codmag and NUMCAS = @numcas
                                                ELSE
                                                  INSERT INTO PELBEVO_VENPAG_T (ID_LOCALE, CODMAG, NUMCAS, DATPAG, CODPAG, TIPOPAG, TOTPAG, Stato)
                                                  VALUES (@idlocale, @codmag, @numcas, @datpag, @codpag, @tipopag, @totpag, @stato)";
                            database.AddInParameter(cmd, "idlocale", DbType.Int32, Valore(t, "ID_LOCALE"));
                            database.AddInParameter(cmd, "codmag", DbType.String, Valore(t, "CODMAG"));
                            database.AddInParameter(cmd, "numcas", DbType.Int32, Valore(t, "NUMCAS"));
                            database.AddInParameter(cmd, "datpag", DbType.DateTime, Valore(t, "DATPAG"));
                            database.AddInParameter(cmd, "codpag", DbType.String, Valore(t, "CODPAG"));
                            database.AddInParameter(cmd, "tipopag", DbType.String, Valore(t, "TIPOPAG"));
                            database.AddInParameter(cmd, "totpag", DbType.Decimal, Valore(t, "TOTPAG"));
                            database.AddInParameter(cmd, "stato", DbType.String, Valore(t, "Stato"));
                            database.ExecuteNonQuery(cmd, tran);
                        }
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            // The key's stored payments are deleted before any insert below runs,
                            // so the payments sent for a header replace the old ones.
                            cmd.CommandText = "DELETE FROM PELBEVO_VENPAG_P where ID_LOCALE = @idlocale and CODMAG = @codmag and NUMCAS = @numcas";
                            database.AddInParameter(cmd, "idlocale", DbType.Int32, Valore(t, "ID_LOCALE"));
                            database.AddInParameter(cmd, "codmag", DbType.String, Valore(t, "CODMAG"));
                            database.AddInParameter(cmd, "numcas", DbType.Int32, Valore(t, "NUMCAS"));
                            database.ExecuteNonQuery(cmd, tran);
                        }
                    }
                    // Runs after all the deletes. Payment rows whose key has no header row in
                    // venditaTesta are appended to the payments already stored.
                    foreach (DataRow p in venditaPag.Rows)
                    {
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = @"INSERT INTO PELBEVO_VENPAG_P (ID_LOCALE, CODMAG, NUMCAS, CODPAG, IMPORTO)
                                                VALUES (@idlocale, @codmag, @numcas, @codpag, @importo)";
                            database.AddInParameter(cmd, "idlocale", DbType.Int32, Valore(p, "ID_LOCALE"));
                            database.AddInParameter(cmd, "codmag", DbType.String, Valore(p, "CODMAG"));
                            database.AddInParameter(cmd, "numcas", DbType.Int32, Valore(p, "NUMCAS"));
                            database.AddInParameter(cmd, "codpag", DbType.String, Valore(p, "CODPAG"));
                            database.AddInParameter(cmd, "importo", DbType.Decimal, Valore(p, "IMPORTO"));
                            database.ExecuteNonQuery(cmd, tran);
                        }
                    }
                    foreach (DataRow s in venditaS.Rows)
                    {
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            // Serials are only added, never removed, and the IF NOT EXISTS makes
                            // sending the same serial again a no-op.
                            cmd.CommandText = @"IF NOT EXISTS (Select 1 from PELBEVO_VEN_S where ID_LOCALE = @idlocale and ID_RIGA = @idriga and CODMAG = @codmag and NUMCAS = @numcas and SERIALE = @seriale)
                                                INSERT INTO PELBEVO_VEN_S (ID_LOCALE, ID_RIGA, CODMAG, NUMCAS, ItemCode, SERIALE)
                                                VALUES (@idlocale, @idriga, @codmag, @numcas, @itemcode, @seriale)";
                            database.AddInParameter(cmd, "idlocale", DbType.Int32, Valore(s, "ID_LOCALE"));
                            database.AddInParameter(cmd, "idriga", DbType.Int32, Valore(s, "ID_RIGA"));
                            database.AddInParameter(cmd, "codmag", DbType.String, Valore(s, "CODMAG"));
                            database.AddInParameter(cmd, "numcas", DbType.Int32, Valore(s, "NUMCAS"));
                            database.AddInParameter(cmd, "itemcode", DbType.String, Valore(s, "ItemCode"));
                            database.AddInParameter(cmd, "seriale", DbType.String, Valore(s, "SERIALE"));
                            database.ExecuteNonQuery(cmd, tran);
                        }
                    }
                    tran.Commit();
                    // True only when every header, payment and serial row has been written.
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure undoes the whole batch, then the error is recorded in RETPAG01
                    // and in the log.
                    tran.Rollback();
                    ValidationErrors.Add(new ValidationError("RETPAG01", "Errore nel cambio stato pagamento: " + ex.Message));
                    Logger.Error(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// True se almeno una riga della vendita è già stata riversata in un documento SAP (AGGMAG).
        /// </summary>
        public bool IsVenditaContabilizzata(int id)
        {
            // New lines are written with AGGMAG -1, and a null AGGMAG is also read as -1, so only
            // a positive value counts as posted.
            string sql = "Select count(*) from PELBEVO_VEN_R where ID_TESTATA = @id and isnull(AGGMAG, -1) > 0";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, id);
                return Convert.ToInt32(database.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// True se la giornata della vendita (magazzino, cassa, data) è già stata riversata come
        /// corrispettivi: la chiusura della giornata è stata inviata (INVIATO &gt; 0).
        /// </summary>
        public bool IsVenditaContabilizzataCorrisp(int id)
        {
            // Matches the till day on store, till and calendar date, with the time of both values
            // dropped. The sale counts as posted only when that day row has a positive INVIATO.
            string sql = @"Select count(*) from PELBEVO_VEN_T t 
                           join PELBEVO_RETAIL_DAY d on d.CODMAG = t.CodMag and d.NUMCAS = t.NUMCAS and cast(d.DATA as date) = cast(t.DATSCO as date)
                           where t.ID = @id and isnull(d.INVIATO, -1) > 0";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, id);
                return Convert.ToInt32(database.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// Testate, righe e pagamenti delle vendite date (tabelle PELBEVO_VEN_T, PELBEVO_VEN_R, PELBEVO_VEN_P).
        /// </summary>
        public DataSet GetDSVendite(List<int> lid)
        {
            DataSet ds = new DataSet();
            // One parameter is created per ID: {15, 22} gives "@id0, @id1", and CaricaTabella
            // binds id0 to 15 and id1 to 22.
            string parametri = string.Join(", ", lid.Select((id, i) => "@id" + i.ToString()));
            if (lid.Count == 0)
            {
                // With no IDs, "IN (NULL)" matches no row, so the three tables come back with
                // their columns but no rows.
                parametri = "NULL";
            }
            // The tables keep their database names and are ordered by sale, so lines and payments
            // follow the order of their headers.
            CaricaTabella(ds, "PELBEVO_VEN_T", "Select * from PELBEVO_VEN_T where ID in (" + parametri + ") order by ID", lid);
            CaricaTabella(ds, "PELBEVO_VEN_R", "Select * from PELBEVO_VEN_R where ID_TESTATA in (" + parametri + ") order by ID_TESTATA, ID_Riga", lid);
            CaricaTabella(ds, "PELBEVO_VEN_P", "Select * from PELBEVO_VEN_P where ID_Testata in (" + parametri + ") order by ID_Testata, ID_RIGA", lid);
            return ds;
        }

        /// <summary>
        /// Runs one query and loads its result into a new table with the given name. The list must
        /// be the same one used to build the parameter names, or the placeholders go unbound.
        /// </summary>
        private void CaricaTabella(DataSet ds, string nome, string sql, List<int> lid)
        {
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                for (int i = 0; i < lid.Count; i++)
                {
                    database.AddInParameter(cmd, "id" + i.ToString(), DbType.Int32, lid[i]);
                }
                using (IDataReader reader = database.ExecuteReader(cmd))
                {
                    DataTable dt = new DataTable(nome);
                    // DataTable.Load takes its columns from the reader, so the result has exactly
                    // the columns that SELECT * returns.
                    dt.Load(reader);
                    ds.Tables.Add(dt);
                }
            }
        }

        /// <summary>
        /// La vendita di un magazzino con ID locale e cassa, come GetDSVendite (tabelle vuote se non c'è).
        /// </summary>
        public DataSet GetDSVendita(string whscode, int idLocale, int cassa)
        {
            // An unknown sale gives ID 0, and the empty list then yields empty tables rather than
            // null.
            int id = GetIdVendita(whscode, idLocale, cassa);
            return GetDSVendite(id > 0 ? new List<int> { id } : new List<int>());
        }

        #endregion
    }
}
