namespace BelvaTro.Common.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization.Formatters.Binary;
    using ICSharpCode.SharpZipLib.Zip;
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using BelvaTro.Common.Logging;

    /// <summary>
    /// Metodi statici utility relativamente ai dati.
    /// </summary>
    public class DataUtils{

        /// <summary>
        /// MemberAccess senza ereditarieta'
        /// </summary>
        public const BindingFlags MemberAccess = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Copia il DataRow di tabella differente, il primo parametro va sul secondo, sfrutta i nomi delle colonne
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static bool CopyDataRow(DataRow source, DataRow target)
        {
            for (int i = 0; i < target.Table.Columns.Count; i++)
            {
                string colName = target.Table.Columns[i].ColumnName;
                try
                {
                    target[i] = source[colName];
                }
                catch {  }
            }
            return true;
        }
        /// <summary>
        /// Riempie gli attributi di un oggetto con i campi della riga, NOTA BENE: alcuni get degli attributi solo pubblici
        /// </summary>
        /// <param name="row"></param>
        /// <param name="targetObject"></param>
        public static void CopyObjectFromDataRow(DataRow row, object targetObject)
        {
            MemberInfo[] members = targetObject.GetType().FindMembers(MemberTypes.Field | MemberTypes.Property, MemberAccess, null, null);
            foreach (MemberInfo mi in members)
            {
                string objfieldname = mi.Name;
                if (!row.Table.Columns.Contains(objfieldname))
                    continue;
                if (mi.MemberType == MemberTypes.Field)
                {
                    ((FieldInfo)mi).SetValue(targetObject, row[objfieldname] is DBNull ? null : row[objfieldname]);
                }
                else if (mi.MemberType == MemberTypes.Property)
                {
                    ((PropertyInfo)mi).SetValue(targetObject, row[objfieldname] is DBNull ? null : row[objfieldname], null);
                }
            }
        }
        /// <summary>
        /// elimina tutte le tabelle temporanee
        /// </summary>
        /// <param name="db"></param>
        public static void DropAllTempTable(Database db)
        {
            List<string> ListaQuery = new List<string>();
            string QueryInfo = "   select * from sys.objects where [name] like '_temp_" + Environment.MachineName + "%'" +
                "   and create_date < getdate() - 1" + // non cancella le tabelle appena create
                "   and type in (N'U')";
            string Query = "";
            try
            {
                using (IDataReader tr = db.ExecuteReader(CommandType.Text, QueryInfo))
                {
                    while (tr.Read())
                    {
                        //la DROP TABLE con il Sql ha dei problemi, fallisce anche se ha finito la transazione in modo corretto ma non committa nulla.
                        Query = " EXEC sp_executesql N'DROP TABLE [" + tr["NAME"] + "]'";

                        ListaQuery.Add(Query);
                    }
                    foreach (string jQuery in ListaQuery)
                    {
                        try
                        {
                            db.ExecuteNonQuery(CommandType.Text, jQuery);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("DropAllTempTable - Errore nell'esecuzione della query: " + jQuery);
                            Logger.Error(ex.Message);
                            Logger.Error(ex);
                        }
                    }
                } 
            }
            catch (Exception Ex)
            {
                Logger.Error(Ex);
            }
        }
        /// <summary>
        /// verifica l'esistenza della tabella nel database
        /// </summary>
        /// <param name="db"></param>
        /// <param name="nometabella"></param>
        /// <returns></returns>
        public static bool CheckTableExist(Database db, string nometabella)
        {
            bool esiste = false;
            try
            {
                string QueryInfo = "SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(@nometabella) AND type in (N'U')";
                using (DbCommand cmd = db.GetSqlStringCommand(QueryInfo))
                {
                    db.AddInParameter(cmd, "nometabella", DbType.String, "[dbo].[" + nometabella + "]");
                    using (IDataReader tr = db.ExecuteReader(cmd))
                    {
                        if (tr.Read())
                        {
                            esiste = true;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Logger.Error(Ex);
            }
            return esiste;
        }

        /// <summary>
        /// Crea una tabella temporanea partendo da uno script in e sostituisce l'alias si torna il nome generate
        /// Possiede una scadenza di 24 ore per la temp table
        /// </summary>
        /// <param name="script">script di creazione della tabella temporanea</param>
        /// <param name="db">database utilizzato</param>
        /// <param name="suffisso">suffisso della tabella temporanea</param>
        /// <returns></returns>
        public static string CreateTempTable(string script, string suffisso, Database db)
        {
            string temptable = "";
            string QueryInfo = "";
            try
            {
                //scarico le temp table scadute
                DropAllTempTable(db);

                temptable = "[_temp_" + Environment.MachineName + "_" + DateTime.Now.ToString("ddMMyyyyHHmmssffff") + "_" + suffisso + "]";

                // NOTA BENE : la DROP e le insert non devono essere fatti in due query separate
                //             sql server non e' stato fatto per usare altre statement tipo DDL, 
                //             la semplice drop da una exception di esecuzione lato sqlserver
                //             la cancellazione la si e' messa in una "sp" precedente alla statement corrente
                QueryInfo = " exec sp_executesql N'" + script.Replace("[" + suffisso + "]", temptable) + "'";

                db.ExecuteNonQuery(CommandType.Text, QueryInfo);
            }
            catch (Exception Ex)
            {
                Logger.Error("CreateTempTable - Errore nell'esecuzione della query: " + QueryInfo);
                Logger.Error(Ex.Message);
                Logger.Error(Ex);
            }
            return temptable;
        }
        /// <summary>
        /// Crea temp table basandosi sul datatable in input (da sostituire alla versione che riceve lo script .sql)
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="Dt"></param>
        /// <param name="db"></param>
        public static void CreateTempTable(string TableName, DataTable Dt, Database db)
        {
            DropTempTable(TableName, db);
            string script = "CREATE TABLE [" + TableName.Replace("]", "]]") + "] ( ";
            for (int i = 0; i <= Dt.Columns.Count - 1; i++)
            {
                if (i != 0) script += " , ";
                script += "[" + Dt.Columns[i].ColumnName.Replace("]", "]]") + "] ";
                if (Dt.Columns[i].DataType.ToString().Contains("String"))
                    script += "[NVARCHAR](MAX) NULL ";
                else if (Dt.Columns[i].DataType.ToString().Contains("Int"))
                    script += "[int] NULL ";
                else if (Dt.Columns[i].DataType.ToString().Contains("Double"))
                    script += "[Decimal](19,6) NULL ";
                else if (Dt.Columns[i].DataType.ToString().Contains("DateTime"))
                    script += "[DateTime] NULL ";
                else if (Dt.Columns[i].DataType.ToString().Contains("Decimal"))
                    script += "[Decimal](19,6) NULL ";
                else if (Dt.Columns[i].DataType.ToString().Contains("Byte"))
                    script += "[varbinary](MAX) NULL ";
                else if (Dt.Columns[i].DataType.ToString().Contains("Boolean"))
                    script += "[bit] NULL ";
                else if (Dt.Columns[i].DataType.ToString().Contains("Guid"))
                    script += "[uniqueidentifier] NULL ";
                else
                    Logger.Log(Dt.Columns[i].DataType.ToString());
            }
            script += " ) ";
            db.ExecuteNonQuery(CommandType.Text, script);
        }

        public static void DropTempTable(string tableName, Database db)
        {
            string dropquery = "IF " +
             " EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(@tablename) AND type in (N'U')) " +
             " BEGIN DROP TABLE [" + tableName.Replace("]", "]]") + "] END ";

            using (DbCommand cmd = db.GetSqlStringCommand(dropquery))
            {
                db.AddInParameter(cmd, "tablename", DbType.String, tableName);
                db.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Carica uno script .sql predefinito con nomescript.sql dalle risorse dell'assembly
        /// </summary>
        /// <param name="NomeScript">nome dello script .sql</param>
        /// <returns>ritorna la stringa dello script letto</returns>
        public static string LoadScriptDB(Assembly assembly, string NomeScript)
        {
            string script = "";
            
            System.IO.Stream stream = SysUtils.ExtractFileStream(NomeScript, assembly);
            StreamReader reader = new StreamReader(stream);
            script = reader.ReadToEnd();
            return script;
        }

        /// <summary>
        /// Legge lo script .sql predefinito con nomescript.sql e poi richiama CreateTempTable
        /// </summary>
        /// <param name="assembly">Assembly che contiene lo script</param>
        /// <param name="suffisso">Suffisso della tabella temporanea</param>
        /// <param name="db">Database SQL utilizzato</param>
        /// <returns></returns>
        public static string CreateTempTableFromManifest(Assembly assembly, string suffisso, Database db)
        {
            string script = LoadScriptDB(assembly, suffisso + ".sql");
            string query = CreateTempTable(script, suffisso, db);
            return query;
        }


        /// <summary>
        /// Calcola il totale degli sconti in cascata 
        /// esempio [40,20,10] -> 56.8
        /// </summary>
        /// <param name="sconti"></param>
        public static Decimal CalcolaScontiInCascata(decimal[] sconti)
        {
            Decimal prezzoCalcolato = Decimal.One;
            Decimal totaleSconto = Decimal.Zero;
            foreach (var scontoPossibile in sconti)
            { 
                prezzoCalcolato = prezzoCalcolato * (Decimal.One - ((scontoPossibile / 100) ));
            }
            totaleSconto = 100 * (Decimal.One - prezzoCalcolato);
            return totaleSconto;
        }

        /// <summary>
        /// Copia un campo di classi per fieldname (case insesitive) in un dataRow, alcuni attributi sono in sola lettura,
        /// non inscrive se la riga non ha un campo con lo stesso nome
        /// </summary>
        /// <param name="row"></param>
        /// <param name="target"></param>
        public static bool CopyObjectToDataRow(DataRow row, object target)
        {
            bool success = true;
            MemberInfo[] membersT = target.GetType().FindMembers(MemberTypes.Field | MemberTypes.Property, MemberAccess, null, null);

            foreach (MemberInfo mi in membersT)
            {
                string fieldName = mi.Name;
                if (!row.Table.Columns.Contains(fieldName))
                    continue;
                try
                {
                    if (mi.MemberType == MemberTypes.Field)
                    {
                        row[fieldName] = ((FieldInfo)mi).GetValue(target);
                    }
                    else if (mi.MemberType == MemberTypes.Property)
                    {
                        row[fieldName] = ((PropertyInfo)mi).GetValue(target, null);
                    }
                }
                catch {
                    success = false;
                }
            }
            return success;
        }

        public static void CopyObjectData(object source, object target)
        {
            CopyObjectData(source, target, MemberAccess);
        }

        public static void CopyObjectData(object source, object target, BindingFlags memberAccess)
        {
            CopyObjectData(source, target, memberAccess, null);
        }

        /// <summary>
        /// Fa una copia di un datatable
        /// </summary>
        /// <param name="table">datatable da copiare</param>
        /// <returns>datatable copiata</returns>
        public static DataTable CopyDataTable(DataTable table)
        {
              DataTable tableXmlCopy = new DataTable();
              MemoryStream str = new MemoryStream();
              MemoryStream strSchema = new MemoryStream();
              table.WriteXmlSchema(strSchema);
              table.WriteXml(str);
              str.Position = 0;
              strSchema.Position = 0;
              tableXmlCopy.ReadXmlSchema(strSchema);
              tableXmlCopy.ReadXml(str);
              return tableXmlCopy;
        }
        public static DataSet CopyDataSet(DataSet ds)
        {
            DataSet copyDs = new DataSet();
            for(int i = 0; i < ds.Tables.Count ; i++)
            {
                copyDs.Tables.Add(CopyDataTable(ds.Tables[i]));
            }
            return copyDs;
        }

        public static void CopyObjectData(object source, object target, BindingFlags memberAccess, string propertyExceptions)
        {
            if (!string.IsNullOrEmpty(propertyExceptions)) propertyExceptions = "," + propertyExceptions + ",";
            MemberInfo[] membersT = target.GetType().GetMembers(memberAccess);

            foreach (MemberInfo mi in membersT)
            {
                string fieldName = mi.Name;

                if (!string.IsNullOrEmpty(propertyExceptions) && propertyExceptions.Contains("," + fieldName + ","))
                {
                    continue;
                }

                if (mi.MemberType == MemberTypes.Field)//campoPubblico
                {
                    //get source field
                    FieldInfo fiSource = source.GetType().GetField(fieldName);
                    if (fiSource == null)
                        continue;
                    object objS = fiSource.GetValue(source);

                    ((FieldInfo)mi).SetValue(target, objS);
                }
                else if (mi.MemberType == MemberTypes.Property)//proprieta
                {
                    PropertyInfo piT = (mi as PropertyInfo);

                    //get source pi
                    PropertyInfo piSource = source.GetType().GetProperty(fieldName, memberAccess);
                    if (piSource == null)
                        continue;

                    if (piT.CanWrite && piSource.CanRead)
                    {
                        object valuePropS = piSource.GetValue(source, null);
                        piT.SetValue(target, valuePropS, null);
                    }
                }
            }
        }

        /// <summary>
        /// Popolo un oggetto a partire dalla query facendo il mapping delle colonne. Il matching viene eseguito sulle proprietà di tipo riga.
        /// </summary>
        /// <param name="reader">DataReader da cui leggere le informazioni nel formato chiave/valore</param>
        /// <param name="instance">Istanza dell'oggetto popolato</param>
        public static void DataReaderToObject(IDataReader reader, object instance, string fieldsToSkip)
        {
            if (string.IsNullOrEmpty(fieldsToSkip))
                fieldsToSkip = string.Empty;
            else
                fieldsToSkip = "," + fieldsToSkip + ",";

            fieldsToSkip = fieldsToSkip.ToLower();

            if (reader.IsClosed)
                throw new InvalidOperationException("DataReader passed to DataReaderToObject cannot be closed");

            // Lookup Fields
            PropertyInfo[] members = instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            // Loop through each property, leaving it empty if the column isn't found
            foreach (PropertyInfo pi in members)
            {
                // Make sure the accessors are available 
                if (!pi.CanRead || !pi.CanWrite)
                    continue;

                string colname= pi.Name;
                if (fieldsToSkip.Contains("," + colname.ToLower() + ",")){
                    continue;
                }
                object value = null;
                try
                {
                    value = reader[colname];
                    if (value is DBNull) value = null;
                }
                catch {
                    continue;
                }
                pi.SetValue(instance, value, null);
            }
        }
        public static List<TType> DataReaderToObjectList<TType>(IDataReader reader, string fieldsToSkip)
        {
            if (reader == null)
                return null;

            List<TType> list = new List<TType>();

            while (reader.Read())
            {
                TType obj = Activator.CreateInstance<TType>();
                DataUtils.DataReaderToObject(reader, obj, fieldsToSkip);
                list.Add(obj);
            }

            return list;
        }
        /// <summary>
        /// Inizializza le stringhe a vuoto e i numeri a 0, per evitare problemi nella sincronizzazione eventuale.
        /// Es. SQLSERVER inizializza automaticamente le stringhe a vuoto, per ogni riga nuova
        /// </summary>
        /// <param name="row"></param>
        public static void InitializeDataRowWithBlanks(DataRow row)
        {
            DataColumnCollection columns = row.Table.Columns;

            for (int i = 0; i < columns.Count; i++)
            {
                if(!row.IsNull(i)) //si inizializza solo se non e' gia' impostato dall'esterno perche' a null
                    continue;

                string type = columns[i].DataType.Name;

                if (type == "String") row[i] = String.Empty;
                else if (type.StartsWith("Int")) row[i] = 0;
                else if (type == "Byte") row[i] = 0;
                else if (type == "Decimal") row[i] = 0.00M;
                else if (type == "Double") row[i] = 0.000D;
                else if (type == "Boolean") row[i] = false;
                else if (type == "DateTime") row[i] = MinimumSqlDate;
            }
        }
        public static DateTime MinimumSqlDate = DateTime.Parse("01/01/1900");

        public static System.Type SqlTypeToDotNetType(System.Data.SqlDbType sqlType)
        {
            if (sqlType == System.Data.SqlDbType.NText
                || sqlType == System.Data.SqlDbType.Text
                || sqlType == System.Data.SqlDbType.VarChar
                || sqlType == System.Data.SqlDbType.NVarChar)
                return typeof(string);
            else if (sqlType == System.Data.SqlDbType.Int)
                return typeof(int);
            else if (sqlType == System.Data.SqlDbType.Decimal || sqlType == System.Data.SqlDbType.Money)
                return typeof(decimal);
            else if (sqlType == System.Data.SqlDbType.Bit)
                return typeof(bool);
            else if (sqlType == System.Data.SqlDbType.DateTime || sqlType == System.Data.SqlDbType.DateTime2)
                return typeof(DateTime);
            else if (sqlType == System.Data.SqlDbType.Char || sqlType == System.Data.SqlDbType.NChar)
                return typeof(char);
            else if (sqlType == System.Data.SqlDbType.Float)
                return typeof(double);
            else if (sqlType == System.Data.SqlDbType.Real)
                return typeof(float);
            else if (sqlType == System.Data.SqlDbType.BigInt)
                return typeof(long);
            else if (sqlType == System.Data.SqlDbType.Image)
                return typeof(byte[]);
            else if (sqlType == System.Data.SqlDbType.SmallInt)
                return typeof(short);
            else
                throw new InvalidCastException("Unable to convert " + sqlType.ToString() + " to .NET type.");

        }

        public static System.Type DbTypeToDotNetType(System.Data.DbType sqlType)
        {
            if (sqlType == System.Data.DbType.String
                || sqlType == System.Data.DbType.StringFixedLength
                || sqlType == System.Data.DbType.AnsiString
                )
                return typeof(string);
            else if (sqlType == System.Data.DbType.Int16
                || sqlType == System.Data.DbType.Int32
                )
                return typeof(int);
            else if (sqlType == System.Data.DbType.Int64)
                return typeof(long);
            else if (sqlType == System.Data.DbType.Decimal)
                return typeof(decimal);
            else if (sqlType == System.Data.DbType.Boolean)
                return typeof(bool);
            else if (sqlType == System.Data.DbType.DateTime
                || sqlType == System.Data.DbType.DateTime2
                || sqlType == System.Data.DbType.Date)
                return typeof(DateTime);
            else if (sqlType == System.Data.DbType.Single)
                return typeof(float);
            else if (sqlType == System.Data.DbType.Double)
                return typeof(double);
            else if (sqlType == System.Data.DbType.Binary)
                return typeof(byte[]);
            else if (sqlType == System.Data.DbType.SByte
                || sqlType == DbType.Byte)
                return typeof(byte);
            else if (sqlType == System.Data.DbType.Guid)
                return typeof(Guid);
            else
                throw new InvalidCastException("Unable to convert " + sqlType.ToString() + " to .NET type.");
        }

        /// <summary>
        /// converte un valore passato in un intero
        /// </summary>
        /// <param name="column">valore da convertire</param>
        /// <returns>ritorna un intero</returns>
        public static int ReadInt(object column)
        {
            int ret = 0;
            if (!(column is DBNull))
            {
                ret = (int)column;
            }
            return ret;
        }

        /// <summary>
        /// converte un valore passato in un intero corto a 16 bit
        /// </summary>
        /// <param name="column">valore da convertire</param>
        /// <returns>ritorna un intero</returns>
        public static Int16 ReadInt16(object column)
        {
            Int16 ret = 0;
            if (!(column is DBNull))
            {
                ret = (Int16)column;
            }
            return ret;
        }

        /// <summary>
        /// converte un valore passato in un doppio
        /// </summary>
        /// <param name="column">valore da convertire</param>
        /// <returns>ritorna un doppio</returns>
        public static double ReadDouble(object column)
        {
            double ret = 0;
            if (!(column is DBNull))
            {
                ret = (double)column;
            }
            return ret;
        }

        /// <summary>
        /// converte un valore passato in un intero
        /// </summary>
        /// <param name="column">valore da convertire</param>
        /// <returns>ritorna un intero</returns>
        public static Int32 ReadInt32(object column)
        {
            Int32 ret = 0;
            if (!(column is DBNull))
            {
                ret = (Int32)column;
            }
            return ret;
        }

        /// <summary>
        /// converte un valore passato in un intero a 64 bit
        /// </summary>
        /// <param name="column">valore da convertire</param>
        /// <returns>ritorna un intero a 64 bit</returns>
        public static Int64 ReadInt64(object column)
        {
            Int64 ret = 0;
            if (!(column is DBNull))
            {
                ret = (Int64)column;
            }
            return ret;
        }

        /// <summary>
        /// converte un valore passato in un decimal
        /// </summary>
        /// <param name="column">valore da convertire</param>
        /// <returns>ritorna un decimal</returns>
        public static decimal ReadDecimal(object column)
        {
            decimal ret = 0.00m;
            if (!(column is DBNull))
            {
                ret = (decimal)column;
            }
            return ret;
        }

        /// <summary>
        /// converte un valore passato in una stringa
        /// </summary>
        /// <param name="column">valore da convertire</param>
        /// <returns>ritorna una stringa</returns>
        public static string ReadString(object column, bool mantieniNull = false, bool nullAsEmptyString = false)
        {
            string ret = null;
            if (!(column is DBNull))
            {
                ret = (string)column;
            }
            else if (mantieniNull || nullAsEmptyString)
            {
                ret = "";
            }

            return ret;
        }

        /// <summary>
        /// converte un valore passato in un datatime
        /// </summary>
        /// <param name="column">valore da convertire</param>
        /// <returns>ritorna una datetime</returns>
        public static DateTime ReadDateTime(object column)
        {
            DateTime ret = MinimumSqlDate;
            if (!(column is DBNull))
            {
                ret = (DateTime)column;
            }
            return ret;
        }
        public static DataSet GetDSFromZip(ZipFile zipfile)
        {
            DataSet ds = new DataSet();
            for (int i = 0; i <= zipfile.Count-1; i++)
            {
                if (!ds.Tables.Contains(zipfile[i].Name) && zipfile[i].Name.ToUpper().EndsWith("XML"))
                {

                    string tablename = zipfile[i].Name.Substring(0, zipfile[i].Name.Length - 4).ToUpper();
                    ZipEntry xml = zipfile.GetEntry(zipfile[i].Name);
                    ZipEntry xsd = zipfile.GetEntry(tablename + ".xsd");
                    DataTable dt = new DataTable();
                    dt.ReadXmlSchema(zipfile.GetInputStream(xsd));
                    dt.ReadXml(zipfile.GetInputStream(xml));
                    dt.TableName = tablename;
                    ds.Tables.Add(dt);
                }
            }

            return ds;
        }

        /// <summary>
        /// da da un file un zip restituisce il primo file presente.
        /// </summary>
        /// <param name="zipfile"></param>
        /// <returns></returns>
        public static DataTable GetDataTableFromZip(ZipFile zipfile)
        {
            DataTable dt = new DataTable();
            string tablename = zipfile[0].Name.Substring(0, zipfile[0].Name.Length - 4).ToUpper();
            ZipEntry xml = zipfile.GetEntry(zipfile[0].Name);
            ZipEntry xsd = zipfile.GetEntry(tablename + ".xsd");
            dt.ReadXmlSchema(zipfile.GetInputStream(xsd));
            dt.ReadXml(zipfile.GetInputStream(xml));
            dt.TableName = tablename;
            return dt;
        }

        public static DataSet GetDSFromZipBytes(byte[] dati)
        {
            MemoryStream m = new MemoryStream(dati);
            ZipFile zipfile = new ZipFile(m);
            return GetDSFromZip(zipfile);
        }
        public static DataTable GetDataTableFromZipBytes(byte[] dati)
        {
            if (dati != null)
            {
                MemoryStream m = new MemoryStream(dati);
                ZipFile zipfile = new ZipFile(m);
                return GetDataTableFromZip(zipfile);
            }
            else
            {
                return null;
            }
        }
        public static byte[] GetZipFromDS(DataSet dati)
        {
            MemoryStream m = new MemoryStream();
            ZipFile zipfile = new ZipFile(m);
            zipfile.BeginUpdate();
            foreach (DataTable t in dati.Tables)
            {
                
                MemoryStream ms = new MemoryStream();
                MemoryStream mss = new MemoryStream();
                t.WriteXml(ms);
                t.WriteXmlSchema(mss);
                ms.Position = 0;
                mss.Position = 0;
                StaticSource st = new StaticSource(ms);
                StaticSource sts = new StaticSource(mss);
                zipfile.Add(st, t.TableName+".xml",CompressionMethod.Deflated);
                zipfile.Add(sts, t.TableName+".xsd", CompressionMethod.Deflated);
            }
            zipfile.CommitUpdate();
            m.Position = 0;
            return m.ToArray();
        }

        public static byte[] GetZipFromTable(DataTable table)
        {
            if (table != null)
            {
                MemoryStream m = new MemoryStream();
                ZipFile zipfile = new ZipFile(m);
                zipfile.BeginUpdate();

                MemoryStream ms = new MemoryStream();
                MemoryStream mss = new MemoryStream();
                table.WriteXml(ms);
                table.WriteXmlSchema(mss);
                ms.Position = 0;
                mss.Position = 0;
                StaticSource st = new StaticSource(ms);
                StaticSource sts = new StaticSource(mss);
                zipfile.Add(st, table.TableName + ".xml", CompressionMethod.Deflated);
                zipfile.Add(sts, table.TableName + ".xsd", CompressionMethod.Deflated);

                zipfile.CommitUpdate();

                m.Position = 0;
                return m.ToArray();
            }
            else
            {
                return null;
            }
        }
        public static string GetXmlStringFromDataTable(DataTable dt)
        {
            string testo = "";
            MemoryStream m = new MemoryStream();
            dt.WriteXml(m);
            m.Position = 0;
            System.IO.StreamReader R = new System.IO.StreamReader(m);
            testo = R.ReadToEnd();
            R.Close();
            R.Dispose();
            m.Close();
            m.Dispose();

            return testo; 

        }


        /// <summary>
        /// verifica se esiste la funzione scalare
        /// </summary>
        /// <param name="db">istanza del db</param>
        /// <param name="funcName">Nome della funzione</param>
        /// <returns>torna vero o falso</returns>
        public static bool ScalarFunctionExists(Database db, string funcName)
        {
            string sql = "SELECT count(*) FROM sys.objects WHERE object_id = OBJECT_ID(@name) AND type in (N'FN')";
            using (DbCommand cmd = db.GetSqlStringCommand(sql))
            {
                db.AddInParameter(cmd, "name", DbType.String, funcName);
                return ((int)db.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// verifica se esiste la funzione tabellare
        /// </summary>
        /// <param name="db">istanza del db</param>
        /// <param name="funcName">Nome della funzione</param>
        /// <returns>torna vero o falso</returns>
        public static bool FunctionExists(Database db, string funcName)
        {
            string sql = "SELECT count(*) FROM sys.objects WHERE object_id = OBJECT_ID(@name) AND type in (N'FN', N'TF')";
            using (DbCommand cmd = db.GetSqlStringCommand(sql))
            {
                db.AddInParameter(cmd, "name", DbType.String, funcName);
                return ((int)db.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// verifica se la stored procedure è presente
        /// </summary>
        /// <param name="db">istanza database</param>
        /// <param name="procName">nome della procedura da verificare</param>
        /// <returns>verita o falso se la proc esiste</returns>
        public static bool ProcedureExists(Database db, string procName)
        {
            string sql = "SELECT count(*) FROM sys.objects WHERE object_id = OBJECT_ID(@name) AND type in (N'P', N'PC')";
            using (DbCommand cmd = db.GetSqlStringCommand(sql))
            {
                db.AddInParameter(cmd, "name", DbType.String, procName);
                return ((int)db.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// Verifica se una view del db è presente
        /// </summary>
        /// <param name="db">istanza del db</param>
        /// <param name="viewName">view da verificare</param>
        /// <returns>ritorna valore booleano</returns>
        public static bool ViewExists(Database db, string viewName)
        {
            string sql = "SELECT count(*) FROM sys.objects WHERE object_id = OBJECT_ID(@name) AND type in (N'V')";
            using (DbCommand cmd = db.GetSqlStringCommand(sql))
            {
                db.AddInParameter(cmd, "name", DbType.String, viewName);
                return ((int)db.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// Verifica se un tipo utente è presente
        /// </summary>
        /// <param name="db">istanza del db</param>
        /// <param name="typeName">Tipo da verificare</param>
        /// <returns>ritorna valore booleano</returns>
        public static bool TypeExists(Database db, string typeName)
        {
            string sql = "SELECT count(*) FROM sys.types WHERE name = @name ";
            using (DbCommand cmd = db.GetSqlStringCommand(sql))
            {
                db.AddInParameter(cmd, "name", DbType.String, typeName);
                return ((int)db.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// verifica esistenza del trigger
        /// </summary>
        /// <param name="db">istanza del database</param>
        /// <param name="triggerName">nome del trigger</param>
        /// <returns>ritorna valore booleano</returns>
        public static bool TriggerExists(Database db, string triggerName)
        {
            string sql = "SELECT count(*) FROM sys.objects WHERE object_id = OBJECT_ID(@name) AND type in (N'TR')";
            using (DbCommand cmd = db.GetSqlStringCommand(sql))
            {
                db.AddInParameter(cmd, "name", DbType.String, triggerName);
                return ((int)db.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// Verifica l'esistenza della tabella utente nel db
        /// </summary>
        /// <param name="db">istanza del db</param>
        /// <param name="tableName">nome della tabella da verificare</param>
        /// <returns>ritorna valore booleano</returns>
        public static bool UserTableExists(Database db, string tableName)
        {
            string sql =
                "SELECT count(*) FROM sys.objects WHERE object_id = OBJECT_ID(@name) AND type in (N'U')";

            using (DbCommand cmd = db.GetSqlStringCommand(sql))
            {
                db.AddInParameter(cmd, "name", DbType.String, tableName);
                return ((int)db.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// Verifica l'esistenza di una colonna in una tabella utente nel db
        /// </summary>
        /// <param name="db">istanza del db</param>
        /// <param name="tableName">nome della tabella da verificare</param>
        /// <param name="columnName">nome della colonna da verificare</param>
        /// <returns>ritorna valore booleano</returns>
        public static bool ColumnExists(Database db, string tableName, string columnName)
        {
            string sql = "SELECT count(*) FROM sys.columns " +
                        "WHERE Name = @columnName " +
                        "AND Object_ID = Object_ID(@tableName)";
            using (DbCommand cmd = db.GetSqlStringCommand(sql))
            {
                db.AddInParameter(cmd, "columnName", DbType.String, columnName);
                db.AddInParameter(cmd, "tableName", DbType.String, "dbo." + tableName);
                return ((int)db.ExecuteScalar(cmd)) > 0;
            }

        }


        /// <summary>
        /// get an SqlCommand
        /// </summary>
        /// <param name="ConnectionString">database connection string</param>
        /// <param name="Sql">SQL code</param>
        /// <returns>SqlCommand</returns>
        public static SqlCommand GetSqlCommand(string ConnectionString, string Sql, params SqlParameter[] Parameters)
        {
            SqlCommand Command = new SqlCommand();

            Command.CommandText = Sql;

            try
            {
                Command.Connection = new SqlConnection(ConnectionString);
                Command.Connection.Open();
            }
            catch
            {
                return null;
            }

            if (Parameters != null)
            {
                foreach (SqlParameter p in Parameters)
                {
                    Command.Parameters.Add(p);
                }
            }
            return Command;
        }


        /// <summary>
        /// Get a data reader.
        /// </summary>
        /// <param name="ConnectionString">database connection string</param>
        /// <param name="Sql">SQL code</param>
        /// <returns>SqlDataReader</returns>
        public static SqlDataReader GetSqlDataReader(string ConnectionString, string Sql, params SqlParameter[] Parameters)
        {

            SqlCommand Command = GetSqlCommand(ConnectionString, Sql, Parameters);
            if (Command == null)
                return null;

            SqlDataReader Reader = null;

            try
            {
                Reader = Command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                CloseConnection(Command);
                return null;
            }
            return Reader;
        }

        /// <summary>
        /// Ottiene un datatable con una sola riga a partire dalle proprietà dell'oggetto passato
        /// </summary>
        /// <param name="tipo"></param>
        /// <param name="dati"></param>
        /// <returns></returns>
        public static DataTable GetDataTableFromObject(Type tipo, object dati)
        {
            if (dati != null)
            {
                DataTable DT = new DataTable();
                DT.TableName = tipo.ToString();
                PropertyInfo[] Pinfo = tipo.GetProperties();

                //prima aggiungo le colonne
                foreach (PropertyInfo p in Pinfo)
                {
                    if (p.PropertyType.Equals(typeof(int)) ||
                        p.PropertyType.Equals(typeof(decimal)) ||
                        p.PropertyType.Equals(typeof(double)) ||
                        p.PropertyType.Equals(typeof(char)) ||
                        p.PropertyType.Equals(typeof(string)) ||
                        p.PropertyType.Equals(typeof(long)) ||
                        p.PropertyType.Equals(typeof(DateTime)) ||
                        p.PropertyType.Equals(typeof(short)) ||
                        p.PropertyType.Equals(typeof(bool)) ||
                        p.PropertyType.Equals(typeof(DateTime?)) ||
                        p.PropertyType.Equals(typeof(byte[])) ||
                        p.PropertyType.IsEnum)
                    {
                        if (p.PropertyType.IsEnum)
                        {
                            DT.Columns.Add(p.Name, typeof(int));
                        }
                        else if (p.PropertyType.Equals(typeof(DateTime?)))
                        {
                            DT.Columns.Add(p.Name, typeof(DateTime));
                        }
                        else
                        {
                            DT.Columns.Add(p.Name, p.PropertyType);
                        }

                    }
                }

                //aggiungo la prima riga
                DT.Rows.Add(DT.NewRow());

                //aggiungo i valori
                foreach (PropertyInfo p in Pinfo)
                {
                    if (p.PropertyType.Equals(typeof(int)) ||
                       p.PropertyType.Equals(typeof(decimal)) ||
                       p.PropertyType.Equals(typeof(double)) ||
                       p.PropertyType.Equals(typeof(char)) ||
                       p.PropertyType.Equals(typeof(string)) ||
                       p.PropertyType.Equals(typeof(long)) ||
                       p.PropertyType.Equals(typeof(DateTime)) ||
                       p.PropertyType.Equals(typeof(short)) ||
                       p.PropertyType.Equals(typeof(bool)) ||
                       p.PropertyType.Equals(typeof(DateTime?)) ||
                       p.PropertyType.Equals(typeof(byte[])) ||
                       p.PropertyType.IsEnum)
                    {
                        if (p.PropertyType.IsEnum)
                        {
                            DT.Rows[0][p.Name] = (int)p.GetValue(dati, null);
                        }
                        else
                        {
                            DT.Rows[0][p.Name] = (p.GetValue(dati, null) == null) ? DBNull.Value : p.GetValue(dati, null);
                        }
                    }
                }
                return DT;
            }
            else
            {
                return null;
            }
        }


        public static DataTable GetDataTableFromObjects<T>(IEnumerable<T> list)
        {
            Type tipo = typeof(T);

            PropertyInfo[] Pinfo = tipo.GetProperties();
            DataTable tb = new DataTable();

            //prima aggiungo le colonne
            foreach (PropertyInfo p in Pinfo)
            {
                tb.Columns.Add(new DataColumn(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
            }

            //aggiungo i valori
            foreach (T obj in list)
            {
                var values = new object[Pinfo.Length];
                for (int i = 0; i < Pinfo.Length; i++)
                {
                    values[i] = Pinfo[i].GetValue(obj);
                }

                tb.Rows.Add(values);
            }

            return tb;
        }

        public static byte[] SerializzaList<T>(List<T> List)
        {
            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(ms, List);
            byte[] ofiltrobyte = ms.ToArray();
            ms.Close();
            return ofiltrobyte;
        }

        public static List<T> DeserializzaList<T>(byte[] ofiltrobyte)
        {
            MemoryStream ms = new MemoryStream(ofiltrobyte);
            List<T> List;
            BinaryFormatter bf = new BinaryFormatter();
            List = (List<T>)bf.Deserialize(ms);
            ms.Close();
            return List;
        }

        /// <summary>
        /// Metodo che converte un datatable in una lista di oggetti del tipo passato,
        /// valorizzando le proprietà che hanno lo stesso nome delle colonne
        /// </summary>
        /// <typeparam name="T">tipo oggetto disponibile</typeparam>
        /// <param name="dataTable">datatable da convertire</param>
        /// <returns>ritorna una lista di oggetti del tipo passato</returns>
        public static List<T> GetListFromDataTable<T>(DataTable dataTable) where T : new()
        {

            List<T> retlist = new List<T>();
            var columnsNames = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Cast<PropertyInfo>().Select(item => new
                                        {
                                            Name = item.Name,
                                            Type = Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType
                                        }).ToList();

            var dtlColumnNames = dataTable.Columns.Cast<DataColumn>().
                                Select(item => new {
                                    Name = item.ColumnName,
                                    Type = item.DataType
                                }).ToList();

            foreach (DataRow dataRow in dataTable.AsEnumerable().ToList()){
                var aTypedObjekt = new T();
                
                foreach (var v in dtlColumnNames)
                {

                    var propertyInfos = aTypedObjekt.GetType().GetProperty(v.Name); 

                    var item = columnsNames.Find(x => x.Name == v.Name);

                    if (item != null)
                    { 
                         if(propertyInfos.PropertyType== typeof(DateTime))
                            propertyInfos.SetValue(aTypedObjekt, ConvertToDateTime(dataRow[v.Name]), null);
                        else if(propertyInfos.PropertyType == typeof(int))
                            propertyInfos.SetValue(aTypedObjekt, ConvertToInt(dataRow[v.Name]), null);
                        else if (propertyInfos.PropertyType == typeof(long))
                            propertyInfos.SetValue(aTypedObjekt, ConvertToLong(dataRow[v.Name]), null);
                        else if (propertyInfos.PropertyType == typeof(decimal))
                            propertyInfos.SetValue(aTypedObjekt, ConvertToDecimal(dataRow[v.Name]), null);
                        else if (propertyInfos.PropertyType == typeof(string))
                        {
                            if (dataRow[v.Name] is DateTime)
                            {
                                propertyInfos.SetValue(aTypedObjekt, ConvertToDateString(dataRow[v.Name]), null);
                            }
                            else
                                propertyInfos.SetValue(aTypedObjekt, ConvertToString(dataRow[v.Name]), null);
                        }
                        

                    }
                }
                retlist.Add(aTypedObjekt);
            }
            return retlist;
           

        }
        private static string ConvertToDateString(object date)
        {
            if (date == null) return String.Empty;
            return Convert.ToDateTime(date).ToString();
        }
        private static string ConvertToString(object value)
        {
            return Convert.ToString(value ?? String.Empty);
        }
        private static int ConvertToInt(object value)
        {
            return Convert.ToInt32(value is DBNull ? 0 : value ?? 0);
        }
        private static long ConvertToLong(object value)
        {
            return Convert.ToInt64(value is DBNull ? 0 : value ?? 0);
        }
        private static decimal ConvertToDecimal(object value)
        {
            return Convert.ToDecimal(value is DBNull ? 0 : value ?? 0);
        }
        private static DateTime ConvertToDateTime(object date)
        {
            return Convert.ToDateTime(date is DBNull ? DateTime.MinValue : date ?? DateTime.MinValue);
        }

        /// <summary>
        /// Metodo che converte partendo da un datatable un oggetto
        /// Esempio di utilizzo:
        /// TESTATE tabella =new TESTATE();
        /// DataTable DT = 
        /// TESTATE dati=(TESTATE)(Utility.GetObjectFormDataTable(tabella.GetType(),DT));
        /// </summary>
        /// <param name="tipo">tipo dell'oggetto da ritornare</param>
        /// <param name="DT">datatable da convertire</param>
        /// <returns>ritorna un oggetto del tipo passato</returns>
        public static object GetObjectFormDataTable(Type tipo, DataTable DT)
        {
            object ret = ReflectionUtils.CreateInstanceFromType(tipo, null); 
            if (DT != null)
            {
                PropertyInfo[] Pinfo = tipo.GetProperties();
                foreach (PropertyInfo p in Pinfo)
                {
                    if (DT.Columns.Contains(p.Name))
                    {
                        DataColumn dc=DT.Columns[p.Name];
                        if (dc.AllowDBNull && dc.DataType==typeof(DateTime))
                        {
                            p.SetValue(ret, (DT.Rows[0][p.Name] == DBNull.Value) ? null : DT.Rows[0][p.Name], null);
                        }
                        else if (DT.Rows[0][p.Name].GetType().Equals(p.PropertyType))
                        {
                            p.SetValue(ret, DT.Rows[0][p.Name], null);
                        }
                        else if (p.PropertyType.IsEnum)
                        {
                            if (DT.Rows[0][p.Name].GetType().Equals(typeof(int)))
                            {
                                p.SetValue(ret,(int) DT.Rows[0][p.Name], null);
                            }
                        }
                    }
                }
            }
            return ret;
        }

        public static DataTable GetDataTable(string Tablename, string ConnectionString, string Sql, params SqlParameter[] Parameters)
        {

            SqlCommand Command = GetSqlCommand(ConnectionString, Sql, Parameters);
            if (Command == null)
                return null;

            SqlDataAdapter DA = new SqlDataAdapter(Command);
            DataTable DT = new DataTable(Tablename);

            try
            {
                try
                {
                    DA.Fill(DT);
                }
                catch
                {
                    return null;
                }
            }
            finally
            {
                CloseConnection(Command);
            }
            return DT;
        }

        /// <summary>
        /// Close the Connection
        /// </summary>
        /// <param name="Command">SqlCommand</param>
        public static void CloseConnection(SqlCommand Command)
        {
            if (Command.Connection != null && Command.Connection.State == ConnectionState.Open)
                Command.Connection.Close();
        }

        public static Boolean IsNumber(Object value)
        {
            return value is sbyte ||
                   value is byte ||
                   value is short ||
                   value is ushort ||
                   value is int ||
                   value is uint ||
                   value is long ||
                   value is ulong ||
                   value is float ||
                   value is double ||
                   value is decimal;
        }

        // Distinct in base alla chiave restituita da keySelector
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
        IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
