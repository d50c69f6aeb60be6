// Stand-in for SAP Business One DI API (SAPbobsCOM): Recordset runs SQL on the company's connection (and
// transaction) and keeps every row of the first result set; Fields/Field also serve the UserFields of objects.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SAPbobsCOM
{
    public class Recordset
    {
        private readonly Company company;
        private readonly List<object[]> rows = new List<object[]>();
        private int position;

        internal Recordset(Company company)
        {
            this.company = company;
            Fields = new Fields(this);
        }

        public Fields Fields { get; private set; }

        public int RecordCount
        {
            get { return rows.Count; }
        }

        public bool EoF
        {
            get { return position >= rows.Count; }
        }

        public bool BoF
        {
            get { return rows.Count == 0 || position < 0; }
        }

        public void MoveFirst()
        {
            position = 0;
        }

        public void MoveLast()
        {
            position = rows.Count - 1;
        }

        public void MoveNext()
        {
            if (position < rows.Count)
            {
                position++;
            }
        }

        public void MovePrevious()
        {
            if (position >= 0)
            {
                position--;
            }
        }

        public void DoQuery(string QueryStr)
        {
            using (SqlCommand cmd = company.CreateCommand(QueryStr))
            {
                Load(cmd);
            }
        }

        internal void Load(SqlCommand cmd)
        {
            rows.Clear();
            Fields.Clear();
            position = 0;
            company.ClearError();
            try
            {
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // The first result set with columns is kept; the later ones are read through so
                    // that an error in any statement of the batch comes back.
                    bool loaded = false;
                    do
                    {
                        if (loaded || reader.FieldCount == 0)
                        {
                            while (reader.Read()) { }
                            continue;
                        }
                        loaded = true;
                        var types = new Type[reader.FieldCount];
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            types[i] = reader.GetFieldType(i);
                            Fields.Add(new Field(reader.GetName(i), this, i));
                        }
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            for (int i = 0; i < row.Length; i++)
                            {
                                row[i] = ToDiValue(row[i], types[i]);
                            }
                            rows.Add(row);
                        }
                    }
                    while (reader.NextResult());
                }
            }
            catch (Exception ex)
            {
                company.SetError(ex);
                // The SqlException itself is rethrown, where the DI API raises a COMException that
                // carries the error.
                throw;
            }
        }

        // The DI API hands numbers as int or double and never gives a null: an empty column reads as the
        // type's empty value (empty string, 0, 1899-12-30).
        private static object ToDiValue(object value, Type type)
        {
            if (value == DBNull.Value)
            {
                if (type == typeof(string) || type == typeof(Guid)) return "";
                if (type == typeof(DateTime)) return new DateTime(1899, 12, 30);
                if (type == typeof(decimal) || type == typeof(double) || type == typeof(float)) return 0d;
                if (type == typeof(long)) return 0L;
                if (type == typeof(bool)) return false;
                if (type == typeof(byte[])) return new byte[0];
                return 0;
            }
            if (value is decimal || value is float) return Convert.ToDouble(value);
            if (value is short || value is byte) return Convert.ToInt32(value);
            if (value is Guid) return value.ToString();
            return value;
        }

        internal object GetValue(int index)
        {
            if (position < 0 || position >= rows.Count)
            {
                throw new InvalidOperationException("No current record: the recordset is at BoF or EoF");
            }
            return rows[position][index];
        }

        internal void SetValue(int index, object value)
        {
            GetValue(index);
            rows[position][index] = value;
        }
    }

    public class Fields
    {
        private readonly List<Field> fields = new List<Field>();
        private readonly Recordset recordset;

        internal Fields(Recordset recordset)
        {
            this.recordset = recordset;
        }

        public int Count
        {
            get { return fields.Count; }
        }

        public Field Item(object Index)
        {
            if (Index is string)
            {
                string name = (string)Index;
                Field found = fields.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                // An unknown user field is created on first use under any name, whereas the DI API
                // throws when the field is not defined for the table.
                if (found == null && recordset == null)
                {
                    // User fields of a business object are kept as they are given until Add() checks them.
                    found = new Field(name, null, -1);
                    fields.Add(found);
                }
                if (found == null)
                {
                    throw new ArgumentException("Item - The field \"" + name + "\" was not found");
                }
                return found;
            }
            int i = Convert.ToInt32(Index);
            if (i < 0 || i >= fields.Count)
            {
                throw new ArgumentOutOfRangeException("Index", "Item - The field index " + i + " is out of range");
            }
            return fields[i];
        }

        internal void Add(Field field)
        {
            fields.Add(field);
        }

        internal void Clear()
        {
            fields.Clear();
        }
    }

    public class Field
    {
        private readonly Recordset recordset;
        private readonly int index;
        private object value;

        internal Field(string name, Recordset recordset, int index)
        {
            Name = name;
            this.recordset = recordset;
            this.index = index;
        }

        public string Name { get; private set; }

        public object Value
        {
            get { return recordset != null ? recordset.GetValue(index) : value; }
            set
            {
                if (recordset != null)
                {
                    recordset.SetValue(index, value);
                }
                else
                {
                    this.value = value;
                }
            }
        }
    }

    public class UserFields
    {
        internal UserFields()
        {
            Fields = new Fields(null);
        }

        public Fields Fields { get; private set; }
    }
}
