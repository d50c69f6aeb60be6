// Stand-in for SAP Business One DI API (SAPbobsCOM): user tables, fields, keys and objects. Add() creates
// what the object describes in the company database with SQL and records it in SAP's metadata tables
// (OUTB, CUFD/UFD1, OUKD/UKD1, OUDO of company.sql), where GetByKey and the project's own queries find it.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SAPbobsCOM
{
    internal static class Sql
    {
        public static string Name(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        public static string YesNo(BoYesNoEnum value)
        {
            return value == BoYesNoEnum.tYES ? "Y" : "N";
        }

        public static string UserTable(string name)
        {
            return name.StartsWith("@") ? name : "@" + name;
        }
    }

    public class UserTablesMD
    {
        private readonly Company company;

        internal UserTablesMD(Company company)
        {
            this.company = company;
        }

        public string TableName { get; set; } = "";
        public string TableDescription { get; set; } = "";
        public BoUTBTableType TableType { get; set; } = BoUTBTableType.bott_NoObject;

        public bool GetByKey(string TableName)
        {
            company.ClearError();
            using (SqlCommand cmd = company.CreateCommand("SELECT TableName, Descr, ObjectType FROM OUTB WHERE TableName = @name", "@name", TableName))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                if (!reader.Read())
                {
                    company.SetError(-2028, "No matching records found (ODBC -2028)");
                    return false;
                }
                this.TableName = reader.GetString(0);
                TableDescription = reader.IsDBNull(1) ? "" : reader.GetString(1);
                TableType = (BoUTBTableType)Convert.ToInt32(reader.GetValue(2));
                return true;
            }
        }

        public int Add()
        {
            company.ClearError();
            if (string.IsNullOrEmpty(TableName))
            {
                return company.SetError(-5002, "The table name is missing");
            }
            // Only tables with no object type can be created in this stub. SAP Business One also
            // creates document, document-line, master-data and master-data-line tables with their
            // system columns.
            if (TableType != BoUTBTableType.bott_NoObject)
            {
                return company.NotAvailable("A user table of type " + TableType);
            }
            try
            {
                if (Convert.ToInt32(company.Scalar("SELECT COUNT(*) FROM OUTB WHERE TableName = @name", "@name", TableName)) > 0)
                {
                    return company.SetError(-2035, "This entry already exists in the following tables: User Tables (OUTB) " + TableName);
                }
                company.Execute("CREATE TABLE " + Sql.Name("@" + TableName) + " (Code nvarchar(50) not null primary key, Name nvarchar(100))");
                company.Execute("INSERT INTO OUTB (TableName, Descr, ObjectType) VALUES (@name, @descr, @type)",
                    "@name", TableName, "@descr", TableDescription, "@type", (int)TableType);
                return 0;
            }
            catch (SqlException ex)
            {
                return company.SetError(ex);
            }
        }
    }

    public class ValidValues : LineCollection
    {
        public string Value { get { return Get(""); } set { Set(value); } }
        public string Description { get { return Get(""); } set { Set(value); } }
    }

    public class UserFieldsMD
    {
        private readonly Company company;
        private int loadedFieldId = -1;
        private int loadedEditSize;

        internal UserFieldsMD(Company company)
        {
            this.company = company;
            ValidValues = new ValidValues();
        }

        public string TableName { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public BoFieldTypes Type { get; set; } = BoFieldTypes.db_Alpha;
        public BoFldSubTypes SubType { get; set; } = BoFldSubTypes.st_None;
        public int EditSize { get; set; }
        public string DefaultValue { get; set; } = "";
        public string LinkedTable { get; set; } = "";
        public ValidValues ValidValues { get; private set; }

        private static readonly string TypeIds = "AMNDB";

        private string ColumnType()
        {
            switch (Type)
            {
                case BoFieldTypes.db_Numeric: return "int";
                case BoFieldTypes.db_Float: return "numeric(19,6)";
                case BoFieldTypes.db_Date: return "datetime";
                case BoFieldTypes.db_Memo: return "nvarchar(max)";
                default: return "nvarchar(" + (EditSize > 0 ? EditSize : 10) + ")";
            }
        }

        public bool GetByKey(string TableName, int FieldID)
        {
            company.ClearError();
            using (SqlCommand cmd = company.CreateCommand(
                "SELECT AliasID, Descr, TypeID, EditType, EditSize, Dflt, RTable FROM CUFD WHERE TableID = @table AND FieldID = @id",
                "@table", TableName, "@id", FieldID))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                if (!reader.Read())
                {
                    company.SetError(-2028, "No matching records found (ODBC -2028)");
                    return false;
                }
                this.TableName = TableName;
                Name = reader.GetString(0);
                Description = reader.IsDBNull(1) ? "" : reader.GetString(1);
                Type = (BoFieldTypes)Math.Max(0, TypeIds.IndexOf(reader.GetString(2)));
                string editType = reader.IsDBNull(3) ? "" : reader.GetString(3);
                SubType = editType.Length == 0 ? BoFldSubTypes.st_None : (BoFldSubTypes)editType[0];
                EditSize = reader.IsDBNull(4) ? 0 : Convert.ToInt32(reader.GetValue(4));
                DefaultValue = reader.IsDBNull(5) ? "" : reader.GetString(5);
                LinkedTable = reader.IsDBNull(6) ? "" : reader.GetString(6);
            }
            loadedFieldId = FieldID;
            loadedEditSize = EditSize;
            ValidValues.Reset();
            bool first = true;
            using (SqlCommand cmd = company.CreateCommand(
                "SELECT FldValue, Descr FROM UFD1 WHERE TableID = @table AND FieldID = @id ORDER BY IndexID",
                "@table", TableName, "@id", FieldID))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (!first)
                    {
                        ValidValues.Add();
                    }
                    first = false;
                    ValidValues.Value = reader.GetString(0);
                    ValidValues.Description = reader.IsDBNull(1) ? "" : reader.GetString(1);
                }
            }
            return true;
        }

        public int Add()
        {
            company.ClearError();
            if (string.IsNullOrEmpty(TableName) || string.IsNullOrEmpty(Name))
            {
                return company.SetError(-5002, "The table name or the field name is missing");
            }
            try
            {
                if (Convert.ToInt32(company.Scalar("SELECT COUNT(*) FROM CUFD WHERE TableID = @table AND AliasID = @alias", "@table", TableName, "@alias", Name)) > 0)
                {
                    return company.SetError(-2035, "This entry already exists in the following tables: User Fields (CUFD) " + TableName + ".U_" + Name);
                }
                int fieldId = Convert.ToInt32(company.Scalar("SELECT ISNULL(MAX(FieldID), -1) + 1 FROM CUFD WHERE TableID = @table", "@table", TableName));
                company.Execute("ALTER TABLE " + Sql.Name(TableName) + " ADD " + Sql.Name("U_" + Name) + " " + ColumnType() + " NULL");
                company.Execute("INSERT INTO CUFD (TableID, FieldID, AliasID, Descr, TypeID, EditType, EditSize, Dflt, RTable) " +
                    "VALUES (@table, @id, @alias, @descr, @type, @sub, @size, @dflt, @rtable)",
                    "@table", TableName, "@id", fieldId, "@alias", Name, "@descr", Description, "@type", TypeIds[(int)Type].ToString(),
                    "@sub", SubType == BoFldSubTypes.st_None ? "" : ((char)SubType).ToString(), "@size", EditSize,
                    "@dflt", DefaultValue, "@rtable", LinkedTable);
                WriteValidValues(fieldId);
                loadedFieldId = fieldId;
                loadedEditSize = EditSize;
                return 0;
            }
            catch (SqlException ex)
            {
                return company.SetError(ex);
            }
        }

        public int Update()
        {
            company.ClearError();
            if (loadedFieldId < 0)
            {
                return company.SetError(-5006, "The field to update was not read with GetByKey");
            }
            try
            {
                if (Type == BoFieldTypes.db_Alpha && EditSize != loadedEditSize)
                {
                    company.Execute("ALTER TABLE " + Sql.Name(TableName) + " ALTER COLUMN " + Sql.Name("U_" + Name) + " " + ColumnType() + " NULL");
                }
                company.Execute("UPDATE CUFD SET Descr = @descr, EditSize = @size, Dflt = @dflt, RTable = @rtable WHERE TableID = @table AND FieldID = @id",
                    "@descr", Description, "@size", EditSize, "@dflt", DefaultValue, "@rtable", LinkedTable, "@table", TableName, "@id", loadedFieldId);
                company.Execute("DELETE FROM UFD1 WHERE TableID = @table AND FieldID = @id", "@table", TableName, "@id", loadedFieldId);
                WriteValidValues(loadedFieldId);
                loadedEditSize = EditSize;
                return 0;
            }
            catch (SqlException ex)
            {
                return company.SetError(ex);
            }
        }

        private void WriteValidValues(int fieldId)
        {
            int index = 0;
            foreach (Row row in ValidValues.Rows)
            {
                string value = ValidValues.Text(row, "Value");
                if (value.Length == 0)
                {
                    continue;
                }
                company.Execute("INSERT INTO UFD1 (TableID, FieldID, IndexID, FldValue, Descr) VALUES (@table, @id, @index, @value, @descr)",
                    "@table", TableName, "@id", fieldId, "@index", index++, "@value", value, "@descr", ValidValues.Text(row, "Description"));
            }
        }
    }

    public class UserKeysMD_Elements : LineCollection
    {
        public string ColumnAlias { get { return Get(""); } set { Set(value); } }
    }

    public class UserKeysMD
    {
        private readonly Company company;

        internal UserKeysMD(Company company)
        {
            this.company = company;
            Elements = new UserKeysMD_Elements();
        }

        public string TableName { get; set; } = "";
        public string KeyName { get; set; } = "";
        public BoYesNoEnum Unique { get; set; } = BoYesNoEnum.tNO;
        public UserKeysMD_Elements Elements { get; private set; }

        public int Add()
        {
            company.ClearError();
            string table = Sql.UserTable(TableName ?? "");
            var columns = new List<string>();
            foreach (Row row in Elements.Rows)
            {
                string alias = Elements.Text(row, "ColumnAlias");
                if (alias.Length > 0)
                {
                    columns.Add(alias.StartsWith("U_", StringComparison.OrdinalIgnoreCase) ? alias.Substring(2) : alias);
                }
            }
            if (table.Length < 2 || string.IsNullOrEmpty(KeyName) || columns.Count == 0)
            {
                return company.SetError(-5002, "The table name, the key name or the key columns are missing");
            }
            try
            {
                if (Convert.ToInt32(company.Scalar("SELECT COUNT(*) FROM OUKD WHERE TableName = @table AND KeyName = @key", "@table", table, "@key", KeyName)) > 0)
                {
                    return company.SetError(-2035, "This entry already exists in the following tables: User Keys (OUKD) " + table + "." + KeyName);
                }
                int keyId = Convert.ToInt32(company.Scalar("SELECT ISNULL(MAX(KeyId), 0) + 1 FROM OUKD WHERE TableName = @table", "@table", table));
                company.Execute("CREATE " + (Unique == BoYesNoEnum.tYES ? "UNIQUE " : "") + "INDEX " + Sql.Name(KeyName) +
                    " ON " + Sql.Name(table) + " (" + string.Join(", ", columns.ConvertAll(c => Sql.Name("U_" + c))) + ")");
                company.Execute("INSERT INTO OUKD (TableName, KeyId, KeyName, UniqueKey) VALUES (@table, @id, @key, @unique)",
                    "@table", table, "@id", keyId, "@key", KeyName, "@unique", Sql.YesNo(Unique));
                for (int i = 0; i < columns.Count; i++)
                {
                    company.Execute("INSERT INTO UKD1 (TableName, KeyId, ElmntIndex, ColAlias) VALUES (@table, @id, @index, @alias)",
                        "@table", table, "@id", keyId, "@index", i, "@alias", columns[i]);
                }
                return 0;
            }
            catch (SqlException ex)
            {
                return company.SetError(ex);
            }
        }
    }

    public class UserObjectMD_FindColumns : LineCollection
    {
        public string ColumnAlias { get { return Get(""); } set { Set(value); } }
        public string ColumnDescription { get { return Get(""); } set { Set(value); } }
    }

    public class UserObjectMD_FormColumns : LineCollection
    {
        public string FormColumnAlias { get { return Get(""); } set { Set(value); } }
        public string FormColumnDescription { get { return Get(""); } set { Set(value); } }
        public BoYesNoEnum Editable { get { return Get(BoYesNoEnum.tNO); } set { Set(value); } }
    }

    public class UserObjectsMD
    {
        private readonly Company company;

        internal UserObjectsMD(Company company)
        {
            this.company = company;
            FindColumns = new UserObjectMD_FindColumns();
            FormColumns = new UserObjectMD_FormColumns();
        }

        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public string TableName { get; set; } = "";
        public BoUDOObjType ObjectType { get; set; } = BoUDOObjType.boud_Master;
        public BoYesNoEnum OverwriteDllfile { get; set; }
        public BoYesNoEnum CanFind { get; set; }
        public BoYesNoEnum CanDelete { get; set; }
        public BoYesNoEnum CanCancel { get; set; }
        public BoYesNoEnum CanClose { get; set; }
        public BoYesNoEnum CanYearTransfer { get; set; }
        public BoYesNoEnum CanLog { get; set; }
        public BoYesNoEnum ManageSeries { get; set; }
        public BoYesNoEnum CanCreateDefaultForm { get; set; }
        public BoYesNoEnum EnableEnhancedForm { get; set; }
        public BoYesNoEnum MenuItem { get; set; }
        public string MenuCaption { get; set; } = "";
        public string MenuUID { get; set; } = "";
        public int Position { get; set; }
        public UserObjectMD_FindColumns FindColumns { get; private set; }
        public UserObjectMD_FormColumns FormColumns { get; private set; }

        public bool GetByKey(string Code)
        {
            company.ClearError();
            using (SqlCommand cmd = company.CreateCommand("SELECT Code, Name, TableName, TYPE FROM OUDO WHERE Code = @code", "@code", Code))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                if (!reader.Read())
                {
                    company.SetError(-2028, "No matching records found (ODBC -2028)");
                    return false;
                }
                this.Code = reader.GetString(0);
                Name = reader.IsDBNull(1) ? "" : reader.GetString(1);
                TableName = reader.GetString(2);
                ObjectType = (BoUDOObjType)Convert.ToInt32(reader.GetValue(3));
                return true;
            }
        }

        public int Add()
        {
            company.ClearError();
            if (string.IsNullOrEmpty(Code) || string.IsNullOrEmpty(TableName))
            {
                return company.SetError(-5002, "The object code or the table name is missing");
            }
            try
            {
                if (Convert.ToInt32(company.Scalar("SELECT COUNT(*) FROM OUDO WHERE Code = @code", "@code", Code)) > 0)
                {
                    return company.SetError(-2035, "This entry already exists in the following tables: User-Defined Objects (OUDO) " + Code);
                }
                string table = TableName.TrimStart('@');
                // The stub only checks that the table is listed in OUTB. The DI API also rejects a
                // table whose type does not fit the object type; for example, a master data object
                // needs a master data table.
                if (Convert.ToInt32(company.Scalar("SELECT COUNT(*) FROM OUTB WHERE TableName = @table", "@table", table)) == 0)
                {
                    return company.SetError(-5002, "The user table @" + table + " of the object was not found");
                }
                // FindColumns, FormColumns, EnableEnhancedForm, OverwriteDllfile and Position are
                // never written, and no child tables, default form or menu entry are created. The
                // DI API stores the find and form columns with the object and, when asked, creates
                // its default form and menu item.
                company.Execute("INSERT INTO OUDO (Code, Name, TableName, TYPE, CanFind, CanDelete, CanCancel, CanClose, CanYrTrnsf, CanLog, " +
                    "MngSeries, CanDefForm, MenuItem, MenuCapt, MenuUID) VALUES (@code, @name, @table, @type, @find, @delete, @cancel, @close, " +
                    "@yrtrnsf, @log, @series, @defform, @menu, @caption, @menuuid)",
                    "@code", Code, "@name", Name, "@table", table, "@type", (int)ObjectType, "@find", Sql.YesNo(CanFind),
                    "@delete", Sql.YesNo(CanDelete), "@cancel", Sql.YesNo(CanCancel), "@close", Sql.YesNo(CanClose),
                    "@yrtrnsf", Sql.YesNo(CanYearTransfer), "@log", Sql.YesNo(CanLog), "@series", Sql.YesNo(ManageSeries),
                    "@defform", Sql.YesNo(CanCreateDefaultForm), "@menu", Sql.YesNo(MenuItem), "@caption", MenuCaption, "@menuuid", MenuUID);
                return 0;
            }
            catch (SqlException ex)
            {
                return company.SetError(ex);
            }
        }
    }
}
