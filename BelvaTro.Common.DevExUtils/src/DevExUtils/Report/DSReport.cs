/*
 * Defines an in-memory DataSet with a single table of print layouts. The table has an
 * auto-incrementing integer id as primary key and stores each layout as a byte array. The nested
 * table class makes the DataSet build rows of the typed row class, whose Layout property reads and
 * writes that byte column. Its column names match those the table adapter selects, so a fill lands
 * each result column on these.
 */
using System;
using System.Data;

namespace BelvaTro.Common.DevExUtils.Report
{
    /// <summary>
    /// DataSet tipizzato dei layout di stampa (tabella PELBEVO_REPORT_LAYOUT, creata da LabelManager.CheckTable).
    /// </summary>
    public class DSReport : DataSet
    {
        public DSReport()
        {
            DataSetName = "DSReport";
            Tables.Add(new PELBEVO_REPORT_LAYOUTDataTable());
        }

        public class PELBEVO_REPORT_LAYOUTDataTable : DataTable
        {
            public PELBEVO_REPORT_LAYOUTDataTable() : base("PELBEVO_REPORT_LAYOUT")
            {
                DataColumn id = Columns.Add("id", typeof(int));
                id.AutoIncrement = true;
                Columns.Add("CodeReport", typeof(string));
                Columns.Add("Descrizione", typeof(string));
                Columns.Add("Sistema", typeof(string));
                Columns.Add("User_Code", typeof(string));
                Columns.Add("CardCode", typeof(string));
                Columns.Add("Layout", typeof(byte[]));
                Columns.Add("Note", typeof(string));
                PrimaryKey = new[] { id };
            }

            /// <summary>
            /// GetRowType and NewRowFromBuilder work as a pair, so that NewRow and adapter fills
            /// both produce PELBEVO_REPORT_LAYOUTRow objects that callers can cast to the typed
            /// row.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(PELBEVO_REPORT_LAYOUTRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new PELBEVO_REPORT_LAYOUTRow(builder);
            }
        }

        public class PELBEVO_REPORT_LAYOUTRow : DataRow
        {
            internal PELBEVO_REPORT_LAYOUTRow(DataRowBuilder rb) : base(rb)
            {
            }

            public byte[] Layout
            {
                // The cast throws when the cell holds DBNull, for example on a row loaded with a
                // NULL Layout.
                get { return (byte[])this["Layout"]; }
                set { this["Layout"] = value; }
            }
        }
    }
}
