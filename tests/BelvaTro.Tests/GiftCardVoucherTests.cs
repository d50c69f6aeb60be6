/*
 * Builds requests the way the client does and drives the gift card and voucher services of the
 * running server, checking replies and refusals. Richiesta holds the shared helpers: random card
 * numbers and codes, zipped one-table requests, and unzipping of replies into a DataTable or
 * DataSet. GiftCardTests and VoucherTests each open their channel and session token in the
 * constructor. They use the BL classes only to convert business objects to and from the DataSets
 * the services exchange. Each test issues its own cards under fresh numbers and codes, so
 * card-filtered lists see only that test's records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Data;
using BelvaTro.Services.Server;
using Xunit;
using static BelvaTro.Tests.ServerFixture;
using GiftCardBL = BelvaTro.BusinessLayer.GiftCardBL;
using VoucherBL = BelvaTro.BusinessLayer.VoucherBL;
using GiftCard = BelvaTro.BusinessObjects.GiftCard;
using Voucher = BelvaTro.BusinessObjects.Voucher;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Richieste e risposte come le costruisce il client: tabelle zippate, DataSet dei convertitori di 003.
    /// </summary>
    internal static class Richiesta
    {
        /// <summary>
        /// A single Random shared by all tests. NuovaCard locks on it because Random is not
        /// thread-safe and test classes can run at the same time.
        /// </summary>
        private static readonly Random caso = new Random();

        /// <summary>
        /// Card numbers run from 9000000001 to 9000000000 + int.MaxValue − 1, since Next excludes
        /// its upper bound.
        /// </summary>
        public static long NuovaCard()
        {
            lock (caso)
                return 9000000000L + caso.Next(1, int.MaxValue);
        }

        /// <summary>
        /// The prefix followed by the first 12 hex digits of a new GUID in upper case, e.g. "GC"
        /// gives a 14-character code.
        /// </summary>
        public static string NuovoCodice(string prefisso)
        {
            return prefisso + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpper();
        }

        /// <summary>
        /// Una tabella di una riga per ogni array di valori, colonne dai nomi e dai tipi dei valori della prima riga.
        /// </summary>
        public static byte[] Tabella(string[] colonne, params object[][] righe)
        {
            // Column types come from the first row only. At least one row is required, and every
            // later row must hold values of compatible types in the same column order. The table
            // is always named RICHIESTA.
            DataTable dt = new DataTable("RICHIESTA");
            for (int c = 0; c < colonne.Length; c++)
                dt.Columns.Add(colonne[c], righe[0][c].GetType());
            foreach (object[] riga in righe)
                dt.Rows.Add(riga);
            return DataUtils.GetZipFromTable(dt);
        }

        /// <summary>
        /// For replies that hold a single table.
        /// </summary>
        public static DataTable Risposta(byte[] dati)
        {
            return DataUtils.GetDataTableFromZipBytes(dati);
        }

        /// <summary>
        /// For replies that hold a DataSet, the form the BL converters read.
        /// </summary>
        public static DataSet RispostaDS(byte[] dati)
        {
            return DataUtils.GetDSFromZipBytes(dati);
        }
    }

    /// <summary>
    /// Gift card attraverso il server in esecuzione, con il contratto IGiftCard.
    /// </summary>
    [Collection("server")]
    public class GiftCardTests
    {
        private readonly IGiftCard gift;
        private readonly string token;
        /// <summary>
        /// Used only to convert GiftCard objects to and from DataSets; it is never bound to a
        /// database here.
        /// </summary>
        private readonly GiftCardBL conv = new GiftCardBL();

        public GiftCardTests(ServerFixture server)
        {
            gift = server.Canale<IGiftCard>("GiftCard");
            token = server.Entra();
        }

        private R Chiama<R>(Func<R> chiamata)
        {
            return ConToken(gift, token, chiamata);
        }

        /// <summary>
        /// Issues one gift card with a single issue movement paid in cash for the full amount and
        /// returns the new ID from the GIFTCARD reply table. codice goes into Gift_ID (empty by
        /// default), tipo defaults to GC02, and aggcont is copied to the movement's AGGCONT. A new
        /// GUID per movement keeps UIDs distinct.
        /// </summary>
        private int Emetti(long numCard, decimal importo, string codice = "", string tipo = "GC02", int aggcont = 0)
        {
            GiftCard card = new GiftCard
            {
                NumCard = numCard, Nome = "Anna", Cognome = "Verdi", Gift_ID = codice, Descrizione = "Regalo " + numCard,
                magazzino = "02", TipoGiftCard = tipo, DataEmissione = DateTime.Now,
                Movimenti = new List<GiftCard_Mov>
                {
                    new GiftCard_Mov
                    {
                        Importo = importo, Note = "emissione", CassCode = "C1", CassName = "Cassiere", Data = DateTime.Now, Magazzino = "02",
                        AGGCONT = aggcont, UID = Guid.NewGuid().ToString(),
                        TipoPagamento = new List<GiftCard_Pag> { new GiftCard_Pag { CODPAG = "CONT", Importo = importo, NumCassa = 1, Data = DateTime.Now, Magazzino = "02" } }
                    }
                }
            };
            // The card is turned into the client DataSet by the converter, then zipped.
            byte[] risposta = Chiama(() => gift.EmettiGiftCard(DataUtils.GetZipFromDS(conv.GetDSFromGiftCard(card))));
            DataTable dt = Richiesta.Risposta(risposta);
            Assert.Equal("GIFTCARD", dt.TableName);
            return (int)dt.Rows[0]["ID"];
        }

        /// <summary>
        /// Lists the gift cards of a card number. With conResiduo true only cards with a balance
        /// left come back, as the use-up case shows.
        /// </summary>
        private List<ElencoGiftCard> Elenco(long numCard, bool conResiduo = false)
        {
            byte[] r = Chiama(() => gift.GetElencoGiftCard(Richiesta.Tabella(new[] { "NUMCARD", "CONRESIDUO" }, new object[] { numCard, conResiduo })));
            return conv.GetElencoGiftCardFromDS(Richiesta.RispostaDS(r));
        }

        /// <summary>
        /// Balance of one card from the list by ID; Single fails unless exactly one row comes back.
        /// </summary>
        private decimal Residuo(int id)
        {
            byte[] r = Chiama(() => gift.GetElencoGiftCardByID(Richiesta.Tabella(new[] { "ID" }, new object[] { id })));
            return conv.GetElencoGiftCardFromDS(Richiesta.RispostaDS(r)).Single().Residuo;
        }

        /// <summary>
        /// Uses importo of a card in the sale identified by uidVendita. The statement later shows
        /// the use as a negative amount. The sale UID lets the use be reversed later, and the reply
        /// lists the IDs of the movements created.
        /// </summary>
        private List<int> Usa(int id, decimal importo, string uidVendita)
        {
            List<GiftCard_Mov> uso = new List<GiftCard_Mov>
            {
                new GiftCard_Mov { ID_Testata = id, Importo = importo, TipoUtilizzo = "VENDITA", UID_Utilizzo = uidVendita, UID = Guid.NewGuid().ToString(), Magazzino = "02", Data = DateTime.Now, TipoPagamento = new List<GiftCard_Pag>() }
            };
            DataTable dt = Richiesta.Risposta(Chiama(() => gift.UsaGiftCard(DataUtils.GetZipFromDS(conv.GetDSFromUtilizzoGiftCard(uso)))));
            Assert.Equal("GIFTCARD_MOV", dt.TableName);
            return dt.Rows.Cast<DataRow>().Select(r => (int)r["ID"]).ToList();
        }

        [Fact]
        public void EmissioneEDettaglioDellaGiftCard()
        {
            long numCard = Richiesta.NuovaCard();
            string codice = Richiesta.NuovoCodice("GC");
            // Issued with aggcont 1, the card reports IsContabilizzata true at the end.
            int id = Emetti(numCard, 100m, codice, aggcont: 1);

            GiftCard card = conv.GetGiftCardFromDS(Richiesta.RispostaDS(Chiama(() => gift.GetGiftCardByID(Richiesta.Tabella(new[] { "ID" }, new object[] { id })))));
            Assert.Equal(id, card.ID);
            Assert.Equal(numCard, card.NumCard);
            Assert.Equal(codice, card.Gift_ID);
            Assert.Equal("Anna", card.Nome);
            Assert.Equal("GC02", card.TipoGiftCard);
            Assert.Equal("A", card.Stato);
            // Expiry is 365 days from issue, the GiorniValidita of GC02.
            Assert.Equal(DateTime.Today.AddDays(365), card.DataScadenza.Date);
            Assert.Equal(100m, card.Movimenti[0].Importo);
            Assert.Equal(id, card.Movimenti[0].ID_Testata);
            Assert.Equal("emissione", card.Movimenti[0].Note);
            GiftCard_Pag pag = card.Movimenti[0].TipoPagamento.Single();
            Assert.Equal("CONT", pag.CODPAG);
            Assert.Equal(100m, pag.Importo);
            // The payment row points to the issue movement through ID_Mov.
            Assert.Equal(card.Movimenti[0].ID, pag.ID_Mov);

            // Info is asked for with the gift card voucher type; the amount comes back as double.
            GiftCardInfo info = conv.GetGiftCardInfoFromDS(Richiesta.RispostaDS(Chiama(() => gift.GetGiftCardInfoById(id, (int)TipoVoucher.GiftCard))));
            Assert.Equal("Verdi", info.Cognome);
            Assert.Equal(codice, info.Barcode);
            Assert.Equal(100d, info.Importo);
            Assert.Equal("emissione", info.Note);
            Assert.True(Chiama(() => gift.IsContabilizzata(id)));
        }

        [Fact]
        public void ElenchiPerCardIDCodiceENegozio()
        {
            long numCard = Richiesta.NuovaCard();
            string codice = Richiesta.NuovoCodice("GC");
            int primo = Emetti(numCard, 100m, codice);
            int secondo = Emetti(numCard, 40m);

            // Both cards of the number come back in issue order with their full balance. The
            // client name joins Nome and Cognome.
            List<ElencoGiftCard> elenco = Elenco(numCard);
            Assert.Equal(new[] { primo, secondo }, elenco.Select(e => e.ID));
            Assert.Equal(new[] { 100m, 40m }, elenco.Select(e => e.Residuo));
            Assert.Equal("Anna Verdi", elenco[0].Cliente);
            Assert.Equal("02", elenco[0].Magazzino);

            // Store 01, or a date range ending yesterday, excludes cards issued today in store 02.
            byte[] r = Chiama(() => gift.GetElencoGiftCard(Richiesta.Tabella(new[] { "NUMCARD", "WHSCODE" }, new object[] { numCard, "01" })));
            Assert.Empty(conv.GetElencoGiftCardFromDS(Richiesta.RispostaDS(r)));
            r = Chiama(() => gift.GetElencoGiftCard(Richiesta.Tabella(new[] { "NUMCARD", "DALLADATA", "ALLADATA" }, new object[] { numCard, DateTime.Today.AddDays(-10), DateTime.Today.AddDays(-1) })));
            Assert.Empty(conv.GetElencoGiftCardFromDS(Richiesta.RispostaDS(r)));

            // Lookup by several IDs returns the rows in ascending ID order here, not in request
            // order (second, then first).
            r = Chiama(() => gift.GetElencoGiftCardByID(Richiesta.Tabella(new[] { "ID", "WHSCODE" }, new object[] { secondo, "02" }, new object[] { primo, "02" })));
            Assert.Equal(new[] { primo, secondo }, conv.GetElencoGiftCardFromDS(Richiesta.RispostaDS(r)).Select(e => e.ID));

            DataTable perCodice = Richiesta.Risposta(Chiama(() => gift.GetGiftCardByCodPredef(Richiesta.Tabella(new[] { "GIFT_ID" }, new object[] { codice }))));
            Assert.Equal(primo, (int)perCodice.Rows[0]["ID"]);
            Assert.Equal(100m, (decimal)perCodice.Rows[0]["Residuo"]);
            // An unknown code is refused as nonexistent.
            Assert.Contains("inesistente", Errore(() => Chiama(() => gift.GetGiftCardByCodPredef(Richiesta.Tabella(new[] { "GIFT_ID" }, new object[] { "SCONOSCIUTO-" + codice })))));
        }

        [Fact]
        public void UtilizzoInVenditaEstrattoContoERifiuti()
        {
            long numCard = Richiesta.NuovaCard();
            int id = Emetti(numCard, 100m);
            string vendita = Guid.NewGuid().ToString();
            // Using 30 of 100 leaves 70. The statement shows +100 for the issue and −30 for the
            // use, both on the same card number.
            int mov = Usa(id, 30m, vendita).Single();
            Assert.Equal(70m, Residuo(id));

            List<MovimentoGiftCard> estratto = conv.GetElencoMovimGiftCardFromDS(Richiesta.RispostaDS(Chiama(() => gift.GetEstrattoContoGiftCard(Richiesta.Tabella(new[] { "ID" }, new object[] { id })))));
            Assert.Equal(new[] { 100m, -30m }, estratto.Select(m => m.Importo));
            Assert.Equal(mov, estratto[1].ID);
            Assert.All(estratto, m => Assert.Equal(numCard, m.NumCard));
            // The statement by card number holds the same movements as the one by ID; the lookup
            // by movement UID finds only the use.
            List<MovimentoGiftCard> perCard = conv.GetElencoMovimGiftCardFromDS(Richiesta.RispostaDS(Chiama(() => gift.GetEstrattoContoGiftCardByNumCard(Richiesta.Tabella(new[] { "NUMCARD" }, new object[] { numCard })))));
            Assert.Equal(estratto.Select(m => m.ID), perCard.Select(m => m.ID));
            List<MovimentoGiftCard> perUid = conv.GetElencoMovimGiftCardFromDS(Richiesta.RispostaDS(Chiama(() => gift.GetMovimentiByUID(Richiesta.Tabella(new[] { "UID" }, new object[] { estratto[1].UID })))));
            Assert.Equal(mov, perUid.Single().ID);

            // Using 70.01 against 70 is refused with the balance in the message. The pattern
            // accepts either decimal separator, and the balance stays 70.
            Assert.Matches("superiore al residuo 70[.,]00", Errore(() => Usa(id, 70.01m, Guid.NewGuid().ToString())));
            Assert.Equal(70m, Residuo(id));
            Assert.Single(Elenco(numCard, conResiduo: true));
            // Using exactly 70 brings the balance to zero. The card drops out of the conResiduo
            // list but stays in the full list.
            Usa(id, 70m, Guid.NewGuid().ToString());
            Assert.Empty(Elenco(numCard, conResiduo: true));
            Assert.Single(Elenco(numCard));

            // Removing the uses of the first sale restores its 30; the later 70 use remains, so
            // the balance is 30. A second removal finds nothing and returns false.
            Assert.True(Chiama(() => gift.EliminaUtilizzoGiftCardByUIDUtilizzo(Richiesta.Tabella(new[] { "UIDUtilizzo" }, new object[] { vendita }))));
            Assert.Equal(30m, Residuo(id));
            Assert.False(Chiama(() => gift.EliminaUtilizzoGiftCardByUIDUtilizzo(Richiesta.Tabella(new[] { "UIDUtilizzo" }, new object[] { vendita }))));
        }

        [Fact]
        public void UnaVenditaConPiuGiftCardETuttoONiente()
        {
            // Two cards used in one sale under UID "V". Asking 25 from the card holding 20 fails
            // the whole request with an error naming card b. Card a keeps its 50, so nothing is
            // applied in part. With 20 both uses succeed and both cards reach zero.
            int a = Emetti(Richiesta.NuovaCard(), 50m);
            int b = Emetti(Richiesta.NuovaCard(), 20m);
            List<GiftCard_Mov> usi = new List<GiftCard_Mov>
            {
                new GiftCard_Mov { ID_Testata = a, Importo = 50m, UID_Utilizzo = "V", TipoPagamento = new List<GiftCard_Pag>() },
                new GiftCard_Mov { ID_Testata = b, Importo = 25m, UID_Utilizzo = "V", TipoPagamento = new List<GiftCard_Pag>() },
            };
            Assert.Contains("Gift card " + b, Errore(() => Chiama(() => gift.UsaGiftCard(DataUtils.GetZipFromDS(conv.GetDSFromUtilizzoGiftCard(usi))))));
            Assert.Equal(50m, Residuo(a));
            usi[1].Importo = 20m;
            Assert.Equal(2, Richiesta.Risposta(Chiama(() => gift.UsaGiftCard(DataUtils.GetZipFromDS(conv.GetDSFromUtilizzoGiftCard(usi))))).Rows.Count);
            Assert.Equal(0m, Residuo(a));
            Assert.Equal(0m, Residuo(b));
        }

        [Fact]
        public void MovimentoDiRicaricaEStorno()
        {
            // A top-up of 20 paid by card raises 30 to 50.
            int id = Emetti(Richiesta.NuovaCard(), 30m);
            GiftCard_Mov ricarica = new GiftCard_Mov
            {
                ID_Testata = id, Importo = 20m, Note = "ricarica", Magazzino = "02", Data = DateTime.Now,
                TipoPagamento = new List<GiftCard_Pag> { new GiftCard_Pag { CODPAG = "CARTA", Importo = 20m, NumCassa = 1, Data = DateTime.Now } }
            };
            DataTable dt = Richiesta.Risposta(Chiama(() => gift.InserisciMovimentoGift(DataUtils.GetZipFromDS(conv.GetDSFromGiftCardMov(ricarica)))));
            Assert.Equal("GIFTCARD_MOV", dt.TableName);
            Assert.Equal(50m, Residuo(id));

            // The same movement, reused with −50.5 and no payments, exceeds the 50 balance. It is
            // refused and the balance stays 50.
            ricarica.Importo = -50.5m;
            ricarica.TipoPagamento.Clear();
            Assert.Contains("superiore al residuo", Errore(() => Chiama(() => gift.InserisciMovimentoGift(DataUtils.GetZipFromDS(conv.GetDSFromGiftCardMov(ricarica))))));
            Assert.Equal(50m, Residuo(id));
        }

        [Fact]
        public void AnnulloDellaGiftCard()
        {
            long numCard = Richiesta.NuovaCard();
            // Cancelling by ID returns RESULT true once and false on a second try.
            int resta = Emetti(numCard, 10m);
            int annullata = Emetti(numCard, 25m);
            byte[] richiesta = Richiesta.Tabella(new[] { "ID" }, new object[] { annullata });
            DataTable dt = Richiesta.Risposta(Chiama(() => gift.AnnullaGiftCardByID(richiesta)));
            Assert.Equal("DELETERESULT", dt.TableName);
            Assert.True((bool)dt.Rows[0]["RESULT"]);
            Assert.False((bool)Richiesta.Risposta(Chiama(() => gift.AnnullaGiftCardByID(richiesta))).Rows[0]["RESULT"]);

            // The cancelled card leaves the list, and any further use is refused because a
            // cancellation is recorded.
            Assert.Equal(new[] { resta }, Elenco(numCard).Select(e => e.ID));
            Assert.Contains("annullamento registrato", Errore(() => Usa(annullata, 1m, "V")));
        }

        [Fact]
        public void TipiDelNegozioERegoleDiEmissione()
        {
            // Types are filtered by store. For 02, GC02 is offered with 365 days and payment mode
            // GIFT, while ACC02 is not among them; store 01 has none. The reply table is named
            // PELBEVO_FIDELITY_MOV.
            DataTable tipi = Richiesta.Risposta(Chiama(() => gift.GetTipiGiftCard(Richiesta.Tabella(new[] { "WHSCODE" }, new object[] { "02" }))));
            Assert.Equal("PELBEVO_FIDELITY_MOV", tipi.TableName);
            DataRow gc = tipi.Rows.Cast<DataRow>().Single(r => (string)r["Code"] == "GC02");
            Assert.Equal(365, (int)gc["GiorniValidita"]);
            Assert.Equal("GIFT", gc["ModPag_GiftCard"]);
            Assert.DoesNotContain(tipi.Rows.Cast<DataRow>(), r => (string)r["Code"] == "ACC02");
            Assert.Equal(0, Richiesta.Risposta(Chiama(() => gift.GetTipiGiftCard(Richiesta.Tabella(new[] { "WHSCODE" }, new object[] { "01" })))).Rows.Count);

            // Issue rules: a type not allowed for the store, an amount of zero, and a code already
            // issued are each refused.
            Assert.Contains("non previsto per il negozio", Errore(() => Emetti(Richiesta.NuovaCard(), 10m, tipo: "ACC02")));
            Assert.Contains("maggiore di zero", Errore(() => Emetti(Richiesta.NuovaCard(), 0m)));
            string codice = Richiesta.NuovoCodice("GC");
            Emetti(Richiesta.NuovaCard(), 10m, codice);
            Assert.Contains("già stato emesso", Errore(() => Emetti(Richiesta.NuovaCard(), 10m, codice)));
        }
    }

    /// <summary>
    /// Voucher e acconti finanziari, acconti sui sospesi e codici esterni attraverso il server in
    /// esecuzione, con il contratto IVoucher.
    /// </summary>
    [Collection("server")]
    public class VoucherTests
    {
        private readonly IVoucher voucher;
        private readonly string token;
        /// <summary>
        /// Used only to convert Voucher objects to and from DataSets; never bound to a database
        /// here.
        /// </summary>
        private readonly VoucherBL conv = new VoucherBL();

        public VoucherTests(ServerFixture server)
        {
            voucher = server.Canale<IVoucher>("Voucher");
            token = server.Entra();
        }

        private R Chiama<R>(Func<R> chiamata)
        {
            return ConToken(voucher, token, chiamata);
        }

        /// <summary>
        /// Issues an AccontoFinanziario voucher of the given type code and kind, with one cash
        /// movement on till 2, salesperson 4 and signature FIRMA. It returns the ID from the reply
        /// table, named GIFTCARD as for gift cards. Movimenti and TipoPagamento are added to, not
        /// assigned, so a new Voucher and Voucher_Mov must already hold those lists.
        /// </summary>
        private int Emetti(long numCard, decimal importo, string tipo, TipoAccontoFinanziario acconto, string codice = "")
        {
            Voucher v = new Voucher
            {
                TipoVoucher = TipoVoucher.AccontoFinanziario, TipoAcconto = acconto, NumCard = numCard, Nome = "Luca", Cognome = "Bianchi",
                Gift_ID = codice, Descrizione = tipo + " " + numCard, magazzino = "02", TipoGiftCard = tipo, DataEmissione = DateTime.Now, SlpCode = 4, SignatureCode = "FIRMA"
            };
            v.Movimenti.Add(new Voucher_Mov { Importo = importo, Note = "emissione", Magazzino = "02", Cassa = 2, Data = DateTime.Now, UID = Guid.NewGuid().ToString() });
            v.Movimenti[0].TipoPagamento.Add(new Voucher_Pag { CODPAG = "CONT", Importo = importo, NumCassa = 2, Data = DateTime.Now, Magazzino = "02", TipPag = "C", PosSTAN = "123" });
            DataTable dt = Richiesta.Risposta(Chiama(() => voucher.EmettiVoucher(DataUtils.GetZipFromDS(conv.GetDSFromVoucher(v)))));
            Assert.Equal("GIFTCARD", dt.TableName);
            return (int)dt.Rows[0]["ID"];
        }

        /// <summary>
        /// Lists a card's vouchers filtered by kind; Nessuno returns every kind.
        /// </summary>
        private List<ElencoVoucher> Elenco(long numCard, TipoAccontoFinanziario acconto)
        {
            byte[] r = Chiama(() => voucher.GetElencoVoucher(Richiesta.Tabella(new[] { "NUMCARD", "TIPOACCONTO" }, new object[] { numCard, (int)acconto })));
            return conv.GetElencoVoucherFromDS(Richiesta.RispostaDS(r));
        }

        /// <summary>
        /// Balance of one voucher by ID; Single fails unless exactly one row comes back.
        /// </summary>
        private decimal Residuo(int id)
        {
            byte[] r = Chiama(() => voucher.GetElencoVoucherByID(Richiesta.Tabella(new[] { "ID" }, new object[] { id })));
            return conv.GetElencoVoucherFromDS(Richiesta.RispostaDS(r)).Single().Residuo;
        }

        private DataTable Tabella(byte[] dati)
        {
            return Richiesta.Risposta(dati);
        }

        [Fact]
        public void EmissioneDiVoucherEAccontoEDettaglio()
        {
            long numCard = Richiesta.NuovaCard();
            // Two vouchers on one card: a return voucher RESO02 of 35 and a deposit ACC02 of 200.
            int buono = Emetti(numCard, 35m, "RESO02", TipoAccontoFinanziario.BuonoDaReso);
            int acconto = Emetti(numCard, 200m, "ACC02", TipoAccontoFinanziario.Acconto);

            Voucher v = conv.GetVoucherFromDS(Richiesta.RispostaDS(Chiama(() => voucher.GetVoucherByID(Richiesta.Tabella(new[] { "ID" }, new object[] { acconto })))));
            Assert.Equal(TipoVoucher.AccontoFinanziario, v.TipoVoucher);
            Assert.Equal(TipoAccontoFinanziario.Acconto, v.TipoAcconto);
            Assert.Equal(numCard, v.NumCard);
            Assert.Equal(4, v.SlpCode);
            Assert.Equal("FIRMA", v.SignatureCode);
            // The deposit expires 180 days after issue; salesperson, signature, till and POS
            // reference come back as sent.
            Assert.Equal(DateTime.Today.AddDays(180), v.DataScadenza.Date);
            Assert.Equal(200m, v.Movimenti[0].Importo);
            Assert.Equal(2, v.Movimenti[0].Cassa);
            Assert.Equal("123", v.Movimenti[0].TipoPagamento.Single().PosSTAN);

            // Kind Nessuno lists both in issue order; BuonoDaReso lists only the return voucher,
            // with its 35.
            Assert.Equal(new[] { buono, acconto }, Elenco(numCard, TipoAccontoFinanziario.Nessuno).Select(e => e.ID));
            ElencoVoucher solo = Elenco(numCard, TipoAccontoFinanziario.BuonoDaReso).Single();
            Assert.Equal(buono, solo.ID);
            Assert.Equal(TipoAccontoFinanziario.BuonoDaReso, solo.TipoAccontoFinanziario);
            Assert.Equal(35m, solo.Residuo);
            // Store, type code ACC02 and a remaining balance together leave only the deposit.
            byte[] r = Chiama(() => voucher.GetElencoVoucher(Richiesta.Tabella(new[] { "NUMCARD", "WHSCODE", "TIPOVOUCHER", "CONRESIDUO" }, new object[] { numCard, "02", "ACC02", true })));
            Assert.Equal(acconto, conv.GetElencoVoucherFromDS(Richiesta.RispostaDS(r)).Single().ID);

            // Info reports the AccontoFinanziario record as type VOUCHER. The same ID asked for as
            // a gift card is refused, and the deposit is not accounted.
            VoucherInfo info = conv.GetVoucherInfoFromDS(Richiesta.RispostaDS(Chiama(() => voucher.GetVoucherInfoById(acconto, (int)TipoVoucher.AccontoFinanziario))));
            Assert.Equal(TipoVoucher.VOUCHER, info.TipoVoucher);
            Assert.Equal(acconto, info.ID);
            Assert.Equal(200d, info.Importo);
            Assert.Contains("inesistente", Errore(() => Chiama(() => voucher.GetVoucherInfoById(acconto, (int)TipoVoucher.GiftCard))));
            Assert.False(Chiama(() => voucher.IsContabilizzata(acconto)));
        }

        [Fact]
        public void CodiciVoucherDelNegozio()
        {
            // For store 02 the codes of this voucher type ending in 02 are ACC02 and RESO02.
            // Adding the kind narrows them to RESO02, and store 03 has none.
            DataTable perTipo = Tabella(Chiama(() => voucher.GetCodiciVoucher(Richiesta.Tabella(new[] { "WHSCODE", "TIPOVOUCHER" }, new object[] { "02", (int)TipoVoucher.AccontoFinanziario }))));
            Assert.Equal("PELBEVO_FIDELITY_MOV", perTipo.TableName);
            Assert.Equal(new[] { "ACC02", "RESO02" }, perTipo.Rows.Cast<DataRow>().Select(x => (string)x["Code"]).Where(c => c.EndsWith("02")));
            DataTable perAcconto = Tabella(Chiama(() => voucher.GetCodiciVoucher(Richiesta.Tabella(new[] { "WHSCODE", "TIPOVOUCHER", "TIPOACCONTO" }, new object[] { "02", (int)TipoVoucher.AccontoFinanziario, (int)TipoAccontoFinanziario.BuonoDaReso }))));
            Assert.Equal("RESO02", perAcconto.Rows.Cast<DataRow>().Single()["Code"]);
            Assert.Equal(0, Tabella(Chiama(() => voucher.GetCodiciVoucher(Richiesta.Tabella(new[] { "WHSCODE", "TIPOVOUCHER" }, new object[] { "03", (int)TipoVoucher.AccontoFinanziario })))).Rows.Count);
        }

        [Fact]
        public void UtilizzoEstrattoContoEAnnullo()
        {
            long numCard = Richiesta.NuovaCard();
            string codice = Richiesta.NuovoCodice("VO");
            int id = Emetti(numCard, 60m, "RESO02", TipoAccontoFinanziario.BuonoDaReso, codice);
            string vendita = Guid.NewGuid().ToString();
            List<Voucher_Mov> uso = new List<Voucher_Mov> { new Voucher_Mov { ID_Testata = id, Importo = 45m, UID_Utilizzo = vendita, Magazzino = "02", Cassa = 3, UID = Guid.NewGuid().ToString() } };
            // Using 45 of 60 leaves 15. Sending the same use again is refused because 45 exceeds
            // the 15 left.
            DataTable ids = Tabella(Chiama(() => voucher.UsaVoucher(DataUtils.GetZipFromDS(conv.GetDSFromUtilizzoVoucher(uso)))));
            Assert.Equal(15m, Residuo(id));
            Assert.Matches("superiore al residuo 15[.,]00", Errore(() => Chiama(() => voucher.UsaVoucher(DataUtils.GetZipFromDS(conv.GetDSFromUtilizzoVoucher(uso))))));

            // A top-up of 5 with no payments raises 15 to 20.
            Voucher_Mov ricarica = new Voucher_Mov { ID_Testata = id, Importo = 5m, Magazzino = "02" };
            Assert.Equal("GIFTCARD_MOV", Tabella(Chiama(() => voucher.InserisciMovimentoVoucher(DataUtils.GetZipFromDS(conv.GetDSFromVoucherMov(ricarica))))).TableName);
            Assert.Equal(20m, Residuo(id));

            List<MovimentoVoucher> estratto = conv.GetElencoMovimVoucherFromDS(Richiesta.RispostaDS(Chiama(() => voucher.GetEstrattoContoVoucher(Richiesta.Tabella(new[] { "ID" }, new object[] { id })))));
            // The statement runs in order: issue +60, use −45 on till 3, top-up +5. The use's ID
            // is the one UsaVoucher returned.
            Assert.Equal(new[] { 60m, -45m, 5m }, estratto.Select(m => m.Importo));
            Assert.Equal(3, estratto[1].Cassa);
            Assert.Equal((int)ids.Rows[0]["ID"], estratto[1].ID);
            List<MovimentoVoucher> perCard = conv.GetElencoMovimVoucherFromDS(Richiesta.RispostaDS(Chiama(() => voucher.GetEstrattoContoVoucherByNumCard(Richiesta.Tabella(new[] { "NUMCARD" }, new object[] { numCard })))));
            Assert.Equal(3, perCard.Count);
            // The lookup by UID finds the use through the movement's own UID, not the sale UID.
            List<MovimentoVoucher> perUid = conv.GetElencoMovimVoucherFromDS(Richiesta.RispostaDS(Chiama(() => voucher.GetMovimentiByUID(Richiesta.Tabella(new[] { "UID" }, new object[] { uso[0].UID })))));
            Assert.Equal(-45m, perUid.Single().Importo);

            // Lookup by code is per store: the same code in store 01 is reported as nonexistent.
            DataTable perCodice = Tabella(Chiama(() => voucher.GetVoucherByCodPredef(Richiesta.Tabella(new[] { "GIFT_ID", "WHSCODE" }, new object[] { codice, "02" }))));
            Assert.Equal(id, (int)perCodice.Rows[0]["ID"]);
            Assert.Contains("inesistente", Errore(() => Chiama(() => voucher.GetVoucherByCodPredef(Richiesta.Tabella(new[] { "GIFT_ID", "WHSCODE" }, new object[] { codice, "01" })))));

            // Reversing the sale's use gives back 45: 20 + 45 = 65.
            Assert.True(Chiama(() => voucher.EliminaUtilizzoVoucherByUIDUtilizzo(Richiesta.Tabella(new[] { "UIDUtilizzo" }, new object[] { vendita }))));
            Assert.Equal(65m, Residuo(id));

            // After cancellation the card lists no vouchers, and the earlier use sent again is
            // refused because a cancellation is recorded.
            Assert.True((bool)Tabella(Chiama(() => voucher.AnnullaVoucherByID(Richiesta.Tabella(new[] { "ID" }, new object[] { id })))).Rows[0]["RESULT"]);
            Assert.Empty(Elenco(numCard, TipoAccontoFinanziario.Nessuno));
            Assert.Contains("annullamento registrato", Errore(() => Chiama(() => voucher.UsaVoucher(DataUtils.GetZipFromDS(conv.GetDSFromUtilizzoVoucher(uso))))));
        }

        [Fact]
        public void AccontoLegatoAUnSospeso()
        {
            long numCard = Richiesta.NuovaCard();
            int acconto = Emetti(numCard, 80m, "ACC02", TipoAccontoFinanziario.Acconto);
            // A pending sale is identified by store, till and a random ID from 100000 to 999999.
            // The same request also carries the deposit ID used for the association.
            int idSospeso = new Random().Next(100000, 999999);
            byte[] sospeso = Richiesta.Tabella(new[] { "MAGAZZINOSOSPESO", "CASSASOSPESO", "IDSOSPESO", "IDACCONTO" }, new object[] { "02", 1, idSospeso, acconto });
            // Nothing is linked before the association. Afterwards the deposit appears with its
            // 80, while the same ID on till 2 finds nothing.
            Assert.Empty(conv.GetElencoVoucherFromDS(Richiesta.RispostaDS(Chiama(() => voucher.GetElencoVoucherBySospeso(sospeso)))));

            Chiama(() => { voucher.AssociaAccontoASospeso(sospeso); return 0; });
            ElencoVoucher trovato = conv.GetElencoVoucherFromDS(Richiesta.RispostaDS(Chiama(() => voucher.GetElencoVoucherBySospeso(sospeso)))).Single();
            Assert.Equal(acconto, trovato.ID);
            Assert.Equal(80m, trovato.Residuo);
            Assert.Empty(conv.GetElencoVoucherFromDS(Richiesta.RispostaDS(Chiama(() => voucher.GetElencoVoucherBySospeso(
                Richiesta.Tabella(new[] { "MAGAZZINOSOSPESO", "CASSASOSPESO", "IDSOSPESO" }, new object[] { "02", 2, idSospeso }))))));

            // Using all 80 under UID_Utilizzo "S" plus the pending ID empties the deposit, so the
            // list with CONRESIDUO is empty.
            List<Voucher_Mov> uso = new List<Voucher_Mov> { new Voucher_Mov { ID_Testata = acconto, Importo = 80m, UID_Utilizzo = "S" + idSospeso } };
            Chiama(() => voucher.UsaVoucher(DataUtils.GetZipFromDS(conv.GetDSFromUtilizzoVoucher(uso))));
            byte[] conResiduo = Richiesta.Tabella(new[] { "MAGAZZINOSOSPESO", "CASSASOSPESO", "IDSOSPESO", "CONRESIDUO" }, new object[] { "02", 1, idSospeso, true });
            Assert.Empty(conv.GetElencoVoucherFromDS(Richiesta.RispostaDS(Chiama(() => voucher.GetElencoVoucherBySospeso(conResiduo)))));

            // Associating the nonexistent deposit −1 is refused as not found.
            Assert.Contains("non trovato", Errore(() => Chiama(() => { voucher.AssociaAccontoASospeso(Richiesta.Tabella(new[] { "MAGAZZINOSOSPESO", "CASSASOSPESO", "IDSOSPESO", "IDACCONTO" }, new object[] { "02", 1, idSospeso, -1 })); return 0; })));
        }

        [Fact]
        public void CodiceEsternoVerificaEBruciatura()
        {
            string codice = Richiesta.NuovoCodice("EXT");
            int id = Emetti(Richiesta.NuovaCard(), 50m, "RESO02", TipoAccontoFinanziario.BuonoDaReso, codice);
            // Builds a request for this code in store 02 for a given amount.
            Func<decimal, byte[]> richiesta = importo => Richiesta.Tabella(new[] { "GIFT_ID", "WHSCODE", "AMOUNT" }, new object[] { codice, "02", importo });

            // The check caps the usable amount at the balance: 30 asked gives 30, 80 asked gives
            // the 50 available.
            DataTable check = Tabella(Chiama(() => voucher.CheckExtByCod(richiesta(30m))));
            Assert.Equal("EXTGIFT_CHECK", check.TableName);
            Assert.Equal(30m, (decimal)check.Rows[0]["RESULT_USABLE_AMOUNT"]);
            Assert.Equal(50m, (decimal)Tabella(Chiama(() => voucher.CheckExtByCod(richiesta(80m)))).Rows[0]["RESULT_USABLE_AMOUNT"]);
            // The issue check needs TIPOVOUCHER; without it the code is not found.
            byte[] emissione = Richiesta.Tabella(new[] { "GIFT_ID", "WHSCODE", "AMOUNT", "TIPOVOUCHER" }, new object[] { codice, "02", 20m, (int)TipoVoucher.AccontoFinanziario });
            Assert.Equal(20m, (decimal)Tabella(Chiama(() => voucher.CheckExtByCodEmissione(emissione))).Rows[0]["RESULT_USABLE_AMOUNT"]);
            byte[] emissioneGift = Richiesta.Tabella(new[] { "GIFT_ID", "WHSCODE", "AMOUNT" }, new object[] { codice, "02", 20m });
            Assert.Contains("non trovato", Errore(() => Chiama(() => voucher.CheckExtByCodEmissione(emissioneGift))));

            // Burning 50 returns the new movement ID in RESULT_ISBURNED and empties the voucher. A
            // second burn returns 0, a later check finds 0 usable, and an unknown code is refused.
            DataTable burn = Tabella(Chiama(() => voucher.BurnExtByCod(richiesta(50m))));
            Assert.Equal("EXTGIFT_BURN", burn.TableName);
            int mov = (int)burn.Rows[0]["RESULT_ISBURNED"];
            Assert.True(mov > 0);
            Assert.Equal(0m, Residuo(id));
            Assert.Equal(0, (int)Tabella(Chiama(() => voucher.BurnExtByCod(richiesta(50m)))).Rows[0]["RESULT_ISBURNED"]);
            Assert.Equal(0m, (decimal)Tabella(Chiama(() => voucher.CheckExtByCod(richiesta(10m)))).Rows[0]["RESULT_USABLE_AMOUNT"]);
            Assert.Contains("non trovato", Errore(() => Chiama(() => voucher.BurnExtByCod(Richiesta.Tabella(new[] { "GIFT_ID", "WHSCODE", "AMOUNT" }, new object[] { "NO-" + codice, "02", 1m })))));
        }

        [Fact]
        public void BruciaturaPerMovimenti()
        {
            int a = Emetti(Richiesta.NuovaCard(), 10m, "RESO02", TipoAccontoFinanziario.BuonoDaReso);
            int b = Emetti(Richiesta.NuovaCard(), 10m, "RESO02", TipoAccontoFinanziario.BuonoDaReso);
            List<Voucher_Mov> movs = new List<Voucher_Mov>
            {
                new Voucher_Mov { ID_Testata = a, Importo = 10m, Magazzino = "02" },
                new Voucher_Mov { ID_Testata = b, Importo = 15m, Magazzino = "02" },
            };
            // Burning by movements answers per row. a's 10 matches its balance and gets a movement
            // ID. b's 15 exceeds its 10, gets 0, and leaves b untouched, so one row failing does
            // not stop the others.
            DataTable burn = Tabella(Chiama(() => voucher.BurnExtByMovs(DataUtils.GetZipFromDS(conv.GetDSFromUtilizzoVoucher(movs)))));
            Assert.Equal("EXTGIFT_BURN", burn.TableName);
            Assert.True((int)burn.Rows[0]["ID_BURNED"] > 0);
            Assert.Equal(0, (int)burn.Rows[1]["ID_BURNED"]);
            Assert.Equal(0m, Residuo(a));
            Assert.Equal(10m, Residuo(b));
        }
    }
}
