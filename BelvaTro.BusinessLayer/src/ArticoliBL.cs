/*
 * Reads and writes article master data through the shared `database` object. It covers item
 * lookups, new item codes, description lookups, prices and price lists, VAT rates, barcodes,
 * images, and the confirmation of price and sale variations. Most methods build a parameterized
 * command, read the first row or every row, and return a fallback such as "", -1, 0, false or null
 * when nothing matches. Four methods instead open their own SqlConnection to call a stored
 * procedure that hands back one string through an output parameter. Serialized Filtro objects pass
 * through DeserializzaFiltro into GetQueryFiltro, whose SELECT text is reused by AreItemsBlocked,
 * IsEmptyFiltro, GetArticoliFiltro and FetchItemCodesByFiltro. The two confirmation paths copy
 * rows from versioned _V tables into live tables inside one transaction.
 */
namespace BelvaTro.BusinessLayer
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;

    using Common.Business;
    using Common.Data;
    using BusinessObjects;
    using BusinessLayer.Client;
    using Common.Retail;

    public partial class ArticoliBL : BaseBL
    {
        #region METODI PUBBLICI

        /// <summary>
        /// Metodo che ci dà il SysSerial SAP del seriale, se esiste.
        /// </summary>
        /// <param name="ItemCode">ItemCode dell'articolo</param>
        /// <param name="InternalSerialNumber">Seriale interno dell'articolo</param>
        /// <returns>
        /// Il SysterialNumber di SAP se il seriale è presente sulla tabella.
        /// -1 se non esiste.</returns>
        public int GetSystemSerialNumber(string ItemCode, string InternalSerialNumber)
        {
            // -1 is both the start value and the not-found result. The loop below replaces it with
            // the first row's SysSerial and treats a second row as ambiguous.
            int systemSerialNumber = -1;
            try
            {
                // WITH (NOLOCK) reads without taking shared locks, so rows from uncommitted
                // transactions can be seen by this lookup.
                string qry =
                        @"SELECT SysSerial FROM OSRI  with (nolock) WHERE ItemCode=@itemcode AND IntrSerial=@intserial";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, @"itemcode", DbType.String, ItemCode);
                    database.AddInParameter(cmd, @"intserial", DbType.String, InternalSerialNumber);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        // Exactly one matching row yields its SysSerial. With two or more rows the
                        // second iteration returns -1, so duplicate serials for the same item
                        // count as not found. Example: rows 15 and 16 for one pair give -1, while
                        // a single row 15 gives 15.
                        while (dr.Read())
                        {
                            if (systemSerialNumber == -1)
                            {
                                systemSerialNumber = Convert.ToInt32(dr[@"SysSerial"]);
                            }
                            else
                            {
                                return -1;
                            }
                        }
                    }
                }
                return systemSerialNumber;
            }
            catch (Exception ex)
            {
                // Any database or conversion failure, such as a null SysSerial that
                // Convert.ToInt32 cannot turn into an int, is reported as -1. Callers therefore
                // cannot tell an error from a missing serial.
                return -1;
            }
        }

        /// <summary>
        /// Finds the item code for the four article keys (referenza, colore, variante, campaign).
        /// Only the first matching row is used, and an empty string means no item carries that
        /// combination.
        /// </summary>
        public virtual String GetItemExist(String referenza, String colore, String variante, String campacq)
        {
            String itemCode = "";
            string qry = "SELECT ItemCode FROM PELBEVO_OITM_S1 WHERE referenza = @ref and colore = @col and variante = @var and campacqu = @camp ";

            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                database.AddInParameter(cmd, "ref", DbType.String, referenza);
                database.AddInParameter(cmd, "col", DbType.String, colore);
                database.AddInParameter(cmd, "var", DbType.String, variante);
                database.AddInParameter(cmd, "camp", DbType.String, campacq);

                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        itemCode = DataUtils.ReadString(dr["ItemCode"], true);
                    }
                }
            }

            return itemCode;
        }

        /// <summary>
        /// Generates a new item code. It takes the prefix of the numbering table's first row by
        /// CHIAVENUM, inserts a new numbering row with that prefix, and appends the new identity
        /// padded to six digits. Example: prefix "A" and identity 42 give "A000042". An identity of
        /// 1234567 gives "A1234567", because the format sets only a minimum width. Every call
        /// inserts a row, so every call consumes a number even if the code is never used.
        /// </summary>
        public virtual String GetNewSAPItemCode()
        {
            String itemCode = "";
            int ID = 0;
            String prefix = "";

            // ISNULL only covers a null PREFISSO in an existing row. When the table has no rows
            // nothing is read, and the blank check below supplies "A".
            string qry = " Select Top(1) isnull(PREFISSO, 'A') as PREFISSO From PELBEVO_NumArt order by CHIAVENUM ";
            string qry2 = "INSERT INTO PELBEVO_NumArt (PREFISSO) Values (@Pref) SELECT @@IDENTITY AS ID ";

            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        prefix = DataUtils.ReadString(dr["PREFISSO"], true);
                    }
                }

                // The check trims the prefix, so a prefix made only of spaces is also replaced by
                // "A".
                if (prefix.Trim() == "")
                {
                    prefix = "A";
                }

                // The same command object is reused for the insert. The first query added no
                // parameters, so @Pref is the only one bound to the batch.
                cmd.CommandText = qry2;

                database.AddInParameter(cmd, "Pref", DbType.String, prefix);

                // The batch runs the INSERT and then SELECT @@IDENTITY. The INSERT produces no
                // result set, so the reader's first row comes from the SELECT. If no row is read,
                // ID stays 0 and the code becomes the prefix plus "000000".
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        ID = int.Parse(dr["ID"].ToString());
                    }
                }
            }

            itemCode = prefix + ID.ToString("000000");

            return itemCode;
        }

        public virtual string GetSysConcatString(String referenza, string colore, string variante, string campacqu)
        {
            string strSysConcat = String.Empty;
            SqlConnection cn = new SqlConnection(this.database.ConnectionString);
            // Open runs before the try, so a connection failure is not logged here and reaches the
            // caller. Once the connection is open, the finally always closes and disposes it.
            cn.Open();
            try
            {
                using (SqlCommand command = cn.CreateCommand())
                {
                    command.CommandText = "[dbo].[TmSp_SYS_CONCAT_STRING]";
                    command.CommandType = CommandType.StoredProcedure;

                    // AddWithValue infers each parameter's SQL type from the .NET value, here
                    // strings. The names must match the procedure's declared parameter names,
                    // because stored-procedure parameters are bound by name.
                    SqlParameter paramRef = command.Parameters.AddWithValue("@referenza", referenza);
                    paramRef.Direction = ParameterDirection.Input;

                    SqlParameter paramCol = command.Parameters.AddWithValue("@colore", colore);
                    paramCol.Direction = ParameterDirection.Input;

                    SqlParameter paramVar = command.Parameters.AddWithValue("@variante", variante);
                    paramVar.Direction = ParameterDirection.Input;

                    SqlParameter paramCmp = command.Parameters.AddWithValue("@campagna", campacqu);
                    paramCmp.Direction = ParameterDirection.Input;

                    // The output parameter is seeded with an empty string only so that
                    // AddWithValue can create it. Size 150 is required for a variable-length
                    // output and caps how many characters come back.
                    SqlParameter paramConcat = command.Parameters.AddWithValue("@OutConcatString", String.Empty);
                    paramConcat.Direction = ParameterDirection.Output;
                    paramConcat.Size = 150;

                    command.ExecuteNonQuery();

                    // If the procedure leaves the output unset, its value is DBNull, whose
                    // ToString gives an empty string, the same result as an error.
                    strSysConcat = paramConcat.Value.ToString();
                }
            }
            catch (Exception ex)
            {
                Common.Logging.Logger.Error(ex);
                strSysConcat = String.Empty;
            }
            finally
            {
                cn.Close();
                cn.Dispose();
            }

            return strSysConcat;
        }

        public virtual string GetItemNameCustomString(string referenza, string colore, string variante, string campacqu, string des_var, string col_forn, string itemNameStandard)
        {
            string strItemName = String.Empty;
            SqlConnection cn = new SqlConnection(this.database.ConnectionString);
            // As in the other procedure wrappers, Open sits outside the try. Only failures after
            // the connection opens are logged and mapped to an empty string.
            cn.Open();
            try
            {
                using (SqlCommand command = cn.CreateCommand())
                {
                    command.CommandText = "[dbo].[TmSp_SYS_GET_ITEMNAME]";
                    command.CommandType = CommandType.StoredProcedure;

                    SqlParameter paramRef = command.Parameters.AddWithValue("@referenza", referenza);
                    paramRef.Direction = ParameterDirection.Input;

                    SqlParameter paramCol = command.Parameters.AddWithValue("@colore", colore);
                    paramCol.Direction = ParameterDirection.Input;

                    SqlParameter paramVar = command.Parameters.AddWithValue("@variante", variante);
                    paramVar.Direction = ParameterDirection.Input;

                    SqlParameter paramCmp = command.Parameters.AddWithValue("@campagna", campacqu);
                    paramCmp.Direction = ParameterDirection.Input;

                    SqlParameter paramDes = command.Parameters.AddWithValue("@des_var", des_var);
                    paramDes.Direction = ParameterDirection.Input;

                    SqlParameter paramFor = command.Parameters.AddWithValue("@col_forn", col_forn);
                    paramFor.Direction = ParameterDirection.Input;

                    SqlParameter paramItm = command.Parameters.AddWithValue("@itemNameStandard", itemNameStandard);
                    paramItm.Direction = ParameterDirection.Input;

                    // Size 100 limits the returned name. A longer value produced by the procedure
                    // comes back cut to that length.
                    SqlParameter paramParOut = command.Parameters.AddWithValue("@OutItemName", String.Empty);
                    paramParOut.Direction = ParameterDirection.Output;
                    paramParOut.Size = 100;

                    command.ExecuteNonQuery();

                    strItemName = paramParOut.Value.ToString();
                }
            }
            catch (Exception ex)
            {
                Common.Logging.Logger.Error(ex);
                strItemName = String.Empty;
            }
            finally
            {
                cn.Close();
                cn.Dispose();
            }

            return strItemName;
        }
        public virtual string GetItemCodeCustomString(string referenza, string colore, string variante, string campacqu, string des_var, string col_forn, string itemNameStandard, string ItemCodeStandard, string Cara01, string Cara02, string Cara03, string Cara04, string Cara05, string Cara06, string Cara07, string Cara08, string Cara09, string Cara10, string Cara11, string Cara12, string Cara13, string Cara14, string Cara15, string Cara16, string ItmsGrpCod, string FirmCode, string Fornitore)
        {
            string strItemCode = String.Empty;
            SqlConnection cn = new SqlConnection(this.database.ConnectionString);
            // The connection is opened before the try, so a failed Open propagates instead of
            // yielding an empty code.
            cn.Open();
            try
            {
                using (SqlCommand command = cn.CreateCommand())
                {
                    command.CommandText = "[dbo].[TmSp_SYS_GET_ITEMCODE]";
                    command.CommandType = CommandType.StoredProcedure;

                    SqlParameter paramRef = command.Parameters.AddWithValue("@referenza", referenza);
                    paramRef.Direction = ParameterDirection.Input;

                    SqlParameter paramCol = command.Parameters.AddWithValue("@colore", colore);
                    paramCol.Direction = ParameterDirection.Input;

                    SqlParameter paramVar = command.Parameters.AddWithValue("@variante", variante);
                    paramVar.Direction = ParameterDirection.Input;

                    SqlParameter paramCmp = command.Parameters.AddWithValue("@campagna", campacqu);
                    paramCmp.Direction = ParameterDirection.Input;

                    SqlParameter paramDes = command.Parameters.AddWithValue("@des_var", des_var);
                    paramDes.Direction = ParameterDirection.Input;

                    SqlParameter paramFor = command.Parameters.AddWithValue("@col_forn", col_forn);
                    paramFor.Direction = ParameterDirection.Input;

                    SqlParameter paramItm = command.Parameters.AddWithValue("@itemNameStandard", itemNameStandard);
                    paramItm.Direction = ParameterDirection.Input;

                    SqlParameter paramIte = command.Parameters.AddWithValue("@ItemCodeStandard", ItemCodeStandard);
                    paramIte.Direction = ParameterDirection.Input;

                    // The sixteen Cara inputs are passed exactly as received. The procedure sees
                    // them as @Cara01 to @Cara16, in the same numbering as the Articolo
                    // properties.
                    SqlParameter paramC1 = command.Parameters.AddWithValue("@Cara01", Cara01);
                    paramC1.Direction = ParameterDirection.Input;
                    SqlParameter paramC2 = command.Parameters.AddWithValue("@Cara02", Cara02);
                    paramC2.Direction = ParameterDirection.Input;
                    SqlParameter paramC3 = command.Parameters.AddWithValue("@Cara03", Cara03);
                    paramC3.Direction = ParameterDirection.Input;
                    SqlParameter paramC4 = command.Parameters.AddWithValue("@Cara04", Cara04);
                    paramC4.Direction = ParameterDirection.Input;
                    SqlParameter paramC5 = command.Parameters.AddWithValue("@Cara05", Cara05);
                    paramC5.Direction = ParameterDirection.Input;
                    SqlParameter paramC6 = command.Parameters.AddWithValue("@Cara06", Cara06);
                    paramC6.Direction = ParameterDirection.Input;
                    SqlParameter paramC7 = command.Parameters.AddWithValue("@Cara07", Cara07);
                    paramC7.Direction = ParameterDirection.Input;
                    SqlParameter paramC8 = command.Parameters.AddWithValue("@Cara08", Cara08);
                    paramC8.Direction = ParameterDirection.Input;
                    SqlParameter paramC9 = command.Parameters.AddWithValue("@Cara09", Cara09);
                    paramC9.Direction = ParameterDirection.Input;
                    SqlParameter paramC10 = command.Parameters.AddWithValue("@Cara10", Cara10);
                    paramC10.Direction = ParameterDirection.Input;
                    SqlParameter paramC11 = command.Parameters.AddWithValue("@Cara11", Cara11);
                    paramC11.Direction = ParameterDirection.Input;
                    SqlParameter paramC12 = command.Parameters.AddWithValue("@Cara12", Cara12);
                    paramC12.Direction = ParameterDirection.Input;
                    SqlParameter paramC13 = command.Parameters.AddWithValue("@Cara13", Cara13);
                    paramC13.Direction = ParameterDirection.Input;
                    SqlParameter paramC14 = command.Parameters.AddWithValue("@Cara14", Cara14);
                    paramC14.Direction = ParameterDirection.Input;
                    SqlParameter paramC15 = command.Parameters.AddWithValue("@Cara15", Cara15);
                    paramC15.Direction = ParameterDirection.Input;
                    SqlParameter paramC16 = command.Parameters.AddWithValue("@Cara16", Cara16);
                    paramC16.Direction = ParameterDirection.Input;
                    SqlParameter paramIG = command.Parameters.AddWithValue("@ItmsGrpCod", ItmsGrpCod);
                    paramIG.Direction = ParameterDirection.Input;
                    SqlParameter paramFC = command.Parameters.AddWithValue("@FirmCode", FirmCode);
                    paramFC.Direction = ParameterDirection.Input;
                    SqlParameter paramFY = command.Parameters.AddWithValue("@Fornitore", Fornitore);
                    paramFY.Direction = ParameterDirection.Input;
                    // Size 20 is the longest code this call can return. A longer value from the
                    // procedure would be cut to 20 characters.
                    SqlParameter paramParOut = command.Parameters.AddWithValue("@OutItemCode", String.Empty);
                    paramParOut.Direction = ParameterDirection.Output;
                    paramParOut.Size = 20;

                    command.ExecuteNonQuery();

                    strItemCode = paramParOut.Value.ToString();
                }
            }
            catch (Exception ex)
            {
                Common.Logging.Logger.Error(ex);
                strItemCode = String.Empty;
            }
            finally
            {
                cn.Close();
                cn.Dispose();
            }

            return strItemCode;
        }

        public virtual string GetReferenzaCustomString(string referenza, string colore, string variante, string campacqu, string des_var, string col_forn, string itemNameStandard, string Cara01, string Cara02, string Cara03, string Cara04, string Cara05, string Cara06, string Cara07, string Cara08, string Cara09, string Cara10, string Cara11, string Cara12, string Cara13, string Cara14, string Cara15, string Cara16, string ItmsGrpCod, string FirmCode, string Fornitore, string Ref_Forn)
        {
            string strRefCode = String.Empty;
            SqlConnection cn = new SqlConnection(this.database.ConnectionString);
            cn.Open();
            try
            {
                using (SqlCommand command = cn.CreateCommand())
                {
                    command.CommandText = "[dbo].[TmSp_SYS_GET_REFERENZA]";
                    command.CommandType = CommandType.StoredProcedure;

                    SqlParameter paramRef = command.Parameters.AddWithValue("@referenza", referenza);
                    paramRef.Direction = ParameterDirection.Input;

                    SqlParameter paramCol = command.Parameters.AddWithValue("@colore", colore);
                    paramCol.Direction = ParameterDirection.Input;

                    SqlParameter paramVar = command.Parameters.AddWithValue("@variante", variante);
                    paramVar.Direction = ParameterDirection.Input;

                    SqlParameter paramCmp = command.Parameters.AddWithValue("@campagna", campacqu);
                    paramCmp.Direction = ParameterDirection.Input;

                    SqlParameter paramDes = command.Parameters.AddWithValue("@des_var", des_var);
                    paramDes.Direction = ParameterDirection.Input;

                    SqlParameter paramFor = command.Parameters.AddWithValue("@col_forn", col_forn);
                    paramFor.Direction = ParameterDirection.Input;

                    SqlParameter paramItm = command.Parameters.AddWithValue("@itemNameStandard", itemNameStandard);
                    paramItm.Direction = ParameterDirection.Input;

                    SqlParameter paramC1 = command.Parameters.AddWithValue("@Cara01", Cara01);
                    paramC1.Direction = ParameterDirection.Input;
                    SqlParameter paramC2 = command.Parameters.AddWithValue("@Cara02", Cara02);
                    paramC2.Direction = ParameterDirection.Input;
                    SqlParameter paramC3 = command.Parameters.AddWithValue("@Cara03", Cara03);
                    paramC3.Direction = ParameterDirection.Input;
                    SqlParameter paramC4 = command.Parameters.AddWithValue("@Cara04", Cara04);
                    paramC4.Direction = ParameterDirection.Input;
                    SqlParameter paramC5 = command.Parameters.AddWithValue("@Cara05", Cara05);
                    paramC5.Direction = ParameterDirection.Input;
                    SqlParameter paramC6 = command.Parameters.AddWithValue("@Cara06", Cara06);
                    paramC6.Direction = ParameterDirection.Input;
                    SqlParameter paramC7 = command.Parameters.AddWithValue("@Cara07", Cara07);
                    paramC7.Direction = ParameterDirection.Input;
                    SqlParameter paramC8 = command.Parameters.AddWithValue("@Cara08", Cara08);
                    paramC8.Direction = ParameterDirection.Input;
                    SqlParameter paramC9 = command.Parameters.AddWithValue("@Cara09", Cara09);
                    paramC9.Direction = ParameterDirection.Input;
                    SqlParameter paramC10 = command.Parameters.AddWithValue("@Cara10", Cara10);
                    paramC10.Direction = ParameterDirection.Input;
                    SqlParameter paramC11 = command.Parameters.AddWithValue("@Cara11", Cara11);
                    paramC11.Direction = ParameterDirection.Input;
                    SqlParameter paramC12 = command.Parameters.AddWithValue("@Cara12", Cara12);
                    paramC12.Direction = ParameterDirection.Input;
                    SqlParameter paramC13 = command.Parameters.AddWithValue("@Cara13", Cara13);
                    paramC13.Direction = ParameterDirection.Input;
                    SqlParameter paramC14 = command.Parameters.AddWithValue("@Cara14", Cara14);
                    paramC14.Direction = ParameterDirection.Input;
                    SqlParameter paramC15 = command.Parameters.AddWithValue("@Cara15", Cara15);
                    paramC15.Direction = ParameterDirection.Input;
                    SqlParameter paramC16 = command.Parameters.AddWithValue("@Cara16", Cara16);
                    paramC16.Direction = ParameterDirection.Input;
                    SqlParameter paramIG = command.Parameters.AddWithValue("@ItmsGrpCod", ItmsGrpCod);
                    paramIG.Direction = ParameterDirection.Input;
                    SqlParameter paramFC = command.Parameters.AddWithValue("@FirmCode", FirmCode);
                    paramFC.Direction = ParameterDirection.Input;
                    SqlParameter paramFY = command.Parameters.AddWithValue("@Fornitore", Fornitore);
                    paramFY.Direction = ParameterDirection.Input;
                    // Ref_Forn is the one input here that the item-code procedure does not take.
                    // ItemCodeStandard goes only to that procedure.
                    SqlParameter paramRF = command.Parameters.AddWithValue("@Ref_Forn", Ref_Forn);
                    paramRF.Direction = ParameterDirection.Input;
                    SqlParameter paramParOut = command.Parameters.AddWithValue("@OutReferenza", String.Empty);
                    paramParOut.Direction = ParameterDirection.Output;
                    paramParOut.Size = 30;

                    command.ExecuteNonQuery();

                    strRefCode = paramParOut.Value.ToString();
                }
            }
            catch (Exception ex)
            {
                Common.Logging.Logger.Error(ex);
                strRefCode = String.Empty;
            }
            finally
            {
                cn.Close();
                cn.Dispose();
            }

            return strRefCode;
        }

        /// <summary>
        /// Inserts a numbering row with the caller's prefix and returns the prefix plus the new
        /// identity padded to six digits. Unlike the method that generates a new item code, it
        /// reads no default prefix and accepts whatever prefix is given. Example: prefix "B" and
        /// identity 7 give "B000007".
        /// </summary>
        public virtual String GetSapItemCodeLiteVersion(String prefix)
        {
            int idarticolo = -1;

            string qry = @" INSERT INTO PELBEVO_NumArt (PREFISSO) 
                          VALUES (@prefix) 
                          SELECT @@IDENTITY AS ID ";

            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                database.AddInParameter(cmd, "@prefix", DbType.String, prefix);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                        idarticolo = int.Parse(dr["ID"].ToString());
                }
            }
            // If the SELECT returned no row, idarticolo is still -1. The result is then the prefix
            // followed by "-000001", because the six-digit format keeps the sign.
            return prefix + idarticolo.ToString("000000");
        }

        /// <summary>
        /// Checks whether a code exists in OITM: true if any row has it, false otherwise. The
        /// initial true is always overwritten once the reader has been opened.
        /// </summary>
        public virtual bool GetItemsExist(String ItemCode)
        {
            bool itemsExist = true;

            string qry = "SELECT * FROM OITM WITH(nolock) WHERE ItemCode = @Codice ";

            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                database.AddInParameter(cmd, "Codice", DbType.String, ItemCode);

                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        itemsExist = true;
                    }
                    else
                        itemsExist = false;
                }
            }

            return itemsExist;
        }

        /// <summary>
        /// Metodo per ricavare codice di una linea data la sua
        /// descrizione.
        /// </summary>
        /// <param name="FirmName">Descrizione linea</param>
        public virtual Int16 GetBrand(string FirmName)
        {
            // -1 means no brand has this name. If several brands share a name, the first row the
            // database returns wins.
            Int16 value = -1;

            string qry = "SELECT FirmCode FROM OMRC WHERE FirmName = @CodiceLinea ";

            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                database.AddInParameter(cmd, "CodiceLinea", DbType.String, FirmName);

                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        value = DataUtils.ReadInt16(dr["FirmCode"]);
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Metodo per ricavare il codice di un gruppo dalla sua descrizione.
        /// </summary>
        /// <param name="ItmsGrpNam">Descrizione Gruppo</param>
        /// <returns></returns>
        public virtual Int16 GetGruppo(string ItmsGrpNam)
        {
            // Uses the same rule as GetBrand: -1 when no group has this name, otherwise the code
            // from the first matching row.
            Int16 value = -1;

            string qry = "SELECT ItmsGrpCod FROM OITB WHERE ItmsGrpNam = @ItmsGrpNam ";

            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                database.AddInParameter(cmd, "ItmsGrpNam", DbType.String, ItmsGrpNam);

                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        value = DataUtils.ReadInt16(dr["ItmsGrpCod"]);
                    }
                }
            }

            return value;
        }

            /// <summary>
            /// Metodo per ricavare il numero del listino dal nome di listino.
            /// </summary>
            /// <param name="listName">Nome del listino.</param>
            /// <returns></returns>
            public virtual Int32 GetListNumByName(String listName)
            {
                // 0 is returned when the list name is unknown. A caller cannot tell that apart
                // from a list actually numbered 0.
                Int32 listNum = 0;

                string qry = @"SELECT ListNum 
                         FROM OPLN wtih(nolock)
                         WHERE ListName = @ListName";

                // A bare SqlCommand, built without a connection, is executed through
                // database.ExecuteReader. The list number is read as Int16 and widened to Int32.
                using (SqlCommand cmd = new SqlCommand(qry))
                {
                    cmd.Parameters.AddWithValue("@ListName", listName);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                            listNum = DataUtils.ReadInt16(dr["ListNum"]);
                    }
                }

                return listNum;
            }

            /// <summary>
            /// Metodo per ricavarsi l'articolo dal barcode.
            /// </summary>
            /// <param name="barcode">Barcode da convertire in articolo.</param>
            /// <returns></returns>
            public virtual Articolo GetArticoloByBarcode(String barcode)
            {
                // The inner joins require four things: the barcode row, the extended item row, the
                // OITM row, and a size row with the same CODTAGOPE and INDTAG. If any is missing,
                // no row comes back and null is returned. Servizio is aliased with an 'N' fallback
                // because PopolaArticolo reads that column.
                string qry = @" select oitm.itemname as itemname, oitm.CardCode, oitm.ItmsGrpCod,
                         oitm.FirmCode, ISNULL(oitm.QryGroup16, 'N') as Servizio, bar.indtag,s1.* 
                         from pelbevo_barcode bar
                         join pelbevo_oitm_s1 s1  on bar.itemcode=s1.itemcode
                         join oitm on bar.itemcode=oitm.itemcode
                         join pelbevo_taglie tag on s1.codtagope=tag.codtagope and bar.indtag=tag.indtag
                         where barcode=@barcode";

                Articolo articolo = null;

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "barcode", DbType.String, barcode);
                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            // If the barcode matches several rows, only the first is turned into
                            // an Articolo.
                            articolo = PopolaArticolo(dr);
                            // The size index is not an Articolo property, so the barcode's INDTAG
                            // is stored in ExtProperties. The cast requires the column to arrive
                            // as an int.
                            articolo.ExtProperties.Add("INDTAG", (Int32)dr["indtag"]);
                        }
                    }
                }
                return articolo;
            }

            /// <summary>
            /// Metodo per cercare il fornitore di un articolo.
            /// </summary>
            /// <param name="itemcode">Articolo la cui anagrafica contiene il fornitore.</param>
            /// <returns></returns>
            public virtual String GetFornitoreArticolo(String itemcode)
            {
                // Returns an empty string when the item does not exist or has no supplier
                // recorded.
                String cardcode = "";

                string qry = "Select CardCode from OITM where ItemCode = @ItemCode ";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "ItemCode", DbType.String, itemcode);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            if (dr["CardCode"] != DBNull.Value)
                            {
                                cardcode = DataUtils.ReadString(dr["CardCode"], true);
                            }
                        }
                    }
                }

                return cardcode;
            }

            /// <summary>
            /// Metodo per ricavare la quantità associata al barcode di un articolo.
            /// </summary>
            /// <param name="itemcode">Articolo del barcode</param>
            /// <param name="desserieBarcode">Descrizione della serie del barcode</param>
            /// <param name="indtag">Indice della taglia</param>
            /// <returns></returns>
            public virtual int GetQtaBarcode(String itemcode, String desserieBarcode, int indtag)
            {
                // Defaults to 1, so each of these counts as a single piece: a barcode without a
                // stored quantity, a missing row, or any query error.
                int Quantita = 1;
                // The series is resolved from its description through a subquery compared with =.
                // If two series share the description, the query raises an error, which is
                // swallowed and gives 1.
                string qry = @" Select Qta from Pelbevo_barcode where ItemCode = @ItemCode and indtag = @indtag 
                            and serbar = (select codser from pelbevo_barcode_serie where desser = @desserie) ";
                try
                {
                    using (DbCommand cmd = database.GetSqlStringCommand(qry))
                    {
                        database.AddInParameter(cmd, "ItemCode", DbType.String, itemcode);
                        database.AddInParameter(cmd, "indtag", DbType.Int32, indtag);
                        database.AddInParameter(cmd, "desserie", DbType.String, desserieBarcode);

                        using (IDataReader dr = database.ExecuteReader(cmd))
                        {
                            if (dr.Read())
                            {
                                // The decimal quantity is truncated toward zero by the int cast,
                                // so 2.9 becomes 2.
                                if (dr["Qta"] != DBNull.Value)
                                    Quantita = (int)DataUtils.ReadDecimal(dr["Qta"]);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }

                return Quantita;
            }

            /// <summary>
            /// Setta le etichette come stampate dato il suo ID.
            /// </summary>
            /// <param name="ID">ID della variazione.</param> 
            /// <returns></returns>
            public virtual bool SetEtichetteStampate(int ID)
            {
                // Returns true whenever the update runs without an exception. An ID that matches
                // no row also gives true, because the affected-row count is not looked at.
                bool returncode = false;

                string qry = @" Update PELBEVO_VARIAZIONI_T Set Stampato = 'Y' where ID = @ID ";
                try
                {
                    using (DbCommand cmd = database.GetSqlStringCommand(qry))
                    {
                        database.AddInParameter(cmd, "ID", DbType.Int32, ID);

                        database.ExecuteNonQuery(cmd);
                        returncode = true;
                    }
                }
                catch (Exception ex)
                {
                    returncode = false;
                }

                return returncode;
            }


            /// <summary>
            /// Metodo per la verifica della presenza di variazioni prezzi non ancora confermate.
            /// </summary>
            /// <param name="magazzino">Magazzino di riferimento</param>
            /// <returns></returns>
            public virtual bool ExistVariazioniPrezzi(string magazzino)
            {
                // Both the start value and the error fallback are true. A failed query is reported
                // the same way as unconfirmed variations being present.
                bool returncode = true;
                string qry = @"Select * from PELBEVO_VARIAZIONI_T where Magazzino = @mag and Confermato = 'N'";

                try
                {
                    using (DbCommand cmd = database.GetSqlStringCommand(qry))
                    {
                        database.AddInParameter(cmd, "mag", DbType.String, magazzino);

                        using (IDataReader dr = database.ExecuteReader(cmd))
                        {
                            if (dr.Read())
                                returncode = true;
                            else
                                returncode = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    returncode = true;
                }

                return returncode;
            }

            /// <summary>
            /// Metodo per confermare le variazioni di prezzo degli articoli.
            /// </summary>
            /// <param name="ID">ID della variazione prezzo.</param>
            /// <returns></returns>
            protected virtual bool ConfermaVariazioniPrezzi(int ID)
            {
                // Confirms a price variation. For each ItemCode and PriceList pair listed under
                // the variation in ITM1_V, the live ITM1 row is deleted and replaced by the newest
                // matching ITM1_V row. All writes share one transaction, so a failure on any pair
                // rolls back every pair and returns false.
                bool returncode = false;

                // This connection carries the transaction and the write command. The list of pairs
                // is read separately through database.ExecuteReader without tx, so only the writes
                // are covered by the rollback.
                DbConnection cn = database.CreateConnection();
                cn.Open();

                DbTransaction tx = cn.BeginTransaction();

                string ItemCode = "";
                Int16 PriceList = -1;

                string qry = @"Select ItemCode, PriceList from ITM1_V where ID_V = @id_V";

                // Runs DELETE then INSERT in one batch. TOP 1 with ORDER BY ID_TBL DESC copies
                // only the latest version when the variation holds several rows for the same pair,
                // so at most one live row remains per pair.
                string qry2 = @"  DELETE FROM ITM1 
                                WHERE ItemCode = @ItemCode AND PriceList = @PriceList; 

                                INSERT INTO [ITM1]
                                       ([ItemCode],[PriceList],[Price],[Currency],[Ovrwritten],[Factor],[LogInstanc],[ObjType]) 
                                SELECT TOP 1 [ItemCode],[PriceList],[Price],[Currency],[Ovrwritten],[Factor],[LogInstanc],[ObjType]
                                  FROM [ITM1_V]
                                  where ID_V = @id_V and [ItemCode] = @ItemCode and [PriceList] = @PriceList
                                  ORDER BY ID_TBL DESC";

                try
                {
                    using (DbCommand cmd = database.GetSqlStringCommand(qry))
                    {
                        database.AddInParameter(cmd, "id_V", DbType.Int32, ID);

                        using (DbCommand cmd2 = cn.CreateCommand())
                        {
                            cmd2.CommandText = qry2;
                            // ItemCode and PriceList are declared without values and filled for
                            // each row inside the loop. id_V stays fixed for the whole variation.
                            database.AddInParameter(cmd2, "ItemCode", DbType.String);
                            database.AddInParameter(cmd2, "PriceList", DbType.Int16);
                            database.AddInParameter(cmd2, "id_V", DbType.Int32, ID);
                            // Each pair is written as soon as it is read, while the reader is
                            // still open. A pair listed twice in ITM1_V is simply deleted and
                            // reinserted twice.
                            using (IDataReader dr = database.ExecuteReader(cmd))
                            {
                                while (dr.Read())
                                {
                                    ItemCode = DataUtils.ReadString(dr["ItemCode"], true);
                                    PriceList = DataUtils.ReadInt16(dr["PriceList"]);

                                    database.SetParameterValue(cmd2, "ItemCode", ItemCode);
                                    database.SetParameterValue(cmd2, "PriceList", PriceList);

                                    // Passing tx makes each batch run inside the transaction begun
                                    // on cn, so the commit or rollback below covers all of them.
                                    database.ExecuteNonQuery(cmd2, tx);
                                }
                            }
                        }
                    }

                    // Commits only after every pair has been processed. A variation with no rows
                    // in ITM1_V still commits and returns true.
                    tx.Commit();
                    returncode = true;
                }
                catch (Exception ex)
                {
                    returncode = false;
                    tx.Rollback();
                }
                finally
                {
                    cn.Close();
                    cn.Dispose();
                }
                return returncode;
            }

            /// <summary>
            /// Metodo per confermare uno sconto gruppo o una svendita.
            /// </summary>
            /// <param name="ID">ID della variazione.</param>
            /// <param name="type">Tipo della promozione: 2 = Sconto gruppo / altrimenti Svendita</param>
            /// <returns></returns>
            protected virtual bool ConfermaVariazioniSvendite(int ID, int type)
            {
                // Picks the tables from type: 2 copies group discounts, and any other value copies
                // sale headers with their detail rows. For each ID listed under the variation in
                // the matching _V table, the live rows are deleted and recopied from the _V
                // tables, all within one transaction.
                bool returncode = false;

                DbConnection cn = database.CreateConnection();
                cn.Open();

                DbTransaction tx = cn.BeginTransaction();

                int ID_V = -1;

                string qry = "";
                string qry2 = "";
                #region Query
                // With type 2, one PELBEVO_SVEDETT_GRUPPO row per listed ID is replaced by its
                // versioned copy.
                if (type == 2)
                {
                    qry = @"Select ID from PELBEVO_SVEDETT_GRUPPO_V where ID_V = @id_V";
                    qry2 = @"  delete from pelbevo_svedett_gruppo 
                                  where id = @ID; 

                                  INSERT INTO [PELBEVO_SVEDETT_GRUPPO]
                                           ([ID],[Codice],[SottoCod],[Ordine],[Descr],[DataIni],[DataFin],[Sco1]
                                           ,[ScoVal],[PrzNetto],[WhsCodes],[FiltroArticoli],[TipoCard],[Attiva],[Stato])
                                  SELECT [ID],[Codice],[SottoCod],[Ordine],[Descr],[DataIni],[DataFin],[Sco1]
                                      ,[ScoVal],[PrzNetto],[WhsCodes],[FiltroArticoli],[TipoCard],[Attiva],[Stato]
                                  FROM [PELBEVO_SVEDETT_GRUPPO_V] 
                                  where [ID_V] = @id_V and ID = @ID";
                }
                else
                {
                    qry = @"Select ID from PELBEVO_SVEDETT_T_V where ID_V = @id_V";
                    // The sale path first deletes the header and every detail row linked through
                    // ID_SCOGRP. It then reinserts the header and the detail rows from the
                    // variation, so detail rows absent from the variation disappear from the live
                    // table.
                    qry2 = @"  delete from pelbevo_svedett_T 
                              where id = @ID; 
                              delete from pelbevo_svedett_R 
                              where id_SCOGRP = @ID;

                                 INSERT INTO [PELBEVO_SVEDETT_T]
                                   ([ID],[Codice],[SottoCod],[Ordine],[Descr],[DataIni],[DataFin],[Sco1]
                                   ,[Sco2],[PrzNetto],[CodPdv],[Campacqu],[Basici],[TipoSvendita])
                                 SELECT [ID],[Codice],[SottoCod],[Ordine],[Descr],[DataIni]
                                       ,[DataFin],[Sco1],[Sco2],[PrzNetto],[CodPdv],[Campacqu],[Basici],[TipoSvendita]
                                FROM [PELBEVO_SVEDETT_T_V]
                                 where [ID_V] = @id_V and ID = @ID;

                                INSERT INTO [PELBEVO_SVEDETT_R]
                                    ([ID],[ID_SCOGRP],[Tipo],[Codice],[SCO1],[SCO2],[PrzNetto],[INDTAG])
                                SELECT [ID],[ID_SCOGRP],[Tipo],[Codice],[SCO1],[SCO2],[PrzNetto],[INDTAG]
                                  FROM [PELBEVO_SVEDETT_R_V]
                                where[ID_V] = @id_V and ID_SCOGRP = @ID";
                }
                #endregion
                try
                {
                    using (DbCommand cmd = database.GetSqlStringCommand(qry))
                    {
                        cmd.CommandText = qry;
                        database.AddInParameter(cmd, "id_V", DbType.Int32, ID);

                        using (DbCommand cmd2 = cn.CreateCommand())
                        {
                            cmd2.CommandText = qry2;
                            database.AddInParameter(cmd2, "id_V", DbType.Int32, ID);
                            // @ID has no value until the loop sets it from each row read from the
                            // _V table.
                            database.AddInParameter(cmd2, "ID", DbType.Int32);

                            using (IDataReader dr = database.ExecuteReader(cmd))
                            {
                                while (dr.Read())
                                {
                                    ID_V = DataUtils.ReadInt(dr["ID"]);
                                    // Only positive IDs are copied. Rows with an ID of zero or
                                    // less are passed over without any write.
                                    if (ID_V > 0)
                                    {
                                        database.SetParameterValue(cmd2, "ID", ID_V);
                                        database.ExecuteNonQuery(cmd2, tx);
                                    }
                                }
                            }
                        }
                    }

                    // A variation with no listed IDs still commits and returns true.
                    tx.Commit();
                    returncode = true;
                }
                catch (Exception ex)
                {
                    returncode = false;
                    tx.Rollback();
                }
                finally
                {
                    cn.Close();
                    cn.Dispose();
                }
                return returncode;
            }

            /// <summary>
            /// Metodo per confermare le variazioni del prezzo.
            /// </summary>
            /// <param name="ID">ID della variazione.</param>
            /// <param name="Type">Tipo della variazione di prezzo.</param>
            /// <returns>
            /// True se le variazioni sono state confermate,
            /// False altrimenti.</returns>
            public virtual bool ConfermaVariazioni(int ID, int Type)
            {
                // Type 1 confirms prices. Every other Type goes to the sale path, where 2 means
                // group discount and anything else means sale, so Type 0 or 3 are both handled as
                // sales.
                bool returncode = false;

                if (Type == 1)
                {
                    returncode = ConfermaVariazioniPrezzi(ID);
                }
                else
                {
                    returncode = ConfermaVariazioniSvendite(ID, Type);
                }
                return returncode;
            }

            /// <summary>
            /// Metodo per impostare le etichette come confermate dato il suo ID.
            /// </summary>
            /// <param name="ID">ID della variazione.</param>
            /// <returns>
            /// False se non è stato possibile confermare le variazioni.
            /// True altrimenti.</returns>
            public virtual bool SetEtichetteConfermate(int ID)
            {
                // As with SetEtichetteStampate, true only means that no exception occurred. An ID
                // with no row still returns true.
                bool returncode = false;

                string qry = @" Update PELBEVO_VARIAZIONI_T Set Confermato = 'Y' where ID = @ID ";
                try
                {
                    using (DbCommand cmd = database.GetSqlStringCommand(qry))
                    {
                        database.AddInParameter(cmd, "ID", DbType.Int32, ID);

                        database.ExecuteNonQuery(cmd);
                        returncode = true;
                    }
                }
                catch (Exception ex)
                {
                    returncode = false;
                }

                return returncode;
            }

            /// <summary>
            /// Metodo per verificare se un articolo è gestito a magazzino.
            /// </summary>
            /// <param name="itemcode">ItemCode dell'articolo</param>
            /// <param name="IsmineZo">Se true l'articolo è considerato a magazzino</param>
            /// <returns>
            /// True se l'articolo è gestito a magazzino, 
            /// false altrimenti.</returns>
            public virtual bool IfArticoloAMagazzino(string itemcode, bool IsmineZo)
            {
                bool inmagazzino = true;
                // When IsmineZo is true the item counts as stocked and OITM is not queried.
                // Otherwise the one-argument overload decides.
                if (IsmineZo)
                {
                    inmagazzino = true;
                }
                else
                {
                    inmagazzino = IfArticoloAMagazzino(itemcode);
                }
                return inmagazzino;
            }

            /// <summary>
            /// Metodo per verificare se un articolo è gestito a magazzino
            /// </summary>
            /// <param name="itemcode">ItemCode da ricercare</param>
            /// <returns>
            /// True se l'articolo è gestito a magazzino.
            /// False altrimenti.</returns>
            public virtual bool IfArticoloAMagazzino(string itemcode)
            {
                // Defaults to true, so an unknown item or a null InvntItem is treated as stocked.
                // Only a stored value other than "Y" makes the result false.
                bool inmagazzino = true;
                string qry = "Select InvntItem from OITM where ItemCode = @ItemCode ";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "ItemCode", DbType.String, itemcode);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            if (dr["InvntItem"] != DBNull.Value)
                            {
                                inmagazzino = (DataUtils.ReadString(dr["InvntItem"], true) == "Y") ? true : false;
                            }
                        }
                    }
                }
                return inmagazzino;
            }

            /// <summary>
            /// Metodo per ricevere un articolo dal suo ItemCode.
            /// </summary>
            /// <param name="itemcode"></param>
            /// <returns></returns>
            public virtual Articolo GetArticoloByItemCode(String itemcode)
            {
                // Selects the same columns as GetArticoliByReferenza, filtered to one item code.
                // The LEFT JOIN keeps items whose VAT group has no OVTG row, leaving the ov
                // columns null.
                string qry = @" Select oi.ItemName as ItemName, os1.*, ov.*,
                          oi.CardCode, oi.ItmsGrpCod,
                          oi.FirmCode, ISNULL(oi.QryGroup16, 'N') as Servizio
                          From PELBEVO_OITM_S1  as os1 with (NOLOCK)
                          JOIN OITM  as oi with (NOLOCK) on oi.Itemcode = os1.ItemCode 
                          LEFT OUTER JOIN 
                          OVTG  as ov with (NOLOCK) on ov.code = oi.VatGourpSa 
                          Where os1.ItemCode = @itemcode";

                Articolo articolo = null;

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "itemcode", DbType.String, itemcode);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            articolo = PopolaArticolo(dr);
                            // popolaIva catches its own errors. Missing or null VAT data therefore
                            // produces an Iva filled only up to the first column that failed,
                            // rather than an exception.
                            articolo.Iva = popolaIva(dr);
                        }
                    }
                }

                return articolo;
            }

            /// <summary>
            /// Metodo per ricavare il barcode.
            /// </summary>
            /// <param name="itemCode">ItemCode dell'articolo.</param>
            /// <param name="indTag">Indice della taglia.</param>
            /// <param name="serBar">Serie del barcode.</param>
            /// <returns></returns>
            public virtual String GetBarcode(String itemCode, int indTag, int serBar)
            {
                String barcode = String.Empty;

                string qry = @" SELECT BARCODE 
                            FROM PELBEVO_BARCODE WITH (NOLOCK)
                            WHERE ITEMCODE = @itemCode AND INDTAG = @indTag AND SERBAR = @serBar ";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "@itemCode", DbType.String, itemCode);
                    database.AddInParameter(cmd, "@indTag", DbType.Int32, indTag);
                    database.AddInParameter(cmd, "@serBar", DbType.Int32, serBar);

                    // ExecuteScalar returns the first column of the first row. The null check
                    // covers the case where no barcode matches, leaving the empty string.
                    Object obBarcode = database.ExecuteScalar(cmd);
                    if (obBarcode != null)
                    {
                        barcode = DataUtils.ReadString(obBarcode, true);
                    }
                }

                return barcode;
            }

            /// <summary>
            /// Returns the brand name for a code, or "" when the code is missing or the name is
            /// null. GetBrand reads FirmCode as Int16, while here the code is sent as a string
            /// parameter and compared in SQL.
            /// </summary>
            public String GetDescrizioneBrnd(String BrandCode)
            {
                String csBrandName = "";

                string qry = "Select [FirmName] as Value from OMRC where [FirmCode] = @FirmCode ";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "FirmCode", DbType.String, BrandCode);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            if (dr["Value"] != DBNull.Value)
                            {
                                csBrandName = DataUtils.ReadString(dr["Value"], true);
                            }
                        }
                    }
                }

                return csBrandName;
            }

            /// <summary>
            /// Returns the purchase campaign name for a code, or "" when there is no row or the
            /// name is null.
            /// </summary>
            public String GetDescrizioneCampAcquisti(String CampAcqu)
            {
                String csCampAcquType = "";

                string qry = "Select [Name] as Value from PELBEVO_CAMPACQU where [Code] = @Code ";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "Code", DbType.String, CampAcqu);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            if (dr["Value"] != DBNull.Value)
                            {
                                csCampAcquType = DataUtils.ReadString(dr["Value"], true);
                            }
                        }
                    }
                }

                return csCampAcquType;
            }

            /// <summary>
            /// Get the unit of measure.
            /// </summary>
            /// <param name="itemCode">ItemCode.</param>
            /// <returns>
            /// The unit of measure as a String.
            /// </returns>
            public String GetUnitOfMeasure(String itemCode)
            {
                // Only the first row of the scalar query matters. An unknown item leaves the
                // result to whatever DataUtils.ReadString gives for an empty scalar.
                String unitOfMeasure = string.Empty;

                string qry = @"Select [SalUnitMsr] FROM OITM WHERE ItemCode = @itemCode";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "@itemCode", DbType.String, itemCode);

                    unitOfMeasure = DataUtils.ReadString(database.ExecuteScalar(cmd), true);
                }

                return unitOfMeasure;
            }

            /// <summary>
            /// Returns the cancellation reason description from PELBEVO_CAUSALI_ANN, or "" when the
            /// code is unknown or its description is null.
            /// </summary>
            public String GetDescrizioneCausaleAnnullam(String Causale)
            {
                String csCausaleType = "";

                string qry = "Select [Descrizione] as Value from PELBEVO_CAUSALI_ANN where [Codice] = @Code ";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "Code", DbType.String, Causale);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            if (dr["Value"] != DBNull.Value)
                            {
                                csCausaleType = DataUtils.ReadString(dr["Value"], true);
                            }
                        }
                    }
                }

                return csCausaleType;
            }

            /// <summary>
            /// Returns the document reason description from PELBEVO_CAUSALI_DOC, keyed by
            /// CAUSALECOD, or "" when not found.
            /// </summary>
            public String GetDescrizioneCausale(String Causale)
            {
                String csCausaleType = "";

                string qry = "Select [CAUSALEDES] as Value from PELBEVO_CAUSALI_DOC where [CAUSALECOD] = @Code ";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "Code", DbType.String, Causale);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            if (dr["Value"] != DBNull.Value)
                            {
                                csCausaleType = DataUtils.ReadString(dr["Value"], true);
                            }
                        }
                    }
                }

                return csCausaleType;
            }

            public String GetDescrizioneCaratteristica(String Cara, Int32 numCara)
            {
                String csCaraType = "";

                // The range check keeps the concatenated table name between PELBEVO_CARA01 and
                // PELBEVO_CARA16. Outside 1 to 16 no query runs and "" is returned.
                if (numCara >= 1 && numCara <= 16)
                {
                    // Example: numCara 7 becomes "07", so the query reads PELBEVO_CARA07. 12 stays
                    // "12" and reads PELBEVO_CARA12.
                    String cCod = numCara.ToString().PadLeft(2, '0');

                    string qry = "Select [Name] as Value from PELBEVO_CARA" + cCod + " where [Code] = @Code ";

                    using (DbCommand cmd = database.GetSqlStringCommand(qry))
                    {
                        database.AddInParameter(cmd, "Code", DbType.String, Cara);

                        using (IDataReader dr = database.ExecuteReader(cmd))
                        {
                            if (dr.Read())
                            {
                                if (dr["Value"] != DBNull.Value)
                                {
                                    csCaraType = DataUtils.ReadString(dr["Value"], true);
                                }
                            }
                        }
                    }
                }

                return csCaraType;
            }

            /// <summary>
            /// Returns the operational size description for a CODTAGOPE, or "" when none exists.
            /// </summary>
            public String GetDescrizioneTagliaOperativa(String tagOpe)
            {
                String cTagSize = "";

                string qry = "Select DESTAGOPE as Value from PELBEVO_TAG_OPT where CODTAGOPE = @Code ";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "Code", DbType.String, tagOpe);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            if (dr["Value"] != DBNull.Value)
                            {
                                cTagSize = DataUtils.ReadString(dr["Value"], true);
                            }
                        }
                    }
                }

                return cTagSize;
            }

            /// <summary>
            /// Returns the collection name. The ID arrives as a string and is sent as a string
            /// parameter for the comparison.
            /// </summary>
            public String GetDescrizioneCollezione(String collezione)
            {
                String cCollezione = "";

                string qry = "Select Nome as Value from PELBEVO_COLLEZIONE_T where ID = @Code ";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "Code", DbType.String, collezione);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            if (dr["Value"] != DBNull.Value)
                            {
                                cCollezione = DataUtils.ReadString(dr["Value"], true);
                            }
                        }
                    }
                }

                return cCollezione;
            }

            /// <summary>
            /// Returns the group name for a numeric group code. It is the reverse of GetGruppo and
            /// gives "" when the code is unknown.
            /// </summary>
            public String GetDescrizioneGruppoArticolo(Int16 GruppoArticolo)
            {
                String csGAType = "";

                string qry = "Select [ItmsGrpNam] as Value from OITB where [ItmsGrpCod] = @ItmsGrpCod ";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "ItmsGrpCod", DbType.Int16, GruppoArticolo);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            if (dr["Value"] != DBNull.Value)
                            {
                                csGAType = DataUtils.ReadString(dr["Value"], true);
                            }
                        }
                    }
                }

                return csGAType;
            }

        /// <summary>
        /// Controlla se gli articoli sono bloccati per il magazzino.
        /// </summary>
        /// <param name="WhsCode"> Magazzino da dove partono gli articoli</param>
        /// <param name="Items"> Enumerable con gli articoli </param>
        /// <returns></returns>
        public virtual bool AreItemsBlocked(string WhsCode, List<string> Items)
            {
                //1. prendo il filtro articoli dal magazzino
                //2. do un sostanziale false se non ho il Y nell'apposito campo
                bool isBlocked = true;
                // Replaced by the deserialized filter when the warehouse has one. Otherwise it
                // stays an empty Filtro, but in that case isBlocked is already false and the
                // filter is never used.
                Filtro filtro = new Filtro();

                // ISNULL makes a missing flag count as 'N'. Only 'Y' enables the item check below,
                // and an unknown warehouse code unblocks everything.
                string qry = @"Select isnull(ArtDisabilitati, 'N') as ArtDisabilitati, FiltroArt from Pelbevo_Owhs_s1 where WhsCode = @whs";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "whs", DbType.String, WhsCode);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            if (dr["ArtDisabilitati"].ToString() == "Y")
                            {
                                // The column holds the serialized filter bytes. DeserializzaFiltro
                                // returns null on any failure, so an unreadable filter also leaves
                                // the items unblocked.
                                if(dr["FiltroArt"] != DBNull.Value)
                                    filtro = DeserializzaFiltro((Byte[])dr["FiltroArt"]);
                                if(dr["FiltroArt"] == DBNull.Value || filtro == null)
                                    isBlocked = false;
                            }
                            else
                                isBlocked = false;
                        }
                        else
                            isBlocked = false;
                    }
                }

                //3. devo interrogare l'edb fornito degli articoli
                if (isBlocked)
                {
                    string qryitems = "";
                    // cnd is a complete SELECT of item codes, placed below as an IN subquery. Its
                    // rows are the items the warehouse filter marks as disabled.
                    string cnd = GetQueryFiltro(filtro);

                    //3.1 pendo gli articoli da verificare
                    if (Items.Count != 0)
                    {
                        // Builds a quoted, comma-separated list with single quotes doubled.
                        // Example: ["X1", "O'K"] gives roughly "'X1' ,'O''K'". An empty list
                        // becomes '', which matches only an item whose code is the empty string.
                        qryitems += " ";
                        for (int i = 0; i <= Items.Count - 1; i++)
                        {
                            if (i != 0)
                                qryitems += " ," + "'" + EscapeSql(Items[i]) + "' ";
                            else
                                qryitems += " " + "'" + EscapeSql(Items[i]) + "' ";
                        }
                    }
                    else
                        qryitems += " " + "''" + " ";

                    //3.2 query di verifica
                    qry = @" Select * From OITM a join Pelbevo_OITM_s1 b on a.ItemCode = b.ItemCode                      
                     where a.itemcode in (" + qryitems + ") and a.ItemCode in (" + cnd + ") ";

                    // The items are blocked when at least one requested item exists in OITM, has
                    // an extended row, and is also selected by the warehouse filter. One match is
                    // enough.
                    using (DbCommand cmd = database.GetSqlStringCommand(qry))
                    {
                        using (IDataReader dr = database.ExecuteReader(cmd))
                        {
                            if (dr.Read())
                            {
                                isBlocked = true;
                            }
                            else
                                isBlocked = false;
                        }
                    }
                }

                return isBlocked;
            }

            /// <summary>
            /// Metodo per interprire fitro per PDV ,salvato su sql puntando il campo "FiltroArt" della tabella di riferimento.
            /// </summary>
            /// <param name="ofiltrobyte">Byte array del filtro serializzato.</param>
            /// <returns></returns>
            public Filtro DeserializzaFiltro(Byte[] ofiltrobyte)
            {
                MemoryStream ms = new MemoryStream(ofiltrobyte);
                try
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f1 = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // The binder from AutorizzazioniBL decides which type each serialized type
                    // name resolves to while the stream is read.
                    f1.Binder = new AutorizzazioniBL.AutorizzazioniBinder();
                    Filtro tmpFiltro;
                    // The cast to Filtro throws if the bytes hold another type. The catch below
                    // turns that into null.
                    tmpFiltro = (Filtro)f1.Deserialize(ms);

                    //impostazione migliore qundo arrivano i filtri
                    if (tmpFiltro.DocEntry == null)
                    {
                        tmpFiltro.DocEntry = new List<int>();
                    }

                    if (tmpFiltro.ObjType == null)
                    {
                        // With this default, DocEntry values are later looked up in the table that
                        // GetDBFromObjType returns for 22 with "1" appended.
                        tmpFiltro.ObjType = "22";
                    }

                    if (tmpFiltro.Tipo == 0)
                    {
                        // An unset Tipo (zero) is read as Popolocalita, so GetQueryFiltro takes
                        // its attribute branch rather than the ClienteModello item list.
                        tmpFiltro.Tipo = Filtro.TipoFiltro.Popolocalita;
                    }

                    return tmpFiltro;
                }
                catch (Exception ex)
                {
                    // Any failure gives null. AreItemsBlocked treats a null filter as not blocking
                    // anything.
                    return null;
                }
                finally
                {
                    ms.Close();
                }
            }

            /// <summary>
            /// Metodo per ricavarsi la lista di articoli di una determinata referenza.
            /// </summary>
            /// <param name="referenza">Referenza alla base della nuova lista.</param>
            /// <returns></returns>
            public virtual List<Articolo> GetArticoliByReferenza(String referenza)
            {
                // Returns one Articolo per extended item row with this referenza. An unknown
                // referenza gives an empty list, never null.
                List<Articolo> listArticoli = new List<Articolo>();

                string qry = @"Select oi.ItemName as ItemName, os1.*, ov.*,
                           oi.CardCode, oi.ItmsGrpCod,
                           oi.FirmCode, ISNULL(oi.QryGroup16, 'N') as Servizio
                           From PELBEVO_OITM_S1 as os1 
                           JOIN OITM as oi on oi.Itemcode = os1.ItemCode 
                           LEFT OUTER JOIN 
                           OVTG as ov on ov.code = oi.VatGourpSa 
                           Where os1.referenza = @referenza";

                Articolo articolo = null;

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "referenza", DbType.String, referenza);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        while (dr.Read())
                        {
                            articolo = PopolaArticolo(dr);
                            articolo.Iva = popolaIva(dr);

                            listArticoli.Add(articolo);
                        }
                    }
                }

                return listArticoli;
            }

            /// <summary>
            /// Metodo per ricavarsi la lista di articoli di una determinata referenza.
            /// </summary>
            /// <param name="referenza">Referenza alla base della nuova lista.</param>
            /// <param name="colore">Colore.</param>
            /// <param name="variante">Variante.</param>
            /// <param name="campacqu">Campagna.</param>
            /// <returns></returns>
            public virtual List<Articolo> GetArticoloByRefColVarCamp(String referenza, String colore, String variante, String campacqu)
            {
                string qry = @"Select oi.ItemName as ItemName, os1.*, ov.*,
                          oi.CardCode, oi.ItmsGrpCod,
                          oi.FirmCode, ISNULL(oi.QryGroup16, 'N') as Servizio
                          From PELBEVO_OITM_S1 as os1 
                          JOIN OITM as oi on oi.Itemcode = os1.ItemCode 
                          LEFT OUTER JOIN 
                          OVTG as ov on ov.code = oi.VatGourpSa 
                          Where os1.referenza = @referenza ";
                // Each optional filter is added only when its argument is non-empty, and its
                // parameter is added under the same condition below. The two sets of checks must
                // stay aligned, or the command would name a parameter it never declares. Example:
                // colore "" and variante "V1" filter on referenza and variante only.
                if (!String.IsNullOrEmpty(colore)) qry += "and os1.colore = @colore ";
                if (!String.IsNullOrEmpty(variante)) qry += "and os1.variante = @variante ";
                if (!String.IsNullOrEmpty(campacqu)) qry += "and os1.campacqu = @campacqu ";

                List<Articolo> listArticoli = new List<Articolo>();

                Articolo articolo = null;

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "referenza", DbType.String, referenza);
                    if (!String.IsNullOrEmpty(colore)) database.AddInParameter(cmd, "colore", DbType.String, colore);
                    if (!String.IsNullOrEmpty(variante)) database.AddInParameter(cmd, "variante", DbType.String, variante);
                    if (!String.IsNullOrEmpty(campacqu)) database.AddInParameter(cmd, "campacqu", DbType.String, campacqu);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        while (dr.Read())
                        {
                            articolo = PopolaArticolo(dr);
                            articolo.Iva = popolaIva(dr);

                            listArticoli.Add(articolo);
                        }
                    }
                }

                return listArticoli;
            }

            /// <summary>
            /// Metodo per il calcolo del prezzo articolo in funzione del listino,
            /// </summary>
            /// <param name="itemcode">Articolo di cui calcolare il prezzo</param>
            /// <param name="pricelist">Listino di riferimento</param>
            /// <returns></returns>
            public virtual decimal GetPrezzo(String itemcode, Int32 pricelist)
            {
                // Size index 1 means the first size with a positive price is used, then the
                // item-level fallback if none has one.
                return GetPrezzo(itemcode, pricelist, 1);
            }

            /// <summary>
            /// Metodo per il calcolo del prezzo articolo in funzione del listino,
            /// </summary>
            /// <param name="itemcode">Articolo di cui calcolare il prezzo</param>
            /// <param name="pricelist">Listino di riferimento</param>
            /// <param name="indicetaglia">Quella da cui prendere il prezzo</param>
            /// <returns></returns>
            public virtual decimal GetPrezzo(String itemcode, Int32 pricelist, int indicetaglia)
            {
                decimal prezzo;

                // Zero is both the start value and the signal that triggers the item-level
                // fallback below.
                prezzo = 0.00M;

                try
                {
                    // Rows are ordered by IndTag so the loop can stop at the first size at or
                    // above indicetaglia that has a positive price. Example: rows (1, 0), (2, 30),
                    // (3, 35) give 30 for indicetaglia 1 or 2, and 35 for indicetaglia 3.
                    string qry = @"Select IndTag, IsNull(Price, 0) as Price
                                  from PELBEVO_ITM1_TG_S1
                                  where ItemCode = @itemcode 
                                  and pricelist = @pricelist
                                  Order by IndTag";

                    using (DbCommand cmd = database.GetSqlStringCommand(qry))
                    {
                        database.AddInParameter(cmd, "itemcode", DbType.String, itemcode);
                        database.AddInParameter(cmd, "pricelist", DbType.Int32, pricelist);

                        decimal price = 0.00M;
                        int indtag = 0;
                        using (IDataReader dr = database.ExecuteReader(cmd))
                        {
                            while (dr.Read())
                            {
                                // dr[1] is Price and dr[0] is IndTag, following the column order
                                // of the SELECT. A price of 0 from IsNull never satisfies the
                                // test.
                                price = decimal.Parse(dr[1].ToString());
                                indtag = (int)dr[0];
                                if (price > 0.00M && indtag >= indicetaglia)
                                {
                                    prezzo = price;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }

                // Reached in four cases: the size table has no row, all its prices are zero, no
                // size is at or above indicetaglia, or the first query failed. The fallback
                // multiplies the ITM1 price by NumInSale. Example: Price 10 and NumInSale 6 give
                // 60.
                if (prezzo == 0.00M)
                {
                    string qry = "Select IsNull(Price, 0) as Price, NumInSale from itm1 i JOIN oitm o on i.ItemCode = o.ItemCode where i.ItemCode = @itemcode and pricelist = @pricelist";

                    using (DbCommand cmd = database.GetSqlStringCommand(qry))
                    {
                        database.AddInParameter(cmd, "itemcode", DbType.String, itemcode);
                        database.AddInParameter(cmd, "pricelist", DbType.Int32, pricelist);

                        using (IDataReader dr = database.ExecuteReader(cmd))
                        {
                            if (dr.Read())
                            {
                                // Both casts expect the columns to arrive as decimal. If the item
                                // has no ITM1 row for this list, the price stays 0.
                                prezzo = (decimal)dr[0] * (decimal)dr[1];
                            }
                        }
                    }
                }

                return prezzo;
            }

            /// <summary>
            /// Starts from the price list in the database configuration. It switches to the card
            /// type's list only when numcard is above zero and that type has a list above zero.
            /// Example: configuration list 1 and card type list 3 give 3, while card type list 0
            /// keeps 1.
            /// </summary>
            public virtual int GetListinoRetail(long numcard)
            {
                int listino;
                ConfigurationBL confpdvBL = new ConfigurationBL();
                confpdvBL.SetDatabase(database);
                listino = confpdvBL.GetDBConfig().Listino;

                if (numcard > 0)
                {
                    // The CardBL instance comes from BLManager and is pointed at this object's
                    // database before any card is read.
                    CardBL cardBL = BLManager.GetInstance().GetBusinessManager<CardBL>();
                    cardBL.SetDatabase(database);

                    BelvaTro.BusinessObjects.Card card = cardBL.GetCard(numcard);
                    TipoCard tipocard = cardBL.GetTipoCard(card.TipoCard);
                    if (tipocard.Listino > 0)
                    {
                        listino = tipocard.Listino;
                    }
                }

                return listino;
            }

            /// <summary>
            /// indtag is passed to GetPrezzo as the lowest size index to consider. Only a flag of
            /// exactly "N" gives isPrezzoNetto false; any other value, such as "Y", gives true. The
            /// line discount is set to zero here.
            /// </summary>
            public virtual InfoPrezzoRetail GetPrezzoRetail(String itemcode, int indtag, int listino, DateTime data, decimal qta)
            {
                InfoPrezzoRetail infoprezzo = new InfoPrezzoRetail();

                infoprezzo.prezzo = GetPrezzo(itemcode, listino, indtag);
                infoprezzo.isPrezzoNetto = (IsPrezzoNetto(itemcode, listino) == "N") ? false : true;
                infoprezzo.scorig1 = 0.00M;
                return infoprezzo;
            }

            /// <summary>
            /// Metodo per verificare se il prezzo è al netto delle imposte
            /// </summary>
            /// <param name="itemcode">Articolo di cui calcolare il prezzo</param>
            /// <param name="pricelist">Listino di riferimento</param>
            /// <returns></returns>
            public virtual String IsPrezzoNetto(String itemcode, Int32 pricelist)
            {
                // "N" is also the result when no row exists for the item and list, or when the
                // query fails.
                String flagnetto = "N";

                try
                {
                    string qry = @"Select IsNull(PrzImposto, 'N') as PrezzoNetto
                                  from PELBEVO_ITM1_S1
                                  where ItemCode = @itemcode 
                                  and pricelist = @pricelist ";

                    using (DbCommand cmd = database.GetSqlStringCommand(qry))
                    {
                        database.AddInParameter(cmd, "itemcode", DbType.String, itemcode);
                        database.AddInParameter(cmd, "pricelist", DbType.Int32, pricelist);

                        using (IDataReader dr = database.ExecuteReader(cmd))
                        {
                            if (dr.Read())
                            {
                                flagnetto = dr["PrezzoNetto"].ToString();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }

                return flagnetto;
            }

            /// <summary>
            /// True when the item's extended row joins at least one row in PELBEVO_NUMERATE. Errors
            /// give false.
            /// </summary>
            public virtual bool IsItemANumerata(String itemcode)
            {
                bool returncode = false;

                try
                {
                    string qry = @" select * 
                                   from pelbevo_oitm_s1 a with (nolock) join pelbevo_numerate b with (nolock) on a.itemcode = b.Itemcode 
                                   where a.ItemCode = @itemcode ";

                    using (DbCommand cmd = database.GetSqlStringCommand(qry))
                    {
                        database.AddInParameter(cmd, "itemcode", DbType.String, itemcode);

                        using (IDataReader dr = database.ExecuteReader(cmd))
                        {
                            if (dr.Read())
                            {
                                returncode = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }

                return returncode;
            }

            public virtual List<AttachmentCategory> GetDefaultAttachmentCategory()
            {
                List<AttachmentCategory> categories = new List<AttachmentCategory>();
                string qry = "Select ISNULL(CtgImg1, 0) as CtgImg1, ISNULL(CtgImg2, 0) as CtgImg2 from PELBEVO_DBCONFIG";
                // The first configuration row is read without checking Read's result, so
                // PELBEVO_DBCONFIG is expected to hold a row. A category code of 0, which ISNULL
                // also gives for null, means no category and is skipped. The order CtgImg1 then
                // CtgImg2 becomes the priority used by GetImmagine.
                using (IDataReader dr = database.ExecuteReader(CommandType.Text, qry))
                {
                    dr.Read();
                    if ((int)dr[0] > 0) categories.Add(GetAttachmentCategory((int)dr[0]));
                    if ((int)dr[1] > 0) categories.Add(GetAttachmentCategory((int)dr[1]));
                }
                return categories;
            }

            public virtual byte[] GetImmagine(string itemCode, List<AttachmentCategory> categorie)
            {
                byte[] image = null;
                string referenza = "";
                string query = @"Select blobfile from pelbevo_attachment att join pelbevo_attachctg ctg on att.categoria = ctg.codice where chiave = @chiave and att.tipochiave = @tipochiave and ctg.codice = @categoria";
                // Categories keyed by referenza match attachments through the item's referenza
                // rather than its code. The referenza stays "" if the item has no extended row.
                string qryref = "Select referenza from pelbevo_oitm_s1 where itemcode = @itemcode";
                using (DbCommand cmd = database.GetSqlStringCommand(qryref))
                {
                    database.AddInParameter(cmd, "itemcode", DbType.String, itemCode);
                    object oReferenza = database.ExecuteScalar(cmd);
                    if (oReferenza != null) referenza = oReferenza.ToString();
                }
                // One command is reused for every category. Only its three parameter values change
                // on each pass.
                using (DbCommand cmd = database.GetSqlStringCommand(query))
                {
                    database.AddInParameter(cmd, "chiave", DbType.String);
                    database.AddInParameter(cmd, "tipochiave", DbType.String);
                    database.AddInParameter(cmd, "categoria", DbType.String);
                    // Categories are tried in list order, and the first attachment found is
                    // returned, so earlier categories win. null means no category had an
                    // attachment.
                    foreach (AttachmentCategory categoria in categorie)
                    {
                        if (categoria.TipoChiave == TipoChiave.Articolo)
                        {
                            database.SetParameterValue(cmd, "chiave", itemCode);
                        }
                        else
                        {
                            database.SetParameterValue(cmd, "chiave", referenza);
                        }
                        // tipochiave is written as "A" or "R", the same codes that
                        // PopolaAttachmentCategory reads back.
                        database.SetParameterValue(cmd, "tipochiave", TipoChiaveToString(categoria.TipoChiave));
                        database.SetParameterValue(cmd, "categoria", categoria.Codice);
                        using (IDataReader dr = database.ExecuteReader(cmd))
                        {
                            if (dr.Read())
                            {
                                image = (byte[])dr[0];
                                break;
                            }
                        }
                    }
                }
                return image;
            }


            /// <summary>
            /// return the attachmentCategory with the code
            /// </summary>
            /// <param name="codice"></param>
            /// <returns></returns>
            public virtual AttachmentCategory GetAttachmentCategory(int codice)
            {
                AttachmentCategory attachmentCategory = null;
                // The code is an int, so the concatenation adds only digits and a possible minus
                // sign to the SQL text. The result is null when no category has that code.
                string query = "Select * from PELBEVO_ATTACHCTG where Codice = " + codice.ToString();

                using (IDataReader dr = database.ExecuteReader(CommandType.Text, query))
                {
                    if (dr.Read()) attachmentCategory = PopolaAttachmentCategory(dr);
                }


                return attachmentCategory;
            }

            public virtual Iva GetIvaItem(string ItemCode)
            {
                Iva Iva = null;
                // The inner join to OVTG returns null for items whose VAT group has no row. The
                // rate comes from the database function GetVATRate for that group.
                string Query = @"SELECT a.VatGourpSa as code, dbo.GetVATRate(a.VatGourpSa) as rate, oi.category, oi.name, oi.TaxCtgr
                           FROM oitm a 
                           JOIN ovtg as oi on a.VatGourpSa = oi.code 
                           where a.ItemCode = @itemcode";

                using (DbCommand cmd = database.GetSqlStringCommand(Query))
                {
                    database.AddInParameter(cmd, "itemcode", DbType.String, ItemCode);
                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                            Iva = popolaIva(dr);
                    }
                }
                return Iva;
            }

            public List<Iva> GetAliquoteIva()
            {
                List<Iva> retval = new List<Iva>();
                // GetVATRate2 is called with GETDATE(), so each group's rate is the one the
                // function gives for the database server's current date.
                string query = @"Select code, category, name, dbo.GetVATRate2(oi.Code, GETDATE()) as rate,
                           TaxCtgr 
                           from ovtg as oi";

                using (IDataReader dr = database.ExecuteReader(CommandType.Text, query))
                {
                    while (dr.Read())
                    {
                        retval.Add(popolaIva(dr));
                    }
                }
                return retval;
            }

            public List<Iva> GetAliquoteIvaVendita()
            {
                List<Iva> retval = new List<Iva>();
                // Keeps only groups with category 'o' that are not inactive, counting a null
                // Inactive as active. Results are sorted by name.
                string query = @"select [code],[category], [name], 
                           dbo.GetVATRate2(oi.Code, GETDATE()) as rate, TaxCtgr
                           from ovtg oi
                           where category='o' and isnull(Inactive,'N')='N'
                           order by [Name]";

                using (IDataReader dr = database.ExecuteReader(CommandType.Text, query))
                {
                    while (dr.Read())
                    {
                        retval.Add(popolaIva(dr));
                    }
                }
                return retval;
            }

            public virtual Iva GetIva(String codiceIva)
            {
                Iva Iva = null;

                // The same code value feeds both the rate function and the WHERE clause. An
                // unknown code returns null.
                string qry = @"Select code, category, name, 
                            dbo.GetVATRate(@codiceIva) as rate, TaxCtgr
                            from ovtg as oi 
                            where code = @codiceIva";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "codiceIva", DbType.String, codiceIva);
                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                            Iva = popolaIva(dr);
                    }
                }
                return Iva;
            }


            protected virtual Iva popolaIva(IDataReader dr)
            {
                // Fields are assigned in order inside one try. A null or missing column stops the
                // mapping at that point, and the partly filled Iva is returned without an
                // exception.
                Iva iva = new Iva();
                try
                {
                    iva.Code = (string)dr["code"];
                    iva.Category = (string)dr["category"];
                    iva.Name = (string)dr["name"];
                    iva.Rate = (decimal)dr["rate"];
                    iva.Natura = NaturaEsenzione.NessunaEsenzione;

                    if (!DBNull.Value.Equals(dr["TaxCtgr"]))
                    {
                        // Only the first character of the trimmed TaxCtgr decides the nature;
                        // example: "J2" maps to EsenzioneNormativaComunitaria. An empty or blank
                        // value makes Substring throw, which the catch absorbs, leaving the
                        // NessunaEsenzione set just above.
                        String currcode = DataUtils.ReadString(dr["TaxCtgr"], true).Trim().Substring(0, 1);
                        switch (currcode)
                        {
                            // E and H map to the same nature. The switch is case-sensitive, so a
                            // lower-case letter or any letter not listed gives NessunaEsenzione.
                            case @"E":
                                iva.Natura = NaturaEsenzione.EsenzioneNormativaNazionale;
                                break;
                            case @"H":
                                iva.Natura = NaturaEsenzione.EsenzioneNormativaNazionale;
                                break;
                            case @"J":
                                iva.Natura = NaturaEsenzione.EsenzioneNormativaComunitaria;
                                break;
                            case @"N":
                                iva.Natura = NaturaEsenzione.EsenzioneFuoriCampoIva;
                                break;
                            case @"X":
                                iva.Natura = NaturaEsenzione.EsenzioneRegimeMarginale;
                                break;
                            case @"G":
                                iva.Natura = NaturaEsenzione.InversioneContabile;
                                break;
                            case @"R":
                                iva.Natura = NaturaEsenzione.ImponibileIVAEsenzioneSostitutiva;
                                break;
                            case @"K":
                                iva.Natura = NaturaEsenzione.ImponibileIVAEsenzioneRivenditeFuoriCampoIva;
                                break;
                            default:
                                iva.Natura = NaturaEsenzione.NessunaEsenzione;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                }

                return iva;
            }

            protected virtual Articolo PopolaArticolo(IDataReader dr)
            {
                // Every query passed here must return all the extended article columns, plus
                // ItemName, CardCode, ItmsGrpCod and FirmCode. A missing column makes the indexer
                // throw and aborts the whole mapping.
                Articolo articolo = new Articolo();

                articolo.AutoUpdt = DataUtils.ReadString(dr["Autoupdt"], true);
                articolo.Basico = DataUtils.ReadString(dr["Basico"], true);
                articolo.CampAcqu = DataUtils.ReadString(dr["CampAcqu"], true);
                articolo.Cara01 = DataUtils.ReadString(dr["Cara01"], true);
                articolo.Cara02 = DataUtils.ReadString(dr["Cara02"], true);
                articolo.Cara03 = DataUtils.ReadString(dr["Cara03"], true);
                articolo.Cara04 = DataUtils.ReadString(dr["Cara04"], true);
                articolo.Cara05 = DataUtils.ReadString(dr["Cara05"], true);
                articolo.Cara06 = DataUtils.ReadString(dr["Cara06"], true);
                articolo.Cara07 = DataUtils.ReadString(dr["Cara07"], true);
                articolo.Cara08 = DataUtils.ReadString(dr["Cara08"], true);
                articolo.Cara09 = DataUtils.ReadString(dr["Cara09"], true);
                articolo.Cara10 = DataUtils.ReadString(dr["Cara10"], true);
                articolo.Cara11 = DataUtils.ReadString(dr["Cara11"], true);
                articolo.Cara12 = DataUtils.ReadString(dr["Cara12"], true);
                articolo.Cara13 = DataUtils.ReadString(dr["Cara13"], true);
                articolo.Cara14 = DataUtils.ReadString(dr["Cara14"], true);
                articolo.Cara15 = DataUtils.ReadString(dr["Cara15"], true);
                articolo.Cara16 = DataUtils.ReadString(dr["Cara16"], true);
                articolo.CodTagOpe = DataUtils.ReadString(dr["CodTagOpe"], true);
                articolo.Col_Forn = DataUtils.ReadString(dr["Col_Forn"], true);
                articolo.Colore = DataUtils.ReadString(dr["Colore"], true);
                articolo.CostoBase = DataUtils.ReadDecimal(dr["CostoBase"]);
                articolo.CostoFOB = DataUtils.ReadDecimal(dr["CostoFOB"]);
                articolo.Data_Cons = DataUtils.ReadDateTime(dr["Data_Cons"]);
                articolo.Data_Decorr = DataUtils.ReadDateTime(dr["Data_Decorr"]);
                articolo.DataInCons = DataUtils.ReadDateTime(dr["DataInCons"]);
                articolo.DazioFOB = DataUtils.ReadDecimal(dr["DazioFOB"]);
                articolo.ID = DataUtils.ReadInt(dr["ID"]);
                articolo.ItemCode = DataUtils.ReadString(dr["ItemCode"], true);
                articolo.ItemName = DataUtils.ReadString(dr["ItemName"], true);
                articolo.ItmsGrpCod = DataUtils.ReadInt16(dr["ItmsGrpCod"]);
                articolo.CardCode = DataUtils.ReadString(dr["CardCode"], true);
                articolo.FirmCode = DataUtils.ReadInt16(dr["FirmCode"]);
                articolo.LavInterne = DataUtils.ReadDecimal(dr["LavInterne"]);
                articolo.NoloFOB = DataUtils.ReadDecimal(dr["NoloFOB"]);
                articolo.Ref_Forn = DataUtils.ReadString(dr["Ref_Forn"], true);
                articolo.Referenza = DataUtils.ReadString(dr["Referenza"], true);
                articolo.Ricarico = DataUtils.ReadDecimal(dr["Ricarico"]);
                articolo.Ricerca = DataUtils.ReadString(dr["Ricerca"], true);
                articolo.Trasporto = DataUtils.ReadString(dr["Trasporto"], true);
                articolo.Variante = DataUtils.ReadString(dr["variante"], true);
                articolo.Flash = DataUtils.ReadString(dr["Flash"], true);
                articolo.ClienteModello = DataUtils.ReadString(dr["ClienteModello"], true);
                // The Articolo column feeds the Articol0 property.
                articolo.Articol0 = DataUtils.ReadString(dr["Articolo"], true);
                articolo.VarianteArticolo = DataUtils.ReadString(dr["VarianteArticolo"], true);
                articolo.CartellaColore = DataUtils.ReadString(dr["CartellaColore"], true);
                articolo.VarianteCapo = DataUtils.ReadString(dr["VarianteCapo"], true);
                articolo.Lavaggio = DataUtils.ReadString(dr["Lavaggio"], true);
                articolo.DropCapo = DataUtils.ReadString(dr["DropCapo"], true);
                articolo.Statura = DataUtils.ReadString(dr["Statura"], true);
                articolo.Collezione = DataUtils.ReadString(dr["Collezione"], true);

                // Servizio is the only read wrapped in its own try. If it fails, the property
                // keeps its default, and Des_Var below is still read.
                try
                {
                    // Only "Y" marks the item as a service, matching the rule in IsServizio.
                    articolo.Servizio = DataUtils.ReadString(dr["Servizio"], true).Equals("Y");
                }
                catch (Exception ex) { }

                articolo.Des_Var = DataUtils.ReadString(dr["Des_Var"], true);

                return articolo;
            }

            protected virtual AttachmentCategory PopolaAttachmentCategory(IDataReader dr)
            {
                AttachmentCategory categoria = new AttachmentCategory();
                // Each cast requires a non-null column of exactly that type. Otherwise the
                // exception reaches GetAttachmentCategory's caller.
                categoria.Codice = (int)dr["Codice"];
                categoria.Categoria = (string)dr["Categoria"];
                categoria.CopiaDa = (string)dr["CopiaDa"];
                categoria.Formato = (string)dr["formato"];
                // Only "R" means referenza. Every other stored letter is treated as an article
                // key.
                categoria.TipoChiave = (string)dr["TipoChiave"] == "R" ? TipoChiave.Referenza : TipoChiave.Articolo;
                return categoria;
            }

            protected string TipoChiaveToString(TipoChiave tipo)
            {
                // This is the reverse of the mapping above: Articolo gives "A" and every other
                // value gives "R".
                return (tipo == TipoChiave.Articolo) ? @"A" : "R";
            }

            /// <summary>
            /// GestitoASeriale -> Gestione seriale
            /// </summary>
            /// <param name="itemcode">ItemCode articolo</param>
            /// <returns>Ritorna True se l'articolo gestisce il seriale,false altrimenti</returns>
            public virtual bool GestitoASeriale(string itemcode)
            {
                bool hasSerialNumber = false;

                // A null flag is read as 'N'. Only 'Y' means serial numbers are managed, and a
                // missing item gives false.
                string qry = @"Select isnull(ManSerNum,'N') as Seriale from oitm  where itemcode=@itemcode";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "itemcode", DbType.String, itemcode);
                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            string valore = (string)dr["Seriale"];
                            if (valore == "Y")
                            {
                                hasSerialNumber = true;
                            }
                        }
                    }
                }
                return hasSerialNumber;
            }

            /// <summary>
            /// GestitoALotti -> Gestione lotti
            /// </summary>
            /// <param name="itemcode">ItemCode articolo</param>
            /// <returns>Ritorna True se l'articolo gestisce i lotti,false altrimenti</returns>
            public virtual bool GestitoALotti(string itemcode)
            {
                bool lotto = false;

                // Uses the same rule for batches: a null ManBtchNum counts as 'N', only 'Y' gives
                // true, and an unknown item gives false.
                string qry = @"Select isnull(ManBtchNum,'N') as Lotto from oitm  where itemcode=@itemcode";

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "itemcode", DbType.String, itemcode);
                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            string valore = (string)dr["Lotto"];
                            if (valore == "Y")
                            {
                                lotto = true;
                            }
                        }
                    }
                }
                return lotto;
            }

            public virtual String GetCodNumFromBarCode(String BarCode)
            {
                String ret = "";

                // ISNULL turns a stored null CODNUM into "". The cast below expects the scalar to
                // be a string or null.
                string qry = @" SELECT isnull(CODNUM,'') as CODNUM FROM PELBEVO_BARCODE WHERE BarCode = @barcode ";
                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "barcode", DbType.String, BarCode);
                    ret = (string)database.ExecuteScalar(cmd);
                }

                return ret;
            }

            public virtual bool IsEmptyFiltro(Filtro ofiltro)
            {
                bool resp = true;
                string cond = GetQueryFiltro(ofiltro);

                // Compares the generated SQL with the two exact strings GetQueryFiltro produces
                // when it adds no criterion. One is ClienteModello with no items (where 1=2); the
                // other is the attribute branch with nothing appended (where 1=1). Any change to
                // the text or spacing of those base queries must be mirrored here, or every filter
                // will count as non-empty.
                if (cond == " Select art.ItemCode from oitm art join pelbevo_oitm_s1 s1 on art.itemcode = s1.itemcode  where 1=2 " || cond == " Select art.ItemCode as ItemCode from oitm art join pelbevo_oitm_s1 s1  on art.itemcode = s1.itemcode  where 1=1 ")
                    resp = true;
                else
                    resp = false;

                return resp;
            }

            public virtual string GetArticoliFiltro(Filtro ofiltro)
            {
                string retval = "";
                string qry = GetQueryFiltro(ofiltro);
                int cont = 0;

                // Runs the filter query and joins the codes into a quoted list for an IN clause.
                // Example: codes X and Y give "'X' , 'Y' ", and no rows give "".
                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        while (dr.Read())
                        {
                            if (cont == 0)
                            {
                                retval = retval + "'" + DataUtils.ReadString(dr["ItemCode"], true) + "' ";
                            }
                            else
                            {
                                retval = retval + ", '" + DataUtils.ReadString(dr["ItemCode"], true) + "' ";
                            }
                            cont++;
                        }
                    }
                }

                return retval;
            }

            private static string EscapeSql(string value)
            {
                // Doubles single quotes so a value can sit inside a quoted SQL literal; example:
                // O'K becomes O''K. null stays null.
                return value == null ? null : value.Replace("'", "''");
            }

            /// <summary>
            /// Builds a SELECT of item codes from OITM joined to the extended item table; the
            /// callers use it as a whole query or as an IN subquery. ClienteModello lists item
            /// codes explicitly. Every other Tipo ANDs together the non-empty attribute lists, so
            /// an empty filter selects every item in that branch and no item in the ClienteModello
            /// branch.
            /// </summary>
            public virtual string GetQueryFiltro(Filtro ofiltro)
            {
                string condition = "";

                if (ofiltro.Tipo == Filtro.TipoFiltro.ClienteModello)
                {
                    condition =
                           @" Select art.ItemCode from oitm art join pelbevo_oitm_s1 s1 on art.itemcode = s1.itemcode ";
                    // Example: Articoli ["A1", "B2"] appends "where 1=1 and art.ItemCode in ( 'A1'
                    // ,'B2')".
                    if (ofiltro.Articoli.Count != 0)
                    {
                        condition = condition + @" where 1=1 and art.ItemCode in ( ";
                        for (int i = 0; i <= ofiltro.Articoli.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Articoli[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Articoli[i]) + @"'";
                        }
                        condition = condition + @")";
                    }
                    else
                    {
                        // where 1=2 is always false, so an empty model list matches no items.
                        condition = condition + @" where 1=2 ";
                    }
                }
                else
                {
                    // where 1=1 lets each later clause begin with "and" no matter which clauses
                    // came before it. The ItemCode alias is the name the reading methods look up.
                    condition = @" Select art.ItemCode as ItemCode from oitm art join pelbevo_oitm_s1 s1 " +
                    @" on art.itemcode = s1.itemcode " +
                    @" where 1=1 ";

                    if (ofiltro.TavolozzaColori != null && ofiltro.TavolozzaColori.Count > 0)
                    {
                        // Colour IDs are parsed to integers before being joined, so the list holds
                        // only numbers. A non-numeric entry throws FormatException.
                        int[] colorid = ofiltro.TavolozzaColori.Select(int.Parse).ToArray();
                        condition = condition + " and s1.ID_Colore in (" + String.Join(",", colorid.Select(i => i.ToString())) + ") ";
                    }

                    if (ofiltro.CampagneAcq.Count != 0)
                    {
                        // Each list below becomes an AND ... IN clause with escaped, quoted
                        // values. Example: CampagneAcq ["S1", "F2"] appends "and s1.campacqu in (
                        // 'S1' ,'F2')". The "and" follows the previous ")" or space directly.
                        condition = condition + "and s1.campacqu in (";
                        for (int i = 0; i <= ofiltro.CampagneAcq.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.CampagneAcq[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.CampagneAcq[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    // Cara1 to Cara16 repeat the same pattern, each tied to column cara01 to
                    // cara16 of the extended item table. An empty list adds no clause for that
                    // characteristic.
                    if (ofiltro.Cara1.Count != 0)
                    {
                        condition = condition + "and s1.cara01 in (";
                        for (int i = 0; i <= ofiltro.Cara1.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara1[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara1[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara2.Count != 0)
                    {
                        condition = condition + "and s1.cara02 in (";
                        for (int i = 0; i <= ofiltro.Cara2.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara2[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara2[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara3.Count != 0)
                    {
                        condition = condition + "and s1.cara03 in (";
                        for (int i = 0; i <= ofiltro.Cara3.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara3[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara3[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara4.Count != 0)
                    {
                        condition = condition + "and s1.cara04 in (";
                        for (int i = 0; i <= ofiltro.Cara4.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara4[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara4[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara5.Count != 0)
                    {
                        condition = condition + "and s1.cara05 in (";
                        for (int i = 0; i <= ofiltro.Cara5.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara5[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara5[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara6.Count != 0)
                    {
                        condition = condition + "and s1.cara06 in (";
                        for (int i = 0; i <= ofiltro.Cara6.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara6[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara6[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara7.Count != 0)
                    {
                        condition = condition + "and s1.cara07 in (";
                        for (int i = 0; i <= ofiltro.Cara7.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara7[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara7[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara8.Count != 0)
                    {
                        condition = condition + "and s1.cara08 in (";
                        for (int i = 0; i <= ofiltro.Cara8.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara8[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara8[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara9.Count != 0)
                    {
                        condition = condition + "and s1.cara09 in (";
                        for (int i = 0; i <= ofiltro.Cara9.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara9[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara9[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara10.Count != 0)
                    {
                        condition = condition + "and s1.cara10 in (";
                        for (int i = 0; i <= ofiltro.Cara10.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara10[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara10[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara11.Count != 0)
                    {
                        condition = condition + "and s1.cara11 in (";
                        for (int i = 0; i <= ofiltro.Cara11.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara11[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara11[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara12.Count != 0)
                    {
                        condition = condition + "and s1.cara12 in (";
                        for (int i = 0; i <= ofiltro.Cara12.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara12[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara12[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara13.Count != 0)
                    {
                        condition = condition + "and s1.cara13 in (";
                        for (int i = 0; i <= ofiltro.Cara13.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara13[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara13[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara14.Count != 0)
                    {
                        condition = condition + "and s1.cara14 in (";
                        for (int i = 0; i <= ofiltro.Cara14.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara14[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara14[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara15.Count != 0)
                    {
                        condition = condition + "and s1.cara15 in (";
                        for (int i = 0; i <= ofiltro.Cara15.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara15[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara15[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Cara16.Count != 0)
                    {
                        condition = condition + "and s1.cara16 in (";
                        for (int i = 0; i <= ofiltro.Cara16.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.Cara16[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.Cara16[i]) + @"'";
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.GruppiArt.Count != 0)
                    {
                        // Group codes and brand codes are appended as unquoted literals, compared
                        // with ItmsGrpCod and firmcode.
                        condition = condition + "and art.ItmsGrpCod in (";
                        for (int i = 0; i <= ofiltro.GruppiArt.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + ofiltro.GruppiArt[i];
                            else condition = condition + @" " + ofiltro.GruppiArt[i];
                        }
                        condition = condition + @")";
                    }

                    if (ofiltro.Marchi.Count != 0)
                    {
                        condition = condition + "and art.firmcode in (";
                        for (int i = 0; i <= ofiltro.Marchi.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + ofiltro.Marchi[i];
                            else condition = condition + @" " + ofiltro.Marchi[i];
                        }
                        condition = condition + @")";
                    }

                    // Basici "T" or null adds nothing. "B" keeps items whose Basico is 'Y', and
                    // "N" keeps those with 'N' or an empty value.
                    if (ofiltro.Basici != "T" && ofiltro.Basici != null)
                    {
                        condition = condition + " and s1.Basico in (";
                        if (ofiltro.Basici == "B")  //sì
                        {
                            condition = condition + @"'Y'";
                        }
                        else if (ofiltro.Basici == "N")    //no
                        {
                            condition = condition + @"'N',''";
                        }
                        condition = condition + @")";
                    }

                    //lista prezzi - ricerca articoli per sconto gruppo
                    if (ofiltro.DocEntry != null && ofiltro.DocEntry.Count != 0)
                    {
                        /* basati su ObjType - docriga */
                        string tabDocENtry = "";
                        // ObjType "10001" reads rows from PELBEVO_LISTA_R. Any other value becomes
                        // a table name through GetDBFromObjType plus "1". Example: ObjType "22"
                        // gives "POR", so the subquery reads POR1.
                        if (ofiltro.ObjType == "10001")    //Lista prezzi
                        {
                            condition = condition + " and art.ItemCode in ( select distinct ItemCode from PELBEVO_LISTA_R with(nolock) where docentry in (  ";
                        }
                        else
                        {
                            // int.Parse requires ObjType to be numeric. DeserializzaFiltro
                            // supplies "22" when the stored value is null.
                            tabDocENtry = GetDBFromObjType(int.Parse(ofiltro.ObjType));
                            condition = condition + " and art.ItemCode in ( select distinct ItemCode from " + tabDocENtry + "1 with(nolock) where docentry in (  ";
                        }

                        for (int i = 0; i <= ofiltro.DocEntry.Count - 1; i++)
                        {
                            // DocEntry values are integers, so they are appended as plain numbers
                            // inside the nested IN list.
                            if (i != 0) condition = condition + @" ," + ofiltro.DocEntry[i].ToString();
                            else condition = condition + @" " + ofiltro.DocEntry[i].ToString();
                        }
                        condition = condition + @" ) ) ";
                    }

                    if (ofiltro.BusinessPartners != null && ofiltro.BusinessPartners.Count != 0)
                    {
                        // Business partners are matched against the item's CardCode, with quotes
                        // escaped as in the other text lists.
                        condition = condition + "and art.cardcode in (";
                        for (int i = 0; i <= ofiltro.BusinessPartners.Count - 1; i++)
                        {
                            if (i != 0) condition = condition + @" ," + @"'" + EscapeSql(ofiltro.BusinessPartners[i]) + @"'";
                            else condition = condition + @" " + @"'" + EscapeSql(ofiltro.BusinessPartners[i]) + @"'";
                        }
                        condition = condition + @")";
                    }
                }

                return condition;
            }

            /// <summary>
            /// Metodo per ricavare la condizione sql a partire dal filtro dei magazzini.
            /// </summary>
            /// <param name="ofiltro"></param>
            /// <returns></returns>
            public virtual string GetListaMagazzini(Filtro ofiltro)
            {
                // Returns a bracketed, quoted list for a WhsCode IN clause. Example: ["M1", "M2"]
                // gives "( 'M1'  ,'M2' )". With no warehouses only "(" is returned, because the
                // closing bracket is added inside the non-empty branch.
                string retVal = "(";
                if (ofiltro.Magazzini.Count != 0)
                {
                    for (int i = 0; i <= ofiltro.Magazzini.Count - 1; i++)
                    {
                        if (i != 0) retVal = retVal + @" ," + @"'" + EscapeSql(ofiltro.Magazzini[i]) + @"' ";
                        else retVal = retVal + @" " + @"'" + EscapeSql(ofiltro.Magazzini[i]) + @"' ";
                    }
                    retVal = retVal + ")";
                }
                return retVal;
            }

            /// <summary>
            /// Metodo per ricavare la condizione sql per una consegna contovendita a partire dal filtro dei magazzini.
            /// </summary>
            /// <param name="queryfiltromag">qryFiltroMag</param>
            /// <returns></returns>
            public virtual string GetListaMagazziniCV(String queryfiltromag)
            {
                string retVal = "(";

                // queryfiltromag is appended verbatim after IN, so it must already be a complete
                // bracketed list, such as the result of GetListaMagazzini.
                string qry = @"select * from PELBEVO_OWHS_S1
                            Where WhsCode in " + queryfiltromag;
                int cont = 0;

                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    cmd.CommandText = qry;
                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        while (dr.Read())
                        {
                            // Collects MagContoVend from each selected warehouse in reader order.
                            // The closing bracket is always added, so no rows give "()".
                            if (cont != 0) retVal = retVal + @" ," + @"'" + DataUtils.ReadString(dr["MagContoVend"], true) + @"' ";
                            else retVal = retVal + @" " + @"'" + DataUtils.ReadString(dr["MagContoVend"], true) + @"' ";
                            cont++;
                        }

                        retVal = retVal + ")";
                    }
                }

                return retVal;
            }

            public IList<String> FetchItemCodesByFiltro(Filtro filtro)
            {
                IList<String> itemcodes = new List<String>();
                // Returns the codes selected by the filter query. The ItemCode column name is read
                // by name and exists in both branches of GetQueryFiltro.
                String qry = GetQueryFiltro(filtro);
                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        while (dr.Read())
                        {
                            itemcodes.Add(dr["ItemCode"].ToString());
                        }
                    }
                }
                return itemcodes;
            }

            public void FillTabellaFiltro(Int64 tick, Filtro filtro, Dictionary<String, String> paramExtra)
            {

                // Each row holds the tick, which groups every row written by one call, a short key
                // naming the filter list, and one value.
                string qry = @"Insert into PELBEVO_REPORT_H
                           values(@tick, @chiave, @valore)";
                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "tick", DbType.Int64, tick);
                    database.AddInParameter(cmd, "chiave", DbType.String);
                    database.AddInParameter(cmd, "valore", DbType.String);

                    // Walks every public property of the filter by reflection and picks each key
                    // from a lower-cased substring of the property name. GetProperties does not
                    // guarantee an order, so the order of the inserts can vary.
                    Type tipo = filtro.GetType();
                    PropertyInfo[] propInfo = tipo.GetProperties();
                    PropertyInfo info = null;

                    List<string> paramList = null;

                    for (int i = 0; i < propInfo.Length; i++)
                    {
                        info = propInfo[i];
                        // The checks run in this order, so a name containing several of these
                        // words gets the first key that matches.
                        if (info.Name.ToLower().Contains("articoli"))
                        {
                            database.SetParameterValue(cmd, "chiave", "ITM");
                        }
                        else if (info.Name.ToLower().Contains("businesspartners"))
                        {
                            database.SetParameterValue(cmd, "chiave", "BP");
                        }
                        else if (info.Name.ToLower().Contains("campagneacq"))
                        {
                            database.SetParameterValue(cmd, "chiave", "CMP");
                        }
                        else if (info.Name.ToLower().Contains("cara"))
                        {
                            String nomeprop = info.Name;
                            // Cara properties carry their number after four letters: Cara7 gives
                            // "7" and key CR07, while Cara12 gives CR12.
                            String num = nomeprop.Substring(4, nomeprop.Length - 4);
                            database.SetParameterValue(cmd, "chiave", @"CR" + num.PadLeft(2, '0'));
                        }
                        else if (info.Name.ToLower().Contains("gruppiart"))
                        {
                            database.SetParameterValue(cmd, "chiave", "GRP");
                        }
                        else if (info.Name.ToLower().Contains("magazzini"))
                        {
                            database.SetParameterValue(cmd, "chiave", "MAG");
                        }
                        else if (info.Name.ToLower().Contains("marchi"))
                        {
                            database.SetParameterValue(cmd, "chiave", "MRC");
                        }

                        // Each value in the property's list is inserted as its own row under the
                        // key chosen above.
                        paramList = (List<string>)info.GetValue(filtro, null);
                        foreach (string param in paramList)
                        {
                            database.SetParameterValue(cmd, "valore", param);
                            // ExecuteScalar is used only to run the insert. Its result is ignored.
                            database.ExecuteScalar(cmd);
                        }
                    }
                    // Extra key/value pairs are inserted after the filter lists, one row each,
                    // under the same tick.
                    foreach (KeyValuePair<String, String> kv in paramExtra)
                    {
                        database.SetParameterValue(cmd, "chiave", kv.Key);
                        database.SetParameterValue(cmd, "valore", kv.Value);
                        database.ExecuteScalar(cmd);
                    }

                }

            }

            /// <summary>
            /// Maps an object type number to the three-letter prefix of its document tables;
            /// GetQueryFiltro appends "1" to form the table it reads. Numbers not listed give "".
            /// </summary>
            public static string GetDBFromObjType(int ObjType)
            {
                string ret = "";

                switch (ObjType)
                {
                    case 13: ret = @"INV"; break;
                    case 17: ret = @"RDR"; break;
                    case 15: ret = @"DLN"; break;
                    case 18: ret = @"PCH"; break;
                    case 22: ret = @"POR"; break;
                    case 20: ret = @"PDN"; break;
                    case 23: ret = @"QUT"; break;
                    case 14: ret = @"RIN"; break;
                    case 16: ret = @"RDN"; break;
                    case 21: ret = @"RPD"; break;	//Ordine di reso
                    case 19: ret = @"RPC"; break;
                    case 59: ret = @"IGN"; break;
                    case 60: ret = @"IGE"; break;
                    case 67: ret = @"WTR"; break;
                    default: ret = ""; break;
                }

                return ret;
            }

            public virtual ItemGroup GetItemGroup(Int16 ItmsGrpCod)
            {
                ItemGroup itemGroup = null;

                // ItmsGrpCod is an Int16, so only digits and a minus sign reach the SQL text. null
                // is returned when no group has that code.
                string sql = "SELECT ItmsGrpCod, ItmsGrpNam FROM OITB WHERE ItmsGrpCod = " + ItmsGrpCod.ToString();

                using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
                {
                    if (dr.Read())
                    {
                        itemGroup = PopolaItemGroup(dr);
                    }
                }
                return itemGroup;
            }


            public List<ItemGroup> GetListItemGroup()
            {
                List<ItemGroup> list = new List<ItemGroup>();

                // Reads every item group, in the order the database returns them.
                string sql = "Select ItmsGrpCod, ItmsGrpNam From OITB";

                using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
                {
                    while (dr.Read())
                    {
                        list.Add(PopolaItemGroup(dr));
                    }
                }
                return list;
            }

            private ItemGroup PopolaItemGroup(IDataReader dr)
            {
                ItemGroup itemGroup = new ItemGroup();

                // Both values are converted with ToString, so the numeric group code is stored as
                // text in ItemGroup.
                itemGroup.ItmsGrpCod = dr["ItmsGrpCod"].ToString();
                itemGroup.ItmsGrpNam = dr["ItmsGrpNam"].ToString();

                return itemGroup;
            }

            public virtual bool IsServizio(String itemCode)
            {
                //Il servizio è indicato dal campo QryGroup16 dell'articolo.
                string query = @"SELECT MAX(ISNULL(QryGroup16, 'N')) as Servizio
                           FROM OITM
                           WHERE ItemCode = @itemcode";

                using (DbCommand cmd = database.GetSqlStringCommand(query))
                {
                    database.AddInParameter(cmd, "itemcode", DbType.String, itemCode);

                    // MAX makes the query return exactly one row even for an unknown item. That
                    // row holds NULL, whose ToString is "", so unknown items are not services;
                    // only "Y" counts as one.
                    return (database.ExecuteScalar(cmd).ToString().Equals("Y"));
                }
            }

            #endregion
        }
    }
