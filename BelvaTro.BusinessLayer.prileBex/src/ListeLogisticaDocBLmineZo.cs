/*
 * Saves a logistics list and mirrors its size quantities into a RiassortimentiRetail table on a
 * separate database. AddLista normalises the currency and lets the base class insert the list. It
 * then calls WriteMovmineZo and cancels the local list through another ListeLogisticaDocBL
 * instance. WriteMovmineZo reads one row per item size from the local database and works inside a
 * single transaction on the external connection. For each row it either increments the matching
 * size column of an open row found by getMovExist or inserts a new row. A failure inside the loop
 * rolls back the whole external write and makes AddLista return -1.
 */
using System;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using System.Data;
using BelvaTro.Common.Logging;
using BelvaTro.BusinessObjects;
using ICSharpCode.SharpZipLib.Zip;
using BelvaTro.Common.SAP;
using System.Data.SqlClient;
using BelvaTro.BusinessLayer.Server;

namespace BelvaTro.BusinessLayer._prileBex
{
    public class ListeLogisticaDocBLmineZo : ListeLogisticaDocBL
    {
        public override int AddLista(ListeDoc ListaLogistica)
        {
            // A DocCur of "##" is replaced by EUR before the base insert.
            if (ListaLogistica.DocCur == "##" || ListaLogistica.DocCur == "##")
            {
                ListaLogistica.DocCur = "EUR";
            }

            int docEntry = base.AddLista(ListaLogistica);

            // A non-positive docEntry from the base is returned unchanged, and nothing is written
            // to the external database.
            if (docEntry > 0)
            {
               
                bool Result = WriteMovmineZo(docEntry);
                
                // The list is cancelled whatever the write result was. A positive docEntry
                // returned by this method therefore refers to a list already passed to
                // CancellaLista.
                ListeLogisticaDocBL deleteListaBL = BLManager.GetInstance().GetBusinessManager<ListeLogisticaDocBL>();
                deleteListaBL.SetDatabase(database);
                deleteListaBL.CancellaLista(docEntry);

                if (Result == false)
                {
                    docEntry = -1;
                }
            }

            return docEntry;
        }

        /// <summary>
        /// Returns true when every row has been written and committed. On any exception inside the
        /// try it rolls back, logs and returns false, so the external table receives either all
        /// rows of the list or none.
        /// </summary>
        public bool WriteMovmineZo(int docentryLista)
        {
            bool Result = true;
            int m_docEntry;
            string m_ItemCode;
            string m_dalMag;
            string m_AlMag;
            int m_indtag;
            decimal m_quantity;
            string m_campacqu;
            SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string dbName = connStrBuilder.InitialCatalog;
            // The external connection string is stored in config under "MINEZOMOV" followed by
            // the local catalog name, so each local database points to its own target.
            string ConfigmineZoMov = BelvaTro.Common.SAP.PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + dbName);
            // The configuration value is used directly as the connection string of the external
            // SQL Server database.
            Database db4sMov = new Microsoft.Practices.EnterpriseLibrary.Data.Sql.SqlDatabase(ConfigmineZoMov);


            // When the customer has a store mapping in Pelbevo_owhs_s1 for the line's warehouse, that
            // store becomes the destination; otherwise the line's own WhsCode is used. There is
            // one row per size quantity from pelbevo_docmis_liste.
            string SqlStr = @"SELECT a.objtype, a.Docentry, a.docdate, b.ItemCode, isnull(d.WhsCode, b.WhsCode) as WhsCode, dalmagaz, indtag, c.quantity, a.campacqu
                            FROM PELBEVO_Lista_T a  with (nolock) 
                                join [PELBEVO_LISTA_R] b  with (nolock) on a.docentry = b.docentry  
                                join pelbevo_docmis_liste c  with (nolock) on b.docentry = c.docentry and b.linenum = c.linenum 
                                left join Pelbevo_owhs_s1 d  with (nolock) on d.BpAssociato = a.CardCode and d.MagArrivo = b.whsCode       
                             where a.docentry = " + docentryLista.ToString();

            string sqlUpdate = string.Empty;
            string SqlStrInsert = string.Empty;
            int movID;

            // The connection and transaction are opened before the try. A failure to connect or to
            // begin the transaction therefore reaches AddLista as an exception instead of a false
            // result. Once they are open, the finally block closes and disposes the connection.
            DbConnection c4sConn = db4sMov.CreateConnection();
            c4sConn.Open();

            DbTransaction tra4s = c4sConn.BeginTransaction();
            try
            {
                using (DbCommand cmd = database.GetSqlStringCommand(SqlStr))
                {
                    using (DbCommand cmd4s = c4sConn.CreateCommand())
                    {
                        // The parameters are declared once and reused by every update and insert.
                        // Each statement assigns only the values its own text references.
                        db4sMov.AddInParameter(cmd4s, "Cd_Lista", DbType.Int32);
                        db4sMov.AddInParameter(cmd4s, "DataLista", DbType.DateTime);
                        db4sMov.AddInParameter(cmd4s, "Cd_MagCap", DbType.String);
                        db4sMov.AddInParameter(cmd4s, "Cd_MagNeg", DbType.String);
                        db4sMov.AddInParameter(cmd4s, "Cd_Stagione", DbType.String);
                        db4sMov.AddInParameter(cmd4s, "Id_BarCode", DbType.Int32);
                        db4sMov.AddInParameter(cmd4s, "Tg", DbType.Int32);
                        db4sMov.AddInParameter(cmd4s, "DataWrite", DbType.DateTime);
                        db4sMov.AddInParameter(cmd4s, "ID", DbType.Int32);

                        // The local read runs outside the external transaction. Only the writes to
                        // RiassortimentiRetail take part in that transaction.
                        using (IDataReader iData = database.ExecuteReader(cmd))
                        {
                            while (iData.Read())
                            {
                                m_ItemCode = "";
                                m_dalMag = "";
                                m_AlMag = "";
                                m_indtag = -1;
                                m_campacqu = "";
                                m_quantity = 0;
                                movID = -1;
                                m_docEntry = -1;

                                m_docEntry = DataUtils.ReadInt(iData["Docentry"]);
                                m_ItemCode = DataUtils.ReadString(iData["ItemCode"], true);
                                m_dalMag = DataUtils.ReadString(iData["dalmagaz"], true);
                                m_AlMag = DataUtils.ReadString(iData["WhsCode"], true);
                                m_indtag = DataUtils.ReadInt(iData["indtag"]);
                                m_quantity = DataUtils.ReadDecimal(iData["quantity"]);
                                m_campacqu = DataUtils.ReadString(iData["campacqu"], true);

                                // The lookup uses the same connection and transaction, so it sees
                                // rows inserted earlier in this loop. For example, item 1234 with
                                // size 3 quantity 2 and then size 5 quantity 1 first inserts a row
                                // with Tg3 = 2, then finds that row and adds 1 to Tg5.
                                movID = getMovExist(m_docEntry, m_ItemCode, m_dalMag, m_AlMag, ref c4sConn, ref tra4s, ref db4sMov);
                       
                                if (movID > 0)
                                {
                                    // The size index selects the column, Tg1 to Tg30, and the
                                    // quantity is added to the value already stored there. The
                                    // cast to int drops any fractional quantity, so 2.9 adds 2.
                                    sqlUpdate = @"UPDATE [RiassortimentiRetail]
                                                         SET [Tg" + m_indtag.ToString() + @"] = [Tg" + m_indtag.ToString() + @"] + @Tg      
                                                         WHERE ID = @ID ";
                                    cmd4s.CommandText = sqlUpdate;
                                    db4sMov.SetParameterValue(cmd4s, "Tg", (int)m_quantity);
                                    db4sMov.SetParameterValue(cmd4s, "ID", movID);
                                    db4sMov.ExecuteNonQuery(cmd4s, tra4s);
                                }
                                else
                                {
                                    SqlStrInsert = @"INSERT INTO [RiassortimentiRetail]
                                                        ([Cd_Lista],[DataLista],[Cd_MagCap],[Cd_MagNeg],[Cd_Stagione],[Id_BarCode],[Tg1],[Tg2],[Tg3],[Tg4],[Tg5]
                                                        ,[Tg6],[Tg7],[Tg8],[Tg9],[Tg10],[Tg11],[Tg12],[Tg13],[Tg14],[Tg15],[Tg16],[Tg17]
                                                        ,[Tg18],[Tg19],[Tg20],[Tg21],[Tg22],[Tg23],[Tg24],[Tg25],[Tg26],[Tg27],[Tg28],[Tg29]
                                                        ,[Tg30],[DataWrite]) 
                                                        VALUES 
                                                        (@Cd_Lista, @DataLista, @Cd_MagCap, @Cd_MagNeg, @Cd_Stagione, @Id_BarCode, ";

                                    // Builds the thirty size values in column order: only the
                                    // column matching indtag receives @Tg, and all others get 0.
                                    // An indtag outside 1 to 30 leaves every size column at 0.
                                    for (int indCampo = 1; indCampo <= 30; indCampo++)
                                    {
                                        if (indCampo == m_indtag)
                                        {
                                            SqlStrInsert = SqlStrInsert + " @Tg, ";
                                        }
                                        else
                                        {
                                            SqlStrInsert = SqlStrInsert + " 0, ";
                                        }
                                    }

                                    SqlStrInsert = SqlStrInsert + " @DataWrite)";

                                    cmd4s.CommandText = SqlStrInsert;
                                    db4sMov.SetParameterValue(cmd4s, "Cd_Lista", m_docEntry);
                                    db4sMov.SetParameterValue(cmd4s, "DataLista", DataUtils.ReadDateTime(iData["docdate"]));
                                    db4sMov.SetParameterValue(cmd4s, "Cd_MagCap", m_dalMag);
                                    db4sMov.SetParameterValue(cmd4s, "Cd_MagNeg", m_AlMag);
                                    db4sMov.SetParameterValue(cmd4s, "Cd_Stagione", m_campacqu);
                                    // ItemCode must parse as an integer barcode. A non-numeric
                                    // code throws, which rolls back the whole list.
                                    db4sMov.SetParameterValue(cmd4s, "Id_BarCode", int.Parse(m_ItemCode));
                                    db4sMov.SetParameterValue(cmd4s, "Tg", (int)m_quantity);
                                    db4sMov.SetParameterValue(cmd4s, "DataWrite", DateTime.Now);
                                    db4sMov.ExecuteNonQuery(cmd4s, tra4s);
                                }
                            }
                        }
                    }
                }

                // The commit happens only after every row has been read and written, so all rows
                // of the list become visible together.
                tra4s.Commit();

            }
            catch (Exception ex)
            {
                tra4s.Rollback();
                Logger.Log("Eccezione generata da WriteMovmineZo: " + ex.Message.ToString());
                Result = false;
            }
            finally
            {
                c4sConn.Close();
                c4sConn.Dispose();
            }
            return Result;
        }

        /// <summary>
        /// Returns the ID of the first row with the same list, barcode, source and destination
        /// warehouse whose Trattato is null or empty, or -1 when there is none. Rows with any
        /// Trattato value are never reused, so the caller inserts a new row instead. Errors are
        /// logged and rethrown as a new Exception that carries only the message, which makes
        /// WriteMovmineZo roll back.
        /// </summary>
        private int getMovExist(int docentry, string ItemCode, string dalMag, string AlMag, ref DbConnection conn, ref DbTransaction trans, ref Database db4sMov)
        {
            int ID = -1;

            string sql = "SELECT ID FROM RiassortimentiRetail with (nolock) WHERE Cd_Lista = @docLista and Id_Barcode = @ItemCode and Cd_MagCap = @dalMag and Cd_MagNeg = @alMag and isnull(Trattato,'') = ''  ";

            try
            {
                using (DbCommand cmd1 = conn.CreateCommand())
                {
                    cmd1.CommandText = sql;
                    db4sMov.AddInParameter(cmd1, "docLista", DbType.Int32, docentry);
                    db4sMov.AddInParameter(cmd1, "ItemCode", DbType.Int32, int.Parse(ItemCode));
                    db4sMov.AddInParameter(cmd1, "dalMag", DbType.String, dalMag);
                    db4sMov.AddInParameter(cmd1, "alMag", DbType.String, AlMag);

                    using (IDataReader iData2 = db4sMov.ExecuteReader(cmd1, trans))
                    {
                        if (iData2.Read())
                        {
                            ID = DataUtils.ReadInt32(iData2["ID"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Eccezione generata da getMovExist: " + ex.Message.ToString());
                throw new Exception("Eccezione generata da getMovExist " + ex.Message);
            }

            return ID;

        }
    }
}
