/*
 * Drives the BusinessPartner service through channels opened by ServerFixture, with a session
 * token. Test data is written directly into SBODEMO with Sql, and results are read back as zipped
 * DataTables. NuovaCard and NuovaTessera use random keys so repeated runs do not collide with rows
 * left behind. Con attaches the token to each service call. The last test skips the service: it
 * initializes CompanyManager from a temporary INI file and calls BusinessPartnerBL directly.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.SAP;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using BelvaTro.Common.Data;
using BelvaTro.Services.Server;
using Xunit;
using static BelvaTro.Tests.ServerFixture;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Clienti, fido e tessere sconto attraverso il servizio BusinessPartner.
    /// </summary>
    [Collection("server")]
    public class BusinessPartnerTests
    {
        private readonly IBusinessPartner bp;
        private readonly ICardSemplified semplificato;
        private readonly string token;

        public BusinessPartnerTests(ServerFixture server)
        {
            // xUnit builds a new instance for each test, so every test gets its own channels and
            // its own login token from Entra.
            bp = server.Canale<IBusinessPartner>("BusinessPartner");
            semplificato = server.Canale<ICardSemplified>("CardSemplified");
            token = server.Entra();
        }

        internal static void Sql(string sql, params object[] nomiValori)
        {
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString("SBODEMO")))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(sql, cn);
                for (int i = 0; i + 1 < nomiValori.Length; i += 2)
                    cmd.Parameters.AddWithValue((string)nomiValori[i], nomiValori[i + 1] ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Una card nuova del negozio 02 (tipo STD, fido standard 500), facoltativamente collegata a un capofamiglia.
        /// </summary>
        internal static long NuovaCard(long capofamiglia = 0, string cardId = "")
        {
            // Next(1, int.MaxValue) never returns int.MaxValue, so card numbers fall between
            // 5000000001 and 5000000000 + int.MaxValue - 1.
            long numCard = 5000000000L + new Random().Next(1, int.MaxValue);
            // Fido is 0 with FidoStandard 'Y', so the credit limit a test reads back comes from
            // the STD card type and not from this row.
            Sql(@"INSERT INTO PELBEVO_CARD (numCard, CardCode, tipoCard, nome, cognome, PersonaFisica, WhsCode, linkedCard, Fido, FidoStandard,
                  FidelityAttiva, ScontoRaggiunto, CardID, toSync, OnServer) VALUES (@n, '', 'STD', 'Prova', 'Test', 'Y', '02', @capo, 0, 'Y', 'Y', 0, @id, 'N', 1)",
                "@n", numCard, "@capo", capofamiglia, "@id", cardId);
            return numCard;
        }

        internal static byte[] Zip(DataTable dt)
        {
            return DataUtils.GetZipFromTable(dt);
        }

        /// <summary>
        /// Only NumCard, Fido and FidoStandard are set. The defaults are enough when the call needs
        /// just the card number, as GetStoricoFidi does.
        /// </summary>
        internal static byte[] CardZip(long numCard, decimal fido = 0, string fidoStandard = "N")
        {
            Card card = new Card { NumCard = numCard, Fido = fido, FidoStandard = fidoStandard };
            return Zip(DataUtils.GetDataTableFromObject(typeof(Card), card));
        }

        private static byte[] CardCode(string cardCode)
        {
            // A single-row table with one CardCode column, which is the input shape that GetSaldo
            // and IsBpValid read.
            DataTable dt = new DataTable("TABLE");
            dt.Columns.Add("CardCode", typeof(string));
            dt.Rows.Add(cardCode);
            return Zip(dt);
        }

        private T Con<T>(Func<T> chiamata)
        {
            // ConToken comes from ServerFixture and runs the call with this test's token.
            return ConToken(bp, token, chiamata);
        }

        [Fact]
        public void IndirizziDatiSaldoEFidoDelCliente()
        {
            DataTable fatturazione = DataUtils.GetDataTableFromZipBytes(Con(() => bp.GetIndirizzi("C00001", 'B')));
            Assert.Single(fatturazione.Rows);
            Assert.Equal("B", fatturazione.Rows[0]["AdresType"]);
            Assert.Equal("Milano", fatturazione.Rows[0]["City"]);
            // A partner with no ship-to ('S') address returns an empty table, not an error.
            Assert.Empty(DataUtils.GetDataTableFromZipBytes(Con(() => bp.GetIndirizzi("F00001", 'S'))).Rows);

            DataTable anagrafica = DataUtils.GetDataTableFromZipBytes(Con(() => bp.GetBP("C00001")));
            Assert.Equal("Mario Rossi", anagrafica.Rows[0]["CardName"]);

            // These values come from the seeded demo data: balance 150 for C00001, and limit 1000,
            // FidoStandard N and discount 5 for card 1000001.
            Assert.Equal(150m, Con(() => bp.GetSaldo(CardCode("C00001"))));
            Assert.Equal(1000m, Con(() => bp.GetFidoCard(1000001)));
            Assert.Equal("N", Con(() => bp.GetFidoStandard(1000001)));
            Assert.Equal(5m, Con(() => bp.GetScontoRaggiuntoCard(1000001)));
        }

        [Fact]
        public void IlFidoStandardVieneDalTipoCard()
        {
            long card = NuovaCard();
            Assert.Equal("Y", Con(() => bp.GetFidoStandard(card)));
            Assert.Equal(500m, Con(() => bp.GetFidoCard(card)));
        }

        [Fact]
        public void AumentoDelFidoNelloStorico()
        {
            long card = NuovaCard();
            // Setting an explicit limit switches FidoStandard from Y to N, as the next two
            // assertions check.
            Assert.True(Con(() => bp.AggiornaFido(CardZip(card, 800), "C01", "Cassiere Uno")));
            Assert.Equal(800m, Con(() => bp.GetFidoCard(card)));
            Assert.Equal("N", Con(() => bp.GetFidoStandard(card)));
            Assert.True(Con(() => bp.AggiornaFido(CardZip(card, 1200), "C02", "Cassiere Due")));

            // The history is newest first. Row 0 is the second raise, from 800 to 1200 by C02, and
            // row 1 is the first raise, from the type's 500 to 800.
            DataTable storico = DataUtils.GetDataTableFromZipBytes(Con(() => bp.GetStoricoFidi(CardZip(card))));
            Assert.Equal("PELBEVO_CARD_FIDOSTORICO", storico.TableName);
            Assert.Equal(2, storico.Rows.Count);
            Assert.Equal(1200m, Convert.ToDecimal(storico.Rows[0]["Fido"]));
            Assert.Equal(800m, Convert.ToDecimal(storico.Rows[0]["FidoPrecedente"]));
            Assert.Equal("C02", storico.Rows[0]["CassCode"]);
            // Il primo aumento parte dal fido standard del tipo card.
            Assert.Equal(500m, Convert.ToDecimal(storico.Rows[1]["FidoPrecedente"]));
        }

        [Fact]
        public void ValiditaDelCliente()
        {
            // A random CardCode keeps reruns from colliding with an existing OCRD row. frozenFor
            // 'Y' marks the partner as blocked.
            string frozen = "CF" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Sql("INSERT INTO OCRD (CardCode, CardName, CardType, frozenFor, validFor) VALUES (@c, 'Bloccato', 'C', 'Y', 'Y')", "@c", frozen);

            // Reads the ISVALID boolean from the first row. Unknown codes come back false, not as
            // an error.
            Func<string, bool> valido = code => (bool)DataUtils.GetDataTableFromZipBytes(Con(() => bp.IsBpValid(CardCode(code)))).Rows[0]["ISVALID"];
            Assert.True(valido("C00001"));
            Assert.False(valido("SCONOSCIUTO"));
            Assert.False(valido(frozen));
        }

        [Fact]
        public void RifiutiSuCardEClientiSconosciuti()
        {
            // Card 999 is never created, so every call on it must be refused. Errore from
            // ServerFixture returns the message of the failing call.
            Assert.Contains("non esiste", Errore(() => Con(() => bp.GetFidoCard(999))));
            Assert.Contains("non esiste", Errore(() => Con(() => bp.GetSaldo(CardCode("SCONOSCIUTO")))));
            Assert.Contains("non esiste", Errore(() => Con(() => bp.AggiornaFido(CardZip(999, 10), "C01", "Cassiere"))));
            long card = NuovaCard();
            Assert.Contains("negativo", Errore(() => Con(() => bp.AggiornaFido(CardZip(card, -1), "C01", "Cassiere"))));
            // The rejected negative limit leaves the card's history empty.
            Assert.Empty(DataUtils.GetDataTableFromZipBytes(Con(() => bp.GetStoricoFidi(CardZip(card)))).Rows);
        }

        [Fact]
        public void CardIdEsistente()
        {
            string cardId = "ID" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Assert.False(Con(() => bp.CardIDExists(cardId)));
            // This call runs without Con or a token.
            Assert.False(semplificato.CardIDExists(cardId));
            NuovaCard(0, cardId);
            Assert.True(Con(() => bp.CardIDExists(cardId)));
            // Il servizio senza sessione risponde allo stesso modo sulla società predefinita.
            Assert.True(semplificato.CardIDExists(cardId));
        }

        /// <summary>
        /// Creates a discount-card type (discount 15, spending limit 1000, the given Durata) and
        /// one card of that type for store 02. The type code is "T" plus barcode characters 2 to
        /// 11; for example, "TS" followed by 12 hex characters gives "T" followed by the first 10
        /// of them. When spesa is positive, a total spent is recorded against the barcode under a
        /// random NumCard.
        /// </summary>
        private static string NuovaTessera(string attiva = "Y", int durata = 1, DateTime? emissione = null, decimal spesa = 0)
        {
            string barcode = "TS" + Guid.NewGuid().ToString("N").Substring(0, 12);
            string tipo = "T" + barcode.Substring(2, 10);
            Sql("INSERT INTO SYS_TESSERE_CFG (Code, Descrizione, Sconto, Soglia, Durata, Validita, DatiObbligatori) VALUES (@t, 'Tessera di prova', 15, 1000, @d, 1, 'N')",
                "@t", tipo, "@d", durata);
            Sql("INSERT INTO SYS_TESSERE (NumTessera, Tipo, DataEmissione, Attiva, WhsCode) VALUES (@b, @t, @e, @a, '02')",
                "@b", barcode, "@t", tipo, "@e", emissione ?? DateTime.Today, "@a", attiva);
            if (spesa > 0)
                Sql("INSERT INTO SYS_TESSERASCONTO_TOTALE (NumCard, TesseraSconto, Totale) VALUES (@n, @b, @s)",
                    "@n", 6000000000L + new Random().Next(), "@b", barcode, "@s", spesa);
            return barcode;
        }

        private TesseraSconto Tessera(byte[] zip)
        {
            // The service returns the card as a zipped table, which is mapped back onto a
            // TesseraSconto object.
            return (TesseraSconto)DataUtils.GetObjectFormDataTable(typeof(TesseraSconto), DataUtils.GetDataTableFromZipBytes(zip));
        }

        [Fact]
        public void TesseraScontoDelNegozio()
        {
            // TS0200000001 is a discount card seeded in the demo data.
            TesseraSconto tessera = Tessera(Con(() => bp.GetTesseraScontoByBarcode("TS0200000001")));
            Assert.Equal("SCONTO10", tessera.Codice);
            Assert.Equal(10m, tessera.Sconto);
            Assert.Equal(2000m, tessera.LimiteSpesa);
            Assert.Equal("Y", tessera.Attivo);
            Assert.True(Con(() => bp.IsTesseraValida("TS0200000001")));
            Assert.Contains("non esiste", Errore(() => Con(() => bp.GetTesseraScontoByBarcode("TS-SCONOSCIUTA"))));
            Assert.False(Con(() => bp.IsTesseraValida("TS-SCONOSCIUTA")));
        }

        [Fact]
        public void AssociazioneDellaTesseraAlCliente()
        {
            string barcode = NuovaTessera();
            long card = NuovaCard();
            // A customer without a discount card gets an object with an empty Barcode, not an
            // error.
            Assert.Equal("", Tessera(Con(() => bp.GetTesseraSconto(card))).Barcode);
            Assert.True(Con(() => bp.IsTesseraValida(barcode)));

            Assert.True(Con(() => bp.AssociaTessera(barcode, card)));
            // associata a un cliente, non è più libera
            Assert.False(Con(() => bp.IsTesseraValida(barcode)));
            TesseraSconto tessera = Tessera(Con(() => bp.GetTesseraSconto(card)));
            Assert.Equal(barcode, tessera.Barcode);
            Assert.Equal(card, tessera.NumCardAssociato);
            Assert.Equal(15m, tessera.Sconto);

            long altra = NuovaCard();
            // A card that is already linked to one customer cannot be linked to another. An
            // unknown customer (999) is refused even with a new card.
            Assert.Contains("già associata", Errore(() => Con(() => bp.AssociaTessera(barcode, altra))));
            Assert.Contains("non esiste", Errore(() => Con(() => bp.AssociaTessera(NuovaTessera(), 999))));
        }

        [Fact]
        public void TessereNonValide()
        {
            // An inactive card is never valid.
            Assert.False(Con(() => bp.IsTesseraValida(NuovaTessera(attiva: "N"))));
            // Sei mesi dal primo utilizzo (qui la data di emissione): scaduta dopo un anno.
            Assert.False(Con(() => bp.IsTesseraValida(NuovaTessera(durata: 4, emissione: DateTime.Today.AddYears(-1)))));
            // With the same Durata, a card issued two months ago is still inside the window.
            Assert.True(Con(() => bp.IsTesseraValida(NuovaTessera(durata: 4, emissione: DateTime.Today.AddMonths(-2)))));
            // Fino a esaurimento del limite di spesa (1000).
            Assert.False(Con(() => bp.IsTesseraValida(NuovaTessera(spesa: 1000))));
            // With a limit of 1000, a total of 999 is still valid while 1000 is not, so the card
            // runs out when the total reaches the limit.
            Assert.True(Con(() => bp.IsTesseraValida(NuovaTessera(spesa: 999))));

            string scaduta = NuovaTessera(durata: 4, emissione: DateTime.Today.AddYears(-1));
            // A card that is no longer valid cannot be linked; the refusal says "scaduta".
            Assert.Contains("scaduta", Errore(() => Con(() => bp.AssociaTessera(scaduta, NuovaCard()))));
        }

        /// <summary>
        /// La card con il suo business partner SAP, scritto con la DI API dalla classe del cliente: come la crea e
        /// l'aggiorna la vendita quando l'azienda ha Card2BP (qui il BL con le company del file INI del server DI).
        /// </summary>
        [Fact]
        public void CardCreataEAggiornataConIlBusinessPartnerSAP()
        {
            // The lock and the Initialized check make sure only one test initializes the
            // CompanyManager singleton.
            lock (typeof(CompanyManager))
            {
                if (!CompanyManager.GetInstance().Initialized)
                {
                    string ini = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "belvatro-di.ini");
                    // The INI file reuses the data source of the SBODEMO connection string, so the
                    // business-partner writes and the direct SQL reads hit the same server.
                    System.IO.File.WriteAllText(ini, "[PELBEVO_DI_SERVER]\nSQLSERVER=" + new SqlConnectionStringBuilder(SqlServerFixture.ConnectionString("SBODEMO")).DataSource
                        + "\nSQLUSER=sa\nSQLPASS=belvatro\nSAP_COMPANY=SBODEMO\nSAPUSER=manager\nSAPPASSW=manager\n");
                    CompanyManager.GetInstance().Inizialize(ini);
                }
            }
            BusinessPartnerBL bl = BLManagerTests.Manager().GetBusinessManager<BusinessPartnerBL>();
            Assert.Equal("BusinessPartnerBLmineZo", bl.GetType().Name);
            // Points the business layer at the same SBODEMO database that the service reads.
            bl.SetDatabase(new SqlDatabase(SqlServerFixture.ConnectionString("SBODEMO")));

            DataTable dt = new DataTable("PELBEVO_CARD");
            // Copies existing card 1000001 so the row has every column with usable values. The
            // identity and contact fields are then replaced.
            using (SqlDataAdapter da = new SqlDataAdapter("SELECT * FROM PELBEVO_CARD WHERE numCard = 1000001", SqlServerFixture.ConnectionString("SBODEMO")))
                da.Fill(dt);
            DataRow row = dt.Rows[0];
            long numCard = 7000000000L + new Random().Next(1, int.MaxValue);
            row["numCard"] = numCard;
            // The empty CardCode is what makes CreaCard create a new business partner. On failure,
            // the assertion message lists the validation errors.
            row["CardCode"] = "";
            row["nome"] = "Giulia";
            row["cognome"] = "Bianchi";
            row["CoFi"] = "";
            row["via"] = "Corso Como";
            row["email"] = "giulia@example.com";

            Assert.True(bl.CreaCard(row, Soaid, true, false, false, false), string.Join("; ", bl.GetLastValidationErrors().ConvertAll(e => e.ErrorCode + " " + e.ErrorDescription)));
            string cardCode = bl.GetCardCode(numCard);
            // The business-partner code is "C" plus the card number; for example, 7000000123
            // becomes "C7000000123".
            Assert.Equal("C" + numCard, cardCode);
            Assert.True(bl.BPExists(cardCode));
            DataTable ocrd = DataUtils.GetDataTableFromZipBytes(Con(() => bp.GetBP(cardCode)));
            // CardName is built as surname, then first name.
            Assert.Equal("Bianchi Giulia", ocrd.Rows[0]["CardName"]);
            Assert.Equal("giulia@example.com", ocrd.Rows[0]["E_Mail"]);
            Assert.Equal("Corso Como", DataUtils.GetDataTableFromZipBytes(Con(() => bp.GetIndirizzi(cardCode, 'B'))).Rows[0]["Street"]);
            Assert.True((bool)DataUtils.GetDataTableFromZipBytes(Con(() => bp.IsBpValid(CardCode(cardCode)))).Rows[0]["ISVALID"]);

            // AggiornaCard receives the row with the CardCode just returned, which ties the update
            // to the partner that was created.
            row["CardCode"] = cardCode;
            row["email"] = "giulia.bianchi@example.com";
            Assert.True(bl.AggiornaCard(row, false, false, false), string.Join("; ", bl.GetLastValidationErrors().ConvertAll(e => e.ErrorCode + " " + e.ErrorDescription)));
            Assert.Equal("giulia.bianchi@example.com", DataUtils.GetDataTableFromZipBytes(Con(() => bp.GetBP(cardCode))).Rows[0]["E_Mail"]);

            // Una seconda card con lo stesso numero non si crea (il BP c'è già, la card pure).
            Assert.False(bl.CreaCard(row, Soaid, true, false, false, false));
        }
    }
}
