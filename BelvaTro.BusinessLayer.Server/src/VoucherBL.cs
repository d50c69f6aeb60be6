/*
 * Keeps gift cards and financial deposits in one set of tables: one header row per voucher, one
 * movement row per issue, top-up or use, and payment rows under each movement. The balance is
 * never stored. Every check and every list sums the movements again, so ScriviMovimento is the
 * only place that changes it. The write paths that touch a balance each open their own connection
 * and transaction, check the voucher through MotivoNonUtilizzabile on that same transaction, then
 * write and either commit or roll back. The read paths start from SqlElenco or SqlMovimenti,
 * append optional filters together with their matching parameters, and map the rows through
 * LeggiElenco or LeggiMovimenti.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Voucher e acconti finanziari del server: emissione con movimento e pagamenti, elenchi, estratti conto,
    /// utilizzo nelle vendite, annullo, acconti legati ai sospesi e codici esterni (verifica e bruciatura).
    /// Gift card e voucher stanno nelle stesse tabelle (PELBEVO_GIFTCARD, _MOV, _P) distinti da TipoVoucher
    /// ('G' gift card, 'A' acconto finanziario); il residuo è la somma dei movimenti (emissioni e ricariche
    /// positive, utilizzi negativi). Stato 'A' attivo, 'X' annullato; ogni altro stato è inattivo.
    /// </summary>
    public class VoucherBL : BaseBL
    {
        /// <summary>
        /// Emetti writes this state when the caller leaves Stato empty. IdDaCodice without
        /// getInactive only accepts rows whose Stato is exactly this value, so a NULL state is
        /// excluded there.
        /// </summary>
        internal const string StatoAttivo = "A";
        /// <summary>
        /// MotivoNonUtilizzabile refuses only this state. The SQL strings repeat the literal 'X'
        /// themselves, so changing the constant alone does not change what the queries filter.
        /// </summary>
        internal const string StatoAnnullato = "X";

        /// <summary>
        /// Ends inside the WHERE clause, so every caller appends conditions that start with " AND "
        /// and adds its own ORDER BY. Residuo is a correlated sum over the movements: an issue of
        /// 100 followed by a use of -30 reads as 70. The LEFT JOIN keeps vouchers whose Tipo has no
        /// type row; SpendibileUnicaSoluzione is then NULL.
        /// </summary>
        private const string SqlElenco = @"SELECT g.ID, g.TipoVoucher, g.TipoAcconto, g.NumCard, g.Descrizione, g.DataEmissione, g.Valore, g.Tipo, g.WhsCode,
                                 g.Nome, g.Cognome, g.isDiscCard, g.DataScadenza, g.SignatureCode, t.SpendibileUnicaSoluzione,
                                 (SELECT ISNULL(SUM(m.IMPORTO), 0) FROM PELBEVO_GIFTCARD_MOV m WHERE m.ID_TESTATA = g.ID) AS Residuo
                            FROM PELBEVO_GIFTCARD g
                            LEFT JOIN PELBEVO_GIFTCARD_TIPO t ON t.Code = g.Tipo
                            WHERE ISNULL(g.Stato, '') <> 'X'";

        /// <summary>
        /// ISNULL turns "no movements" or an unknown ID into 0 instead of NULL, so the
        /// Convert.ToDecimal in Residuo never receives DBNull.
        /// </summary>
        private const string SqlResiduo = "SELECT ISNULL(SUM(IMPORTO), 0) FROM PELBEVO_GIFTCARD_MOV WHERE ID_TESTATA = @id";

        /// <summary>
        /// Ends with "WHERE " and a trailing space, so callers append a bare condition with no
        /// leading AND. Nothing here filters annulled vouchers; only GetEstrattoContoByNumCard adds
        /// that filter itself.
        /// </summary>
        private const string SqlMovimenti = @"SELECT m.ID, g.NumCard, g.Descrizione, m.DATA, m.IMPORTO, m.NOTE, m.MAGAZZINO, m.NUMCASSA, m.CASSCODE, m.CASSNAME, m.UID
                            FROM PELBEVO_GIFTCARD_MOV m
                            JOIN PELBEVO_GIFTCARD g ON g.ID = m.ID_TESTATA
                            WHERE ";

        #region emissione

        public int EmettiVoucher(Voucher voucher)
        {
            // The label only shapes the error messages. The behaviour is exactly that of Emetti.
            return Emetti(voucher, "Voucher");
        }

        /// <summary>
        /// Scrive testata, movimento di emissione e pagamenti in una transazione e torna l'ID del nuovo voucher.
        /// Il tipo (TipoGiftCard) deve essere tra quelli del negozio; la scadenza mancante viene dai giorni di
        /// validità del tipo.
        /// </summary>
        internal int Emetti(Voucher voucher, string nome)
        {
            // The first movement is the issue. Its amount becomes both the header's Valore and the
            // voucher's opening balance.
            if (voucher.Movimenti == null || voucher.Movimenti.Count == 0)
                throw new Exception(nome + ": manca il movimento di emissione");
            Voucher_Mov mov = voucher.Movimenti[0];
            // Rejecting zero and negative amounts means every new voucher starts with a positive
            // balance.
            if (mov.Importo <= 0)
                throw new Exception(nome + ": l'importo di emissione deve essere maggiore di zero");

            int giorniValidita;
            // This one query both checks that the type is allowed for the shop and fetches its
            // validity days. A type row with an empty WhsCode serves every shop. If no row
            // matches, the issue stops before anything is written; if several match, only the
            // first row read is used.
            using (DbCommand cmd = database.GetSqlStringCommand(@"SELECT GiorniValidita FROM PELBEVO_GIFTCARD_TIPO
                        WHERE Code = @tipo AND ISNULL(TipoVoucher, 'G') = @tipovoucher AND (ISNULL(WhsCode, '') = '' OR WhsCode = @whscode)"))
            {
                database.AddInParameter(cmd, "tipo", DbType.String, voucher.TipoGiftCard ?? "");
                database.AddInParameter(cmd, "tipovoucher", DbType.String, CodiceTipoVoucher(voucher.TipoVoucher));
                database.AddInParameter(cmd, "whscode", DbType.String, voucher.magazzino ?? "");
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (!dr.Read())
                        throw new Exception(nome + ": tipo '" + voucher.TipoGiftCard + "' non previsto per il negozio " + voucher.magazzino);
                    giorniValidita = DataUtils.ReadInt(dr["GiorniValidita"]);
                }
            }

            // A code may exist only once among vouchers that are not annulled, so the code of an
            // annulled voucher can be issued again. An empty Gift_ID skips the check, and the
            // insert then stores "" for it. This check runs before the transaction opens.
            if (!string.IsNullOrEmpty(voucher.Gift_ID))
            {
                using (DbCommand cmd = database.GetSqlStringCommand("SELECT COUNT(*) FROM PELBEVO_GIFTCARD WHERE Codice = @codice AND ISNULL(Stato, '') <> 'X'"))
                {
                    database.AddInParameter(cmd, "codice", DbType.String, voucher.Gift_ID);
                    if ((int)database.ExecuteScalar(cmd) > 0)
                        throw new Exception(nome + ": il codice " + voucher.Gift_ID + " è già stato emesso");
                }
            }

            // A missing issue date (below the SQL minimum) becomes the current time. For the
            // expiry, an explicit date wins. Otherwise it is the issue day plus the validity days:
            // with 30 days and an issue in the afternoon, it is midnight of the 30th day after.
            // With zero days the column stays NULL, and MotivoNonUtilizzabile never treats a NULL
            // expiry as expired.
            DateTime dataEmissione = voucher.DataEmissione < DataUtils.MinimumSqlDate ? DateTime.Now : voucher.DataEmissione;
            object dataScadenza = DBNull.Value;
            if (voucher.DataScadenza >= DataUtils.MinimumSqlDate)
                dataScadenza = voucher.DataScadenza;
            else if (giorniValidita > 0)
                dataScadenza = dataEmissione.Date.AddDays(giorniValidita);

            string sql = @"INSERT INTO PELBEVO_GIFTCARD (Codice, Tipo, Valore, DataEmissione, DataScadenza, WhsCode, Stato, NumCard, Nome, Cognome, PIN, EmailPIN,
                                  Descrizione, TipoVoucher, TipoAcconto, isDiscCard, MagazzinoSospeso, CassaSospeso, IDSospeso, SlpCode, SignatureCode)
                           VALUES (@codice, @tipo, @valore, @dataemissione, @datascadenza, @whscode, @stato, @numcard, @nome, @cognome, @pin, @emailpin,
                                  @descrizione, @tipovoucher, @tipoacconto, @isdisccard, @magsospeso, @cassasospeso, @idsospeso, @slpcode, @signature)
                           SELECT SCOPE_IDENTITY() AS ID";

            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                // The header, the issue movement and its payments share one transaction. A failing
                // payment insert therefore also removes the header, and no voucher is left without
                // its issue movement.
                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    int id;
                    using (DbCommand cmd = database.GetSqlStringCommand(sql))
                    {
                        database.AddInParameter(cmd, "codice", DbType.String, voucher.Gift_ID ?? "");
                        database.AddInParameter(cmd, "tipo", DbType.String, voucher.TipoGiftCard);
                        database.AddInParameter(cmd, "valore", DbType.Decimal, mov.Importo);
                        database.AddInParameter(cmd, "dataemissione", DbType.DateTime, dataEmissione);
                        database.AddInParameter(cmd, "datascadenza", DbType.DateTime, dataScadenza);
                        database.AddInParameter(cmd, "whscode", DbType.String, voucher.magazzino);
                        database.AddInParameter(cmd, "stato", DbType.String, string.IsNullOrEmpty(voucher.Stato) ? StatoAttivo : voucher.Stato);
                        database.AddInParameter(cmd, "numcard", DbType.Int64, voucher.NumCard);
                        database.AddInParameter(cmd, "nome", DbType.String, voucher.Nome);
                        database.AddInParameter(cmd, "cognome", DbType.String, voucher.Cognome);
                        database.AddInParameter(cmd, "pin", DbType.String, voucher.PIN);
                        database.AddInParameter(cmd, "emailpin", DbType.String, voucher.EmailPIN);
                        database.AddInParameter(cmd, "descrizione", DbType.String, voucher.Descrizione);
                        database.AddInParameter(cmd, "tipovoucher", DbType.String, CodiceTipoVoucher(voucher.TipoVoucher));
                        database.AddInParameter(cmd, "tipoacconto", DbType.String, (object)CodiceTipoAcconto(voucher.TipoAcconto) ?? DBNull.Value);
                        database.AddInParameter(cmd, "isdisccard", DbType.String, voucher.isDiscCard);
                        database.AddInParameter(cmd, "magsospeso", DbType.String, voucher.MagazzinoSospeso);
                        database.AddInParameter(cmd, "cassasospeso", DbType.Int32, voucher.CassaSospeso);
                        database.AddInParameter(cmd, "idsospeso", DbType.Int32, voucher.IDSospeso);
                        database.AddInParameter(cmd, "slpcode", DbType.Int32, voucher.SlpCode);
                        database.AddInParameter(cmd, "signature", DbType.String, voucher.SignatureCode);
                        // SCOPE_IDENTITY comes back as a numeric value, so Convert.ToInt32 is used
                        // rather than a cast.
                        id = Convert.ToInt32(database.ExecuteScalar(cmd, trans));
                    }

                    // The movement must point at the new header before it is written.
                    // ScriviMovimento copies TipoVoucher and TipoAcconto into the payments by
                    // reading that header, which is visible inside this same transaction.
                    mov.ID_Testata = id;
                    // A movement without a shop takes the voucher's shop, and ScriviMovimento in
                    // turn passes it on to payments that have none.
                    if (string.IsNullOrEmpty(mov.Magazzino))
                        mov.Magazzino = voucher.magazzino;
                    // The amount is written positive as given, so right after issue the balance
                    // equals Valore.
                    ScriviMovimento(mov, mov.Importo, trans);

                    trans.Commit();
                    return id;
                }
                catch
                {
                    // Undoes the header and any rows already written, then rethrows the original
                    // exception to the caller.
                    trans.Rollback();
                    throw;
                }
            }
        }

        #endregion

        #region movimenti e utilizzi

        public int InserisciMovimentoVoucher(Voucher_Mov voucherMov)
        {
            return InserisciMovimento(voucherMov, "Voucher");
        }

        /// <summary>
        /// Aggiunge un movimento (ricarica positiva o storno negativo) con i suoi pagamenti; il residuo non può
        /// diventare negativo.
        /// </summary>
        internal int InserisciMovimento(Voucher_Mov mov, string nome)
        {
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    // ControllaUtilizzabile throws for a missing, annulled or expired voucher.
                    // Even a positive top-up is therefore refused on an expired voucher. It reads
                    // on this transaction, so the check and the write see the same data.
                    decimal residuo = ControllaUtilizzabile(mov.ID_Testata, nome, trans);
                    // The sign is kept as given: a top-up always passes, and a reversal may not
                    // push the balance below zero. With a balance of 20 and an amount of -25 the
                    // sum is -5, which is refused, and the message shows 25.00 because the amount
                    // is negated for display.
                    if (residuo + mov.Importo < 0)
                        throw new Exception(nome + " " + mov.ID_Testata + ": importo " + (-mov.Importo).ToString("0.00") + " superiore al residuo " + residuo.ToString("0.00"));
                    int id = ScriviMovimento(mov, mov.Importo, trans);
                    trans.Commit();
                    return id;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        public List<int> UsaVoucher(List<Voucher_Mov> voucherMovLST)
        {
            return Usa(voucherMovLST, "Voucher");
        }

        /// <summary>
        /// Utilizzo in una vendita: ogni movimento scala dal residuo l'importo indicato (scritto negativo). Tutti o
        /// nessuno: un voucher annullato, scaduto, sconosciuto o con residuo insufficiente rifiuta l'intera richiesta.
        /// </summary>
        internal List<int> Usa(List<Voucher_Mov> movimenti, string nome)
        {
            List<int> ids = new List<int>();
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    // All uses share one transaction, and each check sees the rows already written
                    // earlier in this loop. With a balance of 50 and two uses of 30 on the same
                    // voucher, the second check sees 20 and fails, and the rollback also removes
                    // the first use.
                    foreach (Voucher_Mov mov in movimenti)
                    {
                        // The caller's sign is ignored: 30 and -30 both spend 30, and the amount
                        // is always written negative.
                        decimal importo = Math.Abs(mov.Importo);
                        decimal residuo = ControllaUtilizzabile(mov.ID_Testata, nome, trans);
                        if (importo > residuo)
                            throw new Exception(nome + " " + mov.ID_Testata + ": importo richiesto " + importo.ToString("0.00") + " superiore al residuo " + residuo.ToString("0.00"));
                        // The returned IDs follow the order of the input list, one per movement.
                        ids.Add(ScriviMovimento(mov, -importo, trans));
                    }
                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
            return ids;
        }

        public bool EliminaUtilizzoVoucherByUIDUtilizzo(string uIDUtilizzo)
        {
            return EliminaUtilizzo(uIDUtilizzo);
        }

        /// <summary>
        /// Cancella gli utilizzi (movimenti negativi) di una vendita, riconoscibili dal loro UID_UTILIZZO, e i loro
        /// pagamenti: il residuo torna quello di prima. False se non c'era nulla da cancellare.
        /// </summary>
        internal bool EliminaUtilizzo(string uidUtilizzo)
        {
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    // Payments are removed first because they point at movements through ID_Mov;
                    // deleting the movements first would leave payments pointing nowhere. Only
                    // negative movements are targeted, so an issue or top-up that carries the same
                    // UID_UTILIZZO survives.
                    using (DbCommand cmd = database.GetSqlStringCommand(@"DELETE FROM PELBEVO_GIFTCARD_P
                                WHERE ID_Mov IN (SELECT ID FROM PELBEVO_GIFTCARD_MOV WHERE UID_UTILIZZO = @uid AND IMPORTO < 0)"))
                    {
                        database.AddInParameter(cmd, "uid", DbType.String, uidUtilizzo);
                        database.ExecuteNonQuery(cmd, trans);
                    }
                    int righe;
                    using (DbCommand cmd = database.GetSqlStringCommand("DELETE FROM PELBEVO_GIFTCARD_MOV WHERE UID_UTILIZZO = @uid AND IMPORTO < 0"))
                    {
                        database.AddInParameter(cmd, "uid", DbType.String, uidUtilizzo);
                        righe = database.ExecuteNonQuery(cmd, trans);
                    }
                    trans.Commit();
                    // Only the movement count decides the result. Payments deleted under no
                    // movement do not make it true.
                    return righe > 0;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        public bool AnnullaVoucherByID(int idVoucher)
        {
            return Annulla(idVoucher);
        }

        /// <summary>
        /// Annulla il voucher (Stato 'X'): non compare più negli elenchi e non si può più usare.
        /// False se non esiste o era già annullato.
        /// </summary>
        internal bool Annulla(int id)
        {
            // The Stato condition makes a repeat call update nothing and return false. The
            // movements are untouched, so the sum still shows a balance, but MotivoNonUtilizzabile
            // refuses every further use.
            using (DbCommand cmd = database.GetSqlStringCommand("UPDATE PELBEVO_GIFTCARD SET Stato = 'X' WHERE ID = @id AND ISNULL(Stato, '') <> 'X'"))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, id);
                return database.ExecuteNonQuery(cmd) > 0;
            }
        }

        #endregion

        #region elenchi

        public List<ElencoVoucher> GetElencoVoucher(long numCard, DateTime dtDallaData, DateTime dtAllaData, string tipoVoucher, TipoAccontoFinanziario tipoAcconto)
        {
            // The string passed as tipoVoucher lands in GetElenco's tipo parameter, the type code
            // compared with g.Tipo. GetElenco's own tipoVoucher stays null, so these lists do not
            // filter gift cards from deposits.
            return GetElenco(numCard, dtDallaData, dtAllaData, null, tipoVoucher, tipoAcconto, false);
        }

        public List<ElencoVoucher> GetElencoVoucher(long numCard, DateTime dtDallaData, DateTime dtAllaData, string whsCode, string tipoVoucher, TipoAccontoFinanziario tipoAcconto)
        {
            return GetElenco(numCard, dtDallaData, dtAllaData, whsCode, tipoVoucher, tipoAcconto, false);
        }

        public List<ElencoVoucher> GetElencoVoucherSoloConResiduo(long numCard, DateTime dtDallaData, DateTime dtAllaData, string tipoVoucher, TipoAccontoFinanziario tipoAcconto)
        {
            return GetElenco(numCard, dtDallaData, dtAllaData, null, tipoVoucher, tipoAcconto, true);
        }

        public List<ElencoVoucher> GetElencoVoucherSoloConResiduo(long numCard, DateTime dtDallaData, DateTime dtAllaData, string whsCode, string tipoVoucher, TipoAccontoFinanziario tipoAcconto)
        {
            return GetElenco(numCard, dtDallaData, dtAllaData, whsCode, tipoVoucher, tipoAcconto, true);
        }

        /// <summary>
        /// Voucher (non annullati) della card emessi tra le due date (comprese), facoltativamente di un negozio, di un
        /// tipo (codice del tipo), di un tipo di acconto (Nessuno = tutti), solo con residuo e del tipo di voucher
        /// tipoVoucher ('G'/'A').
        /// </summary>
        internal List<ElencoVoucher> GetElenco(long numCard, DateTime dal, DateTime al, string whsCode, string tipo, TipoAccontoFinanziario tipoAcconto, bool conResiduo, string tipoVoucher = null)
        {
            // ISNULL lets numCard 0 select vouchers that have no card. The range is half-open on
            // the dates: dal.Date is included and the day after al.Date is excluded, so passing
            // the same day twice returns everything issued at any time on that day.
            string sql = SqlElenco + " AND ISNULL(g.NumCard, 0) = @numcard AND g.DataEmissione >= @dal AND g.DataEmissione < @al";
            if (tipoVoucher != null)
                sql += " AND ISNULL(g.TipoVoucher, 'G') = @tipovoucher";
            // A null shop means any shop, while an empty string selects only vouchers whose
            // WhsCode is empty. For tipo, null and empty both mean any type.
            if (whsCode != null)
                sql += " AND g.WhsCode = @whscode";
            if (!string.IsNullOrEmpty(tipo))
                sql += " AND g.Tipo = @tipo";
            // Nessuno adds no filter. Any other value is compared with its stored letter, so rows
            // with a NULL TipoAcconto drop out as soon as a deposit type is chosen.
            if (tipoAcconto != TipoAccontoFinanziario.Nessuno)
                sql += " AND g.TipoAcconto = @tipoacconto";
            // The subquery is repeated because SQL Server cannot use the Residuo alias inside
            // WHERE. A balance of exactly zero, or below it, is excluded.
            if (conResiduo)
                sql += " AND (SELECT ISNULL(SUM(m.IMPORTO), 0) FROM PELBEVO_GIFTCARD_MOV m WHERE m.ID_TESTATA = g.ID) > 0";
            sql += " ORDER BY g.ID";

            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "numcard", DbType.Int64, numCard);
                database.AddInParameter(cmd, "dal", DbType.DateTime, dal.Date);
                // Adding one day to al.Date is what makes the upper bound cover the whole last
                // day, whatever the time of the stored issue date.
                database.AddInParameter(cmd, "al", DbType.DateTime, al.Date.AddDays(1));
                if (whsCode != null)
                    database.AddInParameter(cmd, "whscode", DbType.String, whsCode);
                if (!string.IsNullOrEmpty(tipo))
                    database.AddInParameter(cmd, "tipo", DbType.String, tipo);
                if (tipoAcconto != TipoAccontoFinanziario.Nessuno)
                    database.AddInParameter(cmd, "tipoacconto", DbType.String, CodiceTipoAcconto(tipoAcconto));
                if (tipoVoucher != null)
                    database.AddInParameter(cmd, "tipovoucher", DbType.String, tipoVoucher);
                return LeggiElenco(cmd);
            }
        }

        public List<ElencoVoucher> GetElencoVoucher(List<int> lstId)
        {
            return GetElencoById(lstId, null, null);
        }

        public List<ElencoVoucher> GetElencoVoucher(List<int> lstId, string p1)
        {
            return GetElencoById(lstId, p1, null);
        }

        /// <summary>
        /// Voucher (non annullati) con gli ID dati, facoltativamente solo quelli del negozio whsCode e del tipo
        /// tipoVoucher ('G'/'A').
        /// </summary>
        internal List<ElencoVoucher> GetElencoById(List<int> ids, string whsCode, string tipoVoucher)
        {
            // An empty list returns early because "IN ()" is not valid SQL.
            if (ids.Count == 0)
                return new List<ElencoVoucher>();
            using (DbCommand cmd = database.GetSqlStringCommand(SqlElenco))
            {
                // The command is created first so that ParametriIn can attach @id0, @id1 and so on
                // to it. The real CommandText is only set below, once every filter has been
                // appended.
                string sql = SqlElenco + " AND g.ID IN (" + ParametriIn(cmd, "id", DbType.Int32, ids) + ")";
                if (whsCode != null)
                {
                    sql += " AND g.WhsCode = @whscode";
                    database.AddInParameter(cmd, "whscode", DbType.String, whsCode);
                }
                if (tipoVoucher != null)
                {
                    sql += " AND ISNULL(g.TipoVoucher, 'G') = @tipovoucher";
                    database.AddInParameter(cmd, "tipovoucher", DbType.String, tipoVoucher);
                }
                cmd.CommandText = sql + " ORDER BY g.ID";
                return LeggiElenco(cmd);
            }
        }

        public ElencoVoucher GetVoucherByCodPredef(string giftId)
        {
            return GetByCodPredef(giftId, null, null, "Voucher");
        }

        public ElencoVoucher GetVoucherByCodPredef(string giftId, string whscode)
        {
            return GetByCodPredef(giftId, whscode, null, "Voucher");
        }

        /// <summary>
        /// Il voucher (non annullato) con il codice predefinito dato; un codice sconosciuto è un errore.
        /// </summary>
        internal ElencoVoucher GetByCodPredef(string codice, string whsCode, string tipoVoucher, string nome)
        {
            // Parameters are added on this command as the filters grow, and the final text
            // replaces the initial one only at the end.
            string sql = SqlElenco + " AND g.Codice = @codice";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "codice", DbType.String, codice);
                if (whsCode != null)
                {
                    sql += " AND g.WhsCode = @whscode";
                    database.AddInParameter(cmd, "whscode", DbType.String, whsCode);
                }
                if (tipoVoucher != null)
                {
                    sql += " AND ISNULL(g.TipoVoucher, 'G') = @tipovoucher";
                    database.AddInParameter(cmd, "tipovoucher", DbType.String, tipoVoucher);
                }
                // Newest first: when several non-annulled vouchers share the code, the one with
                // the highest ID is returned.
                cmd.CommandText = sql + " ORDER BY g.ID DESC";
                List<ElencoVoucher> elenco = LeggiElenco(cmd);
                // An unknown code is an exception, never null, so callers can use the result
                // without checking it.
                if (elenco.Count == 0)
                    throw new Exception(nome + " con codice " + codice + " inesistente");
                return elenco[0];
            }
        }

        /// <summary>
        /// Gli acconti legati a un sospeso (negozio, cassa, ID della vendita sospesa), facoltativamente solo con residuo.
        /// </summary>
        public List<ElencoVoucher> GetElencoVoucherBySospeso(string magazzinoSospeso, int cassaSospeso, int idSospeso, bool conResiduo)
        {
            // All three fields must match exactly. TipoVoucher is not filtered here, so any
            // voucher carrying the same suspended-sale link is returned.
            string sql = SqlElenco + " AND g.MagazzinoSospeso = @magazzino AND g.CassaSospeso = @cassa AND g.IDSospeso = @idsospeso";
            if (conResiduo)
                sql += " AND (SELECT ISNULL(SUM(m.IMPORTO), 0) FROM PELBEVO_GIFTCARD_MOV m WHERE m.ID_TESTATA = g.ID) > 0";
            using (DbCommand cmd = database.GetSqlStringCommand(sql + " ORDER BY g.ID"))
            {
                database.AddInParameter(cmd, "magazzino", DbType.String, magazzinoSospeso);
                database.AddInParameter(cmd, "cassa", DbType.Int32, cassaSospeso);
                database.AddInParameter(cmd, "idsospeso", DbType.Int32, idSospeso);
                return LeggiElenco(cmd);
            }
        }

        /// <summary>
        /// Lega l'acconto finanziario idAcconto alla vendita sospesa (negozio, cassa, ID).
        /// </summary>
        public void AssociaAccontoASospeso(string magazzinoSospeso, int cassaSospeso, int idSospeso, int idAcconto)
        {
            // Only rows whose TipoVoucher is exactly 'A' are touched, so a NULL type, which counts
            // as 'G' elsewhere, is excluded. A row that is already linked is simply overwritten
            // with the new sale.
            using (DbCommand cmd = database.GetSqlStringCommand(@"UPDATE PELBEVO_GIFTCARD SET MagazzinoSospeso = @magazzino, CassaSospeso = @cassa, IDSospeso = @idsospeso
                        WHERE ID = @id AND TipoVoucher = 'A' AND ISNULL(Stato, '') <> 'X'"))
            {
                database.AddInParameter(cmd, "magazzino", DbType.String, magazzinoSospeso);
                database.AddInParameter(cmd, "cassa", DbType.Int32, cassaSospeso);
                database.AddInParameter(cmd, "idsospeso", DbType.Int32, idSospeso);
                database.AddInParameter(cmd, "id", DbType.Int32, idAcconto);
                // A gift card, an annulled deposit and a missing ID all update zero rows, and all
                // three produce the same "not found" error.
                if (database.ExecuteNonQuery(cmd) == 0)
                    throw new Exception("Acconto finanziario " + idAcconto + " non trovato");
            }
        }

        /// <summary>
        /// I codici (tipi) di voucher del negozio per tipo di voucher.
        /// </summary>
        public DataTable GetCodiciVoucher(string whscode, TipoVoucher tipoVoucher)
        {
            return GetTipi(whscode, CodiceTipoVoucher(tipoVoucher), null);
        }

        /// <summary>
        /// I codici (tipi) di acconto finanziario del negozio per tipo di acconto.
        /// </summary>
        public DataTable GetCodiciVoucher(string whscode, TipoAccontoFinanziario tipoAccontoFinanziario)
        {
            // The voucher type is fixed to 'A'. Nessuno maps to null in CodiceTipoAcconto, and
            // GetTipi then returns every deposit type instead of filtering.
            return GetTipi(whscode, "A", CodiceTipoAcconto(tipoAccontoFinanziario));
        }

        /// <summary>
        /// Tipi di PELBEVO_GIFTCARD_TIPO validi per il negozio (WhsCode vuoto = tutti i negozi), con la modalità di
        /// pagamento della configurazione.
        /// </summary>
        internal DataTable GetTipi(string whscode, string tipoVoucher, string tipoAcconto)
        {
            // The LEFT JOIN leaves ModPag_GiftCard NULL for a type that has no configuration row.
            // If a type has several configuration rows, the type appears once for each of them.
            string sql = @"SELECT t.Code, t.Descrizione, t.Importo, t.GiorniValidita, t.TipoVoucher, t.TipoAcconto, t.SpendibileUnicaSoluzione, c.ModPag_GiftCard
                           FROM PELBEVO_GIFTCARD_TIPO t
                           LEFT JOIN PELBEVO_GIFTCARD_CFG c ON c.Tipo = t.Code
                           WHERE ISNULL(t.TipoVoucher, 'G') = @tipovoucher AND (ISNULL(t.WhsCode, '') = '' OR t.WhsCode = @whscode)";
            if (tipoAcconto != null)
                sql += " AND t.TipoAcconto = @tipoacconto";
            using (DbCommand cmd = database.GetSqlStringCommand(sql + " ORDER BY t.Code"))
            {
                database.AddInParameter(cmd, "tipovoucher", DbType.String, tipoVoucher);
                database.AddInParameter(cmd, "whscode", DbType.String, whscode);
                if (tipoAcconto != null)
                    database.AddInParameter(cmd, "tipoacconto", DbType.String, tipoAcconto);
                // Load takes its columns from the reader, so the table's shape follows the SELECT
                // list above.
                DataTable dt = new DataTable("TIPI");
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    dt.Load(dr);
                }
                return dt;
            }
        }

        #endregion

        #region estratti conto e dettaglio

        public List<MovimentoVoucher> GetEstrattoContoVoucher(List<int> lstId)
        {
            return GetEstrattoConto(lstId, null);
        }

        /// <summary>
        /// Movimenti dei voucher con gli ID dati (del tipo tipoVoucher se dato), in ordine di voucher e di data.
        /// </summary>
        internal List<MovimentoVoucher> GetEstrattoConto(List<int> ids, string tipoVoucher)
        {
            // An empty list returns early for the same reason as GetElencoById: an empty IN list
            // is not valid SQL.
            if (ids.Count == 0)
                return new List<MovimentoVoucher>();
            using (DbCommand cmd = database.GetSqlStringCommand(SqlMovimenti))
            {
                // The condition follows SqlMovimenti's trailing "WHERE " directly, so it must not
                // start with AND.
                string sql = SqlMovimenti + "m.ID_TESTATA IN (" + ParametriIn(cmd, "id", DbType.Int32, ids) + ")";
                if (tipoVoucher != null)
                {
                    sql += " AND ISNULL(g.TipoVoucher, 'G') = @tipovoucher";
                    database.AddInParameter(cmd, "tipovoucher", DbType.String, tipoVoucher);
                }
                // Rows are grouped by voucher and then ordered by date, with the movement ID
                // breaking ties between movements that share the same timestamp.
                cmd.CommandText = sql + " ORDER BY m.ID_TESTATA, m.DATA, m.ID";
                return LeggiMovimenti(cmd);
            }
        }

        public List<MovimentoVoucher> GetEstrattoContoVoucherByNumCard(long numCard)
        {
            return GetEstrattoContoByNumCard(numCard, null);
        }

        /// <summary>
        /// Movimenti di tutti i voucher (non annullati) della card.
        /// </summary>
        internal List<MovimentoVoucher> GetEstrattoContoByNumCard(long numCard, string tipoVoucher)
        {
            // NumCard is compared directly, unlike the ISNULL in GetElenco, so numCard 0 does not
            // match vouchers whose card is NULL.
            string sql = SqlMovimenti + "g.NumCard = @numcard AND ISNULL(g.Stato, '') <> 'X'";
            if (tipoVoucher != null)
                sql += " AND ISNULL(g.TipoVoucher, 'G') = @tipovoucher";
            using (DbCommand cmd = database.GetSqlStringCommand(sql + " ORDER BY m.ID_TESTATA, m.DATA, m.ID"))
            {
                database.AddInParameter(cmd, "numcard", DbType.Int64, numCard);
                if (tipoVoucher != null)
                    database.AddInParameter(cmd, "tipovoucher", DbType.String, tipoVoucher);
                return LeggiMovimenti(cmd);
            }
        }

        public List<MovimentoVoucher> GetMovimentiByUID(List<string> lstUID)
        {
            // An empty UID list returns early, so no invalid "IN ()" is ever sent.
            if (lstUID.Count == 0)
                return new List<MovimentoVoucher>();
            using (DbCommand cmd = database.GetSqlStringCommand(SqlMovimenti))
            {
                // Movements are found by their own UID, whatever the state of their voucher, and
                // are returned in insertion order.
                cmd.CommandText = SqlMovimenti + "m.UID IN (" + ParametriIn(cmd, "uid", DbType.String, lstUID) + ") ORDER BY m.ID";
                return LeggiMovimenti(cmd);
            }
        }

        /// <summary>
        /// Il voucher con tutti i suoi movimenti (il primo è l'emissione) e i loro pagamenti.
        /// </summary>
        public Voucher GetVoucherById(int id)
        {
            // Header, movements and payments are read by three separate queries, without a
            // transaction.
            Voucher voucher = new Voucher();
            using (DbCommand cmd = database.GetSqlStringCommand("SELECT * FROM PELBEVO_GIFTCARD WHERE ID = @id"))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, id);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (!dr.Read())
                        throw new Exception("Voucher " + id + " non trovato");
                    voucher.ID = DataUtils.ReadInt(dr["ID"]);
                    voucher.Gift_ID = DataUtils.ReadString(dr["Codice"]);
                    voucher.TipoGiftCard = DataUtils.ReadString(dr["Tipo"]);
                    voucher.DataEmissione = DataUtils.ReadDateTime(dr["DataEmissione"]);
                    // A NULL expiry becomes DateTime.MinValue, the same convention LeggiElenco
                    // uses for "no expiry".
                    voucher.DataScadenza = dr["DataScadenza"] is DBNull ? DateTime.MinValue : (DateTime)dr["DataScadenza"];
                    voucher.magazzino = DataUtils.ReadString(dr["WhsCode"]);
                    voucher.Stato = DataUtils.ReadString(dr["Stato"]);
                    voucher.NumCard = DataUtils.ReadInt64(dr["NumCard"]);
                    voucher.Nome = DataUtils.ReadString(dr["Nome"]);
                    voucher.Cognome = DataUtils.ReadString(dr["Cognome"]);
                    voucher.PIN = DataUtils.ReadString(dr["PIN"]);
                    voucher.EmailPIN = DataUtils.ReadString(dr["EmailPIN"]);
                    voucher.Descrizione = DataUtils.ReadString(dr["Descrizione"]);
                    voucher.TipoVoucher = TipoVoucherDaCodice(DataUtils.ReadString(dr["TipoVoucher"]));
                    voucher.TipoAcconto = TipoAccontoDaCodice(DataUtils.ReadString(dr["TipoAcconto"]));
                    voucher.isDiscCard = DataUtils.ReadString(dr["isDiscCard"]);
                    voucher.MagazzinoSospeso = DataUtils.ReadString(dr["MagazzinoSospeso"]);
                    voucher.CassaSospeso = DataUtils.ReadInt(dr["CassaSospeso"]);
                    voucher.IDSospeso = DataUtils.ReadInt(dr["IDSospeso"]);
                    voucher.SlpCode = DataUtils.ReadInt(dr["SlpCode"]);
                    voucher.SignatureCode = DataUtils.ReadString(dr["SignatureCode"], false, true);
                }
            }

            // Movements are indexed by ID so that the payments, which come from a separate query,
            // can be attached to them. ORDER BY ID puts the issue first, because Emetti writes it
            // before any other movement.
            Dictionary<int, Voucher_Mov> movimenti = new Dictionary<int, Voucher_Mov>();
            using (DbCommand cmd = database.GetSqlStringCommand("SELECT * FROM PELBEVO_GIFTCARD_MOV WHERE ID_TESTATA = @id ORDER BY ID"))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, id);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        Voucher_Mov mov = new Voucher_Mov
                        {
                            ID = DataUtils.ReadInt(dr["ID"]),
                            ID_Testata = DataUtils.ReadInt(dr["ID_TESTATA"]),
                            Importo = DataUtils.ReadDecimal(dr["IMPORTO"]),
                            Note = DataUtils.ReadString(dr["NOTE"]),
                            CassCode = DataUtils.ReadString(dr["CASSCODE"]),
                            CassName = DataUtils.ReadString(dr["CASSNAME"]),
                            Data = DataUtils.ReadDateTime(dr["DATA"]),
                            TipoUtilizzo = DataUtils.ReadString(dr["TIPOUTILIZZO"]),
                            UID_Utilizzo = DataUtils.ReadString(dr["UID_UTILIZZO"]),
                            AGGCONT = DataUtils.ReadInt(dr["AGGCONT"]),
                            Magazzino = DataUtils.ReadString(dr["MAGAZZINO"]),
                            Cassa = DataUtils.ReadInt(dr["NUMCASSA"]),
                            UID = DataUtils.ReadString(dr["UID"]),
                            UlterioreAbbuono = DataUtils.ReadDecimal(dr["ULTERIOREABBUONO"]),
                        };
                        movimenti.Add(mov.ID, mov);
                        voucher.Movimenti.Add(mov);
                    }
                }
            }

            // The join limits the payments to the movements of this voucher, which are the keys
            // already loaded into the dictionary.
            using (DbCommand cmd = database.GetSqlStringCommand(@"SELECT p.* FROM PELBEVO_GIFTCARD_P p
                        JOIN PELBEVO_GIFTCARD_MOV m ON m.ID = p.ID_Mov WHERE m.ID_TESTATA = @id ORDER BY p.ID"))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, id);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        Voucher_Pag pag = new Voucher_Pag
                        {
                            ID = DataUtils.ReadInt(dr["ID"]),
                            ID_Mov = DataUtils.ReadInt(dr["ID_Mov"]),
                            CODPAG = DataUtils.ReadString(dr["CODPAG"]),
                            Importo = DataUtils.ReadDecimal(dr["IMPORTO"]),
                            NumCassa = DataUtils.ReadInt(dr["NUMCASSA"]),
                            CodDivisa = DataUtils.ReadString(dr["CodDivisa"]),
                            CambioInDivisa = DataUtils.ReadDecimal(dr["CambioInDivisa"]),
                            ImportoInDivisa = DataUtils.ReadDecimal(dr["ImportoInDivisa"]),
                            Data = DataUtils.ReadDateTime(dr["DATA"]),
                            Magazzino = DataUtils.ReadString(dr["MAGAZZINO"]),
                            TipPag = DataUtils.ReadString(dr["TipPag"]),
                            PosSTAN = DataUtils.ReadString(dr["PosSTAN"]),
                            PosTid = DataUtils.ReadString(dr["PosTid"]),
                            PosOpn = DataUtils.ReadString(dr["PosOpn"]),
                            PosCardId = DataUtils.ReadString(dr["PosCardId"]),
                            PosPAN = DataUtils.ReadString(dr["PosPAN"]),
                            PosAcqid = DataUtils.ReadString(dr["PosAcqid"]),
                            PosOpnV = DataUtils.ReadString(dr["PosOpnV"]),
                            PosSTANV = DataUtils.ReadString(dr["PosSTANV"]),
                            VoidDate = DataUtils.ReadString(dr["VoidDate"]),
                        };
                        // Each payment is appended to the list of the movement it belongs to, in
                        // payment-ID order.
                        movimenti[pag.ID_Mov].TipoPagamento.Add(pag);
                    }
                }
            }
            return voucher;
        }

        public DataTable GetVoucherInfoById(int id, int type)
        {
            return GetInfo(id, type, "Voucher");
        }

        /// <summary>
        /// Dati per la stampa (tabella GIFT_INFO): intestatario, importo emesso, codice, nota dell'emissione,
        /// scadenza. type è il TipoVoucher (0 gift card, 1 acconto finanziario).
        /// </summary>
        internal DataTable GetInfo(int id, int type, string nome)
        {
            // The LEFT JOIN picks the lowest-ID movement, the issue, to supply the note; a header
            // with no movements still returns a row with a NULL note. IMPORTO is Valore, the
            // issued amount, not the current balance. Annulled vouchers are not excluded.
            string sql = @"SELECT g.ID, ISNULL(g.TipoVoucher, 'G') AS TIPOVOUCHER, g.Nome AS NOME, g.Cognome AS COGNOME, g.Valore AS IMPORTO,
                                  g.Codice AS BARCODE, m.NOTE AS NOTE, g.DataScadenza AS DATASCADENZA
                           FROM PELBEVO_GIFTCARD g
                           LEFT JOIN PELBEVO_GIFTCARD_MOV m ON m.ID = (SELECT MIN(x.ID) FROM PELBEVO_GIFTCARD_MOV x WHERE x.ID_TESTATA = g.ID)
                           WHERE g.ID = @id AND ISNULL(g.TipoVoucher, 'G') = @tipovoucher";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, id);
                // The number is cast to the enum. CodiceTipoVoucher maps every value other than
                // AccontoFinanziario to "G", so an unexpected number looks for a gift card.
                database.AddInParameter(cmd, "tipovoucher", DbType.String, CodiceTipoVoucher((TipoVoucher)type));
                DataTable dt = new DataTable("GIFT_INFO");
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    dt.Load(dr);
                }
                // A wrong ID and a mismatched type give the same error, since both leave the table
                // empty.
                if (dt.Rows.Count == 0)
                    throw new Exception(nome + " " + id + " inesistente");
                dt.TableName = "GIFT_INFO";
                return dt;
            }
        }

        #endregion

        #region codici esterni

        /// <summary>
        /// Quanto si può usare, fino ad amount, del voucher con codice giftId (di qualsiasi tipo): il residuo se
        /// minore, 0 se scaduto. getInactive ammette anche i voucher non attivi (mai quelli annullati).
        /// </summary>
        public decimal CheckExtByCod(string giftId, string whscode, decimal amount, bool getInactive)
        {
            return UtilizzabileDaCodice(giftId, null, amount, getInactive);
        }

        /// <summary>
        /// Come CheckExtByCod, per un codice del tipo di voucher dato.
        /// </summary>
        public decimal CheckExtByCodEmissione(string giftId, string whscode, decimal amount, TipoVoucher type, bool getInactive)
        {
            return UtilizzabileDaCodice(giftId, CodiceTipoVoucher(type), amount, getInactive);
        }

        /// <summary>
        /// IdDaCodice throws first if the code is unknown, so what follows always works on an
        /// existing ID.
        /// </summary>
        private decimal UtilizzabileDaCodice(string giftId, string tipoVoucher, decimal amount, bool getInactive)
        {
            int id = IdDaCodice(giftId, tipoVoucher, getInactive);
            // Solo letture: la transazione serve a leggere stato e residuo sulla stessa connessione, poi si scarta.
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    // Caps the result at the requested amount and floors it at zero. Amount 50
                    // with a balance of 30 gives 30; with a balance of 80 it gives 50; an expired
                    // voucher gives 0; a negative amount gives 0.
                    return Math.Max(0, Math.Min(amount, Utilizzabile(id, trans)));
                }
                finally
                {
                    // Rolled back in every case, success included, because nothing was written.
                    trans.Rollback();
                }
            }
        }

        /// <summary>
        /// Brucia amount dal voucher con codice giftId nel negozio whscode: torna l'ID del movimento scritto, 0 se il
        /// residuo non basta (o il voucher è scaduto). Un codice sconosciuto è un errore.
        /// </summary>
        public int BurnExtByCod(string giftId, string whscode, decimal amount)
        {
            // Without getInactive only vouchers whose state is exactly 'A' qualify, of either
            // voucher type.
            int id = IdDaCodice(giftId, null, false);
            return Brucia(new Voucher_Mov { ID_Testata = id, Importo = amount, Magazzino = whscode });
        }

        /// <summary>
        /// Brucia ogni movimento (ID_Testata, Importo) per conto suo: per ognuno l'ID del movimento scritto, 0 se
        /// rifiutato.
        /// </summary>
        public List<int> BurnExtByMovs(List<Voucher_Mov> voucherMovLST)
        {
            // Each movement is burned in its own transaction. Earlier burns stay committed even
            // when a later one is refused, and if a later one throws they are still committed.
            List<int> ids = new List<int>();
            foreach (Voucher_Mov mov in voucherMovLST)
                ids.Add(Brucia(mov));
            return ids;
        }

        private int Brucia(Voucher_Mov mov)
        {
            // The sign is ignored, so 20 and -20 both burn 20.
            decimal importo = Math.Abs(mov.Importo);
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    int id = 0;
                    // Utilizzabile returns 0 for a missing, annulled or expired voucher, so those
                    // cases are refused with 0 rather than raising an error. A zero amount is
                    // refused too. With a balance of 15 and an amount of 20, nothing is written
                    // and 0 is returned. There is no check on state 'A' here, so BurnExtByMovs can
                    // burn a voucher that is inactive but not annulled.
                    if (importo > 0 && Utilizzabile(mov.ID_Testata, trans) >= importo)
                        id = ScriviMovimento(mov, -importo, trans);
                    // The commit also runs when nothing was written; in that case it ends an empty
                    // transaction.
                    trans.Commit();
                    return id;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Annulled vouchers never match. Without getInactive the state must also be exactly 'A'.
        /// The newest matching ID wins.
        /// </summary>
        private int IdDaCodice(string giftId, string tipoVoucher, bool getInactive)
        {
            string sql = "SELECT ID FROM PELBEVO_GIFTCARD WHERE Codice = @codice AND ISNULL(Stato, '') <> 'X'";
            if (!getInactive)
                sql += " AND Stato = 'A'";
            if (tipoVoucher != null)
                sql += " AND ISNULL(TipoVoucher, 'G') = @tipovoucher";
            using (DbCommand cmd = database.GetSqlStringCommand(sql + " ORDER BY ID DESC"))
            {
                // A null code is sent as "" so the parameter always has a value.
                database.AddInParameter(cmd, "codice", DbType.String, giftId ?? "");
                if (tipoVoucher != null)
                    database.AddInParameter(cmd, "tipovoucher", DbType.String, tipoVoucher);
                object id = database.ExecuteScalar(cmd);
                // An empty or null code is refused even if rows with an empty Codice exist, since
                // Emetti stores "" for vouchers that have no code.
                if (id == null || id is DBNull || string.IsNullOrEmpty(giftId))
                    throw new Exception("Codice " + giftId + " non trovato");
                return Convert.ToInt32(id);
            }
        }

        #endregion

        #region utilità

        /// <summary>
        /// Residuo del voucher id; il voucher deve esistere, non essere annullato né scaduto.
        /// </summary>
        private decimal ControllaUtilizzabile(int id, string nome, DbTransaction trans)
        {
            decimal residuo;
            // The reason doubles as the exception message, so callers get a sentence that already
            // carries the label and the ID.
            string motivo = MotivoNonUtilizzabile(id, nome, trans, out residuo);
            if (motivo != null)
                throw new Exception(motivo);
            return residuo;
        }

        /// <summary>
        /// Residuo utilizzabile: 0 se il voucher non c'è, è annullato o scaduto.
        /// </summary>
        private decimal Utilizzabile(int id, DbTransaction trans)
        {
            decimal residuo;
            // Discards the reason and turns every refusal into a usable amount of 0, which both
            // UtilizzabileDaCodice and Brucia rely on.
            return MotivoNonUtilizzabile(id, "Voucher", trans, out residuo) == null ? residuo : 0;
        }

        /// <summary>
        /// Perché il voucher id non si può usare (inesistente, annullato, scaduto), null se si può; residuo è il suo
        /// residuo.
        /// </summary>
        private string MotivoNonUtilizzabile(int id, string nome, DbTransaction trans, out decimal residuo)
        {
            // Residuo stays 0 on every refusal, because the sum is only read once all checks have
            // passed.
            residuo = 0;
            using (DbCommand cmd = database.GetSqlStringCommand("SELECT Stato, DataScadenza FROM PELBEVO_GIFTCARD WHERE ID = @id"))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, id);
                using (IDataReader dr = database.ExecuteReader(cmd, trans))
                {
                    if (!dr.Read())
                        return nome + " " + id + " inesistente";
                    // Only 'X' blocks here. A NULL state, or any other inactive state, passes this
                    // check.
                    if (DataUtils.ReadString(dr["Stato"]) == StatoAnnullato)
                        return nome + " " + id + ": annullamento registrato, non più utilizzabile";
                    // Only the date parts are compared, so a voucher can still be used on its
                    // expiry day and is refused from the next day on. A NULL expiry never expires.
                    if (!(dr["DataScadenza"] is DBNull) && ((DateTime)dr["DataScadenza"]).Date < DateTime.Today)
                        return nome + " " + id + ": scadenza superata il " + ((DateTime)dr["DataScadenza"]).ToString("dd/MM/yyyy");
                }
            }
            // The balance is read on the caller's transaction, so it includes movements written
            // earlier in the same transaction.
            residuo = Residuo(id, trans);
            return null;
        }

        private decimal Residuo(int id, DbTransaction trans)
        {
            using (DbCommand cmd = database.GetSqlStringCommand(SqlResiduo))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, id);
                // SqlResiduo always returns a number thanks to ISNULL, so Convert.ToDecimal always
                // has a value to convert.
                return Convert.ToDecimal(database.ExecuteScalar(cmd, trans));
            }
        }

        /// <summary>
        /// Scrive il movimento (con l'importo dato, già col segno) e i suoi pagamenti; torna l'ID del movimento.
        /// I pagamenti portano il tipo di voucher e di acconto della testata.
        /// </summary>
        private int ScriviMovimento(Voucher_Mov mov, decimal importo, DbTransaction trans)
        {
            // The signed amount comes from the argument rather than from mov.Importo, so each
            // caller decides the sign; mov.Importo itself is not changed.
            string sql = @"INSERT INTO PELBEVO_GIFTCARD_MOV (ID_TESTATA, DATA, IMPORTO, AGGCONT, MAGAZZINO, NUMCASSA, NOTE, CASSCODE, CASSNAME, TIPOUTILIZZO, UID_UTILIZZO, UID, ULTERIOREABBUONO)
                           VALUES (@idtestata, @data, @importo, @aggcont, @magazzino, @numcassa, @note, @casscode, @cassname, @tipoutilizzo, @uidutilizzo, @uid, @abbuono)
                           SELECT SCOPE_IDENTITY() AS ID";
            int idMov;
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "idtestata", DbType.Int32, mov.ID_Testata);
                // A missing date, below the SQL minimum, becomes the current time. Payments get
                // the same default below.
                database.AddInParameter(cmd, "data", DbType.DateTime, mov.Data < DataUtils.MinimumSqlDate ? DateTime.Now : mov.Data);
                database.AddInParameter(cmd, "importo", DbType.Decimal, importo);
                database.AddInParameter(cmd, "aggcont", DbType.Int32, mov.AGGCONT);
                database.AddInParameter(cmd, "magazzino", DbType.String, mov.Magazzino);
                database.AddInParameter(cmd, "numcassa", DbType.Int32, mov.Cassa);
                database.AddInParameter(cmd, "note", DbType.String, mov.Note);
                database.AddInParameter(cmd, "casscode", DbType.String, mov.CassCode);
                database.AddInParameter(cmd, "cassname", DbType.String, mov.CassName);
                database.AddInParameter(cmd, "tipoutilizzo", DbType.String, mov.TipoUtilizzo);
                database.AddInParameter(cmd, "uidutilizzo", DbType.String, mov.UID_Utilizzo);
                // A missing UID is generated here. The new value goes only to the database;
                // mov.UID keeps its empty value.
                database.AddInParameter(cmd, "uid", DbType.String, string.IsNullOrEmpty(mov.UID) ? Guid.NewGuid().ToString() : mov.UID);
                database.AddInParameter(cmd, "abbuono", DbType.Decimal, mov.UlterioreAbbuono);
                idMov = Convert.ToInt32(database.ExecuteScalar(cmd, trans));
            }

            // A movement without a payment list is written on its own.
            if (mov.TipoPagamento == null)
                return idMov;
            foreach (Voucher_Pag pag in mov.TipoPagamento)
            {
                // INSERT…SELECT copies TipoAcconto and TipoVoucher from the header, turning a NULL
                // type into 'G'. If no header row matches, nothing is inserted. Every caller has
                // either just written the header or has already checked that it exists.
                using (DbCommand cmd = database.GetSqlStringCommand(@"INSERT INTO PELBEVO_GIFTCARD_P (ID_Mov, CODPAG, DATA, IMPORTO, MAGAZZINO, NUMCASSA, TipoAcconto, TipoVoucher,
                                CodDivisa, CambioInDivisa, ImportoInDivisa, TipPag, PosSTAN, PosTid, PosOpn, PosCardId, PosPAN, PosAcqid, PosOpnV, PosSTANV, VoidDate)
                            SELECT @idmov, @codpag, @data, @importo, @magazzino, @numcassa, TipoAcconto, ISNULL(TipoVoucher, 'G'),
                                @coddivisa, @cambio, @importodivisa, @tippag, @posstan, @postid, @posopn, @poscardid, @pospan, @posacqid, @posopnv, @posstanv, @voiddate
                            FROM PELBEVO_GIFTCARD WHERE ID = @idtestata"))
                {
                    database.AddInParameter(cmd, "idmov", DbType.Int32, idMov);
                    database.AddInParameter(cmd, "codpag", DbType.String, pag.CODPAG);
                    database.AddInParameter(cmd, "data", DbType.DateTime, pag.Data < DataUtils.MinimumSqlDate ? DateTime.Now : pag.Data);
                    database.AddInParameter(cmd, "importo", DbType.Decimal, pag.Importo);
                    // A payment without a shop takes the movement's shop, which Emetti in turn
                    // filled from the voucher.
                    database.AddInParameter(cmd, "magazzino", DbType.String, string.IsNullOrEmpty(pag.Magazzino) ? mov.Magazzino : pag.Magazzino);
                    database.AddInParameter(cmd, "numcassa", DbType.Int32, pag.NumCassa);
                    database.AddInParameter(cmd, "coddivisa", DbType.String, pag.CodDivisa);
                    database.AddInParameter(cmd, "cambio", DbType.Decimal, pag.CambioInDivisa);
                    database.AddInParameter(cmd, "importodivisa", DbType.Decimal, pag.ImportoInDivisa);
                    database.AddInParameter(cmd, "tippag", DbType.String, pag.TipPag);
                    database.AddInParameter(cmd, "posstan", DbType.String, pag.PosSTAN);
                    database.AddInParameter(cmd, "postid", DbType.String, pag.PosTid);
                    database.AddInParameter(cmd, "posopn", DbType.String, pag.PosOpn);
                    database.AddInParameter(cmd, "poscardid", DbType.String, pag.PosCardId);
                    database.AddInParameter(cmd, "pospan", DbType.String, pag.PosPAN);
                    database.AddInParameter(cmd, "posacqid", DbType.String, pag.PosAcqid);
                    database.AddInParameter(cmd, "posopnv", DbType.String, pag.PosOpnV);
                    database.AddInParameter(cmd, "posstanv", DbType.String, pag.PosSTANV);
                    database.AddInParameter(cmd, "voiddate", DbType.String, pag.VoidDate);
                    database.AddInParameter(cmd, "idtestata", DbType.Int32, mov.ID_Testata);
                    database.ExecuteNonQuery(cmd, trans);
                }
            }
            return idMov;
        }

        /// <summary>
        /// Reads rows with the SqlElenco column list, so any command passed in must start from that
        /// SELECT.
        /// </summary>
        private List<ElencoVoucher> LeggiElenco(DbCommand cmd)
        {
            List<ElencoVoucher> elenco = new List<ElencoVoucher>();
            using (IDataReader dr = database.ExecuteReader(cmd))
            {
                while (dr.Read())
                {
                    // Residuo is converted directly because the subquery never yields NULL.
                    // Cliente joins first name and surname and trims the result, so a missing
                    // first name leaves just the surname with no stray space. A NULL expiry
                    // becomes DateTime.MinValue. Importo is the issued Valore, not the balance.
                    elenco.Add(new ElencoVoucher
                    {
                        ID = DataUtils.ReadInt(dr["ID"]),
                        TipoVoucher = TipoVoucherDaCodice(DataUtils.ReadString(dr["TipoVoucher"])),
                        TipoAccontoFinanziario = TipoAccontoDaCodice(DataUtils.ReadString(dr["TipoAcconto"])),
                        NumCard = DataUtils.ReadInt64(dr["NumCard"]),
                        Descrizione = DataUtils.ReadString(dr["Descrizione"]),
                        DataEmissione = DataUtils.ReadDateTime(dr["DataEmissione"]),
                        Residuo = Convert.ToDecimal(dr["Residuo"]),
                        Importo = DataUtils.ReadDecimal(dr["Valore"]),
                        TipoGiftCard = DataUtils.ReadString(dr["Tipo"]),
                        Magazzino = DataUtils.ReadString(dr["WhsCode"]),
                        Cliente = (DataUtils.ReadString(dr["Nome"], false, true) + " " + DataUtils.ReadString(dr["Cognome"], false, true)).Trim(),
                        isDiscCard = DataUtils.ReadString(dr["isDiscCard"]),
                        DataScadenza = dr["DataScadenza"] is DBNull ? DateTime.MinValue : (DateTime)dr["DataScadenza"],
                        SignatureCode = DataUtils.ReadString(dr["SignatureCode"]),
                        SpendibileUnicaSoluzione = DataUtils.ReadString(dr["SpendibileUnicaSoluzione"]),
                    });
                }
            }
            return elenco;
        }

        /// <summary>
        /// Expects the SqlMovimenti column list. Every query passed in is built on that constant.
        /// </summary>
        private List<MovimentoVoucher> LeggiMovimenti(DbCommand cmd)
        {
            List<MovimentoVoucher> elenco = new List<MovimentoVoucher>();
            using (IDataReader dr = database.ExecuteReader(cmd))
            {
                while (dr.Read())
                {
                    // Only the columns selected by SqlMovimenti are mapped; card and description
                    // come from the joined header.
                    elenco.Add(new MovimentoVoucher
                    {
                        ID = DataUtils.ReadInt(dr["ID"]),
                        NumCard = DataUtils.ReadInt64(dr["NumCard"]),
                        Descrizione = DataUtils.ReadString(dr["Descrizione"]),
                        Data = DataUtils.ReadDateTime(dr["DATA"]),
                        Importo = DataUtils.ReadDecimal(dr["IMPORTO"]),
                        Note = DataUtils.ReadString(dr["NOTE"]),
                        Magazzino = DataUtils.ReadString(dr["MAGAZZINO"]),
                        Cassa = DataUtils.ReadInt(dr["NUMCASSA"]),
                        CassCode = DataUtils.ReadString(dr["CASSCODE"]),
                        CassName = DataUtils.ReadString(dr["CASSNAME"]),
                        UID = DataUtils.ReadString(dr["UID"]),
                    });
                }
            }
            return elenco;
        }

        /// <summary>
        /// Aggiunge un parametro per valore e torna la loro lista per una clausola IN.
        /// </summary>
        private string ParametriIn<T>(DbCommand cmd, string prefisso, DbType tipo, List<T> valori)
        {
            // Names are built from the prefix and the index. Two IDs with the prefix "id" add @id0
            // and @id1 and return "@id0, @id1". The prefix must not collide with other parameter
            // names on the same command.
            List<string> nomi = new List<string>();
            for (int i = 0; i < valori.Count; i++)
            {
                database.AddInParameter(cmd, prefisso + i, tipo, valori[i]);
                nomi.Add("@" + prefisso + i);
            }
            return string.Join(", ", nomi);
        }

        internal static string CodiceTipoVoucher(TipoVoucher tipo)
        {
            // Every value other than AccontoFinanziario becomes "G".
            return tipo == TipoVoucher.AccontoFinanziario ? "A" : "G";
        }

        internal static TipoVoucher TipoVoucherDaCodice(string codice)
        {
            // Anything other than "A", including null and "", becomes GiftCard. This matches the
            // ISNULL(TipoVoucher, 'G') used throughout the SQL.
            return codice == "A" ? TipoVoucher.AccontoFinanziario : TipoVoucher.GiftCard;
        }

        internal static string CodiceTipoAcconto(TipoAccontoFinanziario tipo)
        {
            switch (tipo)
            {
                case TipoAccontoFinanziario.Acconto: return "A";
                case TipoAccontoFinanziario.BuonoDaReso: return "B";
                case TipoAccontoFinanziario.AccontoPerSospeso: return "S";
                // Nessuno, and any value not listed, gives null. Emetti stores that null as
                // DBNull, and GetTipi treats it as "no deposit filter".
                default: return null;
            }
        }

        internal static TipoAccontoFinanziario TipoAccontoDaCodice(string codice)
        {
            switch (codice)
            {
                case "A": return TipoAccontoFinanziario.Acconto;
                case "B": return TipoAccontoFinanziario.BuonoDaReso;
                case "S": return TipoAccontoFinanziario.AccontoPerSospeso;
                // Unknown codes, null included, map back to Nessuno, so a NULL column reads as "no
                // deposit type".
                default: return TipoAccontoFinanziario.Nessuno;
            }
        }

        #endregion
    }
}
