/*
 * Writes and deletes logistic lists as one header row, one row per item and one row per size, each
 * call inside a single database transaction. AddLista numbers the new list itself, fills in
 * missing header and row values from the list's own fields, and reports failures through
 * ValidationErrors and a -1 return. CancellaLista deletes the three levels children first and
 * rethrows any error to the caller after rolling back.
 */
using System;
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
    /// Liste logistiche (riassortimento dei negozi): testata PELBEVO_LISTA_T, righe PELBEVO_LISTA_R, taglie
    /// PELBEVO_DOCMIS_LISTE.
    /// </summary>
    public class ListeLogisticaDocBL : BaseBL
    {
        /// <summary>
        /// Registra una lista logistica con righe e taglie in una transazione; torna il suo DocEntry (nuovo,
        /// anche come numero se non dato), -1 in errore. Le taglie partono dal magazzino della lista (DalMagaz);
        /// una riga senza magazzino di arrivo prende quello della lista (Magaz).
        /// </summary>
        public virtual int AddLista(ListeDoc ListaLogistica)
        {
            // Cleared first so that after a -1 the caller reads only the errors from this call.
            this.ValidationErrors.Clear();
            // An empty list is rejected before any connection is opened.
            if (ListaLogistica == null || ListaLogistica.Righe == null || ListaLogistica.Righe.Count == 0)
            {
                this.ValidationErrors.Add(new ValidationError("LST01", "La lista non ha righe"));
                return -1;
            }
            // An empty ObjType becomes the default "10005". The same string is written into the
            // header and parsed as an integer for every size row, so a non-numeric ObjType fails
            // at int.Parse and rolls the whole list back.
            string objType = string.IsNullOrEmpty(ListaLogistica.ObjType) ? "10005" : ListaLogistica.ObjType;
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                // Header, rows and sizes all share this transaction, so a failure at any insert
                // leaves no part of the list stored.
                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    int docEntry;
                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        // The next DocEntry is the current maximum plus one, and 1 on an empty
                        // table (41 gives 42). The UPDLOCK hint keeps the lock on the rows it
                        // reads until the transaction ends.
                        cmd.CommandText = "SELECT ISNULL(MAX(DOCENTRY), 0) + 1 FROM PELBEVO_LISTA_T WITH (UPDLOCK)";
                        docEntry = Convert.ToInt32(database.ExecuteScalar(cmd, tran));
                    }
                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"INSERT INTO PELBEVO_LISTA_T (DOCENTRY, campacqu, CardCode, CardName, DocDate, DocNum, objtype, almagaz)
                                            VALUES (@docentry, @campacqu, @cardcode, @cardname, @docdate, @docnum, @objtype, @almagaz)";
                        database.AddInParameter(cmd, "docentry", DbType.Int32, docEntry);
                        database.AddInParameter(cmd, "campacqu", DbType.String, ListaLogistica.CampAcqu ?? "");
                        database.AddInParameter(cmd, "cardcode", DbType.String, ListaLogistica.CardCode ?? "");
                        database.AddInParameter(cmd, "cardname", DbType.String, ListaLogistica.CardName ?? "");
                        database.AddInParameter(cmd, "docdate", DbType.DateTime, ListaLogistica.DocDate);
                        // A DocNum that is not positive is replaced by the new DocEntry, so a list
                        // sent with DocNum 0 and given DocEntry 42 also gets number 42.
                        database.AddInParameter(cmd, "docnum", DbType.Int32, ListaLogistica.DocNum > 0 ? ListaLogistica.DocNum : docEntry);
                        database.AddInParameter(cmd, "objtype", DbType.String, objType);
                        database.AddInParameter(cmd, "almagaz", DbType.String, ListaLogistica.Magaz ?? "");
                        database.ExecuteNonQuery(cmd, tran);
                    }
                    for (int i = 0; i < ListaLogistica.Righe.Count; i++)
                    {
                        ListeDoc_Righe riga = ListaLogistica.Righe[i];
                        // Every size row of the list records the same source warehouse, the list's
                        // DalMagaz, or an empty string when it is null.
                        string dalMagaz = ListaLogistica.DalMagaz ?? "";
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = @"INSERT INTO PELBEVO_LISTA_R (docentry, ItemCode, linenum, whsCode, Quantity)
                                                VALUES (@docentry, @itemcode, @linenum, @whscode, @quantity)";
                            database.AddInParameter(cmd, "docentry", DbType.Int32, docEntry);
                            database.AddInParameter(cmd, "itemcode", DbType.String, riga.ItemCode);
                            // The zero-based position in Righe is the line number. Size rows reuse
                            // the same i, and that shared value is what ties them to their row.
                            database.AddInParameter(cmd, "linenum", DbType.Int32, i);
                            // An empty row warehouse falls back to the list's Magaz, and to an
                            // empty string when that is null too.
                            database.AddInParameter(cmd, "whscode", DbType.String, string.IsNullOrEmpty(riga.WhsCode) ? ListaLogistica.Magaz ?? "" : riga.WhsCode);
                            // With sizes, the row quantity is their sum (sizes of 2 and 3 give 5)
                            // and riga.Quantity is ignored. Taglie must not be null: calling Count
                            // on null throws, the list is rolled back and the method returns -1.
                            database.AddInParameter(cmd, "quantity", DbType.Decimal, riga.Taglie.Count > 0 ? riga.Taglie.Sum(t => t.Quantity) : riga.Quantity);
                            database.ExecuteNonQuery(cmd, tran);
                        }
                        foreach (DocMis_Liste taglia in riga.Taglie)
                        {
                            using (DbCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandText = @"INSERT INTO PELBEVO_DOCMIS_LISTE (CodNum, DOCENTRY, INDTAG, ItemCode, LineNum, ObjType, Price, QtaNum, Quantity, dalmagaz)
                                                    VALUES (@codnum, @docentry, @indtag, @itemcode, @linenum, @objtype, @price, @qtanum, @quantity, @dalmagaz)";
                                database.AddInParameter(cmd, "codnum", DbType.String, taglia.CodNum ?? "");
                                database.AddInParameter(cmd, "docentry", DbType.Int32, docEntry);
                                database.AddInParameter(cmd, "indtag", DbType.Int32, taglia.INDTAG);
                                database.AddInParameter(cmd, "itemcode", DbType.String, riga.ItemCode);
                                database.AddInParameter(cmd, "linenum", DbType.Int32, i);
                                database.AddInParameter(cmd, "objtype", DbType.Int32, int.Parse(objType));
                                database.AddInParameter(cmd, "price", DbType.Decimal, taglia.Price);
                                // A zero QtaNum takes the size's Quantity, so both columns carry
                                // the same figure.
                                database.AddInParameter(cmd, "qtanum", DbType.Decimal, taglia.QtaNum != 0 ? taglia.QtaNum : taglia.Quantity);
                                database.AddInParameter(cmd, "quantity", DbType.Decimal, taglia.Quantity);
                                database.AddInParameter(cmd, "dalmagaz", DbType.String, dalMagaz);
                                database.ExecuteNonQuery(cmd, tran);
                            }
                        }
                    }
                    // Commit happens only after every row and size has been inserted. The returned
                    // DocEntry is the one computed above.
                    tran.Commit();
                    return docEntry;
                }
                catch (Exception ex)
                {
                    // Errors are turned into LST02 plus -1 rather than thrown, unlike
                    // CancellaLista, which rethrows.
                    tran.Rollback();
                    Logger.Error("ListeLogisticaDocBL --> AddLista: " + ex.Message);
                    this.ValidationErrors.Add(new ValidationError("LST02", ex.Message));
                    return -1;
                }
            }
        }

        /// <summary>
        /// Cancella la lista logistica: taglie, righe e testata.
        /// </summary>
        public void CancellaLista(int docEntry)
        {
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    // Sizes go first, then rows, then the header, so that child rows are removed
                    // before the header they belong to. All three deletes share the transaction.
                    foreach (string sql in new[] {
                        "DELETE FROM PELBEVO_DOCMIS_LISTE WHERE DOCENTRY = @docentry",
                        "DELETE FROM PELBEVO_LISTA_R WHERE docentry = @docentry",
                        "DELETE FROM PELBEVO_LISTA_T WHERE DOCENTRY = @docentry" })
                    {
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = sql;
                            database.AddInParameter(cmd, "docentry", DbType.Int32, docEntry);
                            database.ExecuteNonQuery(cmd, tran);
                        }
                    }
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    Logger.Error("ListeLogisticaDocBL --> CancellaLista " + docEntry.ToString() + ": " + ex.Message);
                    // Rethrown after the rollback and the log entry, so the caller sees the
                    // original exception.
                    throw;
                }
            }
        }
    }
}
