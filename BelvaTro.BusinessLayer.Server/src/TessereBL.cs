/*
 * Reads a discount card (tessera) by barcode, together with its configured type and the amount
 * already spent with it, and decides whether it can be used today. LeggiTessera builds the
 * TesseraSconto from one joined query. MotivoNonValida turns that object into a refusal reason, or
 * null if the card is usable. The public methods are all built on this pair. AssociaTessera also
 * hands the result to CardBL, which copies the barcode and discount onto the customer's card.
 */
using System;
using System.Data;
using System.Data.Common;

using BelvaTro.BusinessLayer;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Tessere sconto: la tessera (SYS_TESSERE, il barcode è NumTessera) del tipo configurato in
    /// SYS_TESSERE_CFG (sconto, limite di spesa, durata, inizio validità), la spesa fatta con essa
    /// (SYS_TESSERASCONTO_TOTALE) e il cliente a cui è associata.
    /// </summary>
    public class TessereBL : BaseBL
    {
        /// <summary>
        /// Tessera sconto con quel barcode.
        /// </summary>
        public object GetTesseraScontoByBarcode(string dati)
        {
            TesseraSconto tessera = LeggiTessera(dati);
            // A missing barcode is the only case where LeggiTessera returns null, and it becomes
            // an exception here, so callers never get null back.
            if (tessera == null)
            {
                throw new Exception("La tessera sconto " + dati + " non esiste");
            }
            return tessera;
        }

        /// <summary>
        /// Una tessera è valida se esiste, non è associata ad alcun cliente, è attiva ed è nel suo periodo
        /// di validità; con controllaLimiteSpesa, una tessera che dura fino a esaurimento del limite di
        /// spesa deve averne ancora.
        /// </summary>
        public bool IsTesseraValida(string dati, bool controllaLimiteSpesa)
        {
            TesseraSconto tessera = LeggiTessera(dati);
            // The card must also be unlinked, which is stricter than AssociaTessera.
            // AssociaTessera still accepts a card already linked to the same numCard.
            return tessera != null && tessera.NumCardAssociato == 0 && MotivoNonValida(tessera, controllaLimiteSpesa) == null;
        }

        /// <summary>
        /// Associa la tessera sconto al cliente e ne riporta barcode e sconto sulla card.
        /// </summary>
        public bool AssociaTessera(string barCode, long numCard)
        {
            TesseraSconto tessera = (TesseraSconto)GetTesseraScontoByBarcode(barCode);
            // The card is validated, including the spending limit, before anything about the
            // customer's card is checked or written.
            string motivo = MotivoNonValida(tessera, true);
            if (motivo != null)
            {
                throw new Exception("La tessera sconto " + barCode + " non è valida: " + motivo);
            }
            // Zero means not linked. Re-linking to the same numCard is allowed, so a repeated call
            // does not fail.
            if (tessera.NumCardAssociato != 0 && tessera.NumCardAssociato != numCard)
            {
                throw new Exception("La tessera sconto " + barCode + " è già associata alla card " + tessera.NumCardAssociato.ToString());
            }
            CardBL cardBL = BLManager.GetInstance().GetBusinessManager<CardBL>();
            // Makes CardBL read and write through the same database object as this class.
            cardBL.SetDatabase(database);
            Card card = cardBL.GetCard(numCard);
            if (card == null)
            {
                throw new Exception("La card " + numCard.ToString() + " non esiste");
            }

            // SYS_TESSERE is written before the card is updated. If the card update fails, the
            // tessera row keeps the new NumCard.
            string sql = "UPDATE SYS_TESSERE SET NumCard = @numcard WHERE NumTessera = @barcode";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "numcard", DbType.Int64, numCard);
                database.AddInParameter(cmd, "barcode", DbType.String, barCode);
                database.ExecuteNonQuery(cmd);
            }
            card.BarcodeTesseraSconto = tessera.Barcode;
            card.ScontoTessera = tessera.Sconto;
            // The result of the card update becomes the result of the whole association.
            return cardBL.AggiornaTesseraScontoCard(card, true);
        }

        // Tessera con il suo tipo e la spesa fatta; null se il barcode non esiste.
        private TesseraSconto LeggiTessera(string barCode)
        {
            // The LEFT JOINs still return a card with no configuration row or no spending row. In
            // that case its type fields come back null, and Totale falls back to 0 through ISNULL.
            string sql = @"SELECT T.NumTessera, T.NumCard, T.DataEmissione, T.DataPrimoUtilizzo, T.Attiva, T.WhsCode,
                                  C.Code, C.Descrizione, C.Sconto, C.Soglia, C.Durata, C.Validita, C.DatiObbligatori,
                                  ISNULL(S.Totale, 0) AS Totale
                           FROM SYS_TESSERE T
                           LEFT JOIN SYS_TESSERE_CFG C ON C.Code = T.Tipo
                           LEFT JOIN SYS_TESSERASCONTO_TOTALE S ON S.TesseraSconto = T.NumTessera
                           WHERE T.NumTessera = @barcode";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "barcode", DbType.String, barCode);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    // NumTessera is expected to match at most one row, and only the first row is
                    // read.
                    if (!dr.Read())
                    {
                        return null;
                    }
                    TesseraSconto tessera = new TesseraSconto();
                    tessera.Barcode = DataUtils.ReadString(dr["NumTessera"]);
                    tessera.Codice = DataUtils.ReadString(dr["Code"]);
                    tessera.Nome = DataUtils.ReadString(dr["Descrizione"]);
                    // Any value other than "Y", including null, is stored as "N".
                    tessera.Attivo = DataUtils.ReadString(dr["Attiva"]) == "Y" ? "Y" : "N";
                    tessera.Sconto = DataUtils.ReadDecimal(dr["Sconto"]);
                    tessera.LimiteSpesa = DataUtils.ReadDecimal(dr["Soglia"]);
                    // Without a configured Durata or Validita, the enum properties keep the values
                    // of a new object.
                    if (dr["Durata"] != DBNull.Value)
                    {
                        tessera.Durata = (TypePeriodicitaDurata)DataUtils.ReadInt(dr["Durata"]);
                    }
                    if (dr["Validita"] != DBNull.Value)
                    {
                        tessera.Validita = (TypeInizioValidita)DataUtils.ReadInt(dr["Validita"]);
                    }
                    tessera.DatiObbligatori = DataUtils.ReadString(dr["DatiObbligatori"]) == "Y" ? "Y" : "N";
                    // A null DataEmissione leaves Data as the new object holds it.
                    tessera.Data = dr["DataEmissione"] != DBNull.Value ? (DateTime)dr["DataEmissione"] : tessera.Data;
                    tessera.NumCardAssociato = DataUtils.ReadInt64(dr["NumCard"]);
                    // This is a flag, not a count: an empty WhsCode gives 0, and any other value
                    // gives 1.
                    tessera.NrPuntiVendita = DataUtils.ReadString(dr["WhsCode"]) == "" ? 0 : 1;
                    tessera.ValSpesaRaggiunta = DataUtils.ReadDecimal(dr["Totale"]);
                    if (tessera.Validita == TypeInizioValidita.PrimoUtilizzo)
                    {
                        // Prima del primo utilizzo la validità non è ancora iniziata.
                        tessera.Data = dr["DataPrimoUtilizzo"] != DBNull.Value ? (DateTime)dr["DataPrimoUtilizzo"] : DateTime.Today;
                    }
                    return tessera;
                }
            }
        }

        // Perché la tessera non è valida oggi; null se è valida.
        private static string MotivoNonValida(TesseraSconto tessera, bool controllaLimiteSpesa)
        {
            if (tessera.Attivo != "Y")
            {
                return "non attiva";
            }
            // The time of day is dropped, so all comparisons work on whole days.
            DateTime inizio = tessera.Data.Date;
            // Durations not listed in the switch, such as AdEsaurimentoLimiteSpesa, keep fine null
            // and never expire by date.
            DateTime? fine = null;
            switch (tessera.Durata)
            {
                case TypePeriodicitaDurata.AdAnnoSolare:
                case TypePeriodicitaDurata.DalPrimoUtilizzoAl31DicAnnoCorrente:
                    fine = new DateTime(inizio.Year, 12, 31);
                    break;
                case TypePeriodicitaDurata.DalPrimoUtilizzoAl31DicAnnoSeguente:
                    fine = new DateTime(inizio.Year + 1, 12, 31);
                    break;
                case TypePeriodicitaDurata.Mesi12DalPrimoUtilizzo:
                    // The AddDays(-1) makes the last valid day the day before the anniversary. A
                    // start on day 15 of a month ends on day 14, twelve months later.
                    fine = inizio.AddMonths(12).AddDays(-1);
                    break;
                case TypePeriodicitaDurata.Mesi6DalPrimoUtilizzo:
                    fine = inizio.AddMonths(6).AddDays(-1);
                    break;
            }
            if (DateTime.Today < inizio)
            {
                return "validità dal " + inizio.ToString("dd/MM/yyyy");
            }
            // fine is a midnight value and Today is compared against it, so the card is still
            // valid on its end day itself.
            if (fine.HasValue && DateTime.Today > fine.Value)
            {
                return "scaduta il " + fine.Value.ToString("dd/MM/yyyy");
            }
            // A zero limit is treated as no limit. With a limit of 100, a spent total of exactly
            // 100 already counts as exhausted, because the test is >=.
            if (controllaLimiteSpesa && tessera.Durata == TypePeriodicitaDurata.AdEsaurimentoLimiteSpesa
                && tessera.LimiteSpesa > 0 && tessera.ValSpesaRaggiunta >= tessera.LimiteSpesa)
            {
                return "limite di spesa esaurito";
            }
            // Null means no reason was found: the card is active, has started, has not expired
            // and, when checked, has spending left.
            return null;
        }
    }
}
