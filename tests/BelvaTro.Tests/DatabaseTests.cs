/*
 * These tests run the project's data code against the database from SqlServerFixture.Db():
 * DataUtils existence checks, InitDB structure changes, parameterized queries, transactions and
 * error reporting. Each test creates and uses its own TEST_ table. Reads come back through the
 * Enterprise Library Database object as the usual SQL Server CLR types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using BelvaTro.Common.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Il codice del progetto (DataUtils, InitDB, SqlDatabase) contro il sostituto di SQL Server.
    /// </summary>
    [Collection("database")]
    public class DatabaseTests
    {
        private readonly Database db;

        public DatabaseTests(SqlServerFixture fixture)
        {
            db = fixture.Db();
        }

        [Fact]
        public void ControlliDiEsistenzaDegliOggetti()
        {
            // One object of each kind is created, so each check is tested both on a matching
            // object and on the wrong kind: a view is not a table, and a function is not a
            // procedure.
            db.ExecuteNonQuery(CommandType.Text, "CREATE TABLE [dbo].[TEST_ESISTE] ([Code] [nvarchar](20) NOT NULL, [Qta] [numeric](19,6) NULL)");
            db.ExecuteNonQuery(CommandType.Text, "CREATE VIEW [dbo].[TEST_VISTA] AS SELECT Code FROM TEST_ESISTE");
            db.ExecuteNonQuery(CommandType.Text, "CREATE PROCEDURE [dbo].[TEST_PROC] @Code nvarchar(20) AS BEGIN SELECT Code FROM TEST_ESISTE WHERE Code = @Code END");
            db.ExecuteNonQuery(CommandType.Text, "CREATE FUNCTION [dbo].[TEST_FUNZ] (@a int) RETURNS int AS BEGIN RETURN (@a * 2) END");

            Assert.True(DataUtils.CheckTableExist(db, "TEST_ESISTE"));
            Assert.False(DataUtils.CheckTableExist(db, "TEST_NON_ESISTE"));
            Assert.False(DataUtils.CheckTableExist(db, "TEST_VISTA"));
            Assert.True(DataUtils.ViewExists(db, "TEST_VISTA"));
            Assert.False(DataUtils.ViewExists(db, "TEST_ESISTE"));
            Assert.True(DataUtils.ProcedureExists(db, "TEST_PROC"));
            Assert.False(DataUtils.ProcedureExists(db, "TEST_FUNZ"));
            Assert.True(DataUtils.ScalarFunctionExists(db, "TEST_FUNZ"));
            Assert.False(DataUtils.ScalarFunctionExists(db, "TEST_PROC"));
        }

        [Fact]
        public void CheckStructureTableCreaPoiAggiungeEAllarga()
        {
            List<string> messaggi = new List<string>();
            InitDB init = new InitDB(db);
            // Every InitDB message is collected; the empty list asserted later shows that both
            // structure checks ran without reporting anything.
            init.Messaggio += (s, e) => messaggi.Add(e.Messaggio);
            string script = "CREATE TABLE [dbo].[TEST_STRUTTURA]( [ID] [int] IDENTITY(1,1) NOT NULL, [Code] [nvarchar](20) NOT NULL CONSTRAINT [DF_TEST_STRUTTURA_Code] DEFAULT (N''), [Prezzo] [numeric](19,6) NULL, CONSTRAINT [PK_TEST_STRUTTURA] PRIMARY KEY CLUSTERED ([ID] ASC))";
            // The first call creates the table, and the inserted row means the second call must
            // alter a table that already holds data.
            init.CheckStructureTable("TEST_STRUTTURA", script);
            db.ExecuteNonQuery(CommandType.Text, "INSERT INTO TEST_STRUTTURA (Code, Prezzo) VALUES ('A1', 10.5)");

            // Code, che ha un default, si allarga; Qta, nuova e NOT NULL, riceve 0 sulla riga che c'è già.
            init.CheckStructureTable("TEST_STRUTTURA", script.Replace("[nvarchar](20)", "[nvarchar](50)").Replace("NULL, CONSTRAINT [PK", "NULL, [Note] [nvarchar](100) NULL, [Qta] [int] NOT NULL, CONSTRAINT [PK"));

            Assert.Empty(messaggi);
            using (IDataReader dr = db.ExecuteReader(CommandType.Text, "SELECT TOP 1 * FROM TEST_STRUTTURA"))
            {
                DataTable schema = dr.GetSchemaTable();
                DataRow code = schema.Select("ColumnName = 'Code'")[0];
                // Code was widened from 20 to 50 and keeps its value, while Note was added
                // alongside.
                Assert.Equal(50, Convert.ToInt32(code["ColumnSize"]));
                Assert.Single(schema.Select("ColumnName = 'Note'"));
                Assert.True(dr.Read());
                Assert.Equal("A1", dr["Code"]);
                Assert.Equal(10.5m, (decimal)dr["Prezzo"]);
                // The new NOT NULL column reads as 0 on the row that already existed.
                Assert.Equal(0, dr["Qta"]);
            }
        }

        [Fact]
        public void QueryConParametriTornaITipiDiSqlServer()
        {
            // There is one column per type the read-back checks, from nvarchar through bigint,
            // numeric and datetime.
            db.ExecuteNonQuery(CommandType.Text, "CREATE TABLE [dbo].[TEST_TIPI] ([Code] [nvarchar](20) NOT NULL, [Num] [int] NULL, [Big] [bigint] NULL, [Prezzo] [numeric](19,6) NULL, [Data] [datetime] NULL, [Nota] [nvarchar](50) NULL)");
            string insert = "INSERT INTO TEST_TIPI (Code, Num, Big, Prezzo, Data, Nota) VALUES (@Code, @Num, @Big, @Prezzo, @Data, @Nota)";
            using (DbCommand cmd = db.GetSqlStringCommand(insert))
            {
                // Parameter names are given both with and without "@", and both must bind to the
                // placeholders.
                db.AddInParameter(cmd, "Code", DbType.String, "A1");
                db.AddInParameter(cmd, "@Num", DbType.Int32, 7);
                db.AddInParameter(cmd, "Big", DbType.Int64, 5000000000L);
                db.AddInParameter(cmd, "Prezzo", DbType.Decimal, 12.345m);
                db.AddInParameter(cmd, "Data", DbType.DateTime, new DateTime(2026, 5, 4, 10, 30, 0));
                // Nota is stored as NULL, which the query later turns into "x" through ISNULL,
                // giving the key "A1-x".
                db.AddInParameter(cmd, "Nota", DbType.String, null);
                Assert.Equal(1, db.ExecuteNonQuery(cmd));
            }
            // The query exercises concatenation, CAST to date, CONVERT style 112, a three-part
            // table name, a CASE on GETDATE() and the NOLOCK hint in a single row.
            string sql = "SELECT TOP 1 t.Code + '-' + ISNULL(t.Nota, 'x') AS Chiave, t.Num, t.Big, t.Prezzo, CAST(t.Data AS date) AS Giorno, "
                + "CONVERT(nvarchar(10), t.Data, 112) AS Testo, (SELECT COUNT(*) FROM " + SqlServerFixture.DatabaseTest + ".dbo.TEST_TIPI) AS Quanti, "
                + "CASE WHEN t.Data < GETDATE() THEN 1 ELSE 0 END AS Passato "
                + "FROM TEST_TIPI t WITH (NOLOCK) WHERE t.Code = @Code AND t.Prezzo > @Min ORDER BY t.Code";
            using (DbCommand cmd = db.GetSqlStringCommand(sql))
            {
                db.AddInParameter(cmd, "Code", DbType.String, "A1");
                db.AddInParameter(cmd, "Min", DbType.Decimal, 1m);
                using (IDataReader dr = db.ExecuteReader(cmd))
                {
                    Assert.True(dr.Read());
                    Assert.Equal("A1-x", (string)dr["Chiave"]);
                    Assert.Equal(7, (int)dr["Num"]);
                    Assert.Equal(5000000000L, (long)dr["Big"]);
                    Assert.Equal(12.345m, (decimal)dr["Prezzo"]);
                    Assert.Equal(new DateTime(2026, 5, 4), (DateTime)dr["Giorno"]);
                    Assert.Equal("20260504", (string)dr["Testo"]);
                    Assert.Equal(1, (int)dr["Quanti"]);
                    Assert.Equal(1, (int)dr["Passato"]);
                    // Only one row exists, so the reader must end after the first row.
                    Assert.False(dr.Read());
                }
            }
        }

        [Fact]
        public void TransazioneAnnullataNonLasciaRighe()
        {
            db.ExecuteNonQuery(CommandType.Text, "CREATE TABLE [dbo].[TEST_TRANS] ([Code] [nvarchar](20) NOT NULL)");
            // The first pass inserts "NO" and rolls back, the second inserts "SI" and commits, so
            // exactly one row is left.
            foreach (bool conferma in new[] { false, true })
            {
                using (SqlConnection cn = (SqlConnection)db.CreateConnection())
                {
                    cn.Open();
                    DbTransaction tr = cn.BeginTransaction();
                    using (DbCommand cmd = db.GetSqlStringCommand("INSERT INTO TEST_TRANS (Code) VALUES (@Code)"))
                    {
                        db.AddInParameter(cmd, "Code", DbType.String, conferma ? "SI" : "NO");
                        // The command runs inside the transaction passed in, so the rollback
                        // really discards its insert.
                        db.ExecuteNonQuery(cmd, tr);
                    }
                    if (conferma) tr.Commit(); else tr.Rollback();
                }
            }
            Assert.Equal("SI", db.ExecuteScalar(CommandType.Text, "SELECT Code FROM TEST_TRANS"));
            Assert.Equal(1, (int)db.ExecuteScalar(CommandType.Text, "SELECT COUNT(*) FROM TEST_TRANS"));
        }

        [Fact]
        public void IstruzioneRifiutataArrivaComeSqlException()
        {
            // A statement on a missing table must surface as SqlException, with the table name in
            // the message compared case-insensitively.
            SqlException ex = Assert.Throws<SqlException>(() => db.ExecuteNonQuery(CommandType.Text, "SELECT Colonna FROM TABELLA_CHE_NON_ESISTE"));
            Assert.Contains("TABELLA_CHE_NON_ESISTE", ex.Message, StringComparison.OrdinalIgnoreCase);
        }
    }
}
