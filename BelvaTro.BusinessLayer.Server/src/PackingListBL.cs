/*
 * Manages the packages of a document and what is in them. Each package is a row in the document's
 * table with suffix 7, and its contents by item and size are rows in the table with suffix 8.
 * GetTabellaDocumento turns the document's ObjType into the three-character table prefix, and
 * every method builds its table names from that prefix. AddPackList overwrites one package inside
 * a transaction. The delete methods and AddPackList share EliminaColli, which always removes
 * contents before the package row. The read side returns packages joined to their contents and
 * size labels as a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Logging;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Packing list dei documenti: i colli del documento (tabella SAP dei pacchi, suffisso 7) e il loro
    /// contenuto per articolo e taglia (suffisso 8).
    /// </summary>
    public class PackingListBL : BaseBL
    {
        /// <summary>
        /// Scrive (o riscrive) un collo del documento con il suo contenuto.
        /// </summary>
        public bool AddPackList(PackList packingIstance)
        {
            ValidationErrors.Clear();
            // Runs before the try block, so an ObjType with no table prefix throws straight to the
            // caller instead of becoming a ValidationError.
            string tabella = GetTabellaDocumento(packingIstance.ObjType);
            // Package numbers start at 1. Zero or a negative number is refused before any
            // connection is opened.
            if (packingIstance.PackageNum <= 0)
            {
                ValidationErrors.Add(new ValidationError("PACKLIST", "Numero collo non valido: " + packingIstance.PackageNum));
                return false;
            }

            // Opened by hand and closed in the finally block below, whatever the outcome.
            DbConnection conn = database.CreateConnection();
            conn.Open();
            DbTransaction tran = conn.BeginTransaction();
            try
            {
                // Any existing package with the same number is deleted first, with its contents,
                // inside the same transaction. Writing package 2 again therefore replaces it
                // rather than adding a second copy.
                EliminaColli(tabella, packingIstance.DocEntry, new List<int> { packingIstance.PackageNum }, tran);

                // The table name is the validated three-character prefix plus "7". The values go
                // in as parameters.
                string query = "INSERT INTO " + tabella + "7 (DocEntry, PackageNum, PackageTyp, Weight, WeightUnit, Height1, Hght1Unit, " +
                               "Width1, Wdth1Unit, Length1, Len1Unit, ObjType, LogInstanc) " +
                               "VALUES (@docentry, @packnum, @packtyp, @weight, @weightunit, @height, @heightunit, @width, @widthunit, " +
                               "@length, @lengthunit, @objtype, @loginstanc)";
                using (DbCommand cmd = database.GetSqlStringCommand(query))
                {
                    database.AddInParameter(cmd, "docentry", DbType.Int32, packingIstance.DocEntry);
                    database.AddInParameter(cmd, "packnum", DbType.Int32, packingIstance.PackageNum);
                    database.AddInParameter(cmd, "packtyp", DbType.String, packingIstance.PackageTyp ?? "");
                    database.AddInParameter(cmd, "weight", DbType.Decimal, packingIstance.Weight);
                    // The unit values are cast to short to fit the Int16 parameters.
                    database.AddInParameter(cmd, "weightunit", DbType.Int16, (short)packingIstance.WeightUnit);
                    database.AddInParameter(cmd, "height", DbType.Decimal, packingIstance.Height);
                    database.AddInParameter(cmd, "heightunit", DbType.Int16, (short)packingIstance.HeightUnit);
                    database.AddInParameter(cmd, "width", DbType.Decimal, packingIstance.Width);
                    database.AddInParameter(cmd, "widthunit", DbType.Int16, (short)packingIstance.WidthUnit);
                    database.AddInParameter(cmd, "length", DbType.Decimal, packingIstance.Length);
                    database.AddInParameter(cmd, "lengthunit", DbType.Int16, (short)packingIstance.LengthUnit);
                    database.AddInParameter(cmd, "objtype", DbType.String, packingIstance.ObjType);
                    database.AddInParameter(cmd, "loginstanc", DbType.Int32, packingIstance.LogInstanc);
                    database.ExecuteNonQuery(cmd, tran);
                }

                // Il contenuto è scritto per taglia; un articolo senza taglie va con taglia 0 e la quantità della riga.
                string queryRiga = "INSERT INTO " + tabella + "8 (DocEntry, PackageNum, ItemCode, U_INDTAG, Quantity, ObjType, LogInstanc) " +
                                   "VALUES (@docentry, @packnum, @itemcode, @indtag, @quantity, @objtype, @loginstanc)";
                // A null Righe is treated as empty, so only the package row is written.
                foreach (PackList_Righe riga in packingIstance.Righe ?? new List<PackList_Righe>())
                {
                    // Rows without sizes become one size with index 0 and the row's quantity. An
                    // item with quantity 4 and no sizes is stored as one contents row with
                    // U_INDTAG 0 and quantity 4.
                    List<PackList_Docmis> taglie = riga.Taglie != null && riga.Taglie.Count > 0
                        ? riga.Taglie
                        : new List<PackList_Docmis> { new PackList_Docmis { ItemCode = riga.ItemCode, IndTag = 0, Quantity = riga.Quantity } };
                    foreach (PackList_Docmis taglia in taglie)
                    {
                        using (DbCommand cmd = database.GetSqlStringCommand(queryRiga))
                        {
                            database.AddInParameter(cmd, "docentry", DbType.Int32, packingIstance.DocEntry);
                            database.AddInParameter(cmd, "packnum", DbType.Int32, packingIstance.PackageNum);
                            database.AddInParameter(cmd, "itemcode", DbType.String, taglia.ItemCode);
                            database.AddInParameter(cmd, "indtag", DbType.Int32, taglia.IndTag);
                            database.AddInParameter(cmd, "quantity", DbType.Decimal, taglia.Quantity);
                            database.AddInParameter(cmd, "objtype", DbType.String, packingIstance.ObjType);
                            database.AddInParameter(cmd, "loginstanc", DbType.Int32, packingIstance.LogInstanc);
                            database.ExecuteNonQuery(cmd, tran);
                        }
                    }
                }
                // The commit covers the delete of the old package, the new package row and all of
                // its contents.
                tran.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // On any error the old package is restored by the rollback, and the failure is
                // returned as false plus a PACKLIST error rather than thrown.
                tran.Rollback();
                Logger.Error("Errore nella scrittura del collo " + packingIstance.PackageNum + " del documento " + packingIstance.DocEntry + ": " + ex.Message);
                ValidationErrors.Add(new ValidationError("PACKLIST", "Errore nella scrittura della packing list: " + ex.Message));
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Colli del documento con il loro contenuto per articolo e taglia (con la misura della taglia).
        /// </summary>
        public DataTable GetDTPackFromDocEntry(int docentry, string objType, AddOnType addOnType)
        {
            // Not inside a try, so an unsupported ObjType throws to the caller.
            string tabella = GetTabellaDocumento(objType);
            // LEFT JOINs keep a package with no contents as one row with empty item columns. The
            // size label comes from PELBEVO_TAGLIE through the item's CodTagOpe, and is '' when
            // either lookup finds nothing. Rows are ordered by package, then item, then size
            // index.
            string query = "SELECT p.DocEntry, p.PackageNum, p.PackageTyp, p.Weight, p.WeightUnit, p.Height1 AS Height, p.Hght1Unit AS HeightUnit, " +
                           "p.Width1 AS Width, p.Wdth1Unit AS WidthUnit, p.Length1 AS Length, p.Len1Unit AS LengthUnit, p.ObjType, p.LogInstanc, " +
                           "c.ItemCode, c.U_INDTAG AS IndTag, c.Quantity, ISNULL(t.Misura, '') AS Misura " +
                           "FROM " + tabella + "7 p " +
                           "LEFT JOIN " + tabella + "8 c ON c.DocEntry = p.DocEntry AND c.PackageNum = p.PackageNum " +
                           "LEFT JOIN PELBEVO_OITM_S1 s1 ON s1.ItemCode = c.ItemCode " +
                           "LEFT JOIN PELBEVO_TAGLIE t ON t.CodTagOpe = s1.CodTagOpe AND t.IndTag = c.U_INDTAG " +
                           "WHERE p.DocEntry = @docentry " +
                           "ORDER BY p.PackageNum, c.ItemCode, c.U_INDTAG";
            DataTable dt = new DataTable("PACKINGLIST");
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(cmd, "docentry", DbType.Int32, docentry);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    dt.Load(dr);
                }
            }
            // Senza gestione taglie (add-on diverso da SAPB1TAD) la misura non ha significato.
            if (addOnType != AddOnType.SAPB1TAD)
            {
                // The column is dropped from the result, so callers for other add-on types do not
                // receive Misura.
                dt.Columns.Remove("Misura");
            }
            dt.TableName = "PACKINGLIST";
            return dt;
        }

        /// <summary>
        /// Numero del prossimo collo del documento.
        /// </summary>
        public int GetNextPackNum(int docentry, string objType)
        {
            string tabella = GetTabellaDocumento(objType);
            // Maximum plus one for this document, and 1 when it has no packages. Gaps are not
            // reused: packages 1, 2 and 5 give 6.
            using (DbCommand cmd = database.GetSqlStringCommand("SELECT ISNULL(MAX(PackageNum), 0) + 1 FROM " + tabella + "7 WHERE DocEntry = @docentry"))
            {
                database.AddInParameter(cmd, "docentry", DbType.Int32, docentry);
                return Convert.ToInt32(database.ExecuteScalar(cmd));
            }
        }

        /// <summary>
        /// Elimina i colli indicati del documento.
        /// </summary>
        public bool EliminaPack(int docentry, string objType, List<int> arrPacks)
        {
            ValidationErrors.Clear();
            try
            {
                // True only when at least one package row (suffix 7) was deleted. An empty list
                // deletes nothing and returns false. Here the prefix lookup is inside the try, so
                // an unsupported ObjType also ends as false with an error.
                return EliminaColli(GetTabellaDocumento(objType), docentry, arrPacks, null) > 0;
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella eliminazione dei colli del documento " + docentry + ": " + ex.Message);
                ValidationErrors.Add(new ValidationError("PACKLIST", "Errore nella eliminazione dei colli: " + ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Elimina tutti i colli del documento.
        /// </summary>
        public bool EliminaPacks(int docentry, string objType)
        {
            ValidationErrors.Clear();
            try
            {
                // A null package list tells EliminaColli to drop every package of the document.
                return EliminaColli(GetTabellaDocumento(objType), docentry, null, null) > 0;
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella eliminazione dei colli del documento " + docentry + ": " + ex.Message);
                ValidationErrors.Add(new ValidationError("PACKLIST", "Errore nella eliminazione dei colli: " + ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Elimina i colli (tutti se la lista è null) e il loro contenuto; restituisce i colli eliminati.
        /// </summary>
        private int EliminaColli(string tabella, int docentry, List<int> colli, DbTransaction tran)
        {
            int eliminati = 0;
            // A null list becomes a single null entry, which means no package filter. Otherwise
            // each number becomes one pass with its own PackageNum filter.
            foreach (int? collo in colli == null ? new List<int?> { null } : colli.ConvertAll(c => (int?)c))
            {
                string filtro = " WHERE DocEntry = @docentry" + (collo.HasValue ? " AND PackageNum = @packnum" : "");
                // Contents (8) are deleted before the package row (7) for each package.
                foreach (string suffisso in new[] { "8", "7" })
                {
                    using (DbCommand cmd = database.GetSqlStringCommand("DELETE FROM " + tabella + suffisso + filtro))
                    {
                        database.AddInParameter(cmd, "docentry", DbType.Int32, docentry);
                        if (collo.HasValue)
                        {
                            database.AddInParameter(cmd, "packnum", DbType.Int32, collo.Value);
                        }
                        // With no transaction each DELETE runs on its own. With one, the DELETE
                        // joins the caller's transaction, as in AddPackList.
                        int righe = tran == null ? database.ExecuteNonQuery(cmd) : database.ExecuteNonQuery(cmd, tran);
                        // Only deletes from the package table are counted, so the total is the
                        // number of packages removed, not the number of contents rows.
                        if (suffisso == "7")
                        {
                            eliminati += righe;
                        }
                    }
                }
            }
            return eliminati;
        }

        /// <summary>
        /// Prefisso delle tabelle SAP del documento dal suo ObjType (es. 67 -> WTR, 15 -> DLN).
        /// </summary>
        private static string GetTabellaDocumento(string objType)
        {
            int tipo;
            // A non-numeric ObjType gives an empty prefix. Any mapping result that is not exactly
            // three characters long is refused with an exception.
            string tabella = int.TryParse(objType, out tipo) ? EtichetteBL.GetDBFromObjType(tipo) : "";
            if (string.IsNullOrEmpty(tabella) || tabella.Length != 3)
            {
                throw new Exception("Tipo documento non gestito per la packing list: " + objType);
            }
            return tabella;
        }
    }
}
