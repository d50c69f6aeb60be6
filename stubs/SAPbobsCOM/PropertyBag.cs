// Stand-in for SAP Business One DI API (SAPbobsCOM): storage of the properties and line collections of
// the business objects (every value given is kept as it is; lines follow SetCurrentLine/Add like the DI API).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SAPbobsCOM
{
    internal class Row
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public readonly UserFields UserFields = new UserFields();
    }

    public abstract class PropertyBag
    {
        internal abstract Row Row { get; }

        protected T Get<T>(T empty = default(T), [CallerMemberName] string name = null)
        {
            object value;
            return Row.Values.TryGetValue(name, out value) ? (T)value : empty;
        }

        protected void Set(object value, [CallerMemberName] string name = null)
        {
            Row.Values[name] = value;
        }
    }

    // A new object has one empty line, as in the DI API; Add() appends a line and makes it current.
    public abstract class LineCollection : PropertyBag
    {
        internal readonly List<Row> Rows = new List<Row> { new Row() };
        private int current;

        internal override Row Row
        {
            get { return Rows[current]; }
        }

        public int Count
        {
            get { return Rows.Count; }
        }

        public void SetCurrentLine(int LineNum)
        {
            if (LineNum < 0 || LineNum >= Rows.Count)
            {
                throw new ArgumentOutOfRangeException("LineNum", "Invalid row " + LineNum + ": the collection has " + Rows.Count + " lines");
            }
            current = LineNum;
        }

        public void Add()
        {
            Rows.Add(new Row());
            current = Rows.Count - 1;
        }

        internal void Reset()
        {
            Rows.Clear();
            Rows.Add(new Row());
            current = 0;
        }

        internal string Text(Row row, string name)
        {
            object value;
            return row.Values.TryGetValue(name, out value) ? (string)value : "";
        }
    }
}
