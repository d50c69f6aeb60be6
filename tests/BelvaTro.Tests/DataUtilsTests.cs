/*
 * Round-trip tests for DataUtils. A table or data set is compressed to bytes and read back, and
 * must keep its name, its column types, its values and its DBNull cells. A DateTime column must
 * also fill a string property of a mapped business object.
 */
using System;
using System.Data;
using BelvaTro.Common.Data;
using Xunit;

namespace BelvaTro.Tests
{
    public class DataUtilsTests
    {
        private static DataTable Tabella(string nome)
        {
            DataTable t = new DataTable(nome);
            t.Columns.Add("ItemCode", typeof(string));
            t.Columns.Add("Quantita", typeof(decimal));
            t.Columns.Add("Data", typeof(DateTime));
            t.Columns.Add("IndTag", typeof(int));
            // The first row gives every column a value, so the type checks below test real data
            // and not empty columns.
            t.Rows.Add("ART001", 12.5m, new DateTime(2026, 3, 1), 3);
            // The second row holds DBNull in a decimal column. The round trip must keep this
            // missing value apart from zero, which the assertion on Rows[1] checks.
            t.Rows.Add("ART002", DBNull.Value, new DateTime(2026, 3, 2), 0);
            return t;
        }

        [Fact]
        public void TabellaZippataTornaUguale()
        {
            byte[] zip = DataUtils.GetZipFromTable(Tabella("GIACENZE"));
            DataTable t = DataUtils.GetDataTableFromZipBytes(zip);

            Assert.Equal("GIACENZE", t.TableName);
            Assert.Equal(typeof(decimal), t.Columns["Quantita"].DataType);
            Assert.Equal(typeof(DateTime), t.Columns["Data"].DataType);
            Assert.Equal(2, t.Rows.Count);
            Assert.Equal(12.5m, t.Rows[0]["Quantita"]);
            Assert.Equal(DBNull.Value, t.Rows[1]["Quantita"]);
            // The expected value is an int, so this also fails if IndTag comes back as another
            // numeric type, such as long or decimal.
            Assert.Equal(3, t.Rows[0]["IndTag"]);
        }

        [Fact]
        public void ListaDaTabellaConUnaDataInUnaStringa()
        {
            DataTable t = new DataTable("PELBEVO_RETAIL_DAY_EXT");
            t.Columns.Add("CHIAVE", typeof(string));
            // The column is DateTime while the assertion parses ext.VALSTR as a string, so the
            // mapping must convert the date to text.
            t.Columns.Add("VALSTR", typeof(DateTime));
            t.Rows.Add("APERTURA", new DateTime(2026, 3, 1, 9, 30, 0));
            BelvaTro.BusinessObjects.RetailDayExt ext = Assert.Single(DataUtils.GetListFromDataTable<BelvaTro.BusinessObjects.RetailDayExt>(t));
            // Comparing after DateTime.Parse pins no text format: any form the current culture
            // parses back to 09:30:00 passes.
            Assert.Equal(new DateTime(2026, 3, 1, 9, 30, 0), DateTime.Parse(ext.VALSTR));
        }

        [Fact]
        public void DataSetZippatoMantieneLeTabelle()
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(Tabella("TESTATA"));
            ds.Tables.Add(Tabella("RIGHE"));
            byte[] zip = DataUtils.GetZipFromDS(ds);
            DataSet letto = DataUtils.GetDSFromZipBytes(zip);

            Assert.Equal(2, letto.Tables.Count);
            Assert.Equal("ART002", letto.Tables["RIGHE"].Rows[1]["ItemCode"]);
            // The column type is checked on the data set path too, since it compresses separately
            // from the single-table path.
            Assert.Equal(typeof(int), letto.Tables["TESTATA"].Columns["IndTag"].DataType);
        }
    }
}
