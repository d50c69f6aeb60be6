// Stand-in for SAP Business One UI API (SAPbouiCOM): a form's data sources — user data sources (one value
// each) and data tables (columns and rows of values).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SAPbouiCOM
{
    public class FormDataSources
    {
        internal FormDataSources()
        {
            UserDataSources = new UserDataSources();
            DataTables = new DataTables();
        }

        public UserDataSources UserDataSources { get; private set; }
        public DataTables DataTables { get; private set; }
    }

    public class UserDataSource
    {
        private string value = "";

        internal UserDataSource(string uid, BoDataType dataType, int length)
        {
            UID = uid;
            DataType = dataType;
            Length = length;
        }

        public string UID { get; private set; }
        public BoDataType DataType { get; private set; }
        public int Length { get; private set; }

        // A text data source keeps at most Length characters, as the edit box bound to it accepts no more.
        public string ValueEx
        {
            get { return value; }
            // Only text types are handled specially: a value for any other type is stored exactly
            // as given, with no check of its format, whereas the real data source rejects a value
            // that does not fit its type.
            set
            {
                string v = value ?? "";
                bool text = DataType == BoDataType.dt_SHORT_TEXT || DataType == BoDataType.dt_LONG_TEXT;
                this.value = text && Length > 0 && v.Length > Length ? v.Substring(0, Length) : v;
            }
        }

        public string Value
        {
            get { return ValueEx; }
            set { ValueEx = value; }
        }
    }

    public class UserDataSources
    {
        private readonly List<UserDataSource> sources = new List<UserDataSource>();

        public int Count
        {
            get { return sources.Count; }
        }

        public UserDataSource Add(string UID, BoDataType DataType, int Length = 0)
        {
            if (sources.Exists(s => s.UID == UID))
            {
                throw new COMException("DataSource - Already exists [66000-36] " + UID);
            }
            var source = new UserDataSource(UID, DataType, Length);
            sources.Add(source);
            return source;
        }

        public UserDataSource Item(object Index)
        {
            UserDataSource source = Index is string ? sources.Find(s => s.UID == (string)Index)
                : Convert.ToInt32(Index) >= 0 && Convert.ToInt32(Index) < sources.Count ? sources[Convert.ToInt32(Index)] : null;
            if (source == null)
            {
                throw new COMException("DataSource - Not found [66000-37] " + Index);
            }
            return source;
        }
    }

    public class DataTables
    {
        private readonly List<DataTable> tables = new List<DataTable>();

        public int Count
        {
            get { return tables.Count; }
        }

        public DataTable Add(string UID)
        {
            if (tables.Exists(t => t.UniqueID == UID))
            {
                throw new COMException("DataTable - Already exists [66000-36] " + UID);
            }
            var table = new DataTable(UID);
            tables.Add(table);
            return table;
        }

        public DataTable Item(object Index)
        {
            DataTable table = Index is string ? tables.Find(t => t.UniqueID == (string)Index)
                : Convert.ToInt32(Index) >= 0 && Convert.ToInt32(Index) < tables.Count ? tables[Convert.ToInt32(Index)] : null;
            if (table == null)
            {
                throw new COMException("DataTable - Not found [66000-37] " + Index);
            }
            return table;
        }
    }

    public class DataColumn
    {
        internal DataColumn(string name, BoFieldsType type, int maxLength)
        {
            Name = name;
            Type = type;
            MaxLength = maxLength;
        }

        public string Name { get; private set; }
        public BoFieldsType Type { get; private set; }
        public int MaxLength { get; private set; }
    }

    public class DataColumns
    {
        private readonly DataTable table;
        internal readonly List<DataColumn> List = new List<DataColumn>();

        internal DataColumns(DataTable table)
        {
            this.table = table;
        }

        public int Count
        {
            get { return List.Count; }
        }

        public DataColumn Add(string UID, BoFieldsType ColFieldType, int MaxLength = 0)
        {
            if (List.Exists(c => c.Name == UID))
            {
                throw new COMException("DataTable - Column already exists [66000-36] " + UID);
            }
            var column = new DataColumn(UID, ColFieldType, MaxLength);
            List.Add(column);
            table.AddColumnValues();
            return column;
        }

        public DataColumn Item(object Index)
        {
            return List[table.ColumnIndex(Index)];
        }
    }

    public class DataRows
    {
        private readonly DataTable table;

        internal DataRows(DataTable table)
        {
            this.table = table;
        }

        public int Count
        {
            get { return table.Values.Count; }
        }

        public void Add(int Count = 1)
        {
            for (int i = 0; i < Count; i++)
            {
                table.Values.Add(new object[table.Columns.Count]);
            }
        }

        public void Remove(int RowIndex)
        {
            table.Values.RemoveAt(RowIndex);
        }

        public void Clear()
        {
            table.Values.Clear();
        }
    }

    public class DataTable
    {
        internal readonly List<object[]> Values = new List<object[]>();

        internal DataTable(string uid)
        {
            UniqueID = uid;
            Columns = new DataColumns(this);
            Rows = new DataRows(this);
        }

        public string UniqueID { get; private set; }
        public DataColumns Columns { get; private set; }
        public DataRows Rows { get; private set; }

        public object GetValue(object Column, int rowIndex)
        {
            return Values[rowIndex][ColumnIndex(Column)];
        }

        public void SetValue(object Column, int rowIndex, object Value)
        {
            Values[rowIndex][ColumnIndex(Column)] = Value;
        }

        internal int ColumnIndex(object column)
        {
            int i = column is string ? Columns.List.FindIndex(c => c.Name == (string)column) : Convert.ToInt32(column);
            if (i < 0 || i >= Columns.List.Count)
            {
                throw new COMException("DataTable - Column not found [66000-37] " + column);
            }
            return i;
        }

        internal void AddColumnValues()
        {
            for (int r = 0; r < Values.Count; r++)
            {
                object[] row = Values[r];
                Array.Resize(ref row, Columns.List.Count);
                Values[r] = row;
            }
        }
    }
}
