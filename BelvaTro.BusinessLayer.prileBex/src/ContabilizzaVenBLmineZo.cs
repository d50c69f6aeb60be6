/*
 * Mirrors SAP sales documents, sales orders and customers into an exchange database, then posts
 * the resulting stock movements to a separate stock database through the stored procedure
 * sp4s_MovMagCF_Retail. Each override first lets the base class create the SAP document. A
 * WriteMovmineZo variant then copies its lines into MovimentiRetail (or RfOrdini for orders), one
 * row per line, with quantity and price placed in one of thirty size columns. A RegistramineZo
 * variant reads the untreated rows, calls the procedure for each, and marks them Trattato = 'Y' in
 * a stock-side and an exchange-side transaction that commit together only when no row failed.
 * deleteMovRegistrati clears posted rows, and BeforeCreaConsegne retries whatever an earlier run
 * left behind. Both databases are found per company by appending the SAP Initial Catalog to MINEZO
 * or MINEZOMOV.
 */
using SAPbobsCOM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Common.SAP;
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;

namespace BelvaTro.BusinessLayer._prileBex
{
    /// <summary>
    /// The class declares no fields of its own. Every method resolves its connection strings again
    /// and opens its own connections. The only state shared between calls is inherited: database
    /// (the SAP company database), the _scrivi output callback and ValidationErrors. Document
    /// numbers travel between methods as text. The string returned by the base creation methods is
    /// what WriteMovmineZo stores in NumDoc and what RegistramineZo later filters on, so both steps
    /// must receive the same value.
    /// </summary>
    public class ContabilizzaVenBLmineZo : ContabilizzaVenBL
    {
        #region override

        /// <summary>
        /// This runs the catch-up before new deliveries are created, in three independent passes,
        /// each with its own error handling. First, pending transfers (67) are posted, grouped by
        /// tick. Second, pending delivery and return rows (15, 16) are posted, grouped by document.
        /// Third, SAP deliveries and returns linked from sales lines but still flagged U_On4S = 'N'
        /// are written to the exchange table and then posted. An error in one pass does not stop
        /// the next.
        /// </summary>
        public override bool BeforeCreaConsegne(Scrivi metodo)
        {
            // The base method runs before any of the three passes below. None of the passes reads
            // its result, because each works only from the exchange table or from SAP flags.
            bool bReturn = base.BeforeCreaConsegne(metodo);

            // The SAP connection string is parsed here only to extract its Initial Catalog, and no
            // connection is opened. The same catalog-based lookup is repeated inside every method
            // that touches the exchange or stock databases instead of being passed to them.
            SqlConnectionStringBuilder bhh = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string ihhj = bhh.InitialCatalog;

            // The exchange database is configured per company under "MINEZOMOV" followed by the
            // SAP database name. Example: catalog SBO_A reads key MINEZOMOVSBO_A.
            string sConn = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + ihhj);
            // db4sMov serves the first two passes, which read only the exchange database. An
            // Enterprise Library database object opens a connection per call when no transaction
            // is given. The readers below therefore hold a connection of their own while
            // RegistramineZo and deleteMovRegistrati open others to the same database.
            Database db4sMov = new SqlDatabase(sConn);

            // Each pass has an outer try of its own. A failure in the query that lists pending
            // work, such as an unreachable exchange database, ends only that pass, and the next
            // pass still starts.
            try
            {
                #region Scrittura Trasferimenti

                // GROUP BY Tick yields one result row per tick, so all lines of a tick are posted
                // as a single unit. Rows written by WriteMovmineZo(doc, ...) are not listed here,
                // because they carry ObjType 'CV', not '67'. The NOLOCK hint lets the list be read
                // while other sessions are writing to the table.
                string sqlQuery = ("SELECT Tick FROM MovimentiRetail with (nolock) WHERE isnull(Trattato,'N') = 'N' and objtype in ('67') Group by Tick ");

                long tick = 0;
                // The reader stays open for the whole loop. Each posting and each delete inside it
                // runs on a separate connection, so these calls are not blocked by the open
                // reader.
                using (IDataReader dr = db4sMov.ExecuteReader(CommandType.Text, sqlQuery))
                {
                    while (dr.Read())
                    {
                        // The tick is read as a decimal and cast to long, which drops any
                        // fractional part. GetMovmineZo and deleteMovRegistrati then compare this
                        // value exactly against the Tick column.
                        tick = (long)DataUtils.ReadDecimal(dr["Tick"]);

                        // The progress message goes to the output callback before the tick is
                        // processed, so the output names the tick even when posting it then fails.
                        _scrivi("Scrittura su mineZo di : " + tick.ToString(), true);
                        // Invio alla localizzazione solo se c'è almeno un movimento
                        try
                        {
                            // GetMovmineZo rethrows any database error, which lands in the catch
                            // just below and skips only this tick. An empty list means nothing is
                            // left under the tick, so nothing is posted or deleted.
                            List<int> listID = GetMovmineZo(tick);
                            
                            if (listID.Count > 0)
                            {
                                // Rows of a tick are deleted only when the whole tick posted.
                                // After a failure they stay untreated and are taken again on the
                                // next run.
                                if (this.RegistramineZo(listID, "67"))
                                {
                                    // Deleting by tick does not look at Trattato. It follows only
                                    // a true result from RegistramineZo, which is given only when
                                    // none of the listed rows failed and both transactions
                                    // committed.
                                    this.deleteMovRegistrati(tick);
                                    // This pass is the only one that changes the result. It
                                    // becomes true once any tick has posted, whatever the base
                                    // method returned.
                                    bReturn = true;
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // Only the message is written. The rows of the tick keep Trattato 'N',
                            // and the loop moves to the next tick.
                            _scrivi("Errore scrittura su mineZo: " + exc.Message, true);
                        }
                    }
                }

                #endregion
            }
            catch (Exception exc)
            {
                // Only a failure while listing the pending ticks reaches this catch. The full
                // stack trace is written, and the delivery and return pass below still runs.
                _scrivi(exc.Message + " " + exc.StackTrace, true);
            }

            try
            {
                #region Scrittura DDT

                // Delivery and return rows are grouped by NumDoc and ObjType, so each document is
                // posted once with all its untreated lines. NumDoc holds the SAP DocEntry as text,
                // as WriteMovmineZo wrote it, and it is the key RegistramineZo(string, string)
                // filters on.
                string sqlQuery = ("SELECT NumDoc, ObjType FROM MovimentiRetail with (nolock) WHERE isnull(Trattato,'N') = 'N' and objtype in ('15', '16') Group by NumDoc, ObjType ");

                using (IDataReader dr = db4sMov.ExecuteReader(CommandType.Text, sqlQuery))
                {
                    while (dr.Read())
                    {
                        // The document number is written to the output before posting, so it
                        // appears even when the posting then throws.
                        _scrivi("Scrittura su mineZo di : " + DataUtils.ReadString(dr["NumDoc"], true), true);
                        try
                        {
                            // The result is ignored. Failed rows stay untreated and return on the
                            // next run, while rows already posted are cleared by
                            // deleteMovRegistrati after the loop.
                            this.RegistramineZo(DataUtils.ReadString(dr["NumDoc"], true) , DataUtils.ReadString(dr["ObjType"], true));
                        }
                        catch (Exception exc)
                        {
                            _scrivi("Errore scrittura su mineZo: " + exc.Message, true);
                        }
                    }
                }

                // One cleanup after the loop is enough because deleteMovRegistrati is not bound to
                // a document. It removes every treated row of type 15 or 16, including the rows
                // this loop just posted.
                this.deleteMovRegistrati();

                #endregion
            }
            catch (Exception exc)
            {
                // As in the transfer pass, only a failure while listing the pending documents
                // arrives here. The stack trace is written and the third pass still runs.
                _scrivi(exc.Message + " " + exc.StackTrace, true);
            }


            // Unlike the first two passes, this one starts from SAP. It reads the sales lines on
            // the company database, rebuilds the exchange rows for documents that never received
            // them, and then posts those rows.
            try
            {
                // AGGMAG holds the SAP DocEntry produced from a sales line, and -1 or null means
                // none. Only documents whose header still says U_On4S = 'N' are taken, so a
                // document flagged by WriteMovmineZo is not rewritten.
                string sqlQuery = (@" SELECT distinct AGGMAG, AGGMAGOBJ 
                                    FROM [PELBEVO_VEN_R] AS R WITH (NOLOCK) 
                                    join ODLN b with(nolock) on r.AGGMAG = b.DocEntry                        
                                    WHERE ISNULL(AGGMAG,-1) > 0 and AGGMAGOBJ = '15' and U_On4S = 'N'
                                    union all
                                    SELECT distinct AGGMAG, AGGMAGOBJ 
                                    FROM [PELBEVO_VEN_R] AS R WITH (NOLOCK)   
                                    join ORDN b with(nolock) on r.AGGMAG = b.DocEntry                          
                                    WHERE ISNULL(AGGMAG,-1) > 0  and AGGMAGOBJ = '16' and U_On4S = 'N'           
                                    ");

                // Each result row names one SAP document. DISTINCT collapses the many sales lines
                // that point to the same DocEntry, and UNION ALL puts deliveries and returns into
                // one list. A document whose U_On4S is NULL is not picked, because NULL = 'N' is
                // not true in SQL.
                using (IDataReader dr = this.database.ExecuteReader(CommandType.Text, sqlQuery))
                {
                    while (dr.Read())
                    {
                        // The document entry is written to the output before any write or posting
                        // is attempted.
                        _scrivi("Scrittura su mineZo di: " + DataUtils.ReadInt(dr["AGGMAG"]).ToString(), true);

                        try
                        {
                            // The exchange rows are posted only when writing them did not throw.
                            // Flagging is separate: the flag may stay 'N' even when bres is true,
                            // and then the document returns next time.
                            bool bres = WriteMovmineZo(DataUtils.ReadInt(dr["AGGMAG"]), int.Parse(DataUtils.ReadString(dr["AGGMAGOBJ"], true)));

                            if (bres)
                            {
                                try
                                {
                                    // AGGMAG is turned back into text because RegistramineZo
                                    // matches the NumDoc column, which WriteMovmineZo filled with
                                    // the DocEntry string.
                                    this.RegistramineZo(DataUtils.ReadInt(dr["AGGMAG"]).ToString(), DataUtils.ReadString(dr["AGGMAGOBJ"], true));
                                }
                                catch (Exception exc)
                                {
                                    _scrivi("Errore scrittura su mineZo: " + exc.Message, true);
                                }

                                // The cleanup runs whether the posting succeeded or threw, since
                                // it removes only rows already flagged as treated. Rows from a
                                // failed posting stay and are retried by the second pass on the
                                // next run.
                                this.deleteMovRegistrati();
                            }
                        }
                        catch (Exception exc)
                        {
                            // WriteMovmineZo catches its own errors once its connection is open.
                            // What arrives here is mostly a failure to open that connection or to
                            // read the row values, and the loop then moves on to the next
                            // document.
                            _scrivi("Errore scrittura su mineZo: " + exc.Message, true);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Only a failure of the SAP query itself, or of reading its rows, ends this third
                // pass here.
                _scrivi(exc.Message + " " + exc.StackTrace, true);
            }

            return bReturn;
        }

        /// <summary>
        /// This returns the exchange row IDs of one transfer tick in line order. Any failure is
        /// rethrown with only its message, so the caller skips that tick.
        /// </summary>
        private List<int> GetMovmineZo(long tick)
        {
            List<int> listID = new List<int>();
            // No ObjType or Trattato filter is applied here, so every row of the tick is listed.
            // RegistramineZo applies both filters when it reads the rows back, and it re-sorts
            // them by Cd_MovR and NumRiga, so the NumRiga order here only shapes the IN list.
            string sqlQuery = (@"SELECT ID FROM MovimentiRetail with (nolock)
                               WHERE Tick = @tick order by NumRiga");
            try
            {
                // The exchange connection string is resolved again from the SAP catalog instead of
                // being handed over by BeforeCreaConsegne, so the tick is the only input this
                // method needs.
                SqlConnectionStringBuilder bhh = new SqlConnectionStringBuilder(this.database.ConnectionString);
                string ihhj = bhh.InitialCatalog;
                string sConn = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + ihhj);
                Database db4sMov = new SqlDatabase(sConn);
                using (DbCommand cmd = db4sMov.GetSqlStringCommand(sqlQuery))
                {
                    // The tick is bound as an Int64 parameter rather than formatted into the query
                    // text.
                    db4sMov.AddInParameter(cmd, "tick", DbType.Int64, tick);

                    using (IDataReader dr = db4sMov.ExecuteReader(cmd))
                    {
                        while (dr.Read())
                        {
                            listID.Add(DataUtils.ReadInt32(dr["ID"]));
                        }
                    }

                }
            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da getOrdExist: " + exc.Message.ToString());
                // The rethrow wraps only the message in a plain Exception. The catch around this
                // call in BeforeCreaConsegne writes that text and continues with the next tick.
                throw new Exception("Eccezione generata da getOrdExist " + exc.Message);
            }
            return listID;

        }

        /// <summary>
        /// After the base method creates a SAP document: for a sales order (17), the customer is
        /// synced and the order lines are written to RfOrdini without posting stock. For any other
        /// type, the document is written and posted as a delivery (15). "-1" means the base
        /// creation failed, and then nothing is sent.
        /// </summary>
        protected override string AddDocumento(BelvaTro.BusinessLayer.Server.Documento documento, DocumentExt docext, Company compa, bool chiudere, int ObjType, DateTime DocDueDate)
        {
            // The base method returns the new DocEntry as text, or "-1" on failure. Every step
            // below relies on any other value being a numeric string, because it is parsed with
            // int.Parse.
            string DocEntry = base.AddDocumento(documento, docext, compa, chiudere, ObjType, DocDueDate);
            if (DocEntry != "-1")
            {

                long tick = DateTime.Now.Ticks;
                // Object type 17 is the only one sent to RfOrdini. Every other type takes the
                // movement path in the else branch, which writes MovimentiRetail and posts the
                // rows straight away.
                if (ObjType == 17)
                {
                    // The customer must exist in RfClienti before its order rows refer to it by
                    // Cd_Ana.
                    this.InvioCliente(documento.CardCode);
                    // The result is discarded. A failed order write is only logged inside
                    // WriteOrdinemineZo.
                    bool resOrd = this.WriteOrdinemineZo(documento.ID_SCONTRINO, int.Parse(DocEntry), ObjType, DocDueDate);
                }
                else
                {
                    // Whatever ObjType the base method created, the movement is written as object
                    // type 15. Its lines are therefore read from ODLN and DLN1 by DocEntry, and
                    // each line gets "VE" or "RN" from the sign of its quantity.
                    bool res = WriteMovmineZo(int.Parse(DocEntry), 15);
                    if (res)
                    {
                        try
                        {
                            // RegistramineZo(string, string) reports a failed posting through its
                            // return value, which is ignored here. The try catches only exceptions
                            // it lets through, such as a failure while opening its connections.
                            this.RegistramineZo(DocEntry, "15");
                        }
                        catch (Exception exc)
                        {
                            _scrivi("Errore scrittura su mineZo: " + exc.Message, true);
                        }

                        // The cleanup follows even a failed posting, since it removes only rows
                        // already treated. Failed rows stay for BeforeCreaConsegne to retry.
                        this.deleteMovRegistrati();
                    }
                }
            }
            // The SAP DocEntry is returned unchanged, whatever happened on the exchange side.
            return DocEntry;
        }

        /// <summary>
        /// This inserts the customer into RfClienti, or refreshes it when present. The code there
        /// is the SAP CardCode without its first character. Example: C0042 becomes 0042. It returns
        /// true only when the customer already existed, and false on any error.
        /// </summary>
        private bool InvioCliente(string CardCode)
        {
            bool bExists = false;
            SqlConnectionStringBuilder sas = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string sdfr = sas.InitialCatalog;
            string sConn = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + sdfr);
            Database db4sMov = new SqlDatabase(sConn);

            // The query only tests whether a row exists. The first row read sets bExists, and none
            // of its columns are inspected.
            string SqlQuery = "Select * from RfClienti  with (nolock) where Cd_Ana = @cardcode";
            try
            {
                using (DbCommand cmd = db4sMov.GetSqlStringCommand(SqlQuery))
                {
                    // Substring(1) matches the SUBSTRING(CardCode, 2, …) used when writing, so
                    // lookup and insert use the same key. An empty CardCode throws here and is
                    // caught below.
                    db4sMov.AddInParameter(cmd, "cardcode", DbType.String, CardCode.Substring(1));

                    using (IDataReader dr = db4sMov.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            bExists = true;
                        }
                    }
                }
                // The insert and the update each resolve the connection string and read SAP again
                // on their own. Their boolean results are not used here.
                if (!bExists)
                {
                    this.ScriviCliente(CardCode);
                }
                else
                {
                    this.AggiornaCliente(CardCode);
                }


            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da InvioCliente: " + exc.Message.ToString());
                // ScriviCliente and AggiornaCliente catch their own errors. Only the lookup, or
                // CardCode.Substring on an empty code, can land here, and the result is then
                // false, the same as for a new customer.
                bExists = false;
            }
            return bExists;
        }

        /// <summary>
        /// This copies one business partner into RfClienti, then each of its addresses whose code
        /// ends in "D00" followed by one character into RfClientiDest. The return value is always
        /// false.
        /// </summary>
        private bool ScriviCliente(string CardCode)
        {
            bool bExists = false;
            SqlConnectionStringBuilder sas = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string sdfr = sas.InitialCatalog;
            string sConn = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + sdfr);
            Database db4sMov = new SqlDatabase(sConn);

            // The column list mirrors the SAP query below one to one, except Sconto1 to Sconto3,
            // which have no SAP source and are always written as empty strings.
            string SqlQuery = @"INSERT INTO [RfClienti]
                                        ([Cd_Ana],[RagSoc],[Ragsoc2],[Indirizzo],[Indirizzo2],[Localita],[Cd_Cap],[Cd_Prov],[Cd_nazione],[Cee],[Estero],[Telefono],
                                         [fax],[Email],[CodIso],[Piva],[CFisc],[Cd_Lingua],[Cd_AbiCab],[Cd_Valuta],[Cd_Pag],
                                         [Sconto1],[Sconto2],[Sconto3],[Cd_Iva],[DataWrite])
                                 VALUES
                                       (@Cd_Ana, @RagSoc, @Ragsoc2, @Indirizzo,@Indirizzo2,@Localita, @Cd_Cap, @Cd_Prov,@Cd_nazione, @Cee, @Estero, @Telefono, 
                                        @fax, @Email, @CodIso, @Piva, @CFisc, @Cd_Lingua, @Cd_AbiCab, @Cd_Valuta, @Cd_Pag, 
                                        @Sconto1, @Sconto2, @Sconto3, @Cd_Iva, @DataWrite)";

            // The name is cut to SUBSTRING(CardName, 0, 50). With start 0, SQL Server returns 49
            // characters. For Italy both Cee and Estero are 'False'. Otherwise an EU country gives
            // Cee 'True', Estero 'False', and any other country Cee 'False', Estero 'True'.
            string SapQuery = @"select SUBSTRING (CardCode, 2, LEN(cardcode ) ) as cd_ana, substring(CardName, 0 , 50) as  ragsoc,  
                                    '' as Ragsoc2, [Address] as Indirizzo, '' as indirizzo2, city as localita, ZipCode as cd_cap, State1 as cd_prov, Country as cd_nazione, Phone1 as telefono, Fax,
                                    E_mail as email, country as cdiso, lictradnum as piva, AddID as cfisc, Country as cd_lingua, DflBranch as cd_abicab, Currency  as cd_valuta, PymCode + cast(GroupNum as nvarchar(5)) as cd_pag, 
                                    ECVatGroup as cd_iva, GETDATE() as DataWrite, case country when 'IT' then 'False' else case IsEC when 'Y' then 'True' else 'False' end end as Cee, case country when 'IT' then 'False' else case IsEC when 'Y' then 'False' else 'True' end end as Estero
                                    from OCRD a  with (nolock) 
                                        join OCRY b  with (nolock) on b.Code = a.Country 
                                    where cardcode = @cardcode ";
            // No transaction is used, so the header insert commits on its own before any address
            // insert starts. A failure among the addresses leaves the header in RfClienti, and a
            // later call for the same customer then takes the AggiornaCliente route because
            // InvioCliente finds the header.
            try
            {
                using (DbCommand cmd = db4sMov.GetSqlStringCommand(SqlQuery))
                {
                    // Parameters are declared once without values and then filled from the SAP row
                    // by name. Each name here must match a name used in the SetParameterValue
                    // calls and in the INSERT text.
                    db4sMov.AddInParameter(cmd, "Cd_Ana", DbType.String);
                    db4sMov.AddInParameter(cmd, "RagSoc", DbType.String);
                    db4sMov.AddInParameter(cmd, "Ragsoc2", DbType.String);
                    db4sMov.AddInParameter(cmd, "Indirizzo", DbType.String);
                    db4sMov.AddInParameter(cmd, "Indirizzo2", DbType.String);
                    db4sMov.AddInParameter(cmd, "Localita", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_Cap", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_Prov", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_nazione", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cee", DbType.String);
                    db4sMov.AddInParameter(cmd, "Estero", DbType.String);
                    db4sMov.AddInParameter(cmd, "Telefono", DbType.String);
                    db4sMov.AddInParameter(cmd, "Fax", DbType.String);
                    db4sMov.AddInParameter(cmd, "Email", DbType.String);
                    db4sMov.AddInParameter(cmd, "CodIso", DbType.String);
                    db4sMov.AddInParameter(cmd, "Piva", DbType.String);
                    db4sMov.AddInParameter(cmd, "CFisc", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_Lingua", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_AbiCab", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_Valuta", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_Pag", DbType.String);
                    db4sMov.AddInParameter(cmd, "Sconto1", DbType.String);
                    db4sMov.AddInParameter(cmd, "Sconto2", DbType.String);
                    db4sMov.AddInParameter(cmd, "Sconto3", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_Iva", DbType.String);
                    db4sMov.AddInParameter(cmd, "DataWrite", DbType.DateTime);

                    // cmdSAP runs on the SAP company database while cmd targets the exchange
                    // database. Values pass between the two only through the parameter copies
                    // below.
                    using (DbCommand cmdSAP = this.database.GetSqlStringCommand(SapQuery))
                    {
                        // The full CardCode is passed in. The shortened key for RfClienti is
                        // produced inside the SAP query by SUBSTRING from the second character.
                        this.database.AddInParameter(cmdSAP, "cardcode", DbType.String, CardCode);

                        using (IDataReader dr = this.database.ExecuteReader(cmdSAP))
                        {
                            // If the partner is not found in SAP, the header insert is skipped and
                            // only the address step runs, which then finds no rows.
                            if (dr.Read())
                            {
                                // The reader is indexed by the aliases of the SAP query. The data
                                // reader falls back to a case-insensitive name match, so an alias
                                // such as cd_ana is found as "Cd_Ana". CodIso is read from the
                                // alias cdiso.
                                db4sMov.SetParameterValue(cmd, "Cd_Ana", DataUtils.ReadString(dr["Cd_Ana"], true));
                                db4sMov.SetParameterValue(cmd, "RagSoc", DataUtils.ReadString(dr["RagSoc"], true));
                                db4sMov.SetParameterValue(cmd, "Ragsoc2", DataUtils.ReadString(dr["Ragsoc2"], true));
                                db4sMov.SetParameterValue(cmd, "Indirizzo", DataUtils.ReadString(dr["Indirizzo"], true));
                                db4sMov.SetParameterValue(cmd, "Indirizzo2", DataUtils.ReadString(dr["Indirizzo2"], true));
                                db4sMov.SetParameterValue(cmd, "Localita", DataUtils.ReadString(dr["Localita"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Cap", DataUtils.ReadString(dr["Cd_Cap"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Prov", DataUtils.ReadString(dr["Cd_Prov"], true));
                                db4sMov.SetParameterValue(cmd, "Cee", DataUtils.ReadString(dr["Cee"], true));
                                db4sMov.SetParameterValue(cmd, "Estero", DataUtils.ReadString(dr["Estero"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_nazione", DataUtils.ReadString(dr["Cd_nazione"], true));
                                db4sMov.SetParameterValue(cmd, "Telefono", DataUtils.ReadString(dr["Telefono"], true));
                                db4sMov.SetParameterValue(cmd, "Fax", DataUtils.ReadString(dr["Fax"], true));
                                db4sMov.SetParameterValue(cmd, "Email", DataUtils.ReadString(dr["Email"], true));
                                db4sMov.SetParameterValue(cmd, "CodIso", DataUtils.ReadString(dr["cdiso"], true));
                                db4sMov.SetParameterValue(cmd, "Piva", DataUtils.ReadString(dr["Piva"], true));
                                db4sMov.SetParameterValue(cmd, "CFisc", DataUtils.ReadString(dr["CFisc"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Lingua", DataUtils.ReadString(dr["Cd_Lingua"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_AbiCab", DataUtils.ReadString(dr["Cd_AbiCab"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Valuta", DataUtils.ReadString(dr["Cd_Valuta"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Pag", DataUtils.ReadString(dr["Cd_Pag"], true));
                                db4sMov.SetParameterValue(cmd, "Sconto1", "");
                                db4sMov.SetParameterValue(cmd, "Sconto2", "");
                                db4sMov.SetParameterValue(cmd, "Sconto3", "");
                                db4sMov.SetParameterValue(cmd, "Cd_Iva", DataUtils.ReadString(dr["Cd_Iva"], true));
                                // DataWrite comes from GETDATE() on the SAP database server, not
                                // from the local clock.
                                db4sMov.SetParameterValue(cmd, "DataWrite", DataUtils.ReadDateTime(dr["DataWrite"]));

                                // Without a transaction, ExecuteNonQuery opens a connection from
                                // db4sMov and commits the row immediately.
                                db4sMov.ExecuteNonQuery(cmd);
                            }
                        }
                        // The address insert targets RfClientiDest, keyed by Cd_Ana plus
                        // Cd_AnaDest, which holds the SAP address name.
                        SqlQuery = @"INSERT INTO [RfClientiDest]
                                       ([Cd_Ana],[Cd_AnaDest],[RagSoc],[Ragsoc2],[Indirizzo],[Indirizzo2]
                                       ,[Localita],[Cd_Cap],[Cd_Prov],[Cd_nazione],[Cee],[Estero],[Telefono],[Email]
                                       ,[CodIso],[Piva],[CFisc],[Cd_Lingua],[Cd_AbiCab]
                                       ,[Cd_Valuta],[Cd_Pag],[Sconto1],[Sconto2],[Sconto3]
                                       ,[Cd_Iva],[DataWrite])
                                 VALUES
                                       (@Cd_Ana, @Cd_AnaDest, @RagSoc, @Ragsoc2, @Indirizzo, @Indirizzo2, 
                                       @Localita, @Cd_Cap, @Cd_Prov, @Cd_nazione,@Cee,@Estero,@Telefono, @Email, @CodIso, 
                                       @Piva, @CFisc, @Cd_Lingua, @Cd_AbiCab, @Cd_Valuta, @Cd_Pag, 
                                       @Sconto1,@Sconto2, @Sconto3, @Cd_Iva, @DataWrite)";

                        // Each address row takes Street, City, ZipCode, State, Country and
                        // b.lictradnum from CRD1, while the name, phone, fax, email and payment
                        // data still come from OCRD. Cee and Estero follow the address country, so
                        // a customer can have a domestic header and a foreign destination.
                        SapQuery = @"select SUBSTRING (a.CardCode, 2, LEN(a.cardcode ) ) as cd_ana, b.Address as Cd_anaDest, substring(CardName, 0 , 50) as  ragsoc,  
                                        '' as Ragsoc2, b.[Street] as Indirizzo, '' as indirizzo2, b.city as localita, b.ZipCode as cd_cap, b.State as cd_prov, b.Country as cd_nazione, Phone1 as telefono, fax ,
                                        E_mail as email, b.country as cdiso, b.lictradnum as piva, AddID as cfisc, b.Country as cd_lingua, DflBranch as cd_abicab, Currency  as cd_valuta, PymCode + cast(GroupNum as nvarchar(5)) as cd_pag, 
                                         ECVatGroup as cd_iva, GETDATE() as DataWrite,
                                         case b.country when 'IT' then 'False' else case IsEC when 'Y' then 'True' else 'False' end end as Cee, case b.country when 'IT' then 'False' else case IsEC when 'Y' then 'False' else 'True' end end as Estero
                                        from OCRD a with (nolock) 
                                        join CRD1 b  with (nolock) on a.CardCode = b.CardCode 
                                        join OCRY c  with (nolock) on c.Code = b.Country 
                                        where a.cardcode = @cardcode and b.Address like '%D00_' ";

                        // The command is reused for the address inserts. Its parameters are
                        // cleared and rebuilt because the destination table has Cd_AnaDest and a
                        // different column set.
                        cmd.CommandText = SqlQuery;
                        cmd.Parameters.Clear();
                        db4sMov.AddInParameter(cmd, "Cd_Ana", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_AnaDest", DbType.String);
                        db4sMov.AddInParameter(cmd, "RagSoc", DbType.String);
                        db4sMov.AddInParameter(cmd, "Ragsoc2", DbType.String);
                        db4sMov.AddInParameter(cmd, "Indirizzo", DbType.String);
                        db4sMov.AddInParameter(cmd, "Indirizzo2", DbType.String);
                        db4sMov.AddInParameter(cmd, "Localita", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_Cap", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_Prov", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_nazione", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cee", DbType.String);
                        db4sMov.AddInParameter(cmd, "Estero", DbType.String);
                        db4sMov.AddInParameter(cmd, "Telefono", DbType.String);
                        db4sMov.AddInParameter(cmd, "Fax", DbType.String);
                        db4sMov.AddInParameter(cmd, "Email", DbType.String);
                        db4sMov.AddInParameter(cmd, "CodIso", DbType.String);
                        db4sMov.AddInParameter(cmd, "Piva", DbType.String);
                        db4sMov.AddInParameter(cmd, "CFisc", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_Lingua", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_AbiCab", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_Valuta", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_Pag", DbType.String);
                        db4sMov.AddInParameter(cmd, "Sconto1", DbType.String);
                        db4sMov.AddInParameter(cmd, "Sconto2", DbType.String);
                        db4sMov.AddInParameter(cmd, "Sconto3", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_Iva", DbType.String);
                        db4sMov.AddInParameter(cmd, "DataWrite", DbType.DateTime);

                        // Only the text of the SAP command changes. Its @cardcode parameter stays
                        // bound to the same CardCode.
                        cmdSAP.CommandText = SapQuery;

                        // Every matching address produces one insert. With no match the loop does
                        // nothing, and only the header row remains.
                        using (IDataReader dr = this.database.ExecuteReader(cmdSAP))
                        {
                            while (dr.Read())
                            {
                                db4sMov.SetParameterValue(cmd, "Cd_Ana", DataUtils.ReadString(dr["Cd_Ana"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_AnaDest", DataUtils.ReadString(dr["Cd_AnaDest"], true));
                                db4sMov.SetParameterValue(cmd, "RagSoc", DataUtils.ReadString(dr["RagSoc"], true));
                                db4sMov.SetParameterValue(cmd, "Ragsoc2", DataUtils.ReadString(dr["Ragsoc2"], true));
                                db4sMov.SetParameterValue(cmd, "Indirizzo", DataUtils.ReadString(dr["Indirizzo"], true));
                                db4sMov.SetParameterValue(cmd, "Indirizzo2", DataUtils.ReadString(dr["Indirizzo2"], true));
                                db4sMov.SetParameterValue(cmd, "Localita", DataUtils.ReadString(dr["Localita"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Cap", DataUtils.ReadString(dr["Cd_Cap"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Prov", DataUtils.ReadString(dr["Cd_Prov"], true));
                                db4sMov.SetParameterValue(cmd, "Cee", DataUtils.ReadString(dr["Cee"], true));
                                db4sMov.SetParameterValue(cmd, "Estero", DataUtils.ReadString(dr["Estero"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_nazione", DataUtils.ReadString(dr["Cd_nazione"], true));
                                db4sMov.SetParameterValue(cmd, "Telefono", DataUtils.ReadString(dr["Telefono"], true));
                                db4sMov.SetParameterValue(cmd, "Fax", DataUtils.ReadString(dr["Fax"], true));
                                db4sMov.SetParameterValue(cmd, "Email", DataUtils.ReadString(dr["Email"], true));
                                db4sMov.SetParameterValue(cmd, "CodIso", DataUtils.ReadString(dr["cdiso"], true));
                                db4sMov.SetParameterValue(cmd, "Piva", DataUtils.ReadString(dr["Piva"], true));
                                db4sMov.SetParameterValue(cmd, "CFisc", DataUtils.ReadString(dr["CFisc"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Lingua", DataUtils.ReadString(dr["Cd_Lingua"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_AbiCab", DataUtils.ReadString(dr["Cd_AbiCab"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Valuta", DataUtils.ReadString(dr["Cd_Valuta"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Pag", DataUtils.ReadString(dr["Cd_Pag"], true));
                                db4sMov.SetParameterValue(cmd, "Sconto1", "");
                                db4sMov.SetParameterValue(cmd, "Sconto2", "");
                                db4sMov.SetParameterValue(cmd, "Sconto3", "");
                                db4sMov.SetParameterValue(cmd, "Cd_Iva", DataUtils.ReadString(dr["Cd_Iva"], true));
                                db4sMov.SetParameterValue(cmd, "DataWrite", DataUtils.ReadDateTime(dr["DataWrite"]));


                                // Each address commits separately. A failure on one address leaves
                                // the earlier ones inserted and skips the rest.
                                db4sMov.ExecuteNonQuery(cmd);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure ends the method at once. Rows already inserted stay, and bExists
                // keeps the false it started with.
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da ScriviCliente: " + exc.Message.ToString());
                bExists = false;
            }
            return bExists;
        }

        /// <summary>
        /// This is the same mapping as ScriviCliente, but as updates keyed on Cd_Ana, plus
        /// Cd_AnaDest for addresses. Setting Trattato back to 'N' makes the stock system pick the
        /// record up again. Addresses missing from RfClientiDest are not inserted here.
        /// </summary>
        private bool AggiornaCliente(string CardCode)
        {
            bool bExists = false;
            SqlConnectionStringBuilder sas = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string sdfr = sas.InitialCatalog;
            string sConn = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + sdfr);
            Database db4sMov = new SqlDatabase(sConn);

            // Cd_Ana appears only in the WHERE clause, so the key itself is never changed. Every
            // other column is overwritten with the current SAP values.
            string SqlQuery = @"UPDATE  [RfClienti] SET
                                        [RagSoc]=@RagSoc,[Ragsoc2]=@Ragsoc2,[Indirizzo]=@Indirizzo,[Indirizzo2]=@Indirizzo2,[Localita]=@Localita,[Cd_Cap]=@Cd_Cap,[Cd_Prov]=@Cd_Prov,
                                        [Cd_nazione]=@Cd_nazione,[Cee]=@Cee,[Estero]=@Estero,[Telefono]=@Telefono,
                                        [fax]=@fax,[Email]=@Email,[CodIso]=@CodIso,[Piva]=@Piva,[CFisc]=@CFisc,[Cd_Lingua]=@Cd_Lingua,
                                        [Cd_AbiCab]=@Cd_AbiCab,[Cd_Valuta]= @Cd_Valuta,[Cd_Pag]=@Cd_Pag,
                                        [Sconto1]= @Sconto1,[Sconto2]=@Sconto2,[Sconto3]=@Sconto3,[Cd_Iva]=@Cd_Iva,[DataWrite]=@DataWrite, [Trattato] = 'N'
                                 WHERE [Cd_Ana] = @Cd_Ana ";

            // The SAP read is the same as in ScriviCliente. The update therefore writes the same
            // mapped values, including the shortened key used to find the row.
            string SapQuery = @"select SUBSTRING (CardCode, 2, LEN(cardcode ) ) as cd_ana, substring(CardName, 0 , 50) as  ragsoc,  
                                    '' as Ragsoc2, [Address] as Indirizzo, '' as indirizzo2, city as localita, ZipCode as cd_cap, State1 as cd_prov, Country as cd_nazione, Phone1 as telefono, Fax,
                                    E_mail as email, country as cdiso, lictradnum as piva, AddID as cfisc, Country as cd_lingua, DflBranch as cd_abicab, Currency  as cd_valuta, PymCode + cast(GroupNum as nvarchar(5)) as cd_pag, 
                                    ECVatGroup as cd_iva, GETDATE() as DataWrite, case country when 'IT' then 'False' else case IsEC when 'Y' then 'True' else 'False' end end as Cee, case country when 'IT' then 'False' else case IsEC when 'Y' then 'False' else 'True' end end as Estero
                                    from OCRD a  with (nolock) 
                                    join OCRY b  with (nolock) on b.Code = a.Country 
                                    where cardcode = @cardcode ";
            try
            {
                // As in ScriviCliente, no transaction spans the header update and the address
                // updates. Each update commits on its own.
                using (DbCommand cmd = db4sMov.GetSqlStringCommand(SqlQuery))
                {
                    db4sMov.AddInParameter(cmd, "Cd_Ana", DbType.String);
                    db4sMov.AddInParameter(cmd, "RagSoc", DbType.String);
                    db4sMov.AddInParameter(cmd, "Ragsoc2", DbType.String);
                    db4sMov.AddInParameter(cmd, "Indirizzo", DbType.String);
                    db4sMov.AddInParameter(cmd, "Indirizzo2", DbType.String);
                    db4sMov.AddInParameter(cmd, "Localita", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_Cap", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_Prov", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_nazione", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cee", DbType.String);
                    db4sMov.AddInParameter(cmd, "Estero", DbType.String);
                    db4sMov.AddInParameter(cmd, "Telefono", DbType.String);
                    db4sMov.AddInParameter(cmd, "Fax", DbType.String);
                    db4sMov.AddInParameter(cmd, "Email", DbType.String);
                    db4sMov.AddInParameter(cmd, "CodIso", DbType.String);
                    db4sMov.AddInParameter(cmd, "Piva", DbType.String);
                    db4sMov.AddInParameter(cmd, "CFisc", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_Lingua", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_AbiCab", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_Valuta", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_Pag", DbType.String);
                    db4sMov.AddInParameter(cmd, "Sconto1", DbType.String);
                    db4sMov.AddInParameter(cmd, "Sconto2", DbType.String);
                    db4sMov.AddInParameter(cmd, "Sconto3", DbType.String);
                    db4sMov.AddInParameter(cmd, "Cd_Iva", DbType.String);
                    db4sMov.AddInParameter(cmd, "DataWrite", DbType.DateTime);


                    using (DbCommand cmdSAP = this.database.GetSqlStringCommand(SapQuery))
                    {
                        this.database.AddInParameter(cmdSAP, "cardcode", DbType.String, CardCode);

                        using (IDataReader dr = this.database.ExecuteReader(cmdSAP))
                        {
                            // When SAP has no such partner, the header update is skipped. The
                            // address step still runs and finds no rows.
                            if (dr.Read())
                            {
                                db4sMov.SetParameterValue(cmd, "Cd_Ana", DataUtils.ReadString(dr["Cd_Ana"], true));
                                db4sMov.SetParameterValue(cmd, "RagSoc", DataUtils.ReadString(dr["RagSoc"], true));
                                db4sMov.SetParameterValue(cmd, "Ragsoc2", DataUtils.ReadString(dr["Ragsoc2"], true));
                                db4sMov.SetParameterValue(cmd, "Indirizzo", DataUtils.ReadString(dr["Indirizzo"], true));
                                db4sMov.SetParameterValue(cmd, "Indirizzo2", DataUtils.ReadString(dr["Indirizzo2"], true));
                                db4sMov.SetParameterValue(cmd, "Localita", DataUtils.ReadString(dr["Localita"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Cap", DataUtils.ReadString(dr["Cd_Cap"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Prov", DataUtils.ReadString(dr["Cd_Prov"], true));
                                db4sMov.SetParameterValue(cmd, "Cee", DataUtils.ReadString(dr["Cee"], true));
                                db4sMov.SetParameterValue(cmd, "Estero", DataUtils.ReadString(dr["Estero"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_nazione", DataUtils.ReadString(dr["Cd_nazione"], true));
                                db4sMov.SetParameterValue(cmd, "Telefono", DataUtils.ReadString(dr["Telefono"], true));
                                db4sMov.SetParameterValue(cmd, "Fax", DataUtils.ReadString(dr["Fax"], true));
                                db4sMov.SetParameterValue(cmd, "Email", DataUtils.ReadString(dr["Email"], true));
                                db4sMov.SetParameterValue(cmd, "CodIso", DataUtils.ReadString(dr["cdiso"], true));
                                db4sMov.SetParameterValue(cmd, "Piva", DataUtils.ReadString(dr["Piva"], true));
                                db4sMov.SetParameterValue(cmd, "CFisc", DataUtils.ReadString(dr["CFisc"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Lingua", DataUtils.ReadString(dr["Cd_Lingua"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_AbiCab", DataUtils.ReadString(dr["Cd_AbiCab"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Valuta", DataUtils.ReadString(dr["Cd_Valuta"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Pag", DataUtils.ReadString(dr["Cd_Pag"], true));
                                db4sMov.SetParameterValue(cmd, "Sconto1", "");
                                db4sMov.SetParameterValue(cmd, "Sconto2", "");
                                db4sMov.SetParameterValue(cmd, "Sconto3", "");
                                db4sMov.SetParameterValue(cmd, "Cd_Iva", DataUtils.ReadString(dr["Cd_Iva"], true));
                                db4sMov.SetParameterValue(cmd, "DataWrite", DataUtils.ReadDateTime(dr["DataWrite"]));

                                // The count of affected rows is discarded, so the method behaves
                                // the same whether or not a RfClienti row matched.
                                db4sMov.ExecuteNonQuery(cmd);
                            }
                        }

                        // The address update is keyed on both Cd_Ana and Cd_AnaDest, so each SAP
                        // address refreshes only its own destination row.
                        SqlQuery = @"UPDATE [RfClientiDest] SET
                                      [RagSoc]=@RagSoc,[Ragsoc2]=@Ragsoc2,[Indirizzo]=@Indirizzo,[Indirizzo2]=@Indirizzo2
                                       ,[Localita]=@Localita,[Cd_Cap]=@Cd_Cap,[Cd_Prov]=@Cd_Prov,[Cee]=@Cee,[Estero]=@Estero,[Cd_nazione]=@Cd_nazione,[Telefono]=@Telefono,[Email]=@Email
                                       ,[CodIso]= @CodIso,[Piva]= @Piva,[CFisc]=@CFisc,[Cd_Lingua]=@Cd_Lingua,[Cd_AbiCab]=@Cd_AbiCab
                                       ,[Cd_Valuta]=@Cd_Valuta,[Cd_Pag]=@Cd_Pag,[Sconto1]=@Sconto1,[Sconto2]=@Sconto2,[Sconto3]=@Sconto3
                                       ,[Cd_Iva]=@Cd_Iva,[DataWrite]=@DataWrite, [Trattato]='N'
                                WHERE  [Cd_Ana]=@Cd_Ana and [Cd_AnaDest]=@Cd_AnaDest";

                        SapQuery = @"select SUBSTRING (a.CardCode, 2, LEN(a.cardcode ) ) as cd_ana, b.Address as Cd_anaDest, substring(CardName, 0 , 50) as  ragsoc,  
                                        '' as Ragsoc2, b.[Street] as Indirizzo, '' as indirizzo2, b.city as localita, b.ZipCode as cd_cap, b.State as cd_prov, b.Country as cd_nazione, Phone1 as telefono, fax ,
                                        E_mail as email, b.country as cdiso, b.lictradnum as piva, AddID as cfisc, b.Country as cd_lingua, DflBranch as cd_abicab, Currency  as cd_valuta, PymCode + cast(GroupNum as nvarchar(5)) as cd_pag, 
                                         ECVatGroup as cd_iva, GETDATE() as DataWrite,
                                        case b.country when 'IT' then 'False' else case IsEC when 'Y' then 'True' else 'False' end end as Cee, case b.country when 'IT' then 'False' else case IsEC when 'Y' then 'False' else 'True' end end as Estero
                                       from OCRD a with (nolock) 
                                        join CRD1 b  with (nolock) on a.CardCode = b.CardCode 
                                        join OCRY c  with (nolock) on c.Code = b.Country 
                                        where a.cardcode = @cardcode and b.Address like '%D00_' ";

                        // As in ScriviCliente, the header command is reused: its text is replaced
                        // and its parameters are rebuilt with Cd_AnaDest added.
                        cmd.CommandText = SqlQuery;
                        cmd.Parameters.Clear();
                        db4sMov.AddInParameter(cmd, "Cd_Ana", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_AnaDest", DbType.String);
                        db4sMov.AddInParameter(cmd, "RagSoc", DbType.String);
                        db4sMov.AddInParameter(cmd, "Ragsoc2", DbType.String);
                        db4sMov.AddInParameter(cmd, "Indirizzo", DbType.String);
                        db4sMov.AddInParameter(cmd, "Indirizzo2", DbType.String);
                        db4sMov.AddInParameter(cmd, "Localita", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_Cap", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_Prov", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_nazione", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cee", DbType.String);
                        db4sMov.AddInParameter(cmd, "Estero", DbType.String);
                        db4sMov.AddInParameter(cmd, "Telefono", DbType.String);
                        db4sMov.AddInParameter(cmd, "Fax", DbType.String);
                        db4sMov.AddInParameter(cmd, "Email", DbType.String);
                        db4sMov.AddInParameter(cmd, "CodIso", DbType.String);
                        db4sMov.AddInParameter(cmd, "Piva", DbType.String);
                        db4sMov.AddInParameter(cmd, "CFisc", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_Lingua", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_AbiCab", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_Valuta", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_Pag", DbType.String);
                        db4sMov.AddInParameter(cmd, "Sconto1", DbType.String);
                        db4sMov.AddInParameter(cmd, "Sconto2", DbType.String);
                        db4sMov.AddInParameter(cmd, "Sconto3", DbType.String);
                        db4sMov.AddInParameter(cmd, "Cd_Iva", DbType.String);
                        db4sMov.AddInParameter(cmd, "DataWrite", DbType.DateTime);

                        // cmdSAP keeps its @cardcode binding, and only its text changes to the
                        // address query.
                        cmdSAP.CommandText = SapQuery;

                        using (IDataReader dr = this.database.ExecuteReader(cmdSAP))
                        {
                            while (dr.Read())
                            {
                                db4sMov.SetParameterValue(cmd, "Cd_Ana", DataUtils.ReadString(dr["Cd_Ana"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_AnaDest", DataUtils.ReadString(dr["Cd_AnaDest"], true));
                                db4sMov.SetParameterValue(cmd, "RagSoc", DataUtils.ReadString(dr["RagSoc"], true));
                                db4sMov.SetParameterValue(cmd, "Ragsoc2", DataUtils.ReadString(dr["Ragsoc2"], true));
                                db4sMov.SetParameterValue(cmd, "Indirizzo", DataUtils.ReadString(dr["Indirizzo"], true));
                                db4sMov.SetParameterValue(cmd, "Indirizzo2", DataUtils.ReadString(dr["Indirizzo2"], true));
                                db4sMov.SetParameterValue(cmd, "Localita", DataUtils.ReadString(dr["Localita"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Cap", DataUtils.ReadString(dr["Cd_Cap"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Prov", DataUtils.ReadString(dr["Cd_Prov"], true));
                                db4sMov.SetParameterValue(cmd, "Cee", DataUtils.ReadString(dr["Cee"], true));
                                db4sMov.SetParameterValue(cmd, "Estero", DataUtils.ReadString(dr["Estero"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_nazione", DataUtils.ReadString(dr["Cd_nazione"], true));
                                db4sMov.SetParameterValue(cmd, "Telefono", DataUtils.ReadString(dr["Telefono"], true));
                                db4sMov.SetParameterValue(cmd, "Fax", DataUtils.ReadString(dr["Fax"], true));
                                db4sMov.SetParameterValue(cmd, "Email", DataUtils.ReadString(dr["Email"], true));
                                db4sMov.SetParameterValue(cmd, "CodIso", DataUtils.ReadString(dr["cdiso"], true));
                                db4sMov.SetParameterValue(cmd, "Piva", DataUtils.ReadString(dr["Piva"], true));
                                db4sMov.SetParameterValue(cmd, "CFisc", DataUtils.ReadString(dr["CFisc"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Lingua", DataUtils.ReadString(dr["Cd_Lingua"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_AbiCab", DataUtils.ReadString(dr["Cd_AbiCab"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Valuta", DataUtils.ReadString(dr["Cd_Valuta"], true));
                                db4sMov.SetParameterValue(cmd, "Cd_Pag", DataUtils.ReadString(dr["Cd_Pag"], true));
                                db4sMov.SetParameterValue(cmd, "Sconto1", "");
                                db4sMov.SetParameterValue(cmd, "Sconto2", "");
                                db4sMov.SetParameterValue(cmd, "Sconto3", "");
                                db4sMov.SetParameterValue(cmd, "Cd_Iva", DataUtils.ReadString(dr["Cd_Iva"], true));
                                db4sMov.SetParameterValue(cmd, "DataWrite", DataUtils.ReadDateTime(dr["DataWrite"]));

                                // Each address update commits separately, so a failure partway
                                // leaves the earlier addresses refreshed.
                                db4sMov.ExecuteNonQuery(cmd);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da AggiornaCliente: " + exc.Message.ToString());
                bExists = false;
            }
            // bExists is never set to true, so the method returns false in every case.
            return bExists;
        }

        /// <summary>
        /// Consignment documents are written with movement code "CV" or "RCV". ContoVisione and
        /// FondoRischio are treated as deliveries (15), and every other type as a return (16).
        /// DocNum is used as the DocEntry for the lookup.
        /// </summary>
        public override string AddConsegnaContoVendita(List<RigaVenditaExt> _tempScontrini, DocumentExt _docEtc, List<ID_TIPO> _ListaVendita, string cardcode, DateTime data, Company compa, int serie, int serieResi, Contabilizzazione tipoCont)
        {
            // The base method returns "-1" on failure. Any other value must parse as an integer,
            // because it is handed to WriteMovmineZoContoVendita and used to select the document
            // lines.
            string DocNum = base.AddConsegnaContoVendita(_tempScontrini,  _docEtc,  _ListaVendita,  cardcode,  data,  compa,  serie,  serieResi,  tipoCont);
            if (DocNum != "-1")
            {
                bool res;
                // The object type chosen here decides which SAP tables are read (ODLN and DLN1 for
                // 15, ORDN and RDN1 for 16). Together with the sign of each quantity, it also
                // decides whether a line becomes "CV" or "RCV".
                if (tipoCont == Contabilizzazione.ContoVisione || tipoCont == Contabilizzazione.FondoRischio)
                {
                    // WriteMovmineZoContoVendita has no catch of its own. An exception there
                    // leaves this method before the document number is returned.
                    res = WriteMovmineZoContoVendita(int.Parse(DocNum), 15);
                }
                else
                {
                    res = WriteMovmineZoContoVendita(int.Parse(DocNum), 16);
                }

                // res is always true when WriteMovmineZoContoVendita returns normally, so posting
                // follows every write that did not throw.
                if (res)
                {
                    try
                    {
                        // The type passed to the posting must equal the type used for writing,
                        // because RegistramineZoContoVendita selects rows by NumDoc and ObjType
                        // together.
                        if (tipoCont == Contabilizzazione.ContoVisione || tipoCont == Contabilizzazione.FondoRischio)
                        {
                            this.RegistramineZoContoVendita(DocNum, "15");
                        }
                        else
                        {
                            this.RegistramineZoContoVendita(DocNum, "16");
                        }
                    }
                    catch (Exception exc)
                    {
                        _scrivi("Errore scrittura su mineZo: " + exc.Message, true);
                    }

                    // The shared cleanup removes treated rows of types 15 and 16, which includes
                    // the consignment rows just posted.
                    this.deleteMovRegistrati();
                }
            }
            return DocNum;
        }
        /// <summary>
        /// The delivery date column may not exist on pelbevo_ven_t, so its presence is checked first.
        /// With no column, or no matching line that has a date and RitiroImmediato = 'N', the
        /// method returns false and datacons stays today.
        /// </summary>
        private bool VerificaVendita(int id_scontrino, int docentry, out DateTime datacons)
        {
            bool bExists = false;
            // datacons defaults to today's date with no time part. The caller receives this value
            // on every false result.
            datacons = DateTime.Now.Date;
            // The column check runs against the SAP company database through sys.columns.
            // OBJECT_ID resolves the table name in the current database.
            string sqlQuery = (@"SELECT * FROM sys.columns 
                                WHERE [name] = N'U_DataConsegna' AND [object_id] = OBJECT_ID(N'pelbevo_ven_t')");

            try
            {
                using (DbCommand cmd = this.database.GetSqlStringCommand(sqlQuery))
                {
                    using (IDataReader dr = this.database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            bExists = true;
                        }
                    }
                    // The second query runs only when the column exists. Otherwise a query naming
                    // U_DataConsegna would fail to compile.
                    if (bExists)
                    {
                        // The same command object is reused with new text, and the two ids are
                        // formatted in as integers. A null U_RitiroImmediato counts as 'Y', so
                        // only lines with an explicit 'N' are kept.
                        cmd.CommandText = (@"select * 
                                            from pelbevo_ven_t a  with (nolock) 
		                                        join pelbevo_ven_r b  with (nolock) on a.id = b.id_testata                                        
		                                    where b.aggmag = " + docentry.ToString() + " and a.id = " + id_scontrino.ToString() + " and isnull(U_DataConsegna,'') <> '' and isnull(U_RitiroImmediato, 'Y') = 'N'  ");

                        using (IDataReader dr = this.database.ExecuteReader(cmd))
                        {
                            if (dr.Read())
                            {
                                bExists = true;
                                // Only the first matching row is read, so when several lines
                                // match, the date comes from whichever row the server returns
                                // first.
                                datacons = DataUtils.ReadDateTime(dr["U_DataConsegna"]);
                            }
                            else
                            {
                                bExists = false;
                            }
                        }
                    }

                }
            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da VerificaVendita: " + exc.Message.ToString());

                bExists = false;
            }
            return bExists;
        }

        /// <summary>
        /// This copies the lines of a SAP order into RfOrdini in one exchange-database transaction.
        /// Any error rolls back all lines and returns false. The same warehouse is written as both
        /// Cd_MagCap and Cd_MagNeg, and both delivery dates are the value passed in.
        /// </summary>
        public bool WriteOrdinemineZo(int id_scontrino, int docentry, int ObjType, DateTime DataConsegna)
        {
            // bRes stays true unless the catch runs. An order with no qualifying lines therefore
            // still returns true, after committing an empty transaction.
            bool bRes = true;

            string ItemCode, WhsCode, MagNeg;
            string Cd_Stagione ="";
            decimal cambio, Prezzo;
            int linenum, indtag, Tg;

            // These defaults are reset for every line and then overwritten from the SAP row.
            // cd_porto is never read from SAP and is always written as an empty string.
            string cd_stagioV = "", cd_porto = "", Cd_valuta = "EUR", cd_iva = "", Note;

            // For object type 17 the tables become ORDR and RDR1. An unmapped type yields "",
            // which makes the table names "O" and "1".
            string sDB = GetDBFromObjType(ObjType);
            SqlConnectionStringBuilder sas = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string sdfr = sas.InitialCatalog;
            string sConn = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + sdfr);
            Database db4sMov = new SqlDatabase(sConn);

            // Unlike WriteMovmineZo, LineNum is taken as it stands, so order rows start at 0.
            // Items whose state is anything but 'AT' are dropped, with a null state counted as
            // 'AT'. campacqu comes from the item table. stagv comes from pelbevo_doc_s1 through a
            // left join and is '' when no row matches.
            string SqlQuery = @"SELECT a.objtype, doccur, docrate, SUBSTRING (a.CardCode, 2, LEN(a.cardcode ) ) as CardCode, 
                                a.shiptocode as destinaz, d.campacqu, isnull(e.CAMPACQU,'') as stagv, b.LineNum, isnull(b.FreeTxt, '-1') as FreeTxt,
                                a.Docentry, a.docdate, b.ItemCode, b.WhsCode, c.indtag, c.quantity, b.InmPrice as Prezzo, VatGroup as iva
                            FROM O" + sDB + " a  with (nolock) " +
                                "join " + sDB + "1 b  with (nolock) on a.docentry = b.docentry  " +
                                "join pelbevo_docmis c  with (nolock) on a.objtype = c.objtype and b.docentry = c.docentry and b.linenum = c.linenum " +
                                "join Pelbevo_oitm_s1 d  with (nolock) on b.itemcode = d.Itemcode                          " +
                                @"left join pelbevo_doc_s1 e  with (nolock) on e.DocEntry = a.DocEntry and e.ObjType = a.ObjType
                              where a.docentry = " + docentry.ToString() + @" and isnull(d.stato, 'AT') = 'AT' and not exists (
	                             select * 
	                             from pelbevo_owhs_s1 d  with (nolock) 
	                             where d.whscode = b.whscode and ( d.itemcodeacconto = b.itemcode or d.ItemcodeRimborso = b.itemcode or d.ItemcodeAbbuono  = b.itemcode)
                             ) ";

            string sqlInsert = "";
            string sqlUpdate = "";

            DbConnection connTrans = null;
            DbTransaction trans;
            // The connection and transaction are opened before the try. A connection failure is
            // therefore not caught here and reaches AddDocumento, which does not catch it either.
            connTrans = db4sMov.CreateConnection() as DbConnection;

            connTrans.Open();
            trans = connTrans.BeginTransaction();
            try
            {
                // The SAP lines are read on this.database. All writes go through cmd4S on
                // connTrans, so they share the one transaction.
                using (DbCommand cmd = this.database.GetSqlStringCommand(SqlQuery))
                {
                    using (DbCommand cmd4S = connTrans.CreateCommand())
                    {
                        // Every parameter is declared once. The insert and update texts each use
                        // only some of them, and SQL Server accepts parameters that the current
                        // text does not reference.
                        db4sMov.AddInParameter(cmd4S, "NOrdine", DbType.Int32);
                        db4sMov.AddInParameter(cmd4S, "NumRiga", DbType.Int32);
                        db4sMov.AddInParameter(cmd4S, "Note", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "DataOrd", DbType.DateTime);
                        db4sMov.AddInParameter(cmd4S, "cd_stagioV", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "Cd_Ana", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "Cd_AnaSped", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "Cd_MagCap", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "Cd_MagNeg", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "Cd_Stagione", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "Dcons1", DbType.DateTime);
                        db4sMov.AddInParameter(cmd4S, "Dcons2", DbType.DateTime);
                        db4sMov.AddInParameter(cmd4S, "cd_porto", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "cd_valuta", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "Cambio", DbType.Decimal);
                        db4sMov.AddInParameter(cmd4S, "cd_iva", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "Id_BarCode", DbType.Int32);
                        db4sMov.AddInParameter(cmd4S, "Tg", DbType.Int32);
                        db4sMov.AddInParameter(cmd4S, "prz", DbType.Decimal);
                        db4sMov.AddInParameter(cmd4S, "DataWrite", DbType.DateTime);
                        db4sMov.AddInParameter(cmd4S, "ID", DbType.Int32);

                        using (IDataReader dr = this.database.ExecuteReader(cmd))
                        {
                            while (dr.Read())
                            {
                                
                                Note = "";
                                ItemCode = "";
                                WhsCode = "";
                                MagNeg = "";
                                indtag = -1;
                                Cd_Stagione = "";
                                Prezzo = 0;
                                linenum = -1;
                                Tg = 0;
                                cambio = 1;
                                Cd_valuta = "EUR";
                                cd_iva = "";
                                cd_stagioV = "";
                                
                                ItemCode = DataUtils.ReadString(dr["ItemCode"], true);
                                WhsCode = DataUtils.ReadString(dr["WhsCode"], true);
                                // The order has a single warehouse per line, used for both
                                // warehouse columns. getOrdExist requires them to be equal.
                                MagNeg = DataUtils.ReadString(dr["WhsCode"], true);
                                indtag = DataUtils.ReadInt(dr["indtag"]);
                                // quantity is a decimal cast to int, which truncates toward zero,
                                // so 2.7 becomes 2. No sign handling is applied here, unlike in
                                // the movement writers.
                                Tg = (int)DataUtils.ReadDecimal(dr["quantity"]);
                                Cd_Stagione = DataUtils.ReadString(dr["campacqu"], true);
                                cd_iva = DataUtils.ReadString(dr["iva"], true);
                                // The currency and rate come from the document header (DocCur,
                                // DocRate) and replace the EUR and 1 defaults.
                                Cd_valuta = DataUtils.ReadString(dr["doccur"], true);
                                cambio = DataUtils.ReadDecimal(dr["docrate"]);
                                Prezzo = DataUtils.ReadDecimal(dr["Prezzo"]);
                                linenum = DataUtils.ReadInt32(dr["LineNum"]);
                                // FreeTxt is expected to hold the ID_Riga of the sales line. The
                                // query returns '-1' when it is empty, and then no note row
                                // matches and the note is "".
                                Note = GetNoteRiga(DataUtils.ReadString(dr["FreeTxt"], true), id_scontrino);
                                cd_stagioV = DataUtils.ReadString(dr["stagv"], true);
                                // Determino se gia esiste la riga dell'ordine
                                int nId = getOrdExist(docentry, ItemCode, WhsCode, linenum, ref connTrans, ref trans, ref db4sMov);
                                if (nId > 0)
                                {
                                    // The update writes only the size pair for indtag and leaves
                                    // the other sizes of the row as they were. indtag is
                                    // concatenated into the column names, so indtag 4 updates Tg4
                                    // and prz4.
                                    sqlUpdate = @"UPDATE [RfOrdini]
                                                         SET [Tg" + indtag + "] = @Tg , [prz" + indtag + "] = @prz       " +
                                                         "WHERE ID = @ID ";
                                    cmd4S.CommandText = sqlUpdate;
                                    db4sMov.SetParameterValue(cmd4S, "Tg", (int)Tg);
                                    db4sMov.SetParameterValue(cmd4S, "prz", Prezzo);
                                    db4sMov.SetParameterValue(cmd4S, "ID", nId );

                                    db4sMov.ExecuteNonQuery(cmd4S, trans);

                                }
                                else
                                {
                                    // The insert names all thirty Tg/prz pairs. The loop below
                                    // supplies their values in the same order.
                                    sqlInsert = @"INSERT INTO [RfOrdini]
                                                               ([NOrdine],[NumRiga],[cd_stagioV],[Note],[DataOrd],[Cd_Ana],[Cd_AnaSped],[Cd_MagCap],[Cd_MagNeg],[Cd_Stagione],[Dcons1], [Dcons2], [cd_porto],[cd_Valuta],[Cambio],[cd_iva]
                                                               ,[Id_BarCode],[Tg1],[prz1],[Tg2],[prz2],[Tg3],[prz3],[Tg4],[prz4],[Tg5],[prz5],[Tg6],[prz6],[Tg7],[prz7],[Tg8],[prz8],[Tg9],[prz9],[Tg10],[prz10],[Tg11],[prz11],[Tg12],[prz12],[Tg13],[prz13],[Tg14],[prz14]
                                                               ,[Tg15],[prz15],[Tg16],[prz16],[Tg17],[prz17],[Tg18],[prz18],[Tg19],[prz19],[Tg20],[prz20],[Tg21],[prz21],[Tg22],[prz22],[Tg23],[prz23],[Tg24],[prz24],[Tg25],[prz25],[Tg26],[prz26],[Tg27],[prz27],[Tg28],[prz28],[Tg29],[prz29]
                                                               ,[Tg30],[prz30],[DataWrite])
                                                         VALUES
                                                        (@NOrdine, @NumRiga, @cd_stagioV, @Note, @DataOrd, @Cd_Ana, @Cd_AnaSped, @Cd_MagCap, @Cd_MagNeg, @Cd_Stagione,@Dcons1, @Dcons2, @cd_porto,@cd_Valuta,@Cambio,@cd_iva, @Id_BarCode ";
                                    // The pair for indtag receives @Tg and @prz, and every other
                                    // pair receives literal zeros. Example: indtag 2 yields ",0 ,0
                                    // ,@Tg ,@prz ,0 ,0 ..." across the thirty pairs. An indtag
                                    // outside 1 to 30 leaves every pair at zero.
                                    for (int i = 1; i <= 30; i++)
                                    {
                                        if (i == indtag)
                                        {
                                            sqlInsert += " ,@Tg ";
                                            sqlInsert += " ,@prz ";
                                        }
                                        else
                                        {
                                            sqlInsert += " ,0 ,0";
                                        }
                                    }
                                    sqlInsert += " ,@DataWrite)";

                                    cmd4S.CommandText = sqlInsert;
                                    // NOrdine is the SAP DocEntry of the order, which is also the
                                    // value getOrdExist matches on.
                                    db4sMov.SetParameterValue(cmd4S, "NOrdine", docentry);
                                    db4sMov.SetParameterValue(cmd4S, "NumRiga", linenum);
                                    db4sMov.SetParameterValue(cmd4S, "cd_stagioV", cd_stagioV);
                                    db4sMov.SetParameterValue(cmd4S, "Note", Note);
                                    // The order date is the SAP document date, while DataWrite
                                    // below uses the local clock.
                                    db4sMov.SetParameterValue(cmd4S, "DataOrd", DataUtils.ReadDateTime(dr["docdate"]));
                                    db4sMov.SetParameterValue(cmd4S, "Cd_Ana", DataUtils.ReadString(dr["CardCode"], true));
                                    // Cd_AnaSped receives the ship-to code of the SAP order.
                                    db4sMov.SetParameterValue(cmd4S, "Cd_AnaSped", DataUtils.ReadString(dr["destinaz"], true));
                                    db4sMov.SetParameterValue(cmd4S, "Cd_MagCap", WhsCode);
                                    db4sMov.SetParameterValue(cmd4S, "Cd_MagNeg", MagNeg);
                                    db4sMov.SetParameterValue(cmd4S, "Cd_Stagione", Cd_Stagione);
                                    // Both delivery dates receive the value passed in.
                                    // AddDocumento passes the DocDueDate it was given.
                                    db4sMov.SetParameterValue(cmd4S, "Dcons1", DataConsegna);
                                    db4sMov.SetParameterValue(cmd4S, "Dcons2", DataConsegna);
                                    db4sMov.SetParameterValue(cmd4S, "cd_porto", cd_porto);
                                    db4sMov.SetParameterValue(cmd4S, "cd_Valuta", Cd_valuta);
                                    db4sMov.SetParameterValue(cmd4S, "Cambio", cambio);
                                    db4sMov.SetParameterValue(cmd4S, "cd_iva", cd_iva);
                                    // ItemCode must be numeric. A non-numeric code throws, and the
                                    // whole order is rolled back.
                                    db4sMov.SetParameterValue(cmd4S, "Id_BarCode", int.Parse(ItemCode));
                                    db4sMov.SetParameterValue(cmd4S, "Tg", (int)Tg);
                                    db4sMov.SetParameterValue(cmd4S, "prz", Prezzo);
                                    // DataWrite is taken from the local clock at the moment of the
                                    // insert.
                                    db4sMov.SetParameterValue(cmd4S, "DataWrite", DateTime.Now);

                                    db4sMov.ExecuteNonQuery(cmd4S, trans);
                                }
                            }
                        }
                    }
                }
                // A single commit covers every line, so either all lines of the order reach
                // RfOrdini or none do.
                trans.Commit();
            }
            catch (Exception exc)
            {
                // After the rollback the message and stack are written to the log, and the caller
                // sees only false.
                trans.Rollback();
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da WriteOrdinemineZo: " + exc.Message.ToString() + " " + exc.StackTrace);
                bRes = false;
            }
            finally
            {
                // The connection opened before the try is closed here in every case.
                connTrans.Close();
                connTrans.Dispose();
            }


            return bRes;
        }

        /// <summary>
        /// This joins the five free fields of the sales line with spaces and trims the result. A
        /// missing line gives "", and a query failure is rethrown.
        /// </summary>
        private string GetNoteRiga(string id_riga, int id_scontrino)
        {
            string sRet = "";

            // Each field is wrapped in isnull so that one empty field does not turn the whole
            // concatenation into NULL. Trim removes spaces only at the two ends. Example: 'A',
            // null, 'C', null, null gives "A  C  ", which trims to "A  C". All five null give an
            // empty string.
            string sqlQuery = (@"SELECT isnull(U_CAMPO1,'') + ' ' + isnull(U_CAMPO2,'') +' '+ isnull(U_CAMPO3,'') +' '+ isnull(U_CAMPO4,'') +' '+ isnull(U_CAMPO5,'') as note FROM PELBEVO_VEN_R  with (nolock) 
                               WHERE ID_Testata = @id_scontrino and ID_Riga = @id_riga ");
            try
            {
                using (DbCommand cmd = this.database.GetSqlStringCommand(sqlQuery))
                {
                    this.database.AddInParameter(cmd, "id_scontrino", DbType.Int32, id_scontrino);
                    // id_riga arrives as text and is bound as Int32. The '-1' default converts,
                    // but a FreeTxt that is not a whole number fails the conversion. The failure
                    // is rethrown and rolls back the whole order in WriteOrdinemineZo.
                    this.database.AddInParameter(cmd, "id_riga", DbType.Int32, id_riga);

                    using (IDataReader dr = this.database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            // Only the first matching row is used.
                            sRet = DataUtils.ReadString(dr["note"], true).Trim() ;
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da GetNoteRiga: " + exc.Message.ToString());
                throw new Exception("Eccezione generata da GetNoteRiga " + exc.Message);
            }
            return sRet;
        }

        /// <summary>
        /// This looks for an untreated order row for the same order, line, barcode and warehouse.
        /// Rows already taken by the stock system (Trattato set) are ignored, so a new row is
        /// inserted instead of changing a treated one.
        /// </summary>
        private int getOrdExist(int docentry, string ItemCode, string Mag, int linenum, ref DbConnection conn, ref DbTransaction trans, ref Database db4sMov)
        {
            int nRet = -1;
            // Verifico se c'è gia il movimento sulla tabella di scambio

            string sqlQuery = (@"SELECT ID FROM RfOrdini with (nolock)
                               WHERE NOrdine = @NOrdine and NumRiga = @riga 
                                    and Id_BarCode = @ItemCode and Cd_MagNeg = @Mag  and Cd_MagCap = @Mag and isnull(Trattato,'') = '' ");
            try
            {
                using (DbCommand cmd = db4sMov.GetSqlStringCommand(sqlQuery))
                {
                    db4sMov.AddInParameter(cmd, "NOrdine", DbType.Int32, docentry);
                    db4sMov.AddInParameter(cmd, "riga", DbType.Int32, linenum);
                    // ItemCode must parse as an integer to be compared with Id_BarCode. A
                    // non-numeric code throws and is rethrown below.
                    db4sMov.AddInParameter(cmd, "ItemCode", DbType.Int32, int.Parse(ItemCode));
                    db4sMov.AddInParameter(cmd, "Mag", DbType.String, Mag);

                    using (IDataReader dr = db4sMov.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            // If several rows match, only the first ID read is returned.
                            nRet = DataUtils.ReadInt32(dr["ID"]);

                        }
                    }
                }

            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da getOrdExist: " + exc.Message.ToString());
                // The rethrow keeps only the message. In WriteOrdinemineZo it rolls back every
                // line of the order.
                throw new Exception("Eccezione generata da getOrdExist " + exc.Message);
            }
            return nRet;
        }

        /// <summary>
        /// These overrides (AddConsegna, AddReso, AddResi) first let the base method create the SAP
        /// document. They then write its lines as a delivery (15) or return (16) and post them at
        /// once. Failures are logged without changing the returned document number.
        /// </summary>
        public override string AddConsegna(List<RigaVenditaExt> _tempScontrini, DocumentExt _docEtc, List<ID_TIPO> _ListaVendita, List<int> _ListaBollette, string cardcode, DateTime data, Company compa, int serie, bool chiudere, bool IvaNoVendita)
        {
            // The returned value is treated as a DocEntry. It selects the ODLN lines in
            // WriteMovmineZo and the NumDoc rows in RegistramineZo.
            string DocNum = base.AddConsegna(_tempScontrini, _docEtc, _ListaVendita, _ListaBollette, cardcode, data, compa, serie, chiudere, IvaNoVendita);
            if (DocNum != "-1")
            {
                bool res = WriteMovmineZo(int.Parse(DocNum), 15);
                if (res)
                {
                    try
                    {
                        // A false result from the posting is not inspected. The rows left
                        // untreated are picked up by the second pass of BeforeCreaConsegne.
                        this.RegistramineZo(DocNum, "15");
                    }
                    catch (Exception exc)
                    {
                        _scrivi("Errore scrittura su mineZo: " + exc.Message, true);
                    }

                    this.deleteMovRegistrati();
                }
            }

            return DocNum;
        }
        public override string AddReso(List<RigaVenditaExt> _tempScontrini, DocumentExt _docEtc, List<ID_TIPO> _ListaVendita, List<int> _ListaBollette, string cardcode, DateTime data, Company compa, int serie, bool chiudere, bool IvaNoVendita)
        {
            string DocNum = base.AddReso(_tempScontrini, _docEtc, _ListaVendita, _ListaBollette, cardcode, data, compa, serie, chiudere, IvaNoVendita);
            if (DocNum != "-1")
            {
                // Object type 16 makes WriteMovmineZo read ORDN and RDN1 and reverses the sign
                // rule, so a positive return quantity becomes "RN" and a negative one "VE".
                bool res = WriteMovmineZo(int.Parse(DocNum), 16);
                if (res)
                {
                    try
                    {
                        // The type string must match the ObjType that WriteMovmineZo stored, "16",
                        // or RegistramineZo finds no rows.
                        this.RegistramineZo(DocNum, "16");
                    }
                    catch (Exception exc)
                    {
                        _scrivi("Errore scrittura su mineZo: " + exc.Message, true);
                    }

                    this.deleteMovRegistrati();
                }
            }

            return DocNum;
        }

        /// <summary>
        /// This puts AGGMAG back to -1 on the lines of one receipt tied to a SAP document, so the
        /// sale counts as not yet posted. It returns false only if the update throws.
        /// </summary>
        public bool RiapriVendita(int docentrySap, int id_testataVen)
        {
            bool bRet = true;

            try
            {
                // -1 is the "no document" value that the third pass of BeforeCreaConsegne excludes
                // with ISNULL(AGGMAG,-1) > 0, so reopened lines no longer lead that pass to the
                // SAP document. Both numbers are formatted into the text as integers, and lines of
                // other receipts tied to the same document are left alone.
                string cmd = "UPDATE PELBEVO_VEN_R SET AGGMAG = -1 where AGGMAG = " + docentrySap.ToString() + " and ID_Testata = " + id_testataVen.ToString();
                // The number of updated rows is not checked, so an update that matches nothing
                // still returns true.
                this.database.ExecuteNonQuery(CommandType.Text, cmd);
            }
            catch(Exception exc)
            {
                _scrivi("Errore durante riapertura vendita ID_testata " + id_testataVen.ToString() + ": " + exc.Message, true);

                bRet = false;
            }

            return bRet;
        }
        #endregion

        #region Method        

        /// <summary>
        /// This returns true when the item is the warehouse's advance or refund item. The document
        /// queries also exclude the discount item, but this check does not. Any error returns
        /// false, so the item is then treated as a normal article.
        /// </summary>
        public bool IsItemAccRimb(string itemCode, string WhsCode)
        {
            bool bIsAcc = false;
            try
            {
                // The match needs both the warehouse and the item. The same item counts as a
                // normal article in a warehouse that does not list it.
                string sqlQuery = (@"select * 
	                             from pelbevo_owhs_s1   with (nolock) 
	                             where whscode = @whs and ( itemcodeacconto = @itm or ItemcodeRimborso = @itm ) ");
                using (DbCommand cmd = this.database.GetSqlStringCommand(sqlQuery))
                {
                    this.database.AddInParameter(cmd, "whs", DbType.String, WhsCode);
                    this.database.AddInParameter(cmd, "itm", DbType.String, itemCode);

                    using (IDataReader dr = this.database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            bIsAcc = true;
                        }
                        else
                        {
                            bIsAcc = false;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da IsItemAccRimb: " + exc.Message.ToString());
                bIsAcc = false;
            }

            return bIsAcc;
        }

        /// <summary>
        /// TipoArt "2" routes the item to the warehouse's consignment warehouse, or to the
        /// warehouse itself when MagContoVend is null. A missing item or any error returns the
        /// input warehouse.
        /// </summary>
        public string GetMagazzino(string itemCode, string WhsCode)
        {
            string sRet = WhsCode;
            // "1" is the default type. It is also used when the item is missing, and it keeps the
            // input warehouse.
            string TipoArt = "1";
            try
            {

                // isnull in the query turns a null TipoArt into '1', so only an explicit '2'
                // changes the warehouse.
                string sqlQuery = (@"select isnull(TipoArt, '1') as TipoArt 
	                             from pelbevo_oitm_s1   with (nolock) 
	                             where itemcode = @itm ");
                using (DbCommand cmd = this.database.GetSqlStringCommand(sqlQuery))
                {
                    this.database.AddInParameter(cmd, "itm", DbType.String, itemCode);

                    using (IDataReader dr = this.database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            TipoArt = DataUtils.ReadString(dr["TipoArt"], true);
                        }
                    }
                    if (TipoArt == "2")
                    {
                        cmd.CommandText = "Select isnull(MagContoVend, WhsCode) as MagContoVend from Pelbevo_owhs_s1  with (nolock) where WhsCode = @whs";

                        // The "itm" parameter is still attached, so the command now carries both
                        // parameters, and SQL Server ignores the unused one.
                        this.database.AddInParameter(cmd, "whs", DbType.String, WhsCode);

                        using (IDataReader dr = this.database.ExecuteReader(cmd))
                        {
                            if (dr.Read())
                            {
                                // If the warehouse has no row in Pelbevo_owhs_s1, the input
                                // warehouse is kept.
                                sRet = DataUtils.ReadString(dr["MagContoVend"], true);
                            }
                        }
                    }
                }
                // Every path returns sRet. The catch only adds a log entry before returning the
                // input warehouse.
                return sRet;
            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da GetMagazzino: " + exc.Message.ToString());
                return sRet;
            }
        }

        protected override string AddResi(BelvaTro.BusinessLayer.Server.Documento documento, DocumentExt docext, Company compa, bool chiudere)
        {
            string DocEntry = base.AddResi(documento, docext, compa, chiudere);
            if (DocEntry != "-1")
            {
                long tick = DateTime.Now.Ticks;

                // Like AddReso, the created document is read as a return from ORDN and RDN1 by its
                // DocEntry, then posted and cleaned up in the same order.
                bool res = WriteMovmineZo(int.Parse(DocEntry), 16);
                if (res)
                {
                    try
                    {
                        this.RegistramineZo(DocEntry, "16");
                    }
                    catch (Exception exc)
                    {
                        _scrivi("Errore scrittura su mineZo: " + exc.Message, true);
                    }

                    this.deleteMovRegistrati();
                }
            }
            return DocEntry;
        }

        /// <summary>
        /// This maps a SAP object type to the three-letter code shared by its header and line
        /// tables. Example: 17 gives RDR, read as ORDR and RDR1. Any type not listed returns an
        /// empty string.
        /// </summary>
        public static string GetDBFromObjType(int ObjType)
        {
            string s;
            // Within this class the method is called with 15, 16 and 17. The other entries give
            // the same three-letter naming for further object types.
            switch (ObjType)
            {
                case 13:
                    s = "INV";
                    break;
                case 17:
                    s = "RDR";
                    break;
                case 15:
                    s = "DLN";
                    break;
                case 18:
                    s = "PCH";
                    break;
                case 22:
                    s = "POR";
                    break;
                case 20:
                    s = "PDN";
                    break;
                case 23:
                    s = "QUT";
                    break;
                case 14:
                    s = "RIN";
                    break;
                case 16:
                    s = "RDN";
                    break;
                case 21:
                    s = "RPD";
                    break;
                case 19:
                    s = "RPC";
                    break;
                case 59:
                    s = "IGN";
                    break;
                case 60:
                    s = "IGE";
                    break;
                case 67:
                    s = "WTR";
                    break;
                default:
                    s = "";
                    break;
            }
            return s;
        }

        /// <summary>
        /// Copies the lines of one SAP delivery (15) or return (16) into MovimentiRetail within a
        /// single exchange transaction, then flags the SAP header. A row already present for the
        /// same document, line, item, warehouse and movement code has its size pair updated, and
        /// otherwise a new row is inserted. Rows are not posted here; callers pass the DocEntry to
        /// RegistramineZo afterwards. The method returns false only when reading or writing throws.
        /// </summary>
        public bool WriteMovmineZo(int docentry, int ObjType)
        {
            bool bRes = true;

            string ItemCode, WhsCode, Cd_valuta, Cd_MovR;
            decimal cambio, Prezzo;
            int linenum, indtag, Tg;

            // The document's header and line tables are built from this code, as in "O" + code and
            // code + "1". Example: ObjType 15 gives DLN, so ODLN and DLN1. An unmapped type yields
            // "", and the query then names tables "O" and "1".
            string sDB = GetDBFromObjType(ObjType);
            SqlConnectionStringBuilder sas = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string sdfr = sas.InitialCatalog;
            string sConn = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + sdfr);
            Database db4sMov = new SqlDatabase(sConn);

            // SAP line numbers start at 0, so LineNum + 1 makes the first line NumRiga 1. Advance,
            // refund and discount items of the warehouse, and items listed in pelbevo_artreparto, are
            // excluded and never reach the stock system.
            string SqlQuery = @"SELECT a.objtype, doccur, docrate, a.DocNum, a.Docentry, b.LineNum + 1 as LineNum, a.docdate, b.ItemCode, b.WhsCode, c.indtag, c.quantity, b.InmPrice as Prezzo
                            FROM O" + sDB + " a  with (nolock) " +
                                "join " + sDB + "1 b  with (nolock) on a.docentry = b.docentry  " +
                                "join pelbevo_docmis c  with (nolock) on a.objtype = c.objtype and b.docentry = c.docentry and b.linenum = c.linenum " +
                                "join pelbevo_oitm_s1 d  with (nolock) on b.itemcode = d.itemcode " +
                             "where a.docentry = " + docentry.ToString() + @" 
                                     and not exists (
	                                     select * 
	                                     from pelbevo_owhs_s1 d  with (nolock) 
	                                     where d.whscode = b.whscode and ( d.itemcodeacconto = b.itemcode or d.ItemcodeRimborso = b.itemcode or d.ItemcodeAbbuono  = b.itemcode)
                                     ) 
                                     and not exists ( 
	                                     select * 
	                                     from pelbevo_artreparto f  with (nolock) 
	                                     where f.item1 = b.ItemCode or f.item2 = b.ItemCode or f.item3 = b.ItemCode or f.item4 = b.ItemCode or f.item5 = b.ItemCode or f.item6 = b.ItemCode 
                                     ) ";

            string sqlInsert = "";
            string sqlUpdate = "";

            DbConnection connTrans = null;
            DbTransaction trans;
            // As in WriteOrdinemineZo, the connection and transaction are opened before the try. A
            // connection failure therefore propagates to the caller instead of returning false.
            connTrans = db4sMov.CreateConnection() as DbConnection;

            connTrans.Open();
            trans = connTrans.BeginTransaction();
            try
            {
                // The SAP lines are read on this.database, while the rows are written through
                // cmd4S on connTrans.
                using (DbCommand cmd = this.database.GetSqlStringCommand(SqlQuery))
                {
                    using (DbCommand cmd4S = connTrans.CreateCommand())
                    {
                        // Parameters are declared once and reused by both the insert and the
                        // update texts, each of which references only some of them.
                        db4sMov.AddInParameter(cmd4S, "Cd_MovR", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "Cd_MagNeg", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "Cd_MagDest", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "ObjType", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "NumDoc", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "NumRiga", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "DataDoc", DbType.DateTime);
                        db4sMov.AddInParameter(cmd4S, "Id_BarCode", DbType.Int32);
                        db4sMov.AddInParameter(cmd4S, "Cd_TipoDoc", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "Valuta", DbType.String);
                        db4sMov.AddInParameter(cmd4S, "Cambio", DbType.Decimal);
                        db4sMov.AddInParameter(cmd4S, "NumOA", DbType.Int32);
                        db4sMov.AddInParameter(cmd4S, "NRigaOA", DbType.Int32);
                        db4sMov.AddInParameter(cmd4S, "FrazOA", DbType.Int32);
                        db4sMov.AddInParameter(cmd4S, "Collo", DbType.Int32);
                        db4sMov.AddInParameter(cmd4S, "Tg", DbType.Int32);
                        db4sMov.AddInParameter(cmd4S, "ValTg", DbType.Decimal);
                        db4sMov.AddInParameter(cmd4S, "ID", DbType.Int32);

                        using (IDataReader dr = this.database.ExecuteReader(cmd))
                        {
                            while (dr.Read())
                            {
                                ItemCode = "";
                                WhsCode = "";
                                linenum = -1;
                                indtag = -1;
                                Prezzo = 0;
                                // docentry is overwritten from each row read, and the flag update
                                // after the loop uses the value from the last row. When the query
                                // returns no rows, it stays at the caller's value.
                                docentry = -1;
                                cambio = 1;
                                Cd_valuta = "EUR";
                                // "VE" is also kept for any ObjType other than 15 or 16, whatever
                                // the sign of the quantity.
                                Cd_MovR = "VE";
                                docentry = DataUtils.ReadInt(dr["Docentry"]);
                                ItemCode = DataUtils.ReadString(dr["ItemCode"], true);
                                WhsCode = DataUtils.ReadString(dr["WhsCode"], true);
                                indtag = DataUtils.ReadInt(dr["indtag"]);
                                // The quantity is truncated to an integer before its sign is
                                // tested. A fraction such as -0.5 becomes 0 and is treated as
                                // non-negative.
                                Tg = (int)DataUtils.ReadDecimal(dr["quantity"]);
                                Prezzo = DataUtils.ReadDecimal(dr["Prezzo"]);
                                Cd_valuta = DataUtils.ReadString(dr["doccur"], true);
                                cambio = DataUtils.ReadDecimal(dr["docrate"]);
                                // LineNum is already one-based from the query, so the same number
                                // is stored as NumRiga and used to look for an existing row.
                                linenum = DataUtils.ReadInt32(dr["LineNum"]);
                                // The movement code follows both the document type and the sign of
                                // the quantity. A delivery (15) with a positive quantity is "VE"
                                // and with a negative one "RN". A return (16) is the reverse: a
                                // negative quantity is "VE" and a positive one "RN".
                                if (ObjType == 15)
                                {
                                    if (Tg < 0)
                                        Cd_MovR = "RN";
                                    else
                                        Cd_MovR = "VE";
                                }
                                else if (ObjType == 16)
                                {
                                    if (Tg < 0)
                                        Cd_MovR = "VE";
                                    else
                                        Cd_MovR = "RN";
                                }
                                // The stock procedure receives only non-negative size quantities,
                                // because the direction is already carried by Cd_MovR. Example: a
                                // return line of -2 becomes "VE" with Tg = 2.
                                Tg = Math.Abs(Tg);

                                // Determino se gia esiste la riga se non esiste nuova riga 
                                int nId = getMovExist(docentry, ObjType, linenum, ItemCode, WhsCode, Cd_MovR, db4sMov);

                                if (nId > 0)
                                {
                                    // indtag is placed directly into the column name. Example:
                                    // indtag 4 updates Tg4 and ValTg4, and the parameters fill
                                    // only that size pair.
                                    sqlUpdate = @"UPDATE [MovimentiRetail]
                                                         SET [Tg" + indtag + "] = @Tg, [ValTg" + indtag + "] = @ValTg      " +
                                                         "WHERE ID = @ID ";
                                    cmd4S.CommandText = sqlUpdate;
                                    db4sMov.SetParameterValue(cmd4S, "Tg", (int)Tg);
                                    db4sMov.SetParameterValue(cmd4S, "ValTg", Prezzo);
                                    db4sMov.SetParameterValue(cmd4S, "ID", nId);

                                    // The update runs inside trans and stays invisible to readers
                                    // without NOLOCK until the commit.
                                    db4sMov.ExecuteNonQuery(cmd4S, trans);
                                }
                                else
                                {
                                    // The insert lists the fifteen header columns followed by all
                                    // thirty Tg/ValTg pairs. The loop below appends the values in
                                    // the same order.
                                    sqlInsert = @"INSERT INTO [MovimentiRetail]
                                                           ([Cd_MovR],[Cd_MagNeg],[Cd_MagDest],[ObjType],[NumDoc],[NumRiga],[DataDoc],[Id_BarCode] ,[Cd_TipoDoc],[Valuta],[Cambio]
                                                           ,[NumOA],[NRigaOA],[FrazOA],[Collo]   
                                                           ,[Tg1],[ValTg1],[Tg2],[ValTg2],[Tg3],[ValTg3],[Tg4],[ValTg4],[Tg5],[ValTg5],[Tg6],[ValTg6],[Tg7],[ValTg7],[Tg8],[ValTg8],[Tg9],[ValTg9]
                                                           ,[Tg10],[ValTg10],[Tg11],[ValTg11],[Tg12],[ValTg12],[Tg13],[ValTg13],[Tg14],[ValTg14],[Tg15],[ValTg15]
                                                           ,[Tg16],[ValTg16],[Tg17],[ValTg17],[Tg18],[ValTg18],[Tg19],[ValTg19],[Tg20],[ValTg20],[Tg21],[ValTg21]
                                                           ,[Tg22],[ValTg22],[Tg23],[ValTg23],[Tg24],[ValTg24],[Tg25],[ValTg25],[Tg26],[ValTg26],[Tg27],[ValTg27],[Tg28],[ValTg28],[Tg29],[ValTg29],[Tg30] ,[ValTg30]                                                           
                                                           )
                                                         VALUES
                                                           (@Cd_MovR, @Cd_MagNeg, @Cd_MagDest, @ObjType, @NumDoc, @NumRiga, @DataDoc, @Id_BarCode, @Cd_TipoDoc, @Valuta, @Cambio, @NumOA, @NRigaOA, @FrazOA, @Collo
                                                          ";
                                    // One size pair carries the quantity and price, and the other
                                    // 29 pairs are literal zeros. Example: indtag 3 gives "0,0,
                                    // 0,0, @Tg,@ValTg, 0,0, …". An indtag outside 1..30 leaves
                                    // every size at 0.
                                    for (int i = 1; i <= 30; i++)
                                    {
                                        if (i == indtag)
                                        {
                                            sqlInsert += " ,@Tg ";
                                            sqlInsert += " ,@ValTg ";
                                        }
                                        else
                                        {
                                            sqlInsert += " ,0 ,0 ";
                                        }
                                    }
                                    sqlInsert += " )";

                                    cmd4S.CommandText = sqlInsert;
                                    db4sMov.SetParameterValue(cmd4S, "Cd_MovR", Cd_MovR);
                                    // Cd_MagDest is always empty for these rows. RegistramineZo
                                    // passes it to the procedure as it stands and uses it as a key
                                    // when clearing earlier log entries.
                                    db4sMov.SetParameterValue(cmd4S, "Cd_MagNeg", WhsCode);
                                    db4sMov.SetParameterValue(cmd4S, "Cd_MagDest", "");
                                    db4sMov.SetParameterValue(cmd4S, "ObjType", ObjType.ToString() );
                                    // NumDoc receives the DocEntry read from the row as text,
                                    // which is the key RegistramineZo(string, string) filters on.
                                    db4sMov.SetParameterValue(cmd4S, "NumDoc", docentry.ToString());
                                    db4sMov.SetParameterValue(cmd4S, "NumRiga", linenum.ToString());
                                    db4sMov.SetParameterValue(cmd4S, "DataDoc", DataUtils.ReadDateTime(dr["docdate"]));
                                    // Id_BarCode is the item code parsed as an integer. A
                                    // non-numeric code throws, rolls back every row of the
                                    // document and makes the method return false.
                                    db4sMov.SetParameterValue(cmd4S, "Id_BarCode", int.Parse(ItemCode));
                                    // Cd_TipoDoc repeats the movement code. RegistramineZo sends
                                    // Cd_MovR as the document type, while
                                    // RegistramineZoContoVendita reads this column.
                                    db4sMov.SetParameterValue(cmd4S, "Cd_TipoDoc", Cd_MovR);
                                    db4sMov.SetParameterValue(cmd4S, "Valuta", Cd_valuta);
                                    db4sMov.SetParameterValue(cmd4S, "Cambio", cambio);
                                    db4sMov.SetParameterValue(cmd4S, "Tg", (int)Tg);
                                    db4sMov.SetParameterValue(cmd4S, "ValTg", Prezzo);
                                    // NumOA, NRigaOA, FrazOA and Collo are always zero for these
                                    // rows and are passed to the procedure as they are.
                                    db4sMov.SetParameterValue(cmd4S, "NumOA", 0);
                                    db4sMov.SetParameterValue(cmd4S, "NRigaOA", 0);
                                    db4sMov.SetParameterValue(cmd4S, "FrazOA", 0);
                                    db4sMov.SetParameterValue(cmd4S, "Collo", 0);
                                    db4sMov.ExecuteNonQuery(cmd4S, trans);
                                }
                            }
                        }
                    }
                }
                try
                {
                    // The SAP document is flagged U_On4S = 'Y' outside the exchange transaction.
                    // The exchange rows are committed only if this update touches at least one
                    // row. Otherwise the transaction is never committed and is discarded when the
                    // connection is disposed. BeforeCreaConsegne selects SAP documents still
                    // flagged 'N', so those documents are picked up again.
                    SqlQuery= string.Format("UPDATE O{0} SET U_On4S = 'Y' Where DocEntry = {1}", sDB, docentry);
                    using (DbCommand cmd1 = this.database.GetSqlStringCommand(SqlQuery))
                    {
                        if (this.database.ExecuteNonQuery(cmd1) > 0)
                        {
                            trans.Commit();
                        }
                    }
                   
                }
                catch(Exception exc)
                {
                    BelvaTro.Common.Logging.Logger.Log(string.Format("Eccezione in Impostazione Flag On4S sul documento SAP ObjType = {0}, DocEntry = {1}: ", ObjType, docentry) + exc.Message.ToString() + " " + exc.StackTrace);
                    
                    // A failure while flagging rolls back the exchange rows but does not clear
                    // bRes. The caller still receives true and goes on to call RegistramineZo.
                    trans.Rollback();
                }
            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da WriteMovmineZo: " + exc.Message.ToString() + " " + exc.StackTrace);
                // Any error while reading SAP or writing rows rolls back every row written for the
                // document, and the SAP header is then not flagged.
                trans.Rollback();
                bRes = false;
            }
            finally
            {
                connTrans.Close();
                connTrans.Dispose();
            }

            return bRes;
        }

        /// <summary>
        /// The consignment counterpart of WriteMovmineZo writes "CV" or "RCV" rows that move stock
        /// between the line's warehouse and the WhsCode paired with it in pelbevo_owhs_s1, filling
        /// both Cd_MagNeg and Cd_MagDest. Rows for the same document, line, item, source warehouse
        /// and movement code are updated instead of inserted. The SAP header is not flagged here.
        /// </summary>
        public bool WriteMovmineZoContoVendita(int docentry, int ObjType)
        {
            bool bRes = true;

            string ItemCode, MagNeg, MagDest, Cd_valuta, Cd_MovR;
            decimal cambio, Prezzo;
            int linenum, indtag, Tg;

            // For 15 the lines come from ODLN and DLN1, and for 16 from ORDN and RDN1.
            string sDB = GetDBFromObjType(ObjType);
            SqlConnectionStringBuilder sas = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string sdfr = sas.InitialCatalog;
            string sConn = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + sdfr);
            Database db4sMov = new SqlDatabase(sConn);

            // pelbevo_owhs_s1 is joined on MagContovend, so only lines whose warehouse is registered
            // as a consignment warehouse are written. e.WhsCode is the shop warehouse paired with
            // it.
            string SqlQuery = @"SELECT a.objtype, doccur, docrate, a.DocNum, a.Docentry, b.LineNum + 1 as LineNum, a.docdate, b.ItemCode, b.WhsCode, e.WhsCode as MagDest, c.indtag, c.quantity, b.InmPrice as Prezzo
                            FROM O" + sDB + " a  with (nolock) " +
                                "join " + sDB + "1 b  with (nolock) on a.docentry = b.docentry  " +
                                "join pelbevo_docmis c  with (nolock) on a.objtype = c.objtype and b.docentry = c.docentry and b.linenum = c.linenum " +
                                "join pelbevo_oitm_s1 d  with (nolock) on b.itemcode = d.itemcode " +
                                "join pelbevo_owhs_s1 e  with (nolock)  on b.WhsCode = e.MagContovend" +
                             @" where a.docentry = " + docentry.ToString() + @" 
                                    and not exists (
	                                     select * 
	                                     from pelbevo_owhs_s1 d  with (nolock) 
	                                     where d.whscode = b.whscode and ( d.itemcodeacconto = b.itemcode or d.ItemcodeRimborso = b.itemcode or d.ItemcodeAbbuono  = b.itemcode)
                                     ) 
                                    and not exists ( 
	                                     select * 
	                                     from pelbevo_artreparto f  with (nolock) 
	                                     where f.item1 = b.ItemCode or f.item2 = b.ItemCode or f.item3 = b.ItemCode or f.item4 = b.ItemCode or f.item5 = b.ItemCode or f.item6 = b.ItemCode 
                                     )";

            string sqlInsert = "";
            string sqlUpdate = "";

            // No transaction is used here, so every insert or update is committed as soon as it
            // runs. bRes is never changed, so exceptions reach the caller instead of producing
            // false.
            using (DbCommand cmd = this.database.GetSqlStringCommand(SqlQuery))
            {
                // GetSqlStringCommand("*") only creates a command with placeholder text. The real
                // insert or update text is set before each execution, and no transaction is
                // attached.
                using (DbCommand cmd4S = db4sMov.GetSqlStringCommand("*"))
                {
                    db4sMov.AddInParameter(cmd4S, "Cd_MovR", DbType.String);
                    db4sMov.AddInParameter(cmd4S, "Cd_MagNeg", DbType.String);
                    db4sMov.AddInParameter(cmd4S, "Cd_MagDest", DbType.String);
                    db4sMov.AddInParameter(cmd4S, "ObjType", DbType.String);
                    db4sMov.AddInParameter(cmd4S, "NumDoc", DbType.String);
                    db4sMov.AddInParameter(cmd4S, "NumRiga", DbType.String);
                    db4sMov.AddInParameter(cmd4S, "DataDoc", DbType.DateTime);
                    db4sMov.AddInParameter(cmd4S, "Id_BarCode", DbType.Int32);
                    db4sMov.AddInParameter(cmd4S, "Cd_TipoDoc", DbType.String);
                    db4sMov.AddInParameter(cmd4S, "Valuta", DbType.String);
                    db4sMov.AddInParameter(cmd4S, "Cambio", DbType.Decimal);
                    db4sMov.AddInParameter(cmd4S, "NumOA", DbType.Int32);
                    db4sMov.AddInParameter(cmd4S, "NRigaOA", DbType.Int32);
                    db4sMov.AddInParameter(cmd4S, "FrazOA", DbType.Int32);
                    db4sMov.AddInParameter(cmd4S, "Collo", DbType.Int32);
                    db4sMov.AddInParameter(cmd4S, "Tg", DbType.Int32);
                    db4sMov.AddInParameter(cmd4S, "ValTg", DbType.Decimal);
                    db4sMov.AddInParameter(cmd4S, "ID", DbType.Int32);

                    using (IDataReader dr = this.database.ExecuteReader(cmd))
                    {
                        while (dr.Read())
                        {
                            ItemCode = "";
                            linenum = -1;
                            indtag = -1;
                            MagNeg = "";
                            MagDest = "";
                            Prezzo = 0;
                            docentry = -1;
                            cambio = 1;
                            Cd_valuta = "EUR";
                            // "CV" is the default. It is kept for any ObjType other than 15 or 16,
                            // and both warehouses then stay empty.
                            Cd_MovR = "CV";
                            docentry = DataUtils.ReadInt(dr["Docentry"]);
                            ItemCode = DataUtils.ReadString(dr["ItemCode"], true);
                            indtag = DataUtils.ReadInt(dr["indtag"]);
                            // As in WriteMovmineZo, the quantity is truncated to int before its
                            // sign is tested.
                            Tg = (int)DataUtils.ReadDecimal(dr["quantity"]);
                            Prezzo = DataUtils.ReadDecimal(dr["Prezzo"]);
                            Cd_valuta = DataUtils.ReadString(dr["doccur"], true);
                            cambio = DataUtils.ReadDecimal(dr["docrate"]);
                            linenum = DataUtils.ReadInt32(dr["LineNum"]);
                            // Consignment rows swap the two warehouses with the direction. For
                            // "CV" the shop warehouse is the source and the consignment warehouse
                            // joined through MagContovend is the destination. For "RCV" the two
                            // are reversed. The sign rule mirrors WriteMovmineZo: a negative
                            // quantity on a delivery, or a positive one on a return, gives "RCV".
                            if (ObjType == 15)
                            {
                                if (Tg < 0)
                                {
                                    Cd_MovR = "RCV";
                                    MagNeg = DataUtils.ReadString(dr["MagDest"], true);
                                    MagDest = DataUtils.ReadString(dr["WhsCode"], true);
                                }
                                else
                                {
                                    Cd_MovR = "CV";
                                    MagNeg = DataUtils.ReadString(dr["WhsCode"], true);
                                    MagDest = DataUtils.ReadString(dr["MagDest"], true);
                                }
                            }
                            else if (ObjType == 16)
                            {
                                if (Tg < 0)
                                {
                                    Cd_MovR = "CV";
                                    MagNeg = DataUtils.ReadString(dr["WhsCode"], true);
                                    MagDest = DataUtils.ReadString(dr["MagDest"], true);
                                }
                                else
                                {
                                    Cd_MovR = "RCV";

                                    MagNeg = DataUtils.ReadString(dr["MagDest"], true);
                                    MagDest = DataUtils.ReadString(dr["WhsCode"], true);
                                }
                            }
                            // Once the direction is fixed, the quantity is made non-negative.
                            // Example: a delivery line of -3 becomes "RCV", with Cd_MagNeg taken
                            // from the MagDest column, Cd_MagDest from the line's WhsCode, and Tg
                            // = 3.
                            Tg = Math.Abs(Tg);

                            // Determino se gia esiste la riga se non esiste nuova riga 
                            int nId = getMovExist(docentry, ObjType, linenum, ItemCode, MagNeg, Cd_MovR, db4sMov);

                            if (nId > 0)
                            {
                                sqlUpdate = @"UPDATE [MovimentiRetail]
                                                         SET [Tg" + indtag + "] = @Tg, [ValTg" + indtag + "] = @ValTg      " +
                                                         "WHERE ID = @ID ";
                                cmd4S.CommandText = sqlUpdate;
                                db4sMov.SetParameterValue(cmd4S, "Tg", (int)Tg);
                                db4sMov.SetParameterValue(cmd4S, "ValTg", Prezzo);
                                db4sMov.SetParameterValue(cmd4S, "ID", nId);

                                // Without a transaction each update or insert commits at once. If
                                // a later line throws, the earlier lines stay in MovimentiRetail
                                // untreated.
                                db4sMov.ExecuteNonQuery(cmd4S);
                            }
                            else
                            {
                                sqlInsert = @"INSERT INTO [MovimentiRetail]
                                                   ([Cd_MovR],[Cd_MagNeg],[Cd_MagDest],[ObjType],[NumDoc],[NumRiga],[DataDoc],[Id_BarCode] ,[Cd_TipoDoc],[Valuta],[Cambio]
                                                    ,[NumOA],[NRigaOA],[FrazOA],[Collo]                                                       
                                                    ,[Tg1],[ValTg1],[Tg2],[ValTg2],[Tg3],[ValTg3],[Tg4],[ValTg4],[Tg5],[ValTg5],[Tg6],[ValTg6],[Tg7],[ValTg7],[Tg8],[ValTg8],[Tg9],[ValTg9]
                                                   ,[Tg10],[ValTg10],[Tg11],[ValTg11],[Tg12],[ValTg12],[Tg13],[ValTg13],[Tg14],[ValTg14],[Tg15],[ValTg15]
                                                   ,[Tg16],[ValTg16],[Tg17],[ValTg17],[Tg18],[ValTg18],[Tg19],[ValTg19],[Tg20],[ValTg20],[Tg21],[ValTg21]
                                                   ,[Tg22],[ValTg22],[Tg23],[ValTg23],[Tg24],[ValTg24],[Tg25],[ValTg25],[Tg26],[ValTg26],[Tg27],[ValTg27],[Tg28],[ValTg28],[Tg29],[ValTg29],[Tg30] ,[ValTg30]                                                           
                                                   )
                                                 VALUES
                                                   (@Cd_MovR, @Cd_MagNeg, @Cd_MagDest, @ObjType, @NumDoc, @NumRiga, @DataDoc, @Id_BarCode, @Cd_TipoDoc, @Valuta, @Cambio, @NumOA, @NRigaOA, @FrazOA, @Collo
                                                  ";
                                for (int i = 1; i <= 30; i++)
                                {
                                    if (i == indtag)
                                    {
                                        sqlInsert += " ,@Tg ";
                                        sqlInsert += " ,@ValTg ";
                                    }
                                    else
                                    {
                                        sqlInsert += " ,0 ,0 ";
                                    }
                                }
                                sqlInsert += " )";

                                cmd4S.CommandText = sqlInsert;
                                db4sMov.SetParameterValue(cmd4S, "Cd_MovR", Cd_MovR);
                                db4sMov.SetParameterValue(cmd4S, "Cd_MagNeg", MagNeg);
                                db4sMov.SetParameterValue(cmd4S, "Cd_MagDest", MagDest);
                                db4sMov.SetParameterValue(cmd4S, "ObjType", ObjType.ToString());
                                db4sMov.SetParameterValue(cmd4S, "NumDoc", docentry.ToString());
                                db4sMov.SetParameterValue(cmd4S, "NumRiga", linenum.ToString());
                                db4sMov.SetParameterValue(cmd4S, "DataDoc", DataUtils.ReadDateTime(dr["docdate"]));
                                // A non-numeric item code throws out of the method after the
                                // earlier lines have already been committed.
                                db4sMov.SetParameterValue(cmd4S, "Id_BarCode", int.Parse(ItemCode));
                                db4sMov.SetParameterValue(cmd4S, "Cd_TipoDoc", Cd_MovR);
                                db4sMov.SetParameterValue(cmd4S, "Valuta", Cd_valuta);
                                db4sMov.SetParameterValue(cmd4S, "Cambio", cambio);
                                db4sMov.SetParameterValue(cmd4S, "NumOA", 0);
                                db4sMov.SetParameterValue(cmd4S, "NRigaOA", 0);
                                db4sMov.SetParameterValue(cmd4S, "FrazOA", 0);
                                db4sMov.SetParameterValue(cmd4S, "Collo", 0);
                                db4sMov.SetParameterValue(cmd4S, "Tg", (int)Tg);
                                db4sMov.SetParameterValue(cmd4S, "ValTg", Prezzo);
                                db4sMov.ExecuteNonQuery(cmd4S);
                            }
                        }
                    }
                }
            }
            // The method reaches this return only when every line was written, and the value is
            // then always true.
            return bRes;
        }

        /// <summary>
        /// Posts every untreated exchange row of one document to the stock database and marks each
        /// posted row as treated, all or nothing across both databases. When the procedure reports
        /// -104 and MINEZO_SALTANEGATIVI allows it, the missing sizes are first loaded with an "RP"
        /// movement and the sale is retried. Returns false when any row failed or an exception
        /// occurred. Clearing treated rows is left to the caller.
        /// </summary>
        public bool RegistramineZo(string docentry, string ObjType)
        {
            bool bRetVal = true;
            int nRetVal = -999;
            int nRetVal1 = -1;
            int nRetVal2 = -999;
            Dictionary<int, int> Tg = new Dictionary<int, int>();
            // tgMancanti holds, per size index 1 to 30, the quantity to load before the sale is
            // retried. It is rebuilt on every loop pass.
            Dictionary<int, int> tgMancanti = new Dictionary<int, int>();
            int indice_taglia = 0;
            int tgTotMancante = 0;
            bool err = false;
            long tick = DateTime.Now.Ticks;
            // ArticoliBL is bound to the SAP company database. It supplies per-size stock through
            // GetGiazenzaByItem for the shortfall logic, and those reads run outside both
            // transactions.
            var bis = BelvaTro.Common.Business.BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
            bis.SetDatabase(this.database);
            SqlConnectionStringBuilder sas = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string sdfr = sas.InitialCatalog;
            string stConfigParam = "NO";
            try
            {
                // The parameter is optional, so a missing key is ignored and the default "NO"
                // keeps shortfall recovery on.
                stConfigParam = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZO_SALTANEGATIVI");
            }
            catch { }
            // Unlike the list overload, both connection strings here come only from
            // PELBEVO_Config. MINEZO plus the catalog is the stock database, and MINEZOMOV plus
            // the catalog is the exchange database.
            string sConn = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZO" + sdfr);
            Database db4s = new SqlDatabase(sConn);
            // db4s and db4sH point to the same stock database. db4sH is used for log commands
            // outside the posting transaction.
            Database db4sH = new SqlDatabase(sConn);
            string sConnMov = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + sdfr);
            Database db4sMov = new SqlDatabase(sConnMov);

            // One entry is added per failed call. The list is written to the log only after both
            // transactions have ended.
            List<ErroremineZo> listError = new List<ErroremineZo>();
            ErroremineZo error;
            // Rows are processed grouped by movement code, then line number. Only rows with
            // Trattato null or 'N' are taken, so rows already posted are not sent again on a
            // rerun.
            string sqlQuery = @"SELECT * FROM MovimentiRetail with (nolock) WHERE NumDoc = @numdoc and ObjType = @objtype and isnull(Trattato,'N') = 'N' Order by  Cd_MovR, NumRiga ";
            // The flag update runs on ConnTran inside trans, so a row counts as treated only if
            // the final commit happens.
            string sqlUpdate = @"UPDATE MovimentiRetail SET Trattato = 'Y' WHERE ID = @ID ";
            // The procedure's return code is captured in @result and sent back as a one-row result
            // named Result, so it can be read with a data reader on the stock transaction. The
            // first two arguments are literal zeros, followed by the movement code, both
            // warehouses, the barcode, thirty quantities, currency and rate, thirty values and the
            // document references.
            string sql4S = @"Declare @result int; EXECUTE @result = [dbo].[sp4s_MovMagCF_Retail] 0, 0, @Cd_MovR, @cd_magNeg, @cd_magDest, @id_barcode 
                                      ,@Tg1  ,@Tg2  ,@Tg3  ,@Tg4 ,@Tg5  ,@Tg6  ,@Tg7  ,@Tg8  ,@Tg9  ,@Tg10  ,@Tg11
                                      ,@Tg12  ,@Tg13  ,@Tg14  ,@Tg15  ,@Tg16  ,@Tg17  ,@Tg18  ,@Tg19  ,@Tg20  ,@Tg21
                                      ,@Tg22  ,@Tg23  ,@Tg24  ,@Tg25  ,@Tg26  ,@Tg27  ,@Tg28  ,@Tg29  ,@Tg30 
                                      ,@cd_valuta, @cambio
                                      ,@ValTg1  ,@ValTg2  ,@ValTg3  ,@ValTg4  ,@ValTg5  ,@ValTg6  ,@ValTg7  ,@ValTg8
                                      ,@ValTg9  ,@ValTg10  ,@ValTg11  ,@ValTg12  ,@ValTg13  ,@ValTg14  ,@ValTg15
                                      ,@ValTg16  ,@ValTg17  ,@ValTg18  ,@ValTg19  ,@ValTg20  ,@ValTg21  ,@ValTg22
                                      ,@ValTg23  ,@ValTg24  ,@ValTg25  ,@ValTg26  ,@ValTg27  ,@ValTg28  ,@ValTg29  ,@ValTg30
                                      ,@Nota  ,@cd_TipDoc  ,@NumDoc  ,@RifRiga  ,@DataDoc  ,@DataMov, @NumOA, @NRigaOA, @FrazOA, @Collo; SELECT @result as Result ";

            // Earlier log entries are matched on document type, number, date and both warehouses.
            string sqlDeleteLog = @"DELETE FROM Log_RetailFashion Where cd_TipDoc = @cd_TipDoc and NumDoc = @NumDoc and DataDoc = @DataDoc and Cd_MagNeg = @cd_magNeg and Cd_MagDest = @cd_magDest	";
            DbConnection ConnTran = null;
            DbTransaction trans = null;

            ConnTran = db4sMov.CreateConnection() as DbConnection;
            ConnTran.Open();

            // trans is begun before the log cleanup, but the cleanup does not use it. The cleanup
            // runs on connections of its own from db4sH and db4sMov.
            trans = ConnTran.BeginTransaction();

            // Earlier log entries for the same document, date and warehouses are deleted before
            // posting. This runs on its own connection, outside both transactions. The deletion
            // therefore stays even if the posting later rolls back, and a failure here is only
            // logged.
            try
            {
                using (DbCommand cmdD = db4sH.GetSqlStringCommand(sqlDeleteLog))
                {
                    db4sH.AddInParameter(cmdD, "cd_TipDoc", DbType.String);
                    db4sH.AddInParameter(cmdD, "NumDoc", DbType.String);
                    db4sH.AddInParameter(cmdD, "DataDoc", DbType.DateTime);
                    db4sH.AddInParameter(cmdD, "cd_magNeg", DbType.String);
                    db4sH.AddInParameter(cmdD, "cd_magDest", DbType.String);
                    using (DbCommand cmd = db4sMov.GetSqlStringCommand(sqlQuery))
                    {
                        // A timeout of 0 lets the listing run without a time limit.
                        cmd.CommandTimeout = 0;
                        db4sMov.AddInParameter(cmd, "numdoc", DbType.String, docentry);
                        db4sMov.AddInParameter(cmd, "objtype", DbType.String, ObjType);

                        // The same untreated rows are listed twice: here for the log cleanup, and
                        // again below for the posting.
                        using (IDataReader dr = db4sMov.ExecuteReader(cmd))
                        {
                            while (dr.Read())
                            {
                                db4sH.SetParameterValue(cmdD, "cd_TipDoc", DataUtils.ReadString(dr["Cd_MovR"], true));
                                db4sH.SetParameterValue(cmdD, "NumDoc", DataUtils.ReadString(dr["NumDoc"], true));
                                db4sH.SetParameterValue(cmdD, "DataDoc", DataUtils.ReadDateTime(dr["DataDoc"]));
                                db4sH.SetParameterValue(cmdD, "cd_magNeg", DataUtils.ReadString(dr["Cd_MagNeg"], true));
                                db4sH.SetParameterValue(cmdD, "cd_magDest", DataUtils.ReadString(dr["Cd_MagDest"], true));

                                // One delete runs per exchange row, so a document with many rows
                                // repeats the same delete for the same key.
                                db4sH.ExecuteNonQuery(cmdD);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da CancellaLogmineZo: " + exc.Message.ToString());

            }


            using (DbConnection conn4s = db4s.CreateConnection() as DbConnection)
            {
                conn4s.Open();

                // trans4s covers every procedure call for this document, including the "RP" and
                // "RM" helper movements.
                using (DbTransaction trans4s = conn4s.BeginTransaction())
                {
                    try
                    {
                        // Agg MM
                        using (DbCommand cmdUp = ConnTran.CreateCommand())
                        {
                            cmdUp.CommandTimeout = 60;
                            cmdUp.CommandText = sqlUpdate;
                            db4sMov.AddInParameter(cmdUp, "ID", DbType.Int32);
                            // The rows to post are read through db4sMov on a connection of their
                            // own with NOLOCK. The Trattato updates made inside trans therefore do
                            // not block this reader.
                            using (DbCommand cmd = db4sMov.GetSqlStringCommand(sqlQuery))
                            {
                                cmd.CommandTimeout = 60;
                                db4sMov.AddInParameter(cmd, "numdoc", DbType.String, docentry);
                                db4sMov.AddInParameter(cmd, "objtype", DbType.String, ObjType);

                                // cmdh belongs to conn4s, and every call passes trans4s
                                // explicitly.
                                using (DbCommand cmdh = conn4s.CreateCommand())
                                {
                                    cmdh.CommandTimeout = 60;
                                    cmdh.CommandText = sql4S;

                                    db4s.AddInParameter(cmdh, "Cd_MovR", DbType.String);
                                    db4s.AddInParameter(cmdh, "cd_magNeg", DbType.String);
                                    db4s.AddInParameter(cmdh, "cd_magDest", DbType.String);
                                    db4s.AddInParameter(cmdh, "id_barcode", DbType.Int32);
                                    // Tg1 to Tg30 and ValTg1 to ValTg30 are declared once and
                                    // overwritten on every pass.
                                    for (int i = 1; i <= 30; i++)
                                    {
                                        db4s.AddInParameter(cmdh, "Tg" + i.ToString(), DbType.Int32);
                                        db4s.AddInParameter(cmdh, "ValTg" + i.ToString(), DbType.Decimal);
                                    }
                                    db4s.AddInParameter(cmdh, "cd_valuta", DbType.String);
                                    db4s.AddInParameter(cmdh, "cambio", DbType.Decimal);
                                    db4s.AddInParameter(cmdh, "Nota", DbType.String);
                                    db4s.AddInParameter(cmdh, "cd_TipDoc", DbType.String);
                                    db4s.AddInParameter(cmdh, "NumDoc", DbType.String);
                                    db4s.AddInParameter(cmdh, "RifRiga", DbType.String);
                                    db4s.AddInParameter(cmdh, "DataDoc", DbType.DateTime);
                                    db4s.AddInParameter(cmdh, "DataMov", DbType.DateTime);
                                    db4s.AddInParameter(cmdh, "NumOA", DbType.Int32);
                                    db4s.AddInParameter(cmdh, "NRigaOA", DbType.Int32);
                                    db4s.AddInParameter(cmdh, "FrazOA", DbType.Int32);
                                    db4s.AddInParameter(cmdh, "Collo", DbType.Int32);

                                    using (IDataReader dr = db4sMov.ExecuteReader(cmd))
                                    {
                                        while (dr.Read())
                                        {
                                            // The text is set again for each row, although every
                                            // call uses the same text.
                                            cmdh.CommandText = sql4S;
                                            // These values are reset per exchange row but not per
                                            // pass of the retry loop below. That is how the second
                                            // pass knows that a load succeeded and how many pieces
                                            // it loaded.
                                            nRetVal = -999;
                                            nRetVal1 = -1;
                                            nRetVal2 = -999;
                                            indice_taglia = 0;
                                            tgTotMancante = 0;

                                            // This loop runs the stock procedure for one exchange
                                            // row, possibly more than once. On the first pass the
                                            // row is posted as it stands. If the procedure answers
                                            // -104 and shortfall recovery is allowed, a load
                                            // ("RP") is posted for the missing sizes and the loop
                                            // runs again. The second pass re-reads every parameter
                                            // from the row and retries the original movement. On
                                            // that pass, with the original result 0 and the load
                                            // result 0, an extra "RM" movement is also posted. The
                                            // loop exits through a break only: on success, on a
                                            // logged error, or on -104 when MINEZO_SALTANEGATIVI
                                            // is "YES".
                                            while (true)
                                            {
                                                // The per-size dictionaries and the error record are
                                                // rebuilt on every pass, so a retry starts from the
                                                // row's own values.
                                                Tg = new Dictionary<int, int>();
                                                tgMancanti = new Dictionary<int, int>();

                                                error = new ErroremineZo();

                                                db4s.SetParameterValue(cmdh, "Cd_MovR", DataUtils.ReadString(dr["Cd_MovR"], true));
                                                db4s.SetParameterValue(cmdh, "cd_magNeg", DataUtils.ReadString(dr["Cd_MagNeg"], true));
                                                error.cd_magNeg = DataUtils.ReadString(dr["Cd_MagNeg"], true);
                                                db4s.SetParameterValue(cmdh, "cd_magDest", DataUtils.ReadString(dr["Cd_MagDest"], true));
                                                error.cd_magDest = DataUtils.ReadString(dr["Cd_MagDest"], true);
                                                db4s.SetParameterValue(cmdh, "id_barcode", DataUtils.ReadInt32(dr["Id_BarCode"]));
                                                error.id_barcode = DataUtils.ReadInt32(dr["Id_BarCode"]);
                                                // Quantities and values are copied from the row for
                                                // every size. Only sizes with a positive quantity
                                                // enter Tg, which then drives the shortfall check.
                                                for (int j = 1; j <= 30; j++)
                                                {
                                                    db4s.SetParameterValue(cmdh, "Tg" + j.ToString(), DataUtils.ReadInt32(dr["Tg" + j.ToString()]));
                                                    // error.Tg is zero-based, so size j goes to index j
                                                    // - 1.
                                                    error.Tg[j - 1] = DataUtils.ReadInt32(dr["Tg" + j.ToString()]);
                                                    db4s.SetParameterValue(cmdh, "ValTg" + j.ToString(), DataUtils.ReadDecimal(dr["ValTg" + j.ToString()]));
                                                    if (DataUtils.ReadInt32(dr["Tg" + j.ToString()]) > 0)
                                                    {
                                                        Tg.Add(j, DataUtils.ReadInt32(dr["Tg" + j.ToString()]));
                                                    }
                                                }
                                                db4s.SetParameterValue(cmdh, "cd_valuta", DataUtils.ReadString(dr["Valuta"], true));
                                                db4s.SetParameterValue(cmdh, "cambio", DataUtils.ReadDecimal(dr["Cambio"]));
                                                // The note is empty for the row's own movement. Only
                                                // the "RP" and "RM" helper movements carry a note.
                                                db4s.SetParameterValue(cmdh, "Nota", "");
                                                error.Note = "";
                                                // The document type sent to the procedure is the
                                                // movement code itself.
                                                db4s.SetParameterValue(cmdh, "cd_TipDoc", DataUtils.ReadString(dr["Cd_MovR"], true));
                                                error.cd_TipDoc = DataUtils.ReadString(dr["Cd_MovR"], true);
                                                db4s.SetParameterValue(cmdh, "NumDoc", DataUtils.ReadString(dr["NumDoc"], true));
                                                error.NumDoc = DataUtils.ReadString(dr["NumDoc"], true);
                                                db4s.SetParameterValue(cmdh, "RifRiga", DataUtils.ReadString(dr["NumRiga"], true));
                                                error.RifRiga = DataUtils.ReadString(dr["NumRiga"], true);
                                                db4s.SetParameterValue(cmdh, "DataDoc", DataUtils.ReadDateTime(dr["DataDoc"]));
                                                error.DataDoc = DataUtils.ReadDateTime(dr["DataDoc"]);
                                                // The movement date equals the document date.
                                                db4s.SetParameterValue(cmdh, "DataMov", DataUtils.ReadDateTime(dr["DataDoc"]));
                                                db4s.SetParameterValue(cmdh, "NumOA", DataUtils.ReadInt32(dr["NumOA"]));
                                                db4s.SetParameterValue(cmdh, "NRigaOA", DataUtils.ReadInt32(dr["NRigaOA"]));
                                                db4s.SetParameterValue(cmdh, "FrazOA", DataUtils.ReadInt32(dr["FrazOA"]));
                                                db4s.SetParameterValue(cmdh, "Collo", DataUtils.ReadInt32(dr["Collo"]));

                                                // The call runs on trans4s, so its effect stays
                                                // pending until the final commit or rollback.
                                                using (IDataReader drRet = db4s.ExecuteReader(cmdh, trans4s))
                                                {
                                                    if (drRet.Read())
                                                    {
                                                        // If the procedure returns no row, nRetVal keeps the
                                                        // value it held before the call.
                                                        nRetVal = int.Parse(drRet["Result"].ToString());
                                                    }
                                                }
                                                // If reading MINEZO_SALTANEGATIVI throws,
                                                // stConfigParam keeps "NO". A value other than "NO"
                                                // or "YES" skips the "RM" step but still performs
                                                // the "RP" top-up on -104.
                                                if (stConfigParam.ToUpper() == "NO")
                                                {
                                                    // This branch is reached only on the pass after a
                                                    // successful "RP" load, because nRetVal1 starts at
                                                    // -1 and becomes 0 only from the load call.
                                                    // indice_taglia then holds the total quantity that
                                                    // was topped up.
                                                    if (nRetVal == 0 && nRetVal1 == 0)
                                                    {
                                                        // The same command is switched to "RM". The thirty
                                                        // sizes are recomputed below, while the barcode,
                                                        // warehouses, currency and document references keep
                                                        // the row's values.
                                                        db4s.SetParameterValue(cmdh, "Cd_MovR", "RM");
                                                        decimal disp;

                                                        disp = 0;
                                                        tgTotMancante = 0;
                                                        // The topped-up quantity is spread from size 30 down
                                                        // to size 1, each size capped by its current stock.
                                                        // Example: indice_taglia 5, stock 3 in size 30 and 4
                                                        // in size 29 gives Tg30 = 3 and Tg29 = 2, and
                                                        // tgTotMancante ends at 5. Sizes with no stock are
                                                        // sent as 0 with value 0.
                                                        for (int j = 30; j >= 1; j--)
                                                        {
                                                            // Stock is read only while quantity is still to be
                                                            // placed. Once indice_taglia reaches 0, disp stays 0
                                                            // and every remaining size is zeroed.
                                                            if (indice_taglia > 0)
                                                            {
                                                                disp = 0;
                                                                // Stock for size j in the row's source warehouse is
                                                                // read through ArticoliBL, which is bound to the SAP
                                                                // company database.
                                                                disp = bis.GetGiazenzaByItem(DataUtils.ReadInt32(dr["Id_BarCode"]).ToString(), j, DataUtils.ReadString(dr["Cd_MagNeg"], true), false);
                                                            }
                                                            if (disp > 0)
                                                            {
                                                                // When the size holds less than what remains, the
                                                                // whole size is taken and the rest carries down to
                                                                // the next lower size.
                                                                if (indice_taglia > (int)disp)
                                                                {
                                                                    db4s.SetParameterValue(cmdh, "Tg" + j.ToString(), (int)disp);
                                                                    error.Tg[j - 1] = (int)disp;
                                                                    indice_taglia = indice_taglia - (int)disp;
                                                                    tgTotMancante = tgTotMancante + (int)disp;

                                                                }
                                                                else
                                                                {
                                                                    // Otherwise the remainder fits in this size.
                                                                    // indice_taglia drops to 0 and disp is cleared, so
                                                                    // every remaining size is zeroed.
                                                                    db4s.SetParameterValue(cmdh, "Tg" + j.ToString(), indice_taglia);
                                                                    error.Tg[j - 1] = indice_taglia;
                                                                    tgTotMancante = tgTotMancante + indice_taglia;

                                                                    indice_taglia = 0;
                                                                    disp = 0;
                                                                }
                                                                // A size that is used keeps the row's own value for
                                                                // that size.
                                                                db4s.SetParameterValue(cmdh, "ValTg" + j.ToString(), DataUtils.ReadDecimal(dr["ValTg" + j.ToString()]));

                                                            }
                                                            else
                                                            {
                                                                db4s.SetParameterValue(cmdh, "Tg" + j.ToString(), 0);
                                                                error.Tg[j - 1] = 0;
                                                                // The zero value is passed as a double, while the
                                                                // parameter is declared Decimal.
                                                                db4s.SetParameterValue(cmdh, "ValTg" + j.ToString(), 0.0d);
                                                            }
                                                        }
                                                        // Both helper movements carry the same fixed note,
                                                        // which is also recorded on the error entry.
                                                        db4s.SetParameterValue(cmdh, "Nota", "Differenza inventariale");
                                                        error.Note = "Differenza inventariale";
                                                        db4s.SetParameterValue(cmdh, "cd_TipDoc", "RM");
                                                        error.cd_TipDoc = "RM";

                                                        // The "RM" call is made only when at least one piece
                                                        // was placed. Its failure is only written to the log
                                                        // and does not set err, so the row can still be
                                                        // marked as treated.
                                                        if (tgTotMancante > 0)
                                                        {
                                                            try
                                                            {
                                                                // The "RM" call runs in trans4s like the others, so
                                                                // it is committed or rolled back with the rest of
                                                                // the document.
                                                                using (IDataReader drRet = db4s.ExecuteReader(cmdh, trans4s))
                                                                {
                                                                    if (drRet.Read())
                                                                    {
                                                                        nRetVal2 = int.Parse(drRet["Result"].ToString());
                                                                    }
                                                                }
                                                                if (nRetVal2 < 0)
                                                                {
                                                                    // nRetVal2 starts at -999 for each row, so a call
                                                                    // that returns no row is also reported here as an
                                                                    // error.
                                                                    _scrivi("Errore scarico taglie superiori:" + GetErrore(nRetVal2), true);
                                                                }
                                                            }
                                                            catch (Exception exc)
                                                            {
                                                                _scrivi("Errore scarico taglie superiori:" + exc.Message, true);
                                                            }
                                                        }
                                                    }
                                                }
                                                // -104 is the procedure's code for insufficient
                                                // stock to unload (see GetErrore). Any other
                                                // negative result is handled in the else branch.
                                                if (nRetVal == -104)
                                                {
                                                    // "YES" turns the shortage into an ordinary error.
                                                    // The row fails and the whole document rolls back
                                                    // without any load being attempted.
                                                    if (stConfigParam.ToUpper() == "YES")
                                                    {
                                                        err = true;
                                                        error.ReturnValue = nRetVal.ToString();
                                                        error.ErrorMessage = GetErrore(nRetVal);
                                                        listError.Add(error);
                                                        _scrivi("Errore vendita: " + GetErrore(nRetVal), true);
                                                        BelvaTro.Common.Logging.Logger.Log("Errore vendita: " + GetErrore(nRetVal));
                                                        break;
                                                    }
                                                    decimal disp;

                                                    disp = 0;
                                                    // Only sizes with a positive quantity on the row are
                                                    // examined. A size enters tgMancanti only when the
                                                    // computed amount a is above 0, and indice_taglia
                                                    // accumulates those amounts for the later "RM" step.
                                                    foreach (KeyValuePair<int, int> pair in Tg)
                                                    {

                                                        disp = 0;
                                                        // Stock is read per size exactly as in the "RM"
                                                        // step.
                                                        disp = bis.GetGiazenzaByItem(DataUtils.ReadInt32(dr["Id_BarCode"]).ToString(), pair.Key, DataUtils.ReadString(dr["Cd_MagNeg"], true), false);
                                                        if (disp < (decimal)pair.Value)
                                                        {
                                                            // The shortfall is the requested quantity minus
                                                            // stock, truncated to int. Example: 3 requested with
                                                            // 1 in stock gives a = 2, and with stock at -1 it
                                                            // gives a = 4. With 3 or more in stock the size is
                                                            // skipped.
                                                            int a = (int)((decimal)pair.Value - disp);
                                                            if (a > 0)
                                                            {
                                                                tgMancanti.Add(pair.Key, a);
                                                                indice_taglia = indice_taglia + a;
                                                            }
                                                        }
                                                    }

                                                    // The same command object is reused for the load.
                                                    // Cd_MovR, the 30 sizes, the note and cd_TipDoc are
                                                    // overwritten here, and the next loop pass sets them
                                                    // back from the row.
                                                    db4s.SetParameterValue(cmdh, "Cd_MovR", "RP");
                                                    // Sizes without a shortfall are sent as zero with
                                                    // value zero. Sizes with one carry the missing
                                                    // amount at the row's own value.
                                                    for (int b = 1; b != 31; b++)
                                                    {
                                                        if (tgMancanti.ContainsKey(b))
                                                        {
                                                            db4s.SetParameterValue(cmdh, "Tg" + b.ToString(), tgMancanti[b]);
                                                            error.Tg[b - 1] = tgMancanti[b];
                                                            db4s.SetParameterValue(cmdh, "ValTg" + b.ToString(), DataUtils.ReadDecimal(dr["ValTg" + b.ToString()]));
                                                        }
                                                        else
                                                        {
                                                            db4s.SetParameterValue(cmdh, "Tg" + b.ToString(), 0);
                                                            error.Tg[b - 1] = 0;
                                                            db4s.SetParameterValue(cmdh, "ValTg" + b.ToString(), 0);
                                                        }
                                                    }
                                                    db4s.SetParameterValue(cmdh, "Nota", "Differenza inventariale");
                                                    error.Note = "Differenza inventariale";
                                                    db4s.SetParameterValue(cmdh, "cd_TipDoc", "RP");
                                                    error.cd_TipDoc = "RP";

                                                    // The load runs in trans4s. If no result row comes
                                                    // back, nRetVal1 keeps its previous value.
                                                    using (IDataReader drRet = db4s.ExecuteReader(cmdh, trans4s))
                                                    {
                                                        if (drRet.Read())
                                                        {
                                                            nRetVal1 = int.Parse(drRet["Result"].ToString());
                                                        }
                                                    }

                                                    // A failed load stops this row and flags the whole
                                                    // document as in error. Every change made in both
                                                    // transactions is then rolled back at the end.
                                                    if (nRetVal1 < 0)
                                                    {
                                                        err = true;
                                                        error.ReturnValue = nRetVal1.ToString();
                                                        error.ErrorMessage = GetErrore(nRetVal1);
                                                        listError.Add(error);
                                                        _scrivi("Errore inserimento carico:" + GetErrore(nRetVal1), true);
                                                        BelvaTro.Common.Logging.Logger.Log("Errore inserimento carico:" + GetErrore(nRetVal1));
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    if (nRetVal < 0)
                                                    {
                                                        // Any other negative code fails the row and, through
                                                        // err, the whole document.
                                                        err = true;
                                                        error.ReturnValue = nRetVal.ToString();
                                                        error.ErrorMessage = GetErrore(nRetVal);
                                                        listError.Add(error);
                                                        _scrivi("Errore vendita: " + GetErrore(nRetVal), true);
                                                        BelvaTro.Common.Logging.Logger.Log("Errore vendita: " + GetErrore(nRetVal));
                                                        break;
                                                    }

                                                    // The Trattato flag is written on the
                                                    // exchange-database transaction. It becomes durable
                                                    // only if the stock-system transaction also commits.
                                                    db4sMov.SetParameterValue(cmdUp, "ID", DataUtils.ReadInt32(dr["ID"]));
                                                    // The flag update is sent on trans and is undone if
                                                    // a later row fails.
                                                    db4sMov.ExecuteNonQuery(cmdUp, trans);
                                                    _scrivi("Riga " + DataUtils.ReadString(dr["NumRiga"], true) + " movimento " + DataUtils.ReadString(dr["NumDoc"], true) + " scritto su mineZo", true);
                                                    // A success ends the retry loop for this row.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The stock system is committed before the exchange tables. Any error on
                        // any row rolls back every row of the document in both databases.
                        if (!err)
                        {
                            trans4s.Commit();
                            trans.Commit();
                        }
                        else
                        {
                            bRetVal = false;
                            trans4s.Rollback();
                            trans.Rollback();
                        }
                    }
                    catch (Exception exc)
                    {
                        try
                        {
                            // Each rollback has its own try, so a failure rolling back the stock
                            // transaction does not prevent the exchange rollback.
                            trans4s.Rollback();
                        }
                        catch (Exception exc1)
                        {
                            BelvaTro.Common.Logging.Logger.Log("Eccezione generata da RollBack2 RegistramineZo: " + exc1.Message.ToString());
                            BelvaTro.Common.Logging.Logger.Error(exc1);
                        }
                        try
                        {
                            trans.Rollback();
                        }
                        catch (Exception exc1)
                        {
                            BelvaTro.Common.Logging.Logger.Log("Eccezione generata da RollBack3 RegistramineZo: " + exc1.Message.ToString());
                            BelvaTro.Common.Logging.Logger.Error(exc1);
                        }
                        _scrivi("Errore scrittura su mineZo: " + exc.Message, true);
                        BelvaTro.Common.Logging.Logger.Log("Eccezione generata da RegistramineZo: " + exc.Message.ToString());
                        // The method then returns false. Rows already flagged are undone by the
                        // rollback of trans.
                        bRetVal = false;
                    }
                    finally
                    {
                        // ConnTran was opened before the try and is closed here in every case.
                        conn4s.Close();
                        conn4s.Dispose();
                        ConnTran.Close();
                        ConnTran.Dispose();
                    }
                }
            }

            // Errors are written after both transactions have ended, on a separate connection, so
            // the log rows persist although the movements were rolled back. listError is empty
            // when every row succeeded, and then nothing is written.
            try
            {
                // The log procedure receives the error's document type and references, return code
                // and message, note, barcode, the thirty quantities last set on the error record,
                // and both warehouses.
                string sqlError = @"exec [dbo].[sp4s_LogRetailFaschionDetail] @cd_TipDoc, @NumDoc, @RifRiga, @DataDoc, @ReturnValue , @ErrorMessage, @Note, @id_barcode, @Tg1, @Tg2, @Tg3, @Tg4, @Tg5, @Tg6, @Tg7, @Tg8, @Tg9, @Tg10, @Tg11, @Tg12, @Tg13, @Tg14, @Tg15, @Tg16, @Tg17, @Tg18, @Tg19, @Tg20, @Tg21, @Tg22, @Tg23, @Tg24, @Tg25, @Tg26, @Tg27, @Tg28, @Tg29, @Tg30, @cd_magNeg, @cd_magDest	";

                using (DbCommand cmd = db4sH.GetSqlStringCommand(sqlError))
                {
                    // The timeout applies to each log call separately.
                    cmd.CommandTimeout = 60;
                    db4sH.AddInParameter(cmd, "cd_TipDoc", DbType.String);
                    db4sH.AddInParameter(cmd, "NumDoc", DbType.String);
                    db4sH.AddInParameter(cmd, "RifRiga", DbType.String);
                    db4sH.AddInParameter(cmd, "DataDoc", DbType.DateTime);
                    db4sH.AddInParameter(cmd, "ReturnValue", DbType.String);
                    db4sH.AddInParameter(cmd, "ErrorMessage", DbType.String);
                    db4sH.AddInParameter(cmd, "Note", DbType.String);
                    db4sH.AddInParameter(cmd, "id_barcode", DbType.Int32);
                    for (int i = 1; i <= 30; i++)
                    {
                        db4sH.AddInParameter(cmd, "tg" + i.ToString(), DbType.Int32);
                    }
                    db4sH.AddInParameter(cmd, "cd_magNeg", DbType.String);
                    db4sH.AddInParameter(cmd, "cd_magDest", DbType.String);

                    // For an "RP" failure the logged quantities are the amounts of the load, not
                    // those of the sale.
                    foreach (ErroremineZo er in listError)
                    {
                        db4sH.SetParameterValue(cmd, "cd_TipDoc", er.cd_TipDoc);
                        db4sH.SetParameterValue(cmd, "NumDoc", er.NumDoc);
                        db4sH.SetParameterValue(cmd, "RifRiga", er.RifRiga);
                        db4sH.SetParameterValue(cmd, "DataDoc", er.DataDoc);
                        db4sH.SetParameterValue(cmd, "ReturnValue", er.ReturnValue);
                        db4sH.SetParameterValue(cmd, "ErrorMessage", er.ErrorMessage);
                        db4sH.SetParameterValue(cmd, "Note", er.Note);
                        db4sH.SetParameterValue(cmd, "id_barcode", er.id_barcode);
                        for (int i = 1; i <= 30; i++)
                        {
                            db4sH.SetParameterValue(cmd, "tg" + i.ToString(), er.Tg[i - 1]);
                        }
                        db4sH.SetParameterValue(cmd, "cd_magNeg", er.cd_magNeg);
                        db4sH.SetParameterValue(cmd, "cd_magDest", er.cd_magDest);

                        db4sH.ExecuteNonQuery(cmd);
                    }

                }
            }
            catch (Exception exc)
            {
                _scrivi("Errore scrittura Log su mineZo: " + exc.Message, true);
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da RegistramineZo: " + exc.Message.ToString());

            }

            return bRetVal;
        }

        /// <summary>
        /// This posts the consignment rows of one document to the stock system. Unlike
        /// RegistramineZo, there is no shortfall top-up. A failing row is logged and the loop
        /// moves on, but any failure rolls back the whole document at the end.
        /// </summary>
        public bool RegistramineZoContoVendita(string docentry, string ObjType)
        {
            bool bRetVal = true;
            int nRetVal = -999;
            Dictionary<int, int> Tg = new Dictionary<int, int>();
            Dictionary<int, int> tgMancanti = new Dictionary<int, int>();
            bool err = false;
            long tick = DateTime.Now.Ticks;
            var bis = BelvaTro.Common.Business.BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
            bis.SetDatabase(this.database);
            SqlConnectionStringBuilder sas = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string sdfr = sas.InitialCatalog;
            // Connection strings come only from PELBEVO_Config, as in the single-document
            // RegistramineZo.
            string sConn = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZO" + sdfr);
            Database db4s = new SqlDatabase(sConn);
            Database db4sH = new SqlDatabase(sConn);
            string sConnMov = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + sdfr);
            Database db4sMov = new SqlDatabase(sConnMov);

            List<ErroremineZo> listError = new List<ErroremineZo>();
            ErroremineZo error;

            // Rows are ordered by NumRiga alone, so "CV" and "RCV" rows of one document are
            // interleaved by line.
            string sqlQuery = (@"SELECT * FROM MovimentiRetail with (nolock) WHERE NumDoc = @numdoc and ObjType = @objtype and isnull(Trattato,'N') = 'N' Order by NumRiga ");
            string sqlUpdate = (@"UPDATE MovimentiRetail SET Trattato = 'Y' WHERE ID = @ID ");
            string sql4S = @"Declare @result int; EXECUTE @result = [dbo].[sp4s_MovMagCF_Retail] 0, 0, @Cd_MovR, @cd_magNeg, @cd_magDest, @id_barcode 
                                      ,@Tg1  ,@Tg2  ,@Tg3  ,@Tg4 ,@Tg5  ,@Tg6  ,@Tg7  ,@Tg8  ,@Tg9  ,@Tg10  ,@Tg11
                                      ,@Tg12  ,@Tg13  ,@Tg14  ,@Tg15  ,@Tg16  ,@Tg17  ,@Tg18  ,@Tg19  ,@Tg20  ,@Tg21
                                      ,@Tg22  ,@Tg23  ,@Tg24  ,@Tg25  ,@Tg26  ,@Tg27  ,@Tg28  ,@Tg29  ,@Tg30 
                                      ,@cd_valuta, @cambio
                                      ,@ValTg1  ,@ValTg2  ,@ValTg3  ,@ValTg4  ,@ValTg5  ,@ValTg6  ,@ValTg7  ,@ValTg8
                                      ,@ValTg9  ,@ValTg10  ,@ValTg11  ,@ValTg12  ,@ValTg13  ,@ValTg14  ,@ValTg15
                                      ,@ValTg16  ,@ValTg17  ,@ValTg18  ,@ValTg19  ,@ValTg20  ,@ValTg21  ,@ValTg22
                                      ,@ValTg23  ,@ValTg24  ,@ValTg25  ,@ValTg26  ,@ValTg27  ,@ValTg28  ,@ValTg29  ,@ValTg30
                                      ,@Nota  ,@cd_TipDoc  ,@NumDoc  ,@RifRiga  ,@DataDoc  ,@DataMov, @NumOA, @NRigaOA, @FrazOA, @Collo; SELECT @result as Result ";

            string sqlDeleteLog = @"DELETE FROM Log_RetailFashion Where cd_TipDoc = @cd_TipDoc and NumDoc = @NumDoc and DataDoc = @DataDoc and Cd_MagNeg = @cd_magNeg and Cd_MagDest = @cd_magDest	";

            DbConnection ConnTran = null;
            DbTransaction trans = null;

            ConnTran = db4sMov.CreateConnection() as DbConnection;
            ConnTran.Open();

            // trans is begun before the log cleanup, which does not use it.
            trans = ConnTran.BeginTransaction();

            try
            {
                using (DbCommand cmdD = db4sH.GetSqlStringCommand(sqlDeleteLog))
                {
                    db4sH.AddInParameter(cmdD, "cd_TipDoc", DbType.String);
                    db4sH.AddInParameter(cmdD, "NumDoc", DbType.String);
                    db4sH.AddInParameter(cmdD, "DataDoc", DbType.DateTime);
                    db4sH.AddInParameter(cmdD, "cd_magNeg", DbType.String);
                    db4sH.AddInParameter(cmdD, "cd_magDest", DbType.String);
                    using (DbCommand cmd = db4sMov.GetSqlStringCommand(sqlQuery))
                    {
                        cmd.CommandTimeout = 0;
                        db4sMov.AddInParameter(cmd, "numdoc", DbType.String, docentry);
                        db4sMov.AddInParameter(cmd, "objtype", DbType.String, ObjType);

                        using (IDataReader dr = db4sMov.ExecuteReader(cmd))
                        {
                            while (dr.Read())
                            {
                                db4sH.SetParameterValue(cmdD, "cd_TipDoc", DataUtils.ReadString(dr["Cd_MovR"], true));
                                db4sH.SetParameterValue(cmdD, "NumDoc", DataUtils.ReadString(dr["NumDoc"], true));
                                db4sH.SetParameterValue(cmdD, "DataDoc", DataUtils.ReadDateTime(dr["DataDoc"]));
                                db4sH.SetParameterValue(cmdD, "cd_magNeg", DataUtils.ReadString(dr["Cd_MagNeg"], true));
                                db4sH.SetParameterValue(cmdD, "cd_magDest", DataUtils.ReadString(dr["Cd_MagDest"], true));

                                db4sH.ExecuteNonQuery(cmdD);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da CancellaLogmineZo: " + exc.Message.ToString());

            }


            using (DbConnection conn4s = db4s.CreateConnection() as DbConnection)
            {
                conn4s.Open();

                using (DbTransaction trans4s = conn4s.BeginTransaction())
                {
                    try
                    {
                        // Agg MM
                        using (DbCommand cmdUp = ConnTran.CreateCommand())
                        {
                            // No CommandTimeout is set on these commands, so the provider default
                            // applies: 30 seconds for a SqlCommand.
                            cmdUp.CommandText = sqlUpdate;
                            db4sMov.AddInParameter(cmdUp, "ID", DbType.Int32);
                            using (DbCommand cmd = db4sMov.GetSqlStringCommand(sqlQuery))
                            {
                                db4sMov.AddInParameter(cmd, "numdoc", DbType.String, docentry);
                                db4sMov.AddInParameter(cmd, "objtype", DbType.String, ObjType);

                                using (DbCommand cmdh = conn4s.CreateCommand())
                                {
                                    cmdh.CommandText = sql4S;

                                    db4s.AddInParameter(cmdh, "Cd_MovR", DbType.String);
                                    db4s.AddInParameter(cmdh, "cd_magNeg", DbType.String);
                                    db4s.AddInParameter(cmdh, "cd_magDest", DbType.String);
                                    db4s.AddInParameter(cmdh, "id_barcode", DbType.Int32);
                                    for (int i = 1; i <= 30; i++)
                                    {
                                        db4s.AddInParameter(cmdh, "Tg" + i.ToString(), DbType.Int32);
                                        db4s.AddInParameter(cmdh, "ValTg" + i.ToString(), DbType.Decimal);
                                    }
                                    db4s.AddInParameter(cmdh, "cd_valuta", DbType.String);
                                    db4s.AddInParameter(cmdh, "cambio", DbType.Decimal);
                                    db4s.AddInParameter(cmdh, "Nota", DbType.String);
                                    db4s.AddInParameter(cmdh, "cd_TipDoc", DbType.String);
                                    db4s.AddInParameter(cmdh, "NumDoc", DbType.String);
                                    db4s.AddInParameter(cmdh, "RifRiga", DbType.String);
                                    db4s.AddInParameter(cmdh, "DataDoc", DbType.DateTime);
                                    db4s.AddInParameter(cmdh, "DataMov", DbType.DateTime);
                                    db4s.AddInParameter(cmdh, "NumOA", DbType.Int32);
                                    db4s.AddInParameter(cmdh, "NRigaOA", DbType.Int32);
                                    db4s.AddInParameter(cmdh, "FrazOA", DbType.Int32);
                                    db4s.AddInParameter(cmdh, "Collo", DbType.Int32);

                                    // The rows are read on db4sMov's own connection with NOLOCK,
                                    // so the updates made in trans do not block this reader.
                                    using (IDataReader dr = db4sMov.ExecuteReader(cmd))
                                    {
                                        while (dr.Read())
                                        {
                                            cmdh.CommandText = sql4S;
                                            nRetVal = -999;
                                            Tg = new Dictionary<int, int>();

                                            tgMancanti = new Dictionary<int, int>();
                                            error = new ErroremineZo();

                                            // Cd_MovR goes to the procedure as stored, either "CV"
                                            // or "RCV".
                                            db4s.SetParameterValue(cmdh, "Cd_MovR", DataUtils.ReadString(dr["Cd_MovR"], true));
                                            db4s.SetParameterValue(cmdh, "cd_magNeg", DataUtils.ReadString(dr["Cd_MagNeg"], true));
                                            error.cd_magNeg = DataUtils.ReadString(dr["Cd_MagNeg"], true);
                                            db4s.SetParameterValue(cmdh, "cd_magDest", DataUtils.ReadString(dr["Cd_MagDest"], true));
                                            error.cd_magDest = DataUtils.ReadString(dr["Cd_MagDest"], true);
                                            db4s.SetParameterValue(cmdh, "id_barcode", DataUtils.ReadInt32(dr["Id_BarCode"]));
                                            error.id_barcode = DataUtils.ReadInt32(dr["Id_BarCode"]);
                                            for (int i = 1; i <= 30; i++)
                                            {
                                                db4s.SetParameterValue(cmdh, "Tg" + i.ToString(), DataUtils.ReadInt32(dr["Tg" + i.ToString()]));
                                                error.Tg[i - 1] = DataUtils.ReadInt32(dr["Tg" + i.ToString()]);
                                                db4s.SetParameterValue(cmdh, "ValTg" + i.ToString(), DataUtils.ReadDecimal(dr["ValTg" + i.ToString()]));
                                                if (DataUtils.ReadInt32(dr["Tg" + i.ToString()]) > 0)
                                                {
                                                    Tg.Add(i, DataUtils.ReadInt32(dr["Tg" + i.ToString()]));
                                                }
                                            }
                                            db4s.SetParameterValue(cmdh, "cd_valuta", DataUtils.ReadString(dr["Valuta"], true));
                                            db4s.SetParameterValue(cmdh, "cambio", DataUtils.ReadDecimal(dr["Cambio"]));
                                            // The note is always empty for consignment movements.
                                            db4s.SetParameterValue(cmdh, "Nota", "");
                                            error.Note = "";
                                            // The document type sent here is the stored
                                            // Cd_TipoDoc, which WriteMovmineZoContoVendita fills
                                            // with the same value as Cd_MovR.
                                            db4s.SetParameterValue(cmdh, "cd_TipDoc", DataUtils.ReadString(dr["Cd_TipoDoc"], true));
                                            error.cd_TipDoc = DataUtils.ReadString(dr["Cd_TipoDoc"], true);
                                            db4s.SetParameterValue(cmdh, "NumDoc", DataUtils.ReadString(dr["NumDoc"], true));
                                            error.NumDoc = DataUtils.ReadString(dr["NumDoc"], true);
                                            db4s.SetParameterValue(cmdh, "RifRiga", DataUtils.ReadString(dr["NumRiga"], true));
                                            error.RifRiga = DataUtils.ReadString(dr["NumRiga"], true);
                                            db4s.SetParameterValue(cmdh, "DataDoc", DataUtils.ReadDateTime(dr["DataDoc"]));
                                            error.DataDoc = DataUtils.ReadDateTime(dr["DataDoc"]);
                                            db4s.SetParameterValue(cmdh, "DataMov", DataUtils.ReadDateTime(dr["DataDoc"]));
                                            db4s.SetParameterValue(cmdh, "NumOA", DataUtils.ReadInt32(dr["NumOA"]));
                                            db4s.SetParameterValue(cmdh, "NRigaOA", DataUtils.ReadInt32(dr["NRigaOA"]));
                                            db4s.SetParameterValue(cmdh, "FrazOA", DataUtils.ReadInt32(dr["FrazOA"]));
                                            db4s.SetParameterValue(cmdh, "Collo", DataUtils.ReadInt32(dr["Collo"]));

                                            // Each call runs in trans4s. A failed call does not
                                            // end the loop.
                                            using (IDataReader drRet = db4s.ExecuteReader(cmdh, trans4s))
                                            {
                                                if (drRet.Read())
                                                {
                                                    nRetVal = int.Parse(drRet["Result"].ToString());
                                                }
                                            }

                                            // Rows after a failure are still sent inside the same
                                            // transaction so that each error is collected for the
                                            // log. They are all undone by the final rollback.
                                            if (nRetVal < 0)
                                            {
                                                err = true;
                                                error.ReturnValue = nRetVal.ToString();
                                                error.ErrorMessage = GetErrore(nRetVal);
                                                listError.Add(error);
                                                if (this._scrivi != null)
                                                {
                                                    _scrivi("Errore conto vendita " + DataUtils.ReadString(dr["NumDoc"], true) + " " + DataUtils.ReadString(dr["NumRiga"], true) + ": " + GetErrore(nRetVal), true);
                                                }
                                                BelvaTro.Common.Logging.Logger.Log("Errore conto vendita " + DataUtils.ReadString(dr["NumDoc"], true) + " " + DataUtils.ReadString(dr["NumRiga"], true) + ": " + GetErrore(nRetVal));
                                            }
                                            else
                                            {
                                                // The row is flagged within trans, and the flags of
                                                // this document survive only if no row failed.
                                                db4sMov.SetParameterValue(cmdUp, "ID", DataUtils.ReadInt32(dr["ID"]));
                                                db4sMov.ExecuteNonQuery(cmdUp, trans);
                                                if (this._scrivi != null)
                                                {
                                                    _scrivi("Riga " + DataUtils.ReadString(dr["NumRiga"], true) + " movimento " + DataUtils.ReadString(dr["NumDoc"], true) + " scritto su mineZo", true);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (!err)
                        {
                            trans4s.Commit();
                            trans.Commit();
                        }
                        else
                        {
                            bRetVal = false;
                            trans4s.Rollback();
                            trans.Rollback();
                        }
                    }
                    catch (Exception exc)
                    {
                        try
                        {
                            trans4s.Rollback();
                        }
                        catch (Exception exc1)
                        {
                            BelvaTro.Common.Logging.Logger.Log("Eccezione generata da RollBack2 RegistramineZo: " + exc1.Message.ToString());
                            BelvaTro.Common.Logging.Logger.Error(exc1);
                        }
                        try
                        {
                            trans.Rollback();
                        }
                        catch (Exception exc1)
                        {
                            BelvaTro.Common.Logging.Logger.Log("Eccezione generata da RollBack3 RegistramineZo: " + exc1.Message.ToString());
                            BelvaTro.Common.Logging.Logger.Error(exc1);
                        }
                        // _scrivi is checked for null here because this method can run without an
                        // output callback. The other methods call it directly.
                        if (this._scrivi != null)
                        {
                            _scrivi("Errore scrittura su mineZo: " + exc.Message, true);
                        }
                        BelvaTro.Common.Logging.Logger.Log("Eccezione generata da RegistramineZoContoVendita: " + exc.Message.ToString());
                        bRetVal = false;
                    }
                    finally
                    {
                        conn4s.Close();
                        conn4s.Dispose();
                        ConnTran.Close();
                        ConnTran.Dispose();
                    }
                }
            }

            // As in RegistramineZo, errors are logged after both transactions have ended, and the
            // log entries persist even though the movements were rolled back.
            try
            {
                string sqlError = @"exec [dbo].[sp4s_LogRetailFaschionDetail] @cd_TipDoc, @NumDoc, @RifRiga, @DataDoc, @ReturnValue , @ErrorMessage, @Note, @id_barcode, @Tg1, @Tg2, @Tg3, @Tg4, @Tg5, @Tg6, @Tg7, @Tg8, @Tg9, @Tg10, @Tg11, @Tg12, @Tg13, @Tg14, @Tg15, @Tg16, @Tg17, @Tg18, @Tg19, @Tg20, @Tg21, @Tg22, @Tg23, @Tg24, @Tg25, @Tg26, @Tg27, @Tg28, @Tg29, @Tg30, @cd_magNeg, @cd_magDest	";

                // This command has no explicit timeout, unlike its counterpart in RegistramineZo.
                using (DbCommand cmd = db4sH.GetSqlStringCommand(sqlError))
                {
                    db4sH.AddInParameter(cmd, "cd_TipDoc", DbType.String);
                    db4sH.AddInParameter(cmd, "NumDoc", DbType.String);
                    db4sH.AddInParameter(cmd, "RifRiga", DbType.String);
                    db4sH.AddInParameter(cmd, "DataDoc", DbType.DateTime);
                    db4sH.AddInParameter(cmd, "ReturnValue", DbType.String);
                    db4sH.AddInParameter(cmd, "ErrorMessage", DbType.String);
                    db4sH.AddInParameter(cmd, "Note", DbType.String);
                    db4sH.AddInParameter(cmd, "id_barcode", DbType.Int32);
                    for (int i = 1; i <= 30; i++)
                    {
                        db4sH.AddInParameter(cmd, "tg" + i.ToString(), DbType.Int32);
                    }
                    db4sH.AddInParameter(cmd, "cd_magNeg", DbType.String);
                    db4sH.AddInParameter(cmd, "cd_magDest", DbType.String);

                    foreach (ErroremineZo er in listError)
                    {
                        db4sH.SetParameterValue(cmd, "cd_TipDoc", er.cd_TipDoc);
                        db4sH.SetParameterValue(cmd, "NumDoc", er.NumDoc);
                        db4sH.SetParameterValue(cmd, "RifRiga", er.RifRiga);
                        db4sH.SetParameterValue(cmd, "DataDoc", er.DataDoc);
                        db4sH.SetParameterValue(cmd, "ReturnValue", er.ReturnValue);
                        db4sH.SetParameterValue(cmd, "ErrorMessage", er.ErrorMessage);
                        db4sH.SetParameterValue(cmd, "Note", er.Note);
                        db4sH.SetParameterValue(cmd, "id_barcode", er.id_barcode);
                        for (int i = 1; i <= 30; i++)
                        {
                            db4sH.SetParameterValue(cmd, "tg" + i.ToString(), er.Tg[i - 1]);
                        }
                        db4sH.SetParameterValue(cmd, "cd_magNeg", er.cd_magNeg);
                        db4sH.SetParameterValue(cmd, "cd_magDest", er.cd_magDest);

                        db4sH.ExecuteNonQuery(cmd);
                    }

                }
            }
            catch (Exception exc)
            {
                if (this._scrivi != null)
                {
                    _scrivi("Errore scrittura Log su mineZo: " + exc.Message, true);
                }

                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da RegistramineZoContoVendita: " + exc.Message.ToString());

            }

            return bRetVal;
        }

        /// <summary>
        /// This matches a document row by number, line, barcode, source warehouse, movement code
        /// and type. All of them except the barcode are compared as text, so numbers are converted
        /// with ToString. Example: line 3 is compared as "3".
        /// </summary>
        private int getMovExist(int docentry, int objtype, int linenum, string ItemCode, string dalMag, string Cd_MovR, Database db4sMov)
        {
            int nRet = -1;
            // Verifico se c'è gia il movimento sulla tabella di scambio

            string sqlQuery = (@"SELECT ID FROM MovimentiRetail  with (nolock) 
                               WHERE NumDoc = @doc and NumRiga = @riga 
                                    and Id_BarCode = @ItemCode and Cd_MagNeg = @Mag and Cd_MovR = @Cd_MovR and objtype = @objtype ");
            try
            {
                using (DbCommand cmd = db4sMov.GetSqlStringCommand(sqlQuery))
                {
                    db4sMov.AddInParameter(cmd, "doc", DbType.String, docentry.ToString());
                    db4sMov.AddInParameter(cmd, "riga", DbType.String, linenum.ToString());
                    // A non-numeric item code throws and is rethrown with its message. In
                    // WriteMovmineZo that rolls back the document.
                    db4sMov.AddInParameter(cmd, "ItemCode", DbType.Int32, int.Parse(ItemCode));
                    db4sMov.AddInParameter(cmd, "Mag", DbType.String, dalMag);
                    db4sMov.AddInParameter(cmd, "Cd_MovR", DbType.String, Cd_MovR);
                    db4sMov.AddInParameter(cmd, "objtype", DbType.String, objtype.ToString());

                    using (IDataReader dr = db4sMov.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            // Only the first matching ID is used.
                            nRet = DataUtils.ReadInt32(dr["ID"]);

                        }
                    }
                }

            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da getMovExist: " + exc.Message.ToString());
                throw new Exception("Eccezione generata da getMovExist " + exc.Message);
            }
            return nRet;
        }

        /// <summary>
        /// This matches a transfer row within one tick by barcode and both warehouses, used to
        /// merge repeated lines. ObjType is always 'CV' for these rows.
        /// </summary>
        private int getMovExist(string ItemCode, string dalMag, string alMag, string Cd_MovR, Database db4sMov, long tick)
        {
            int nRet = -1;
            // Verifico se c'è gia il movimento sulla tabella di scambio

            string sqlQuery = (@"SELECT ID FROM MovimentiRetail  with (nolock) 
                               WHERE tick = @tick and Id_BarCode = @ItemCode and Cd_MagNeg = @Mag and Cd_MagDest = @AlMag and Cd_MovR = @Cd_MovR and ObjType = 'CV' ");
            try
            {
                using (DbCommand cmd = db4sMov.GetSqlStringCommand(sqlQuery))
                {
                    db4sMov.AddInParameter(cmd, "ItemCode", DbType.Int32, int.Parse(ItemCode));
                    db4sMov.AddInParameter(cmd, "Mag", DbType.String, dalMag);
                    db4sMov.AddInParameter(cmd, "AlMag", DbType.String, alMag);
                    db4sMov.AddInParameter(cmd, "Cd_MovR", DbType.String, Cd_MovR);
                    // The tick is bound as Int64, matching the long passed in.
                    db4sMov.AddInParameter(cmd, "tick", DbType.Int64, tick);

                    using (IDataReader dr = db4sMov.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            nRet = DataUtils.ReadInt32(dr["ID"]);

                        }
                    }
                }

            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da getMovExist: " + exc.Message.ToString());
                throw new Exception("Eccezione generata da getMovExist " + exc.Message);
            }
            return nRet;
        }

        /// <summary>
        /// This clears rows already posted for deliveries and returns across all documents, not
        /// only the current one. Rows for transfers and other types stay. Failures are only logged.
        /// </summary>
        private void deleteMovRegistrati()
        {
            try
            {
                SqlConnectionStringBuilder sas = new SqlConnectionStringBuilder(this.database.ConnectionString);
                string sdfr = sas.InitialCatalog;
                string sConnMov = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + sdfr);
                Database db4sMov = new SqlDatabase(sConnMov);

                // Rows still holding Trattato 'N' or NULL stay for a later retry. Rows of other
                // types, including 'CV' and '67', are never touched here.
                string sqlQuery = (@"DELETE FROM MovimentiRetail 
                               WHERE ISNULL(TRATTATO,'N') = 'Y' and objtype in ('15', '16') ");
                // The delete runs on its own connection outside any transaction and commits at
                // once.
                db4sMov.ExecuteNonQuery(CommandType.Text, sqlQuery);
            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da deleteMovRegistrati: " + exc.Message.ToString());

            }
        }

        /// <summary>
        /// This deletes by tick without looking at Trattato. The connection string comes from the
        /// application configuration first, then PELBEVO_Config.
        /// </summary>
        private void deleteMovRegistrati(long tick)
        {
            try
            {
                SqlConnectionStringBuilder sas = new SqlConnectionStringBuilder(this.database.ConnectionString);
                string sdfr = sas.InitialCatalog;
                string sConnMov = "";
                try
                {
                    // ConnectionStrings returns null for an absent name, so reading
                    // ConnectionString throws and the catch falls back to PELBEVO_Config.
                    sConnMov = ConfigurationManager.ConnectionStrings["MINEZOMOV" + sdfr].ConnectionString;
                }
                catch (Exception)
                {
                    sConnMov = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + sdfr);
                }
                Database db4sMov = new SqlDatabase(sConnMov);

                // The tick is formatted into the text as a number, and Trattato plays no part in
                // the delete.
                string sqlQuery = (@"DELETE FROM MovimentiRetail WHERE tick = " + tick.ToString() + " ");
                db4sMov.ExecuteNonQuery(CommandType.Text, sqlQuery);
            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da deleteMovRegistrati: " + exc.Message.ToString());

            }
        }

        /// <summary>
        /// This records the transfer for a consignment-visit or suspended document in the stock
        /// system. The sales record is marked as posted (going out) or closed (on return) only if
        /// posting succeeded. The tick rows are deleted afterwards in every case, even after a
        /// failure.
        /// </summary>
        public override void StockTransferDaCV(BelvaTro.BusinessLayer.Server.Documento doc, Company company, BelvaTro.BusinessObjects.AddOnType addonType, bool rientro, DbTransaction trans, string tipo)
        {
            // A fresh tick tags every row written by this call, so that posting and cleanup touch
            // only those rows.
            long tick = DateTime.Now.Ticks;
            bool res = true;
            // WriteMovmineZo(doc, ...) has no try of its own. Any exception, such as a missing
            // MINEZOMOV connection string, leaves this method before any posting, status update or
            // cleanup.
            List<int> listID = WriteMovmineZo(doc, rientro, tipo, tick);
            // With no rows, for example a receipt holding only advance or refund items, nothing is
            // posted and res stays true, so the status update still runs.
            if (listID.Count > 0)
            {
                // "CV" must match the ObjType with which WriteMovmineZo(doc, ...) wrote the rows,
                // because RegistramineZo filters by it.
                if (RegistramineZo(listID, "CV"))
                {
                }
                else
                {
                    // The failure becomes a validation error for the caller. The per-row details
                    // exist only in the log written by RegistramineZo.
                    this.ValidationErrors.Add(new ValidationError("STDCV01", " Errore sulla scrittura del conto visione/sospeso"));
                    res = false;
                }
            }
            if (res)
            {
                if (!rientro)
                {
                    // The caller's trans is passed only to these status updates. The stock posting
                    // above has already committed on its own connections, so rolling back trans
                    // later does not undo it.
                    this.aggiornaContoVisioneContabilizzato(1, doc.ID_SCONTRINO, trans);
                }
                else
                {
                    this.aggiornaContoVisioneChiuso(1, doc.DataDoc , doc.ID_SCONTRINO, doc.IDSCO, doc.ID_ANNULLATO, trans);
                }
            }

            // This removes every exchange row of this tick whether or not it was treated. A failed
            // transfer is therefore not left for the transfer pass in BeforeCreaConsegne to retry.
            deleteMovRegistrati(tick);

        }

        /// <summary>
        /// This writes one "TF" row per receipt line into MovimentiRetail, all tagged with the
        /// caller's tick and ObjType "CV", and returns the IDs touched. Advance and refund items
        /// are skipped. The rows are not posted here: the caller passes the IDs to
        /// RegistramineZo.
        /// </summary>
        public List<int> WriteMovmineZo(BelvaTro.BusinessLayer.Server.Documento doc, bool rientro, string tipo, long tick)
        {
            List<int> listID = new List<int>();

            string ItemCode, MagNeg, MagDest, Cd_valuta;
            decimal cambio, Prezzo;
            int indtag, Tg;
            // NumRiga is a line counter local to this call and starts at 1 for the first inserted
            // row.
            int NumRiga = 0;
            string Cd_MovR;
            bool bIsAcc;
            string idloc;


            SqlConnectionStringBuilder sas = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string sdfr = sas.InitialCatalog;
            // This reads only the application configuration, with no fallback to PELBEVO_Config. A
            // missing key throws before any row is written.
            string sConn = System.Configuration.ConfigurationManager.ConnectionStrings["MINEZOMOV" + sdfr].ConnectionString;
            Database db4sMov = new SqlDatabase(sConn);

            string sqlInsert = "";
            string sqlUpdate = "";

            BelvaTro.BusinessLayer.WareHouseExtBL whsBL = BelvaTro.Common.Business.BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            whsBL.SetDatabase(this.database);
            // The document's warehouse record supplies MagContoVis and MagSospesi, and on return
            // its own WhsCode.
            WarehouseExt whs = whsBL.GetWarehouseExt(doc.CodMag);
            // The command starts with placeholder text. The insert or update text is set before
            // each run, and no transaction is used, so every row commits as soon as it is written.
            using (DbCommand cmd4S = db4sMov.GetSqlStringCommand("*"))
            {
                db4sMov.AddInParameter(cmd4S, "Cd_MovR", DbType.String);
                db4sMov.AddInParameter(cmd4S, "Cd_MagNeg", DbType.String);
                db4sMov.AddInParameter(cmd4S, "Cd_MagDest", DbType.String);
                db4sMov.AddInParameter(cmd4S, "ObjType", DbType.String);
                db4sMov.AddInParameter(cmd4S, "NumDoc", DbType.String);
                db4sMov.AddInParameter(cmd4S, "NumRiga", DbType.String);
                db4sMov.AddInParameter(cmd4S, "DataDoc", DbType.DateTime);
                db4sMov.AddInParameter(cmd4S, "Id_BarCode", DbType.Int32);
                db4sMov.AddInParameter(cmd4S, "Cd_TipoDoc", DbType.String);
                db4sMov.AddInParameter(cmd4S, "Valuta", DbType.String);
                db4sMov.AddInParameter(cmd4S, "Cambio", DbType.Decimal);
                db4sMov.AddInParameter(cmd4S, "tick", DbType.Int64);
                db4sMov.AddInParameter(cmd4S, "NumOA", DbType.Int32);
                db4sMov.AddInParameter(cmd4S, "NRigaOA", DbType.Int32);
                db4sMov.AddInParameter(cmd4S, "FrazOA", DbType.Int32);
                db4sMov.AddInParameter(cmd4S, "Collo", DbType.Int32);
                db4sMov.AddInParameter(cmd4S, "Tg", DbType.Int32);
                db4sMov.AddInParameter(cmd4S, "ValTg", DbType.Decimal);
                db4sMov.AddInParameter(cmd4S, "ID", DbType.Int32);

                foreach (RigaVenditaExt riga in doc.Righe)
                {
                    ItemCode = "";
                    indtag = -1;
                    MagNeg = "";
                    MagDest = "";
                    Prezzo = 0;
                    cambio = 1;
                    int docentry;
                    // NumDoc for every row is the receipt's ID_LOCALE as text, not a SAP document
                    // number.
                    idloc = doc.ID_LOCALE.ToString();
                    Cd_valuta = "EUR";
                    Cd_MovR = "TF";
                    ItemCode = riga.ItemCode;
                    MagNeg = doc.CodMag;
                    // Controllo se è un articolo Acc Rimb
                    bIsAcc = this.IsItemAccRimb(ItemCode, doc.CodMag);
                    if (!bIsAcc)
                    {
                        // Going out, stock leaves the shop (or the consignment warehouse for
                        // articles with TipoArt "2") toward the visit ("C") or suspended
                        // warehouse. On return, the direction is reversed. Any tipo other than "C"
                        // is treated as suspended.
                        if (!rientro)
                        {
                            // Going out, the source is the shop warehouse, or for TipoArt "2"
                            // whatever GetMagazzino returns.
                            MagNeg = this.GetMagazzino(ItemCode, doc.CodMag);
                        }
                        else
                        {
                            if(tipo == "C")
                                MagNeg = whs.MagContoVis;
                            else
                                MagNeg = whs.MagSospesi;
                        }

                        if (!rientro)
                        {
                             if (tipo == "C")
                                MagDest = whs.MagContoVis;
                             else
                                MagDest = whs.MagSospesi;
                        }
                        else
                        {
                            // On return, the destination is computed from whs.WhsCode, the code
                            // stored on the warehouse record, rather than from doc.CodMag.
                            MagDest = this.GetMagazzino(ItemCode, whs.WhsCode);
                        }
                        indtag = riga.IndTag;
                        // Qta is cast to int, which drops any fraction.
                        Tg = (int)riga.Qta;
                        Prezzo = riga.InmPrice;

                        Cd_MovR = "TF";

                        // The direction comes from rientro alone, so the sign of the quantity is
                        // dropped. Example: a line of -2 is written as Tg = 2 from MagNeg to
                        // MagDest as chosen above.
                        Tg = Math.Abs(Tg);

                        // Determino se gia esiste la riga se non esiste nuova riga 
                        int nId = getMovExist(ItemCode, MagNeg, MagDest, Cd_MovR, db4sMov, tick);

                        if (nId > 0)
                        {
                            // The update adds to the stored quantity of that size and replaces its
                            // value with the current line's price. Example: two lines of one item
                            // in size 3, with quantities 1 and 2, leave Tg3 = 3 and ValTg3 at the
                            // second line's price. A line in another size fills that size's pair
                            // on the same row.
                            sqlUpdate = @"UPDATE [MovimentiRetail]
                                             SET [Tg" + indtag + "] = [Tg" + indtag + "] + @Tg, [ValTg" + indtag + "] = @ValTg      " +
                                             "WHERE ID = @ID ";
                            cmd4S.CommandText = sqlUpdate;
                            db4sMov.SetParameterValue(cmd4S, "Tg", Tg);
                            db4sMov.SetParameterValue(cmd4S, "ValTg", Prezzo);
                            db4sMov.SetParameterValue(cmd4S, "ID", nId);

                            db4sMov.ExecuteNonQuery(cmd4S);

                            // A merged row's ID is added only once, so RegistramineZo sees each
                            // row a single time.
                            if (!listID.Contains(nId))
                            {
                                listID.Add(nId);
                            }
                        }
                        else
                        {
                            // NumRiga counts only inserted rows, so merged lines do not consume a
                            // number.
                            NumRiga++;
                            sqlInsert = @"INSERT INTO [MovimentiRetail]
                                               ([Cd_MovR],[Cd_MagNeg],[Cd_MagDest],[ObjType],[NumDoc],[NumRiga],[DataDoc],[Id_BarCode] ,[Cd_TipoDoc],[Valuta],[Cambio], [Tick]
                                                ,[NumOA],[NRigaOA],[FrazOA],[Collo]                                                 
                                                ,[Tg1],[ValTg1],[Tg2],[ValTg2],[Tg3],[ValTg3],[Tg4],[ValTg4],[Tg5],[ValTg5],[Tg6],[ValTg6],[Tg7],[ValTg7],[Tg8],[ValTg8],[Tg9],[ValTg9]
                                               ,[Tg10],[ValTg10],[Tg11],[ValTg11],[Tg12],[ValTg12],[Tg13],[ValTg13],[Tg14],[ValTg14],[Tg15],[ValTg15]
                                               ,[Tg16],[ValTg16],[Tg17],[ValTg17],[Tg18],[ValTg18],[Tg19],[ValTg19],[Tg20],[ValTg20],[Tg21],[ValTg21]
                                               ,[Tg22],[ValTg22],[Tg23],[ValTg23],[Tg24],[ValTg24],[Tg25],[ValTg25],[Tg26],[ValTg26],[Tg27],[ValTg27],[Tg28],[ValTg28],[Tg29],[ValTg29],[Tg30] ,[ValTg30]                                                           
                                               )
                                             VALUES
                                               (@Cd_MovR, @Cd_MagNeg, @Cd_MagDest, @ObjType, @NumDoc, @NumRiga, @DataDoc, @Id_BarCode, @Cd_TipoDoc, @Valuta, @Cambio, @tick, @NumOA, @NRigaOA, @FrazOA, @Collo
                                              ";
                            for (int i = 1; i <= 30; i++)
                            {
                                if (i == indtag)
                                {
                                    sqlInsert += " ,@Tg ";
                                    sqlInsert += " ,@ValTg ";
                                }
                                else
                                {
                                    sqlInsert += " ,0 ,0 ";
                                }
                            }
                            // SCOPE_IDENTITY returns the ID of the row just inserted, which is
                            // added to the list given to RegistramineZo.
                            sqlInsert += " ) SELECT SCOPE_IDENTITY() AS IDmov ";

                            cmd4S.CommandText = sqlInsert;
                            db4sMov.SetParameterValue(cmd4S, "Cd_MovR", Cd_MovR);
                            db4sMov.SetParameterValue(cmd4S, "Cd_MagNeg", MagNeg);
                            db4sMov.SetParameterValue(cmd4S, "Cd_MagDest", MagDest);
                            // ObjType 'CV' is what StockTransferDaCV passes to RegistramineZo and
                            // what the tick-based getMovExist looks for.
                            db4sMov.SetParameterValue(cmd4S, "ObjType", "CV");
                            db4sMov.SetParameterValue(cmd4S, "NumDoc", idloc);
                            db4sMov.SetParameterValue(cmd4S, "NumRiga", NumRiga.ToString());
                            db4sMov.SetParameterValue(cmd4S, "DataDoc", doc.DataDoc);
                            db4sMov.SetParameterValue(cmd4S, "Id_BarCode", int.Parse(ItemCode));
                            db4sMov.SetParameterValue(cmd4S, "Cd_TipoDoc", Cd_MovR);
                            db4sMov.SetParameterValue(cmd4S, "Valuta", Cd_valuta);
                            db4sMov.SetParameterValue(cmd4S, "Cambio", cambio);
                            db4sMov.SetParameterValue(cmd4S, "tick", tick);
                            db4sMov.SetParameterValue(cmd4S, "NumOA", 0);
                            db4sMov.SetParameterValue(cmd4S, "NRigaOA", 0);
                            db4sMov.SetParameterValue(cmd4S, "FrazOA", 0);
                            db4sMov.SetParameterValue(cmd4S, "Collo", 0);
                            db4sMov.SetParameterValue(cmd4S, "Tg", Tg);
                            db4sMov.SetParameterValue(cmd4S, "ValTg", Prezzo);
                            // The scalar is the new identity. A null result would throw on
                            // ToString and stop the remaining lines, leaving the rows inserted so
                            // far in place.
                            docentry = int.Parse(db4sMov.ExecuteScalar(cmd4S).ToString());

                            // Only positive identities are added to the list passed to
                            // RegistramineZo.
                            if (docentry > 0)
                            {
                                listID.Add(docentry);
                            }

                        }
                    }
                }
            }
            return listID;
        }

        /// <summary>
        /// This posts exchange rows chosen by ID, used for stock transfers and for
        /// consignment-visit or suspended movements. The IDs are written straight into an IN list.
        /// Example: 12, 15 gives "ID in ( 12, 15)". Both callers shown call this only when the list
        /// is not empty, since an empty list would produce "in ( )".
        /// </summary>
        public bool RegistramineZo(List<int> listID, string ObjType)
        {
            // bRetVal starts false and becomes true only after a clean commit. An exception
            // anywhere in the posting leaves it false.
            bool bRetVal = false;
            int nRetVal = -999;
            Dictionary<int, int> Tg = new Dictionary<int, int>();
            Dictionary<int, int> tgMancanti = new Dictionary<int, int>();
            bool err = false;
            long tick = DateTime.Now.Ticks;
            var bis = BelvaTro.Common.Business.BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
            bis.SetDatabase(this.database);
            SqlConnectionStringBuilder sas = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string sdfr = sas.InitialCatalog;
            string sConn = "", sConnMov = "";
            // ConfigurationManager throws a NullReferenceException when the named connection
            // string is absent, so the lookup falls back to the PELBEVO_Config table. One missing key
            // sends both lookups to the fallback.
            try
            {
                sConn = ConfigurationManager.ConnectionStrings["MINEZO" + sdfr].ConnectionString;
                sConnMov = ConfigurationManager.ConnectionStrings["MINEZOMOV" + sdfr].ConnectionString;

            }
            catch (Exception)
            {
                sConn = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZO" + sdfr);
                sConnMov = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + sdfr);
            }
            Database db4s = new SqlDatabase(sConn);
            Database db4sH = new SqlDatabase(sConn);
            Database db4sMov = new SqlDatabase(sConnMov);

            List<ErroremineZo> listError = new List<ErroremineZo>();
            ErroremineZo error;
            string strid = "";
            // The IDs are joined with ", " in list order.
            for (int i = 0; i < listID.Count; i++)
            {
                if (i == 0)
                    strid += listID[i].ToString();
                else
                    strid += ", " + listID[i].ToString();
            }

            // The object type still filters the rows. IDs whose rows carry another ObjType, or are
            // already treated, are skipped silently.
            string sqlQuery = (@"SELECT * FROM MovimentiRetail with (nolock) WHERE ID in ( " + strid + @") and ObjType = @objtype and isnull(Trattato,'N') = 'N' Order by  Cd_MovR, NumRiga ");
            string sqlUpdate = (@"UPDATE MovimentiRetail SET Trattato = 'Y' WHERE ID = @ID ");
            // The procedure call is the same as in the single-document RegistramineZo, but here no
            // shortfall retry follows a -104.
            string sql4S = @"Declare @result int; EXECUTE @result = [dbo].[sp4s_MovMagCF_Retail] 0, 0, @Cd_MovR, @cd_magNeg, @cd_magDest, @id_barcode 
                                      ,@Tg1  ,@Tg2  ,@Tg3  ,@Tg4 ,@Tg5  ,@Tg6  ,@Tg7  ,@Tg8  ,@Tg9  ,@Tg10  ,@Tg11
                                      ,@Tg12  ,@Tg13  ,@Tg14  ,@Tg15  ,@Tg16  ,@Tg17  ,@Tg18  ,@Tg19  ,@Tg20  ,@Tg21
                                      ,@Tg22  ,@Tg23  ,@Tg24  ,@Tg25  ,@Tg26  ,@Tg27  ,@Tg28  ,@Tg29  ,@Tg30 
                                      ,@cd_valuta, @cambio
                                      ,@ValTg1  ,@ValTg2  ,@ValTg3  ,@ValTg4  ,@ValTg5  ,@ValTg6  ,@ValTg7  ,@ValTg8
                                      ,@ValTg9  ,@ValTg10  ,@ValTg11  ,@ValTg12  ,@ValTg13  ,@ValTg14  ,@ValTg15
                                      ,@ValTg16  ,@ValTg17  ,@ValTg18  ,@ValTg19  ,@ValTg20  ,@ValTg21  ,@ValTg22
                                      ,@ValTg23  ,@ValTg24  ,@ValTg25  ,@ValTg26  ,@ValTg27  ,@ValTg28  ,@ValTg29  ,@ValTg30
                                      ,@Nota  ,@cd_TipDoc  ,@NumDoc  ,@RifRiga  ,@DataDoc  ,@DataMov, @NumOA, @NRigaOA, @FrazOA, @Collo; SELECT @result as Result";

            string sqlDeleteLog = @"DELETE FROM Log_RetailFashion Where cd_TipDoc = @cd_TipDoc and NumDoc = @NumDoc and DataDoc = @DataDoc and Cd_MagNeg = @cd_magNeg and Cd_MagDest = @cd_magDest	";

            DbConnection ConnTran = null;
            DbTransaction trans = null;

            ConnTran = db4sMov.CreateConnection() as DbConnection;
            ConnTran.Open();

            // trans is begun before the log cleanup, which does not use it.
            trans = ConnTran.BeginTransaction();

            try
            {
                using (DbCommand cmdD = db4sH.GetSqlStringCommand(sqlDeleteLog))
                {
                    db4sH.AddInParameter(cmdD, "cd_TipDoc", DbType.String);
                    db4sH.AddInParameter(cmdD, "NumDoc", DbType.String);
                    db4sH.AddInParameter(cmdD, "DataDoc", DbType.DateTime);
                    db4sH.AddInParameter(cmdD, "cd_magNeg", DbType.String);
                    db4sH.AddInParameter(cmdD, "cd_magDest", DbType.String);

                    using (DbCommand cmd = db4sMov.GetSqlStringCommand(sqlQuery))
                    {
                        // The log cleanup reads the same ID list without a time limit.
                        cmd.CommandTimeout = 0;
                        db4sMov.AddInParameter(cmd, "objtype", DbType.String, ObjType);

                        using (IDataReader dr = db4sMov.ExecuteReader(cmd))
                        {
                            while (dr.Read())
                            {
                                db4sH.SetParameterValue(cmdD, "cd_TipDoc", DataUtils.ReadString(dr["Cd_MovR"], true));
                                db4sH.SetParameterValue(cmdD, "NumDoc", DataUtils.ReadString(dr["NumDoc"], true));
                                db4sH.SetParameterValue(cmdD, "DataDoc", DataUtils.ReadDateTime(dr["DataDoc"]));
                                db4sH.SetParameterValue(cmdD, "cd_magNeg", DataUtils.ReadString(dr["Cd_MagNeg"], true));
                                db4sH.SetParameterValue(cmdD, "cd_magDest", DataUtils.ReadString(dr["Cd_MagDest"], true));

                                db4sH.ExecuteNonQuery(cmdD);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da CancellaLogmineZo: " + exc.Message.ToString());

            }

            using (DbConnection conn4s = db4s.CreateConnection() as DbConnection)
            {
                conn4s.Open();

                using (DbTransaction trans4s = conn4s.BeginTransaction())
                {
                    try
                    {
                        // Agg MM
                        using (DbCommand cmdUp = ConnTran.CreateCommand())
                        {
                            // The flag updates share trans and are bounded to 60 seconds each.
                            cmdUp.CommandTimeout = 60;
                            cmdUp.CommandText = sqlUpdate;
                            db4sMov.AddInParameter(cmdUp, "ID", DbType.Int32);
                            using (DbCommand cmd = db4sMov.GetSqlStringCommand(sqlQuery))
                            {
                                cmd.CommandTimeout = 60;
                                db4sMov.AddInParameter(cmd, "objtype", DbType.String, ObjType);

                                using (DbCommand cmdh = conn4s.CreateCommand())
                                {
                                    cmdh.CommandTimeout = 60;
                                    cmdh.CommandText = sql4S;

                                    db4s.AddInParameter(cmdh, "Cd_MovR", DbType.String);
                                    db4s.AddInParameter(cmdh, "cd_magNeg", DbType.String);
                                    db4s.AddInParameter(cmdh, "cd_magDest", DbType.String);
                                    db4s.AddInParameter(cmdh, "id_barcode", DbType.Int32);
                                    for (int i = 1; i <= 30; i++)
                                    {
                                        db4s.AddInParameter(cmdh, "Tg" + i.ToString(), DbType.Int32);
                                        db4s.AddInParameter(cmdh, "ValTg" + i.ToString(), DbType.Decimal);
                                    }
                                    db4s.AddInParameter(cmdh, "cd_valuta", DbType.String);
                                    db4s.AddInParameter(cmdh, "cambio", DbType.Decimal);
                                    db4s.AddInParameter(cmdh, "Nota", DbType.String);
                                    db4s.AddInParameter(cmdh, "cd_TipDoc", DbType.String);
                                    db4s.AddInParameter(cmdh, "NumDoc", DbType.String);
                                    db4s.AddInParameter(cmdh, "RifRiga", DbType.String);
                                    db4s.AddInParameter(cmdh, "DataDoc", DbType.DateTime);
                                    db4s.AddInParameter(cmdh, "DataMov", DbType.DateTime);
                                    db4s.AddInParameter(cmdh, "NumOA", DbType.Int32);
                                    db4s.AddInParameter(cmdh, "NRigaOA", DbType.Int32);
                                    db4s.AddInParameter(cmdh, "FrazOA", DbType.Int32);
                                    db4s.AddInParameter(cmdh, "Collo", DbType.Int32);

                                    // The rows are read on db4sMov's own connection with NOLOCK,
                                    // so the Trattato updates inside trans do not block this
                                    // reader.
                                    using (IDataReader dr = db4sMov.ExecuteReader(cmd))
                                    {
                                        while (dr.Read())
                                        {
                                            cmdh.CommandText = sql4S;
                                            nRetVal = -999;
                                            Tg = new Dictionary<int, int>();
                                            tgMancanti = new Dictionary<int, int>();
                                            error = new ErroremineZo();

                                            db4s.SetParameterValue(cmdh, "Cd_MovR", DataUtils.ReadString(dr["Cd_MovR"], true));
                                            db4s.SetParameterValue(cmdh, "cd_magNeg", DataUtils.ReadString(dr["Cd_MagNeg"], true));
                                            error.cd_magNeg = DataUtils.ReadString(dr["Cd_MagNeg"], true);
                                            db4s.SetParameterValue(cmdh, "cd_magDest", DataUtils.ReadString(dr["Cd_MagDest"], true));
                                            error.cd_magDest = DataUtils.ReadString(dr["Cd_MagDest"], true);
                                            db4s.SetParameterValue(cmdh, "id_barcode", DataUtils.ReadInt32(dr["Id_BarCode"]));
                                            error.id_barcode = DataUtils.ReadInt32(dr["Id_BarCode"]);
                                            for (int i = 1; i <= 30; i++)
                                            {
                                                db4s.SetParameterValue(cmdh, "Tg" + i.ToString(), DataUtils.ReadInt32(dr["Tg" + i.ToString()]));
                                                error.Tg[i - 1] = DataUtils.ReadInt32(dr["Tg" + i.ToString()]);
                                                db4s.SetParameterValue(cmdh, "ValTg" + i.ToString(), DataUtils.ReadDecimal(dr["ValTg" + i.ToString()]));
                                                if (DataUtils.ReadInt32(dr["Tg" + i.ToString()]) > 0)
                                                {
                                                    Tg.Add(i, DataUtils.ReadInt32(dr["Tg" + i.ToString()]));
                                                }
                                            }
                                            db4s.SetParameterValue(cmdh, "cd_valuta", DataUtils.ReadString(dr["Valuta"], true));
                                            db4s.SetParameterValue(cmdh, "cambio", DataUtils.ReadDecimal(dr["Cambio"]));
                                            // For these movements the note sent to the procedure
                                            // is the shop warehouse code.
                                            db4s.SetParameterValue(cmdh, "Nota", DataUtils.ReadString(dr["Cd_MagNeg"], true));
                                            error.Note = DataUtils.ReadString(dr["Cd_MagNeg"], true);
                                            // cd_TipDoc is the movement code, which is "TF" for
                                            // rows written by WriteMovmineZo(doc, ...).
                                            db4s.SetParameterValue(cmdh, "cd_TipDoc", DataUtils.ReadString(dr["Cd_MovR"], true));
                                            error.cd_TipDoc = DataUtils.ReadString(dr["Cd_MovR"], true);
                                            db4s.SetParameterValue(cmdh, "NumDoc", DataUtils.ReadString(dr["NumDoc"], true));
                                            error.NumDoc = DataUtils.ReadString(dr["NumDoc"], true);
                                            db4s.SetParameterValue(cmdh, "RifRiga", DataUtils.ReadString(dr["NumRiga"], true));
                                            error.RifRiga = DataUtils.ReadString(dr["NumRiga"], true);
                                            db4s.SetParameterValue(cmdh, "DataDoc", DataUtils.ReadDateTime(dr["DataDoc"]));
                                            error.DataDoc = DataUtils.ReadDateTime(dr["DataDoc"]);
                                            db4s.SetParameterValue(cmdh, "DataMov", DataUtils.ReadDateTime(dr["DataDoc"]));
                                            db4s.SetParameterValue(cmdh, "NumOA", DataUtils.ReadInt32(dr["NumOA"]));
                                            db4s.SetParameterValue(cmdh, "NRigaOA", DataUtils.ReadInt32(dr["NRigaOA"]));
                                            db4s.SetParameterValue(cmdh, "FrazOA", DataUtils.ReadInt32(dr["FrazOA"]));
                                            db4s.SetParameterValue(cmdh, "Collo", DataUtils.ReadInt32(dr["Collo"]));

                                            // A failed call sets err but the loop continues, so
                                            // every failing row is collected before the rollback.
                                            using (IDataReader drRet = db4s.ExecuteReader(cmdh, trans4s))
                                            {
                                                if (drRet.Read())
                                                {
                                                    nRetVal = int.Parse(drRet["Result"].ToString());
                                                }
                                            }

                                            // A failure is logged, not shown to the user. The
                                            // return value false is what surfaces it:
                                            // StockTransferDaCV turns it into a validation error.
                                            if (nRetVal < 0)
                                            {
                                                err = true;
                                                error.ReturnValue = nRetVal.ToString();
                                                error.ErrorMessage = GetErrore(nRetVal);
                                                listError.Add(error);
                                                BelvaTro.Common.Logging.Logger.Log("Errore conto visione/sospeso " + DataUtils.ReadString(dr["NumDoc"], true) + " " + DataUtils.ReadString(dr["NumRiga"], true) + ": " + GetErrore(nRetVal));
                                            }
                                            else
                                            {
                                                // The row is flagged within trans and stays flagged
                                                // only if no other row in the list failed.
                                                db4sMov.SetParameterValue(cmdUp, "ID", DataUtils.ReadInt32(dr["ID"]));
                                                db4sMov.ExecuteNonQuery(cmdUp, trans);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (!err)
                        {
                            // The result is set before the commits. If a commit throws, the catch
                            // sets it back to false.
                            bRetVal = true;
                            trans4s.Commit();
                            trans.Commit();
                        }
                        else
                        {
                            bRetVal = false;
                            trans4s.Rollback();
                            trans.Rollback();
                        }
                    }
                    catch (Exception exc)
                    {
                        bRetVal = false;
                        try
                        {
                            trans4s.Rollback();
                        }
                        catch (Exception exc1)
                        {
                            BelvaTro.Common.Logging.Logger.Log("Eccezione generata da RollBack2 RegistramineZo: " + exc1.Message.ToString());
                            BelvaTro.Common.Logging.Logger.Error(exc1);
                        }
                        try
                        {
                            trans.Rollback();
                        }
                        catch (Exception exc1)
                        {
                            BelvaTro.Common.Logging.Logger.Log("Eccezione generata da RollBack3 RegistramineZo: " + exc1.Message.ToString());
                            BelvaTro.Common.Logging.Logger.Error(exc1);
                        }
                        // _scrivi is checked for null because this overload is also reached from
                        // StockTransferDaCV.
                        if (this._scrivi != null)
                        {
                            _scrivi("Errore scrittura su mineZo: " + exc.Message, true);
                        }
                        BelvaTro.Common.Logging.Logger.Log("Eccezione generata da RegistramineZo: " + exc.Message.ToString());
                    }
                    finally
                    {
                        conn4s.Close();
                        conn4s.Dispose();
                        ConnTran.Close();
                        ConnTran.Dispose();
                    }
                }
            }

            // Errors are logged after both transactions have ended, on a separate connection, so
            // they persist although the movements were rolled back.
            try
            {
                string sqlError = @"exec [dbo].[sp4s_LogRetailFaschionDetail] @cd_TipDoc, @NumDoc, @RifRiga, @DataDoc, @ReturnValue , @ErrorMessage, @Note, @id_barcode, @Tg1, @Tg2, @Tg3, @Tg4, @Tg5, @Tg6, @Tg7, @Tg8, @Tg9, @Tg10, @Tg11, @Tg12, @Tg13, @Tg14, @Tg15, @Tg16, @Tg17, @Tg18, @Tg19, @Tg20, @Tg21, @Tg22, @Tg23, @Tg24, @Tg25, @Tg26, @Tg27, @Tg28, @Tg29, @Tg30, @cd_magNeg, @cd_magDest	";

                using (DbCommand cmd = db4sH.GetSqlStringCommand(sqlError))
                {
                    // Each log call gets its own 60-second limit.
                    cmd.CommandTimeout = 60;
                    db4sH.AddInParameter(cmd, "cd_TipDoc", DbType.String);
                    db4sH.AddInParameter(cmd, "NumDoc", DbType.String);
                    db4sH.AddInParameter(cmd, "RifRiga", DbType.String);
                    db4sH.AddInParameter(cmd, "DataDoc", DbType.DateTime);
                    db4sH.AddInParameter(cmd, "ReturnValue", DbType.String);
                    db4sH.AddInParameter(cmd, "ErrorMessage", DbType.String);
                    db4sH.AddInParameter(cmd, "Note", DbType.String);
                    db4sH.AddInParameter(cmd, "id_barcode", DbType.Int32);
                    for (int i = 1; i <= 30; i++)
                    {
                        db4sH.AddInParameter(cmd, "tg" + i.ToString(), DbType.Int32);
                    }
                    db4sH.AddInParameter(cmd, "cd_magNeg", DbType.String);
                    db4sH.AddInParameter(cmd, "cd_magDest", DbType.String);

                    foreach (ErroremineZo er in listError)
                    {
                        db4sH.SetParameterValue(cmd, "cd_TipDoc", er.cd_TipDoc);
                        db4sH.SetParameterValue(cmd, "NumDoc", er.NumDoc);
                        db4sH.SetParameterValue(cmd, "RifRiga", er.RifRiga);
                        db4sH.SetParameterValue(cmd, "DataDoc", er.DataDoc);
                        db4sH.SetParameterValue(cmd, "ReturnValue", er.ReturnValue);
                        db4sH.SetParameterValue(cmd, "ErrorMessage", er.ErrorMessage);
                        db4sH.SetParameterValue(cmd, "Note", er.Note);
                        db4sH.SetParameterValue(cmd, "id_barcode", er.id_barcode);
                        for (int i = 1; i <= 30; i++)
                        {
                            db4sH.SetParameterValue(cmd, "tg" + i.ToString(), er.Tg[i - 1]);
                        }
                        db4sH.SetParameterValue(cmd, "cd_magNeg", er.cd_magNeg);
                        db4sH.SetParameterValue(cmd, "cd_magDest", er.cd_magDest);

                        db4sH.ExecuteNonQuery(cmd);
                    }

                }
            }
            catch (Exception exc)
            {
                if (this._scrivi != null)
                {
                    _scrivi("Errore scrittura Log su mineZo: " + exc.Message, true);
                }

                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da RegistramineZo: " + exc.Message.ToString());
            }

            return bRetVal;
        }

        /// <summary>
        /// This turns the return codes of sp4s_MovMagCF_Retail into messages. Codes -101 to -111
        /// and -201 to -211 carry the same texts. Any code not listed, including 0, gives "Errore
        /// non definito".
        /// </summary>
        public string GetErrore(int codeError)
        {
            string sError = "";
            // The callers here pass only negative results. A code that is not listed falls through
            // to the default text.
            switch (codeError)
            {
                case -1:
                    sError = "Tipo Movimento Retail non esiste";
                    break;
                case -2:
                    sError = "Il Magazzino del Negozio non esiste o non è stato compilato";
                    break;
                case -3:
                    sError = "Il Magazzino Destinazione non esiste o non è stato compilato";
                    break;
                case -4:
                    sError = "E' stata specificata una destinazione per il tipo movimento, ma nel tipo movimento non è specificata la causale";
                    break;
                case -5:
                    sError = "BarcodeCapo Inesistente";
                    break;
                case -6:
                    sError = "Specificate delle taglie fuori scala taglie";
                    break;
                case -7:
                    sError = "Deve essere specificata la valuta ed il cambio";
                    break;
                case -8:
                    sError = "Il codice Valuta Specificato non esiste";
                    break;
                case -9:
                    sError = "Specificate delle taglie per cui non è stato specificato il prezzo";
                    break;
                case -10:
                    sError = "Riferimento Documento Obbligatori (tipo, numero, riga)";
                    break;
                case -11:
                    sError = "Data Documento Obbligatoria";
                    break;
                case -12:
                    sError = "Data Movimento Obbligatoria";
                    break;
                case -13:
                    sError = "Impossibile stabilire magazzino per contro movimento";
                    break;
                case -101:
                    sError = "Barcode Specificato Inesistente";
                    break;
                case -102:
                    sError = "Magazzino Inesistente";
                    break;
                case -103:
                    sError = "Causale Inesistente";
                    break;
                case -104:
                    sError = "Giacenza Insufficente per scaricare";
                    break;
                case -105:
                    sError = "Errore inserendo la MagCapMov";
                    break;
                case -106:
                    sError = "Errore inserendo la MagCap per il carico";
                    break;
                case -107:
                    sError = "Errore aggiornando la MagCap per lo scarico";
                    break;
                case -110:
                    sError = "Errore Ci sono taglie con segno negativo oppure il totlalecapi è inferiore od uguale a zero";
                    break;
                case -111:
                    sError = "Segno dell''operazione incongruente con segno della causale ";
                    break;
                case -201:
                    sError = "Barcode Specificato Inesistente";
                    break;
                case -202:
                    sError = "Magazzino Inesistente";
                    break;
                case -203:
                    sError = "Causale Inesistente";
                    break;
                case -204:
                    sError = "Giacenza Insufficente per scaricare";
                    break;
                case -205:
                    sError = "Errore inserendo la MagCapMov";
                    break;
                case -206:
                    sError = "Errore inserendo la MagCap per il carico";
                    break;
                case -207:
                    sError = "Errore aggiornando la MagCap per lo scarico";
                    break;
                case -210:
                    sError = "Errore Ci sono taglie con segno negativo oppure il totlalecapi è inferiore od uguale a zero";
                    break;
                case -211:
                    sError = "Segno dell''operazione incongruente con segno della causale";
                    break;
                default:
                    sError = "Errore non definito";
                    break;
            }
            return sError;
        }
        #endregion

    }
}
