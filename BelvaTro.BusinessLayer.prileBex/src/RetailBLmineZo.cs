/*
 * Extends the retail sale logic with two kinds of write. Sale synchronization first lets the base
 * class store a sale. Then, when the incoming header table carries the custom delivery and deposit
 * columns, it patches those fields on the stored header and five custom fields on each line. Sale
 * update runs in two transactions: line refund, suspension and department fields first, then, only
 * if that phase left no validation errors, the header, fiscal printer data and the full payment
 * list. After the second commit, a change of card number triggers a rewrite of the loyalty
 * movements from a freshly reloaded sale.
 */
using System;
using System.Data;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;

using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using BelvaTro.BusinessLayer.Server;

namespace BelvaTro.BusinessLayer._prileBex
{
    /// <summary>
    /// Sinc su DB SQL Server, Oracle
    /// </summary>
    public class RetailBLmineZo : RetailBL
    {
        #region Methods
        /// <summary>
        /// Both overloads end up in the four-table version, so the DataSet argument plays no part
        /// in this class's custom-field writes.
        /// </summary>
        protected override int SyncSco(DataTable testata, DataTable righe, DataTable pagamenti, DataTable rate, DataSet dati)
        {
            return SyncSco(testata, righe, pagamenti, rate);
        }

        /// <summary>
        /// The base sync stores the sale and returns its id. This override then writes the custom
        /// header and line columns against that id and returns the same id unchanged.
        /// </summary>
        protected override int SyncSco(DataTable testata, DataTable righe, DataTable pagamenti, DataTable rate)
        {
            // Everything below relies on this id; the base call has to run first because the
            // UPDATE statements target the header row it creates.
            int idVendita = base.SyncSco(testata, righe, pagamenti, rate);
            
            //ATTENZIONE si tratta di campi custom di testata e di riga di vendita - serve per scrittura su file per sistema gestionale Interno
            if (testata.Columns.Contains("U_PercAcconto") &&
                testata.Columns.Contains("U_RitiroImmediato"))
            {
                // A zero or negative id is treated as no stored header, so no custom field is
                // written and the id is passed back as is.
                if (idVendita > 0)
                {
                    // The header statement covers the eleven custom header columns, keyed by the
                    // sale id; it only runs when U_DataConsegna is also present.
                    string sqlUpdata = "Update pelbevo_ven_t set U_DataConsegna = @dataconsegna, U_PercAcconto = @percacc,\r\n" +
                                       "                               U_Acconto = @acconto, U_Acconto2 = @acconto2, U_Pagamento = @pagamento,\r\n" +
                                       "                               U_Fattura = @fattura, U_RitiroMerce = @ritiromerce, U_RitiroImmediato = @ritiroimmediato,\r\n" +
                                       "                               U_ConsegnaCura = @consegnacura, U_Referente = @referente," +
                                       "U_DataConsegnaAl = @dataconsegnaal\r\n" +
                                       "                               Where id = @id";
                    // The line statement matches on both header id and line id, so each incoming
                    // row touches at most the one stored line with that pair.
                    string sqlUpDataRiga = "Update pelbevo_ven_r set U_CAMPO1 = @campo1, U_CAMPO2 = @campo2, U_CAMPO3 = @campo3,\r\n" +
                                           "                                    U_CAMPO4 = @campo4, U_CAMPO5 = @campo5 \r\n" +
                                           "                                    Where id_testata = @idtestata and id_riga = @idriga";
                    // The outer check covers only two columns, and this third one gates the header
                    // update. The remaining U_ columns read below must exist too, or the DataRow
                    // indexer throws ArgumentException.
                    if (testata.Columns.Contains("U_DataConsegna"))
                    {
                        using (DbCommand cmdUpdata = database.GetSqlStringCommand(sqlUpdata))
                        {
                            // Only the first header row is read, since one sync call carries one
                            // sale header; with an empty Rows collection this indexer throws.
                            database.AddInParameter(cmdUpdata, "dataconsegna", DbType.DateTime, testata.Rows[0]["U_DataConsegna"]);
                            database.AddInParameter(cmdUpdata, "dataconsegnaal", DbType.DateTime, testata.Rows[0]["U_DataConsegnaAl"]);
                            database.AddInParameter(cmdUpdata, "percacc", DbType.Decimal, testata.Rows[0]["U_PercAcconto"]);
                            database.AddInParameter(cmdUpdata, "acconto", DbType.Decimal, testata.Rows[0]["U_Acconto"]);
                            database.AddInParameter(cmdUpdata, "acconto2", DbType.Decimal, testata.Rows[0]["U_Acconto2"]);
                            database.AddInParameter(cmdUpdata, "pagamento", DbType.String, testata.Rows[0]["U_Pagamento"]);
                            database.AddInParameter(cmdUpdata, "fattura", DbType.String, testata.Rows[0]["U_Fattura"]);
                            database.AddInParameter(cmdUpdata, "ritiromerce", DbType.String, testata.Rows[0]["U_RitiroMerce"]);
                            database.AddInParameter(cmdUpdata, "ritiroimmediato", DbType.String, testata.Rows[0]["U_RitiroImmediato"]);
                            database.AddInParameter(cmdUpdata, "consegnacura", DbType.String, testata.Rows[0]["U_ConsegnaCura"]);
                            database.AddInParameter(cmdUpdata, "referente", DbType.String, testata.Rows[0]["U_Referente"]);
                            // Binds the statement to the id the base sync just returned, not to
                            // any id column in the table.
                            database.AddInParameter(cmdUpdata, "id", DbType.Int32, idVendita);
                            database.ExecuteNonQuery(cmdUpdata);
                        }
                    }

                    // The line command is built once and reused: the header-id parameter is fixed,
                    // and the per-line values are reset on each pass. It runs whenever the outer
                    // checks pass, whether or not the header update ran.
                    using (DbCommand cmdUpdataRiga = database.GetSqlStringCommand(sqlUpDataRiga))
                    {
                        // Declared without values; the loop assigns them before every execution.
                        database.AddInParameter(cmdUpdataRiga, "idriga", DbType.Int32);
                        database.AddInParameter(cmdUpdataRiga, "campo1", DbType.String);
                        database.AddInParameter(cmdUpdataRiga, "campo2", DbType.String);
                        database.AddInParameter(cmdUpdataRiga, "campo3", DbType.String);
                        database.AddInParameter(cmdUpdataRiga, "campo4", DbType.String);
                        database.AddInParameter(cmdUpdataRiga, "campo5", DbType.String);
                        database.AddInParameter(cmdUpdataRiga, "idtestata", DbType.Int32, idVendita);

                        DataRow rigadr = null;
                        // Iterates every incoming line; an empty table leaves the line command
                        // unexecuted.
                        for (int i = 0; i <= righe.Rows.Count - 1; i++)
                        {
                            rigadr = righe.Rows[i];
                            // The column test gives the same answer for every row, so either all
                            // lines are updated or none. ID_RIGA and the other four U_CAMPO
                            // columns must be present alongside U_CAMPO1.
                            if (righe.Columns.Contains("U_CAMPO1"))
                            {
                                database.SetParameterValue(cmdUpdataRiga, "idriga", rigadr["ID_RIGA"]);
                                database.SetParameterValue(cmdUpdataRiga, "campo1", rigadr["U_CAMPO1"]);
                                database.SetParameterValue(cmdUpdataRiga, "campo2", rigadr["U_CAMPO2"]);
                                database.SetParameterValue(cmdUpdataRiga, "campo3", rigadr["U_CAMPO3"]);
                                database.SetParameterValue(cmdUpdataRiga, "campo4", rigadr["U_CAMPO4"]);
                                database.SetParameterValue(cmdUpdataRiga, "campo5", rigadr["U_CAMPO5"]);

                                // Executed without a transaction argument, so each line update
                                // stands on its own and earlier lines stay written if a later one
                                // fails.
                                database.ExecuteNonQuery(cmdUpdataRiga);
                            }
                        }
                    }
                }
            }
            // Returns the base id even when no custom field was written.
            return idVendita;
        }

        /// <summary>
        /// Returns true only when the first phase added no error, the header update matched a row
        /// and UpdateRTSale reported success; ValidationErrors explains a false result. The loyalty
        /// rewrite at the end does not affect the return value.
        /// </summary>
        public override bool UpdateVendita(Vendita vendita)
        {
            // Cleared first because the count of this list, not an exception, decides whether the
            // second phase runs.
            ValidationErrors.Clear();
            bool retval = false;


            #region Update risoluzione id locale sospeso, rimborsato e uid rimborso
            // The refund statement stores the refund flag and refund uid on one stored line.
            string rimborsaRigaSql = "Update pelbevo_ven_r \r\n" +
                                  "                                  set Rimborsato=@rimborsato, \r\n" +
                                  "                                  uid_rimborso=@uid_rimborso\r\n" +
                                  "                                  where id_testata = @id_testata and id_riga = @id_riga ";


            // Stores the suspended-sale local id and the department on one stored line.
            string upRigaVendita = "Update pelbevo_ven_r \r\n" +
                                "                                  set IDSOSPESO=@idsospeso,\r\n" +
                                "                                  reparto = @reparto                                                     \r\n" +
                                "                                  where id_testata = @id_testata and id_riga = @id_riga ";

            // The first phase gets its own connection and transaction, so refund and line updates
            // commit or roll back together, separately from the header update below.
            DbConnection conn = database.CreateConnection();
            conn.Open();
            DbTransaction tran = conn.BeginTransaction();
            Guid id_fid_gv_mov_produced = Guid.Empty;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = rimborsaRigaSql;

                    // Parameters are declared once and the loop only sets their values, so one
                    // command serves every line.
                    database.AddInParameter(cmd, "id_testata", DbType.Int32);
                    database.AddInParameter(cmd, "id_riga", DbType.Int32);
                    database.AddInParameter(cmd, "rimborsato", DbType.String);
                    database.AddInParameter(cmd, "uid_rimborso", DbType.String);


                    // Each line's own ID is used as the header id, so the lines are expected to
                    // carry the sale's id.
                    for (int i = 0; i < vendita.Righe.Count; i++)
                    {
                        RigaVendita rigaVendita = vendita.Righe[i];
                        // A line is skipped only when Uid_Rimborso is exactly the empty string;
                        // any other value, null included, is written.
                        if (rigaVendita.Uid_Rimborso != "")
                        {
                            database.SetParameterValue(cmd, "id_testata", rigaVendita.ID);
                            database.SetParameterValue(cmd, "id_riga", rigaVendita.ID_Riga);
                            database.SetParameterValue(cmd, "rimborsato", rigaVendita.Rimborsato);
                            database.SetParameterValue(cmd, "uid_rimborso", rigaVendita.Uid_Rimborso);

                            database.ExecuteNonQuery(cmd, tran);
                        }
                    }

                    // Re-points the same command to the second statement. The id_testata and
                    // id_riga parameters already attached are reused, and only the two new
                    // parameters are appended.
                    cmd.CommandText = upRigaVendita;

                    database.AddInParameter(cmd, "idsospeso", DbType.Int32);
                    database.AddInParameter(cmd, "reparto", DbType.Int32);

                    // Unlike the refund pass, every line is written here, whatever its refund
                    // state.
                    for (int i = 0; i < vendita.Righe.Count; i++)
                    {
                        RigaVendita rigaVendita = vendita.Righe[i];
                        database.SetParameterValue(cmd, "idsospeso", rigaVendita.IdLocaleSospeso);
                        database.SetParameterValue(cmd, "id_riga", rigaVendita.ID_Riga);
                        database.SetParameterValue(cmd, "id_testata", rigaVendita.ID);
                        database.SetParameterValue(cmd, "reparto", rigaVendita.Reparto);

                        database.ExecuteNonQuery(cmd, tran);
                    }

                    // Commit is the last step in the try, so a failing line in either pass leaves
                    // both passes uncommitted.
                    tran.Commit();

                }
            }
            catch (Exception ex)
            {

                // The error is recorded rather than rethrown; its presence is what stops the
                // second phase.
                ValidationErrors.Add(new ValidationError("RETUP08",
                       "Errore durante l'aggiornamento righe vendita " + vendita.ID.ToString() + ", " + ex.Message));

                // Undoes every line update of this phase.
                tran.Rollback();
            }
            finally
            {
                // Runs on both paths, so the first connection is released before the second is
                // opened.
                conn.Close();
                conn.Dispose();
            }

            // The second phase runs only when the first added no validation error.
            if (this.ValidationErrors.Count == 0)
            {
                #endregion


                // A second connection and transaction cover the header update, the fiscal data and
                // the payment rewrite.
                DbConnection conn_v = database.CreateConnection();
                conn_v.Open();
                DbTransaction tran_v = conn_v.BeginTransaction();
                try
                {
                    // Both card numbers start at zero, so a sale with no incoming card and no
                    // previous card compares equal and gets no loyalty rewrite.
                    long prevNumeroTessera = 0;
                    long nuovoNumeroTessera = 0;

                    // Reads the card number stored before the update, for comparison with the
                    // incoming one.
                    string selectPrevCardSQL = "Select numcard from pelbevo_ven_t where id = @id";
                    string updateVendSQL = "UPDATE pelbevo_ven_t \r\n" +
                        "                                      SET numcard=@numcard, \r\n" +
                        "                                      numfat = @numfat,\r\n" +
                        "                                      nome = @nome,\r\n" +
                        "                                      cognome = @cognome,\r\n" +
                        "                                      numsco = @numsco,\r\n" +
                        "                                      codpag = @codpag,\r\n" +
                        "                                      numncre = @numncre,\r\n" +
                        "                                      id_stornato = @id_stornato,\r\n" +
                        "                                      SERFAT = @SERFAT,\r\n" +
                        "                                      SERFATNAME = @SERFATNAME,\r\n" +
                        "                                      NUMCASFATT = @NUMCASFATT\r\n" +
                        "                                      WHERE id = @id";


                    using (DbCommand cmd = conn_v.CreateCommand())
                    {
                        cmd.CommandText = selectPrevCardSQL;

                        // A missing CardRef is stored as card number 0.
                        nuovoNumeroTessera = (vendita.CardRef != null ? vendita.CardRef.NumCard : 0);
                        // All update parameters are attached while the command still holds the
                        // SELECT, so the same command can be switched to the UPDATE afterwards;
                        // the SELECT refers only to @id.
                        database.AddInParameter(cmd, "numcard", DbType.Int64, nuovoNumeroTessera);
                        database.AddInParameter(cmd, "numfat", DbType.Int32, vendita.NumFat);
                        database.AddInParameter(cmd, "numncre", DbType.Int32, vendita.NUMNCRE);
                        database.AddInParameter(cmd, "nome", DbType.String, vendita.Nome);
                        database.AddInParameter(cmd, "cognome", DbType.String, vendita.Cognome);
                        database.AddInParameter(cmd, "numsco", DbType.String, vendita.NumSco.ToString());
                        database.AddInParameter(cmd, "codpag", DbType.String, vendita.CodPag.ToString());
                        database.AddInParameter(cmd, "id_stornato", DbType.Int32, vendita.ID_STORNATO);
                        database.AddInParameter(cmd, "SERFAT", DbType.Int32, vendita.SerFat);
                        database.AddInParameter(cmd, "SERFATNAME", DbType.String, vendita.SerFatName);
                        database.AddInParameter(cmd, "NUMCASFATT", DbType.Int32, vendita.NumCasFatt);
                        database.AddInParameter(cmd, "id", DbType.Int32, vendita.ID);

                        // Read inside the transaction, so it sees the row as it was before this
                        // update.
                        using (IDataReader reader = database.ExecuteReader(cmd, tran_v))
                        {
                            // estraggo il numero di tessera sul doc
                            if (reader.Read())
                            {
                                // If no row comes back, the previous number stays 0.
                                prevNumeroTessera = DataUtils.ReadInt64(reader["numcard"]);
                            }
                        }

                        // Reuses the parameters set above; no rebinding is needed.
                        cmd.CommandText = updateVendSQL;

                        int n = database.ExecuteNonQuery(cmd, tran_v);
                        // Zero affected rows means no header has this id. retval stays false, so
                        // the fiscal update and the payment rewrite are skipped and only the
                        // commit follows.
                        if (n == 0)
                        {
                            retval = false;
                            ValidationErrors.Add(new ValidationError("RETUP02",
                                "Nessuna vendita con l'id specificato: " + vendita.ID.ToString()));
                        }
                        else
                        {
                            // A single-row table built only to pass the four fiscal printer values
                            // to UpdateRTSale, which runs in the same transaction.
                            System.Data.DataTable dtRTInfo = new DataTable();
                            dtRTInfo.Columns.Add("NUMSCO");
                            dtRTInfo.Columns.Add("RtType");
                            dtRTInfo.Columns.Add("ZNumSco");
                            dtRTInfo.Columns.Add("MatricolaRt");
                            DataRow datirt = dtRTInfo.NewRow();
                            datirt["NUMSCO"] = vendita.NumSco;
                            datirt["RtType"] = vendita.RtType;
                            datirt["ZNumSco"] = vendita.ZNumSco;
                            datirt["MatricolaRt"] = vendita.MatricolaRt;
                            // Its boolean result becomes retval and decides whether payments are
                            // rewritten.
                            retval = this.UpdateRTSale(vendita.ID, datirt, ref tran_v);
                        }


                        #region Aggiorna o crea Archivio Spesa
                        if (retval)
                        {
                            // Payments are replaced, not merged: every stored payment for the sale
                            // is removed first, then the current list is inserted.
                            string strDeletePagsVen = "DELETE FROM [PELBEVO_VEN_P] Where ID_Testata = @id ";

                            using (DbCommand cmdDelete = conn_v.CreateCommand())
                            {
                                cmdDelete.CommandText = strDeletePagsVen;

                                database.AddInParameter(cmdDelete, "id", DbType.Int32, vendita.ID);

                                database.ExecuteNonQuery(cmdDelete, tran_v);
                            }



                            // With an empty list the delete above still runs, leaving the sale
                            // with no payment rows.
                            if (vendita.Pagamenti.Count > 0)
                            {
                                using (DbCommand cmd1 = conn_v.CreateCommand())
                                {
                                    // The payment insert fills the CCCircuito and TipoCard columns
                                    // from the POS acquirer and card id properties below.
                                    string pagsSQl = "INSERT INTO PELBEVO_VEN_P ([ID_LOCALE], [ID_RIGA], [CODPAG], [IMPORTO], [NUMCAS], [NUMSCO], [CAMDIV], [ID_TESTATA], [CCCircuito], [TipoCard], [STAN], [OPNUM], [POSTID], [POSPAM],[CODMAG]) VALUES (@idlocale, @idriga, @codpag, @importo, @numcas, @numsco, @camdiv, @idtestata, @CCCircuito, @TipoCard, @STAN, @OPNUM, @POSTID, @POSPAM, @CODMAG)";
                                    cmd1.CommandText = pagsSQl;

                                    database.AddInParameter(cmd1, "idlocale", System.Data.DbType.Int32);
                                    database.AddInParameter(cmd1, "idriga", System.Data.DbType.Int32);
                                    database.AddInParameter(cmd1, "codpag", System.Data.DbType.String);
                                    database.AddInParameter(cmd1, "importo", System.Data.DbType.Decimal);
                                    database.AddInParameter(cmd1, "numcas", System.Data.DbType.Int32);
                                    database.AddInParameter(cmd1, "numsco", System.Data.DbType.Int32);
                                    database.AddInParameter(cmd1, "camdiv", System.Data.DbType.Decimal);
                                    database.AddInParameter(cmd1, "idtestata", System.Data.DbType.Int32);
                                    database.AddInParameter(cmd1, "CCCircuito", System.Data.DbType.String);
                                    database.AddInParameter(cmd1, "TipoCard", System.Data.DbType.String);
                                    database.AddInParameter(cmd1, "STAN", System.Data.DbType.String);
                                    database.AddInParameter(cmd1, "OPNUM", System.Data.DbType.String);
                                    database.AddInParameter(cmd1, "POSTID", System.Data.DbType.String);
                                    database.AddInParameter(cmd1, "POSPAM", System.Data.DbType.String);
                                    database.AddInParameter(cmd1, "CODMAG", System.Data.DbType.String);

                                    // One insert per payment, all in the same transaction; the
                                    // header id comes from the sale, not from the payment.
                                    for (int i = 0; i < vendita.Pagamenti.Count; i++)
                                    {
                                        Pagamento pagamento = vendita.Pagamenti[i];

                                        database.SetParameterValue(cmd1, "idlocale", pagamento.ID_Locale);
                                        database.SetParameterValue(cmd1, "idriga", pagamento.ID_Riga);
                                        database.SetParameterValue(cmd1, "codpag", pagamento.CodPag);
                                        database.SetParameterValue(cmd1, "importo", pagamento.Importo);
                                        database.SetParameterValue(cmd1, "numcas", pagamento.NumCas);
                                        database.SetParameterValue(cmd1, "numsco", pagamento.NumSco);
                                        database.SetParameterValue(cmd1, "camdiv", pagamento.CamDiv);
                                        database.SetParameterValue(cmd1, "idtestata", vendita.ID);
                                        // Column names differ from property names here: the
                                        // acquirer id goes to CCCircuito, the card id to TipoCard
                                        // and the PAN to POSPAM.
                                        database.SetParameterValue(cmd1, "CCCircuito", pagamento.PosAcqid);
                                        database.SetParameterValue(cmd1, "TipoCard", pagamento.PosCardId);
                                        database.SetParameterValue(cmd1, "STAN", pagamento.PosSTAN);
                                        database.SetParameterValue(cmd1, "OPNUM", pagamento.PosOpn);
                                        database.SetParameterValue(cmd1, "POSTID", pagamento.PosTid);
                                        database.SetParameterValue(cmd1, "POSPAM", pagamento.PosPAN);
                                        database.SetParameterValue(cmd1, "CODMAG", pagamento.CodMag);

                                        database.ExecuteNonQuery(cmd1, tran_v);
                                    }
                                }
                            }
                        }
                        #endregion
                        
                        // Commits header, fiscal data and payments together; this line is reached
                        // whether or not retval is true.
                        tran_v.Commit();
                        
                        
                        
                        // ATTENZIONE va eseguito solo se la scrittura dei dati precedente è andata a bene, quindi si trova al di fuori
                        //della transaction di scrittura dati

                        // chiamo il controllo per eliminare i movimenti della fidelity
                        Vendita cerca_vendita = this.GetVendita(vendita.ID);

                        try
                        {
                            // Loyalty work runs only when the card number changed, for example
                            // stored 0 and incoming 1234. It uses the sale reloaded after the
                            // commit, so it sees the committed data.
                            if (retval && prevNumeroTessera != nuovoNumeroTessera)
                            {
                                // Also requires the card on the reloaded sale to have loyalty set
                                // to "Y".
                                if (cerca_vendita.CardRef != null && cerca_vendita.CardRef.FidelityAttiva == "Y")
                                {
                                    // svincolo la vendita dai movimenti fidelity
                                    FidelityBL blFidelity = BLManager.GetInstance().GetBusinessManager<FidelityBL>();

                                    // Points the loyalty layer at this class's database before any
                                    // call.
                                    blFidelity.SetDatabase(database);

                                    // When ckMovFidelity returns true, the existing movements for
                                    // the sale are deleted before new ones are saved.
                                    if (blFidelity.ckMovFidelity(cerca_vendita))
                                    {
                                        Logger.Log("Chiamata cancellazione fidelity da Update " + cerca_vendita.ID.ToString());
                                        blFidelity.DeleteMovFidelity(cerca_vendita);
                                    }
                                    // chiamo il salvataggio dei movimenti fidelity
                                    Logger.Log("Chiamata scrittura fidelity da Update " + cerca_vendita.ID.ToString());
                                    // Saved whether or not a deletion happened.
                                    blFidelity.SalvaMovimFidelityVendita(cerca_vendita);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Loyalty errors are only logged; they add no validation error and
                            // leave retval unchanged.
                            Logger.Error("SCRITTURA PUNTI FIDELITY ID VEDNITA SERVER " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the second phase forces false and records the error.
                    retval = false;

                    ValidationErrors.Add(new ValidationError("RETUP03",
                       "Errore durante l'aggiornamento vendita " + vendita.ID.ToString() + ", " + ex.Message));

                    // Rolls back the second phase's uncommitted writes.
                    tran_v.Rollback();
                }
                finally
                {
                    conn_v.Close();
                    conn_v.Dispose();
                }
            }


            return retval;
        }
        #endregion
    }
}
