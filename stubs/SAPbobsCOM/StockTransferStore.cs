// Stand-in for SAP Business One DI API (SAPbobsCOM): Add() of a stock transfer (OWTR/WTR1, object 67) and of an
// inventory transfer request (OWTQ/WTQ1, object 1250000001). The header and lines are written to the SAP tables of
// the company database with the next DocEntry/DocNum (GetNewObjectKey gives the DocEntry); user fields go to their
// U_ columns. A stock transfer also moves the stock of each line (OITW.OnHand) from its warehouse to the other one.
// A new line is open (OpenQty = Quantity); a line based on another document (BaseType/BaseEntry/BaseLine, e.g. a
// transfer from a transfer request, 1250000001) lowers the base line's OpenQty and closes the line and its document
// as Documents.Add does, in the same transaction.
using System;
using System.Collections.Generic;

namespace SAPbobsCOM
{
    public partial class StockTransfer
    {
        private BoObjectTypes objectType = BoObjectTypes.oStockTransfer;

        internal StockTransfer(Company company, BoObjectTypes type) : this(company)
        {
            objectType = type;
        }

        internal override int AddObject()
        {
            Company.ClearError();
            string table = objectType == BoObjectTypes.oStockTransfer ? "WTR" : "WTQ";
            bool ownTransaction = !Company.InTransaction;
            try
            {
                var lines = new List<Row>();
                foreach (Row line in Lines.Rows)
                {
                    if (Lines.Text(line, "ItemCode") != "")
                    {
                        lines.Add(line);
                    }
                }
                if (lines.Count == 0)
                {
                    return Company.SetError(-5002, "Document has no lines");
                }
                foreach (Row line in lines)
                {
                    // Only item codes are checked here; warehouse codes are not, though the DI API
                    // rejects an unknown warehouse.
                    if (Company.Scalar("SELECT ItemCode FROM OITM WHERE ItemCode = @i", "@i", Lines.Text(line, "ItemCode")) == null)
                    {
                        return Company.SetError(-10, "Item " + Lines.Text(line, "ItemCode") + " not found");
                    }
                }

                if (ownTransaction)
                {
                    Company.StartTransaction();
                }
                // Both keys are the table's highest value plus one, not taken from SAP's document
                // numbering.
                int docEntry = Convert.ToInt32(Company.Scalar("SELECT ISNULL(MAX(DocEntry), 0) + 1 FROM O" + table));
                int docNum = Convert.ToInt32(Company.Scalar("SELECT ISNULL(MAX(DocNum), 0) + 1 FROM O" + table));
                DateTime docDate = DocDate == DateTime.MinValue ? DateTime.Today : DocDate;
                string cardName = CardName;
                if (cardName == "" && CardCode != "")
                {
                    cardName = Convert.ToString(Company.Scalar("SELECT CardName FROM OCRD WHERE CardCode = @c", "@c", CardCode));
                }

                var columns = new List<string> { "DocEntry", "DocNum", "ObjType", "DocDate", "DocDueDate", "TaxDate", "CardCode", "CardName",
                    "Filler", "ToWhsCode", "Comments", "JrnlMemo", "CreateDate" };
                var values = new List<object> { docEntry, docNum, ((int)objectType).ToString(), docDate, docDate,
                    TaxDate == DateTime.MinValue ? docDate : TaxDate, CardCode, cardName, FromWarehouse, ToWarehouse, Comments, JournalMemo, DateTime.Now };
                AddUserFields(UserFields, columns, values);
                Insert("O" + table, columns, values);

                for (int n = 0; n < lines.Count; n++)
                {
                    Row line = lines[n];
                    string itemCode = Lines.Text(line, "ItemCode");
                    string fromWhs = Value(line, "FromWarehouseCode", FromWarehouse);
                    string toWhs = Value(line, "WarehouseCode", ToWarehouse);
                    double quantity = line.Values.ContainsKey("Quantity") ? (double)line.Values["Quantity"] : 0;
                    string description = Value(line, "ItemDescription",
                        Convert.ToString(Company.Scalar("SELECT ItemName FROM OITM WHERE ItemCode = @i", "@i", itemCode)));
                    columns = new List<string> { "DocEntry", "LineNum", "ObjType", "ItemCode", "Dscription", "Quantity", "OpenQty", "Price",
                        "WhsCode", "FromWhsCod", "BaseType", "BaseEntry", "BaseLine", "DocDate" };
                    values = new List<object> { docEntry, n, ((int)objectType).ToString(), itemCode, description, quantity, quantity,
                        line.Values.ContainsKey("Price") ? line.Values["Price"] : 0.0, toWhs, fromWhs,
                        line.Values.ContainsKey("BaseType") ? line.Values["BaseType"] : -1,
                        line.Values.ContainsKey("BaseEntry") ? line.Values["BaseEntry"] : null,
                        line.Values.ContainsKey("BaseLine") ? line.Values["BaseLine"] : null, docDate };
                    AddUserFields(line.UserFields, columns, values);
                    Insert(table + "1", columns, values);

                    if (objectType == BoObjectTypes.oStockTransfer)
                    {
                        // Only OITW.OnHand changes here; unlike SAP, no inventory audit (OINM)
                        // rows are written for the movement.
                        MoveStock(itemCode, fromWhs, -quantity);
                        MoveStock(itemCode, toWhs, quantity);
                    }
                    int result = Documents.EvadiBase(Company, line, quantity);
                    if (result != 0)
                    {
                        if (ownTransaction)
                        {
                            Company.EndTransaction(BoWfTransOpt.wf_RollBack);
                        }
                        return result;
                    }
                }
                if (ownTransaction)
                {
                    Company.EndTransaction(BoWfTransOpt.wf_Commit);
                }
                Company.NewObjectKey = docEntry.ToString();
                return 0;
            }
            catch (Exception ex)
            {
                if (ownTransaction && Company.InTransaction)
                {
                    Company.EndTransaction(BoWfTransOpt.wf_RollBack);
                }
                return Company.SetError(ex);
            }
        }

        private static string Value(Row line, string name, string empty)
        {
            object value;
            return line.Values.TryGetValue(name, out value) && (string)value != "" ? (string)value : empty;
        }

        private static void AddUserFields(UserFields userFields, List<string> columns, List<object> values)
        {
            for (int i = 0; i < userFields.Fields.Count; i++)
            {
                Field field = userFields.Fields.Item(i);
                columns.Add(field.Name);
                values.Add(field.Value);
            }
        }

        private void Insert(string table, List<string> columns, List<object> values)
        {
            var names = new List<object>();
            var parameters = new List<string>();
            for (int i = 0; i < columns.Count; i++)
            {
                parameters.Add("@p" + i);
                names.Add("@p" + i);
                names.Add(values[i]);
            }
            Company.Execute("INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", parameters) + ")",
                names.ToArray());
        }

        private void MoveStock(string itemCode, string whsCode, double quantity)
        {
            if (Company.Execute("UPDATE OITW SET OnHand = ISNULL(OnHand, 0) + @q WHERE ItemCode = @i AND WhsCode = @w",
                "@q", quantity, "@i", itemCode, "@w", whsCode) == 0)
            {
                Company.Execute("INSERT INTO OITW (ItemCode, WhsCode, OnHand) VALUES (@i, @w, @q)", "@i", itemCode, "@w", whsCode, "@q", quantity);
            }
        }
    }
}
