/*
 * Applies SQL scripts to a database through an Enterprise Library Database, reporting error text
 * through the Messaggio event and outcomes through the Stato event. CheckStructureTable is the
 * entry point: it looks for a CREATE keyword in the script and sends view, type, function,
 * procedure and trigger scripts to the matching private Create method, which turns CREATE into
 * ALTER when the object exists (types are dropped and recreated instead). Any other script is
 * treated as a table script: it runs directly if the table is missing. Otherwise it runs under a
 * staging name inside one transaction, the column schemas of both tables are compared, and the
 * original table is altered to match. Around the column changes, referencing foreign keys and
 * indexes are dropped and restored as they were, while the primary key and default constraints are
 * rebuilt from the staging table, which is dropped before commit.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BelvaTro.Common;
using BelvaTro.Common.EventHandlers;
using BelvaTro.Common.Logging;

namespace BelvaTro.Common.Data
{
    /// <summary>
    /// Holds one Database and turns each failure into an event instead of an exception, so callers
    /// must subscribe to Messaggio and Stato to learn what went wrong.
    /// </summary>
    public class InitDB
    {
        /// <summary>
        /// Every command outside the table transaction goes through this Database.
        /// CheckStructureTable also casts the connection it creates to SqlConnection, so it must be
        /// a SQL Server database.
        /// </summary>
        public Database AppDatabase;

        /// <summary>
        /// Raised with the exception message whenever a single statement fails; the failing method
        /// then returns false or simply returns.
        /// </summary>
        public event MessaggioEventHandler Messaggio;

        /// <summary>
        /// Copies nothing and checks only for no subscribers, so with no handler attached the error
        /// text is discarded.
        /// </summary>
        protected virtual void OnMessaggioRitorno(MessaggioEventArgs e)
        {
            if (Messaggio != null)
                Messaggio(this, e);
        }
        /// <summary>
        /// Raised by the table path of CheckStructureTable with a message, a success flag and, on
        /// failure, the exception.
        /// </summary>
        public event StateEventHandler Stato;

        /// <summary>
        /// Same pattern as OnMessaggioRitorno: with no subscriber the state is dropped silently.
        /// </summary>
        protected virtual void OnStato(StateEventArgs e)
        {
            if (Stato != null)
                Stato(this, e);
        }
        /// <summary>
        /// Stores the database only; no connection is opened until a method runs a command.
        /// </summary>
        public InitDB(Database db)
        {
            AppDatabase = db;

        }

        /// <summary>
        /// Returns true only when the script executed without throwing. Any error, including a
        /// syntax error in the script, is reported through Messaggio and gives false.
        /// </summary>
        private bool CreateView(string nomeVista, string script)
        {
            bool ris = false;
            try
            {
                // tolgo il create se la vista esiste, viene modificata
                if (DataUtils.ViewExists(AppDatabase, nomeVista))
                {
                    // For example "create view dbo.V as select ..." becomes "ALTER VIEW dbo.V as
                    // select ..." when the view is already there, so the same script works for
                    // both a fresh and an existing database.
                    script = StringUtils.ReplaceCaseInsensitive(script, "CREATE VIEW", "ALTER VIEW");
                }

                // Runs as one text batch outside any transaction, so a partial failure is not
                // rolled back.
                AppDatabase.ExecuteNonQuery(CommandType.Text, script);
                ris = true;
            }
            catch (Exception exc)
            {
                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                OnMessaggioRitorno(mea);
            }
            return ris;
        }

        /// <summary>
        /// Types have no CREATE-to-ALTER rewrite here; the existing type is dropped first and the
        /// script then recreates it.
        /// </summary>
        private bool CreateType(string nomeType, string script)
        {
            bool ris = false;
            try
            {
                // DropType catches its own errors, so when the type does not exist (or is still in
                // use) the error goes to Messaggio and the CREATE still runs, which then fails if
                // the old type survived.
                DropType(nomeType);


                AppDatabase.ExecuteNonQuery(CommandType.Text, script);
                ris = true;
            }
            catch (Exception exc)
            {
                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                OnMessaggioRitorno(mea);
            }
            return ris;
        }

        /// <summary>
        /// The name is appended as is, so it must already be a valid, quoted-if-needed SQL
        /// identifier.
        /// </summary>
        public void DropView(string viewName)
        {
            try
            {
                AppDatabase.ExecuteNonQuery(CommandType.Text, "DROP VIEW " + viewName);
            }
            catch (Exception exc)
            {
                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                OnMessaggioRitorno(mea);
            }
        }

        /// <summary>
        /// Errors such as a missing type are not rethrown; they only raise Messaggio.
        /// </summary>
        public void DropType(string typeName)
        {
            try
            {
                AppDatabase.ExecuteNonQuery(CommandType.Text, "DROP TYPE " + typeName);
            }
            catch (Exception exc)
            {
                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                OnMessaggioRitorno(mea);
            }
        }

        /// <summary>
        /// Same flow as CreateView: existence check, CREATE FUNCTION rewritten to ALTER FUNCTION,
        /// one execution, false plus a Messaggio on any error.
        /// </summary>
        private bool CreateFunction(string nomeFunction, string script)
        {
            bool ris = false;
            try
            {
                // tolgo il create se la funzione esiste, viene modificata
                if (DataUtils.FunctionExists(AppDatabase, nomeFunction))
                {
                    script = StringUtils.ReplaceCaseInsensitive(script, "CREATE FUNCTION", "ALTER FUNCTION");
                }

                AppDatabase.ExecuteNonQuery(CommandType.Text, script);
                ris = true;
            }
            catch (Exception exc)
            {
                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                OnMessaggioRitorno(mea);
            }
            return ris;
        }

        /// <summary>
        /// Despite the parameter name, the value is used as a function name in DROP FUNCTION.
        /// </summary>
        public void DropFunction(string viewName)
        {
            try
            {
                AppDatabase.ExecuteNonQuery(CommandType.Text, "DROP FUNCTION " + viewName);
            }
            catch (Exception exc)
            {
                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                OnMessaggioRitorno(mea);
            }
        }

        /// <summary>
        /// Same flow as CreateView, using the trigger existence check and rewriting CREATE TRIGGER
        /// to ALTER TRIGGER.
        /// </summary>
        private bool CreateTrigger(string nomeTrigger, string script)
        {
            bool ris = false;
            try
            {
                // tolgo il create se il trigger esiste, viene modificato
                if (DataUtils.TriggerExists(AppDatabase, nomeTrigger))
                {
                    script = StringUtils.ReplaceCaseInsensitive(script, "CREATE TRIGGER", "ALTER TRIGGER");
                }

                AppDatabase.ExecuteNonQuery(CommandType.Text, script);
                ris = true;
            }
            catch (Exception exc)
            {
                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                OnMessaggioRitorno(mea);
            }
            return ris;
        }

        /// <summary>
        /// The parameter is used as a trigger name in DROP TRIGGER; errors only raise Messaggio.
        /// </summary>
        public void DropTrigger(string viewName)
        {
            try
            {
                AppDatabase.ExecuteNonQuery(CommandType.Text, "DROP TRIGGER " + viewName);
            }
            catch (Exception exc)
            {
                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                OnMessaggioRitorno(mea);
            }
        }

        /// <summary>
        /// Same flow as CreateView, using the procedure existence check and rewriting CREATE
        /// PROCEDURE to ALTER PROCEDURE.
        /// </summary>
        private bool CreateStoredProcedure(string nomeProcedure, string script)
        {
            bool ris = false;
            try
            {
                // tolgo il create se la procedura esiste, viene modificata
                if (DataUtils.ProcedureExists(AppDatabase, nomeProcedure))
                {
                    script = StringUtils.ReplaceCaseInsensitive(script, "CREATE PROCEDURE", "ALTER PROCEDURE");
                }

                AppDatabase.ExecuteNonQuery(CommandType.Text, script);
                ris = true;
            }
            catch (Exception exc)
            {
                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                OnMessaggioRitorno(mea);
            }
            return ris;
        }

        /// <summary>
        /// The parameter is used as a procedure name in DROP PROCEDURE; errors only raise
        /// Messaggio.
        /// </summary>
        public void DropStoredProcedure(string viewName)
        {
            try
            {
                AppDatabase.ExecuteNonQuery(CommandType.Text, "DROP PROCEDURE " + viewName);
            }
            catch (Exception exc)
            {
                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                OnMessaggioRitorno(mea);
            }
        }

        /// <summary>
        /// Runs any text batch outside a transaction; failure raises Messaggio and nothing is
        /// returned to the caller.
        /// </summary>
        public void ExecuteQuery(string qry)
        {
            try
            {
                AppDatabase.ExecuteNonQuery(CommandType.Text, qry);
            }
            catch (Exception exc)
            {
                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                OnMessaggioRitorno(mea);
            }
        }

        /// <summary>
        /// Convenience overload: the object is never treated as a SAP table, and overwriting is off
        /// unless requested.
        /// </summary>
        public bool CheckStructureTable(string nometabella, string Script, bool Sovrascrivi = false)
        {
            return CheckStructureTable(nometabella, Script, false, Sovrascrivi);
        }

        /// <summary>
        /// Routes the script by the first CREATE keyword it contains, checked in the order view,
        /// type, function, procedure, trigger. A script containing none of them is handled as a
        /// table definition. For programmable objects, with Sovrascrivi false an existing object is
        /// left untouched and true is returned.
        /// </summary>
        public bool CheckStructureTable(string nometabella, string Script, bool IsSapTable, bool Sovrascrivi)
        {
            // The connection is created here but opened only on the table path; the finally block
            // closes and disposes it on every path, including the early returns.
            SqlConnection sqlConn = (SqlConnection)AppDatabase.CreateConnection();
            // Only the returns from the programmable-object branches change the result; the table
            // path leaves it unchanged and reports through Stato instead.
            bool ris = true;
            //applicazione di una nuova struttura a una tabella esistente

            try
            {
                // The inner try catches errors raised before the transaction exists (existence
                // checks, opening the connection), which therefore cannot be rolled back and are
                // only reported.
                try
                {
                    // The match is on the upper-cased script text, so "create view" in any case
                    // matches, and so does the phrase inside a comment or string anywhere in the
                    // script.
                    if (Script.ToUpper().Contains("CREATE VIEW"))
                    {
                        if (Sovrascrivi || (!Sovrascrivi && !DataUtils.ViewExists(AppDatabase, nometabella)))
                        {
                            return CreateView(nometabella, Script);

                        }
                        else
                            return true;
                    }

                    // For an existing type with Sovrascrivi true, CreateType drops and recreates
                    // it.
                    if (Script.ToUpper().Contains("CREATE TYPE"))
                    {
                        if (Sovrascrivi || (!Sovrascrivi && !DataUtils.TypeExists(AppDatabase, nometabella)))
                        {
                            return CreateType(nometabella, Script);
                        }
                        else
                            return true;
                    }

                    // The existence test here uses the scalar-function check, while CreateFunction
                    // decides CREATE versus ALTER with the general function check.
                    if (Script.ToUpper().Contains("CREATE FUNCTION"))
                    {
                        if (Sovrascrivi || (!Sovrascrivi && !DataUtils.ScalarFunctionExists(AppDatabase, nometabella)))
                        {
                            return CreateFunction(nometabella, Script);
                        }
                        else
                            return true;
                    }
                    // Procedures follow the same skip-or-create rule as views.
                    if (Script.ToUpper().Contains("CREATE PROCEDURE"))
                    {
                        if (Sovrascrivi || (!Sovrascrivi && !DataUtils.ProcedureExists(AppDatabase, nometabella)))
                        {
                            return CreateStoredProcedure(nometabella, Script);
                        }
                        else
                            return true;
                    }

                    // Triggers are checked last, so a trigger script that also contains one of the
                    // earlier keywords is routed to that earlier branch.
                    if (Script.ToUpper().Contains("CREATE TRIGGER"))
                    {
                        if (Sovrascrivi || (!Sovrascrivi && !DataUtils.TriggerExists(AppDatabase, nometabella)))
                        {
                            return CreateTrigger(nometabella, Script);
                        }
                        else
                            return true;
                    }

                    // Maps column name to a normalized definition such as "numeric(18,2) NOT NULL"
                    // for the existing table.
                    Dictionary<string, string> ColonneMiddle = new Dictionary<string, string>();
                    // Same mapping for the staging table built from the script, with staging
                    // column names mapped back to the original names.
                    Dictionary<string, string> ColonneTest = new Dictionary<string, string>();
                    // Columns present in both tables whose normalized definitions differ.
                    List<string> ColonneDaAlterare = new List<string>();
                    // Columns present only in the staging table. Columns only in the existing
                    // table are never listed, so they are never dropped.
                    List<string> ColonneDaAggiungere = new List<string>();
                    // Accumulates the default-constraint drop batch, then is reused for the re-add
                    // batch.
                    string CDF = "";

                    // From here on the table name is upper case, and every rename below matches
                    // against this upper-case form.
                    nometabella = nometabella.ToUpper();

                    // The tick count makes the staging name unique, e.g. ORDERS becomes ORDERS_123
                    // if the count were 123.
                    long ticks = DateTime.Now.Ticks;

                    // Opened only now, so programmable objects never open this connection.
                    sqlConn.Open();
                    // Every command of the table path must be attached to this transaction, which
                    // is why each SqlCommand created below sets Transaction.
                    SqlTransaction sqlTr = sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);
                    try
                    {
                        using (SqlCommand mioComando = sqlConn.CreateCommand())
                        {
                            // A timeout of zero means no limit, since altering large tables can
                            // run for a long time.
                            mioComando.CommandTimeout = 0;
                            mioComando.Transaction = sqlTr;
                            bool esisteTabella = false;

                            // Finds a user table (type U) with this name in the dbo schema; a
                            // single returned row is enough to mark it as existing.
                            mioComando.CommandText = @"SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[" + nometabella + @"]') AND type in (N'U')";
                            using (SqlDataReader reader = mioComando.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    esisteTabella = true;
                                }
                            }

                            // With IsSapTable true neither branch runs, so the only statement
                            // executed is the existence query.
                            if (!esisteTabella && !IsSapTable)
                            {
                                mioComando.CommandText = Script;
                                int app1 = mioComando.ExecuteNonQuery();
                                // A new table needs no comparison, so the script result is
                                // committed as is.
                                sqlTr.Commit();
                            }
                            else
                                if (!IsSapTable)
                            {
                                //creazione della tabella d'appoggio
                                Script = ReplaceEx(Script, "_" + nometabella, "_" + nometabella + "_" + ticks.ToString());
                                // Together with the preceding rename, every "_NAME" fragment and
                                // every "[NAME]" in the script is suffixed, e.g. PK_ORDERS becomes
                                // PK_ORDERS_123 and [ORDERS] becomes [ORDERS_123]. The staging
                                // table and its constraints thus coexist with the originals, whose
                                // constraint names must be unique within the schema. Column names
                                // containing "_ORDERS" are renamed too and are mapped back when
                                // the staging schema is read.
                                Script = ReplaceEx(Script, "[" + nometabella + "]", "[" + nometabella + "_" + ticks.ToString() + "]");
                                mioComando.CommandText = Script;
                                int app2 = mioComando.ExecuteNonQuery();

                                // leggo le colonne della tabella originale
                                string campoDettaglio = null;
                                // Top 1 is enough because only the result schema is read, not the
                                // rows; an empty table still yields its column schema.
                                mioComando.CommandText = "Select top 1 * from [" + nometabella + "]";
                                DataTable dt;
                                using (SqlDataReader reader = mioComando.ExecuteReader())
                                {
                                    // One schema row per column, carrying type name, size,
                                    // precision, scale and nullability from SqlClient.
                                    dt = reader.GetSchemaTable();

                                    foreach (DataRow row in dt.Rows)
                                    //recupero tutte le colonne, le confronto con la tabella d'appoggio
                                    //tutte le colonne in meno verranno aggiunte
                                    //tutte le colonne il cui tipo differisce verranno modificate

                                    {
                                        // DataType is read but not used; the comparison relies on
                                        // DataTypeName.
                                        string DataType = row["DataType"].ToString();
                                        string ColumnName = row["ColumnName"].ToString();
                                        int ColumnSize = Convert.ToInt32(row["ColumnSize"]);
                                        int NumericPrecision = 0;
                                        // TryParse leaves zero when the schema value is DBNull or
                                        // not a number, which sends the column to the non-numeric
                                        // branch.
                                        bool prec = int.TryParse(Convert.ToString(row["NumericPrecision"]), out NumericPrecision);
                                        int NumericScale = 0;
                                        bool scale = int.TryParse(Convert.ToString(row["NumericScale"]), out NumericScale);
                                        bool AllowDBNull = Convert.ToBoolean(row["AllowDBNull"]);
                                        string DataTypeName = Convert.ToString(row["DataTypeName"]);// per gestire i datetime

                                        // The normalization below must stay identical for both
                                        // tables, otherwise equal columns would compare as
                                        // different. Examples: decimal(18,2) gives precision 18
                                        // and scale 2 and becomes "numeric(18,2)"; int has scale 0
                                        // and is not decimal or numeric, so it stays "int" with no
                                        // size; date types are excluded so any precision they
                                        // report does not turn them into numeric.
                                        string decimali = "";
                                        string ndecimali = "";

                                        // Decimal     = numeric        
                                        // i tipi che non hanno precisione non hanno neanche la decimal palce                            

                                        if (NumericPrecision > 0 & NumericPrecision < 255 & (NumericScale > 0 | DataTypeName.Equals("decimal", StringComparison.CurrentCultureIgnoreCase) | DataTypeName.Equals("numeric", StringComparison.CurrentCultureIgnoreCase)) & NumericScale < 255 & !DataTypeName.StartsWith("date", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            decimali = "numeric";
                                            ndecimali = "(" + NumericPrecision.ToString() + "," + NumericScale.ToString() + ")";
                                        }
                                        else
                                        {
                                            decimali = DataTypeName;
                                            // Any type whose name contains "char" or "varbinary"
                                            // gets a size: nvarchar(50) becomes "nvarchar(50)",
                                            // while a size of 4000 or more, including the large
                                            // value reported for max columns, becomes "(MAX)".
                                            // Other types such as binary or int get no size.
                                            ndecimali = (decimali.Contains("char") || decimali.Contains("varbinary")) ? "(" + (ColumnSize < 4000 ? Convert.ToString(ColumnSize) : "MAX") + ")" : "";
                                        }




                                        // Nullability is part of the compared text, so changing
                                        // NULL to NOT NULL alone counts as an alteration.
                                        string nulls = AllowDBNull ? "NULL" : "NOT NULL";

                                        campoDettaglio = decimali + ndecimali + " " + nulls;

                                        // Add throws if the reader reports two columns with the
                                        // same name, which would end in the transaction rollback
                                        // below.
                                        ColonneMiddle.Add(ColumnName, campoDettaglio);
                                    }
                                }

                                //provvedo a paragonarlo con la tabella in sviluppo
                                //leggo le colonne della tabella d'appoggio
                                mioComando.CommandText = "Select top 1 * from [" + nometabella + "_" + ticks.ToString() + "]";
                                // Reads the staging table with the same normalization so the two
                                // dictionaries are comparable string by string.
                                using (SqlDataReader reader = mioComando.ExecuteReader())
                                {

                                    dt = reader.GetSchemaTable();

                                    foreach (DataRow row in dt.Rows)
                                    {

                                        string DataType = row["DataType"].ToString();
                                        string ColumnName = row["ColumnName"].ToString();
                                        int ColumnSize = Convert.ToInt32(row["ColumnSize"]);
                                        int NumericPrecision = 0;
                                        bool prec = int.TryParse(Convert.ToString(row["NumericPrecision"]), out NumericPrecision);
                                        int NumericScale = 0;
                                        bool scale = int.TryParse(Convert.ToString(row["NumericScale"]), out NumericScale);
                                        bool AllowDBNull = Convert.ToBoolean(row["AllowDBNull"]);
                                        string DataTypeName = Convert.ToString(row["DataTypeName"]);// per gestire i datetime


                                        string decimali = "";
                                        string ndecimali = "";

                                        // Decimal     = numeric        
                                        // i tipi che non hanno precisione non hanno neanche la decimal palce di scale

                                        if (NumericPrecision > 0 & NumericPrecision < 255 & (NumericScale > 0 | DataTypeName.Equals("decimal", StringComparison.CurrentCultureIgnoreCase) | DataTypeName.Equals("numeric", StringComparison.CurrentCultureIgnoreCase)) & NumericScale < 255 & !DataTypeName.StartsWith("date", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            decimali = "numeric";
                                            ndecimali = "(" + NumericPrecision.ToString() + "," + NumericScale.ToString() + ")";
                                        }
                                        else
                                        {
                                            decimali = DataTypeName;
                                            ndecimali = (decimali.Contains("char") || decimali.Contains("varbinary")) ? "(" + (ColumnSize < 4000 ? Convert.ToString(ColumnSize) : "MAX") + ")" : "";
                                        }

                                        string nulls = AllowDBNull ? "NULL" : "NOT NULL";

                                        campoDettaglio = decimali + ndecimali + " " + nulls;

                                        // Column names that were renamed by the "_NAME"
                                        // replacement carry this suffix, e.g. ID_ORDERS_123.
                                        string suffisso = "_" + nometabella + "_" + ticks.ToString();
                                        if (ColumnName.Contains(suffisso))
                                        {
                                            string nomeOriginale = ColumnName.Replace(suffisso, "_" + nometabella);
                                            // Restores ID_ORDERS from ID_ORDERS_123, then prefers
                                            // the spelling already used in the existing table,
                                            // matched ignoring case, so ContainsKey below finds
                                            // it.
                                            ColumnName = ColonneMiddle.Keys.FirstOrDefault(k => string.Equals(k, nomeOriginale, StringComparison.OrdinalIgnoreCase)) ?? nomeOriginale;
                                        }
                                        // Add throws if the mapped name equals another staging
                                        // column name, failing the whole transaction.
                                        ColonneTest.Add(ColumnName, campoDettaglio);
                                    }
                                }
                                // leggo le colonne della tabella di appoggio così da sapere come modificare la tabella originale
                                // servirà dunque un confronto tra le due tabelle
                                bool modifiche = false;


                                // Only staging columns drive the comparison: same name with a
                                // different definition is altered, a missing name is added.
                                foreach (string key in ColonneTest.Keys)
                                {
                                    if (ColonneMiddle.ContainsKey(key))
                                    {
                                        if (ColonneTest[key] != ColonneMiddle[key])
                                        {
                                            modifiche = true;
                                            ColonneDaAlterare.Add(key);
                                        }
                                    }
                                    else
                                    {
                                        modifiche = true;
                                        ColonneDaAggiungere.Add(key);
                                    }
                                }




                                // Sovrascrivi forces the rebuild of default constraints and the
                                // staging drop and commit even when no column differs.
                                if ((modifiche | Sovrascrivi))
                                {
                                    string stringaQuery2 = "";
                                    string StringaAdd = "";
                                    // Every statement built below starts with this prefix, and the
                                    // batches are sent as multi-statement text.
                                    string Altertable = "ALTER TABLE [" + nometabella + "] " + Environment.NewLine;



                                    string type = null;
                                    //codice di modifica delle colonne
                                    //ridefinisco i campi modificati nella tabella dell'utente
                                    foreach (string colonna in ColonneDaAlterare)
                                    {
                                        // The new definition always comes from the staging table.
                                        type = ColonneTest[colonna];
                                        // A column with a default constraint cannot be altered, so
                                        // that constraint is looked up by name and dropped in the
                                        // same batch just before ALTER COLUMN.
                                        mioComando.CommandText = "SELECT OBJECT_NAME(default_object_id) FROM sys.columns WHERE object_id = OBJECT_ID(@tabella) AND name = @colonna AND default_object_id <> 0";
                                        mioComando.Parameters.AddWithValue("@tabella", nometabella);
                                        mioComando.Parameters.AddWithValue("@colonna", colonna);
                                        object vincoloDefault = mioComando.ExecuteScalar();
                                        // The command object is reused for every query; without
                                        // clearing, the next iteration would add @tabella and
                                        // @colonna a second time and the command would fail.
                                        mioComando.Parameters.Clear();
                                        if (vincoloDefault != null && vincoloDefault != DBNull.Value)
                                            stringaQuery2 += Altertable + " DROP CONSTRAINT [" + vincoloDefault.ToString() + "]" + Environment.NewLine;
                                        // The column name is written unquoted, and the type text
                                        // already contains NULL or NOT NULL.
                                        stringaQuery2 += Altertable + " ALTER COLUMN " + colonna + " " + type + Environment.NewLine;
                                    }

                                    //codice di aggiunta colonne nuove
                                    foreach (string colonna in ColonneDaAggiungere)
                                    {
                                        type = ColonneTest[colonna];
                                        // ADD is accumulated separately from ALTER, because this
                                        // batch runs after the ALTER batch.
                                        StringaAdd += Altertable + " ADD " + colonna + " " + type + Environment.NewLine;
                                        // se il campo è contrassegnato not null, esso va prima immediatamente inizializzato,
                                        if (type.Contains("NOT NULL"))
                                        {
                                            // Adding a NOT NULL column to a table with rows
                                            // requires a default. Character columns get an empty
                                            // string and numeric or int columns get zero, with
                                            // WITH VALUES filling existing rows. Other NOT NULL
                                            // types get no default, so adding them fails when the
                                            // table has rows.
                                            if (type.Contains("char"))
                                            {
                                                StringaAdd += "CONSTRAINT [DF_" + nometabella + "_" + colonna + "] DEFAULT (N'') WITH VALUES " + Environment.NewLine;
                                            }
                                            else
                                                if (type.Contains("numeric") | type.Contains("int"))
                                            {
                                                StringaAdd += "CONSTRAINT [DF_" + nometabella + "_" + colonna + "] DEFAULT ('0') WITH VALUES " + Environment.NewLine;
                                            }
                                        }
                                    }


                                    string stringalterestrizioni = "";
                                    string stringadelitestrizioni = "";

                                    // Keys and indexes are dropped and rebuilt only when columns
                                    // actually change, not when only Sovrascrivi is set.
                                    if ((ColonneDaAggiungere.Any() || ColonneDaAlterare.Any()))
                                    {
                                        //prima di aggiungere o togliere le colonne devo togliere le eventuali FK
                                        mioComando.CommandText = @"SELECT 
                                                    f.name ConstraintName,
                                                    f.type_desc ConstraintType,
                                                    OBJECT_NAME(f.parent_object_id) ConstrainedTable, 
                                                    STUFF((SELECT ', ' + COL_NAME(k.parent_object_id, k.parent_column_id) FROM sys.foreign_key_columns AS k WHERE k.constraint_object_id = f.OBJECT_ID ORDER BY k.constraint_column_id FOR XML PATH('')), 1, 2, '') ConstrainedColumn, 
                                                    OBJECT_NAME(f.referenced_object_id) ReferencedTable, 
                                                    STUFF((SELECT ', ' + COL_NAME(k.referenced_object_id, k.referenced_column_id) FROM sys.foreign_key_columns AS k WHERE k.constraint_object_id = f.OBJECT_ID ORDER BY k.constraint_column_id FOR XML PATH('')), 1, 2, '') ReferencedColumn
                                                FROM
                                                   sys.foreign_keys AS f
                                                INNER JOIN
                                                   sys.foreign_key_columns AS fc
                                                      ON f.OBJECT_ID = fc.constraint_object_id AND fc.constraint_column_id = 1
                                                INNER JOIN
                                                   sys.tables t
                                                      ON t.OBJECT_ID = fc.referenced_object_id
                                                WHERE
                                                   OBJECT_NAME(f.referenced_object_id) = '" + nometabella + @"' ";


                                        // Each foreign key in another table that references this
                                        // table produces one DROP and one re-create statement. The
                                        // re-create uses the original constrained and referenced
                                        // column lists, in key-column order.
                                        using (SqlDataReader reader = mioComando.ExecuteReader())
                                        {
                                            if (reader.HasRows)
                                            {
                                                try
                                                {
                                                    while (reader.Read())
                                                    {
                                                        // The drop batch is built separately from the
                                                        // re-create batch because the drop must run now
                                                        // while the re-create must wait for the primary key.
                                                        stringadelitestrizioni += @"ALTER TABLE [" + reader["ConstrainedTable"]?.ToString() + "] DROP CONSTRAINT [" + reader["ConstraintName"]?.ToString() + "] " + Environment.NewLine; ;
                                                        stringalterestrizioni += @"ALTER TABLE [" + reader["ConstrainedTable"]?.ToString() + "] WITH CHECK ADD CONSTRAINT [" + reader["ConstraintName"]?.ToString() + "] FOREIGN KEY (" + reader["ConstrainedColumn"]?.ToString() + @" ) 
                                                            REFERENCES " + reader["ReferencedTable"]?.ToString() + "(" + reader["ReferencedColumn"]?.ToString() + @")
                                                            ALTER TABLE[" + reader["ConstrainedTable"]?.ToString() + "] CHECK CONSTRAINT [" + reader["ConstraintName"]?.ToString() + "] " + Environment.NewLine; ;
                                                    }
                                                }
                                                catch (Exception exc)
                                                {
                                                    Logger.Error("Errore cancellazione FK in " + nometabella + ": " + exc.Message);
                                                    MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                                                    OnMessaggioRitorno(mea);
                                                }
                                            }
                                        }

                                        // Referencing foreign keys are removed first, since the
                                        // referenced key columns cannot be altered or their
                                        // primary key dropped while referenced.
                                        if (!string.IsNullOrEmpty(stringadelitestrizioni))
                                        {
                                            SqlCommand mioCommand4 = sqlConn.CreateCommand();
                                            mioCommand4.CommandText = stringadelitestrizioni;
                                            mioCommand4.CommandTimeout = 0;
                                            mioCommand4.Transaction = sqlTr;
                                            mioCommand4.ExecuteNonQuery();
                                        }


                                        // prima di aggiungere o togliere le colonne devo togliere le eventuali chiavi primarie
                                        stringadelitestrizioni = "";
                                        string stringadelPk = "";

                                        // Reads the primary key of the existing table; it is
                                        // dropped here and later rebuilt from the staging table,
                                        // not from this definition.
                                        mioComando.CommandText = @"SELECT   
                                                OBJECT_NAME(A.OBJECT_ID) AS NameofConstraint,
                                                SCHEMA_NAME(A.schema_id) AS SchemaName,
                                                OBJECT_NAME(A.parent_object_id) AS TableName,
                                                A.type_desc AS ConstraintType
                                                FROM sys.objects AS A
                                                JOIN
                                                sys.key_constraints As B ON A.name = B.name
                                                WHERE A.type_desc LIKE '%PRIMARY_KEY_CONSTRAINT' AND OBJECT_NAME(B.parent_object_id) = '" + nometabella + "' ";

                                        using (SqlDataReader reader = mioComando.ExecuteReader())
                                        {
                                            if (reader.HasRows)
                                            {
                                                try
                                                {
                                                    while (reader.Read())
                                                    {
                                                        // Only the constraint name is kept; the columns of
                                                        // the rebuilt key come from the staging table.
                                                        stringadelPk += Altertable + @"DROP CONSTRAINT [" + reader["NameofConstraint"]?.ToString() + "] " + Environment.NewLine; ;
                                                    }
                                                }
                                                catch (Exception exc)
                                                {
                                                    Logger.Error("Errore cancellazione PK in " + nometabella + ": " + exc.Message);
                                                    MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                                                    OnMessaggioRitorno(mea);
                                                }
                                            }
                                        }

                                        // The primary key goes after the foreign keys that depend
                                        // on it and before the column alterations.
                                        if (!string.IsNullOrEmpty(stringadelPk))
                                        {
                                            SqlCommand mioCommand4 = sqlConn.CreateCommand();
                                            mioCommand4.CommandText = stringadelPk;
                                            mioCommand4.CommandTimeout = 0;
                                            mioCommand4.Transaction = sqlTr;
                                            mioCommand4.ExecuteNonQuery();
                                        }

                                        // prima di aggiungere o togliere le colonne devo togliere le eventuali indici
                                        stringadelPk = "";
                                        string stringalterIndex = "";
                                        string stringadelIndex = "";

                                        // Lists the indexes on the table, excluding heaps (type
                                        // 0), hypothetical indexes, the primary key and unique
                                        // constraints, with their key and included columns, so
                                        // each can be dropped and recreated with the same shape.
                                        mioComando.CommandText = @"select tc.name AS Index_Name 
                                                     ,OBJECT_NAME(tc.object_id) as Table_Name
                                                     , type_desc, case when is_unique = 1 then 'UNIQUE' else '' end as is_unique,
                                                    STUFF(
	                                                    (
                                                    SELECT ', '+ COL_NAME(b.object_id,b.column_id) 
                                                    FROM sys.index_columns AS b
                                                    WHERE is_included_column = 0 and
                                                     b.object_id = Tc. OBJECT_ID and tc.index_id = b.index_id
                                                     ORDER BY index_column_id    
                                                        FOR XML PATH('')
                                                        ), 1, 2, '') AS INDEXCOLUMNS,
                                                    STUFF(
	                                                    (
                                                    SELECT ', '+ COL_NAME(b.object_id,b.column_id) 
                                                    FROM sys.index_columns AS b      
                                                    WHERE is_included_column = 1 and
                                                     b.object_id = tc.OBJECT_ID AND tc.index_id = b.index_id
                                                     ORDER BY index_column_id 
                                                        FOR XML PATH('')
                                                        ), 1, 2, '') AS INCLUDEDCOLUMNS
                                                    FROM sys.indexes AS TC 
                                            WHERE TC.object_id = OBJECT_ID('" + nometabella + "') and is_hypothetical = 0 and is_primary_key = 0 and is_unique_constraint = 0 and type <> 0";

                                        using (SqlDataReader reader = mioComando.ExecuteReader())
                                        {
                                            if (reader.HasRows)
                                            {
                                                try
                                                {
                                                    while (reader.Read())
                                                    {
                                                        // For example IX_A on ORDERS with key column CODE
                                                        // becomes "DROP INDEX [IX_A] ON [ORDERS]" now and
                                                        // "CREATE UNIQUE NONCLUSTERED INDEX [IX_A] ON
                                                        // [ORDERS] (CODE)" later when is_unique is 1.
                                                        stringadelIndex += " DROP INDEX [" + reader["Index_Name"]?.ToString() + "] ON [" + reader["Table_Name"]?.ToString() + "] " + Environment.NewLine;
                                                        stringalterIndex += " CREATE " + reader["is_unique"]?.ToString() + " " + reader["type_desc"]?.ToString() + " INDEX  [" + reader["Index_Name"]?.ToString() + @"] ON [" + reader["Table_Name"]?.ToString() + @"] 
                                                             (" + reader["INDEXCOLUMNS"]?.ToString() + ") " + Environment.NewLine;
                                                        // INCLUDEDCOLUMNS is NULL when the index has no
                                                        // included columns, so the INCLUDE clause is added
                                                        // only when the value is present.
                                                        if (reader["INCLUDEDCOLUMNS"] != DBNull.Value)
                                                            stringalterIndex += " INCLUDE (" + reader["INCLUDEDCOLUMNS"]?.ToString() + ") " + Environment.NewLine;
                                                    }
                                                }
                                                catch (Exception exc)
                                                {
                                                    Logger.Error("Errore cancellazione PK in " + nometabella + ": " + exc.Message);
                                                    MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                                                    OnMessaggioRitorno(mea);
                                                }
                                            }
                                        }

                                        // Indexes are dropped before the ALTER COLUMN batch
                                        // because a column used by an index cannot be altered.
                                        if (!string.IsNullOrEmpty(stringadelIndex))
                                        {
                                            SqlCommand mioCommand4 = sqlConn.CreateCommand();
                                            mioCommand4.CommandText = stringadelIndex;
                                            mioCommand4.CommandTimeout = 0;
                                            mioCommand4.Transaction = sqlTr;
                                            mioCommand4.ExecuteNonQuery();
                                        }
                                        stringadelIndex = "";
                                        //eseguo il codice con le alter
                                        if (!string.IsNullOrEmpty(stringaQuery2))
                                        {
                                            try
                                            {
                                                // Alterations run before additions. A failure is
                                                // reported with the full batch text and the
                                                // remaining steps still run on the same transaction.
                                                mioComando.CommandText = stringaQuery2;
                                                mioComando.ExecuteNonQuery();
                                            }
                                            catch (Exception exc)
                                            {
                                                Logger.Error("Errore alter in " + nometabella + ": " + exc.Message);
                                                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                                                OnMessaggioRitorno(mea);
                                                MessaggioEventArgs mea2 = new MessaggioEventArgs("Script Alter in esecuzione: " + stringaQuery2);
                                                OnMessaggioRitorno(mea2);
                                            }
                                        }
                                        //eseguo il codice con le add

                                        if (!string.IsNullOrEmpty(StringaAdd))
                                        {
                                            try
                                            {
                                                // Additions run after alterations; a failure is
                                                // reported the same way and does not stop the
                                                // remaining steps.
                                                mioComando.CommandText = StringaAdd;
                                                mioComando.ExecuteNonQuery();
                                            }
                                            catch (Exception exc)
                                            {
                                                Logger.Error("Errore add in " + nometabella + ": " + exc.Message);
                                                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                                                OnMessaggioRitorno(mea);
                                                MessaggioEventArgs mea2 = new MessaggioEventArgs("Script Add in esecuzione: " + StringaAdd);
                                                OnMessaggioRitorno(mea2);
                                            }
                                        }

                                        // rimetto le pk

                                        mioComando.CommandText = @"SELECT 
                                                 TC.table_name as TABLENAME,
	                                             tc.CONSTRAINT_NAME,
	                                             Stuff(
                                                (
                                                SELECT ', ' + column_name
                                            FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS AS TCC
                                            INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE AS KUU
                                                ON TCC.CONSTRAINT_TYPE = 'PRIMARY KEY'
                                                AND TCC.CONSTRAINT_NAME = KUU.CONSTRAINT_NAME

                                                where TC.table_name = KUU.table_name
                                            ORDER BY
                                                 KUU.TABLE_NAME
                                                , KUU.ORDINAL_POSITION

                                                FOR XML PATH('')
                                                ), 1, 2, '') AS PRIMARYKEYCOLUMNS
                                            FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS AS TC
                                            WHERE TC.CONSTRAINT_TYPE = 'PRIMARY KEY'
                                                AND TC.table_name = '" + nometabella + "_" + ticks.ToString() + "' ";

                                        // The primary key to restore is read from the staging
                                        // table, so its name and columns follow the script. The
                                        // PRIMARYKEYCOLUMNS subquery lists columns in key order.
                                        using (SqlDataReader reader = mioComando.ExecuteReader())
                                        {
                                            if (reader.HasRows)
                                            {
                                                try
                                                {
                                                    while (reader.Read())
                                                    {
                                                        // The key is always recreated as clustered, whatever
                                                        // the script declared.
                                                        stringadelPk += Altertable + "ADD CONSTRAINT [" + reader["CONSTRAINT_NAME"]?.ToString() + "] PRIMARY KEY CLUSTERED  (" + reader["PRIMARYKEYCOLUMNS"]?.ToString() + " ) ";
                                                    }
                                                }
                                                catch (Exception exc)
                                                {
                                                    Logger.Error("Errore add FK in " + nometabella + ": " + exc.Message);
                                                    MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                                                    OnMessaggioRitorno(mea);
                                                }
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(stringadelPk))
                                        {
                                            SqlCommand mioCommand4 = sqlConn.CreateCommand();
                                            // The staging suffix is stripped from names, e.g.
                                            // PK_ORDERS_123 becomes PK_ORDERS and [ORDERS_123]
                                            // becomes [ORDERS], so the key is created with the
                                            // original names on the original table.
                                            stringadelPk = stringadelPk.Replace("[" + nometabella + "_" + ticks.ToString() + "]", "[" + nometabella + "]");
                                            stringadelPk = stringadelPk.Replace("_" + nometabella + "_" + ticks.ToString(), "_" + nometabella);
                                            mioCommand4.CommandText = stringadelPk;
                                            mioCommand4.CommandTimeout = 0;
                                            mioCommand4.Transaction = sqlTr;
                                            mioCommand4.ExecuteNonQuery();
                                        }

                                        // rimetto le restrizioni
                                        if (!string.IsNullOrEmpty(stringalterestrizioni))
                                        {
                                            // Foreign keys are restored only after the primary key
                                            // exists, because each one must reference a key on
                                            // this table.
                                            SqlCommand mioCommand4 = sqlConn.CreateCommand();
                                            stringalterestrizioni = stringalterestrizioni.Replace("[" + nometabella + "_" + ticks.ToString() + "]", "[" + nometabella + "]");
                                            stringalterestrizioni = stringalterestrizioni.Replace("_" + nometabella + "_" + ticks.ToString(), "_" + nometabella);
                                            mioCommand4.CommandText = stringalterestrizioni;
                                            mioCommand4.CommandTimeout = 0;
                                            mioCommand4.Transaction = sqlTr;
                                            mioCommand4.ExecuteNonQuery();
                                        }

                                        // rimetto gli indici 
                                        if (!string.IsNullOrEmpty(stringalterIndex))
                                        {
                                            // Indexes go back last, with the same names and
                                            // columns they had before; the suffix replacement only
                                            // affects names that carry the staging suffix.
                                            SqlCommand mioCommand4 = sqlConn.CreateCommand();
                                            stringalterIndex = stringalterIndex.Replace("[" + nometabella + "_" + ticks.ToString() + "]", "[" + nometabella + "]");
                                            stringalterIndex = stringalterIndex.Replace("_" + nometabella + "_" + ticks.ToString(), "_" + nometabella);
                                            mioCommand4.CommandText = stringalterIndex;
                                            mioCommand4.CommandTimeout = 0;
                                            mioCommand4.Transaction = sqlTr;
                                            mioCommand4.ExecuteNonQuery();
                                        }

                                    }

                                    // attenzione importante! la drop deve essere prima della add


                                    // prima di aggiungere le colonne devo togliere le eventuali Default constraints

                                    mioComando.CommandText = @"SELECT   
                                                    OBJECT_NAME(A.OBJECT_ID) AS NameofConstraint, 
                                                    SCHEMA_NAME(A.schema_id) AS SchemaName, 
                                                    OBJECT_NAME(A.parent_object_id) AS TableName, 
                                                    B.definition, 
                                                    A.type_desc AS ConstraintType 
                                                    FROM sys.objects AS A 
                                                    JOIN 
                                                    sys.default_constraints As B ON A.name=B.name 
                                                    WHERE A.type_desc LIKE '%DEFAULT_CONSTRAINT' AND OBJECT_NAME(B.parent_object_id)='" + nometabella + "' ";

                                    // Runs even when only Sovrascrivi is set. All defaults on the
                                    // existing table are dropped, including those added just above
                                    // for new NOT NULL columns, and are then replaced by the
                                    // defaults the script defined on the staging table.
                                    using (SqlDataReader reader = mioComando.ExecuteReader())
                                    {
                                        if (reader.HasRows)
                                        {
                                            try
                                            {
                                                while (reader.Read())
                                                {
                                                    // Only default constraints whose parent is this
                                                    // table are selected, so other tables' defaults are
                                                    // untouched.
                                                    CDF += Altertable + @"DROP CONSTRAINT [" + reader["NameofConstraint"]?.ToString() + "] " + Environment.NewLine; ;
                                                }
                                            }
                                            catch (Exception exc)
                                            {
                                                Logger.Error("Errore cancellazione DF in " + nometabella + ": " + exc.Message);
                                                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                                                OnMessaggioRitorno(mea);
                                            }
                                        }
                                    }

                                    // Unlike the other batches this command keeps the default
                                    // timeout.
                                    if (!string.IsNullOrEmpty(CDF))
                                    {
                                        SqlCommand mioCommand4 = sqlConn.CreateCommand();
                                        mioCommand4.CommandText = CDF;
                                        mioCommand4.Transaction = sqlTr;
                                        mioCommand4.ExecuteNonQuery();
                                    }

                                    CDF = "";
                                    // rimetto le default constraints
                                    mioComando.CommandText = @"SELECT   
                                    OBJECT_NAME(A.OBJECT_ID) AS NameofConstraint,   
                                    SCHEMA_NAME(A.schema_id) AS SchemaName,   
                                    OBJECT_NAME(A.parent_object_id) AS TableName,   
                                    B.definition,   
                                    A.type_desc AS ConstraintType,   
                                    C.name As Column_name 
                                    FROM sys.objects AS A   
                                    JOIN   
                                    sys.default_constraints As B ON A.name=B.name   
                                    JOIN  
                                    sys.syscolumns AS C ON B.parent_column_id=C.colid AND A.parent_object_id=C.id 
                                    WHERE A.type_desc LIKE '%DEFAULT_CONSTRAINT' AND OBJECT_NAME(A.parent_object_id)='" + nometabella + "_" + ticks.ToString() + "' ";

                                    // Reads each staging default with its definition and column
                                    // name, e.g. a default of (0) on column QTY becomes "ADD
                                    // CONSTRAINT [DF_ORDERS_QTY] DEFAULT ((0)) FOR QTY" after the
                                    // rename below.
                                    using (SqlDataReader reader = mioComando.ExecuteReader())
                                    {
                                        if (reader.HasRows)
                                        {
                                            try
                                            {
                                                while (reader.Read())
                                                {
                                                    // The definition text from sys.default_constraints
                                                    // already includes its parentheses and is copied
                                                    // verbatim.
                                                    CDF += Altertable + @"ADD CONSTRAINT [" + reader["NameofConstraint"]?.ToString() + "] DEFAULT " + reader["definition"]?.ToString() + " FOR " + reader["Column_name"]?.ToString() + Environment.NewLine; ;
                                                }
                                            }
                                            catch (Exception exc)
                                            {
                                                Logger.Error("Errore add DF in " + nometabella + ": " + exc.Message);
                                                MessaggioEventArgs mea = new MessaggioEventArgs(exc.Message);
                                                OnMessaggioRitorno(mea);
                                            }
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(CDF))
                                    {
                                        SqlCommand mioCommand4 = sqlConn.CreateCommand();
                                        // Strips the staging suffix from constraint names, so
                                        // DF_ORDERS_QTY_123 becomes DF_ORDERS_QTY.
                                        CDF = CDF.Replace("[" + nometabella + "_" + ticks.ToString() + "]", "[" + nometabella + "]");
                                        CDF = CDF.Replace("_" + nometabella + "_" + ticks.ToString(), "_" + nometabella);
                                        mioCommand4.CommandText = CDF;
                                        mioCommand4.Transaction = sqlTr;
                                        mioCommand4.ExecuteNonQuery();
                                    }

                                    // The staging table is dropped inside the transaction, so a
                                    // failure up to here leaves no staging table behind after
                                    // rollback.
                                    mioComando.CommandText = "DROP TABLE [" + nometabella + "_" + ticks.ToString() + "]";
                                    mioComando.ExecuteNonQuery();

                                    // Commit makes all drops, alterations and rebuilds visible
                                    // together; Stato then reports success for this table.
                                    sqlTr.Commit();
                                    StateEventArgs sea = new StateEventArgs("Tabella completata " + nometabella, true, null);
                                    OnStato(sea);
                                }
                                else
                                    if (modifiche)
                                {
                                    // When columns differ but overwriting is off, the difference
                                    // is reported as a failure and the rollback removes the
                                    // staging table. When nothing differs and overwriting is off,
                                    // neither branch runs.
                                    StateEventArgs sera = new StateEventArgs("La tabella " + nometabella + " Ha una definizione diversa da quella dell'Installer", false, new Exception("Tabella non aggiornata"));
                                    OnStato(sera);
                                    sqlTr.Rollback();

                                }
                            }
                        }

                    }
                    catch (Exception exc)
                    {
                        // Any error after the transaction began lands here, and the rollback
                        // undoes the staging table and every change made so far.
                        Logger.Error("Eccezione in " + nometabella + ": " + exc.Message);
                        StateEventArgs sea = new StateEventArgs("Eccezione ", false, exc);
                        OnStato(sea);
                        sqlTr.Rollback();
                    }
                }
                catch (Exception exc)
                {
                    // Errors raised before the transaction existed are reported without a
                    // rollback.
                    Logger.Error("Eccezione in " + nometabella + ": " + exc.Message);
                    StateEventArgs sea = new StateEventArgs("Eccezione ", false, exc);
                    OnStato(sea);
                }

            }
            finally
            {
                // Runs on every path, including the early returns for programmable objects, so the
                // connection is always released.
                sqlConn.Close();
                sqlConn.Dispose();
            }
            // On the table path this is the value set at the start, whatever the outcome reported
            // through Stato.
            return ris;
        }






        /// <summary>
        /// Case-insensitive replace of every occurrence: both strings are upper-cased only for
        /// searching, while the copied text keeps its original case. When no occurrence is found
        /// the original string is returned as is.
        /// </summary>
        private static string ReplaceEx(string original, string pattern, string replacement)
        {
            int count = 0;
            int position0 = 0;
            int position1;
            string upperString = original.ToUpper();
            string upperPattern = pattern.ToUpper();
            // Worst-case growth: at most Length / pattern.Length matches, each growing the text by
            // the length difference. For a 20-character text, a 4-character pattern and an
            // 8-character replacement this is 5 * 4 = 20 extra chars, so the buffer holds 40.
            int inc = (original.Length / pattern.Length) *
                      (replacement.Length - pattern.Length);
            // When the replacement is shorter, inc is negative and the buffer is just the original
            // length, which is always enough.
            char[] chars = new char[original.Length + Math.Max(0, inc)];
            // Each search resumes just after the previous match, so matches never overlap and the
            // inserted replacement is never searched again.
            while ((position1 = upperString.IndexOf(upperPattern,
                                              position0)) != -1)
            {
                for (int i = position0; i < position1; ++i)
                    chars[count++] = original[i];
                for (int i = 0; i < replacement.Length; ++i)
                    chars[count++] = replacement[i];
                position0 = position1 + pattern.Length;
            }
            // position0 stays 0 only when nothing matched, since any match moves it past the
            // pattern.
            if (position0 == 0) return original;
            for (int i = position0; i < original.Length; ++i)
                chars[count++] = original[i];
            // count is the number of characters actually written, so the unused tail of the buffer
            // is dropped.
            return new string(chars, 0, count);
        }
    }
}
