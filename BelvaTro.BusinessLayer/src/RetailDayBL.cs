/*
 * Saves a register's end-of-day closing and builds the report figures around it from the sales,
 * payment, gift card and cash-movement tables. SetRetailDay writes the header, the rows for
 * registers under a master and the child tables in one transaction. After the commit it calls
 * RegistraDatiGiornata, which appends the day's receipt statistics on a separate connection.
 * GetRetailDay finds a header by store, register and exact date, then reloads its children by the
 * shared UID, and FetchRetailDayByDays repeats that for each day. Each report method runs one SQL
 * text and maps the rows through a private Popola helper. The VAT methods first run CheckDetailRT,
 * which updates stored rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;

namespace BelvaTro.BusinessLayer
{
    /// <summary>
    /// Data access for the end-of-day closing. It saves a register's closing with its child tables
    /// in one transaction, records daily sales statistics, and builds the report data per register
    /// or for a list of registers. Methods that catch exceptions report them through
    /// ValidationErrors and return -1 or null. The report methods let exceptions propagate.
    /// </summary>
    public class RetailDayBL : BaseBL
    {
        /// <summary>
        /// Il metodo torna l'ID della riga inserita
        /// </summary>
        public virtual int SetRetailDay(RetailDay RetailDayObj, string IdCassaMaster)
        {
            // -1 is the failure value callers see. It is replaced only when the header INSERT
            // below returns a real identity.
            int iReturn = -1;
            try
            {
                // A caller-supplied UID is reused, otherwise a new GUID is made. Every child row
                // written below carries this same UID, and GetRetailDay loads the children back by
                // UID alone. If this value and the child UIDs ever differ, the children are lost
                // to every reader.
                string uid = string.IsNullOrEmpty(RetailDayObj.UID) ? Guid.NewGuid().ToString() : RetailDayObj.UID;
                
                // SELECT @@IDENTITY runs in the same batch and on the same connection as the
                // INSERT. That lets ExecuteScalar return the key of the header row just written.
                // The key becomes the method's return value and also the ID_LOCALE of each
                // extension row.
                String sql = @"INSERT INTO [PELBEVO_RETAIL_DAY]
                               ([TIPORIGA],[CODMAG],[DATA],[NOTE],[UID],[INVIATO],[STATO],[NUMCAS],[IMPORTO],[CASSCODE],[CASSNAME],[PERSONE],[SlpCode],[MatricolaRt],[StatoRt],[ZNumSco],[TimeZone])
                              VALUES
                               (@tiporiga, @codmag, @data, @note, @uid, @inviato, @stato, @numcas, @fondocassa, @casscode, @cassname, @persone, @SlpCode, @MatricolaRt, @StatoRt, @ZNumSco, @TimeZone)
                              SELECT @@IDENTITY AS NUM ";
                // The connection is opened here and not per call through the helper, because a
                // DbTransaction belongs to one connection and every insert must share it. Each
                // command below is created from conn and given trans when it runs.
                using (DbConnection conn = database.CreateConnection())
                {
                    // The connection has to be open before BeginTransaction is called. On a closed
                    // connection that call throws, and the catch turns the failure into a -1
                    // return.
                    conn.Open();
                    // Every insert below runs in this one transaction. Nothing is committed until
                    // trans.Commit, so a failure in any child table keeps the whole closing from
                    // being saved. The catch block then returns -1.
                    DbTransaction trans = conn.BeginTransaction();

                    //INSERT RETAIL_DAY
                    using (DbCommand dbCommand1 = conn.CreateCommand())
                    {
                        // The text holds both the INSERT and the SELECT. An INSERT produces no
                        // result set, so the first value ExecuteScalar sees is the SELECT's NUM
                        // column.
                        dbCommand1.CommandText = sql;

                        // Names are passed here without '@'. GetRetailDay and GetPaymentSummary
                        // pass them with it, and both forms are used against the same '@'-prefixed
                        // placeholders in their SQL.
                        database.AddInParameter(dbCommand1, "tiporiga", DbType.String, RetailDayObj.TIPORIGA);
                        // This insert does not check for an existing header with the same CODMAG,
                        // NUMCAS, DATA and TIPORIGA. Calling SetRetailDay twice for one day writes
                        // two headers, each with its own children, and the reuse of a caller UID
                        // would give both the same UID.
                        database.AddInParameter(dbCommand1, "codmag", DbType.String, RetailDayObj.CODMAG);
                        // DATA keeps whatever time part the caller supplies. The report queries
                        // compare cast(DATA as date), but GetRetailDay compares DATA exactly. A
                        // closing saved at 18:45 is found by the reports but not by a GetRetailDay
                        // call at midnight, which is the value FetchRetailDayByDays passes.
                        database.AddInParameter(dbCommand1, "data", DbType.DateTime, RetailDayObj.DATA);
                        database.AddInParameter(dbCommand1, "note", DbType.String, RetailDayObj.NOTE);
                        // The UID goes in as text, but the Popola mappers cast the column straight
                        // to Guid. A caller-supplied UID must therefore be text the server can
                        // turn into a uniqueidentifier. Otherwise this insert throws and the
                        // method returns -1 with nothing committed.
                        database.AddInParameter(dbCommand1, "uid", DbType.String, uid);
                        // New closings are always stored with INVIATO = -1. The VAT queries in
                        // GetCorrispettivi choose the row with the highest INVIATO per store, day
                        // and register, so rows updated later to a higher value win over this one.
                        database.AddInParameter(dbCommand1, "inviato", DbType.Int64, -1);
                        // STATO starts empty. The VAT queries skip only rows whose state is 'X',
                        // so a new closing counts at once.
                        database.AddInParameter(dbCommand1, "stato", DbType.String, "");
                        // NUMCAS is the register number that GetRetailDay, the VAT queries and the
                        // cash queries later filter on, together with CODMAG and the day. It is
                        // bound as Int32 here.
                        database.AddInParameter(dbCommand1, "numcas", DbType.Int32, RetailDayObj.NUMCAS);
                        // The stored amount is always zero here. FondoCassa in GetCashDetail sums
                        // this column, so any float it shows must come from rows written
                        // elsewhere.
                        database.AddInParameter(dbCommand1, "fondocassa", DbType.Decimal, 0);
                        // CASSCODE and CASSNAME are copied unchanged onto the rows written below
                        // for registers under a master, so those rows carry this register's code
                        // and name.
                        database.AddInParameter(dbCommand1, "casscode", DbType.String, RetailDayObj.CASSCODE);
                        database.AddInParameter(dbCommand1, "cassname", DbType.String, RetailDayObj.CASSNAME);
                        // PERSONE is kept on the header. After the commit it is passed again to
                        // RegistraDatiGiornata, which stores it as the Persone figure of the
                        // statistics row.
                        database.AddInParameter(dbCommand1, "persone", DbType.Int32, RetailDayObj.PERSONE);
                        // SlpCode is also copied onto the rows for registers under a master.
                        // MatricolaRt, StatoRt, ZNumSco and TimeZone are not, so those rows leave
                        // these columns out of their INSERT list.
                        database.AddInParameter(dbCommand1, "SlpCode", DbType.Int32, RetailDayObj.SlpCode);
                        database.AddInParameter(dbCommand1, "MatricolaRt", DbType.String, RetailDayObj.MatricolaRt);
                        database.AddInParameter(dbCommand1, "StatoRt", DbType.Int32, RetailDayObj.StatoRt);
                        database.AddInParameter(dbCommand1, "ZNumSco", DbType.Int32, RetailDayObj.ZNumSco);
                        // This stores the machine's UTC offset at save time, in ticks of 100 ns.
                        // For example, UTC+1 is 3600 s × 10,000,000 = 36,000,000,000 ticks, and
                        // UTC+2 in summer gives twice that.
                        database.AddInParameter(dbCommand1, "TimeZone", DbType.Int64, TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Ticks);

                        // The scalar is parsed through its string form. A null or non-numeric
                        // result throws here, and the catch block turns that into a -1 return.
                        iReturn = int.Parse(database.ExecuteScalar(dbCommand1, trans).ToString());

                    }
                    //INSERT ALTRE CASSE


                    if (!string.IsNullOrEmpty(IdCassaMaster))
                    {
                        // This writes one extra closing row for each register that has this master
                        // and is not itself a master. Each row gets its own NEWID(), an amount of
                        // 0.0 and zero people. These rows get no child rows, and the statement
                        // does not return their identities.
                        sql = @"INSERT INTO [PELBEVO_RETAIL_DAY]
                               ([TIPORIGA],[CODMAG] ,[DATA],[NOTE],[UID],[INVIATO],[STATO],[NUMCAS],[IMPORTO],[CASSCODE],[CASSNAME],[SlpCode],[PERSONE])
                                SELECT @tiporiga, @codmag, @data, @note, NEWID(), @inviato,'', NumCassa, 0.0, @casscode, @cassname, @SlpCode, 0
                                FROM PELBEVO_HOSTCONFIG
                                WHERE IdCassaMaster = @IdCassaMaster and isnull(CassaMaster, 'N') =  'N'";

                        // A new command is built for this insert, so none of the header's
                        // parameters carry over. Each parameter the SELECT uses is added again
                        // below. There is no @uid, because every row gets its own NEWID().
                        using (DbCommand dbCommand1 = conn.CreateCommand())
                        {
                            dbCommand1.CommandText = sql;
                            database.AddInParameter(dbCommand1, "tiporiga", DbType.String, RetailDayObj.TIPORIGA);
                            database.AddInParameter(dbCommand1, "codmag", DbType.String, RetailDayObj.CODMAG);
                            database.AddInParameter(dbCommand1, "data", DbType.DateTime, RetailDayObj.DATA);
                            database.AddInParameter(dbCommand1, "note", DbType.String, RetailDayObj.NOTE);
                            // These rows start with INVIATO -1, like the header. The VAT queries
                            // pick the highest INVIATO per store, day and register, so each such
                            // row competes only with other rows of its own register.
                            database.AddInParameter(dbCommand1, "inviato", DbType.Int64, -1);
                            database.AddInParameter(dbCommand1, "casscode", DbType.String, RetailDayObj.CASSCODE);
                            database.AddInParameter(dbCommand1, "cassname", DbType.String, RetailDayObj.CASSNAME);
                            database.AddInParameter(dbCommand1, "SlpCode", DbType.Int32, RetailDayObj.SlpCode);
                            // IdCassaMaster picks the target registers from PELBEVO_HOSTCONFIG.
                            // Rows whose CassaMaster is null or 'N' are taken. Any other value,
                            // such as 'Y', leaves that register out of this insert.
                            database.AddInParameter(dbCommand1, "IdCassaMaster", DbType.String, IdCassaMaster);

                            // This runs inside trans, so these rows are committed or dropped
                            // together with the header. When no register matches, the INSERT ...
                            // SELECT writes nothing and raises no error. When TIPORIGA is 'C',
                            // GetRetailDay for one of these registers finds such a row and returns
                            // it with empty child lists, because its NEWID() matches no child UID.
                            database.ExecuteNonQuery(dbCommand1, trans);
                        }
                    }


                    //INSERT RETAIL_DAY_EXT
                    if (RetailDayObj.Retail_Day_Ext != null && RetailDayObj.Retail_Day_Ext.Count > 0)
                    {
                        // Extension rows point back to the header twice: through the identity
                        // returned above in ID_LOCALE, and through UID. GetRetailDay reads them
                        // back by UID alone.
                        sql = @"INSERT INTO [PELBEVO_RETAIL_DAY_EXT]
                                        ([ID_LOCALE],[CODMAG],[NUMCAS],[UID],[CHIAVE],[VALORE],[VALSTR],[VALIMG],[VALORE_SISTEMA])
                                         VALUES
                                        (@ID_LOCALE, @CODMAG, @NUMCAS, @UID, @CHIAVE, @VALORE, @VALSTR, @VALIMG, @VALORE_SISTEMA)";

                        using (DbCommand dbCommand1 = conn.CreateCommand())
                        {
                            // Each child command gets its parameters created once, with fixed
                            // values for the keys. Inside the loop only the per-row values change,
                            // so one command serves every row of that table.
                            database.AddInParameter(dbCommand1, "ID_LOCALE", DbType.Int64, iReturn);
                            // CODMAG and NUMCAS repeat the header's values on every extension row.
                            // They are fixed for the whole loop, like ID_LOCALE and UID.
                            database.AddInParameter(dbCommand1, "CODMAG", DbType.String, RetailDayObj.CODMAG);
                            database.AddInParameter(dbCommand1, "NUMCAS", DbType.Int32, RetailDayObj.NUMCAS);
                            database.AddInParameter(dbCommand1, "UID", DbType.String, uid);
                            // CHIAVE, VALORE, VALSTR and VALORE_SISTEMA are added here without
                            // values. They are set for each row inside the loop below.
                            database.AddInParameter(dbCommand1, "CHIAVE", DbType.String);
                            database.AddInParameter(dbCommand1, "VALORE", DbType.Decimal);
                            database.AddInParameter(dbCommand1, "VALSTR", DbType.String);
                            database.AddInParameter(dbCommand1, "VALIMG", DbType.Binary);
                            database.AddInParameter(dbCommand1, "VALORE_SISTEMA", DbType.Decimal);

                            // CommandText is assigned after the parameters. The order does not
                            // matter, because parameters are matched to placeholders by name when
                            // the command runs.
                            dbCommand1.CommandText = sql;
                            // Rows are inserted one per round trip, in list order, all through
                            // this one command and transaction.
                            foreach (RetailDayExt RetailDayExtObj in RetailDayObj.Retail_Day_Ext)
                            {
                                // SetParameterValue overwrites the previous row's value. Every
                                // per-row field has to be set inside the loop. A field set only
                                // before the loop would repeat the same value on every row.
                                database.SetParameterValue(dbCommand1, "CHIAVE", RetailDayExtObj.CHIAVE);
                                database.SetParameterValue(dbCommand1, "VALORE", RetailDayExtObj.VALORE);
                                database.SetParameterValue(dbCommand1, "VALSTR", RetailDayExtObj.VALSTR);
                                database.SetParameterValue(dbCommand1, "VALORE_SISTEMA", RetailDayExtObj.VALORE_SISTEMA);
                                database.ExecuteNonQuery(dbCommand1, trans);
                            }
                        }
                    }

                    //INSERT RETAIL_DAY_DETAIL
                    if (RetailDayObj.Retail_Day_Detail != null && RetailDayObj.Retail_Day_Detail.Count > 0)
                    {
                        // These rows hold the tax detail per department and VAT code, linked to
                        // the header only by UID. CheckDetailRT later copies PERCIVA from them
                        // onto RT rows with the same UID and REPARTO, so REPARTO here has to use
                        // the same numbering as the RT rows.
                        sql = @"INSERT INTO [PELBEVO_RETAIL_DAY_DETAIL] ([UID],[REPARTO],[CODIVA],[PERCIVA],[IMPONIBILE],[IMPOSTA],[TIPODOC])
                                         VALUES
                                        (@UID, @REPARTO, @CODIVA, @PERCIVA, @IMPONIBILE, @IMPOSTA, @TIPODOC)";

                        using (DbCommand dbCommand1 = conn.CreateCommand())
                        {
                            // UID stays fixed for the whole loop. Only the six per-row columns
                            // change between executions.
                            database.AddInParameter(dbCommand1, "UID", DbType.String, uid);
                            database.AddInParameter(dbCommand1, "REPARTO", DbType.Int32);
                            database.AddInParameter(dbCommand1, "CODIVA", DbType.String);
                            database.AddInParameter(dbCommand1, "PERCIVA", DbType.Decimal);
                            database.AddInParameter(dbCommand1, "IMPONIBILE", DbType.Decimal);
                            database.AddInParameter(dbCommand1, "IMPOSTA", DbType.Decimal);
                            database.AddInParameter(dbCommand1, "TIPODOC", DbType.String);

                            dbCommand1.CommandText = sql;
                            foreach (RetailDay_Detail RetailDayDetailObj in RetailDayObj.Retail_Day_Detail)
                            {
                                // REPARTO is bound as Int32, and PopolaRetailDayDetail reads it
                                // back with ReadInt when GetRetailDay loads the closing.
                                database.SetParameterValue(dbCommand1, "REPARTO", RetailDayDetailObj.REPARTO);
                                database.SetParameterValue(dbCommand1, "CODIVA", RetailDayDetailObj.CODIVA);
                                database.SetParameterValue(dbCommand1, "PERCIVA", RetailDayDetailObj.PERCIVA);
                                database.SetParameterValue(dbCommand1, "IMPONIBILE", RetailDayDetailObj.IMPONIBILE);
                                database.SetParameterValue(dbCommand1, "IMPOSTA", RetailDayDetailObj.IMPOSTA);
                                database.SetParameterValue(dbCommand1, "TIPODOC", RetailDayDetailObj.TIPODOC);
                                database.ExecuteNonQuery(dbCommand1, trans);
                            }
                        }
                    }

                    //INSERT RETAIL_DAY_DETAIL_RT
                    if (RetailDayObj.Retail_Day_Detail_RT != null && RetailDayObj.Retail_Day_Detail_RT.Count > 0)
                    {
                        // RT rows hold the fiscal printer's taxable amount and tax per department.
                        // GetCorrispettivi matches them to the computed sales by PERCIVA alone.
                        // Two rows here at 22% therefore both pair with the same 22% sales row and
                        // repeat its figures.
                        sql = @"INSERT INTO [PELBEVO_RETAIL_DAY_DETAIL_RT] ([UID],[REPARTO],[IMPONIBILE],[IMPOSTA],[PERCIVA])
                                         VALUES
                                        (@UID, @REPARTO, @IMPONIBILE, @IMPOSTA,@PERCIVA)";

                        using (DbCommand dbCommand1 = conn.CreateCommand())
                        {
                            database.AddInParameter(dbCommand1, "UID", DbType.String, uid);
                            database.AddInParameter(dbCommand1, "REPARTO", DbType.Int32);
                            database.AddInParameter(dbCommand1, "IMPONIBILE", DbType.Decimal);
                            database.AddInParameter(dbCommand1, "IMPOSTA", DbType.Decimal);
                            // PERCIVA is bound as a decimal. If the value written here is null,
                            // CheckDetailRT fills it from the detail table at the next VAT report,
                            // provided a detail row with this UID and REPARTO exists.
                            database.AddInParameter(dbCommand1, "PERCIVA", DbType.Decimal);

                            dbCommand1.CommandText = sql;
                            foreach (RetailDay_DetailRT RetailDayDetailRTObj in RetailDayObj.Retail_Day_Detail_RT)
                            {
                                database.SetParameterValue(dbCommand1, "REPARTO", RetailDayDetailRTObj.REPARTO);
                                database.SetParameterValue(dbCommand1, "IMPONIBILE", RetailDayDetailRTObj.IMPONIBILE);
                                database.SetParameterValue(dbCommand1, "IMPOSTA", RetailDayDetailRTObj.IMPOSTA);
                                database.SetParameterValue(dbCommand1, "PERCIVA", RetailDayDetailRTObj.PERCIVA);
                                database.ExecuteNonQuery(dbCommand1, trans);
                            }
                        }
                    }

                    //INSERT RETAIL_DAY_DETAIL_RT_TIPO
                    if (RetailDayObj.Retail_Day_Detail_RT_Tipo != null && RetailDayObj.Retail_Day_Detail_RT_Tipo.Count > 0)
                    {
                        // This list goes to PELBEVO_RETAIL_DAY_DETAIL_TIPO_RT, split by TIPODOC as
                        // well as by department. GetRetailDay has no query for this table, so an
                        // object it loads does not get Retail_Day_Detail_RT_Tipo filled.
                        sql = @"INSERT INTO [PELBEVO_RETAIL_DAY_DETAIL_TIPO_RT] ([UID],[REPARTO],[PERCIVA],[IMPONIBILE],[IMPOSTA],[TIPODOC])
                                         VALUES
                                        (@UID, @REPARTO, @PERCIVA, @IMPONIBILE, @IMPOSTA, @TIPODOC )";

                        using (DbCommand dbCommand1 = conn.CreateCommand())
                        {
                            database.AddInParameter(dbCommand1, "UID", DbType.String, uid);
                            database.AddInParameter(dbCommand1, "REPARTO", DbType.Int32);
                            database.AddInParameter(dbCommand1, "PERCIVA", DbType.Decimal);
                            database.AddInParameter(dbCommand1, "IMPONIBILE", DbType.Decimal);
                            database.AddInParameter(dbCommand1, "IMPOSTA", DbType.Decimal);
                            database.AddInParameter(dbCommand1, "TIPODOC", DbType.String);

                            dbCommand1.CommandText = sql;
                            foreach (RetailDay_DetailRT_Tipo RetailDayDetailRTTipoObj in RetailDayObj.Retail_Day_Detail_RT_Tipo)
                            {
                                database.SetParameterValue(dbCommand1, "REPARTO", RetailDayDetailRTTipoObj.REPARTO);
                                database.SetParameterValue(dbCommand1, "PERCIVA", RetailDayDetailRTTipoObj.PERCIVA);
                                database.SetParameterValue(dbCommand1, "IMPONIBILE", RetailDayDetailRTTipoObj.IMPONIBILE);
                                database.SetParameterValue(dbCommand1, "IMPOSTA", RetailDayDetailRTTipoObj.IMPOSTA);
                                database.SetParameterValue(dbCommand1, "TIPODOC", RetailDayDetailRTTipoObj.TIPODOC);
                                database.ExecuteNonQuery(dbCommand1, trans);
                            }
                        }
                    }

                    //INSERT RETAIL_DAY_DOCTOTAL
                    if (RetailDayObj.Retail_Day_DocTotal != null && RetailDayObj.Retail_Day_DocTotal.Count > 0)
                    {
                        // GetDocTotal returns RetailDay_DocTotal rows with TIPODOC, NUMDOCUMENTI
                        // and TOTDOCUMENTI filled, which are the three fields written here. The
                        // UID comes from this method and not from the objects.
                        sql = @"INSERT INTO [PELBEVO_RETAIL_DAY_DOCTOTAL]
                                               ([UID],[TIPODOC],[NUMDOCUMENTI],[TOTDOCUMENTI])
                                         VALUES
                                               (@UID, @TIPODOC, @NUMDOCUMENTI,@TOTDOCUMENTI)";

                        using (DbCommand dbCommand1 = conn.CreateCommand())
                        {
                            database.AddInParameter(dbCommand1, "UID", DbType.String, uid);
                            database.AddInParameter(dbCommand1, "TIPODOC", DbType.String);
                            database.AddInParameter(dbCommand1, "NUMDOCUMENTI", DbType.Int32);
                            database.AddInParameter(dbCommand1, "TOTDOCUMENTI", DbType.Decimal);

                            dbCommand1.CommandText = sql;
                            foreach (RetailDay_DocTotal RetailDayDocTotalObj in RetailDayObj.Retail_Day_DocTotal)
                            {
                                database.SetParameterValue(dbCommand1, "TIPODOC", RetailDayDocTotalObj.TIPODOC);
                                database.SetParameterValue(dbCommand1, "NUMDOCUMENTI", RetailDayDocTotalObj.NUMDOCUMENTI);
                                database.SetParameterValue(dbCommand1, "TOTDOCUMENTI", RetailDayDocTotalObj.TOTDOCUMENTI);
                                database.ExecuteNonQuery(dbCommand1, trans);
                            }
                        }
                    }

                    //INSERT Retail_Day_NonInviatiRT
                    if (RetailDayObj.Retail_Day_NonInviatiRT != null)
                    {
                        // This block runs whenever the object is non-null, with no count check,
                        // because it writes one NUMFILE row and then its detail list. GetRetailDay
                        // always creates this object, so saving an object it loaded writes a
                        // NUMFILE row even when the original closing had none.
                        sql = @"INSERT INTO [PELBEVO_RETAIL_DAY_FILE_NONINVIATI_RT]
                                               ([UID],[NUMFILE])
                                         VALUES
                                               (@UID, @NUMFILE)";

                        using (DbCommand dbCommand1 = conn.CreateCommand())
                        {
                            database.AddInParameter(dbCommand1, "UID", DbType.String, uid);
                            // NUMFILE is set once, because this method writes a single row per
                            // closing into this table.
                            database.AddInParameter(dbCommand1, "NUMFILE", DbType.Int32, RetailDayObj.Retail_Day_NonInviatiRT.NUMFILE);

                            dbCommand1.CommandText = sql;
                            database.ExecuteNonQuery(dbCommand1, trans);

                            // The same command is reused for the detail table. The UID parameter
                            // added for the header insert stays on it. NUMFILE stays as well but
                            // is not named in the new text.
                            dbCommand1.CommandText = @"INSERT INTO [PELBEVO_RETAIL_DAY_FILE_NONINVIATI_DETAIL_RT]
                                                       ([UID],[DATA],[ZNumSco],[NOTE])
                                                 VALUES
                                                       (@UID, @DATA, @ZNumSco, @NOTE)";
                            // These three parameters are added only after the NUMFILE insert has
                            // run, so that statement never had them. From here on they sit beside
                            // UID and NUMFILE on the same command.
                            database.AddInParameter(dbCommand1, "DATA", DbType.DateTime);
                            database.AddInParameter(dbCommand1, "ZNumSco", DbType.Int32);
                            database.AddInParameter(dbCommand1, "NOTE", DbType.String);
                            // Details_NonInviatiRT is iterated without a null check. A non-null
                            // Retail_Day_NonInviatiRT with a null list throws here, so none of the
                            // closing is committed and the method returns -1.
                            foreach (RetailDay_NonInviatiDetailRT Details_NonInviatiRTObj in RetailDayObj.Retail_Day_NonInviatiRT.Details_NonInviatiRT)
                            {
                                database.SetParameterValue(dbCommand1, "DATA", Details_NonInviatiRTObj.DATA);
                                database.SetParameterValue(dbCommand1, "ZNumSco", Details_NonInviatiRTObj.ZNumSco);
                                database.SetParameterValue(dbCommand1, "NOTE", Details_NonInviatiRTObj.NOTE);
                                database.ExecuteNonQuery(dbCommand1, trans);
                            }

                        }
                    }

                    //INSERT RETAIL_DAY_INCASSI_VENDITE
                    if (RetailDayObj.Retail_Day_IncassiVendite != null && RetailDayObj.Retail_Day_IncassiVendite.Count > 0)
                    {
                        // These are the closing's payment lines, in the same
                        // RetailDay_IncassiVendite type that GetIncassiVendite returns from the
                        // sales tables. Each object's fields map one to one onto these columns.
                        sql = @"INSERT INTO [PELBEVO_RETAIL_DAY_INCASSI_VENDITE]
                                               ([UID],[TIPPAG],[CODPAG],[IMPORTO],[CODVOUCHER],[NUMCARD])
                                         VALUES
                                               (@UID, @TIPPAG, @CODPAG, @IMPORTO, @CODVOUCHER, @NUMCARD)";

                        using (DbCommand dbCommand1 = conn.CreateCommand())
                        {
                            database.AddInParameter(dbCommand1, "UID", DbType.String, uid);
                            database.AddInParameter(dbCommand1, "TIPPAG", DbType.String);
                            database.AddInParameter(dbCommand1, "CODPAG", DbType.String);
                            database.AddInParameter(dbCommand1, "IMPORTO", DbType.Decimal);
                            database.AddInParameter(dbCommand1, "CODVOUCHER", DbType.String);
                            database.AddInParameter(dbCommand1, "NUMCARD", DbType.Int64);

                            dbCommand1.CommandText = sql;
                            foreach (RetailDay_IncassiVendite RetailDayIncassiVenditeObj in RetailDayObj.Retail_Day_IncassiVendite)
                            {
                                database.SetParameterValue(dbCommand1, "TIPPAG", RetailDayIncassiVenditeObj.TIPPAG);
                                database.SetParameterValue(dbCommand1, "CODPAG", RetailDayIncassiVenditeObj.CODPAG);
                                database.SetParameterValue(dbCommand1, "IMPORTO", RetailDayIncassiVenditeObj.IMPORTO);
                                // CodiceVoucher is written to CODVOUCHER. In objects built by
                                // GetIncassiVendite it holds the gift card type code.
                                // PopolaRetailDayIncassiVendite reads CODVOUCHER back into the
                                // same field.
                                database.SetParameterValue(dbCommand1, "CODVOUCHER", RetailDayIncassiVenditeObj.CodiceVoucher);
                                database.SetParameterValue(dbCommand1, "NUMCARD", RetailDayIncassiVenditeObj.NumCardACredito);
                                // NumCardACredito is bound as Int64, matching how GetRetailDay
                                // reads NUMCARD back.
                                database.ExecuteNonQuery(dbCommand1, trans);
                            }
                        }
                    }

                    // The commit happens before the statistics step. RegistraDatiGiornata uses its
                    // own connection, outside this transaction. If it throws, the closing stays
                    // saved, yet this method still records an error and returns -1.
                    trans.Commit();

                    // NUMCAS is narrowed to short to match the statistics parameters. In an
                    // unchecked context, values outside -32768..32767 wrap instead of failing.
                    RegistraDatiGiornata(RetailDayObj.CODMAG, (short) RetailDayObj.NUMCAS, RetailDayObj.PERSONE, RetailDayObj.DATA);
                }
            }
            catch (Exception Exp)
            {
                // Only the message is kept, tagged with the method name. Unlike
                // FetchRetailDayByDays, nothing is passed to the logger here.
                ValidationErrors.Add(new ValidationError("SetRetailDay", Exp.Message));
                // This is needed because iReturn may already hold the identity when a later insert
                // fails. Without the reset, the caller would get the key of a header that was
                // never committed.
                iReturn = -1; 
            }

            return iReturn;
        }


        /// <summary>
        /// This reads the day's receipt statistics for one store and register and appends a row to
        /// PELBEVO_ANALISI_GIORNATA. It inserts every time it is called, so calling it twice for the
        /// same day writes two rows. It does not catch exceptions, so when called from SetRetailDay
        /// a failure shows up as that method's error.
        /// </summary>
        public virtual void RegistraDatiGiornata(string whsCode, short cassa, int persone, DateTime data)
        {
            // Salvataggio Analisi su PELBEVO_ANALISI_GIORNATA
            var scontrinoQuery = @"SELECT a.*
	                    , (totqtarap / totscontrap) AS mediarighe
	                    , (totcassarap / totscontrap) AS mediascont
	                    , isnull((
			                    SELECT Sum(Persone) AS totpersone
			                    FROM PELBEVO_ANALISI_GIORNATA with(nolock)
			                    WHERE Magazzino = @codmag
				                    AND convert(NVARCHAR(10), Data, 112) = convert(NVARCHAR(10), @DataDa, 112)
                                    AND Cassa = @numcas
			                    GROUP BY Data
				                    , Magazzino
			                    ), 0) AS TotPersone
                    FROM (
	                    SELECT t.datsco AS data
		                    , (
			                    SELECT TOP 1 count(DISTINCT id_locale)
			                    FROM pelbevo_ven_t t1 with(nolock)
			                    WHERE codmag = @codmag
				                    AND convert(NVARCHAR(10), DATSCO, 112) = convert(NVARCHAR(10), @DataDa, 112)
				                    AND t1.TOTQTA > 0
				                    AND t1.NUMCAS = @numcas
			                    ) AS totscont
		                    , (
			                    SELECT TOP 1 sum(CASE 
						                    WHEN tipriga = 'R'
							                    THEN qta * (- 1)
						                    ELSE qta
						                    END)
			                    FROM pelbevo_ven_r rr with(nolock)
			                    INNER JOIN PELBEVO_VEN_T tt with(nolock)
				                    ON tt.ID_LOCALE = rr.ID_LOCALE
			                    WHERE tt.codmag = @codmag
				                    AND convert(NVARCHAR(10), tt.DATSCO, 112) = convert(NVARCHAR(10), @DataDa, 112)
				                    AND tt.NUMCAS = @numcas
			                    ) AS totqta
		                    , (
			                    SELECT sum(netriga)
			                    FROM pelbevo_ven_r rr with(nolock)
			                    INNER JOIN PELBEVO_VEN_T tt with(nolock)
				                    ON tt.ID_LOCALE = rr.ID_LOCALE
			                    WHERE tt.codmag = @codmag
				                    AND convert(NVARCHAR(10), tt.DATSCO, 112) = convert(NVARCHAR(10), @DataDa, 112)
				                    AND tt.NUMCAS = @numcas
			                    ) AS totcassa
		                    , count(DISTINCT t.id_locale) AS totscontrap
		                    , sum(CASE 
				                    WHEN tipriga = 'R'
					                    THEN qta * (- 1)
				                    ELSE qta
				                    END) AS totqtarap
		                    , sum(CASE 
				                    WHEN tipriga = 'R'
					                    THEN netriga
				                    WHEN TIPRIGA = 'V'
					                    THEN netriga
				                    ELSE 0
				                    END) AS totcassarap
		                    , count(id_riga) AS numrighe
	                    FROM pelbevo_ven_t t with(nolock)
	                    LEFT JOIN pelbevo_ven_r r with(nolock)
		                    ON r.id_locale = t.id_locale
	                    WHERE t.codmag = @codmag
		                    AND t.NUMCAS = @numcas
		                    AND TOTQTA > 0
	                    --and  not exists (select ID_LOCALE from PELBEVO_VEN_R with(nolock) where TIPRIGA in ('A', 'B') and t.ID_LOCALE = ID_LOCALE)
	                    GROUP BY t.datsco
	                    ) AS a
                    WHERE convert(NVARCHAR(10), Data, 112) = convert(NVARCHAR(10), @DataDa, 112) ";

            // These defaults are inserted as zeros when the query returns no row, for example on a
            // day with no receipt that has a positive quantity.
            int totscont = 0;
            decimal totqta = 0, totcassa = 0;
            int totscontrap = 0;
            decimal totqtarap = 0, totcassarap = 0;
            int numrighe = 0;
            // Within a returned row, totscontrap is at least 1, since each group holds at least
            // one receipt header. The SQL averages therefore never divide by zero when a row
            // exists.
            decimal mediarighe = 0, mediascont = 0;

            // Recupero i dati
            using (DbCommand dbCommand1 = database.GetSqlStringCommand(scontrinoQuery))
            {
                // codmag is bound as a string and reused by the main query and by every correlated
                // subquery, including the TotPersone lookup.
                database.AddInParameter(dbCommand1, "codmag", DbType.String, whsCode);
                database.AddInParameter(dbCommand1, "numcas", DbType.Int16, cassa);
                // Every date test in this query uses convert(NVARCHAR(10), ..., 112), which writes
                // a date as eight digits of year, month and day. Only the day is compared, and the
                // time part of data is ignored. The report methods below work differently and need
                // a midnight value.
                database.AddInParameter(dbCommand1, "DataDa", DbType.DateTime, data);
                // This call has no transaction, so the helper runs it on its own connection. When
                // called from SetRetailDay it runs after the commit. The statistics read only the
                // sales tables and PELBEVO_ANALISI_GIORNATA, not the closing just saved.
                using (IDataReader drScont = database.ExecuteReader(dbCommand1))
                {
                    // Only the first row is read. The outer query groups by DATSCO and then keeps
                    // the rows whose date part matches the requested day.
                    if (drScont.Read())
                    {
                        // These direct (int) casts need the SQL count columns to come back as int,
                        // which COUNT returns. A null here would throw an invalid cast.
                        totscont = (int)drScont["totscont"];
                        // Decimal.Parse on ToString() throws on a DBNull, because that turns into
                        // an empty string. A sum over no rows gives NULL, which makes this throw
                        // when the row exists but a subquery matched nothing.
                        totqta = Decimal.Parse(drScont["totqta"].ToString());
                        // totqta and totcassa come from subqueries that lack the TOTQTA > 0
                        // filter, so they cover every receipt of the day. totcassa also sums
                        // netriga whatever the line type. The ...rap figures below use only
                        // receipts with a positive quantity and only 'R' and 'V' takings.
                        totcassa = Decimal.Parse(drScont["totcassa"].ToString());
                        totscontrap = (int)drScont["totscontrap"];
                        totqtarap = Decimal.Parse(drScont["totqtarap"].ToString());
                        totcassarap = Decimal.Parse(drScont["totcassarap"].ToString());
                        // count(id_riga) skips the nulls that the left join produces. A receipt
                        // with no lines adds 1 to totscontrap and 0 to numrighe.
                        numrighe = (int)drScont["numrighe"];
                        // mediarighe and mediascont are computed in SQL as totqtarap / totscontrap
                        // and totcassarap / totscontrap. For example, 40 receipts holding 120
                        // units and 800.00 in takings give a line average of 3 and a receipt
                        // average of 20.00. Lines of type 'R' count with a negative quantity, and
                        // only 'R' and 'V' lines add to the takings.
                        mediarighe = Decimal.Parse(drScont["mediarighe"].ToString());
                        mediascont = Decimal.Parse(drScont["mediascont"].ToString());
                    }
                }
            }

            // Salvataggio
            var scontrinoInsert = @"INSERT INTO [PELBEVO_ANALISI_GIORNATA]
                                       ([Magazzino]
                                       ,[Cassa] 
                                       ,[Data]
                                       ,[Scontrini]
                                       ,[TotQta]
                                       ,[TotCassa]
                                       ,[ScontriniRap]
                                       ,[TotQtaRap]
                                       ,[TotCassaRap]
                                       ,[TotRighe]
                                       ,[MediaRighe]
                                       ,[MediaImporto]
                                       ,[Persone])
                                 VALUES
                                       (@magazzino
                                       ,@cassa
                                       ,@data
                                       ,@scontrini
                                       ,@totqta
                                       ,@totcassa
                                       ,@scontrinirap
                                       ,@totqtarap
                                       ,@totcassarap
                                       ,@totrighe
                                       ,@mediarighe
                                       ,@mediaimporto
                                       ,@persone)";

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(scontrinoInsert))
            {
                database.AddInParameter(dbCommand1, "magazzino", DbType.String, whsCode);
                // The register is bound as Int16, the same width as the cassa argument.
                database.AddInParameter(dbCommand1, "cassa", DbType.Int16, cassa);
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, data);
                // The Scontrini column gets totscont, the positive-quantity receipt count from its
                // subquery. ScontriniRap gets totscontrap, counted from the grouped rows.
                database.AddInParameter(dbCommand1, "scontrini", DbType.Int32, totscont);
                database.AddInParameter(dbCommand1, "totqta", DbType.Decimal, totqta);
                database.AddInParameter(dbCommand1, "totcassa", DbType.Decimal, totcassa);
                database.AddInParameter(dbCommand1, "scontrinirap", DbType.Int32, totscontrap);
                database.AddInParameter(dbCommand1, "totqtarap", DbType.Decimal, totqtarap);
                database.AddInParameter(dbCommand1, "totcassarap", DbType.Decimal, totcassarap);
                database.AddInParameter(dbCommand1, "totrighe", DbType.Int32, numrighe);
                database.AddInParameter(dbCommand1, "mediarighe", DbType.Decimal, mediarighe);
                // The column names differ from the local names: TotRighe stores numrighe and
                // MediaImporto stores mediascont.
                database.AddInParameter(dbCommand1, "mediaimporto", DbType.Decimal, mediascont);
                // The people count is bound as Decimal, although it is an int in C#.
                database.AddInParameter(dbCommand1, "persone", DbType.Decimal, persone);
                // This runs on its own connection with no transaction. It is the method's only
                // write, so if it throws nothing has been stored by this method.
                database.ExecuteNonQuery(dbCommand1);
            }
        }

        /// <summary>
        /// Restituisce tutte le Righe inserite nel periodo selezionato per Magazzino e NumeroCassa
        /// </summary>
        public virtual List<RetailDay> FetchRetailDayByDays(DateTime DataDa, DateTime DataA, string WhsCode, int NumCass)
        {
            // This builds every calendar day from DataDa through DataA, both included. Only the
            // whole-day part of the difference counts. From 10:00 on the 1st to 09:00 on the 2nd,
            // Days is 0, so only the 1st is returned. When DataA comes before DataDa, the count is
            // negative and Enumerable.Range throws before the try block.
            DateTime[] giorni = Enumerable.Range(0, 1 + DataA.Subtract(DataDa).Days).Select(i => DataDa.AddDays(i)).OrderBy(o => o.Date).ToArray();
            // Results keep the order of giorni, which ascends by date, so the list runs from
            // oldest to newest.
            List<RetailDay> RetailDayList = new List<RetailDay>();
            try
            {
                // GetRetailDay returns null for days with no closing and for days whose read
                // failed, since it swallows errors. Those days are left out, so the list can be
                // shorter than the range. The days keep their time of day from DataDa, but t.Date
                // strips it before the lookup.
                RetailDayList.AddRange(giorni.Select(t => GetRetailDay(t.Date, WhsCode, NumCass)).Where(w => w != null));
            }
            catch (Exception Exp)
            {
                // The full exception goes to the logger here, as well as its message into
                // ValidationErrors.
                BelvaTro.Common.Logging.Logger.Error(Exp);
                ValidationErrors.Add(new ValidationError("FetchRetailDayByDays", Exp.Message));
                // On failure the caller gets null instead of a partial list.
                RetailDayList = null;
            }

            return RetailDayList;

        }

        /// <summary>
        /// This loads the closing header of type 'C' and all its child tables. It returns null when
        /// no header matches or when any read fails. The failure goes into ValidationErrors.
        /// </summary>
        public virtual RetailDay GetRetailDay(DateTime Data, string WhsCode, int NumCass)
        {
            RetailDay RetailDayObj = null;
            try
            {
                // DATA = @data is an exact DateTime match, so a header stored at 18:45 is not
                // found with a midnight value for the same day. SignatureCode is selected and
                // mapped here, although SetRetailDay does not write it.
                string sql = @" SELECT [ID_LOCALE],[TIPORIGA],[CODMAG],[DATA],[NOTE],[UID],[INVIATO]
                                  ,[STATO],[NUMCAS],[IMPORTO],[CASSCODE],[CASSNAME]
                                  ,[PERSONE],[SlpCode],[MatricolaRt],[StatoRt],[ZNumSco],[SignatureCode]
                             FROM [PELBEVO_RETAIL_DAY]
                             WHERE DATA = @data and CODMAG = @codmag and NUMCAS = @numcas and TIPORIGA = 'C'";

                using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
                {
                    database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                    database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                    database.AddInParameter(dbCommand1, "numcas", DbType.Int32, NumCass);

                    // This reader is disposed at the end of its block, before the first child
                    // query starts on the same command.
                    using (IDataReader drRetailDay = database.ExecuteReader(dbCommand1))
                    {
                        // Only the first matching header is used. If a store and register have
                        // several 'C' rows for the same DATA, the others are ignored.
                        if (drRetailDay.Read())
                        {
                            // PopolaRetailDay reads every column of this SELECT by name, so any
                            // change to the list has to be made there as well.
                            RetailDayObj = PopolaRetailDay(drRetailDay);
                        }
                    }
                    // When no header is found, the child queries are skipped and the method
                    // returns null.
                    if (RetailDayObj != null)
                    {
                        // The same command is reused for every child query. The earlier data,
                        // codmag and numcas parameters stay attached and unused, and @uid is added
                        // once for all of them.
                        database.AddInParameter(dbCommand1, "@uid", DbType.String, RetailDayObj.UID);

                        //RETAIL_DAY_EXT
                        dbCommand1.CommandText = @"SELECT [ID_LOCALE],[CODMAG],[NUMCAS],[UID],[CHIAVE],[VALORE],[VALSTR],[VALIMG]
                                              FROM [PELBEVO_RETAIL_DAY_EXT]
                                              WHERE UID = @uid ";
                        // Each child list is set to a new empty list before reading. After a
                        // successful load, a caller never sees null collections, even when a table
                        // has no rows.
                        RetailDayObj.Retail_Day_Ext = new List<RetailDayExt>();
                        // Each child query opens its own reader, and that reader is fully read and
                        // disposed before the next CommandText is set.
                        using (IDataReader drRetailDayExt = database.ExecuteReader(dbCommand1))
                        {
                            while (drRetailDayExt.Read())
                            {
                                RetailDayExt Rigaext = new RetailDayExt();
                                PopolaRetailDayExt(drRetailDayExt, ref Rigaext);
                                RetailDayObj.Retail_Day_Ext.Add(Rigaext);
                            }
                        }

                        //RETAIL_DAY_DETAIL
                        dbCommand1.CommandText = @"SELECT [UID],[REPARTO],[CODIVA],[PERCIVA]
                                                  ,[IMPONIBILE],[IMPOSTA],[TIPODOC]
                                              FROM [PELBEVO_RETAIL_DAY_DETAIL]
                                              WHERE UID = @uid ";
                        RetailDayObj.Retail_Day_Detail = new List<RetailDay_Detail>();
                        using (IDataReader drRetailDay_Detail = database.ExecuteReader(dbCommand1))
                        {
                            while (drRetailDay_Detail.Read())
                            {
                                RetailDay_Detail RigaDetail = new RetailDay_Detail();
                                // PERCIVA on these rows is the value CheckDetailRT copies onto RT
                                // rows with the same UID and REPARTO.
                                PopolaRetailDayDetail(drRetailDay_Detail, ref RigaDetail);
                                RetailDayObj.Retail_Day_Detail.Add(RigaDetail);
                            }
                        }

                        //RETAIL_DAY_DETAIL_RT
                        dbCommand1.CommandText = @"SELECT [UID],[REPARTO],[IMPONIBILE],[IMPOSTA],ISNULL([PERCIVA], 0) AS PERCIVA
                                              FROM [PELBEVO_RETAIL_DAY_DETAIL_RT]
                                              WHERE UID = @uid ";
                        RetailDayObj.Retail_Day_Detail_RT = new List<RetailDay_DetailRT>();
                        using (IDataReader drRetailDay_DetailRT = database.ExecuteReader(dbCommand1))
                        {
                            while (drRetailDay_DetailRT.Read())
                            {
                                RetailDay_DetailRT RigaDetailRT = new RetailDay_DetailRT();
                                // PERCIVA comes back as 0 for rows whose rate is still null,
                                // because the SELECT wraps it in ISNULL. This load does not run
                                // CheckDetailRT, so those rows show 0 in the object until a VAT
                                // report has filled them in the table.
                                PopolaRetailDayDetailRT(drRetailDay_DetailRT, ref RigaDetailRT);
                                RetailDayObj.Retail_Day_Detail_RT.Add(RigaDetailRT);
                            }
                        }

                        //RETAIL_DAY_DOCTOTAL
                        dbCommand1.CommandText = @"SELECT [UID],[TIPODOC],[NUMDOCUMENTI],[TOTDOCUMENTI]
                                              FROM [PELBEVO_RETAIL_DAY_DOCTOTAL]
                                              WHERE UID = @uid ";
                        RetailDayObj.Retail_Day_DocTotal = new List<RetailDay_DocTotal>();
                        using (IDataReader Retail_Day_DocTotal = database.ExecuteReader(dbCommand1))
                        {
                            while (Retail_Day_DocTotal.Read())
                            {
                                RetailDay_DocTotal DocTotalObj = new RetailDay_DocTotal();
                                // TIPODOC, NUMDOCUMENTI and TOTDOCUMENTI come back as they were
                                // saved, with the same fields that GetDocTotal fills from sales.
                                PopolaRetailDayDocTotal(Retail_Day_DocTotal, ref DocTotalObj);
                                RetailDayObj.Retail_Day_DocTotal.Add(DocTotalObj);
                            }
                        }

                        // The object is always created, so Retail_Day_NonInviatiRT is non-null
                        // after loading even when no row exists. NUMFILE and UID then keep their
                        // defaults.
                        RetailDayObj.Retail_Day_NonInviatiRT = new RetailDay_NonInviatiRT();
                        dbCommand1.CommandText = @"SELECT [UID],[NUMFILE]
                                              FROM [PELBEVO_RETAIL_DAY_FILE_NONINVIATI_RT]
                                              WHERE UID = @uid ";
                        using (IDataReader RetailDay_NonInviatiRT = database.ExecuteReader(dbCommand1))
                        {
                            // Only the first NUMFILE row is used. SetRetailDay writes at most one
                            // per save, but saving twice under one reused UID leaves two rows with
                            // that UID.
                            if (RetailDay_NonInviatiRT.Read())
                            {
                                // UID columns are read as uniqueidentifier and cast straight to
                                // Guid. A column of any other type throws an invalid cast.
                                RetailDayObj.Retail_Day_NonInviatiRT.UID = RetailDay_NonInviatiRT["UID"] == DBNull.Value ? "" : ((Guid)RetailDay_NonInviatiRT["UID"]).ToString();
                                RetailDayObj.Retail_Day_NonInviatiRT.NUMFILE = DataUtils.ReadInt(RetailDay_NonInviatiRT["NUMFILE"]);
                            }
                        }

                        //RETAIL_DAY_Retail_Day_NonInviatiRT
                        dbCommand1.CommandText = @"SELECT [UID],[DATA],[ZNumSco],[NOTE]
                                              FROM [PELBEVO_RETAIL_DAY_FILE_NONINVIATI_DETAIL_RT]
                                              WHERE UID = @uid ";
                        RetailDayObj.Retail_Day_NonInviatiRT.Details_NonInviatiRT = new List<RetailDay_NonInviatiDetailRT>();
                        using (IDataReader Retail_Day_NonInviatiRT = database.ExecuteReader(dbCommand1))
                        {
                            while (Retail_Day_NonInviatiRT.Read())
                            {
                                RetailDay_NonInviatiDetailRT NonInviatiDetailRTObj = new RetailDay_NonInviatiDetailRT();
                                // Each detail row is mapped with its DATA, ZNumSco and NOTE, in
                                // the order the reader returns them. The SELECT has no ORDER BY,
                                // so that order is not tied to insertion order.
                                PopolaRetailDayNonInviatiDetail(Retail_Day_NonInviatiRT, ref NonInviatiDetailRTObj);
                                RetailDayObj.Retail_Day_NonInviatiRT.Details_NonInviatiRT.Add(NonInviatiDetailRTObj);
                            }
                        }

                        //RETAIL_DAY_INCASSI_VENDITE
                        dbCommand1.CommandText = @"SELECT [UID],[CODPAG],[IMPORTO],[CODVOUCHER],[NUMCARD]
                                              FROM [PELBEVO_RETAIL_DAY_INCASSI_VENDITE]
                                              WHERE UID = @uid ";
                        // The SELECT here does not include TIPPAG, so
                        // PopolaRetailDayIncassiVendite leaves that field unset on loaded rows.
                        RetailDayObj.Retail_Day_IncassiVendite = new List<RetailDay_IncassiVendite>();
                        using (IDataReader Retail_Day_IncassiVendite = database.ExecuteReader(dbCommand1))
                        {
                            while (Retail_Day_IncassiVendite.Read())
                            {
                                RetailDay_IncassiVendite VenditeObj = new RetailDay_IncassiVendite();
                                // Rows are mapped from the stored CODPAG, IMPORTO, CODVOUCHER and
                                // NUMCARD columns.
                                PopolaRetailDayIncassiVendite(Retail_Day_IncassiVendite, ref VenditeObj);
                                RetailDayObj.Retail_Day_IncassiVendite.Add(VenditeObj);
                            }
                        }
                    }
                }

            }
            catch (Exception Exp)
            {
                // RetailDayObj is not reset here. A child query that fails after the header was
                // read returns the header with its lists loaded up to that point. Only a failure
                // before the header read gives null.
                ValidationErrors.Add(new ValidationError("GetRetailDay", Exp.Message));
            }

            return RetailDayObj;

        }

        

        /// <summary>
        /// This returns one row per payment type from a fixed list of eight codes, R, B, V, C, A,
        /// X, T and Z, sorted by Ordine. A type with no takings still appears with TOTPAG 0. Type
        /// 'V' is always returned. Every other type is returned only if PELBEVO_CONDPAG has an active
        /// payment condition of that type.
        /// </summary>
        public virtual List<PaymentSummary> GetPaymentSummary(DateTime Data, string WhsCode, int NumCass)
        {
            List<PaymentSummary> RetailPaymentSummary = new List<PaymentSummary>();

            // The takings come from three sources. The first is receipts with a single payment
            // code, summed from line totals. The second is receipts with CODPAG '-1', whose split
            // payments are summed from PELBEVO_VEN_P. The third is gift card movements with ID_MOV >
            // 0, summed under the TIPPAG of their own payment code. In the first two sources, any
            // payment code set up as a gift card in PELBEVO_GIFTCARD_CFG is counted under 'V',
            // whatever its own TipPag.
            string sql = @" with FinalTable 
                            as (
	                            select A.TIPO, a.TIPPAG, a.ORDINE, isnull(B.TOTPAG, 0) as TOTPAG
	                            from (
		                            select 'R'as TIPO, 'Carta di credito' as TIPPAG, 1 as Ordine
		                            union all
		                            select 'B'as TIPO, 'Bancomat' as TIPPAG, 2 as Ordine
		                            union all
		                            select 'V'as TIPO, 'Voucher' as TIPPAG, 3 as Ordine	
		                            union all
		                            select 'C'as TIPO, 'Contanti' as TIPPAG, 4 as Ordine	
		                            union all
		                            select 'A'as TIPO, 'Assegni' as TIPPAG, 5 as Ordine	
		                            union all
		                            select 'X'as TIPO, 'Da Riscuotere' as TIPPAG, 6 as Ordine	
		                            union all
		                            select 'T'as TIPO, 'Ticket' as TIPPAG, 7 as Ordine		
		                            union all
		                            select 'Z'as TIPO, 'Altro' as TIPPAG, 8 as Ordine
	                            ) as A
	                            left join 
		                            (SELECT TIPPAG as TIPO, sum(TOTPAG) AS TOTPAG
			                            FROM
			                            (
				                            SELECT
				                            case when g.Tipo is null then P.TipPag else 'V' end as TipPag, Sum(B.NETRIGA) AS TOTPAG
				                            FROM
				                            PELBEVO_VEN_T AS A
				                            JOIN
				                            PELBEVO_VEN_R AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
				                            JOIN
				                            PELBEVO_CONDPAG AS P ON A.CODPAG = P.CODPAG
				                            left join 
				                            PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = a.CODPAG 
				                            WHERE A.CODPAG <> '-1' AND A.CODMAG = @codmag AND A.NUMCAS = @numcas and cast(A.DATSCO as date) = @data
				                            Group by g.Tipo, P.TIPPAG

				                            UNION ALL

				                            SELECT
				                            case when g.Tipo is null then P.TipPag else 'V' end as TipPag, sum(B.IMPORTO) AS TOTPAG
				                            FROM
				                            PELBEVO_VEN_T AS A
				                            JOIN
				                            PELBEVO_VEN_P AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
				                            JOIN
				                            PELBEVO_CONDPAG AS P ON B.CODPAG = P.CODPAG
				                            left join 
				                            PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = b.CODPAG 
				                            WHERE A.CODPAG = '-1' AND A.CODMAG = @codmag AND A.NUMCAS = @numcas and cast(A.DATSCO as date) = @data
				                            Group by g.Tipo, P.TIPPAG, A.CODPAG

				                            UNION ALL

				                            SELECT
				                            P.TIPPAG, sum(A.IMPORTO) AS TOTPAG
				                            FROM
				                            PELBEVO_GIFTCARD_P AS A
				                            JOIN
				                            PELBEVO_CONDPAG AS P ON A.CODPAG = P.CODPAG
				                            WHERE ID_MOV > 0 and A.Magazzino = @codmag AND A.NUMCASSA = @numcas and cast(A.DATA as date) = @data
				                            Group by P.TIPPAG, A.CODPAG
				
			                            ) AS TIPPAG       
			                            Group by TIPPAG
		                            ) as B on a.TIPO = b.TIPO 
                            )

                            select t.TIPO, t.TIPPAG, t.Ordine, t.TOTPAG 
                            from FinalTable as t
                            where t.TIPO = 'V' or exists (
                                select *
	                            from PELBEVO_CONDPAG as b
	                            where b.TipPag = t.TIPO and b.Attivo = 'Y'
                            )
                            order by t.Ordine ";

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                // cast(A.DATSCO as date) = @data compares at datetime precision, because SQL
                // Server promotes the date to datetime. A Data of 10:30 matches no sale, so
                // callers must pass a midnight value. The same holds for every report below that
                // compares a cast date with @data.
                database.AddInParameter(dbCommand1, "@data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "@codmag", DbType.String, WhsCode);
                // @numcas is used by all three sources. The gift card source compares it with
                // NUMCASSA, not NUMCAS.
                database.AddInParameter(dbCommand1, "@numcas", DbType.Int32, NumCass);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        PaymentSummary Riga = new PaymentSummary();
                        PopolaPaymentSummary(dr, ref Riga);
                        RetailPaymentSummary.Add(Riga);
                    }
                }
            }
            return RetailPaymentSummary;
        }


        /// <summary>
        /// This does the same as GetPaymentSummary for several registers. The register numbers are
        /// joined with commas into the IN lists. An empty list gives "in ()", which SQL Server
        /// rejects. Because NumCasse is a list of short, only numbers can reach the query text.
        /// </summary>
        public virtual List<PaymentSummary> GetPaymentSummaryAll(DateTime Data, string WhsCode, List<short> NumCasse)
        {
            List<PaymentSummary> RetailPaymentSummary = new List<PaymentSummary>();
            // string.Join on registers 1, 2 and 5 gives "1,2,5", which is pasted into every IN
            // (...) below. A null list makes string.Join throw ArgumentNullException before any
            // query runs.
            string casse = string.Join(",", NumCasse);

            // This is GetPaymentSummary's text with each '= @numcas' replaced by the IN list, so a
            // change to one query has to be repeated in the other.
            string sql = @" with FinalTable 
                            as (
	                            select A.TIPO, a.TIPPAG, a.ORDINE, isnull(B.TOTPAG, 0) as TOTPAG
	                            from (
		                            select 'R'as TIPO, 'Carta di credito' as TIPPAG, 1 as Ordine
		                            union all
		                            select 'B'as TIPO, 'Bancomat' as TIPPAG, 2 as Ordine
		                            union all
		                            select 'V'as TIPO, 'Voucher' as TIPPAG, 3 as Ordine	
		                            union all
		                            select 'C'as TIPO, 'Contanti' as TIPPAG, 4 as Ordine	
		                            union all
		                            select 'A'as TIPO, 'Assegni' as TIPPAG, 5 as Ordine	
		                            union all
		                            select 'X'as TIPO, 'Da Riscuotere' as TIPPAG, 6 as Ordine	
		                            union all
		                            select 'T'as TIPO, 'Ticket' as TIPPAG, 7 as Ordine		
		                            union all
		                            select 'Z'as TIPO, 'Altro' as TIPPAG, 8 as Ordine
	                            ) as A
	                            left join 
		                            (SELECT TIPPAG as TIPO, sum(TOTPAG) AS TOTPAG
			                            FROM
			                            (
				                            SELECT
				                            case when g.Tipo is null then P.TipPag else 'V' end as TipPag, Sum(B.NETRIGA) AS TOTPAG
				                            FROM
				                            PELBEVO_VEN_T AS A
				                            JOIN
				                            PELBEVO_VEN_R AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
				                            JOIN
				                            PELBEVO_CONDPAG AS P ON A.CODPAG = P.CODPAG
				                            left join 
				                            PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = a.CODPAG 
				                            WHERE A.CODPAG <> '-1' AND A.CODMAG = @codmag AND A.NUMCAS in (" + casse + @") and cast(A.DATSCO as date) = @data
				                            Group by g.Tipo, P.TIPPAG

				                            UNION ALL

				                            SELECT
				                            case when g.Tipo is null then P.TipPag else 'V' end as TipPag, sum(B.IMPORTO) AS TOTPAG
				                            FROM
				                            PELBEVO_VEN_T AS A
				                            JOIN
				                            PELBEVO_VEN_P AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
				                            JOIN
				                            PELBEVO_CONDPAG AS P ON B.CODPAG = P.CODPAG
				                            left join 
				                            PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = b.CODPAG 
				                            WHERE A.CODPAG = '-1' AND A.CODMAG = @codmag AND A.NUMCAS  in (" + casse + @") and cast(A.DATSCO as date) = @data
				                            Group by g.Tipo, P.TIPPAG, A.CODPAG

				                            UNION ALL

				                            SELECT
				                            P.TIPPAG, sum(A.IMPORTO) AS TOTPAG
				                            FROM
				                            PELBEVO_GIFTCARD_P AS A
				                            JOIN
				                            PELBEVO_CONDPAG AS P ON A.CODPAG = P.CODPAG
				                            WHERE ID_MOV > 0 and A.Magazzino = @codmag AND A.NUMCASSA  in (" + casse + @") and cast(A.DATA as date) = @data
				                            Group by P.TIPPAG, A.CODPAG
				
			                            ) AS TIPPAG       
			                            Group by TIPPAG
		                            ) as B on a.TIPO = b.TIPO 
                            )

                            select t.TIPO, t.TIPPAG, t.Ordine, t.TOTPAG 
                            from FinalTable as t
                            where t.TIPO = 'V' or exists (
                                select *
	                            from PELBEVO_CONDPAG as b
	                            where b.TipPag = t.TIPO and b.Attivo = 'Y'
                            )
                            order by t.Ordine ";

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(dbCommand1, "@data", DbType.DateTime, Data);
                // No @numcas parameter is bound, because the register filter is written into the
                // text.
                database.AddInParameter(dbCommand1, "@codmag", DbType.String, WhsCode);

                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        PaymentSummary Riga = new PaymentSummary();
                        PopolaPaymentSummary(dr, ref Riga);
                        RetailPaymentSummary.Add(Riga);
                    }
                }
            }
            return RetailPaymentSummary;
        }

        /// <summary>
        /// Unlike GetPaymentSummary, this counts only receipts with RtType 'V'. It adds no gift
        /// card movements and does not filter by active payment conditions, so all eight types
        /// always come back.
        /// </summary>
        public virtual List<PaymentSummary> GetSumPayment(DateTime Data, string WhsCode, int NumCass)
        {
            List<PaymentSummary> RetailPaymentSummary = new List<PaymentSummary>();
            // Only receipts with RtType 'V' are counted. Receipts of any other RtType, such as the
            // 'R' and 'A' documents counted by GetDocumentsEmitted, add nothing to these totals.
            string sql = @"select A.TIPO, a.TIPPAG, a.ORDINE, isnull(B.TOTPAG, 0) as TOTPAG
                        from (
	                        select 'R'as TIPO, 'Carta di credito' as TIPPAG, 1 as Ordine
	                        union all
	                        select 'B'as TIPO, 'Bancomat' as TIPPAG, 2 as Ordine
	                        union all
	                        select 'V'as TIPO, 'Voucher' as TIPPAG, 3 as Ordine
	                        union all
	                        select 'C'as TIPO, 'Contanti' as TIPPAG, 4 as Ordine
	                        union all
	                        select 'A'as TIPO, 'Assegni' as TIPPAG, 5 as Ordine
	                        union all
	                        select 'X'as TIPO, 'Da Riscuotere' as TIPPAG, 6 as Ordine
	                        union all
	                        select 'T'as TIPO, 'Ticket' as TIPPAG, 7 as Ordine
                            union all
		                    select 'Z'as TIPO, 'Altro' as TIPPAG, 8 as Ordine
                        ) as A
                        left join 
	                        (SELECT TIPPAG as TIPO, sum(TOTPAG) AS TOTPAG
                                FROM
                                (
			                        SELECT
			                        case when g.Tipo is null then P.TipPag else 'V' end as TipPag, Sum(B.NETRIGA) AS TOTPAG
			                        FROM
			                        PELBEVO_VEN_T AS A
			                        JOIN
			                        PELBEVO_VEN_R AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
			                        JOIN
			                        PELBEVO_CONDPAG AS P ON A.CODPAG = P.CODPAG
			                        left join 
			                        PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = a.CODPAG 
			                        WHERE A.CODPAG <> '-1' AND A.CODMAG = @codmag AND A.NUMCAS = @numcas and cast(A.DATSCO as date) = @data and a.RtType = 'V'
			                        Group by g.Tipo, P.TIPPAG

			                        UNION ALL

			                        SELECT
			                        case when g.Tipo is null then P.TipPag else 'V' end as TipPag, sum(B.IMPORTO) AS TOTPAG
			                        FROM
			                        PELBEVO_VEN_T AS A
			                        JOIN
			                        PELBEVO_VEN_P AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
			                        JOIN
			                        PELBEVO_CONDPAG AS P ON B.CODPAG = P.CODPAG
			                        left join 
			                        PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = b.CODPAG 
			                        WHERE A.CODPAG = '-1' AND A.CODMAG = @codmag AND A.NUMCAS = @numcas and cast(A.DATSCO as date) = @data and a.RtType = 'V'
			                        Group by g.Tipo, P.TIPPAG, A.CODPAG
			                   
                                ) AS TIPPAG       
                                Group by TIPPAG
	                        ) as B on a.TIPO = b.TIPO 
	                        order by Ordine";
            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                // Names are given without '@' here, as in SetRetailDay. @data needs a midnight
                // value for the same reason as in GetPaymentSummary.
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                database.AddInParameter(dbCommand1, "numcas", DbType.Int32, NumCass);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        PaymentSummary Riga = new PaymentSummary();
                        PopolaPaymentSummary(dr, ref Riga);
                        RetailPaymentSummary.Add(Riga);
                    }
                }
            }
            return RetailPaymentSummary;
        }


        /// <summary>
        /// This is the multi-register form of GetSumPayment. It has the same empty-list rule for
        /// NumCasse as the other *All methods.
        /// </summary>
        public virtual List<PaymentSummary> GetSumPaymentAll(DateTime Data, string WhsCode, List<short> NumCasse)
        {
            List<PaymentSummary> RetailPaymentSummary = new List<PaymentSummary>();
            // The registers are joined as in GetPaymentSummaryAll, and each number appears in both
            // IN lists of the text.
            string casse = string.Join(",", NumCasse);

            // Only the two sales sources are filtered by register here, because GetSumPayment has
            // no gift card source.
            string sql = @"select A.TIPO, a.TIPPAG, a.ORDINE, isnull(B.TOTPAG, 0) as TOTPAG
                        from (
	                        select 'R'as TIPO, 'Carta di credito' as TIPPAG, 1 as Ordine
	                        union all
	                        select 'B'as TIPO, 'Bancomat' as TIPPAG, 2 as Ordine
	                        union all
	                        select 'V'as TIPO, 'Voucher' as TIPPAG, 3 as Ordine
	                        union all
	                        select 'C'as TIPO, 'Contanti' as TIPPAG, 4 as Ordine
	                        union all
	                        select 'A'as TIPO, 'Assegni' as TIPPAG, 5 as Ordine
	                        union all
	                        select 'X'as TIPO, 'Da Riscuotere' as TIPPAG, 6 as Ordine
	                        union all
	                        select 'T'as TIPO, 'Ticket' as TIPPAG, 7 as Ordine
                            union all
		                    select 'Z'as TIPO, 'Altro' as TIPPAG, 8 as Ordine
                        ) as A
                        left join 
	                        (SELECT TIPPAG as TIPO, sum(TOTPAG) AS TOTPAG
                                FROM
                                (
			                        SELECT
			                        case when g.Tipo is null then P.TipPag else 'V' end as TipPag, Sum(B.NETRIGA) AS TOTPAG
			                        FROM
			                        PELBEVO_VEN_T AS A
			                        JOIN
			                        PELBEVO_VEN_R AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
			                        JOIN
			                        PELBEVO_CONDPAG AS P ON A.CODPAG = P.CODPAG
			                        left join 
			                        PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = a.CODPAG 
			                        WHERE A.CODPAG <> '-1' AND A.CODMAG = @codmag AND A.NUMCAS in (" + casse + @") and cast(A.DATSCO as date) = @data and a.RtType = 'V'
			                        Group by g.Tipo, P.TIPPAG

			                        UNION ALL

			                        SELECT
			                        case when g.Tipo is null then P.TipPag else 'V' end as TipPag, sum(B.IMPORTO) AS TOTPAG
			                        FROM
			                        PELBEVO_VEN_T AS A
			                        JOIN
			                        PELBEVO_VEN_P AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
			                        JOIN
			                        PELBEVO_CONDPAG AS P ON B.CODPAG = P.CODPAG
			                        left join 
			                        PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = b.CODPAG 
			                        WHERE A.CODPAG = '-1' AND A.CODMAG = @codmag AND A.NUMCAS in (" + casse + @") and cast(A.DATSCO as date) = @data and a.RtType = 'V'
			                        Group by g.Tipo, P.TIPPAG, A.CODPAG
			                   
                                ) AS TIPPAG       
                                Group by TIPPAG
	                        ) as B on a.TIPO = b.TIPO 
	                        order by Ordine";
            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                // codmag and data are the only bound parameters. The registers come from the
                // inline list.
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        PaymentSummary Riga = new PaymentSummary();
                        PopolaPaymentSummary(dr, ref Riga);
                        RetailPaymentSummary.Add(Riga);
                    }
                }
            }
            return RetailPaymentSummary;
        }

        /// <summary>
        /// This lists takings per payment type, payment code, card number and gift card type.
        /// Receipts linked to an invoice or a credit note are left out. NUMCARD is kept only for
        /// type 'X' payments and is 0 for every other type. Rows that differ only in those keys are
        /// summed together by the outer GROUP BY.
        /// </summary>
        public virtual List<RetailDay_IncassiVendite> GetIncassiVendite(DateTime Data, string WhsCode, int NumCass)
        {
            // NUMCARD splits rows only for type 'X'. Two 'X' receipts with card numbers 7 and 9
            // give two rows, while any number of cash receipts on one code collapse into a single
            // row with NUMCARD 0.
            List<RetailDay_IncassiVendite> RetailIncassiVendite = new List<RetailDay_IncassiVendite>();

            // The second branch handles split payments made with a gift card code. It takes the
            // amount recorded in PELBEVO_GIFTCARD_USED when there is one, and otherwise the payment
            // amount. The third branch handles split payments without a gift card. Both accept
            // payment rows with a blank CODMAG, so every split payment line falls into exactly one
            // of the two branches.
            string sql = @"SELECT TIPPAG as TIPO, CODPAG, sum(TOTPAG) AS TOTPAG, NUMCARD , CodTipo 
                        FROM
                        (
                            SELECT
                            case when g.Tipo is null then P.TipPag else 'V' end as TipPag, A.CODPAG, Sum(B.NETRIGA) AS TOTPAG, case when p.TipPag = 'X' then a.NUMCARD else 0 end as NUMCARD,
	                        case when g.Tipo is null then '' else e.CodTipo end as CodTipo   
                            FROM
                            PELBEVO_VEN_T AS A
                            JOIN
                            PELBEVO_VEN_R AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
                            JOIN
                            PELBEVO_CONDPAG AS P ON A.CODPAG = P.CODPAG
	                        left join 
	                        PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = a.CODPAG 
	                        left join PELBEVO_GIFTCARD_USED as e on a.ID_LOCALE = e.idVendita
                            WHERE A.CODPAG <> '-1' AND A.CODMAG = @codmag AND A.NUMCAS = @numcas and cast(A.DATSCO as date) = @data  And isnull(numfat,0) = 0 and isnull(numncre,0) = 0
                            Group by g.Tipo, P.TIPPAG, A.CODPAG, P.DescPag, P.Ordine, a.NUMCARD, e.CodTipo   

                            UNION ALL

                            SELECT
                            case when g.Tipo is null then P.TipPag else 'V' end as TipPag, B.CODPAG, 
                            sum(case when e.importo is null then b.importo else e.IMPORTO end) AS TOTPAG, case when p.TipPag = 'X' then a.NUMCARD else 0 end as NUMCARD,
	                        case when g.Tipo is null then '' else e.CodTipo end as CodTipo    
	                        FROM
                            PELBEVO_VEN_T AS A
                            JOIN
                            PELBEVO_VEN_P AS B ON A.ID_LOCALE = B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
                            JOIN
                            PELBEVO_CONDPAG AS P ON B.CODPAG = P.CODPAG
	                        left join 
	                        PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = b.CODPAG 
	                        left join PELBEVO_GIFTCARD_USED as e on a.ID_LOCALE = e.idVendita and e.Tipo = g.Tipo
                            WHERE A.CODPAG = '-1' AND A.CODMAG = @codmag AND A.NUMCAS = @numcas and cast(A.DATSCO as date) = @data  And isnull(numfat,0) = 0 and isnull(numncre,0) = 0
                                 and g.Tipo is not null                           
                            Group by g.Tipo, P.TIPPAG, B.CODPAG, P.DescPag, A.CODPAG, P.Ordine , A.numcard,  e.CodTipo
				
                            UNION ALL

                            SELECT
                            case when g.Tipo is null then P.TipPag else 'V' end as TipPag, B.CODPAG, 
                            sum(b.importo) AS TOTPAG, case when p.TipPag = 'X' then a.NUMCARD else 0 end as NUMCARD,
                            '' as CodTipo
                            FROM
                            PELBEVO_VEN_T AS A
                            JOIN
                            PELBEVO_VEN_P AS B ON A.ID_LOCALE = B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
                            JOIN
                            PELBEVO_CONDPAG AS P ON B.CODPAG = P.CODPAG
                            left join
                            PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = b.CODPAG                            
                            WHERE A.CODPAG = '-1' AND A.CODMAG = @codmag AND A.NUMCAS = @numcas and cast(A.DATSCO as date) = @data  And isnull(numfat,0) = 0 and isnull(numncre,0) = 0
							    and g.Tipo is null
                            Group by g.Tipo, P.TIPPAG, B.CODPAG, P.DescPag, A.CODPAG, P.Ordine , A.numcard

                        ) AS TIPPAG
       
                        Group by TIPPAG, CODPAG, NUMCARD, CodTipo ";

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                // Names are given without '@'. cast(A.DATSCO as date) = @data again needs a
                // midnight value to match any sale.
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                database.AddInParameter(dbCommand1, "numcas", DbType.Int32, NumCass);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        RetailDay_IncassiVendite Riga = new RetailDay_IncassiVendite();
                        // PopolaIncassiVendite maps the gift card type (CodTipo) into
                        // CodiceVoucher. It is an empty string for ordinary payments.
                        PopolaIncassiVendite(dr, ref Riga);
                        RetailIncassiVendite.Add(Riga);
                    }
                }
            }
            return RetailIncassiVendite;
        }


        /// <summary>
        /// This is the multi-register form of GetIncassiVendite. It has the same empty-list rule
        /// for NumCasse.
        /// </summary>
        public virtual List<RetailDay_IncassiVendite> GetIncassiVenditeAll(DateTime Data, string WhsCode, List<short> NumCasse)
        {
            List<RetailDay_IncassiVendite> RetailIncassiVendite = new List<RetailDay_IncassiVendite>();
            // The register list is joined once and pasted into all three branches.
            string casse = string.Join(",", NumCasse);

            // This is GetIncassiVendite's text with '= @numcas' replaced by the IN list in each
            // branch. Rows from different registers with the same type, code, card number and gift
            // card type are summed into one.
            string sql = @"SELECT TIPPAG as TIPO, CODPAG, sum(TOTPAG) AS TOTPAG, NUMCARD , CodTipo 
                        FROM
                        (
                            SELECT
                            case when g.Tipo is null then P.TipPag else 'V' end as TipPag, A.CODPAG, Sum(B.NETRIGA) AS TOTPAG, case when p.TipPag = 'X' then a.NUMCARD else 0 end as NUMCARD,
	                        case when g.Tipo is null then '' else e.CodTipo end as CodTipo   
                            FROM
                            PELBEVO_VEN_T AS A
                            JOIN
                            PELBEVO_VEN_R AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
                            JOIN
                            PELBEVO_CONDPAG AS P ON A.CODPAG = P.CODPAG
	                        left join 
	                        PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = a.CODPAG 
	                        left join PELBEVO_GIFTCARD_USED as e on a.ID_LOCALE = e.idVendita
                            WHERE A.CODPAG <> '-1' AND A.CODMAG = @codmag AND A.NUMCAS in (" + casse + @") and cast(A.DATSCO as date) = @data  And isnull(numfat,0) = 0 and isnull(numncre,0) = 0
                            Group by g.Tipo, P.TIPPAG, A.CODPAG, P.DescPag, P.Ordine, a.NUMCARD, e.CodTipo   

                            UNION ALL

                            SELECT
                            case when g.Tipo is null then P.TipPag else 'V' end as TipPag, B.CODPAG, 
                            sum(case when e.importo is null then b.importo else e.IMPORTO end) AS TOTPAG, case when p.TipPag = 'X' then a.NUMCARD else 0 end as NUMCARD,
	                        case when g.Tipo is null then '' else e.CodTipo end as CodTipo    
	                        FROM
                            PELBEVO_VEN_T AS A
                            JOIN
                            PELBEVO_VEN_P AS B ON A.ID_LOCALE = B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
                            JOIN
                            PELBEVO_CONDPAG AS P ON B.CODPAG = P.CODPAG
	                        left join 
	                        PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = b.CODPAG 
	                        left join PELBEVO_GIFTCARD_USED as e on a.ID_LOCALE = e.idVendita and e.Tipo = g.Tipo
                            WHERE A.CODPAG = '-1' AND A.CODMAG = @codmag AND A.NUMCAS in (" + casse + @") and cast(A.DATSCO as date) = @data  And isnull(numfat,0) = 0 and isnull(numncre,0) = 0
                                 and g.Tipo is not null                           
                            Group by g.Tipo, P.TIPPAG, B.CODPAG, P.DescPag, A.CODPAG, P.Ordine , A.numcard,  e.CodTipo
				
                            UNION ALL

                            SELECT
                            case when g.Tipo is null then P.TipPag else 'V' end as TipPag, B.CODPAG, 
                            sum(b.importo) AS TOTPAG, case when p.TipPag = 'X' then a.NUMCARD else 0 end as NUMCARD,
                            '' as CodTipo
                            FROM
                            PELBEVO_VEN_T AS A
                            JOIN
                            PELBEVO_VEN_P AS B ON A.ID_LOCALE = B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
                            JOIN
                            PELBEVO_CONDPAG AS P ON B.CODPAG = P.CODPAG
                            left join
                            PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = b.CODPAG                            
                            WHERE A.CODPAG = '-1' AND A.CODMAG = @codmag AND A.NUMCAS in (" + casse + @") and cast(A.DATSCO as date) = @data  And isnull(numfat,0) = 0 and isnull(numncre,0) = 0
							    and g.Tipo is null
                            Group by g.Tipo, P.TIPPAG, B.CODPAG, P.DescPag, A.CODPAG, P.Ordine , A.numcard

                        ) AS TIPPAG
       
                        Group by TIPPAG, CODPAG, NUMCARD, CodTipo ";

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        RetailDay_IncassiVendite Riga = new RetailDay_IncassiVendite();
                        PopolaIncassiVendite(dr, ref Riga);
                        RetailIncassiVendite.Add(Riga);
                    }
                }
            }
            return RetailIncassiVendite;
        }

        /// <summary>
        /// This builds VAT takings per rate for one register and day. It returns the fiscal
        /// printer's figures from the stored closing when the closing has non-zero detail rows, and
        /// otherwise only the figures computed from sales.
        /// </summary>
        public virtual List<Corrispettivi> GetCorrispettivi(DateTime Data, string WhsCode, int NumCass)
        {
            // This runs first so that RT detail rows missing PERCIVA get the rate from the
            // matching REPARTO in PELBEVO_RETAIL_DAY_DETAIL. The RT query joins on that rate, so rows
            // left null would find no sales.
            CheckDetailRT();
            List<Corrispettivi> Corrispettivo = new List<Corrispettivi>();

            #region Selezione Retail
            // This query only tests whether a 'C' row exists. Its columns are never read.
            string sqlRetail = @"select * from pelbevo_retail_day 
                                      where CODMAG = @codmag and NUMCAS = @numcas and cast(DATA as date) = @data and tiporiga = 'C'";
            bool retailFind = false;

            // The RT side takes only the closing with the highest INVIATO among that day's rows
            // not in state 'X', and drops zero-amount RT lines. The right join keeps every RT line
            // even when no sales match its rate. The computed side works out the net value as the
            // line total divided by (1 + rate/100), rounded to 2 decimals, and the tax as the
            // total minus that net. For example, 122.00 at 22% gives 100.00 net and 22.00 tax, and
            // 10.00 at 22% gives 8.1967, rounded to 8.20 net and 1.80 tax. Rounding is done per
            // rate, code and RtType before summing, so the total always equals net plus tax.
            string sqlRetailRiga = @"select '' as RtType, Code, Name , PRCIVA , Rate, 
	                                --case when totale -imponibileRounded - b.imposta <> 0 then imponibileRounded +(totale - imponibileRounded - b.imposta) else imponibileRounded end as Imponibile, 
                                    B.imponibileRounded as Imponibile,
	                                b.Imposta, Totale, b.REPARTO, c.IMPONIBILE as ImponibileRt, c.Imposta as ImpostaRT, c.imposta + c.imponibile as TotaleRT
                                from(
                                    select PRCIVA, Rate, [Code], [Name], reparto, sum(imponibileRounded) as imponibileRounded, sum(imposta) as imposta, sum(totale) as Totale
	                                from (
                                        select *, round(imponibile, 2) as imponibileRounded, (Totale - round(imponibile , 2)) as imposta
                                        from(
                                        SELECT max(REPARTO) as reparto, PRCIVA, dbo.GetVATRate(Code) as Rate, [Code], [Name], SUM(netriga / (1 + prciva / 100)) as Imponibile, round(sum(NETRIGA), 2) as Totale
                                            FROM PELBEVO_VEN_R AS A
                                            JOIN PELBEVO_VEN_T AS T ON A.ID_LOCALE = T.ID_LOCALE AND A.CODMAG = T.CODMAG and A.NUMCAS = T.NUMCAS
                                            JOIN OVTG AS B ON A.CODIVA = B.Code
                                            WHERE A.TIPRIGA not In('C', 'X') and cast(T.DATSCO as date) = @data AND T.CODMAG = @codmag AND T.NUMCAS = @numcas And isnull(numfat, 0) = 0 and isnull(numncre, 0) = 0
                                            Group by PRCIVA, Rate, [Code], [Name], t.RtType
                                        ) as A
                                    ) as AA group by PRCIVA, Rate, [Code], [Name], reparto
                                ) as B
                                right join(
                                    select b.*
                                    from PELBEVO_RETAIL_DAY a
                                    join PELBEVO_RETAIL_DAY_DETAIL_RT b on a.[UID] = b.[UID]
                                    where a.CODMAG = @codmag and NUMCAS = @numcas and cast(DATA as date) = @data
                                         and isnull(a.Stato, '') <> 'X' 	
	                                     and a.INVIATO = (SELECT max(inviato) from [PELBEVO_RETAIL_DAY] f where a.CODMAG = f.CODMAG and a.DATA = f.DATA and a.NUMCAS = f.NUMCAS and isnull(f.Stato, '') <> 'X' )
                                         and b.IMPONIBILE <> 0
            ) as c on b.PRCIVA = c.PERCIVA";

            #endregion

            #region Selezione Calcolo

            // This returns one row per VAT code and RtType, so 'V' sales and 'R' returns at the
            // same 22% code come back as two rows. When several departments share one code,
            // max(REPARTO) keeps only the highest department number.
            string sql = @"select RtType, Code, Name , PRCIVA , Rate, 
		                        --case when totale - imponibileRounded - imposta <> 0 then imponibileRounded + (totale - imponibileRounded - imposta) else imponibileRounded end as Imponibile, 
                                B.imponibileRounded as Imponibile,
		                        Imposta, Totale, REPARTO  
	                        from (
		                        select *, round(imponibile , 2) as imponibileRounded, (Totale - round(imponibile , 2)) as imposta
		                        from (
		                        SELECT max(REPARTO) as reparto, PRCIVA, dbo.GetVATRate(Code) as Rate, [Code], [Name],t.RtType, SUM(netriga/(1+prciva/100)) as Imponibile, round(sum(NETRIGA), 2) as Totale
			                        FROM PELBEVO_VEN_R AS A 
			                        JOIN PELBEVO_VEN_T AS T ON A.ID_LOCALE = T.ID_LOCALE AND A.CODMAG = T.CODMAG and A.NUMCAS = T.NUMCAS
			                        JOIN OVTG AS B ON A.CODIVA = B.Code
			                        WHERE  A.TIPRIGA not In('C', 'X') and cast(T.DATSCO as date) = @data AND T.CODMAG = @codmag AND T.NUMCAS = @numcas And isnull(numfat,0) = 0 and isnull(numncre,0) = 0
			                        Group by PRCIVA, Rate, [Code], [Name], t.RtType  	
		                        ) as A
	                        ) as B";

            #endregion

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sqlRetail))
            {
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                database.AddInParameter(dbCommand1, "numcas", DbType.Int32, NumCass);
                using (IDataReader drRetail = database.ExecuteReader(dbCommand1))
                {
                    // This only records whether a closing row exists for the day. It decides how
                    // the fallback rows below are flagged.
                    retailFind = drRetail.Read();
                }
                // A closing in state 'X', or one whose RT lines are all zero, still sets
                // retailFind above, even though this query leaves it out. The fallback then runs
                // with retailFind true and zeroes every RT figure.
                dbCommand1.CommandText = sqlRetailRiga;
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        Corrispettivi Riga = new Corrispettivi();
                        // On rows built here, Imponibile, Imposta, Totale and the VAT code fields
                        // come from the sales side of the right join. They are null when no sales
                        // match the RT line's rate.
                        PopolaCorrispettivi(dr, ref Riga);
                        Riga.ImponibileRT = DataUtils.ReadDecimal(dr["ImponibileRt"]);
                        Riga.ImpostaRT = DataUtils.ReadDecimal(dr["ImpostaRT"]);
                        Riga.TotaleRT = DataUtils.ReadDecimal(dr["TotaleRT"]);
                        Riga.RTDataFromRetail = true;
                        Corrispettivo.Add(Riga);
                    }
                }
            }
            // The fallback runs only when the closing query returned no rows. In that case the
            // rows come from sales alone, split by RtType.
            if (Corrispettivo.Count == 0)
            {
                // This command is separate from the one above, so its parameters are bound again.
                using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
                {
                    database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                    database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                    database.AddInParameter(dbCommand1, "numcas", DbType.Int32, NumCass);
                    using (IDataReader dr = database.ExecuteReader(dbCommand1))
                    {
                        while (dr.Read())
                        {
                            Corrispettivi Riga = new Corrispettivi();
                            PopolaCorrispettivi(dr, ref Riga);
                            // When a closing exists, or the day is not today, the RT figures are
                            // set to zero and flagged as coming from the closing. For today with
                            // no closing yet, they keep the Corrispettivi defaults and are not
                            // flagged, which leaves them open for live printer data.
                            if (retailFind)
                            {
                                // Each computed row gets the same zeros, because the RT query came
                                // back empty and there is no per-rate RT value to show.
                                Riga.ImponibileRT = 0;
                                Riga.ImpostaRT = 0;
                                Riga.TotaleRT = 0;
                                Riga.RTDataFromRetail = true;

                            }
                            else
                            {
                                // This compares the full DateTime with today's midnight. A Data
                                // with a time part never equals today, so it takes the zeroed
                                // branch.
                                if (Data.CompareTo(DateTime.Today.Date) != 0)
                                {
                                    // With no closing and a day other than today, the row is
                                    // handled as if a closing existed: RT figures zero and flagged
                                    // as from the closing.
                                    Riga.ImponibileRT = 0;
                                    Riga.ImpostaRT = 0;
                                    Riga.TotaleRT = 0;
                                    Riga.RTDataFromRetail = true;
                                }
                            }
                            Corrispettivo.Add(Riga);
                        }
                    }
                }
            }
            // The list holds either RT-matched rows or fallback rows, never both.
            return Corrispettivo;
        }


        /// <summary>
        /// The sales side covers every register in NumCasse. The closing lookup and the RT figures
        /// still use the single NumCass. The empty-list rule for NumCasse applies.
        /// </summary>
        public virtual List<Corrispettivi> GetCorrispettiviAll(DateTime Data, string WhsCode, int NumCass, List<short> NumCasse)
        {
            // This runs the same update of missing RT rates as GetCorrispettivi before any read.
            CheckDetailRT();
            List<Corrispettivi> Corrispettivo = new List<Corrispettivi>();
            // Registers 1 and 2 give "1,2". That list reaches only the sales parts of both
            // queries.
            string casse = string.Join(",", NumCasse);

            #region Selezione Retail

            string sqlRetail = @"select * from pelbevo_retail_day 
                                      where CODMAG = @codmag and NUMCAS = @numcas and cast(DATA as date) = @data and tiporiga = 'C'";
            bool retailFind = false;

            // This is the same as GetCorrispettivi's RT query except for the IN list in the sales
            // part. @numcas is still needed by the RT part.
            string sqlRetailRiga = @"select '' as RtType, Code, Name , PRCIVA , Rate, 
	                                --case when totale -imponibileRounded - b.imposta <> 0 then imponibileRounded +(totale - imponibileRounded - b.imposta) else imponibileRounded end as Imponibile, 
                                    B.imponibileRounded as Imponibile,
	                                b.Imposta, Totale, b.REPARTO, c.IMPONIBILE as ImponibileRt, c.Imposta as ImpostaRT, c.imposta + c.imponibile as TotaleRT
                                from(
                                    select PRCIVA, Rate, [Code], [Name], reparto, sum(imponibileRounded) as imponibileRounded, sum(imposta) as imposta, sum(totale) as Totale
	                                from (
                                        select *, round(imponibile, 2) as imponibileRounded, (Totale - round(imponibile , 2)) as imposta
                                        from(
                                        SELECT max(REPARTO) as reparto, PRCIVA, dbo.GetVATRate(Code) as Rate, [Code], [Name], SUM(netriga / (1 + prciva / 100)) as Imponibile, round(sum(NETRIGA), 2) as Totale
                                            FROM PELBEVO_VEN_R AS A
                                            JOIN PELBEVO_VEN_T AS T ON A.ID_LOCALE = T.ID_LOCALE AND A.CODMAG = T.CODMAG and A.NUMCAS = T.NUMCAS
                                            JOIN OVTG AS B ON A.CODIVA = B.Code
                                            WHERE A.TIPRIGA not In('C', 'X') and cast(T.DATSCO as date) = @data AND T.CODMAG = @codmag AND T.NUMCAS in (" + casse + @") And isnull(numfat, 0) = 0 and isnull(numncre, 0) = 0
                                            Group by PRCIVA, Rate, [Code], [Name], t.RtType
                                        ) as A
                                    ) as AA group by PRCIVA, Rate, [Code], [Name], reparto
                                ) as B
                                right join(
                                    select b.*
                                    from PELBEVO_RETAIL_DAY a
                                    join PELBEVO_RETAIL_DAY_DETAIL_RT b on a.[UID] = b.[UID]
                                    where a.CODMAG = @codmag and NUMCAS = @numcas and cast(DATA as date) = @data
                                         and isnull(a.Stato, '') <> 'X' 	
	                                     and a.INVIATO = (SELECT max(inviato) from [PELBEVO_RETAIL_DAY] f where a.CODMAG = f.CODMAG and a.DATA = f.DATA and a.NUMCAS = f.NUMCAS and isnull(f.Stato, '') <> 'X' )                                   
                                         and b.IMPONIBILE <> 0
                            ) as c on b.PRCIVA = c.PERCIVA";
            #endregion

            #region Selezione Calcolo

            // This is the same computed query as in GetCorrispettivi, with the IN list. A VAT code
            // sold on several listed registers gives one row per RtType, summed across them.
            string sql = @"select RtType, Code, Name , PRCIVA , Rate, 
		                        --case when totale - imponibileRounded - imposta <> 0 then imponibileRounded + (totale - imponibileRounded - imposta) else imponibileRounded end as Imponibile, 
                                B.imponibileRounded as Imponibile,
		                        Imposta, Totale, REPARTO  
	                        from (
		                        select *, round(imponibile , 2) as imponibileRounded, (Totale - round(imponibile , 2)) as imposta
		                        from (
		                        SELECT max(REPARTO) as reparto, PRCIVA, dbo.GetVATRate(Code) as Rate, [Code], [Name],t.RtType, SUM(netriga/(1+prciva/100)) as Imponibile, round(sum(NETRIGA), 2) as Totale
			                        FROM PELBEVO_VEN_R AS A 
			                        JOIN PELBEVO_VEN_T AS T ON A.ID_LOCALE = T.ID_LOCALE AND A.CODMAG = T.CODMAG and A.NUMCAS = T.NUMCAS
			                        JOIN OVTG AS B ON A.CODIVA = B.Code
			                        WHERE  A.TIPRIGA not In('C', 'X') and cast(T.DATSCO as date) = @data AND T.CODMAG = @codmag AND T.NUMCAS in (" + casse + @") And isnull(numfat,0) = 0 and isnull(numncre,0) = 0
			                        Group by PRCIVA, Rate, [Code], [Name], t.RtType  	
		                        ) as A
	                        ) as B";

            #endregion

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sqlRetail))
            {
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                // numcas is bound for the closing lookup and for the RT side of sqlRetailRiga.
                database.AddInParameter(dbCommand1, "numcas", DbType.Int32, NumCass);
                using (IDataReader drRetail = database.ExecuteReader(dbCommand1))
                {
                    retailFind = drRetail.Read();
                }
                dbCommand1.CommandText = sqlRetailRiga;
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        Corrispettivi Riga = new Corrispettivi();
                        PopolaCorrispettivi(dr, ref Riga);
                        Riga.ImponibileRT = DataUtils.ReadDecimal(dr["ImponibileRt"]);
                        Riga.ImpostaRT = DataUtils.ReadDecimal(dr["ImpostaRT"]);
                        Riga.TotaleRT = DataUtils.ReadDecimal(dr["TotaleRT"]);
                        Riga.RTDataFromRetail = true;
                        Corrispettivo.Add(Riga);
                    }
                }
            }
            // As in GetCorrispettivi, this falls back to computed sales only when the RT query
            // returned nothing.
            if (Corrispettivo.Count == 0)
            {
                using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
                {
                    // Only data and codmag are bound here, because the fallback text filters
                    // registers through the IN list.
                    database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                    database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                    using (IDataReader dr = database.ExecuteReader(dbCommand1))
                    {
                        while (dr.Read())
                        {
                            Corrispettivi Riga = new Corrispettivi();
                            PopolaCorrispettivi(dr, ref Riga);
                            // retailFind reflects only the closing of NumCass. With several
                            // registers, the RT zeroing depends on that one register.
                            if (retailFind)
                            {
                                Riga.ImponibileRT = 0;
                                Riga.ImpostaRT = 0;
                                Riga.TotaleRT = 0;
                                Riga.RTDataFromRetail = true;

                            }
                            else
                            {
                                // The same rule applies as in GetCorrispettivi: any Data other
                                // than today's midnight marks the RT figures as zero from the
                                // closing.
                                if (Data.CompareTo(DateTime.Today.Date) != 0)
                                {
                                    Riga.ImponibileRT = 0;
                                    Riga.ImpostaRT = 0;
                                    Riga.TotaleRT = 0;
                                    Riga.RTDataFromRetail = true;
                                }
                            }
                            Corrispettivo.Add(Riga);
                        }
                    }
                }
            }
            return Corrispettivo;
        }

        /// <summary>
        /// This returns a single row of cash figures for one register and day. If the query returns
        /// no row, an empty CashDetail is returned.
        /// </summary>
        public virtual CashDetail GetCashDetail(DateTime Data, string WhsCode, int NumCass)
        {
            // This starts as an empty CashDetail, so the caller never gets null.
            CashDetail Dettaglio = new CashDetail();

            // FondoCassa is the day's closing amounts plus active float movements (TIPOPAG 'F').
            // Cassaforte is a running total for the whole store through the given day, across all
            // registers: 'C' movements add and 'B' movements subtract. ContanteAssegni is the cash
            // and cheque takings (TipPag 'C' and 'A') from receipts, split payments and gift card
            // sales. VersamentiDaCliente and PrelieviDiCassa are cash and cheque movements of
            // types 'E' and 'U'. DenaroNelCassetto is those takings plus 'E' movements, minus
            // every other movement except 'F' and 'B', plus the float.
            string sql = @"	select (

                            SELECT isnull(sum(TOTPAG),0) AS TOTPAG  
                            from (
	                            SELECT isnull(sum(IMPORTO),0) AS TOTPAG
	                            FROM PELBEVO_RETAIL_DAY 
	                            WHERE CODMAG = @codmag AND NUMCAS = @numcas and cast(DATA as date) = @data 
	                            union all
	                            select  isnull(SUM(TOTPAG) ,0) AS TOTPAG
	                            from [PELBEVO_VENPAG_T] 
	                            where numcas = @numcas and codmag = @codmag and cast(datPAG as date) = @data and TIPOPAG='F' and isnull(Stato,'A')='A'
	                            ) as FND
                            ) as [FondoCassa],

                            (
	                            SELECT isnull(
		                            SUM( CASE TIPOPAG 
				                            WHEN 'C' THEN TOTPAG  
				                            WHEN 'B' THEN (TOTPAG * -1) 
			                            END ), 0)
	                            FROM PELBEVO_VENPAG_T
	                            WHERE cast(datPAG as date) <= @data AND CODMAG = @codmag 
                                      AND isnull(STATO, 'A') <> 'X'
                            ) as [Cassaforte],

                            (
                            SELECT isnull(sum(TOTPAG),0) AS TOTPAG  
                            FROM
                            (
	                            SELECT P.TIPPAG, P.DescPag, isnull(Sum(B.NETRIGA),0) AS TOTPAG, A.DATSCO As DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VEN_T AS A
	                            JOIN
	                            PELBEVO_VEN_R AS B ON A.ID_LOCALE=B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG<>'-1' AND P.TIPPAG IN ('C', 'A') AND  A.CODMAG = @codmag AND A.NUMCAS = @numcas and cast(A.DATSCO as date) = @data
	                            Group by P.TIPPAG, P.DescPag, A.DATSCO, P.Ordine

	                            UNION ALL

	                            SELECT P.TIPPAG, P.DescPag, isnull(sum(B.IMPORTO),0) AS TOTPAG, A.DATSCO, P.Ordine
	                            FROM
	                            PELBEVO_VEN_T AS A
	                            JOIN
	                            PELBEVO_VEN_P AS B ON A.ID_LOCALE=B.ID_LOCALE and case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG='-1' AND P.TIPPAG IN ('C', 'A') AND A.CODMAG = @codmag AND A.NUMCAS = @numcas  and cast(A.DATSCO as date) = @data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATSCO, P.Ordine

	                            UNION ALL

	                            SELECT P.TIPPAG, P.DescPag, isnull(sum(A.IMPORTO),0) AS TOTPAG, A.DATA, P.Ordine
	                            FROM
	                            PELBEVO_GIFTCARD_P AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE ID_MOV > 0 AND P.TIPPAG IN ('C', 'A') AND A.MAGAZZINO = @codmag AND A.NUMCASSA = @numcas and cast(A.DATA as date) = @data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATA, P.Ordine

                            ) AS TIPPAG
                            ) as [ContanteAssegni],

                            (
                            SELECT isnull(sum(TOTPAG),0) AS TOTPAG 
                            FROM
                            (	
	                            SELECT 	P.TIPPAG, P.DescPag, Sum(isnull(A.TOTPAG, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG<>'-1' AND P.TIPPAG IN ('C', 'A') AND A.TIPOPAG='E' AND A.CODMAG = @codmag AND A.NUMCAS = @numcas and isnull(stato,'') <> 'X' and cast(A.DATPAG as date) = @data
	                            Group by P.TIPPAG, P.DescPag, A.DATPAG, P.Ordine

	                            UNION ALL


	                            SELECT P.TIPPAG, P.DescPag, sum(isnull(B.IMPORTO, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_VENPAG_P AS B ON A.ID_LOCALE=B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG='-1' AND P.TIPPAG IN ('C', 'A') AND A.TIPOPAG='E' AND A.CODMAG=@codmag AND A.NUMCAS=@numcas and isnull(stato,'') <> 'X' and cast(A.DATPAG as date) = @data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATPAG, P.Ordine
                            ) AS TIPPAG
                            ) as [VersamentiDaCliente],

                            (
                            SELECT isnull(sum(TOTPAG),0) AS TOTPAG 
                            FROM
                            (	

	                            SELECT P.TIPPAG, P.DescPag, Sum(isnull(A.TOTPAG, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG <> '-1' AND P.TIPPAG IN ('C', 'A') AND A.TIPOPAG = 'U' AND A.CODMAG = @codmag AND A.NUMCAS=@numcas and isnull(stato,'') <> 'x' and cast(A.DATPAG as date)= @data
	                            Group by P.TIPPAG, P.DescPag, A.DATPAG, P.Ordine

	                            UNION ALL


	                            SELECT P.TIPPAG, P.DescPag, sum(isnull(B.IMPORTO, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_VENPAG_P AS B ON A.ID_LOCALE=B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG='-1' AND P.TIPPAG IN ('C', 'A') AND A.TIPOPAG='U' AND A.CODMAG=@codmag AND A.NUMCAS=@numcas and isnull(stato,'') <> 'x' and cast(A.DATPAG as date)= @data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATPAG, P.Ordine
	
                            ) AS TIPPAG
                            ) as [PrelieviDiCassa],

                            (SELECT isnull(sum(TOTPAG),0) AS TOTPAG 
                            FROM
                            (			
	                            SELECT P.TIPPAG, P.DescPag, Sum(isnull(B.NETRIGA, 0)) AS TOTPAG, A.DATSCO AS DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VEN_T AS A
	                            JOIN
	                            PELBEVO_VEN_R AS B ON A.ID_LOCALE=B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG<>'-1' AND P.TIPPAG IN ('C', 'A') AND  A.CODMAG=@codmag AND A.NUMCAS=@numcas and cast(A.DATSCO as date)=@data
	                            Group by P.TIPPAG, P.DescPag, A.DATSCO, P.Ordine

	                            UNION ALL
	

	                            SELECT P.TIPPAG, P.DescPag, sum(isnull(B.IMPORTO, 0)) AS TOTPAG, A.DATSCO, P.Ordine
	                            FROM
	                            PELBEVO_VEN_T AS A
	                            JOIN
	                            PELBEVO_VEN_P AS B ON A.ID_LOCALE=B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG='-1' AND P.TIPPAG IN ('C', 'A') AND A.CODMAG=@codmag AND A.NUMCAS=@numcas and cast(A.DATSCO as date)=@data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATSCO, P.Ordine

	                            UNION ALL

	                            SELECT P.TIPPAG, P.DescPag, sum(isnull(A.IMPORTO, 0)) AS TOTPAG, A.DATA, P.Ordine
	                            FROM
	                            PELBEVO_GIFTCARD_P AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE ID_MOV > 0 AND P.TIPPAG IN ('C', 'A') AND A.MAGAZZINO=@codmag AND A.NUMCASSA=@numcas and cast(A.DATA as date)=@data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATA, P.Ordine

	                            UNION ALL
	
	                            SELECT P.TIPPAG, P.DescPag, isnull(Sum(CASE A.TIPOPAG WHEN 'E' THEN A.TOTPAG ELSE -1*A.TOTPAG END),0) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG<>'-1' AND P.TIPPAG IN ('C', 'A') and a.tipopag not in('F','B') AND A.CODMAG=@codmag AND A.NUMCAS=@numcas and isnull(stato,'')<>'X' and cast(A.DATPAG as date)=@data
	                            Group by P.TIPPAG, P.DescPag, A.DATPAG, P.Ordine

	                            UNION ALL

	                            SELECT P.TIPPAG, P.DescPag, isnull(sum(case A.Tipopag when 'E' then B.IMPORTO else -1*B.IMPORTO end ),0) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_VENPAG_P AS B ON A.ID_LOCALE=B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG='-1' AND P.TIPPAG IN ('C', 'A') and a.tipopag not in('F','B') AND A.CODMAG=@codmag AND A.NUMCAS=@numcas and isnull(stato,'')<>'X' and cast(A.DATPAG as date)=@data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATPAG, P.Ordine

	                            UNION ALL
	
	                            SELECT '','', Sum(isnull(IMPORTO, 0)) AS TOTPAG, DATA as DATPAG, 1
	                            FROM PELBEVO_RETAIL_DAY 
	                            WHERE CODMAG=@codmag AND NUMCAS=@numcas and cast(DATA as date)=@data 
	                            Group by Data

	                            union all
	
	                            select  '','', isnull(SUM(TOTPAG) ,0) AS TOTPAG, DATPAG, 1
	                            from [PELBEVO_VENPAG_T] 
	                            where numcas=@numcas and codmag=@codmag and cast(datPAG as date) = @data and TIPOPAG='F' and isnull(Stato,'A')='A'
	                            Group by datPAG 

                            ) AS TIPPAG
                            ) as [DenaroNelCassetto]";

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                // data, codmag and numcas are bound without '@' and shared by every subquery. The
                // Cassaforte part uses only data and codmag.
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                // FondoCassa counts float movements only when Stato is null or 'A'. The other
                // movement sums drop only 'X', so a movement in any third state is left out of the
                // float but counted elsewhere.
                database.AddInParameter(dbCommand1, "numcas", DbType.Int32, NumCass);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    // The query is one SELECT of scalar subqueries with no FROM, so it yields one
                    // row. Each isnull turns an empty sum into 0 rather than null.
                    if (dr.Read())
                    {
                        // For example, 300.00 in cash receipts, a 50.00 'E' payment in, a 20.00
                        // 'U' withdrawal and a 150.00 float give DenaroNelCassetto 300 + 50 − 20 +
                        // 150 = 480.00. VersamentiDaCliente is then 50.00 and PrelieviDiCassa
                        // 20.00.
                        Dettaglio = PopolaCashDetail(dr);
                    }
                }
            }
            return Dettaglio;
        }

        /// <summary>
        /// This gives the same figures as GetCashDetail summed over the listed registers.
        /// Cassaforte already covers the whole store either way. The empty-list rule applies.
        /// </summary>
        public virtual CashDetail GetCashDetailAll(DateTime Data, string WhsCode, List<short> NumCasse)
        {
            CashDetail Dettaglio = new CashDetail();
            // The same comma list is pasted into every register filter of the query, including
            // both float sources.
            string casse = string.Join(",", NumCasse);

            // Each register filter of GetCashDetail becomes an IN list here. Cassaforte has no
            // register filter, so it equals the single-register value for the same store and day.
            string sql = @"select (

                            SELECT isnull(sum(TOTPAG),0) AS TOTPAG  
                            from (
	                            SELECT isnull(sum(IMPORTO),0) AS TOTPAG
	                            FROM PELBEVO_RETAIL_DAY 
	                            WHERE CODMAG = @codmag AND NUMCAS in (" + casse + @") and cast(DATA as date) = @data 
	                            union all
	                            select  isnull(SUM(TOTPAG) ,0) AS TOTPAG
	                            from [PELBEVO_VENPAG_T] 
	                            where numcas in (" + casse + @") and codmag = @codmag and cast(datPAG as date) = @data and TIPOPAG='F' and isnull(Stato,'A')='A'
	                            ) as FND
                            ) as [FondoCassa],

                            (
	                            SELECT isnull(
		                            SUM( CASE TIPOPAG 
				                            WHEN 'C' THEN TOTPAG  
				                            WHEN 'B' THEN (TOTPAG * -1) 
			                            END ), 0)
	                            FROM PELBEVO_VENPAG_T
	                            WHERE cast(datPAG as date) <= @data AND CODMAG = @codmag 
                                      AND isnull(STATO, 'A') <> 'X'
                            ) as [Cassaforte],

                            (
                            SELECT isnull(sum(TOTPAG),0) AS TOTPAG  
                            FROM
                            (
	                            SELECT P.TIPPAG, P.DescPag, isnull(Sum(B.NETRIGA),0) AS TOTPAG, A.DATSCO As DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VEN_T AS A
	                            JOIN
	                            PELBEVO_VEN_R AS B ON A.ID_LOCALE=B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG<>'-1' AND P.TIPPAG IN ('C', 'A') AND  A.CODMAG = @codmag AND A.NUMCAS in (" + casse + @") and cast(A.DATSCO as date) = @data
	                            Group by P.TIPPAG, P.DescPag, A.DATSCO, P.Ordine

	                            UNION ALL

	                            SELECT P.TIPPAG, P.DescPag, isnull(sum(B.IMPORTO),0) AS TOTPAG, A.DATSCO, P.Ordine
	                            FROM
	                            PELBEVO_VEN_T AS A
	                            JOIN
	                            PELBEVO_VEN_P AS B ON A.ID_LOCALE=B.ID_LOCALE and case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG='-1' AND P.TIPPAG IN ('C', 'A') AND A.CODMAG = @codmag AND A.NUMCAS in (" + casse + @")  and cast(A.DATSCO as date) = @data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATSCO, P.Ordine

	                            UNION ALL

	                            SELECT P.TIPPAG, P.DescPag, isnull(sum(A.IMPORTO),0) AS TOTPAG, A.DATA, P.Ordine
	                            FROM
	                            PELBEVO_GIFTCARD_P AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE ID_MOV > 0 AND P.TIPPAG IN ('C', 'A') AND A.MAGAZZINO = @codmag AND A.NUMCASSA in (" + casse + @") and cast(A.DATA as date) = @data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATA, P.Ordine

                            ) AS TIPPAG
                            ) as [ContanteAssegni],

                            (
                            SELECT isnull(sum(TOTPAG),0) AS TOTPAG 
                            FROM
                            (	
	                            SELECT 	P.TIPPAG, P.DescPag, Sum(isnull(A.TOTPAG, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG<>'-1' AND P.TIPPAG IN ('C', 'A') AND A.TIPOPAG='E' AND A.CODMAG = @codmag AND A.NUMCAS in (" + casse + @") and isnull(stato,'') <> 'X' and cast(A.DATPAG as date) = @data
	                            Group by P.TIPPAG, P.DescPag, A.DATPAG, P.Ordine

	                            UNION ALL


	                            SELECT P.TIPPAG, P.DescPag, sum(isnull(B.IMPORTO, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_VENPAG_P AS B ON A.ID_LOCALE=B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG='-1' AND P.TIPPAG IN ('C', 'A') AND A.TIPOPAG='E' AND A.CODMAG=@codmag AND A.NUMCAS in (" + casse + @") and isnull(stato,'') <> 'X' and cast(A.DATPAG as date) = @data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATPAG, P.Ordine
                            ) AS TIPPAG
                            ) as [VersamentiDaCliente],

                            (
                            SELECT isnull(sum(TOTPAG),0) AS TOTPAG 
                            FROM
                            (	

	                            SELECT P.TIPPAG, P.DescPag, Sum(isnull(A.TOTPAG, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG <> '-1' AND P.TIPPAG IN ('C', 'A') AND A.TIPOPAG = 'U' AND A.CODMAG = @codmag AND A.NUMCAS in (" + casse + @") and isnull(stato,'') <> 'x' and cast(A.DATPAG as date)= @data
	                            Group by P.TIPPAG, P.DescPag, A.DATPAG, P.Ordine

	                            UNION ALL


	                            SELECT P.TIPPAG, P.DescPag, sum(isnull(B.IMPORTO, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_VENPAG_P AS B ON A.ID_LOCALE=B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG='-1' AND P.TIPPAG IN ('C', 'A') AND A.TIPOPAG='U' AND A.CODMAG=@codmag AND A.NUMCAS in (" + casse + @") and isnull(stato,'') <> 'x' and cast(A.DATPAG as date)= @data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATPAG, P.Ordine
	
                            ) AS TIPPAG
                            ) as [PrelieviDiCassa],

                            (SELECT isnull(sum(TOTPAG),0) AS TOTPAG 
                            FROM
                            (			
	                            SELECT P.TIPPAG, P.DescPag, Sum(isnull(B.NETRIGA, 0)) AS TOTPAG, A.DATSCO AS DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VEN_T AS A
	                            JOIN
	                            PELBEVO_VEN_R AS B ON A.ID_LOCALE=B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG <>'-1' AND P.TIPPAG IN ('C', 'A') AND  A.CODMAG = @codmag AND A.NUMCAS in (" + casse + @") and cast(A.DATSCO as date)=@data
	                            Group by P.TIPPAG, P.DescPag, A.DATSCO, P.Ordine

	                            UNION ALL
	

	                            SELECT P.TIPPAG, P.DescPag, sum(isnull(B.IMPORTO, 0)) AS TOTPAG, A.DATSCO, P.Ordine
	                            FROM
	                            PELBEVO_VEN_T AS A
	                            JOIN
	                            PELBEVO_VEN_P AS B ON A.ID_LOCALE=B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG='-1' AND P.TIPPAG IN ('C', 'A') AND A.CODMAG = @codmag AND A.NUMCAS in (" + casse + @") and cast(A.DATSCO as date)=@data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATSCO, P.Ordine

	                            UNION ALL

	                            SELECT P.TIPPAG, P.DescPag, sum(isnull(A.IMPORTO, 0)) AS TOTPAG, A.DATA, P.Ordine
	                            FROM
	                            PELBEVO_GIFTCARD_P AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE ID_MOV > 0 AND P.TIPPAG IN ('C', 'A') AND A.MAGAZZINO=@codmag AND A.NUMCASSA in (" + casse + @") and cast(A.DATA as date)=@data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATA, P.Ordine

	                            UNION ALL
	
	                            SELECT P.TIPPAG, P.DescPag, isnull(Sum(CASE A.TIPOPAG WHEN 'E' THEN A.TOTPAG ELSE -1*A.TOTPAG END),0) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG<>'-1' AND P.TIPPAG IN ('C', 'A') and a.tipopag not in('F','B') AND A.CODMAG=@codmag AND A.NUMCAS in (" + casse + @") and isnull(stato,'')<>'X' and cast(A.DATPAG as date)=@data
	                            Group by P.TIPPAG, P.DescPag, A.DATPAG, P.Ordine

	                            UNION ALL

	                            SELECT P.TIPPAG, P.DescPag, isnull(sum(case A.Tipopag when 'E' then B.IMPORTO else -1*B.IMPORTO end ),0) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_VENPAG_P AS B ON A.ID_LOCALE=B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG ='-1' AND P.TIPPAG IN ('C', 'A') and a.tipopag not in('F','B') AND A.CODMAG = @codmag AND A.NUMCAS in (" + casse + @") and isnull(stato,'')<>'X' and cast(A.DATPAG as date)=@data
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATPAG, P.Ordine

	                            UNION ALL
	
	                            SELECT '','', Sum(isnull(IMPORTO, 0)) AS TOTPAG, DATA as DATPAG, 1
	                            FROM PELBEVO_RETAIL_DAY 
	                            WHERE CODMAG = @codmag AND NUMCAS in (" + casse + @") and cast(DATA as date)=@data 
	                            Group by Data

	                            union all
	
	                            select  '','', isnull(SUM(TOTPAG) ,0) AS TOTPAG, DATPAG, 1
	                            from [PELBEVO_VENPAG_T] 
	                            where numcas in (" + casse + @") and codmag=@codmag and cast(datPAG as date) = @data and TIPOPAG='F' and isnull(Stato,'A')='A'
	                            Group by datPAG 

                            ) AS TIPPAG
                            ) as [DenaroNelCassetto]";

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                // Only data and codmag are bound, and the registers come from the text.
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    // As in GetCashDetail, the query has no FROM and always returns one row.
                    if (dr.Read())
                    {
                        Dettaglio = PopolaCashDetail(dr);
                    }
                }
            }
            return Dettaglio;

        }
        /// <summary>
        /// ContateAssegni sums cash and cheque customer payments of type 'E'. VersamentiConCarta
        /// sums the same for payment types B, R and Z. The day filter is applied after grouping by
        /// DATPAG, so every non-cancelled movement of the register is grouped before those of other
        /// days are dropped.
        /// </summary>
        public virtual CustomerPaymentDetail GetCustomerPaymentDetail(DateTime Data, string WhsCode, int NumCass)
        {
            CustomerPaymentDetail CustomerPaymentDetail = new CustomerPaymentDetail();

            // ContateAssegni uses the same sources and filters as VersamentiDaCliente in
            // GetCashDetail, with the date test moved outside. For one register and day, both give
            // the same total.
            string sql = @"	Select 
                            (
                            SELECT isnull(sum(TOTPAG),0) AS TOTPAG 
                            FROM
                            (	
	                            SELECT 	P.TIPPAG, P.DescPag, Sum(isnull(A.TOTPAG, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG<>'-1' AND P.TIPPAG IN ('C', 'A') AND A.TIPOPAG='E' AND A.CODMAG=@codmag AND A.NUMCAS=@numcas and isnull(stato,'')<>'X'
	                            Group by P.TIPPAG, P.DescPag, A.DATPAG, P.Ordine

	                            UNION ALL

	                            SELECT P.TIPPAG, P.DescPag, sum(isnull(B.IMPORTO, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_VENPAG_P AS B ON A.ID_LOCALE=B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG='-1' AND P.TIPPAG IN ('C', 'A') AND A.TIPOPAG='E' AND A.CODMAG=@codmag AND A.NUMCAS=@numcas and isnull(stato,'')<>'X'
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATPAG, P.Ordine
                            ) AS TIPPAG
                            WHERE cast(DATPAG as date) = @data 
                            ) as [ContateAssegni],

                            (
                            SELECT isnull(sum(TOTPAG),0) AS TOTPAG 
                            FROM
                            (
	
	                            SELECT 	P.TIPPAG, P.DescPag, Sum(isnull(A.TOTPAG, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG<>'-1' AND P.TIPPAG IN ('B', 'R', 'Z') AND A.TIPOPAG='E' AND A.CODMAG=@codmag AND A.NUMCAS=@numcas and isnull(stato,'')<>'X'
	                            Group by P.TIPPAG, P.DescPag, A.DATPAG, P.Ordine

	                            UNION ALL

	                            SELECT P.TIPPAG, P.DescPag, sum(isnull(B.IMPORTO, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_VENPAG_P AS B ON A.ID_LOCALE=B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG='-1' AND P.TIPPAG IN ('B', 'R', 'Z') AND A.TIPOPAG='E' AND A.CODMAG=@codmag AND A.NUMCAS=@numcas and isnull(stato,'')<>'X'
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATPAG, P.Ordine
                            ) AS TIPPAG
                            WHERE cast(DATPAG as date) = @data
                            ) as [VersamentiConCarta]";

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                // numcas limits both figures. There is no sales or gift card source here, only
                // PELBEVO_VENPAG_T movements and their split lines in PELBEVO_VENPAG_P.
                database.AddInParameter(dbCommand1, "numcas", DbType.Int32, NumCass);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    // As in GetCashDetail, the SELECT has no FROM and returns one row, and isnull
                    // turns empty sums into 0.
                    if (dr.Read())
                    {
                        CustomerPaymentDetail = PopolaCustomerPaymentDetail(dr);
                    }
                }
            }
            return CustomerPaymentDetail;
        }

        /// <summary>
        /// This is the multi-register form of GetCustomerPaymentDetail, with the same empty-list
        /// rule.
        /// </summary>
        public virtual CustomerPaymentDetail GetCustomerPaymentDetailAll(DateTime Data, string WhsCode, List<short> NumCasse)
        {
            CustomerPaymentDetail CustomerPaymentDetail = new CustomerPaymentDetail();
            // The registers are joined as in the other *All methods and pasted into all four
            // branches.
            string casse = string.Join(",", NumCasse);

            // This is GetCustomerPaymentDetail's text with '= @numcas' turned into IN lists. The
            // date test stays outside the grouped union.
            string sql = @"Select 
                            (
                            SELECT isnull(sum(TOTPAG),0) AS TOTPAG 
                            FROM
                            (	
	                            SELECT 	P.TIPPAG, P.DescPag, Sum(isnull(A.TOTPAG, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG<>'-1' AND P.TIPPAG IN ('C', 'A') AND A.TIPOPAG='E' AND A.CODMAG=@codmag AND A.NUMCAS in (" + casse + @")  and isnull(stato,'')<>'X'
	                            Group by P.TIPPAG, P.DescPag, A.DATPAG, P.Ordine

	                            UNION ALL

	                            SELECT P.TIPPAG, P.DescPag, sum(isnull(B.IMPORTO, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_VENPAG_P AS B ON A.ID_LOCALE=B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG='-1' AND P.TIPPAG IN ('C', 'A') AND A.TIPOPAG='E' AND A.CODMAG=@codmag AND A.NUMCAS in (" + casse + @")  and isnull(stato,'')<>'X'
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATPAG, P.Ordine
                            ) AS TIPPAG
                            WHERE cast(DATPAG as date) = @data 
                            ) as [ContateAssegni],

                            (
                            SELECT isnull(sum(TOTPAG),0) AS TOTPAG 
                            FROM
                            (
	
	                            SELECT 	P.TIPPAG, P.DescPag, Sum(isnull(A.TOTPAG, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON A.CODPAG=P.CODPAG
	                            WHERE A.CODPAG<>'-1' AND P.TIPPAG IN ('B', 'R', 'Z') AND A.TIPOPAG='E' AND A.CODMAG=@codmag AND A.NUMCAS in (" + casse + @")  and isnull(stato,'')<>'X'
	                            Group by P.TIPPAG, P.DescPag, A.DATPAG, P.Ordine

	                            UNION ALL

	                            SELECT P.TIPPAG, P.DescPag, sum(isnull(B.IMPORTO, 0)) AS TOTPAG, A.DATPAG, P.Ordine
	                            FROM
	                            PELBEVO_VENPAG_T AS A
	                            JOIN
	                            PELBEVO_VENPAG_P AS B ON A.ID_LOCALE=B.ID_LOCALE AND case when isnull(B.CODMAG, '') = '' or A.CODMAG = B.CODMAG then 1 else 0 end = 1 and A.NUMCAS = b.NUMCAS
	                            JOIN
	                            PELBEVO_CONDPAG AS P ON B.CODPAG=P.CODPAG
	                            WHERE A.CODPAG='-1' AND P.TIPPAG IN ('B', 'R', 'Z') AND A.TIPOPAG='E' AND A.CODMAG=@codmag AND A.NUMCAS in (" + casse + @")  and isnull(stato,'')<>'X'
	                            Group by P.TIPPAG, P.DescPag, A.CODPAG, A.DATPAG, P.Ordine
                            ) AS TIPPAG
                            WHERE cast(DATPAG as date) = @data
                            ) as [VersamentiConCarta]";

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                // Only data and codmag are bound.
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    if (dr.Read())
                    {
                        CustomerPaymentDetail = PopolaCustomerPaymentDetail(dr);
                    }
                }
            }
            return CustomerPaymentDetail;
        }


        /// <summary>
        /// This returns one row per document type: sales, returns and voids from RtType, and
        /// invoices, credit notes and tax free documents from PELBEVO_VEN_F. Each branch is an
        /// aggregate with no GROUP BY, so all six rows are always returned. A type with nothing
        /// issued shows a count of 0, a zero amount and null numbers. Sales-document numbers come
        /// from id_locale. Invoice numbers come from NUMFAT and are matched on NUMCASFATT when it
        /// is set, and on the receipt's register otherwise.
        /// </summary>
        public virtual List<DocumentsEmitted> GetDocumentsEmitted(DateTime Data, string WhsCode, int NumCass)
        {
            List<DocumentsEmitted> DocumentsEmitted = new List<DocumentsEmitted>();

            // For sales documents, the min and max of id_locale give the range ends and count(*)
            // gives the number, so receipts 101, 102 and 105 show 101 to 105 with a count of 3.
            // Both ends are cast to int, so an id_locale above 2,147,483,647 makes the query fail.
            string sql = @"  SELECT 'V' as TypeDocument, 'Documenti Commerciali di Vendita' as TypeDocumentLbl, isnull(Sum(A.TOTSCO),0) AS ImportoTotale, cast(min(a.id_locale)as int) as FromNumber, cast(max(a.id_locale) as int) as  ToNumber , count(*) as NumDocumenti
                                FROM
                                PELBEVO_VEN_T AS A		                     
                                WHERE a.RtType = 'V' and A.CODMAG=@codmag and isnull(numfat,0) = 0 and isnull(numncre,0) = 0 AND A.NUMCAS=@numcas and cast(a.DATSCO as date) = @data 

                                union all

			                    SELECT 'R' as TypeDocument, 'Documenti Commerciali di Reso' as TypeDocumentLbl, isnull(Sum(A.TOTSCO),0) AS ImportoTotale, cast(min(a.id_locale)as int) as FromNumber, cast(max(a.id_locale) as int) as  ToNumber , count(*) as NumDocumenti
                                FROM
                                PELBEVO_VEN_T AS A		                     
                                WHERE a.RtType = 'R' and A.CODMAG=@codmag and isnull(numfat,0) = 0 and isnull(numncre,0) = 0 AND A.NUMCAS=@numcas and cast(a.DATSCO as date) = @data 

                                union all

			                    SELECT 'A' as TypeDocument, 'Documenti Commerciali di Annullo' as TypeDocumentLbl, isnull(Sum(A.TOTSCO),0) AS ImportoTotale, cast(min(a.id_locale)as int) as FromNumber, cast(max(a.id_locale) as int) as  ToNumber , count(*) as NumDocumenti
                                FROM
                                PELBEVO_VEN_T AS A		                     
                                WHERE a.RtType = 'A' and A.CODMAG=@codmag and isnull(numfat,0) = 0 and isnull(numncre,0) = 0 AND A.NUMCAS=@numcas and cast(a.DATSCO as date) = @data 
                             
                                union all

                                SELECT 'F' as TypeDocument, 'Fatture' as TypeDocumentLbl, isnull(Sum(A.TOTSCO),0) AS ImportoTotale, cast( min (f.NUMFAT) as int) as FromNumber , cast(max(f.numfat) as int) as ToNumber, count(*) as NumDocumenti
                                FROM
                                PELBEVO_VEN_T AS A	                       
                                join 
                                PELBEVO_VEN_F as f on f.ID_LOCALE = A.Numfat and A.codmag = f.codmag and
                                    case when isnull(a.NUMCASFATT, 0) = 0 and f.NUMCAS = a.NUMCAS then 1 
                                            when isnull(a.NUMCASFATT, 0) <> 0 and f.NUMCAS = a.NUMCASFATT then 1
                                            else 0 end = 1 and f.tipo = 'F'
                                WHERE A.CODMAG=@codmag AND A.NUMCAS=@numcas and cast(a.DATSCO as date) = @data	
                                
                                union all

                                SELECT 'N' as TypeDocument, 'Note Credito' as TypeDocumentLbl,isnull(Sum(A.TOTSCO),0) AS ImportoTotale, cast(min (f.NUMFAT) as int) as FromNumber , cast(max(f.numfat) as int) as ToNumber , count(*) as NumDocumenti
                                FROM
                                PELBEVO_VEN_T AS A	                    
                                join 
                                PELBEVO_VEN_F as f on f.ID_LOCALE = A.numncre and A.codmag = f.codmag and
                                    case when isnull(a.NUMCASFATT, 0) = 0 and f.NUMCAS = a.NUMCAS then 1 
                                         when isnull(a.NUMCASFATT, 0) <> 0 and f.NUMCAS = a.NUMCASFATT then 1
                                         else 0 end = 1 and f.tipo = 'N'
                                WHERE  A.CODMAG=@codmag AND A.NUMCAS=@numcas and cast(a.DATSCO as date) = @data	                       

                                union all

                                SELECT 'T' as TypeDocument, 'Tax Free' as TypeDocumentLbl, isnull(Sum(A.TOTSCO),0) AS ImportoTotale, cast(min (f.NUMFAT) as int) as FromNumber ,cast( max(f.numfat)  as int) as ToNumber , count(*) as NumDocumenti
                                FROM
                                PELBEVO_VEN_T AS A	                      
                                join 
                                PELBEVO_VEN_F as f on f.ID_LOCALE = A.Numfat and A.codmag = f.codmag and
                                    case when isnull(a.NUMCASFATT, 0) = 0 and f.NUMCAS = a.NUMCAS then 1 
                                            when isnull(a.NUMCASFATT, 0) <> 0 and f.NUMCAS = a.NUMCASFATT then 1
                                            else 0 end = 1 and f.tipo = 'T'
                                WHERE A.CODMAG=@codmag AND A.NUMCAS=@numcas and cast(a.DATSCO as date) = @data	                      
                              
                              -- union all	
			                  -- VOID TAX FREE     
                              ";


            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                // numcas filters the receipt register A.NUMCAS in every branch. For invoices, the
                // register match on PELBEVO_VEN_F happens in the join instead.
                database.AddInParameter(dbCommand1, "numcas", DbType.Int32, NumCass);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        DocumentsEmitted Riga = new DocumentsEmitted();
                        PopolaDocumentsEmitted(dr, ref Riga);
                        DocumentsEmitted.Add(Riga);
                    }
                }
            }
            return DocumentsEmitted;

        }


        /// <summary>
        /// This is the multi-register form of GetDocumentsEmitted, with the same empty-list rule.
        /// Number ranges are taken across all listed registers together.
        /// </summary>
        public virtual List<DocumentsEmitted> GetDocumentsEmittedAll(DateTime Data, string WhsCode, List<short> NumCasse)
        {
            List<DocumentsEmitted> DocumentsEmitted = new List<DocumentsEmitted>();
            // Registers 1 and 3 give "1,3". The sales and invoice branches then count documents
            // from both registers, one row per type.
            string casse = string.Join(",", NumCasse);

            // Because min and max run across all listed registers, receipts 101 to 110 on one
            // register and 205 to 210 on another show one range, 101 to 210, with a count of 16.
            string sql = @"  SELECT 'V' as TypeDocument, 'Documenti Commerciali di Vendita' as TypeDocumentLbl, isnull(Sum(A.TOTSCO),0) AS ImportoTotale, cast(min(a.id_locale)as int) as FromNumber, cast(max(a.id_locale) as int) as  ToNumber , count(*) as NumDocumenti
                                FROM
                                PELBEVO_VEN_T AS A		                     
                                WHERE a.RtType = 'V' and A.CODMAG=@codmag and isnull(numfat,0) = 0 and isnull(numncre,0) = 0 AND A.NUMCAS  in (" + casse + @") and cast(a.DATSCO as date) = @data 

                                union all

			                    SELECT 'R' as TypeDocument, 'Documenti Commerciali di Reso' as TypeDocumentLbl, isnull(Sum(A.TOTSCO),0) AS ImportoTotale, cast(min(a.id_locale)as int) as FromNumber, cast(max(a.id_locale) as int) as  ToNumber , count(*) as NumDocumenti
                                FROM
                                PELBEVO_VEN_T AS A		                     
                                WHERE a.RtType = 'R' and A.CODMAG=@codmag and isnull(numfat,0) = 0 and isnull(numncre,0) = 0 AND A.NUMCAS  in (" + casse + @") and cast(a.DATSCO as date) = @data 

                                union all

			                    SELECT 'A' as TypeDocument, 'Documenti Commerciali di Annullo' as TypeDocumentLbl, isnull(Sum(A.TOTSCO),0) AS ImportoTotale, cast(min(a.id_locale)as int) as FromNumber, cast(max(a.id_locale) as int) as  ToNumber , count(*) as NumDocumenti
                                FROM
                                PELBEVO_VEN_T AS A		                     
                                WHERE a.RtType = 'A' and A.CODMAG=@codmag and isnull(numfat,0) = 0 and isnull(numncre,0) = 0 AND A.NUMCAS  in (" + casse + @") and cast(a.DATSCO as date) = @data 
                             
                                union all

                                SELECT 'F' as TypeDocument, 'Fatture' as TypeDocumentLbl, isnull(Sum(A.TOTSCO),0) AS ImportoTotale, cast( min (f.NUMFAT) as int) as FromNumber , cast(max(f.numfat) as int) as ToNumber, count(*) as NumDocumenti
                                FROM
                                PELBEVO_VEN_T AS A	                       
                                join 
                                PELBEVO_VEN_F as f on f.ID_LOCALE = A.Numfat and A.codmag = f.codmag and
                                    case when isnull(a.NUMCASFATT, 0) = 0 and f.NUMCAS = a.NUMCAS then 1 
                                            when isnull(a.NUMCASFATT, 0) <> 0 and f.NUMCAS = a.NUMCASFATT then 1
                                            else 0 end = 1 and f.tipo = 'F'
                                WHERE A.CODMAG=@codmag AND A.NUMCAS  in (" + casse + @") and cast(a.DATSCO as date) = @data	
                                
                                union all

                                SELECT 'N' as TypeDocument, 'Note Credito' as TypeDocumentLbl,isnull(Sum(A.TOTSCO),0) AS ImportoTotale, cast(min (f.NUMFAT) as int) as FromNumber , cast(max(f.numfat) as int) as ToNumber , count(*) as NumDocumenti
                                FROM
                                PELBEVO_VEN_T AS A	                    
                                join 
                                PELBEVO_VEN_F as f on f.ID_LOCALE = A.numncre and A.codmag = f.codmag and
                                    case when isnull(a.NUMCASFATT, 0) = 0 and f.NUMCAS = a.NUMCAS then 1 
                                         when isnull(a.NUMCASFATT, 0) <> 0 and f.NUMCAS = a.NUMCASFATT then 1
                                         else 0 end = 1 and f.tipo = 'N'
                                WHERE  A.CODMAG=@codmag AND A.NUMCAS  in (" + casse + @") and cast(a.DATSCO as date) = @data	                       

                                union all

                                SELECT 'T' as TypeDocument, 'Tax Free' as TypeDocumentLbl, isnull(Sum(A.TOTSCO),0) AS ImportoTotale, cast(min (f.NUMFAT) as int) as FromNumber ,cast( max(f.numfat)  as int) as ToNumber , count(*) as NumDocumenti
                                FROM
                                PELBEVO_VEN_T AS A	                      
                                join 
                                PELBEVO_VEN_F as f on f.ID_LOCALE = A.Numfat and A.codmag = f.codmag and
                                    case when isnull(a.NUMCASFATT, 0) = 0 and f.NUMCAS = a.NUMCAS then 1 
                                            when isnull(a.NUMCASFATT, 0) <> 0 and f.NUMCAS = a.NUMCASFATT then 1
                                            else 0 end = 1 and f.tipo = 'T'
                                WHERE A.CODMAG=@codmag AND A.NUMCAS  in (" + casse + @") and cast(a.DATSCO as date) = @data	                      
                              
                              -- union all	
			                  -- VOID TAX FREE     
                              ";

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                // Only data and codmag are bound, and the register list is inline.
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        DocumentsEmitted Riga = new DocumentsEmitted();
                        PopolaDocumentsEmitted(dr, ref Riga);
                        DocumentsEmitted.Add(Riga);
                    }
                }
            }
            return DocumentsEmitted;

        }

        /// <summary>
        /// This returns gift cards, return vouchers, deposits and suspended-sale vouchers, all with
        /// TypeDocument 'G'. Each branch groups by DATA, so a kind with no movements gives no row.
        /// Movements with different DATA values on the same day give separate rows. A null
        /// TipoVoucher counts as a gift card.
        /// </summary>
        public virtual List<DocumentsEmitted> GetVouchersEmitted(DateTime Data, string WhsCode, int NumCass)
        {
            List<DocumentsEmitted> DocumentsEmitted = new List<DocumentsEmitted>();

            // Only movements with ID_MOV > 0 are counted. A row with a TipoVoucher other than
            // null, 'G' or 'A' falls into no branch. So does a row with TipoVoucher 'A' and a
            // TipoAcconto other than 'B', 'A' or 'S'. Two gift cards sold at 10:00 and 11:00 give
            // two 'Gift Card' rows, each with a count of 1.
            string sql = @" SELECT 'G' as TypeDocument, 'Gift Card' as TypeDocumentLbl, isnull(sum(A.IMPORTO),0) AS ImportoTotale, cast(min(ID_Mov) as int) as FromNumber, cast(max(id_mov) as int) as ToNumber , count(*) as NumDocumenti
                            FROM
                            PELBEVO_GIFTCARD_P AS A	 
                            WHERE ID_MOV > 0 AND A.MAGAZZINO = @codmag AND A.NUMCASSA = @numcas and cast(A.DATA as date) = @data and isnull(TipoVoucher, 'G') = 'G'
                            Group by  A.DATA
                        
                            union all

                            SELECT 'G' as TypeDocument, 'Buoni per Reso' as TypeDocumentLbl, isnull(sum(A.IMPORTO),0) AS ImportoTotale, cast(min(ID_Mov) as int) as FromNumber, cast(max(id_mov) as int) as ToNumber , count(*) as NumDocumenti
                            FROM
                            PELBEVO_GIFTCARD_P AS A	 
                            WHERE ID_MOV > 0 AND A.MAGAZZINO = @codmag AND A.NUMCASSA = @numcas and cast(A.DATA as date) = @data and isnull(TipoVoucher, 'G') = 'A' and TipoAcconto = 'B'
                            Group by  A.DATA
                        
                            union all

                            SELECT 'G' as TypeDocument, 'Acconti' as TypeDocumentLbl, isnull(sum(A.IMPORTO),0) AS ImportoTotale, cast(min(ID_Mov) as int) as FromNumber, cast(max(id_mov) as int) as ToNumber , count(*) as NumDocumenti
                            FROM
                            PELBEVO_GIFTCARD_P AS A	 
                            WHERE ID_MOV > 0 AND A.MAGAZZINO = @codmag AND A.NUMCASSA = @numcas and cast(A.DATA as date) = @data and isnull(TipoVoucher, 'G') = 'A' and TipoAcconto = 'A'
                            Group by  A.DATA
                        
                            union all

                            SELECT 'G' as TypeDocument, 'Buoni per Sospeso' as TypeDocumentLbl, isnull(sum(A.IMPORTO),0) AS ImportoTotale, cast(min(ID_Mov) as int) as FromNumber, cast(max(id_mov) as int) as ToNumber , count(*) as NumDocumenti
                            FROM
                            PELBEVO_GIFTCARD_P AS A	 
                            WHERE ID_MOV > 0 AND A.MAGAZZINO = @codmag AND A.NUMCASSA = @numcas and cast(A.DATA as date) = @data and isnull(TipoVoucher, 'G') = 'A' and TipoAcconto = 'S'
                            Group by  A.DATA
                        
                            ";


            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                // numcas is compared with NUMCASSA, the register column of the gift card table.
                database.AddInParameter(dbCommand1, "numcas", DbType.Int32, NumCass);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        // Every row has TypeDocument 'G', so callers tell the kinds apart by
                        // TypeDocumentLbl.
                        DocumentsEmitted Riga = new DocumentsEmitted();
                        PopolaDocumentsEmitted(dr, ref Riga);
                        DocumentsEmitted.Add(Riga);
                    }
                }
            }
            return DocumentsEmitted;

        }

        /// <summary>
        /// This is the multi-register form of GetVouchersEmitted, with the same empty-list rule.
        /// </summary>
        public virtual List<DocumentsEmitted> GetVouchersEmittedAll(DateTime Data, string WhsCode, List<short> NumCasse)
        {
            List<DocumentsEmitted> DocumentsEmitted = new List<DocumentsEmitted>();
            // The list is joined into the IN list of all four branches.
            string casse = string.Join(",", NumCasse);

            // The branches are the same four with an IN list. Movements of different registers
            // that share a DATA value fall into one row.
            string sql = @" SELECT 'G' as TypeDocument, 'Gift Card' as TypeDocumentLbl, isnull(sum(A.IMPORTO),0) AS ImportoTotale, cast(min(ID_Mov) as int) as FromNumber, cast(max(id_mov) as int) as ToNumber , count(*) as NumDocumenti
                            FROM
                            PELBEVO_GIFTCARD_P AS A	 
                            WHERE ID_MOV > 0 AND A.MAGAZZINO = @codmag AND A.NUMCASSA in (" + casse + @") and cast(A.DATA as date) = @data and isnull(TipoVoucher, 'G') = 'G'
                            Group by  A.DATA
                        
                            union all

                            SELECT 'G' as TypeDocument, 'Buoni per Reso' as TypeDocumentLbl, isnull(sum(A.IMPORTO),0) AS ImportoTotale, cast(min(ID_Mov) as int) as FromNumber, cast(max(id_mov) as int) as ToNumber , count(*) as NumDocumenti
                            FROM
                            PELBEVO_GIFTCARD_P AS A	 
                            WHERE ID_MOV > 0 AND A.MAGAZZINO = @codmag AND A.NUMCASSA in (" + casse + @") and cast(A.DATA as date) = @data and isnull(TipoVoucher, 'G') = 'A' and TipoAcconto = 'B'
                            Group by  A.DATA
                        
                            union all

                            SELECT 'G' as TypeDocument, 'Acconti' as TypeDocumentLbl, isnull(sum(A.IMPORTO),0) AS ImportoTotale, cast(min(ID_Mov) as int) as FromNumber, cast(max(id_mov) as int) as ToNumber , count(*) as NumDocumenti
                            FROM
                            PELBEVO_GIFTCARD_P AS A	 
                            WHERE ID_MOV > 0 AND A.MAGAZZINO = @codmag AND A.NUMCASSA in (" + casse + @") and cast(A.DATA as date) = @data and isnull(TipoVoucher, 'G') = 'A' and TipoAcconto = 'A'
                            Group by  A.DATA
                        
                            union all

                            SELECT 'G' as TypeDocument, 'Buoni per Sospeso' as TypeDocumentLbl, isnull(sum(A.IMPORTO),0) AS ImportoTotale, cast(min(ID_Mov) as int) as FromNumber, cast(max(id_mov) as int) as ToNumber , count(*) as NumDocumenti
                            FROM
                            PELBEVO_GIFTCARD_P AS A	 
                            WHERE ID_MOV > 0 AND A.MAGAZZINO = @codmag AND A.NUMCASSA in (" + casse + @") and cast(A.DATA as date) = @data and isnull(TipoVoucher, 'G') = 'A' and TipoAcconto = 'S'
                            Group by  A.DATA
                        
                            ";

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        DocumentsEmitted Riga = new DocumentsEmitted();
                        PopolaDocumentsEmitted(dr, ref Riga);
                        DocumentsEmitted.Add(Riga);
                    }
                }
            }
            return DocumentsEmitted;

        }

        /// <summary>
        /// These are the same six document totals as GetDocumentsEmitted, without number ranges, in
        /// the shape stored in PELBEVO_RETAIL_DAY_DOCTOTAL. All six rows are always returned.
        /// </summary>
        public virtual List<RetailDay_DocTotal> GetDocTotal(DateTime Data, string WhsCode, int NumCass)
        {
            List<RetailDay_DocTotal> DocTotal = new List<RetailDay_DocTotal>();

            // The branches run in the order F, T, N, V, R, A with no ORDER BY, while
            // GetDocumentsEmitted lists V, R and A first. An aggregate with no GROUP BY returns
            // one row even on empty input, which is why each type appears with Totale 0 and NumDoc
            // 0.
            string sql = @" SELECT 'F' as TypeDocument, isnull(Sum(A.TOTSCO),0) AS Totale, count(*) as NumDoc
	                            FROM
	                            PELBEVO_VEN_T AS A	                       
	                            join 
	                            PELBEVO_VEN_F as f on f.ID_LOCALE = A.Numfat and A.codmag = f.codmag and
                                    case when isnull(a.NUMCASFATT, 0) = 0 and f.NUMCAS = a.NUMCAS then 1 
	                                        when isnull(a.NUMCASFATT, 0) <> 0 and f.NUMCAS = a.NUMCASFATT then 1
	                                        else 0 end = 1 and f.tipo = 'F'
	                            WHERE A.CODMAG=@codmag AND A.NUMCAS=@numcas and cast(a.DATSCO as date) = @data	
                    
                            union all
                       
	                            SELECT 'T' as TypeDocument, isnull(Sum(A.TOTSCO),0) AS Totale, count(*) as NumDoc
	                            FROM
	                            PELBEVO_VEN_T AS A	                      
	                            join 
	                            PELBEVO_VEN_F as f on f.ID_LOCALE = A.Numfat and A.codmag = f.codmag and
                                    case when isnull(a.NUMCASFATT, 0) = 0 and f.NUMCAS = a.NUMCAS then 1 
	                                        when isnull(a.NUMCASFATT, 0) <> 0 and f.NUMCAS = a.NUMCASFATT then 1
	                                        else 0 end = 1 and f.tipo = 'T'
	                            WHERE A.CODMAG=@codmag AND A.NUMCAS=@numcas and cast(a.DATSCO as date) = @data	                      
                       
                            union all
                       
	                            SELECT 'N' as TypeDocument, isnull(Sum(A.TOTSCO),0) AS Totale, count(*) as NumDoc
	                            FROM
	                            PELBEVO_VEN_T AS A	                    
	                            join 
	                            PELBEVO_VEN_F as f on f.ID_LOCALE = A.numncre and A.codmag = f.codmag and
                                    case when isnull(a.NUMCASFATT, 0) = 0 and f.NUMCAS = a.NUMCAS then 1 
	                                        when isnull(a.NUMCASFATT, 0) <> 0 and f.NUMCAS = a.NUMCASFATT then 1
	                                        else 0 end = 1 and f.tipo = 'N'
	                            WHERE  A.CODMAG=@codmag AND A.NUMCAS=@numcas and cast(a.DATSCO as date) = @data	                       
                       
                            union all
			                       
		                            SELECT 'V' as TypeDocument, isnull(Sum(A.TOTSCO),0) AS Totale, count(*) as NumDoc
		                            FROM
		                            PELBEVO_VEN_T AS A		                     
		                            WHERE A.RtType = 'V' and A.CODMAG=@codmag and isnull(numfat,0) = 0 and isnull(numncre,0) = 0 AND A.NUMCAS=@numcas and cast(a.DATSCO as date) = @data 
		       
		                    union all
			                       
		                            SELECT 'R' as TypeDocument, isnull(Sum(A.TOTSCO),0) AS Totale, count(*) as NumDoc
		                            FROM
		                            PELBEVO_VEN_T AS A		                     
		                            WHERE A.RtType = 'R' and A.CODMAG=@codmag and isnull(numfat,0) = 0 and isnull(numncre,0) = 0 AND A.NUMCAS=@numcas and cast(a.DATSCO as date) = @data 
		
		                    union all
			                       
		                            SELECT 'A' as TypeDocument, isnull(Sum(A.TOTSCO),0) AS Totale, count(*) as NumDoc
		                            FROM
		                            PELBEVO_VEN_T AS A		                     
		                            WHERE a.RtType = 'A' and A.CODMAG=@codmag and isnull(numfat,0) = 0 and isnull(numncre,0) = 0 AND A.NUMCAS=@numcas and cast(a.DATSCO as date) = @data 
		                    ";


            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                database.AddInParameter(dbCommand1, "numcas", DbType.Int32, NumCass);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        RetailDay_DocTotal Riga = new RetailDay_DocTotal();
                        // SetRetailDay binds its own UID for every DocTotal row, so the unset UID
                        // here does not matter when these rows are saved.
                        PopolaDocTotal(dr, ref Riga);
                        DocTotal.Add(Riga);
                    }
                }
            }
            return DocTotal;

        }

        /// <summary>
        /// This is the multi-register form of GetDocTotal, with the same empty-list rule.
        /// </summary>
        public virtual List<RetailDay_DocTotal> GetDocTotalAll(DateTime Data, string WhsCode, List<short> NumCasse)
        {
            List<RetailDay_DocTotal> DocTotal = new List<RetailDay_DocTotal>();
            // The list is pasted into all six branches.
            string casse = string.Join(",", NumCasse);

            // Each total sums TOTSCO across the listed registers. Invoice rows still pair with
            // PELBEVO_VEN_F on NUMCASFATT or on the receipt's own register.
            string sql = @" SELECT 'F' as TypeDocument, isnull(Sum(A.TOTSCO),0) AS Totale, count(*) as NumDoc
	                            FROM
	                            PELBEVO_VEN_T AS A	                       
	                            join 
	                            PELBEVO_VEN_F as f on f.ID_LOCALE = A.Numfat and A.codmag = f.codmag and
                                    case when isnull(a.NUMCASFATT, 0) = 0 and f.NUMCAS = a.NUMCAS then 1 
	                                        when isnull(a.NUMCASFATT, 0) <> 0 and f.NUMCAS = a.NUMCASFATT then 1
	                                        else 0 end = 1 and f.tipo = 'F'
	                            WHERE A.CODMAG=@codmag AND A.NUMCAS  in (" + casse + @") and cast(a.DATSCO as date) = @data	
                    
                            union all
                       
	                            SELECT 'T' as TypeDocument, isnull(Sum(A.TOTSCO),0) AS Totale, count(*) as NumDoc
	                            FROM
	                            PELBEVO_VEN_T AS A	                      
	                            join 
	                            PELBEVO_VEN_F as f on f.ID_LOCALE = A.Numfat and A.codmag = f.codmag and
                                    case when isnull(a.NUMCASFATT, 0) = 0 and f.NUMCAS = a.NUMCAS then 1 
	                                        when isnull(a.NUMCASFATT, 0) <> 0 and f.NUMCAS = a.NUMCASFATT then 1
	                                        else 0 end = 1 and f.tipo = 'T'
	                            WHERE A.CODMAG=@codmag AND A.NUMCAS  in (" + casse + @") and cast(a.DATSCO as date) = @data	                      
                       
                            union all
                       
	                            SELECT 'N' as TypeDocument, isnull(Sum(A.TOTSCO),0) AS Totale, count(*) as NumDoc
	                            FROM
	                            PELBEVO_VEN_T AS A	                    
	                            join 
	                            PELBEVO_VEN_F as f on f.ID_LOCALE = A.numncre and A.codmag = f.codmag and
                                    case when isnull(a.NUMCASFATT, 0) = 0 and f.NUMCAS = a.NUMCAS then 1 
	                                        when isnull(a.NUMCASFATT, 0) <> 0 and f.NUMCAS = a.NUMCASFATT then 1
	                                        else 0 end = 1 and f.tipo = 'N'
	                            WHERE  A.CODMAG=@codmag AND A.NUMCAS  in (" + casse + @") and cast(a.DATSCO as date) = @data	                       
                       
                            union all
			                       
		                            SELECT 'V' as TypeDocument, isnull(Sum(A.TOTSCO),0) AS Totale, count(*) as NumDoc
		                            FROM
		                            PELBEVO_VEN_T AS A		                     
		                            WHERE A.RtType = 'V' and A.CODMAG=@codmag and isnull(numfat,0) = 0 and isnull(numncre,0) = 0 AND A.NUMCAS  in (" + casse + @") and cast(a.DATSCO as date) = @data 
		       
		                    union all
			                       
		                            SELECT 'R' as TypeDocument, isnull(Sum(A.TOTSCO),0) AS Totale, count(*) as NumDoc
		                            FROM
		                            PELBEVO_VEN_T AS A		                     
		                            WHERE A.RtType = 'R' and A.CODMAG=@codmag and isnull(numfat,0) = 0 and isnull(numncre,0) = 0 AND A.NUMCAS  in (" + casse + @") and cast(a.DATSCO as date) = @data 
		
		                    union all
			                       
		                            SELECT 'A' as TypeDocument, isnull(Sum(A.TOTSCO),0) AS Totale, count(*) as NumDoc
		                            FROM
		                            PELBEVO_VEN_T AS A		                     
		                            WHERE a.RtType = 'A' and A.CODMAG=@codmag and isnull(numfat,0) = 0 and isnull(numncre,0) = 0 AND A.NUMCAS  in (" + casse + @") and cast(a.DATSCO as date) = @data 
		                    ";
            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        RetailDay_DocTotal Riga = new RetailDay_DocTotal();
                        PopolaDocTotal(dr, ref Riga);
                        DocTotal.Add(Riga);
                    }
                }
            }
            return DocTotal;

        }


        /// <summary>
        /// This breaks down one payment type by payment code. With "V", it returns all codes set up
        /// as gift cards, whatever their TipPag. With any other type, it returns codes of that
        /// TipPag that are not gift cards, plus gift card sales paid with that type. The tippag
        /// parameter is always bound, and the "V" query does not use it.
        /// </summary>
        public virtual List<PaymentSummaryDetail> GetPaymentSummaryDetail(DateTime Data, string WhsCode, int NumCass, string TipPag)
        {
            List<PaymentSummaryDetail> Payments = new List<PaymentSummaryDetail>();
            string sql = "";

            // Only the exact string "V" takes the gift card query. Any other value, including a
            // different spelling of it, goes to the second query and is compared with TipPag
            // there.
            if (TipPag == "V")
            {
                // This query has only the two sales sources, and both are limited to codes found
                // in PELBEVO_GIFTCARD_CFG. Unlike the other query, it has no PELBEVO_GIFTCARD_P
                // source.
                sql = @"SELECT CODPAG, DescPag, sum(TOTPAG) AS TOTPAG
                        FROM
                        (
			                SELECT a.CODPAG, p.Descpag, Sum(B.NETRIGA) AS TOTPAG
			                FROM
			                PELBEVO_VEN_T AS A
			                JOIN
			                PELBEVO_VEN_R AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
			                JOIN
			                PELBEVO_CONDPAG AS P ON A.CODPAG = P.CODPAG		
			                left join 
			                PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = a.CODPAG 
			                WHERE A.CODPAG <> '-1' AND A.CODMAG = @codmag AND A.NUMCAS = @numcas and cast(A.DATSCO as date) = @data and g.Tipo is not null
			                Group by A.CODPAG, p.Descpag

			                UNION ALL

			                SELECT B.CODPAG, p.Descpag, sum(B.IMPORTO) AS TOTPAG
			                FROM
			                PELBEVO_VEN_T AS A
			                JOIN
			                PELBEVO_VEN_P AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
			                JOIN
			                PELBEVO_CONDPAG AS P ON B.CODPAG = P.CODPAG		
			                left join 
			                PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = b.CODPAG 	
			                WHERE A.CODPAG = '-1' AND A.CODMAG = @codmag AND A.NUMCAS = @numcas and cast(A.DATSCO as date) = @data and g.Tipo is not null
			                Group by B.CODPAG, p.Descpag		
				
                        ) AS A       
                        Group by CODPAG, DescPag ";
            }
            else
            {
                // For a type other than 'V', these three sources pick the same rows
                // GetPaymentSummary uses for that type, so the detail adds up to its TOTPAG. Two
                // card codes with 40.00 and 60.00 show here as two rows and there as 100.00.
                sql = @"SELECT CODPAG, DescPag, sum(TOTPAG) AS TOTPAG
                        FROM
                        (
			                SELECT a.CODPAG, p.Descpag, Sum(B.NETRIGA) AS TOTPAG
			                FROM
			                PELBEVO_VEN_T AS A
			                JOIN
			                PELBEVO_VEN_R AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
			                JOIN
			                PELBEVO_CONDPAG AS P ON A.CODPAG = P.CODPAG		
				            left join 
			                PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = a.CODPAG 
			                WHERE A.CODPAG <> '-1' AND A.CODMAG = @codmag AND A.NUMCAS = @numcas and cast(A.DATSCO as date) = @data and p.TipPag = @tippag and g.Tipo is null
			                Group by A.CODPAG, p.Descpag

			                UNION ALL

			                SELECT B.CODPAG, p.Descpag, sum(B.IMPORTO) AS TOTPAG
			                FROM
			                PELBEVO_VEN_T AS A
			                JOIN
			                PELBEVO_VEN_P AS B ON A.ID_LOCALE = B.ID_LOCALE AND A.CODMAG = B.CODMAG and A.NUMCAS = b.NUMCAS
			                JOIN
			                PELBEVO_CONDPAG AS P ON B.CODPAG = P.CODPAG		
				            left join 
			                PELBEVO_GIFTCARD_CFG AS g ON g.ModPag_GiftCard = b.CODPAG 	
			                WHERE A.CODPAG = '-1' AND A.CODMAG = @codmag AND A.NUMCAS = @numcas and cast(A.DATSCO as date) = @data and p.TipPag = @tippag and g.Tipo is null
			                Group by B.CODPAG, p.Descpag
						
			                UNION ALL

			                SELECT A.CODPAG, p.DescPag, sum(A.IMPORTO) AS TOTPAG
			                FROM
			                PELBEVO_GIFTCARD_P AS A
			                JOIN
			                PELBEVO_CONDPAG AS P ON A.CODPAG = P.CODPAG
			                WHERE ID_MOV > 0 and A.Magazzino = @codmag AND A.NUMCASSA = @numcas and cast(A.DATA as date) = @data and p.TipPag = @tippag 
			                Group by  A.CODPAG, P.DescPag 
				
                        ) AS A       
                        Group by CODPAG, DescPag ";
            }

            using (DbCommand dbCommand1 = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(dbCommand1, "data", DbType.DateTime, Data);
                database.AddInParameter(dbCommand1, "codmag", DbType.String, WhsCode);
                database.AddInParameter(dbCommand1, "numcas", DbType.Int32, NumCass);
                database.AddInParameter(dbCommand1, "tippag", DbType.String, TipPag);

                using (IDataReader dr = database.ExecuteReader(dbCommand1))
                {
                    while (dr.Read())
                    {
                        PaymentSummaryDetail Riga = new PaymentSummaryDetail();
                        PopolaPaymentSummaryDetail(dr, ref Riga);
                        Payments.Add(Riga);
                    }
                }
            }
            return Payments;

        }

        /// <summary>
        /// This fills PERCIVA on RT detail rows that lack it, taking the value from the detail row
        /// with the same UID and REPARTO. It writes to the database on every VAT report call. Rows
        /// with no matching detail stay null.
        /// </summary>
        private void CheckDetailRT()
        {
            // There is no filter on store, register or day, so each call checks every RT row in
            // the table. If two detail rows share a UID and REPARTO but have different PERCIVA,
            // UPDATE ... FROM takes one of them, with no defined choice between them.
            string sql = @"UPDATE dr SET dr.PERCIVA = d.PERCIVA
                           FROM PELBEVO_RETAIL_DAY_DETAIL_RT dr
                           JOIN PELBEVO_RETAIL_DAY_DETAIL d on d.UID = dr.UID AND d.REPARTO = dr.REPARTO
                           WHERE dr.PERCIVA IS NULL";
            // This runs on the helper's own connection with no transaction. A failure throws out
            // of the calling report before any of its queries has run.
            database.ExecuteNonQuery(CommandType.Text, sql);
        }

        /// <summary>
        /// This maps a PELBEVO_RETAIL_DAY row. The reader must include every column listed, including
        /// SignatureCode, or the lookup by name throws.
        /// </summary>
        private RetailDay PopolaRetailDay(IDataReader dr)
        {

            RetailDay riga = new RetailDay();
            // ID_LOCALE is read as a 64-bit value here, while SetRetailDay returns the new key
            // through int.Parse.
            riga.ID_LOCALE = DataUtils.ReadInt64(dr["ID_LOCALE"]);
            riga.TIPORIGA = DataUtils.ReadString(dr["TIPORIGA"], true);
            riga.CODMAG = DataUtils.ReadString(dr["CODMAG"], true);
            riga.DATA = DataUtils.ReadDateTime(dr["DATA"]);
            riga.NOTE = DataUtils.ReadString(dr["NOTE"], true);
            // A null UID becomes an empty string, and a non-null one must be a uniqueidentifier.
            riga.UID = dr["UID"] == DBNull.Value ? "" : ((Guid)dr["UID"]).ToString();
            // INVIATO is read as a 64-bit value, matching the Int64 binding used when it is first
            // written as -1.
            riga.INVIATO = DataUtils.ReadInt64(dr["INVIATO"]);
            riga.STATO = DataUtils.ReadString(dr["STATO"], true);
            // NUMCAS goes through ReadInt32 here, while the child mappers use ReadInt for their
            // NUMCAS and REPARTO columns.
            riga.NUMCAS = DataUtils.ReadInt32(dr["NUMCAS"]);
            riga.IMPORTO = DataUtils.ReadDecimal(dr["IMPORTO"]);
            riga.CASSCODE = DataUtils.ReadString(dr["CASSCODE"], true);
            riga.CASSNAME = DataUtils.ReadString(dr["CASSNAME"], true);
            riga.PERSONE = DataUtils.ReadInt(dr["PERSONE"]);

            riga.SlpCode = DataUtils.ReadInt(dr["SlpCode"]);
            riga.MatricolaRt = DataUtils.ReadString(dr["MatricolaRt"], true);
            riga.StatoRt = DataUtils.ReadInt(dr["StatoRt"]);
            riga.ZNumSco = DataUtils.ReadInt(dr["ZNumSco"]);
            // SignatureCode has to be in the reader. GetRetailDay selects it, and it is the only
            // caller of this mapper.
            riga.SignatureCode = DataUtils.ReadString(dr["SignatureCode"], true);
            return riga;
        }

        /// <summary>
        /// This mapper needs ID_LOCALE, CODMAG, NUMCAS, UID, CHIAVE, VALORE and VALSTR.
        /// GetRetailDay also selects VALIMG, which is not mapped. It does not select
        /// VALORE_SISTEMA, which SetRetailDay writes, so that value is not restored on load.
        /// </summary>
        private void PopolaRetailDayExt(IDataReader dr, ref RetailDayExt riga)
        {
            riga.ID_LOCALE = DataUtils.ReadInt64(dr["ID_LOCALE"]);
            riga.CODMAG = DataUtils.ReadString(dr["CODMAG"], true);
            riga.NUMCAS = DataUtils.ReadInt(dr["NUMCAS"]);
            riga.UID = dr["UID"] == DBNull.Value ? "" : ((Guid)dr["UID"]).ToString();
            riga.CHIAVE = DataUtils.ReadString(dr["CHIAVE"], true);
            riga.VALORE = DataUtils.ReadDecimal(dr["VALORE"]);
            riga.VALSTR = DataUtils.ReadString(dr["VALSTR"], true);
        }

        /// <summary>
        /// This maps the seven columns of PELBEVO_RETAIL_DAY_DETAIL, and the names must match
        /// GetRetailDay's SELECT list.
        /// </summary>
        private void PopolaRetailDayDetail(IDataReader dr, ref RetailDay_Detail riga)
        {
            riga.UID = dr["UID"] == DBNull.Value ? "" : ((Guid)dr["UID"]).ToString();
            riga.REPARTO = DataUtils.ReadInt(dr["REPARTO"]);
            riga.CODIVA = DataUtils.ReadString(dr["CODIVA"], true);
            riga.PERCIVA = DataUtils.ReadDecimal(dr["PERCIVA"]);
            riga.IMPONIBILE = DataUtils.ReadDecimal(dr["IMPONIBILE"]);
            riga.IMPOSTA = DataUtils.ReadDecimal(dr["IMPOSTA"]);
            riga.TIPODOC = DataUtils.ReadString(dr["TIPODOC"], true);

        }

        /// <summary>
        /// PERCIVA comes from the ISNULL alias in GetRetailDay's query, so it is never null in the
        /// reader here.
        /// </summary>
        private void PopolaRetailDayDetailRT(IDataReader dr, ref RetailDay_DetailRT riga)
        {
            riga.UID = dr["UID"] == DBNull.Value ? "" : ((Guid)dr["UID"]).ToString();
            riga.REPARTO = DataUtils.ReadInt(dr["REPARTO"]);
            riga.IMPONIBILE = DataUtils.ReadDecimal(dr["IMPONIBILE"]);
            riga.IMPOSTA = DataUtils.ReadDecimal(dr["IMPOSTA"]);
            riga.PERCIVA = DataUtils.ReadDecimal(dr["PERCIVA"]);
        }

        /// <summary>
        /// This reads the stored names NUMDOCUMENTI and TOTDOCUMENTI. PopolaDocTotal fills the same
        /// fields from report aliases instead.
        /// </summary>
        private void PopolaRetailDayDocTotal(IDataReader dr, ref RetailDay_DocTotal riga)
        {
            riga.UID = dr["UID"] == DBNull.Value ? "" : ((Guid)dr["UID"]).ToString();
            riga.TIPODOC = DataUtils.ReadString(dr["TIPODOC"], true);
            riga.NUMDOCUMENTI = DataUtils.ReadInt(dr["NUMDOCUMENTI"]);
            riga.TOTDOCUMENTI = DataUtils.ReadDecimal(dr["TOTDOCUMENTI"]);
        }

        /// <summary>
        /// DATA is mapped with ReadDateTime. ZNumSco and NOTE are the fields SetRetailDay wrote for
        /// each detail row.
        /// </summary>
        private void PopolaRetailDayNonInviatiDetail(IDataReader dr, ref RetailDay_NonInviatiDetailRT riga)
        {
            riga.UID = dr["UID"] == DBNull.Value ? "" : ((Guid)dr["UID"]).ToString();
            riga.DATA = DataUtils.ReadDateTime(dr["DATA"]);
            riga.ZNumSco = DataUtils.ReadInt(dr["ZNumSco"]);
            riga.NOTE = DataUtils.ReadString(dr["NOTE"], true);
        }

        /// <summary>
        /// CODVOUCHER goes back to CodiceVoucher and NUMCARD to NumCardACredito, the same fields
        /// SetRetailDay wrote them from.
        /// </summary>
        private void PopolaRetailDayIncassiVendite(IDataReader dr, ref RetailDay_IncassiVendite riga)
        {
            riga.UID = dr["UID"] == DBNull.Value ? "" : ((Guid)dr["UID"]).ToString();
            riga.CODPAG = DataUtils.ReadString(dr["CODPAG"], true);
            riga.IMPORTO = DataUtils.ReadDecimal(dr["IMPORTO"]);
            riga.CodiceVoucher = DataUtils.ReadString(dr["CODVOUCHER"], true);
            riga.NumCardACredito = DataUtils.ReadInt64(dr["NUMCARD"]);
        }

        /// <summary>
        /// This reads the columns shared by GetPaymentSummary and GetSumPayment. TIPO holds the
        /// one-letter type code and TIPPAG holds its label.
        /// </summary>
        private void PopolaPaymentSummary(IDataReader dr, ref PaymentSummary riga)
        {
            riga.CodTipo = DataUtils.ReadString(dr["TIPO"], true);
            riga.TipPag = DataUtils.ReadString(dr["TIPPAG"], true);
            riga.Ordine = DataUtils.ReadInt(dr["ORDINE"]);
            riga.Importo = DataUtils.ReadDecimal(dr["TOTPAG"]);
        }

        private void PopolaPaymentSummaryDetail(IDataReader dr, ref PaymentSummaryDetail riga)
        {
            riga.CodPag = DataUtils.ReadString(dr["CODPAG"], true);
            riga.DescPag = DataUtils.ReadString(dr["DescPag"], true);
            riga.Importo = DataUtils.ReadDecimal(dr["TOTPAG"]);
        }

        /// <summary>
        /// The gift card type code from the query is stored in CodiceVoucher.
        /// </summary>
        private void PopolaIncassiVendite(IDataReader dr, ref RetailDay_IncassiVendite riga)
        {
            // TIPO is already 'V' for gift card codes, because the query maps them before
            // grouping.
            riga.TIPPAG = DataUtils.ReadString(dr["TIPO"], true);
            riga.CODPAG = DataUtils.ReadString(dr["CODPAG"], true);
            riga.IMPORTO = DataUtils.ReadDecimal(dr["TOTPAG"]);
            riga.CodiceVoucher = DataUtils.ReadString(dr["CodTipo"], true);
            // NUMCARD is 0 for every type except 'X', so NumCardACredito is 0 on those rows.
            riga.NumCardACredito = DataUtils.ReadInt64(dr["NUMCARD"]);
        }

        /// <summary>
        /// RtType is an empty string for rows built from the stored closing. REPARTO comes from the
        /// sales side and is null there when an RT line has no matching sales.
        /// </summary>
        private void PopolaCorrispettivi(IDataReader dr, ref Corrispettivi riga)
        {
            riga.CodeIVA = DataUtils.ReadString(dr["Code"], true);
            riga.NameIVA = DataUtils.ReadString(dr["Name"], true);
            // PercIVA, CodeIVA and NameIVA also come only from the sales side. The RT line's own
            // PERCIVA is not selected, so a line with no matching sales has them null.
            riga.PercIVA = DataUtils.ReadDecimal(dr["PRCIVA"]);
            riga.RtType = DataUtils.ReadString(dr["RtType"], true);
            riga.Imponibile = DataUtils.ReadDecimal(dr["Imponibile"]);
            riga.Imposta = DataUtils.ReadDecimal(dr["Imposta"]);
            riga.Totale = DataUtils.ReadDecimal(dr["Totale"]);
            // REPARTO is the highest department of the matched sales group, as chosen by
            // max(REPARTO).
            riga.Reparto = DataUtils.ReadInt(dr["REPARTO"]);
        }

        /// <summary>
        /// The column names must match the aliases of GetCashDetail and GetCashDetailAll exactly.
        /// </summary>
        private CashDetail PopolaCashDetail(IDataReader dr)
        {
            CashDetail riga = new CashDetail();
            riga.Cassaforte = DataUtils.ReadDecimal(dr["Cassaforte"]);
            riga.ContanteAssegni = DataUtils.ReadDecimal(dr["ContanteAssegni"]);
            riga.DenaroNelCassetto = DataUtils.ReadDecimal(dr["DenaroNelCassetto"]);
            riga.FondoCassa = DataUtils.ReadDecimal(dr["FondoCassa"]);
            riga.PrelieviDiCassa = DataUtils.ReadDecimal(dr["PrelieviDiCassa"]);
            riga.VersamentiDaCliente = DataUtils.ReadDecimal(dr["VersamentiDaCliente"]);
            return riga;
        }

        private CustomerPaymentDetail PopolaCustomerPaymentDetail(IDataReader dr)
        {
            // ContateAssegni is read under that exact spelling, as both customer payment queries
            // alias it.
            CustomerPaymentDetail riga = new CustomerPaymentDetail();
            riga.ContateAssegni = DataUtils.ReadDecimal(dr["ContateAssegni"]);
            riga.VersamentiConCarta = DataUtils.ReadDecimal(dr["VersamentiConCarta"]);
            return riga;
        }


        /// <summary>
        /// FromNumber and ToNumber are read with ReadInt, because the SQL min and max are null for
        /// types with no documents.
        /// </summary>
        private void PopolaDocumentsEmitted(IDataReader dr, ref DocumentsEmitted riga)
        {
            riga.TypeDocument = DataUtils.ReadString(dr["TypeDocument"], true);
            riga.TypeDocumentLbl = DataUtils.ReadString(dr["TypeDocumentLbl"], true);
            riga.FromNumber = DataUtils.ReadInt(dr["FromNumber"]);
            riga.ToNumber = DataUtils.ReadInt(dr["ToNumber"]);
            riga.ImportoTotale = DataUtils.ReadDecimal(dr["ImportoTotale"]);
            // NumDocumenti comes from count(*), which is never null, and is read with ReadInt32.
            riga.NumDocumenti = DataUtils.ReadInt32(dr["NumDocumenti"]);
        }

        /// <summary>
        /// This reads the aliases of GetDocTotal into the stored PELBEVO_RETAIL_DAY_DOCTOTAL shape. UID
        /// is left unset.
        /// </summary>
        private void PopolaDocTotal(IDataReader dr, ref RetailDay_DocTotal riga)
        {
            // TIPODOC takes the one-letter TypeDocument, which is F, T, N, V, R or A.
            riga.TIPODOC = DataUtils.ReadString(dr["TypeDocument"], true);
            riga.NUMDOCUMENTI = DataUtils.ReadInt(dr["NumDoc"]);
            riga.TOTDOCUMENTI = DataUtils.ReadDecimal(dr["Totale"]);
        }

    }
}
