/*
 * Exercises the stock, availability, batch, serial and variation-package calls of the running
 * server through the IItems channel, checking each result against values read directly from the
 * databases. Every test builds its request as a zipped DataTable with Tabella, calls the server
 * with the session token through Chiama, and unzips the returned table. Helpers write to the
 * databases directly: ConAddOn switches the demo company's add-on type and always puts the retail
 * value back, Movimento4S records movements in 4S, and Stock4S reads the expected per-size
 * quantity. Tests that insert or change rows undo the change in a finally block, because later
 * tests depend on the same demo data.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BelvaTro.Common.Data;
using BelvaTro.Services.Server;
using Xunit;
using static BelvaTro.Tests.ServerFixture;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Giacenze e disponibilità, lotti e seriali, stato dei pacchetti di variazione attraverso il
    /// server in esecuzione, con il contratto IItems. Con l'add-on a taglie (SAPB1TAD) la giacenza viene dal sistema
    /// 4S attraverso ArticoliBLmineZo; senza taglie da SAP.
    /// </summary>
    [Collection("server")]
    public class ItemsTests
    {
        /// <summary>
        /// Values written to SuitAddOnType for the demo company; AddOnRetail is the value every
        /// ConAddOn call restores, so tests that don't wrap their calls run without the size
        /// add-on.
        /// </summary>
        private const int AddOnRetail = 2, AddOnTaglie = 8;
        private readonly IItems items;
        private readonly string token;

        /// <summary>
        /// Each test instance opens its own "Items" channel and gets the session token that Chiama
        /// passes with every call.
        /// </summary>
        public ItemsTests(ServerFixture server)
        {
            items = server.Canale<IItems>("Items");
            token = server.Entra();
        }

        /// <summary>
        /// Routes every IItems call through ConToken with this instance's token, so test bodies
        /// only name the method to call.
        /// </summary>
        private R Chiama<R>(Func<R> chiamata) => ConToken(items, token, chiamata);

        /// <summary>
        /// Builds the "RICHIESTA" request table and zips it with DataUtils. Each column's type is
        /// taken from the value in the first row, so at least one row is required and later rows
        /// must use the same types; for example the ItemCodes column becomes a string[] column.
        /// </summary>
        private static byte[] Tabella(string[] colonne, params object[][] righe)
        {
            DataTable dt = new DataTable("RICHIESTA");
            for (int c = 0; c < colonne.Length; c++)
                dt.Columns.Add(colonne[c], righe[0][c].GetType());
            foreach (object[] riga in righe)
                dt.Rows.Add(riga);
            return DataUtils.GetZipFromTable(dt);
        }

        private static object Sql(string database, string testo, params object[] valori)
        {
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString(database)))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(testo, cn);
                for (int i = 0; i < valori.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, valori[i]);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Esegue la chiamata con l'add-on dell'azienda del tipo dato, poi rimette il tipo della demo.
        /// </summary>
        private static R ConAddOn<R>(int tipo, Func<R> chiamata)
        {
            // Changes the shared demo company row; tests in the "server" collection run one at a
            // time, so no other test sees the switched add-on.
            Sql("BELVATRO_COMMON", "UPDATE PELBEVO_SYNC_AZIENDA SET SuitAddOnType = @p0 WHERE Azienda = 'SBODEMO'", tipo);
            try
            {
                return chiamata();
            }
            finally
            {
                // Runs even if the call throws, so a failing assertion cannot leave the size
                // add-on enabled for the tests that follow.
                Sql("BELVATRO_COMMON", "UPDATE PELBEVO_SYNC_AZIENDA SET SuitAddOnType = @p0 WHERE Azienda = 'SBODEMO'", AddOnRetail);
            }
        }

        /// <summary>
        /// Expected 4S quantity of one size, summed over every MagCap row for the item and
        /// warehouse, with ISNULL giving 0 when there are none. The size picks the column, so size
        /// 3 reads Tg3.
        /// </summary>
        private static decimal Stock4S(int articolo, string magazzino, int taglia)
        {
            return Convert.ToDecimal(Sql("MINEZO_SBODEMO", "SELECT ISNULL(SUM(Tg" + taglia + "), 0) FROM MagCap WHERE Id_BarCode = @p0 AND Cd_MagCap = @p1", articolo, magazzino));
        }

        /// <summary>
        /// Un movimento di negozio registrato in 4S come lo registra la contabilizzazione (sp4s_MovMagCF_Retail):
        /// restituisce il codice della procedura.
        /// </summary>
        private static int Movimento4S(string tipo, string negozio, string destinazione, int articolo, int taglia, int pezzi, DateTime data)
        {
            // Builds the 30 size arguments, with the piece count (@p4) in the chosen size and 0 in
            // all others; size 4 gives "0, 0, 0, @p4, 0, …".
            string tg = string.Join(", ", Enumerable.Range(1, 30).Select(i => i == taglia ? "@p4" : "0"));
            string val = string.Join(", ", Enumerable.Range(1, 30).Select(i => "0"));
            // Runs the procedure and returns its return code through SELECT @r; the tests expect 0
            // when the movement is accepted. Parameters: @p0 movement type, @p1 store, @p2
            // destination, @p3 item, @p4 pieces, @p5 a random document number starting with "T" so
            // runs don't collide, @p6 the date used in both date positions.
            return Convert.ToInt32(Sql("MINEZO_SBODEMO", "DECLARE @r int; EXECUTE @r = sp4s_MovMagCF_Retail 0, 0, @p0, @p1, @p2, @p3, " + tg
                + ", 'EUR', 1, " + val + ", @p1, @p0, @p5, '1', @p6, @p6, 0, 0, 0, 0; SELECT @r",
                tipo, negozio, destinazione, articolo, pezzi, "T" + Guid.NewGuid().ToString("N").Substring(0, 10), data));
        }

        /// <summary>
        /// Stock of one item, warehouse and size, asked of the server with a one-row request.
        /// </summary>
        private decimal Giacenza(string articolo, string magazzino, int taglia)
        {
            return Chiama(() => items.GetGiacenza(Tabella(new[] { "ItemCode", "WhsCode", "IndTag" }, new object[] { articolo, magazzino, taglia })));
        }

        [Fact]
        public void GiacenzaDiDueArticoliNelNegozioEInUnAltroDa4S()
        {
            ConAddOn(AddOnTaglie, () =>
            {
                Assert.Equal(Stock4S(100001, "02", 2), Giacenza("100001", "02", 2));
                Assert.Equal(Stock4S(100002, "03", 3), Giacenza("100002", "03", 3));
                // Besides matching 4S, pins the demo value, so the test fails if the demo data are
                // changed.
                Assert.Equal(1m, Giacenza("100002", "03", 3));
                return 0;
            });
        }

        [Fact]
        public void LaGiacenzaCambiaDopoUnMovimentoRegistratoIn4S()
        {
            ConAddOn(AddOnTaglie, () =>
            {
                // First loads 2 pieces into store 01, so the transfer below always has stock to
                // move; prima is read after this load.
                Assert.Equal(0, Movimento4S("RP", "01", "", 100001, 4, 2, DateTime.Today));
                decimal prima = Giacenza("100001", "01", 4), primaDest = Giacenza("100001", "03", 4);
                // A transfer of 2 from 01 to 03 must lower the source by 2 and raise the
                // destination by 2, so with prima 5 the source reads 3.
                Assert.Equal(0, Movimento4S("TF", "01", "03", 100001, 4, 2, DateTime.Today));
                Assert.Equal(prima - 2, Giacenza("100001", "01", 4));
                Assert.Equal(primaDest + 2, Giacenza("100001", "03", 4));
                // 4S rifiuta uno scarico oltre la giacenza e la giacenza non cambia
                Assert.Equal(-104, Movimento4S("VE", "03", "", 100001, 4, 1000, DateTime.Today));
                // The destination still reads primaDest + 2 from the transfer, which shows the
                // rejected sale of 1000 pieces left it unchanged.
                Assert.Equal(primaDest + 2, Giacenza("100001", "03", 4));
                return 0;
            });
        }

        [Fact]
        public void LaGiacenzaContaIMovimentiScrittiPer4SNonAncoraRegistrati()
        {
            // Random document number so the cleanup DELETE removes only this test's row.
            string doc = "V" + Guid.NewGuid().ToString("N").Substring(0, 12);
            ConAddOn(AddOnTaglie, () =>
            {
                decimal prima = Giacenza("100002", "02", 3);
                // Writes one sale of one piece in size 3 straight into MovimentiRetail, without
                // going through the 4S procedure; the server stock must already subtract it.
                Sql("MINEZOMOV_SBODEMO", "INSERT INTO MovimentiRetail (Cd_MovR, Cd_MagNeg, Cd_MagDest, ObjType, NumDoc, NumRiga, DataDoc, Id_BarCode, Tg3) VALUES ('VE', '02', '', '15', @p0, '0', GETDATE(), 100002, 1)", doc);
                try
                {
                    Assert.Equal(prima - 1, Giacenza("100002", "02", 3));
                }
                finally
                {
                    // Removes the pending row even when the assertion fails, so the stock of
                    // 100002 in 02 goes back to its earlier value.
                    Sql("MINEZOMOV_SBODEMO", "DELETE FROM MovimentiRetail WHERE NumDoc = @p0", doc);
                }
                return 0;
            });
        }

        [Fact]
        public void GiacenzaOrizzontalePerTaglia()
        {
            // One row per warehouse, in warehouse order, with one column per size name and a
            // Totale column.
            DataTable dt = ConAddOn(AddOnTaglie, () => DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetDTGiacenzaArticoloOrizzontale(new[] { "100001" }))));
            Assert.Equal("GIACENZE", dt.TableName);
            Assert.Equal(new[] { "01", "02", "03" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["Magazzino"]).ToArray());
            DataRow negozio = dt.Rows.Cast<DataRow>().Single(r => (string)r["Magazzino"] == "02");
            string[] misure = { "S", "M", "L", "XL" };
            // Size index t is read from column misure[t - 1], so size 1 is "S" and size 4 is "XL".
            for (int t = 1; t <= 4; t++)
                Assert.Equal(Stock4S(100001, "02", t), Convert.ToDecimal(negozio[misure[t - 1]]));
            // Totale must equal the sum of the four size columns.
            Assert.Equal(misure.Select(m => Convert.ToDecimal(negozio[m])).Sum(), Convert.ToDecimal(negozio["Totale"]));
        }

        [Fact]
        public void SituazioneStockTraDueDate()
        {
            DateTime oggi = DateTime.Today;
            DataTable dt = ConAddOn(AddOnTaglie, () =>
            {
                // A load and a sale of one piece in size 2 on the same day, so the day's situation
                // must show both an entry and an exit.
                Assert.Equal(0, Movimento4S("RP", "02", "", 100002, 2, 1, oggi));
                Assert.Equal(0, Movimento4S("VE", "02", "", 100002, 2, 1, oggi));
                return DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetDTSituazStockDate("100002", "02", false, oggi, oggi)));
            });
            Assert.Equal("STOCK", dt.TableName);
            // Size 2 of 100002 is shown as measure "46"; the same name is used as a column in
            // GiacenzaNeiMagazziniDellUtente.
            Assert.Contains(dt.Rows.Cast<DataRow>(), r => (string)r["Misura"] == "46" && Convert.ToDecimal(r["Uscite"]) == 1
                && ((DateTime)r["Data_reg"]).Date == oggi);
            Assert.Contains(dt.Rows.Cast<DataRow>(), r => (string)r["Misura"] == "46" && Convert.ToDecimal(r["Entrate"]) == 1
                && ((DateTime)r["Data_reg"]).Date == oggi);
        }

        [Fact]
        public void DisponibilitaETaglieSecondoLAddOn()
        {
            // A taglie: la disponibilità di una taglia è la giacenza 4S della taglia
            decimal taglia = ConAddOn(AddOnTaglie, () => Chiama(() => items.GetDisponibilita(Tabella(new[] { "ItemCode", "WhsCode", "IndTag" }, new object[] { "100001", "02", 3 }))));
            // From here on the add-on is back to retail, so the stock comes from the SBODEMO
            // tables and the size passed is ignored.
            Assert.Equal(Stock4S(100001, "02", 3), taglia);

            // Senza taglie: giacenza SAP meno l'impegnato, la taglia non conta
            Sql("SBODEMO", "UPDATE OITW SET IsCommited = 2 WHERE ItemCode = '100007' AND WhsCode = '02'");
            try
            {
                decimal giacenza = Chiama(() => items.GetGiacenza(Tabella(new[] { "ItemCode", "WhsCode", "IndTag" }, new object[] { "100007", "02", 3 })));
                Assert.Equal(9m, giacenza);
                decimal disponibile = Chiama(() => items.GetDisponibilita(Tabella(new[] { "ItemCode", "WhsCode", "IndTag" }, new object[] { "100007", "02", 3 })));
                Assert.Equal(7m, disponibile);
            }
            finally
            {
                Sql("SBODEMO", "UPDATE OITW SET IsCommited = 0 WHERE ItemCode = '100007' AND WhsCode = '02'");
            }
        }

        [Fact]
        public void UnaQuantitaOltreLaGiacenzaNonEDisponibile()
        {
            string[] colonne = { "ItemCode", "WhsCode", "IndTag", "Quantity" };
            // The asserted values: asking 3 of 9 returns 3, asking 50 returns the 9 in stock, and
            // a warehouse with none returns 0. IndTag -1 is passed for an item without sizes.
            Assert.Equal(3m, Chiama(() => items.CheckGiacenza(Tabella(colonne, new object[] { "100007", "02", -1, 3m }))));
            Assert.Equal(9m, Chiama(() => items.CheckGiacenza(Tabella(colonne, new object[] { "100007", "02", -1, 50m }))));
            Assert.Equal(0m, Chiama(() => items.CheckGiacenza(Tabella(colonne, new object[] { "100007", "03", -1, 1m }))));

            // The order check takes only item and quantity and returns one DISPONIBILE flag per
            // request row, in request order.
            DataTable ordine = DataUtils.GetDataTableFromZipBytes(Chiama(() => items.CheckGiacenzaOrdine(
                Tabella(new[] { "ItemCode", "Qta" }, new object[] { "100007", 5m }, new object[] { "100008", 3m }))));
            Assert.Equal(new[] { "Y", "N" }, ordine.Rows.Cast<DataRow>().Select(r => (string)r["DISPONIBILE"]).ToArray());
        }

        [Fact]
        public void GiacenzaSenzaTaglie()
        {
            DataTable dt = DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetDTGiacenzaArticoloOrizzontale(new[] { "100008" })));
            // Without the size add-on each warehouse row carries the item's total, formatted with
            // no decimals for the comparison.
            Assert.Equal(new[] { "01:1", "02:2" }, dt.Rows.Cast<DataRow>().Select(r => r["Magazzino"] + ":" + Convert.ToDecimal(r["Totale"]).ToString("0")).ToArray());

            DataTable dati = DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetDTDatiGiacenzaByItemListSenzaTaglie(
                Tabella(new[] { "ItemCodes", "whscode" }, new object[] { new[] { "100007", "100008" }, "02" }))));
            Assert.Equal(2, dati.Rows.Count);

            // Per referenza o per codice, anche l'articolo senza la riga dell'add-on (100007, come nella demo prima che il
            // test dell'add-on la ricrei vuota); un codice ignoto non dà righe.
            Sql("SBODEMO", "DELETE FROM PELBEVO_OITM_S1 WHERE ItemCode = '100007' AND REFERENZA IS NULL");
            DataTable riferimenti = DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetDTGiacenza(new[] { "100002", "100007", "CINTURA", "IGNOTO" })));
            // Rows come back ordered by item and size; "CINTURA" yields the 100005 row and
            // "IGNOTO" yields nothing, so row 4 is 100007.
            Assert.Equal(new[] { "100002:1", "100002:2", "100002:3", "100005:0", "100007:0" }, riferimenti.Rows.Cast<DataRow>().Select(r => r["ItemCode"] + ":" + r["IndTag"]).ToArray());
            DataRow profumo = riferimenti.Rows[4];
            Assert.Equal(new object[] { "", "02", 9m }, new[] { profumo["Misura"], profumo["WhsCode"], profumo["Giacenza"] });
        }

        [Fact]
        public void GiacenzaDelMagazzinoESituazioneSenzaTaglie()
        {
            // I negozi della demo: ogni articolo in giacenza, a taglie con la giacenza 4S della taglia, senza taglie la SAP
            // (nel negozio 03 nessun test vende né trasferisce).
            foreach (string negozio in new[] { "01", "02", "03" })
            {
                DataRow[] righe = DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetDTGiacenzaMagazzino(
                    Tabella(new[] { "WhsCode" }, new object[] { negozio })))).Rows.Cast<DataRow>().ToArray();
                // Every store must hold the sized item 100003 with a size index above 0 and 100005
                // with IndTag 0.
                Assert.Contains(righe, r => (string)r["ItemCode"] == "100003" && (int)r["IndTag"] > 0);
                Assert.Contains(righe, r => (string)r["ItemCode"] == "100005" && (int)r["IndTag"] == 0);
                if (negozio == "03")
                {
                    Assert.Equal(new[] { "100001", "100002", "100003", "100004", "100005" }, righe.Select(r => (string)r["ItemCode"]).Distinct().ToArray());
                    // Store 03 must list exactly five items; the unsized 100005 holds 5 and every
                    // sized row must equal the 4S quantity of its size.
                    Assert.Equal(5m, (decimal)righe.Single(r => (string)r["ItemCode"] == "100005")["Giacenza"]);
                    foreach (DataRow r in righe.Where(r => (int)r["IndTag"] > 0))
                        Assert.Equal(Stock4S(int.Parse((string)r["ItemCode"]), "03", (int)r["IndTag"]), (decimal)r["Giacenza"]);
                }
            }

            // Un carico SAP di ieri nel giornale di magazzino: la situazione di oggi lo porta nel saldo, quella
            // senza date lo mostra come entrata
            int trans = 900000 + new Random().Next(99999);
            Sql("SBODEMO", "INSERT INTO OINM (TransNum, TransType, BASE_REF, DocDate, ItemCode, InQty, OutQty, Price, Warehouse) VALUES (@p0, 59, @p1, @p2, '100008', 1, 0, 90, '03')",
                trans, "E" + trans, DateTime.Today.AddDays(-1));
            try
            {
                DataTable oggi = DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetDTSituazStockDate("100008", "03", false, DateTime.Today, DateTime.Today)));
                // A movement dated before the range is folded into a single "Saldo" row, here with
                // 1 entry.
                DataRow saldo = oggi.Rows.Cast<DataRow>().Single();
                Assert.Equal("Saldo", saldo["Tipo_Doc"]);
                Assert.Equal(1m, (decimal)saldo["Entrate"]);
                DataTable tutto = DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetDTSituazStock("100008", "03", false)));
                // Without dates the same movement appears as its own entry, found by its "E"
                // document number.
                Assert.Contains(tutto.Rows.Cast<DataRow>(), r => (string)r["Num_Doc"] == "E" + trans && (decimal)r["Entrate"] == 1m);
            }
            finally
            {
                // Removes the test movement even if an assertion failed, so the stock of 100008 in
                // 03 goes back to its earlier value.
                Sql("SBODEMO", "DELETE FROM OINM WHERE TransNum = @p0", trans);
            }
        }

        [Fact]
        public void GiacenzaNeiMagazziniDellUtente()
        {
            // The user "MAGAZZINO" sees warehouses 02 and 03 only, in that order, so row 1 is
            // warehouse 03.
            DataTable dt = ConAddOn(AddOnTaglie, () => DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetDTGiacenzaArticoloOrizzontaleUsr(
                Tabella(new[] { "ItemCodes", "user" }, new object[] { new[] { "100002" }, "MAGAZZINO" })))));
            Assert.Equal(new[] { "02", "03" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["Warehouse"]).ToArray());
            Assert.Equal(Stock4S(100002, "03", 2), Convert.ToDecimal(dt.Rows[1]["46"]));

            DataTable articolo = ConAddOn(AddOnTaglie, () => DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetDTGiacenzaArticoloUsr(
                Tabella(new[] { "ItemCode", "user" }, new object[] { "100001", "MAGAZZINO" })))));
            Assert.Equal(Stock4S(100001, "02", 1), Convert.ToDecimal(articolo.Rows.Cast<DataRow>().Single(r => (string)r["Warehouse"] == "02")["S"]));
            // Senza taglie la giacenza per utente dell'articolo non c'è
            Assert.Equal(0, DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetDTGiacenzaArticoloUsr(
                Tabella(new[] { "ItemCode", "user" }, new object[] { "100001", "MAGAZZINO" })))).Columns.Count);
        }

        [Fact]
        public void LottiESeriali()
        {
            DataTable lotti = DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetInfoLotto(
                Tabella(new[] { "ItemCode", "BatchNum", "WhsCode" }, new object[] { "100007", "", "02" }))));
            // An empty batch number returns every batch of the item in the warehouse, in batch
            // order, with its quantity.
            Assert.Equal(new[] { "L2026A:4", "L2026B:5" }, lotti.Rows.Cast<DataRow>().Select(r => r["BatchNum"] + ":" + Convert.ToDecimal(r["Quantity"]).ToString("0")).ToArray());
            DataTable lotto = DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetInfoLotto(
                Tabella(new[] { "ItemCode", "BatchNum", "WhsCode" }, new object[] { "100007", "L2026B", "02" }))));
            // A given batch number narrows the result to that single batch.
            Assert.Equal(new DateTime(2028, 6, 10), (DateTime)lotto.Rows.Cast<DataRow>().Single()["ExpDate"]);

            DataTable seriali = DataUtils.GetDataTableFromZipBytes(Chiama(() => items.GetInfoSeriale(
                Tabella(new[] { "ItemCode", "WhsCode" }, new object[] { "100008", "02" }))));
            Assert.Equal(new[] { "SN-0001", "SN-0002" }, seriali.Rows.Cast<DataRow>().Select(r => (string)r["DistNumber"]).ToArray());

            string[] colonne = { "ItemCode", "WhsCode", "Seriale" };
            // True only for a serial listed for the item in that warehouse.
            Assert.True(Chiama(() => items.CheckSeriale(Tabella(colonne, new object[] { "100008", "02", "SN-0002" }))));
            Assert.False(Chiama(() => items.CheckSeriale(Tabella(colonne, new object[] { "100008", "02", "SN-0003" }))));
            Assert.False(Chiama(() => items.CheckSeriale(Tabella(colonne, new object[] { "100008", "02", "SN-9999" }))));
        }

        [Fact]
        public void StatoDelPacchettoDiVariazioni()
        {
            // A unique description lets the next query read back the ID of the row just inserted.
            string descrizione = "Variazioni " + Guid.NewGuid().ToString("N");
            Sql("SBODEMO", "INSERT INTO PELBEVO_VARIAZIONI_T (Descrizione, Magazzino, Data, Confermato, Stampato) VALUES (@p0, '02', GETDATE(), 'N', 'N')", descrizione);
            int id = Convert.ToInt32(Sql("SBODEMO", "SELECT ID FROM PELBEVO_VARIAZIONI_T WHERE Descrizione = @p0", descrizione));
            string[] colonne = { "ID", "CAMPO", "VALORE" };

            // Setting CONFERMATO changes only Confermato; Stampato keeps its 'N'.
            Assert.True(Chiama(() => items.SetStatoPacchetto(Tabella(colonne, new object[] { id, "CONFERMATO", "Y" }))));
            Assert.Equal("Y", Sql("SBODEMO", "SELECT Confermato FROM PELBEVO_VARIAZIONI_T WHERE ID = @p0", id));
            Assert.Equal("N", Sql("SBODEMO", "SELECT Stampato FROM PELBEVO_VARIAZIONI_T WHERE ID = @p0", id));

            // An ID below every real one matches no package, and the call returns false.
            Assert.False(Chiama(() => items.SetStatoPacchetto(Tabella(colonne, new object[] { -id - 1000, "STAMPATO", "Y" }))));
            // A field other than the state columns makes the call fail with an error message that
            // mentions "Pacchetto".
            Assert.Contains("Pacchetto", Errore(() => Chiama(() => items.SetStatoPacchetto(Tabella(colonne, new object[] { id, "Descrizione", "x" })))));
        }
    }
}
