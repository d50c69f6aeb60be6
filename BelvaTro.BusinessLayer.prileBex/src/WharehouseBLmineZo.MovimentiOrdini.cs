/*
 * Writes warehouse movements into a MovimentiRetail table in a second database. That database's
 * connection string comes from the config entry "MINEZOMOV" plus the catalog name of the class's
 * main connection. WriteOrdmineZo walks a document's detail rows and, for each row with a nonzero
 * quantity, either adds the quantity to a size column of a matching row found by getMovExist or
 * inserts a new row, collecting the IDs it touched. WriteCaricoGenerico and WriteUscitaGenerica
 * stamp a batch with the current tick, write it with object type "59" or "60", register the
 * returned IDs and then delete the batch by that tick. CheckTransfRecordExists looks for an
 * already recorded transfer, first in MovimentiRetail and then in the VS_MagCapMovB1 view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Common.SAP;
using System.Data.SqlClient;

namespace BelvaTro.BusinessLayer._prileBex
{
    public partial class WharehouseBLmineZo : WarehousesBL
    {
      
        /// <summary>
        /// Returns the IDs of the MovimentiRetail rows updated or inserted for this document.
        /// Header values come only from the first row of testata, so an empty header table throws.
        /// tick is written on every inserted row and is part of the lookup, so only rows carrying
        /// the same tick can be merged.
        /// </summary>
        public List<int> WriteOrdmineZo(DataTable testata, DataTable righe, string WExtFrom, long tick, string ObjType)
        {
            // An updated ID is added only if it is not already in the list. An inserted ID is new,
            // so each ID appears at most once.
            List<int> ids = new List<int>();
            int Qta;
            
            string itemcode;
            string MagNeg;
            string MagDest;

            int Tg;
            decimal valTg;
            int IDMov;

            // Counts inserts only and becomes NumRiga. For example, rows that insert, update,
            // insert get NumRiga "1" and "2", because the update does not use up a number.
            int rnum = 0;
            string Cd_MovR;
            string Valuta;
            decimal Cambio;
            DateTime DataDoc;
            
            // When the column exists its value is cast to DateTime, so a DBNull there throws.
            // Without the column, today's date is used.
            if (testata.Columns.Contains("TaxDate"))
            {
                DataDoc = (DateTime)testata.Rows[0]["TaxDate"];
            }
            else
            {
                DataDoc = DateTime.Today;
            }
            // NUMDDT must exist in the header. Every inserted row gets this same NumDoc.
            string NumDoc = testata.Rows[0]["NUMDDT"].ToString();


            int NumOA;
            int NRigaOA;
            int FrazOA;
            int Collo;

            // The catalog name of the main connection picks the "MINEZOMOV<catalog>" entry in
            // the config file. If that entry is missing, a NullReferenceException is thrown.
            SqlConnectionStringBuilder csb = new System.Data.SqlClient.SqlConnectionStringBuilder(this.database.ConnectionString);
            string azienda = csb.InitialCatalog;

            String connectStringMOV = ConfigurationManager.ConnectionStrings["MINEZOMOV" + azienda].ConnectionString;
            Database db4sMov = new SqlDatabase(connectStringMOV);

            string dynamicStatement = "";
            string dynamicStatementU = "";


            // One command serves every row. All parameters are declared once with "*" as
            // placeholder text, and each UPDATE or INSERT only replaces CommandText and sets the
            // values its statement uses.
            using (DbCommand cmd = db4sMov.GetSqlStringCommand("*"))
            {
                db4sMov.AddInParameter(cmd, "Cd_MovR", DbType.String);
                db4sMov.AddInParameter(cmd, "Cd_MagNeg", DbType.String);
                db4sMov.AddInParameter(cmd, "Cd_MagDest", DbType.String);
                db4sMov.AddInParameter(cmd, "ObjType", DbType.String);
                db4sMov.AddInParameter(cmd, "NumDoc", DbType.String);
                db4sMov.AddInParameter(cmd, "NumRiga", DbType.String);
                db4sMov.AddInParameter(cmd, "DataDoc", DbType.DateTime);
                db4sMov.AddInParameter(cmd, "Id_BarCode", DbType.Int32);
                db4sMov.AddInParameter(cmd, "Cd_TipoDoc", DbType.String);
                db4sMov.AddInParameter(cmd, "Valuta", DbType.String);
                db4sMov.AddInParameter(cmd, "Cambio", DbType.Decimal);
                db4sMov.AddInParameter(cmd, "tick", DbType.Int64);
                db4sMov.AddInParameter(cmd, "NumOA", DbType.Int32);
                db4sMov.AddInParameter(cmd, "NRigaOA", DbType.Int32);
                db4sMov.AddInParameter(cmd, "FrazOA", DbType.Int32);
                db4sMov.AddInParameter(cmd, "Collo", DbType.Int32);
                db4sMov.AddInParameter(cmd, "Tg", DbType.Int32);
                db4sMov.AddInParameter(cmd, "ValTg", DbType.Decimal);
                db4sMov.AddInParameter(cmd, "ID", DbType.Int32);

                String causale;
                // A non-null Causale in the header becomes the movement code for every row.
                // Otherwise a default is chosen per object type below.
                if (testata.Columns.Contains("Causale") && testata.Rows[0]["Causale"] != DBNull.Value)
                {
                    causale = testata.Rows[0]["Causale"].ToString();
                } else
                {
                    causale = "";
                }
                foreach (DataRow oRow in righe.Rows)
                {
                    #region "dichiarazioni"
                    itemcode = "";
                    MagNeg = "";
                    MagDest = "";

                    Tg = -1;
                    valTg = 0;
                    Qta = 0;
                    IDMov = -1;
                    Cd_MovR = "";
                    // ObjType "22" defaults to "EN" and any other type defaults to "OC". A causale
                    // of only spaces counts as empty, while a non-blank one is used untrimmed.
                    if (ObjType == "22")
                    {
                        if (causale.Trim() != "")
                        {
                            Cd_MovR = causale;
                        }
                        else
                        {
                            Cd_MovR = "EN";
                        }
                    }
                    else
                    {
                        if (causale.Trim() != "")
                        {
                            Cd_MovR = causale;
                        }
                        else
                        {
                            Cd_MovR = "OC";
                        }
                    }
                    // Currency is fixed to EUR with an exchange rate of 1 for every row.
                    Valuta = "EUR";
                    Cambio = 1;
                    // The order keys are reset for each row, so a row lacking one of these columns
                    // gets 0 rather than the previous row's value.
                    NumOA = 0;
                    NRigaOA = 0;
                    FrazOA = 0;
                    Collo = 0;
                    #endregion "dichiarazioni"


                    // ItemCode must be a string. It is later passed to int.Parse for Id_BarCode
                    // and the lookup, so non-numeric codes throw.
                    itemcode = (string)oRow["ItemCode"];
                    // The source warehouse is always WExtFrom and the destination is an empty
                    // string. The empty string is also what getMovExist matches on.
                    MagNeg = WExtFrom;
                    MagDest = "";

                    // INDTAG picks which of the size columns Tg1..Tg30 receives the quantity. It
                    // must be a boxed int for the cast.
                    Tg = (int)oRow["INDTAG"];
                    // The value is parsed from its text, so it must be an integer. Text such as
                    // "2.5" makes int.Parse throw.
                    Qta = int.Parse(oRow["QtaRiscontro"].ToString());
                    valTg = 0;

                    //Metto il valore assoluto in quanto i valori negativi verranno gestiti con calorematico nel segno
                    Qta = Math.Abs(Qta);
                    // A row whose quantity is zero writes nothing and adds no ID to the result.
                    if (Qta > 0) {
                        // These columns are optional. When present they must hold int values,
                        // because they are cast directly.
                        if (oRow.Table.Columns.Contains("DocNum"))
                        {
                            NumOA = (int)oRow["DocNum"];
                        }
                        if (oRow.Table.Columns.Contains("LineNum"))
                        {
                            NRigaOA = (int)oRow["LineNum"];
                        }
                        if (oRow.Table.Columns.Contains("Frazione"))
                        {
                            FrazOA = (int)oRow["Frazione"];
                        }

                        if (oRow.Table.Columns.Contains("Collo"))
                        {
                            Collo = (int)oRow["Collo"];
                        }


                        // Matches on item, warehouses, movement code, tick, object type, Collo and
                        // the three order keys, and returns -1 when nothing matches. Exceptions
                        // from the lookup propagate out of this method.
                        IDMov = getMovExist(itemcode, MagNeg, MagDest, Cd_MovR, db4sMov, tick, ObjType, Collo, FrazOA, NRigaOA, NumOA);
                        if (IDMov > 0)
                        {
                            // The size number is concatenated into the column names. For Tg = 3,
                            // @Tg is added to Tg3 and ValTg3 is set to @ValTg, which is always 0
                            // here. Two rows for the same item and size therefore sum their
                            // quantities.
                            dynamicStatementU = @"UPDATE [MovimentiRetail]
                                             SET [Tg" + Tg.ToString() + "] = [Tg" + Tg.ToString() + "] + @Tg, [ValTg" + Tg.ToString() + "] = @ValTg      " +
                                             " WHERE ID = @ID ";
                            cmd.CommandText = dynamicStatementU;
                            db4sMov.SetParameterValue(cmd, "Tg", Qta);
                            db4sMov.SetParameterValue(cmd, "ValTg", valTg);
                            db4sMov.SetParameterValue(cmd, "ID", IDMov);
                            db4sMov.ExecuteNonQuery(cmd);
                            // Several detail rows can merge into the same ID, so the check keeps
                            // the list free of repeats.
                            if (!ids.Contains(IDMov))
                            {
                                ids.Add(IDMov);
                            }

                        }
                        else
                        {
                            rnum = rnum + 1;

                            // The fixed columns come first, then value pairs for the 30 sizes are
                            // appended by the loop below.
                            dynamicStatement = @"INSERT INTO [MovimentiRetail]
                                           ([Cd_MovR],[Cd_MagNeg],[Cd_MagDest],[ObjType],[NumDoc],[NumRiga],[DataDoc],[Id_BarCode] 
                                           ,[Cd_TipoDoc],[Valuta],[Cambio],[Tick]
                                           ,[NumOA],[NRigaOA],[FrazOA],[Collo]                                               
                                           ,[Tg1],[ValTg1],[Tg2],[ValTg2],[Tg3],[ValTg3],[Tg4],[ValTg4]
                                           ,[Tg5],[ValTg5],[Tg6],[ValTg6],[Tg7],[ValTg7],[Tg8],[ValTg8]
                                           ,[Tg9],[ValTg9],[Tg10],[ValTg10],[Tg11],[ValTg11],[Tg12],[ValTg12]
                                           ,[Tg13],[ValTg13],[Tg14],[ValTg14],[Tg15],[ValTg15],[Tg16],[ValTg16]
                                           ,[Tg17],[ValTg17],[Tg18],[ValTg18],[Tg19],[ValTg19],[Tg20],[ValTg20]
                                           ,[Tg21],[ValTg21],[Tg22],[ValTg22],[Tg23],[ValTg23],[Tg24],[ValTg24]
                                           ,[Tg25],[ValTg25],[Tg26],[ValTg26],[Tg27],[ValTg27],[Tg28],[ValTg28]
                                           ,[Tg29],[ValTg29],[Tg30] ,[ValTg30]                                                           
                                           )
                                         VALUES
                                           (@Cd_MovR, @Cd_MagNeg, @Cd_MagDest, @ObjType, @NumDoc, @NumRiga, @DataDoc, @Id_BarCode, @Cd_TipoDoc, @Valuta, @Cambio, @tick, @NumOA, @NRigaOA, @FrazOA, @Collo
                                          ";

                            // Only the pair at position Tg gets the parameters; every other pair
                            // is literal zeros. For Tg = 2 the tail reads ",0 ,0 ,@Tg ,@ValTg ,0
                            // ,0 …". A Tg outside 1..30 inserts a row whose sizes are all zero.
                            for (int iTagnum = 1; iTagnum <= 30; iTagnum++)
                            {
                                if (iTagnum == Tg)
                                {
                                    dynamicStatement = dynamicStatement + " ,@Tg ";
                                    dynamicStatement = dynamicStatement + " ,@ValTg ";
                                }
                                else
                                {
                                    dynamicStatement = dynamicStatement + " ,0 ,0 ";
                                }
                            }
                            // SCOPE_IDENTITY returns the identity generated by this INSERT in the
                            // same scope, which ExecuteScalar then reads back as the new ID.
                            dynamicStatement = dynamicStatement + " ) SELECT SCOPE_IDENTITY() AS IDmov ";
                            cmd.CommandText = dynamicStatement;

                            db4sMov.SetParameterValue(cmd, "Cd_MovR", Cd_MovR);
                            db4sMov.SetParameterValue(cmd, "Cd_MagNeg", MagNeg);
                            db4sMov.SetParameterValue(cmd, "Cd_MagDest", MagDest);
                            db4sMov.SetParameterValue(cmd, "ObjType", ObjType);
                            db4sMov.SetParameterValue(cmd, "NumDoc", NumDoc);
                            db4sMov.SetParameterValue(cmd, "NumRiga", rnum.ToString());
                            db4sMov.SetParameterValue(cmd, "DataDoc", DataDoc);
                            db4sMov.SetParameterValue(cmd, "Id_BarCode", int.Parse(itemcode));
                            // Cd_TipoDoc is given the same code as Cd_MovR.
                            db4sMov.SetParameterValue(cmd, "Cd_TipoDoc", Cd_MovR);
                            db4sMov.SetParameterValue(cmd, "Valuta", Valuta);
                            db4sMov.SetParameterValue(cmd, "Cambio", Cambio);
                            db4sMov.SetParameterValue(cmd, "tick", tick);
                            db4sMov.SetParameterValue(cmd, "NumOA", NumOA);
                            db4sMov.SetParameterValue(cmd, "NRigaOA", NRigaOA);
                            db4sMov.SetParameterValue(cmd, "FrazOA", FrazOA);
                            db4sMov.SetParameterValue(cmd, "Collo", Collo);
                            db4sMov.SetParameterValue(cmd, "Tg", Qta);
                            db4sMov.SetParameterValue(cmd, "ValTg", valTg);
                            // The scalar is parsed through its text, so a null result throws. Only
                            // a positive ID is recorded.
                            IDMov = int.Parse(db4sMov.ExecuteScalar(cmd).ToString());
                            if (IDMov > 0)
                            {
                                ids.Add(IDMov);
                            }
                        }

                    }
                    
                }
            }

            return ids;
        }

        /// <summary>
        /// Finds a movement by item, warehouses, movement code, tick, object type and Collo,
        /// without the order keys. Returns -1 when no row matches. Any error is logged and rethrown
        /// as a plain Exception that carries only the message.
        /// </summary>
        private int getMovExist(string ItemCode, string dalMag, string alMag, string Cd_MovR, Database db4sMov, long tick, string ObjType, int Collo)
        {
            int ID = -1;
            // The nolock hint reads without waiting on locks, so uncommitted rows can also be
            // matched.
            string strSelectStatement = @"SELECT ID FROM MovimentiRetail with (nolock)
                               WHERE tick = @tick and Id_BarCode = @ItemCode 
                                and Cd_MagNeg = @Mag and Cd_MagDest = @AlMag and Cd_MovR = @Cd_MovR 
                                and ObjType = @ObjType and Collo = @Collo ";
            try
            {
                using (DbCommand command = db4sMov.GetSqlStringCommand(strSelectStatement))
                {
                    // ItemCode is parsed inside the try, so a non-numeric code is also logged and
                    // rethrown by the catch below.
                    db4sMov.AddInParameter(command, "ItemCode", DbType.Int32, int.Parse(ItemCode));
                    db4sMov.AddInParameter(command, "Mag", DbType.String, dalMag);
                    db4sMov.AddInParameter(command, "AlMag", DbType.String, alMag);
                    db4sMov.AddInParameter(command, "Cd_MovR", DbType.String, Cd_MovR);
                    db4sMov.AddInParameter(command, "tick", DbType.Int64, tick);
                    db4sMov.AddInParameter(command, "ObjType", DbType.String, ObjType);
                    db4sMov.AddInParameter(command, "Collo", DbType.Int32, Collo);
                    using (IDataReader reader = db4sMov.ExecuteReader(command))
                    {
                        // Only the first row read is used, even if several rows match.
                        if (reader.Read())
                        {
                            ID = DataUtils.ReadInt32(reader["ID"]);
                        }
                    }
                }
            } catch (Exception e)
            {
                Logger.Log("Eccezione generata da getMovExist: " + e.Message.ToString());
                throw new Exception("Eccezione generata da getMovExist " + e.Message);
            }
            return ID;
        }


        private int getMovExist(string ItemCode, string dalMag, string alMag, string Cd_MovR, Database db4sMov, long tick, string ObjType, int Collo, int FrazOA, int NRigaOA, int NumOA)
        {
            int ID = -1;
            string strSelectStatement = @"SELECT ID FROM MovimentiRetail  with (nolock) 
                               WHERE tick = @tick and Id_BarCode = @ItemCode 
                                and Cd_MagNeg = @Mag and Cd_MagDest = @AlMag and Cd_MovR = @Cd_MovR 
                                and ObjType = @ObjType and Collo = @Collo and FrazOA = @FrazOA and NRigaOA = @NRigaOA and NumOA = @NumOA";
            try
            {
                using (DbCommand command = db4sMov.GetSqlStringCommand(strSelectStatement))
                {
                    db4sMov.AddInParameter(command, "ItemCode", DbType.Int32, int.Parse(ItemCode));
                    db4sMov.AddInParameter(command, "Mag", DbType.String, dalMag);
                    db4sMov.AddInParameter(command, "AlMag", DbType.String, alMag);
                    db4sMov.AddInParameter(command, "Cd_MovR", DbType.String, Cd_MovR);
                    db4sMov.AddInParameter(command, "tick", DbType.Int64, tick);
                    db4sMov.AddInParameter(command, "ObjType", DbType.String, ObjType);
                    db4sMov.AddInParameter(command, "Collo", DbType.Int32, Collo);

                    db4sMov.AddInParameter(command, "FrazOA", DbType.Int32, FrazOA);
                    db4sMov.AddInParameter(command, "NRigaOA", DbType.Int32, NRigaOA);
                    db4sMov.AddInParameter(command, "NumOA", DbType.Int32, NumOA);

                    using (IDataReader reader = db4sMov.ExecuteReader(command))
                    {
                        if (reader.Read())
                        {
                            ID = DataUtils.ReadInt32(reader["ID"]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("Eccezione generata da getMovExist: " + e.Message.ToString());
                throw new Exception("Eccezione generata da getMovExist " + e.Message);
            }
            return ID;
        }

        /// <summary>
        /// Reads NumDoc from 4S_DA_RISCONTRARE in the main database. Returns "-1" when no row has
        /// that ID or when the query fails; failures are logged and not rethrown.
        /// </summary>
        private string GetNumDoc(int docentry)
        {
            {
                string NumDoc = "-1";
                string strSelectStatement = @"SELECT NumDoc FROM [4S_DA_RISCONTRARE]  with (nolock) 
                               WHERE ID = @ID ";  
                try
                {
                    using (DbCommand command = this.database.GetSqlStringCommand(strSelectStatement))
                    {
                        this.database.AddInParameter(command, "ID", DbType.Int32, docentry);
                        using (IDataReader reader = this.database.ExecuteReader(command))
                        {
                            if (reader.Read())
                            {
                                NumDoc = DataUtils.ReadString(reader["NumDoc"], true);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("Eccezione generata da GetNumDoc: " + e.Message.ToString());
                }
                return NumDoc;
            }
        }


         /// <summary>
         /// Reads Collo for the given ID from the main database. isnull turns a null Collo into 0,
         /// and 0 is also returned when no row matches or the query fails, which is only logged.
         /// </summary>
         private int GetCollo(int docentry)
        {
            int Collo = 0;
            string strSelectStatement = @"SELECT isnull(Collo, 0) as Collo 
                               FROM [4S_DA_RISCONTRARE]  with (nolock) 
                               WHERE ID = @ID ";
            try
            {
                using (DbCommand command = this.database.GetSqlStringCommand(strSelectStatement))
                {
                    this.database.AddInParameter(command, "ID", DbType.Int32, docentry);
                    using (IDataReader reader = this.database.ExecuteReader(command))
                    {
                        if (reader.Read())
                        {
                            Collo = DataUtils.ReadInt32(reader["Collo"]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("Eccezione generata da GetCollo: " + e.Message.ToString());
            }
            return Collo;
        }

       
    

        /// <summary>
        /// Returns 1 and sets docNum to 1, unless registration reports failure, in which case both
        /// become -1. When no movement IDs come back, registration is skipped and the result stays
        /// 1. A missing "MINEZO" or "MINEZOMOV" config entry for the catalog throws before anything
        /// is written.
        /// </summary>
        public override int WriteCaricoGenerico(DataTable testata, DataTable righe, string azienda, out int docNum, AddOnType addonType)
        {
            int i;
            i = 1;

            docNum = -1;
            SqlConnectionStringBuilder csbsap = new System.Data.SqlClient.SqlConnectionStringBuilder(this.database.ConnectionString);
            string aziendasap = csbsap.InitialCatalog;

            String connectString4S = ConfigurationManager.ConnectionStrings["MINEZO" + aziendasap].ConnectionString;
            Database db4s = new SqlDatabase(connectString4S);

            this.ValidationErrors.Clear();

            String connectStringMOV = ConfigurationManager.ConnectionStrings["MINEZOMOV" + aziendasap].ConnectionString;
            Database db4sMov = new SqlDatabase(connectStringMOV);

            ArticoliBL blArt = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
            blArt.SetDatabase(this.database);

            // The current tick labels this batch, so the cleanup call at the end acts on this
            // batch's tick value.
            long tick = DateTime.Now.Ticks;
            // The warehouse comes from the first detail row, so an empty righe table throws here.
            string WhsCode = righe.Rows[0]["WhsCode"].ToString();
            // Object type "59" is used both for writing the movements and for registering them.
            List<Int32> idMov4s = WriteMovmineZo(testata, righe, WhsCode, tick, "59");

            if (idMov4s.Count > 0)
            {
                if (RegistramineZo(idMov4s, "59"))
                {
                    i = 1;
                }
                else
                {
                    i = -1;
                }
            }
            // Runs whether registration succeeded or not, but is skipped if an exception escapes
            // from the earlier calls.
            deleteMovRegistrati(tick);
            docNum = i;


            return i;
        }

        /// <summary>
        /// Same flow as WriteCaricoGenerico, with object type "60". Returns 1, or -1 when
        /// registration reports failure, and docNum receives the same value.
        /// </summary>
        public override int WriteUscitaGenerica(DataTable testata, DataTable righe, string azienda, out int docNum, AddOnType addonType)
        {
            int i;
            i = 1;

            docNum = -1;
            SqlConnectionStringBuilder csbsap = new System.Data.SqlClient.SqlConnectionStringBuilder(this.database.ConnectionString);
            string aziendasap = csbsap.InitialCatalog;

            String connectString4S = ConfigurationManager.ConnectionStrings["MINEZO" + aziendasap].ConnectionString;
            Database db4s = new SqlDatabase(connectString4S);

            this.ValidationErrors.Clear();

             String connectStringMOV = ConfigurationManager.ConnectionStrings["MINEZOMOV" + aziendasap].ConnectionString;
            Database db4sMov = new SqlDatabase(connectStringMOV);

            ArticoliBL blArt = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
            blArt.SetDatabase(this.database);

            // The tick labels this batch for the write and for the cleanup at the end.
            long tick = DateTime.Now.Ticks;
            string WhsCode = righe.Rows[0]["WhsCode"].ToString();
            List<Int32 > idMov4s = WriteMovmineZo(testata, righe, WhsCode, tick, "60");
         
            if (idMov4s.Count > 0)
            {
                if (RegistramineZo(idMov4s, "60"))
                {
                    i = 1;
                }
                else
                {
                    i = -1;
                }
            }
            // Runs after registration regardless of its outcome.
            deleteMovRegistrati(tick);
            docNum = i;


            return i;
        }

      

        /// <summary>
        /// Returns true when a transfer matching the header values in dt is found in either store.
        /// Any exception, including missing warehouse information for the destination, is logged
        /// and also returns true. Only the first row of dt is read.
        /// </summary>
        public override bool CheckTransfRecordExists(DataTable dt, string WhsFrom)
        {
            bool ret = false;
            try
            {
                string connectionString = "";
                string connectionStringMov = "";
                SqlConnectionStringBuilder csb = new System.Data.SqlClient.SqlConnectionStringBuilder(this.database.ConnectionString);
                string azienda = csb.InitialCatalog;
                try
                {
                    // When a config entry is missing, reading .ConnectionString throws, and the
                    // catch falls back to values stored through PELBEVO_Config.
                    connectionString = ConfigurationManager.ConnectionStrings["MINEZO" + azienda].ConnectionString;
                    connectionStringMov = ConfigurationManager.ConnectionStrings["MINEZOMOV" + azienda].ConnectionString;
                }
                catch (Exception)
                {
                    // Both values are read from the fallback, even when only the second config
                    // lookup failed.
                    connectionString = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZO" + azienda);
                    connectionStringMov = PELBEVO_Config.GetInstance().getValue(this.database, "MINEZOMOV" + azienda);
                }
                Database db4s = new SqlDatabase(connectionString);
                Database db4sMov = new SqlDatabase(connectionStringMov);

                // Defaults are used when a column is missing or null: movement code "TF", date
                // DateTime.MinValue, document number "0" and destination "".
                string Cd_MovR = dt.Columns.Contains("Causale") && dt.Rows[0]["Causale"] != DBNull.Value ? dt.Rows[0]["Causale"].ToString() : "TF";
                DateTime DataDoc = dt.Columns.Contains("DataDoc") && dt.Rows[0]["DataDoc"] != DBNull.Value ? (DateTime)dt.Rows[0]["DataDoc"] : DateTime.MinValue;
                String strNum = dt.Columns.Contains("DocNum") && dt.Rows[0]["DocNum"] != DBNull.Value ? dt.Rows[0]["DocNum"].ToString() : "0";
                String WhsTo = dt.Columns.Contains("WhsTo") && dt.Rows[0]["WhsTo"] != DBNull.Value ? dt.Rows[0]["WhsTo"].ToString() : "";
               
                WarehouseExt wmineZoInfoTo = null;

                WareHouseExtBL warExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
                warExtBL.SetDatabase(this.database);
                // With no extended information for the destination, the thrown exception reaches
                // the outer catch and the method returns true.
                wmineZoInfoTo = warExtBL.GetWarehouseExt(WhsTo);
                if (wmineZoInfoTo == null)
                {
                    throw new Exception("Nessuna informazione estesa trovata per il magazzino " + WhsTo);
                }
                // The record returned here supplies the WhsCode matched as Cd_MagDest below.
                wmineZoInfoTo = warExtBL.GetWarehouseExtDestinazione(WhsTo);

                try
                {


                    //Se i movimenti sono stati scaricati verifico nella movimenti retail
                    int Exist = 0;
                    // Counts MovimentiRetail rows with the same movement code, source,
                    // destination, document number and date.
                    String strSelectStatement = @"SELECT count(ID) as ids FROM MovimentiRetail with (nolock) 
                                 where Cd_MovR = @Cd_MovR and Cd_MagNeg = @Cd_MagNeg and Cd_MagDest = @Cd_MagDest and NumDoc = @NumDoc and DataDoc = @DataDoc ";
                    using (DbCommand command = db4sMov.GetSqlStringCommand(strSelectStatement))
                    {
                        db4sMov.AddInParameter(command, "Cd_MovR", DbType.String, Cd_MovR);
                        db4sMov.AddInParameter(command, "Cd_MagNeg", DbType.String, WhsFrom);
                        db4sMov.AddInParameter(command, "Cd_MagDest", DbType.String, wmineZoInfoTo.WhsCode);
                        db4sMov.AddInParameter(command, "NumDoc", DbType.String, strNum);
                        db4sMov.AddInParameter(command, "DataDoc", DbType.DateTime, DataDoc);
                        using (IDataReader reader = db4sMov.ExecuteReader(command))
                        {
                            if (reader.Read())
                            {
                                Exist = DataUtils.ReadInt(reader["ids"]);
                            }
                        }

                    }
                    // Any matching row is enough; the view is queried only when the count is zero.
                    if (Exist > 0)
                    {
                        ret = true;
                    }
                    else
                    {
                        // Looks for outgoing movements (segno '-') from the source warehouse whose
                        // NumDoc starts with the document number followed by "|". For "1234" the
                        // pattern "1234|%" matches "1234|7" but not "12345|1".
                        strSelectStatement = @" Select count(ID) as ids From VS_MagCapMovB1 with(nolock) 
                           where Cd_Tipdoc = @Cd_MovR and cd_magcap = @Cd_MagNeg and segno = '-' and Numdoc like @NumDocLike and DataDoc = @DataDoc ";
                        int Exist1 = 0;
                        using (DbCommand command = db4s.GetSqlStringCommand(strSelectStatement))
                        {
                            db4s.AddInParameter(command, "Cd_MovR", DbType.String, Cd_MovR);
                            db4s.AddInParameter(command, "Cd_MagNeg", DbType.String, WhsFrom);
                            db4s.AddInParameter(command, "NumDocLike", DbType.String, strNum + "|%");
                            db4s.AddInParameter(command, "DataDoc", DbType.DateTime, DataDoc);
                            using (IDataReader reader = db4s.ExecuteReader(command))
                            {
                                if (reader.Read())
                                {
                                    Exist1 = DataUtils.ReadInt(reader["ids"]);
                                }
                            }
                        }
                        if (Exist1 > 0)
                        {
                            ret = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure during either count is treated as the transfer already existing.
                    ret = true;
                    Logger.Log("Eccezione generata da CheckTransfRecordExists: " + e.Message.ToString());
                    
                }
            }
            catch (Exception e)
            {
                // Errors in setup, such as reading the connection strings or warehouse
                // information, also yield true.
                ret = true;
                Logger.Log("Eccezione generata da CheckTransfRecordExists: " + e.Message.ToString());
                
            }
            return ret;
        }
    }
}
