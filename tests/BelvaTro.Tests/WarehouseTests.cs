/*
 * Drives the warehouse and logistics services through channels from the shared server fixture, and
 * each call carries the login token. Each scenario seeds rows directly in SQL Server: stock in
 * MINEZO_SBODEMO, documents in SBODEMO and company settings in BELVATRO_COMMON. It then calls a
 * service and checks two things: the returned tables, unzipped into DataTables, and the per-size
 * stock read back from MagCap. Requests travel as zipped single-row tables, and documents as a
 * TESTATA header plus a RIGHE (or TAGLIE) table zipped together. Scenarios that change shared
 * configuration put it back in a finally block. Document numbers come from the clock so that
 * reruns do not meet rows left by earlier runs.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BelvaTro.Common.Data;
using BelvaTro.Server.Services.Beans;
using BelvaTro.Services.Beans;
using BelvaTro.Services.Server;
using Xunit;
using static BelvaTro.Tests.ServerFixture;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Magazzino, parte 1: anagrafiche e liste, riscontri merce, packing list, trasferimenti, richieste
    /// di articoli e movimento intercompany, attraverso il server (il client SOAID 1 è il negozio 02; con il layer
    /// cliente 004 la merce si muove nel sistema 4S).
    /// </summary>
    [Collection("server")]
    public class WarehouseTests
    {
        /// <summary>
        /// Channel to the "Warehouse" service; almost every call goes through W so that it carries
        /// the token.
        /// </summary>
        private readonly IWarehouse warehouse;
        private readonly ILogistica logistica;
        /// <summary>
        /// Obtained once by Entra in the constructor and reused for every call. xUnit builds a new
        /// instance for each test method, so each test logs in once.
        /// </summary>
        private readonly string token;

        public WarehouseTests(ServerFixture server)
        {
            warehouse = server.Canale<IWarehouse>("Warehouse");
            logistica = server.Canale<ILogistica>("Logistica");
            token = server.Entra();
        }

        /// <summary>
        /// Passes the call to the fixture's ConToken together with this channel and the stored
        /// token, and returns whatever ConToken returns.
        /// </summary>
        private T W<T>(Func<T> chiamata)
        {
            return ConToken(warehouse, token, chiamata);
        }

        /// <summary>
        /// Service results arrive as zipped bytes; DataUtils turns them back into the single table
        /// they carry.
        /// </summary>
        private static DataTable Tabella(byte[] zip)
        {
            return DataUtils.GetDataTableFromZipBytes(zip);
        }

        private static string Unico(string prefisso)
        {
            // Keeps the ticks' digits after the eighth. With today's 18-digit tick counts this
            // leaves a 10-digit suffix: ticks 638123456789012345 give prefisso + "6789012345". The
            // suffix repeats only after 10^10 ticks, about 1000 seconds.
            return prefisso + DateTime.Now.Ticks.ToString().Substring(8);
        }

        /// <summary>
        /// Runs one batch against the named database and returns the first cell of the first result
        /// set. ExecuteScalar gives null when the batch yields no rows, as with the INSERT/UPDATE
        /// batches used below.
        /// </summary>
        private static object Sql(string db, string query, params object[] parametri)
        {
            using (var cn = new SqlConnection(SqlServerFixture.ConnectionString(db)))
            {
                cn.Open();
                var cmd = new SqlCommand(query, cn);
                // Arguments are name/value pairs; a trailing name without a value is skipped
                // because the loop needs both elements of the pair.
                for (int i = 0; i + 1 < parametri.Length; i += 2)
                {
                    cmd.Parameters.AddWithValue((string)parametri[i], parametri[i + 1]);
                }
                return cmd.ExecuteScalar();
            }
        }

        private static int Giacenza4S(string whs, int item, int taglia)
        {
            // The size index picks the column (Tg1, Tg2, …) by string concatenation, because a
            // column name cannot be a SQL parameter; warehouse and item stay parameters.
            object v = Sql("MINEZO_SBODEMO", "SELECT Tg" + taglia + " FROM MagCap WHERE Cd_MagCap = @w AND Id_BarCode = @i", "@w", whs, "@i", item);
            // No MagCap row for that warehouse and item counts as zero stock.
            return v == null ? 0 : Convert.ToInt32(v);
        }

        /// <summary>
        /// Merce in viaggio verso il magazzino (un movimento "+" di trasferimento nel 4S, con la sua giacenza).
        /// </summary>
        private static void MerceInArrivo(string whs, string numDoc, int item, int tg1, int tg2)
        {
            // Writes the "+" movement, creates the MagCap row if missing, then adds both sizes to
            // it and their sum to TotaleCapi. For example, tg1 = 2 and tg2 = 3 add 2, 3 and 5,
            // which is the TotQta of 5 expected for that document.
            Sql("MINEZO_SBODEMO", @"INSERT INTO MagCapMov (Cd_MagCap, Cd_MagNeg, Id_BarCode, segno, Cd_TipDoc, DesCau, NumDoc, RifRiga, DataDoc, DataMov, Collo, abTrasfNeg, NoteRetail, Tg1, Tg2, TotaleCapi)
                                     VALUES (@w, '01', @i, '+', 'SV', 'Spedizione al negozio', @n, '1', @d, @d, 1, 1, '01', @t1, @t2, @t1 + @t2);
                                     IF NOT EXISTS (SELECT 1 FROM MagCap WHERE Id_BarCode = @i AND Cd_MagCap = @w) INSERT INTO MagCap (Id_BarCode, Cd_MagCap) VALUES (@i, @w);
                                     UPDATE MagCap SET Tg1 = Tg1 + @t1, Tg2 = Tg2 + @t2, TotaleCapi = TotaleCapi + @t1 + @t2 WHERE Id_BarCode = @i AND Cd_MagCap = @w",
                "@w", whs, "@i", item, "@n", numDoc, "@d", DateTime.Today, "@t1", tg1, "@t2", tg2);
        }

        /// <summary>
        /// Values come in name/value pairs, and each column takes the runtime type of its value. A
        /// value therefore must not be null, since GetType is called on it.
        /// </summary>
        private static byte[] Richiesta(params object[] colonneValori)
        {
            var dt = new DataTable("RICHIESTA");
            for (int i = 0; i + 1 < colonneValori.Length; i += 2)
            {
                dt.Columns.Add((string)colonneValori[i], colonneValori[i + 1].GetType());
            }
            // The single row takes the value elements, at odd positions, in the same order as the
            // columns.
            dt.Rows.Add(Enumerable.Range(0, colonneValori.Length / 2).Select(i => colonneValori[i * 2 + 1]).ToArray());
            return DataUtils.GetZipFromTable(dt);
        }

        /// <summary>
        /// Header goes in first, lines second. A DataTable already inside another DataSet cannot be
        /// added again, which is why later calls send testata.Copy() when a header is reused.
        /// </summary>
        private static byte[] Documento(DataTable testata, DataTable righe)
        {
            var ds = new DataSet();
            ds.Tables.Add(testata);
            ds.Tables.Add(righe);
            return DataUtils.GetZipFromDS(ds);
        }

        /// <summary>
        /// Copies item, size index, ordered quantity and line number from each detail row. DocNum
        /// is copied only when the detail has that column, otherwise it is 0. The riscontrato
        /// callback supplies the counted quantity QtaRiscontro for each row.
        /// </summary>
        private static DataTable RigheRiscontro(DataTable dettaglio, Func<DataRow, int> riscontrato)
        {
            var righe = new DataTable("RIGHE");
            righe.Columns.Add("ItemCode", typeof(string));
            righe.Columns.Add("INDTAG", typeof(int));
            righe.Columns.Add("Qta", typeof(int));
            righe.Columns.Add("QtaRiscontro", typeof(int));
            righe.Columns.Add("LineNum", typeof(int));
            righe.Columns.Add("DocNum", typeof(int));
            foreach (DataRow r in dettaglio.Rows)
            {
                righe.Rows.Add(r["ItemCode"].ToString(), Convert.ToInt32(r["INDTAG"]), Convert.ToInt32(r["Qta"]), riscontrato(r),
                    Convert.ToInt32(r["LineNum"]), dettaglio.Columns.Contains("DocNum") ? Convert.ToInt32(r["DocNum"]) : 0);
            }
            return righe;
        }

        /// <summary>
        /// One-row header: arrival warehouse, entry of the document being counted, its object type
        /// as a string, and a fixed note.
        /// </summary>
        private static DataTable TestataRiscontro(string arrivo, int documento, string objType)
        {
            var t = new DataTable("TESTATA");
            t.Columns.Add("ArrivoWhsCode", typeof(string));
            t.Columns.Add("Documento", typeof(int));
            t.Columns.Add("ObjType", typeof(string));
            t.Columns.Add("Note", typeof(string));
            t.Rows.Add(arrivo, documento, objType, "riscontro di prova");
            return t;
        }

        /// <summary>
        /// The causale is always TF and the date is today. The CONTROLLOGIACENZA column exists only
        /// when a stock check is wanted, and is then set to "Y".
        /// </summary>
        private static DataTable TestataTrasferimento(string whsTo, string docNum, bool controlloGiacenza)
        {
            var t = new DataTable("TESTATA");
            t.Columns.Add("WhsTo", typeof(string));
            t.Columns.Add("DocNum", typeof(string));
            t.Columns.Add("Causale", typeof(string));
            t.Columns.Add("DataDoc", typeof(DateTime));
            if (controlloGiacenza)
            {
                t.Columns.Add("CONTROLLOGIACENZA", typeof(string));
            }
            // Rows.Add fills only the first four columns, so the optional fifth column stays null
            // until it is set just below.
            DataRow r = t.Rows.Add(whsTo, docNum, "TF", DateTime.Today);
            if (controlloGiacenza)
            {
                r["CONTROLLOGIACENZA"] = "Y";
            }
            return t;
        }

        /// <summary>
        /// A single line (item, size index, decimal quantity) shared by transfers, order fulfilment
        /// and intercompany moves.
        /// </summary>
        private static DataTable RigaTrasferimento(string item, int indtag, decimal qta)
        {
            var righe = new DataTable("RIGHE");
            righe.Columns.Add("ItemCode", typeof(string));
            righe.Columns.Add("INDTAG", typeof(int));
            righe.Columns.Add("Qta", typeof(decimal));
            righe.Rows.Add(item, indtag, qta);
            return righe;
        }

        [Fact]
        public void CausaliVettoriFornitoriEListeMagazzini()
        {
            // GetCausali and GetVettori are called on the logistics channel, so they go through
            // ConToken directly with that channel instead of through W.
            Assert.Contains("TF", Tabella(ConToken(logistica, token, () => logistica.GetCausali())).AsEnumerable().Select(r => (string)r["CausaleCod"]));
            Assert.Contains("V00001", Tabella(ConToken(logistica, token, () => logistica.GetVettori())).AsEnumerable().Select(r => (string)r["CardCode"]));
            Assert.Contains("RF", Tabella(W(() => warehouse.GetCausali())).AsEnumerable().Select(r => (string)r["CausaleCod"]));
            // Transfer causali are asked for per destination: for 03 they include TF and not XX,
            // and for 02 the list is empty.
            var trasf = Tabella(W(() => warehouse.GetCausaliTrasferimento("03"))).AsEnumerable().Select(r => (string)r["Code"]).ToList();
            Assert.Contains("TF", trasf);
            Assert.DoesNotContain("XX", trasf);
            Assert.Empty(Tabella(W(() => warehouse.GetCausaliTrasferimento("02"))).Rows.Cast<DataRow>());
            Assert.Contains("F00001", Tabella(W(() => warehouse.GetFornitori())).AsEnumerable().Select(r => (string)r["CardCode"]));

            // Keeps WhsCode values in the order returned, so the Assert.Equal checks below also
            // fix the order of the lists.
            Func<byte[], string[]> magazzini = z => Tabella(z).AsEnumerable().Select(r => (string)r["WhsCode"]).ToArray();
            Assert.Contains("03", magazzini(W(() => warehouse.GetListWhsDestinazione())));
            Assert.DoesNotContain("02", magazzini(W(() => warehouse.GetListWhsDestinazione())));
            Assert.Contains("01", magazzini(W(() => warehouse.GetListWhsStessaPIVA())));
            Assert.Equal(new[] { "03" }, magazzini(W(() => warehouse.GetWhsDestinazione("demo"))));
            Assert.Equal(new[] { "R01" }, magazzini(W(() => warehouse.GetWhsDestinazioneIntercompany())));
            Assert.Equal(new[] { "02", "03" }, magazzini(W(() => warehouse.GetListAvailableWhs("demo"))));
            Assert.Equal(new[] { "01", "02", "03" }, magazzini(W(() => warehouse.GetListGiacWhs("demo"))));
            Assert.Contains("VI02", magazzini(W(() => warehouse.GetListWhs())));
            // Only the first warehouse of the return list is checked.
            Assert.Equal("01", magazzini(W(() => warehouse.GetMagazziniReso()))[0]);
            Assert.Equal("01", W(() => warehouse.GetMagazzinoDeposito()));
        }

        [Fact]
        public void RiscontroTrasferimentoConUnaRigaCorta()
        {
            // Unique number so that the Single lookups below find exactly this shipment.
            string numDoc = Unico("SV");
            // Two pieces of size 1 and three of size 2 in transit to VI02.
            MerceInArrivo("VI02", numDoc, 100002, 2, 3);
            int negozioPrima = Giacenza4S("02", 100002, 2);

            // Single throws if the shipment is missing or listed twice.
            DataRow doc = Tabella(W(() => warehouse.GetAllDocDaRiscontrare())).AsEnumerable().Single(r => (string)r["DocNum"] == numDoc);
            // 2 + 3 pieces seeded by MerceInArrivo.
            Assert.Equal(5, Convert.ToInt32(doc["TotQta"]));
            int docEntry = Convert.ToInt32(doc["DocEntry"]);
            // ObjType is passed as the string "67", matching the type inferred by Richiesta.
            DataTable dettaglio = Tabella(W(() => warehouse.GetDettaglioDocDaRiscontrareWithObjType(Richiesta("DocEntry", docEntry, "ObjType", "67"))));
            // ogni riga con la sua misura (taglie JNS: 1 = 44, 2 = 46)
            Assert.Equal(new[] { "1:44", "2:46" }, dettaglio.AsEnumerable().Select(r => r["INDTAG"] + ":" + r["Misura"]).OrderBy(x => x).ToArray());

            // La taglia 2 arriva con un pezzo in meno.
            DataTable righe = RigheRiscontro(dettaglio, r => Convert.ToInt32(r["INDTAG"]) == 2 ? Convert.ToInt32(r["Qta"]) - 1 : Convert.ToInt32(r["Qta"]));
            // Counted quantities are 2 for size 1 and 3 - 1 = 2 for size 2.
            BoolServiceResult esito = W(() => warehouse.WriteRiscontroWithObjType(Documento(TestataRiscontro("VI02", docEntry, "67"), righe)));
            Assert.True(esito.Result);

            Assert.DoesNotContain(numDoc, Tabella(W(() => warehouse.GetAllDocDaRiscontrare())).AsEnumerable().Select(r => (string)r["DocNum"]));
            Assert.Contains(numDoc, Tabella(W(() => warehouse.GetAllDocRiscontrati(Richiesta("Data", DateTime.Today)))).AsEnumerable().Select(r => (string)r["DocNum"]));
            // Store 02 gains the whole 3 shipped pieces of size 2 even though only 2 were counted.
            // The missing piece is handled by the transfer order checked next.
            Assert.Equal(negozioPrima + 3, Giacenza4S("02", 100002, 2));

            // La differenza diventa un ordine di trasferimento da approvare: il pezzo mancante torna dal negozio al viaggiante.
            DataRow ordine = Tabella(W(() => warehouse.GetOrdiniTrasferimento(false))).AsEnumerable().OrderBy(r => Convert.ToInt32(r["DocEntry"])).Last();
            Assert.Equal("NEG02VI", ordine["CardCode"]);
            // The order has exactly one line: the single missing piece of size 2 of item 100002.
            DataRow riga = Tabella(W(() => warehouse.GetDettaglioOrdiniTrasferimento(Convert.ToInt32(ordine["DocEntry"])))).AsEnumerable().Single();
            Assert.Equal("100002", riga["ItemCode"]);
            Assert.Equal(2, Convert.ToInt32(riga["INDTAG"]));
            Assert.Equal(1m, Convert.ToDecimal(riga["Qta"]));

            // Il negozio evade l'ordine: il pezzo torna al viaggiante e l'ordine si chiude.
            int negozioOra = Giacenza4S("02", 100002, 2);
            // Fulfilling from an order needs only the order's DocEntry in the header.
            var testata = new DataTable("TESTATA");
            testata.Columns.Add("DocEntry", typeof(int));
            testata.Rows.Add(Convert.ToInt32(ordine["DocEntry"]));
            // Result 1 marks the transfer as written.
            DocServiceResult evaso = W(() => warehouse.WriteStockTransferDaOrdine(Documento(testata, RigaTrasferimento("100002", 2, 1))));
            Assert.Equal(1, evaso.Result);
            // The returned piece leaves store 02.
            Assert.Equal(negozioOra - 1, Giacenza4S("02", 100002, 2));
            // The fulfilled order drops out of the open list.
            Assert.DoesNotContain(Tabella(W(() => warehouse.GetOrdiniTrasferimento(false))).AsEnumerable(), r => Convert.ToInt32(r["DocEntry"]) == Convert.ToInt32(ordine["DocEntry"]));
            // A second fulfilment of the same order is refused with a message containing "già
            // evaso". The header is copied because the original table already belongs to a
            // DataSet.
            Assert.Contains("già evaso", Errore(() => W(() => warehouse.WriteStockTransferDaOrdine(Documento(testata.Copy(), RigaTrasferimento("100002", 2, 1))))));
        }

        [Fact]
        public void RiscontroEliminatoTornaDaRiscontrare()
        {
            string numDoc = Unico("SV");
            // One piece of each size in transit to VI02.
            MerceInArrivo("VI02", numDoc, 100002, 1, 1);
            int docEntry = Convert.ToInt32(Tabella(W(() => warehouse.GetAllDocDaRiscontrare())).AsEnumerable().Single(r => (string)r["DocNum"] == numDoc)["DocEntry"]);
            // The variant without ObjType is used here, and the full ordered quantity is counted.
            DataTable dettaglio = Tabella(W(() => warehouse.GetDettaglioDocDaRiscontrare(Richiesta("DocEntry", docEntry))));
            Assert.True(W(() => warehouse.WriteRiscontro(Documento(TestataRiscontro("VI02", docEntry, "67"), RigheRiscontro(dettaglio, r => Convert.ToInt32(r["Qta"]))))).Result);

            // The DocEntry to delete is the one in the counted list, read from there instead of
            // reusing the entry of the pending shipment.
            DataRow riscontrato = Tabella(W(() => warehouse.GetAllDocRiscontrati(Richiesta("Data", DateTime.Today)))).AsEnumerable().Single(r => (string)r["DocNum"] == numDoc);
            // After deletion the shipment is expected back in the plain to-count list, not only in
            // the "All" list.
            Assert.True(W(() => warehouse.EliminaRiscontro(Convert.ToInt32(riscontrato["DocEntry"]))));
            Assert.Contains(numDoc, Tabella(W(() => warehouse.GetDocDaRiscontrare())).AsEnumerable().Select(r => (string)r["DocNum"]));
        }

        [Fact]
        public void RiscontroContoVendita()
        {
            // Consignment documents use their own prefix and are looked up through the CV variants
            // of the calls.
            string numDoc = Unico("CV");
            // Only two pieces of size 2 in transit to VCV02; size 1 gets nothing.
            MerceInArrivo("VCV02", numDoc, 100002, 0, 2);
            // Stock is checked on CV02, the warehouse that receives what arrives at VCV02.
            int contoVenditaPrima = Giacenza4S("CV02", 100002, 2);
            DataRow doc = Tabella(W(() => warehouse.GetAllDocDaRiscontrareCV())).AsEnumerable().Single(r => (string)r["DocNum"] == numDoc);
            Assert.Contains(numDoc, Tabella(W(() => warehouse.GetDocDaRiscontrareCV())).AsEnumerable().Select(r => (string)r["DocNum"]));
            int docEntry = Convert.ToInt32(doc["DocEntry"]);
            DataTable dettaglio = Tabella(W(() => warehouse.GetDettaglioDocDaRiscontrareCVWithObjType(Richiesta("DocEntry", docEntry, "ObjType", "67"))));
            // The first detail row carries the two pieces of size 2.
            Assert.Equal(2, Convert.ToInt32(dettaglio.Rows[0]["Qta"]));

            Assert.True(W(() => warehouse.WriteRiscontroCVWithObjType(Documento(TestataRiscontro("VCV02", docEntry, "67"), RigheRiscontro(dettaglio, r => Convert.ToInt32(r["Qta"]))))).Result);
            // Counting everything adds both pieces to CV02, size 2.
            Assert.Equal(contoVenditaPrima + 2, Giacenza4S("CV02", 100002, 2));
        }

        [Fact]
        public void RigheDaRiscontrareDalTrasferimentoSapConGliAltriAddOn()
        {
            // Con gli add-on DA e TnL le righe sono quelle del trasferimento SAP verso il magazzino d'arrivo del negozio.
            int docEntry = Convert.ToInt32(Sql("SBODEMO", @"DECLARE @e int = (SELECT MAX(v) FROM (SELECT ISNULL(MAX(DocEntry), 0) + 1 AS v FROM OWTR UNION ALL SELECT ISNULL(MAX(ID), 0) + 1 FROM [4S_DA_RISCONTRARE]) x);
                INSERT INTO OWTR (DocEntry, DocNum, ObjType, Filler, ToWhsCode, DocDate) VALUES (@e, @e, '67', '01', 'VI02', GETDATE());
                INSERT INTO WTR1 (DocEntry, LineNum, ObjType, ItemCode, Quantity, WhsCode, FromWhsCod, U_INDTAG) VALUES (@e, 0, '67', '100003', 2, 'VI02', '01', 2);
                INSERT INTO WTR1 (DocEntry, LineNum, ObjType, ItemCode, Quantity, WhsCode, FromWhsCod, U_INDTAG) VALUES (@e, 1, '67', '100004', 1, 'VCV02', '01', 3);
                SET IDENTITY_INSERT [4S_DA_RISCONTRARE] ON;
                INSERT INTO [4S_DA_RISCONTRARE] (ID, cd_magcap, cd_tipdoc, NumDoc, Collo, datadoc, cd_magDes) VALUES (@e, 'VI02', '67', CAST(@e AS nvarchar(50)), 0, GETDATE(), '01');
                SET IDENTITY_INSERT [4S_DA_RISCONTRARE] OFF;
                SELECT @e"));
            // Each detail row is flattened to "warehouse item quantity size label" so that the
            // whole result can be compared as one array.
            Func<byte[], string[]> righe = zip => Tabella(zip).AsEnumerable().Select(r => r["whscode"] + " " + r["ItemCode"] + " " + r["Qta"] + " " + r["Misura"]).ToArray();
            // Current add-on setting for the company, saved so the finally block can put it back.
            object addOn = Sql("BELVATRO_COMMON", "SELECT SuitAddOnType FROM PELBEVO_SYNC_AZIENDA WHERE Azienda = 'SBODEMO'");
            try
            {
                // Setting 4: the normal detail returns only the VI02 line and the CV detail
                // returns only the VCV02 line, each with its size label.
                Sql("BELVATRO_COMMON", "UPDATE PELBEVO_SYNC_AZIENDA SET SuitAddOnType = 4 WHERE Azienda = 'SBODEMO'");
                Assert.Equal(new[] { "VI02 100003 2 M" }, righe(W(() => warehouse.GetDettaglioDocDaRiscontrareWithObjType(Richiesta("DocEntry", docEntry, "ObjType", "67")))));
                Assert.Equal(new[] { "VCV02 100004 1 48" }, righe(W(() => warehouse.GetDettaglioDocDaRiscontrareCVWithObjType(Richiesta("DocEntry", docEntry, "ObjType", "67")))));
                // Setting 7 is checked with the plain call without ObjType, and it gives the same
                // VI02 line.
                Sql("BELVATRO_COMMON", "UPDATE PELBEVO_SYNC_AZIENDA SET SuitAddOnType = 7 WHERE Azienda = 'SBODEMO'");
                Assert.Equal(new[] { "VI02 100003 2 M" }, righe(W(() => warehouse.GetDettaglioDocDaRiscontrare(Richiesta("DocEntry", docEntry)))));
            }
            finally
            {
                // A null parameter value would not be sent as SQL NULL, so a missing setting is
                // restored as DBNull.Value.
                Sql("BELVATRO_COMMON", "UPDATE PELBEVO_SYNC_AZIENDA SET SuitAddOnType = @t WHERE Azienda = 'SBODEMO'", "@t", addOn ?? DBNull.Value);
            }
        }

        [Fact]
        public void RiscontroOrdineFornitore()
        {
            // Order numbers fall in 600000–699999, taken from the clock.
            int numOrd = 600000 + (int)(DateTime.Now.Ticks % 100000);
            // Two pieces of size 1 and one of size 3 for store 02: three pieces on two lines.
            Sql("MINEZO_SBODEMO", "INSERT INTO OrdAfo (NumOrd, NRiga, Frazio, DataOrd, Cd_ana, RagSoc, Cd_MagCap, Id_Barcode, Tg1, Tg3, TotaleCapi) VALUES (@n, 1, 0, @d, 'F00001', 'Tessuti Lombardi S.p.A.', '02', 100002, 2, 1, 3)",
                "@n", numOrd, "@d", DateTime.Today);
            // Stock of size 3 before any count.
            int prima = Giacenza4S("02", 100002, 3);

            DataRow ordine = Tabella(W(() => warehouse.GetAllOrdDaRiscontrare("22"))).AsEnumerable().Single(r => r["DocNum"].ToString() == numOrd.ToString());
            Assert.Equal("F00001", ordine["CardCode"]);
            int docEntry = Convert.ToInt32(ordine["DocEntry"]);
            DataTable dettaglio = Tabella(W(() => warehouse.GetDettaglioOrdDaRiscontrareWithObjType(Richiesta("DocEntry", docEntry, "ObjType", "22"))));
            Assert.Equal(2, dettaglio.Rows.Count);

            // Adds a delivery note number and tax date to the header. It fetches the detail again
            // on each call, so a second count works on what is still open.
            Func<int, Func<DataRow, int>, DocServiceResult> riscontra = (entry, qta) =>
            {
                DataTable testata = TestataRiscontro("02", entry, "22");
                testata.Columns.Add("NUMDDT", typeof(string));
                testata.Columns.Add("TaxDate", typeof(DateTime));
                testata.Rows[0]["NUMDDT"] = "DDT-" + numOrd;
                testata.Rows[0]["TaxDate"] = DateTime.Today;
                DataTable righe = Tabella(W(() => warehouse.GetDettaglioOrdDaRiscontrareWithObjType(Richiesta("DocEntry", entry, "ObjType", "22"))));
                return W(() => warehouse.WriteRiscontroOrdWithObjType(Documento(testata, RigheRiscontro(righe, qta))));
            };
            // un primo riscontro con un pezzo della taglia 1: l'ordine resta da riscontrare per il resto
            Assert.Equal(1, riscontra(docEntry, r => Convert.ToInt32(r["INDTAG"]) == 1 ? 1 : 0).Result);
            // The order is looked up again by its number after the partial count, and its DocEntry
            // is taken from this fresh row.
            ordine = Tabella(W(() => warehouse.GetAllOrdDaRiscontrare("22"))).AsEnumerable().Single(r => r["DocNum"].ToString() == numOrd.ToString());
            // 3 ordered - 1 counted = 2 still to count.
            Assert.Equal(2, Convert.ToInt32(ordine["TotQta"]));

            // The second count takes the full remaining quantity of each row.
            Assert.Equal(1, riscontra(Convert.ToInt32(ordine["DocEntry"]), r => Convert.ToInt32(r["Qta"])).Result);
            // Only the size-3 piece reaches this size column; the size-1 pieces went to Tg1.
            Assert.Equal(prima + 1, Giacenza4S("02", 100002, 3));
            // Once fully counted, the order leaves the to-count list.
            Assert.DoesNotContain(Tabella(W(() => warehouse.GetAllOrdDaRiscontrare("22"))).AsEnumerable(), r => r["DocNum"].ToString() == numOrd.ToString());
        }

        [Fact]
        public void PackingListScrittaLettaNumerataEliminata()
        {
            // Clock-based entry in 900000–999999, so packages from earlier runs do not interfere.
            int docEntry = 900000 + (int)(DateTime.Now.Ticks % 100000);
            // Builds one package of the document: header numbered n and two size lines (two pieces
            // of size 1, one of size 2).
            Func<int, byte[]> collo = n =>
            {
                var t = new DataTable("TESTATA");
                foreach (var c in new[] { "DocEntry", "DocNum", "PackageNum", "WeightUnit", "HeightUnit", "WidthUnit", "LengthUnit", "LogInstanc" })
                    t.Columns.Add(c, typeof(int));
                foreach (var c in new[] { "Weight", "Height", "Width", "Length" })
                    t.Columns.Add(c, typeof(decimal));
                t.Columns.Add("PackageTyp", typeof(string));
                t.Columns.Add("ObjType", typeof(string));
                // Values follow the column order: eight ints, then the four decimal measures, then
                // package type and object type.
                t.Rows.Add(docEntry, docEntry, n, 1, 1, 1, 1, 0, 2.5m, 30m, 40m, 50m, "SCATOLA", "67");
                var taglie = new DataTable("TAGLIE");
                taglie.Columns.Add("ItemCode", typeof(string));
                taglie.Columns.Add("IndTag", typeof(int));
                taglie.Columns.Add("Quantity", typeof(decimal));
                taglie.Rows.Add("100001", 1, 2m);
                taglie.Rows.Add("100001", 2, 1m);
                return Documento(t, taglie);
            };

            // With no packages yet, numbering starts at 1.
            Assert.Equal(1, W(() => warehouse.GetNextPackNum(docEntry, "67")));
            Assert.True(W(() => warehouse.WritePackingList(collo(1))));
            Assert.True(W(() => warehouse.WritePackingList(collo(2))));
            // Two packages written, so the next number is 3.
            Assert.Equal(3, W(() => warehouse.GetNextPackNum(docEntry, "67")));
            DataTable letta = Tabella(W(() => warehouse.GetPackingList(docEntry, "67")));
            // Two packages times two size lines each.
            Assert.Equal(4, letta.Rows.Count);
            Assert.Equal(2m, Convert.ToDecimal(letta.AsEnumerable().First(r => Convert.ToInt32(r["PackageNum"]) == 1 && Convert.ToInt32(r["IndTag"]) == 1)["Quantity"]));

            Assert.True(W(() => warehouse.EliminaPack(docEntry, "67", 2)));
            // With package 2 deleted and only package 1 left, the next number is 2 again.
            Assert.Equal(2, W(() => warehouse.GetNextPackNum(docEntry, "67")));
            Assert.True(W(() => warehouse.EliminaPacks(docEntry, "67")));
            Assert.Empty(Tabella(W(() => warehouse.GetPackingList(docEntry, "67"))).Rows.Cast<DataRow>());
            // An unknown object type is refused with "non gestito".
            Assert.Contains("non gestito", Errore(() => W(() => warehouse.GetNextPackNum(docEntry, "999"))));
        }

        [Fact]
        public void TrasferimentoANegozioERicercaDelDocumento()
        {
            string docNum = Unico("T");
            int partenzaPrima = Giacenza4S("02", 100001, 1);
            // One piece of size 1 from store 02 to 03, with the stock check switched on.
            DocServiceResult esito = W(() => warehouse.WriteStockTransfer(Documento(TestataTrasferimento("03", docNum, true), RigaTrasferimento("100001", 1, 1))));
            Assert.Equal(1, esito.Result);
            // The moved piece leaves store 02.
            Assert.Equal(partenzaPrima - 1, Giacenza4S("02", 100001, 1));

            // The transfer is found by the same four keys it was written with.
            Assert.True(W(() => warehouse.CheckTransfRecordExists(Richiesta("Causale", "TF", "DataDoc", DateTime.Today, "DocNum", docNum, "WhsTo", "03"))));
            // A fresh document number with the same other keys is not found.
            Assert.False(W(() => warehouse.CheckTransfRecordExists(Richiesta("Causale", "TF", "DataDoc", DateTime.Today, "DocNum", Unico("X"), "WhsTo", "03"))));
        }

        [Fact]
        public void TrasferimentoRifiutatoSenzaGiacenza()
        {
            // Stock of size 4 in store 02 before the attempt.
            int prima = Giacenza4S("02", 100001, 4);
            // 999 pieces with the stock check on are refused.
            string errore = Errore(() => W(() => warehouse.WriteStockTransfer(Documento(TestataTrasferimento("03", Unico("T"), true), RigaTrasferimento("100001", 4, 999)))));
            Assert.Contains("Giacenza mancante", errore);
            // A refused transfer leaves stock unchanged.
            Assert.Equal(prima, Giacenza4S("02", 100001, 4));
        }

        [Fact]
        public void RichiestaArticoloDiventaOrdineOTrasferimento()
        {
            // Senza causale di richiesta diretta: un ordine di trasferimento dal magazzino richiesto, tra la merce richiesta.
            int righePrima = Tabella(W(() => warehouse.GetListMerceRichiesta())).Rows.Count;
            // Item 100002, size 2, one piece, requested from warehouse 01.
            BoolServiceResult esito = W(() => warehouse.RichiediArticolo("100002", 2, 1, "demo", "01"));
            Assert.True(esito.Result);
            DataTable merce = Tabella(W(() => warehouse.GetListMerceRichiesta()));
            Assert.Equal(righePrima + 1, merce.Rows.Count);
            // The newest request (highest DocEntry) is the one just made: from 01 and already
            // approved.
            DataRow richiesta = merce.AsEnumerable().OrderBy(r => Convert.ToInt32(r["DocEntry"])).Last();
            Assert.Equal("01", richiesta["WhsFrom"]);
            Assert.Equal("Y", richiesta["Approvato"]);

            // Quantità nulla: nessuna riga da ordinare.
            Assert.False(W(() => warehouse.RichiediArticolo("100002", 2, 0, "demo", "01")).Result);

            // Con la causale di richiesta diretta: la merce arriva subito dal magazzino richiesto.
            string valore = BelvaTro.Common.SAP.cryptographic.Encrypt("TF", "<PASS_PHRASE>", "<SALT_VALUE>", 4, "<INIT_VECTOR_16>", 256);
            // The setting is stored as the encrypted form of "TF" produced by the shared
            // cryptographic helper. The finally block deletes it so other tests keep the default
            // behaviour.
            Sql("SBODEMO", "INSERT INTO PELBEVO_Config2 (CHIAVE, VALORE) VALUES ('CausRichiestaDiretta', @v)", "@v", valore);
            try
            {
                // Stock of size 2 in store 02 before the direct request.
                int negozioPrima = Giacenza4S("02", 100002, 2);
                Assert.True(W(() => warehouse.RichiediArticolo("100002", 2, 1, "demo", "01")).Result);
                // The piece arrives in store 02 at once.
                Assert.Equal(negozioPrima + 1, Giacenza4S("02", 100002, 2));
                // No new requested-goods row: the count is still the one reached after the first
                // request.
                Assert.Equal(righePrima + 1, Tabella(W(() => warehouse.GetListMerceRichiesta())).Rows.Count);
            }
            finally
            {
                Sql("SBODEMO", "DELETE FROM PELBEVO_Config2 WHERE CHIAVE = 'CausRichiestaDiretta'");
            }
        }

        [Fact]
        public void MovimentoIntercompany()
        {
            // Intercompany moves send only the destination and a document number in the header.
            var testata = new DataTable("TESTATA");
            testata.Columns.Add("WhsTo", typeof(string));
            testata.Columns.Add("DocNum", typeof(string));
            testata.Rows.Add("R01", Unico("IC"));
            // Stock of size 1 in TRIC, where the moved piece is expected to land.
            int prima = Giacenza4S("TRIC", 100002, 1);
            DocServiceResult esito = W(() => warehouse.WriteMovIntercompany(Documento(testata, RigaTrasferimento("100002", 1, 1))));
            Assert.Equal(1, esito.Result);
            // InterCompany carries the object type "67" of the generated document.
            Assert.Equal("67", esito.InterCompany);
            Assert.Equal(prima + 1, Giacenza4S("TRIC", 100002, 1));
            // The header is changed to destination 03 inside the call itself and then copied,
            // because the original is already in a DataSet. That destination is refused with "non
            // appartiene".
            Assert.Contains("non appartiene", Errore(() => W(() =>
            {
                testata.Rows[0]["WhsTo"] = "03";
                return warehouse.WriteMovIntercompany(Documento(testata.Copy(), RigaTrasferimento("100002", 1, 1)));
            })));
        }

        [Fact]
        public void CompanySAPRaggiungibile()
        {
            // The service reports that the company database can be reached.
            Assert.True(W(() => warehouse.CheckSAPCompany()));
        }

        [Fact]
        public void RiscontroOrdineB2CDiventaConsegna()
        {
            // Un ordine cliente B2C da ritirare nel negozio (scritto come lo scriverebbe SAP).
            int docEntry = Convert.ToInt32(Sql("SBODEMO", "SELECT ISNULL(MAX(DocEntry), 0) + 1 FROM ORDR"));
            // Two open lines: two belts to collect in store 02 and one item in warehouse 01. The
            // key is one past the highest DocEntry in ORDR.
            Sql("SBODEMO", @"INSERT INTO ORDR (DocEntry, DocNum, DocDate, CardCode, CardName) VALUES (@e, @e, @d, 'C00001', 'Mario Rossi');
                             INSERT INTO RDR1 (DocEntry, LineNum, ItemCode, Dscription, Quantity, OpenQty, Price, WhsCode) VALUES
                                 (@e, 0, '100005', 'Cintura in pelle nera', 2, 2, 29.9, '02'), (@e, 1, '100003', 'Maglia', 1, 1, 39.9, '01')",
                "@e", docEntry, "@d", DateTime.Today);

            // Open orders to collect: the order counts 2 pieces, the quantity of its store-02
            // line.
            DataRow ordine = Tabella(W(() => warehouse.GetAllOrdB2C("17"))).AsEnumerable().Single(r => Convert.ToInt32(r["DocEntry"]) == docEntry);
            Assert.Equal(2m, Convert.ToDecimal(ordine["TotQta"]));
            // The order itself does not appear among the returnable documents.
            Assert.Empty(Tabella(W(() => warehouse.GetAllResiB2C("15"))).AsEnumerable().Where(r => Convert.ToInt32(r["DocEntry"]) == docEntry && (string)r["ObjType"] == "17"));
            // The detail holds only the store-02 line.
            DataTable dettaglio = Tabella(W(() => warehouse.GetDettaglioOrdB2CDaRiscontrareWithObjType(Richiesta("DocEntry", docEntry, "ObjType", "17"))));
            Assert.Equal("100005", dettaglio.AsEnumerable().Single()["ItemCode"]);

            // Collecting one piece creates a delivery; a positive Result is its DocEntry.
            DocServiceResult esito = W(() => warehouse.WriteRiscontroOrdB2CWithObjType(Documento(TestataRiscontro("02", docEntry, "17"), RigheRiscontro(dettaglio, r => 1))));
            Assert.True(esito.Result > 0);
            // The delivery is for the order's customer.
            Assert.Equal("C00001", Sql("SBODEMO", "SELECT CardCode FROM ODLN WHERE DocEntry = @e", "@e", esito.Result));
            // One piece is delivered from store 02, linked to the order through BaseEntry.
            Assert.Equal(1m, Convert.ToDecimal(Sql("SBODEMO", "SELECT SUM(Quantity) FROM DLN1 WHERE DocEntry = @e AND BaseEntry = @b AND WhsCode = '02'", "@e", esito.Result, "@b", docEntry)));
            // consegnato un pezzo su due l'ordine resta per il resto; consegnato tutto non è più da ritirare
            Func<int, DataRow> ordineB2C = e => Tabella(W(() => warehouse.GetAllOrdB2C("17"))).AsEnumerable().SingleOrDefault(r => Convert.ToInt32(r["DocEntry"]) == e);
            // One of two pieces delivered leaves one still open.
            Assert.Equal(1m, Convert.ToDecimal(ordineB2C(docEntry)["TotQta"]));
            // A second delivery of one piece closes the order.
            Assert.True(W(() => warehouse.WriteRiscontroOrdB2CWithObjType(Documento(TestataRiscontro("02", docEntry, "17"), RigheRiscontro(dettaglio, r => 1)))).Result > 0);
            // Fully delivered orders no longer appear, so SingleOrDefault returns null.
            Assert.Null(ordineB2C(docEntry));

            // la prima consegna è rendibile finché il cliente non la rende tutta
            int consegna = esito.Result;
            // A delivery counts as returnable while it is listed among the B2C returns.
            Func<bool> rendibile = () => Tabella(W(() => warehouse.GetAllResiB2C("15"))).AsEnumerable().Any(r => Convert.ToInt32(r["DocEntry"]) == consegna);
            Assert.True(rendibile());
            // The first delivery's lines are read as object type 15.
            DataTable daRendere = Tabella(W(() => warehouse.GetDettaglioOrdB2CDaRiscontrareWithObjType(Richiesta("DocEntry", consegna, "ObjType", "15"))));
            // Returning its single piece creates a positive result.
            Assert.True(W(() => warehouse.WriteRiscontroOrdB2CWithObjType(Documento(TestataRiscontro("02", consegna, "15"), RigheRiscontro(daRendere, r => 1)))).Result > 0);
            // After the return, the first delivery is no longer returnable.
            Assert.False(rendibile());
            // Object type 99 is refused with "non gestito".
            Assert.Contains("non gestito", Errore(() => W(() => warehouse.WriteRiscontroOrdB2CWithObjType(Documento(TestataRiscontro("02", docEntry, "99"), RigheRiscontro(dettaglio, r => 1))))));
        }
    }
}
