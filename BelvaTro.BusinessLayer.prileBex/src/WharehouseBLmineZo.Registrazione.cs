using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;

namespace BelvaTro.BusinessLayer._prileBex
{

    //porting di tutti i movimenti di sincronizzazione in mineZo

    public partial class WharehouseBLmineZo : WarehousesBL
    {

        /// <summary>
        /// Moves the MovimentiRetail rows with the given IDs and ObjType that are not yet processed
        /// into mineZo, one stored procedure call per row. Returns true only when every row
        /// succeeds. If any row fails or an exception occurs, both transactions are rolled back, so
        /// no row is written to mineZo and none is marked as processed.
        /// </summary>
        public bool RegistramineZo(List<Int32> listID, string ObjType)
        {

            //Errori restituiti dalla sp
            //Errori 1111 e 2222 generici (non dovrebbero mai accedere)
            //
            //-1  Tipo Movimento Retail non esiste
            //-2  Il Magazzino del Negozio non esiste o non è stato compilato
            //-3  Il Magazzino Destinazione non esiste o non è stato compilato
            //-4  E' stata specificata una destinazione per il tipo movimento, ma nel tipo movimento non è specificata la causale
            //-5  BarcodeCapo Inesistente
            //-6  Specificate delle taglie fuori scala taglie
            //-7  Deve essere specificata la valuta ed il cambio
            //-8  Il codice Valuta Specificato non esiste
            //-9  Specificate delle taglie per cui non è stato specificato il prezzo
            //-10 Riferimento Documento Obbligatori (tipo, numero, riga)
            //-11 Data Documento Obbligatoria
            //-12 Data Movimento Obbligatoria
            //-13 Impossibile stabilire magazzino per contro movimento oppure da movimenti di Trasf.Automatico
            //-14 Non trovato riferimento ordine acquisto per procedere all’evasione
            //
            //-101  Barcode Specificato Inesistente  per Move generazione carico
            //-102  Magazzino Inesistente
            //-103  Causale Inesistente
            //-104  Giacenza Insufficente per scaricare
            //-105  Errore inserendo la MagCapMov
            //-106  Errore inserendo la MagCap per il carico
            //-107  Errore aggiornando la MagCap per lo scarico
            //-110  Errore: Ci sono taglie con segno negativo oppure il totlalecapi è inferiore od uguale a zero
            //-111  Segno dell'operazione incongruente con segno della causale
            //
            //
            //       
            //-201 Barcode Specificato Inesistente per Move generzione scarico
            //-202 Magazzino Inesistente
            //-203 Causale Inesistente
            //-204 Giacenza Insufficente per scaricare
            //-205 Errore inserendo la MagCapMov
            //-206 Errore inserendo la MagCap per il carico
            //-207 Errore aggiornando la MagCap per lo scarico
            //-210 Errore :Ci sono taglie con segno negativo oppure il totlalecapi è inferiore od uguale a zero
            //-211 Segno dell'operazione incongruente con segno della causale


            //TSK.DEV.SUITRETAIL.0453_RegistraDocumentiRetail
            bool result = true;
            int resultSP = -999;
            int resultSP_Esito = -1;
            int ResultSP_InputAdd = -999;
            Dictionary<int, int> dic_Tg = new Dictionary<int, int>();
            Dictionary<int, int> dic_ValTg = new Dictionary<int,int>();
            int nTentativi = 0;
            int maxTentativi = 0;
            bool SIncroErrore = false;
            long Start = DateTime.Now.Ticks;
            BelvaTro.BusinessLayer.ArticoliBL ArticoliBL = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.ArticoliBL>();
            ArticoliBL.SetDatabase(base.database);

            //ricavo il catalogo dalla connection locale
            SqlConnectionStringBuilder sqlc = new SqlConnectionStringBuilder(base.database.ConnectionString);
            string cData = sqlc.InitialCatalog;
            // The connection string names are built from the local catalog name, so each catalog
            // needs both a "MINEZO<catalog>" and a "MINEZOMOV<catalog>" entry. For a catalog
            // "ABC" the names are "MINEZOABC" and "MINEZOMOVABC".
            string ConnStringmineZo = ConfigurationManager.ConnectionStrings["MINEZO" + cData].ConnectionString;
            string ConnStringmineZoMov = ConfigurationManager.ConnectionStrings["MINEZOMOV" + cData].ConnectionString;

            Database Seasons4SDB = new SqlDatabase(ConnStringmineZo);
            // This uses the same connection string as Seasons4SDB. It builds parameters and writes
            // the log outside the transaction, so log changes persist even when the transfer rolls
            // back.
            Database StoredConnection4s = new SqlDatabase(ConnStringmineZo);
            // The movement rows are read and updated through the "MINEZOMOV" database, not
            // through base.database.
            Database TraceConnection4s = new SqlDatabase(ConnStringmineZoMov);

            //conterrà gli eventuali messaggi trovati in fase di generazione dell'interscambio
            List<ErroremineZo> listaErrore = new List<ErroremineZo>();
            ErroremineZo e4S;

            //Gestione del log
            string ListaID = "";
            DbConnection myConnRetail;
            DbTransaction Tran5;

            DbConnection myConnmineZo;
            DbTransaction TranmineZo;

            // Builds the comma-separated IN list for the query. For IDs 5, 8 and 12 the list is
            // "5, 8, 12".
            for (int i = 0; i < listID.Count; i++) 
            {
                if (i == 0)
                {
                    ListaID += listID[i].ToString();
                }
                else
                {
                    ListaID += ", " + listID[i].ToString();
                }
            }

            // Only rows whose Trattato is 'N' or NULL are selected, so rows already marked 'Y' are
            // never sent again. The NumRiga order sets the order in which the stored procedure
            // sees the rows.
            string SqlSerch = "SELECT * FROM MovimentiRetail  with (nolock) WHERE ID in ( " + ListaID + ") and ObjType = @ObjType and isnull(Trattato,'N') = 'N' Order by NumRiga ";

            //Per ogni riga vado ad updatare il Movimento del relativo come trattato

            string SqlUpd = "UPDATE MovimentiRetail SET Trattato = 'Y' WHERE ID = @ID ";


            //estraggo i dati da Move e li inserisco in mineZo
            //usando la stessa procedura di interfaccia logica di "L2C"
            string SqlIns = @"Declare @result int; EXECUTE @result = [dbo].[sp4s_MovMagCF_Retail] 0, 0, @Cd_MovR, @cd_magNeg, @cd_magDest, @id_barcode 
                                      ,@Tg1  ,@Tg2  ,@Tg3  ,@Tg4 ,@Tg5  ,@Tg6  ,@Tg7  ,@Tg8  ,@Tg9  ,@Tg10  ,@Tg11
                                      ,@Tg12  ,@Tg13  ,@Tg14  ,@Tg15  ,@Tg16  ,@Tg17  ,@Tg18  ,@Tg19  ,@Tg20  ,@Tg21
                                      ,@Tg22  ,@Tg23  ,@Tg24  ,@Tg25  ,@Tg26  ,@Tg27  ,@Tg28  ,@Tg29  ,@Tg30 
                                      ,@cd_valuta, @cambio
                                      ,@ValTg1  ,@ValTg2  ,@ValTg3  ,@ValTg4  ,@ValTg5  ,@ValTg6  ,@ValTg7  ,@ValTg8
                                      ,@ValTg9  ,@ValTg10  ,@ValTg11  ,@ValTg12  ,@ValTg13  ,@ValTg14  ,@ValTg15
                                      ,@ValTg16  ,@ValTg17  ,@ValTg18  ,@ValTg19  ,@ValTg20  ,@ValTg21  ,@ValTg22
                                      ,@ValTg23  ,@ValTg24  ,@ValTg25  ,@ValTg26  ,@ValTg27  ,@ValTg28  ,@ValTg29  ,@ValTg30
                                      ,@Nota  ,@cd_TipDoc  ,@NumDoc  ,@RifRiga  ,@DataDoc  ,@DataMov, @NumOA, @NRigaOA, @FrazOA, @Collo; SELECT @result as Result";
                                      


            //prima di procedere cancello dal log le righe dei documenti da trattare
            string SqlCancLog = "DELETE FROM Log_RetailFashion Where cd_TipDoc = @cd_TipDoc and NumDoc = @NumDoc and DataDoc = @DataDoc and Cd_MagNeg = @cd_magNeg and Cd_MagDest = @cd_magDest	";

            try
            {

                // Before any row is transferred, this clears the old log entries for every
                // selected document, identified by type, number, date, store warehouse and
                // destination warehouse. The fresh log written at the end then holds only this
                // run's errors.
                using (var CmdCanc = StoredConnection4s.GetSqlStringCommand(SqlCancLog))
                {
                    StoredConnection4s.AddInParameter(CmdCanc, "cd_TipDoc", DbType.String);
                    StoredConnection4s.AddInParameter(CmdCanc, "NumDoc", DbType.String);
                    StoredConnection4s.AddInParameter(CmdCanc, "DataDoc", DbType.DateTime);
                    StoredConnection4s.AddInParameter(CmdCanc, "cd_magNeg", DbType.String);
                    StoredConnection4s.AddInParameter(CmdCanc, "cd_magDest", DbType.String);
                    //eseguo la lettura
                    using (var CmdCancRetail = TraceConnection4s.GetSqlStringCommand(SqlSerch))
                    {

                        // A timeout of 0 lets the read wait without limit.
                        CmdCancRetail.CommandTimeout = 0;
                        TraceConnection4s.AddInParameter(CmdCancRetail, "ObjType", DbType.String, ObjType ?? "");

                        using (var rdrc = TraceConnection4s.ExecuteReader(CmdCancRetail))
                        {


                            while (rdrc.Read())
                            {
                                StoredConnection4s.SetParameterValue(CmdCanc, "cd_TipDoc", DataUtils.ReadString(rdrc["Cd_MovR"], true));
                                StoredConnection4s.SetParameterValue(CmdCanc, "NumDoc", DataUtils.ReadString(rdrc["NumDoc"], true));
                                StoredConnection4s.SetParameterValue(CmdCanc, "DataDoc", DataUtils.ReadDateTime(rdrc["DataDoc"]));
                                StoredConnection4s.SetParameterValue(CmdCanc, "cd_magNeg", DataUtils.ReadString(rdrc["Cd_MagNeg"], true));
                                StoredConnection4s.SetParameterValue(CmdCanc, "cd_magDest", DataUtils.ReadString(rdrc["Cd_MagDest"], true));
                                //eseguo la cancellazione
                                StoredConnection4s.ExecuteNonQuery(CmdCanc);

                            }

                        }

                    }
                }
            }
            catch (Exception e)
            {
                // A failure while clearing the log is only logged. The transfer still goes ahead.
                Logger.Log("Eccezione generata da CancellaLogmineZo: " + e.Message.ToString());

                //lo storico dei log puo' anche essere non cancellato
            }


            //apre le 2 connessioni una sui movimenti e una su mineZo
            myConnRetail = TraceConnection4s.CreateConnection();
            myConnRetail.Open();
            // Two separate connections each hold their own transaction: one marks movements as
            // processed and the other writes to mineZo. They are committed or rolled back
            // together only by the code below.
            Tran5 = myConnRetail.BeginTransaction();


            myConnmineZo = Seasons4SDB.CreateConnection();
            myConnmineZo.Open();
            TranmineZo = myConnmineZo.BeginTransaction();

            try
            {

                using (var CmdUpd = myConnRetail.CreateCommand())
                {

                    CmdUpd.CommandText = SqlUpd;
                    CmdUpd.CommandTimeout = 0;

                    // One reusable command whose ID is reset for each row. It runs in Tran5 so the
                    // 'Y' marks can be undone together with the mineZo inserts.
                    TraceConnection4s.AddInParameter(CmdUpd, "ID", DbType.Int32);

                    //eseguo la lettura
                    using (var CmdRetail = TraceConnection4s.GetSqlStringCommand(SqlSerch))
                    {

                        CmdRetail.CommandTimeout = 0;
                        TraceConnection4s.AddInParameter(CmdRetail, "ObjType", DbType.String, ObjType ?? "");

                        using (var CmdExec = myConnmineZo.CreateCommand())
                        {

                            CmdExec.CommandText = SqlIns;
                            CmdExec.CommandTimeout = 0;

                            StoredConnection4s.AddInParameter(CmdExec, "Cd_MovR", DbType.String);
                            StoredConnection4s.AddInParameter(CmdExec, "cd_magNeg", DbType.String);
                            StoredConnection4s.AddInParameter(CmdExec, "cd_magDest", DbType.String);
                            StoredConnection4s.AddInParameter(CmdExec, "id_barcode", DbType.Int32);

                            // There are 30 size slots, each with a quantity TgN and a price
                            // ValTgN. The column names read below must match these parameter names
                            // exactly.
                            for (int j = 1; j <= 30; j++)
                            {
                                StoredConnection4s.AddInParameter(CmdExec, "Tg" + j.ToString(), DbType.Int32);
                                StoredConnection4s.AddInParameter(CmdExec, "ValTg" + j.ToString(), DbType.Decimal);
                            }

                            StoredConnection4s.AddInParameter(CmdExec, "cd_valuta", DbType.String);
                            StoredConnection4s.AddInParameter(CmdExec, "cambio", DbType.Decimal);
                            StoredConnection4s.AddInParameter(CmdExec, "Nota", DbType.String);
                            StoredConnection4s.AddInParameter(CmdExec, "cd_TipDoc", DbType.String);
                            StoredConnection4s.AddInParameter(CmdExec, "NumDoc", DbType.String);
                            StoredConnection4s.AddInParameter(CmdExec, "RifRiga", DbType.String);
                            StoredConnection4s.AddInParameter(CmdExec, "DataDoc", DbType.DateTime);
                            StoredConnection4s.AddInParameter(CmdExec, "DataMov", DbType.DateTime);
                            StoredConnection4s.AddInParameter(CmdExec, "NumOA", DbType.Int32);
                            StoredConnection4s.AddInParameter(CmdExec, "NRigaOA", DbType.Int32);
                            StoredConnection4s.AddInParameter(CmdExec, "FrazOA", DbType.Int32);
                            StoredConnection4s.AddInParameter(CmdExec, "Collo", DbType.Int32);

                            // The reader uses its own connection outside Tran5, while updates for
                            // the same rows go through myConnRetail inside the transaction.
                            using (var rdr = TraceConnection4s.ExecuteReader(CmdRetail))
                            {

                            while (rdr.Read())
                            {
                                // Every per-row value is reset here so no result or error object
                                // carries over from the previous row.
                                CmdExec.CommandText = SqlIns;
                                resultSP = -999;
                                resultSP_Esito = -1;
                                ResultSP_InputAdd = -999;
                                nTentativi = 0;
                                maxTentativi = 0;

                                //inizializzo oggetto errore
                                e4S = new ErroremineZo();

                                dic_Tg = new Dictionary<int, int>();
                                dic_ValTg = new Dictionary<int, int>();

                                //setto i parametri
                                StoredConnection4s.SetParameterValue(CmdExec, "Cd_MovR", DataUtils.ReadString(rdr["Cd_MovR"], true));
                                StoredConnection4s.SetParameterValue(CmdExec, "cd_magNeg", DataUtils.ReadString(rdr["Cd_MagNeg"], true));
                                e4S.cd_magNeg = DataUtils.ReadString(rdr["Cd_MagNeg"], true);
                                StoredConnection4s.SetParameterValue(CmdExec, "cd_magDest", DataUtils.ReadString(rdr["Cd_MagDest"], true)); 
                                e4S.cd_magDest = DataUtils.ReadString(rdr["Cd_MagDest"], true); 

                                StoredConnection4s.SetParameterValue(CmdExec, "id_barcode", DataUtils.ReadInt32(rdr["Id_BarCode"]));
                                e4S.id_barcode = DataUtils.ReadInt32(rdr["Id_BarCode"]);

                                for (int j = 1; j <= 30; j++)
                                {
                                    StoredConnection4s.SetParameterValue(CmdExec, "Tg" + j.ToString(), DataUtils.ReadInt32(rdr["Tg" + j.ToString()]));
                                    // e4S.Tg is zero-based, so size j is stored at index j - 1.
                                    // For example, Tg1 goes to Tg[0].
                                    e4S.Tg[j - 1] = DataUtils.ReadInt32(rdr["Tg" + j.ToString()]);
                                    StoredConnection4s.SetParameterValue(CmdExec, "ValTg" + j.ToString(), DataUtils.ReadDecimal(rdr["ValTg" + j.ToString()]));
                                    // Only sizes with a positive quantity go into dic_Tg. Zero and
                                    // negative quantities are left out.
                                    if (DataUtils.ReadInt32(rdr["Tg" + j.ToString()])>0)
                                    {
                                        //inserisco la taglia
                                        dic_Tg.Add(j, DataUtils.ReadInt32(rdr["Tg" + j.ToString()]));
                                    }
                                


                                }

                                StoredConnection4s.SetParameterValue(CmdExec, "cd_valuta", DataUtils.ReadString(rdr["Valuta"], true));
                                StoredConnection4s.SetParameterValue(CmdExec, "cambio", DataUtils.ReadDecimal(rdr["Cambio"]));
                                // Nota, and the note kept for the error log, both receive the
                                // store warehouse code.
                                StoredConnection4s.SetParameterValue(CmdExec, "Nota", DataUtils.ReadString(rdr["Cd_MagNeg"], true));
                                e4S.Note = DataUtils.ReadString(rdr["Cd_MagNeg"], true);
                                StoredConnection4s.SetParameterValue(CmdExec, "cd_TipDoc", DataUtils.ReadString(rdr["Cd_MovR"], true));
                                e4S.cd_TipDoc = DataUtils.ReadString(rdr["Cd_MovR"], true);
                                StoredConnection4s.SetParameterValue(CmdExec, "NumDoc", DataUtils.ReadString(rdr["NumDoc"], true));
                                e4S.NumDoc = DataUtils.ReadString(rdr["NumDoc"], true);
                                StoredConnection4s.SetParameterValue(CmdExec, "RifRiga", DataUtils.ReadString(rdr["NumRiga"], true));
                                e4S.RifRiga = DataUtils.ReadString(rdr["NumRiga"], true);
                                StoredConnection4s.SetParameterValue(CmdExec, "DataDoc", DataUtils.ReadDateTime(rdr["DataDoc"]));
                                e4S.DataDoc = DataUtils.ReadDateTime(rdr["DataDoc"]);
                                // The movement date is always taken from the document date.
                                StoredConnection4s.SetParameterValue(CmdExec, "DataMov", DataUtils.ReadDateTime(rdr["DataDoc"]));
                                StoredConnection4s.SetParameterValue(CmdExec, "NumOA", DataUtils.ReadInt32(rdr["NumOA"]));
                                StoredConnection4s.SetParameterValue(CmdExec, "NRigaOA", DataUtils.ReadInt32(rdr["NRigaOA"]));
                                StoredConnection4s.SetParameterValue(CmdExec, "FrazOA", DataUtils.ReadInt32(rdr["FrazOA"]));
                                StoredConnection4s.SetParameterValue(CmdExec, "Collo", DataUtils.ReadInt32(rdr["Collo"]));


                                IDataReader rdrOUT;
                                // The call runs inside TranmineZo, so its effects are undone if
                                // the batch rolls back.
                                rdrOUT = StoredConnection4s.ExecuteReader(CmdExec, TranmineZo);

                                if (rdrOUT.Read())
                                {
                                    // If the procedure returns no row, resultSP stays -999. That
                                    // counts as an error, and GetErrore maps it to "Errore non
                                    // definito".
                                    resultSP = (Int32.Parse(rdrOUT["Result"].ToString()));
                                }

                                rdrOUT.Close();
                                rdrOUT.Dispose();


                                // A negative result is an error and zero or positive is success.
                                // The loop keeps going after an error so that every failing row is
                                // collected and reported, but the batch will be rolled back.
                                if (resultSP < 0)
                                {
                                    //anche se ha dato errore proseguo con le righe successive
                                    SIncroErrore = true;
                                    e4S.ReturnValue = resultSP.ToString();

                                    e4S.ErrorMessage = GetErrore(resultSP);
                                    listaErrore.Add(e4S);

                                    Logger.Log("Errore movimento mineZo " + DataUtils.ReadString(rdr["NumDoc"], true) + " " + DataUtils.ReadString(rdr["NumRiga"], true) + " " + DataUtils.ReadInt32(rdr["Id_BarCode"]).ToString() + ": " + GetErrore(resultSP));

                                    //ritorno dei messaggi anno anche in Web
                                    base.ValidationErrors.Add(new ValidationError("mineZo", "Errore movimento mineZo " + DataUtils.ReadString(rdr["NumDoc"], true) + ", " + DataUtils.ReadInt32(rdr["Id_BarCode"]).ToString() + ": " + GetErrore(resultSP)));


                                }
                                else
                                {

                                    //aggiorno il sucronizzato a "Y" nella retail se il movimento è andato a buon fine
                                    TraceConnection4s.SetParameterValue(CmdUpd, "ID", DataUtils.ReadInt32(rdr["ID"]));
                                    // Marks the row as processed only within Tran5, so the mark
                                    // lasts only if the whole batch commits.
                                    TraceConnection4s.ExecuteNonQuery(CmdUpd, Tran5);
                                }
                            }
                            }
                        }
                    }



                    // Commits only when no row failed. A single failed row discards the successful
                    // rows as well, and they stay unprocessed for the next run.
                    if (!SIncroErrore)
                    {
                        // mineZo is committed before the movement marks.
                        TranmineZo.Commit();
                        Tran5.Commit();
                    }
                    else
                    {
                        result = false;
                        TranmineZo.Rollback();
                        Tran5.Rollback();
                    }
                }

            }
            catch (Exception e)
            {

                Logger.Log("Eccezione generata da RegistramineZo: " + e.Message.ToString());
                //rollback
                try
                {
                    // Each rollback has its own try block, so a failing rollback on one connection
                    // still lets the other one roll back.
                    TranmineZo.Rollback();
                }
                catch (Exception er)
                {
                    Logger.Log("Eccezione generata da RollBack2 RegistramineZo: " + er.Message.ToString());
                    Logger.Error(er);
                }
                try
                {
                    Tran5.Rollback();
                }
                catch (Exception er)
                {
                    Logger.Log("Eccezione generata da RollBack3 RegistramineZo: " + er.Message.ToString());
                    Logger.Error(er);
                }
                base.ValidationErrors.Add(new ValidationError("mineZoBackOffice", e.Message.ToString()));
                // This always sets result to false.
                result &= false;
            }
            finally
            {
                // Closing a connection releases any transaction still open on it.
                myConnmineZo.Close();
                myConnmineZo.Dispose();


                myConnRetail.Close();
                myConnRetail.Dispose();


            }

            //piazzo un log da inserire sempre, sia in caso di successo che nel caso di errore !dal 18/05/2020
            try
            {

                string CmdText1 = @"exec [dbo].[sp4s_LogRetailFaschionDetail] @cd_TipDoc, @NumDoc, @RifRiga, @DataDoc, @ReturnValue , @ErrorMessage, @Note, @id_barcode, @Tg1, @Tg2, @Tg3, @Tg4, @Tg5, @Tg6, @Tg7, @Tg8, @Tg9, @Tg10, @Tg11, @Tg12, @Tg13, @Tg14, @Tg15, @Tg16, @Tg17, @Tg18, @Tg19, @Tg20, @Tg21, @Tg22, @Tg23, @Tg24, @Tg25, @Tg26, @Tg27, @Tg28, @Tg29, @Tg30, @cd_magNeg, @cd_magDest	";


                //chiudiamo con la store
                using (DbCommand CompleteLogCommand = StoredConnection4s.GetSqlStringCommand(CmdText1))
                {
                    StoredConnection4s.AddInParameter(CompleteLogCommand, "cd_TipDoc", DbType.String);
                    StoredConnection4s.AddInParameter(CompleteLogCommand, "NumDoc", DbType.String);
                    StoredConnection4s.AddInParameter(CompleteLogCommand, "RifRiga", DbType.String);
                    StoredConnection4s.AddInParameter(CompleteLogCommand, "DataDoc", DbType.DateTime);

                    StoredConnection4s.AddInParameter(CompleteLogCommand, "ReturnValue", DbType.String);
                    StoredConnection4s.AddInParameter(CompleteLogCommand, "ErrorMessage", DbType.String);

                    StoredConnection4s.AddInParameter(CompleteLogCommand, "Note", DbType.String);

                    StoredConnection4s.AddInParameter(CompleteLogCommand, "id_barcode", DbType.Int32);


                    // The log procedure takes only the 30 quantities, not the prices.
                    for (int j = 1; j <= 30; j++)
                    {
                        StoredConnection4s.AddInParameter(CompleteLogCommand, "tg" + j.ToString(), DbType.Int32);
                    }

                    StoredConnection4s.AddInParameter(CompleteLogCommand, "cd_magNeg", DbType.String);
                    StoredConnection4s.AddInParameter(CompleteLogCommand, "cd_magDest", DbType.String);
                    // Each error is written through its own call outside any transaction, so the
                    // entries written before a failure stay in the log.
                    foreach (ErroremineZo err in listaErrore)
                    {
                        //setto i parametri
                        StoredConnection4s.SetParameterValue(CompleteLogCommand, "cd_TipDoc", err.cd_TipDoc);
                        StoredConnection4s.SetParameterValue(CompleteLogCommand, "NumDoc", err.NumDoc);
                        StoredConnection4s.SetParameterValue(CompleteLogCommand, "RifRiga", err.RifRiga);
                        StoredConnection4s.SetParameterValue(CompleteLogCommand, "DataDoc", err.DataDoc);
                        StoredConnection4s.SetParameterValue(CompleteLogCommand, "ReturnValue", err.ReturnValue);
                        StoredConnection4s.SetParameterValue(CompleteLogCommand, "ErrorMessage", err.ErrorMessage);
                        StoredConnection4s.SetParameterValue(CompleteLogCommand, "Note", err.Note);

                        StoredConnection4s.SetParameterValue(CompleteLogCommand, "id_barcode", err.id_barcode);

                        for (int j = 1; j <= 30; j++)
                        {
                            StoredConnection4s.SetParameterValue(CompleteLogCommand, "tg" + j.ToString(), err.Tg[j - 1]);
                        }

                        StoredConnection4s.SetParameterValue(CompleteLogCommand, "cd_magNeg", err.cd_magNeg);
                        StoredConnection4s.SetParameterValue(CompleteLogCommand, "cd_magDest", err.cd_magDest);



                        //scrivo sul log come da integrazione logistica certa come da <<CF MANCANTI A TALDETEC>> del 30/09/2019
                        StoredConnection4s.ExecuteNonQuery(CompleteLogCommand);

                    }


                }
            }
            catch (Exception e)
            {

                // A failure while writing the log is only logged. It does not change the returned
                // result.
                Logger.Log("Eccezione generata da RegistramineZo: " + e.Message.ToString());

            }

            return result;
        }


        /// <summary>
        /// Turns a stored procedure return code into a readable message. Any code not listed,
        /// including -999 when no result row was read, returns "Errore non definito".
        /// </summary>
        public string GetErrore(int codeError)
        {
            string err = "";
            switch (codeError)
            {
                //-1  Tipo Movimento Retail non esiste
                //-2  Il Magazzino del Negozio non esiste o non è stato compilato
                //-3  Il Magazzino Destinazione non esiste o non è stato compilato
                //-4  E' stata specificata una destinazione per il tipo movimento, ma nel tipo movimento non è specificata la causale
                //-5  BarcodeCapo Inesistente
                //-6  Specificate delle taglie fuori scala taglie
                //-7  Deve essere specificata la valuta ed il cambio
                //-8  Il codice Valuta Specificato non esiste
                //-9  Specificate delle taglie per cui non è stato specificato il prezzo
                //-10 Riferimento Documento Obbligatori (tipo, numero, riga)
                //-11 Data Documento Obbligatoria
                //-12 Data Movimento Obbligatoria
                //-13 Impossibile stabilire magazzino per contro movimento oppure da movimenti di Trasf.Automatico
                //-14 Non trovato riferimento ordine acquisto per procedere all’evasione

                case -1:
                    err = "Tipo Movimento Retail non esiste";
                    break;
                case -2:
                    err = "Il Magazzino del Negozio non esiste o non è stato compilato";
                    break;
                case -3:
                    err = "Il Magazzino Destinazione non esiste o non è stato compilato";
                    break;
                case -4:
                    err = "E' stata specificata una destinazione per il tipo movimento, ma nel tipo movimento non è specificata la causale";
                    break;
                case -5:
                    err = "BarcodeCapo Inesistente";
                    break;
                case -6:
                    err = "Specificate delle taglie fuori scala taglie";
                    break;
                case -7:
                    err = "Deve essere specificata la valuta ed il cambio";
                    break;
                case -8:
                    err = "Il codice Valuta Specificato non esiste";
                    break;
                case -9:
                    err = "Specificate delle taglie per cui non è stato specificato il prezzo";
                    break;
                case -10:
                    err = "Riferimento Documento Obbligatori (tipo, numero, riga)";
                    break;
                case -11:
                    err = "Data Documento Obbligatoria";
                    break;
                case -12:
                    err = "Data Movimento Obbligatoria";
                    break;
                case -13:
                    // This message is shorter than the -13 description listed above.
                    err = "Impossibile stabilire magazzino per contro movimento";
                    break;
                case -14:
                    err = "Non trovato riferimento ordine acquisto per procedere all’evasione";
                    break;

                //-101  Barcode Specificato Inesistente  per Move generazione carico
                //-102  Magazzino Inesistente
                //-103  Causale Inesistente
                //-104  Giacenza Insufficente per scaricare
                //-105  Errore inserendo la MagCapMov
                //-106  Errore inserendo la MagCap per il carico
                //-107  Errore aggiornando la MagCap per lo scarico
                //-110  Errore Ci sono taglie con segno negativo oppure il totlalecapi è inferiore od uguale a zero
                //-111  Segno dell''operazione incongruente con segno della causale

                case -101:
                    err = "Barcode Specificato Inesistente";
                    break;
                case -102:
                    err = "Magazzino Inesistente";
                    break;
                case -103:
                    err = "Causale Inesistente";
                    break;
                case -104:
                    err = "Giacenza Insufficente per scaricare";
                    break;
                case -105:
                    err = "Errore inserendo la MagCapMov";
                    break;
                case -106:
                    err = "Errore inserendo la MagCap per il carico";
                    break;
                case -107:
                    err = "Errore aggiornando la MagCap per lo scarico";
                    break;
                case -110:
                    err = "Errore Ci sono taglie con segno negativo oppure il totlalecapi è inferiore od uguale a zero";
                    break;
                case -111:
                    err = "Segno dell''operazione incongruente con segno della causale ";
                    break;

                //-201 Barcode Specificato Inesistente per Move generzione scarico
                //-202 Magazzino Inesistente
                //-203 Causale Inesistente
                //-204 Giacenza Insufficente per scaricare
                //-205 Errore inserendo la MagCapMov
                //-206 Errore inserendo la MagCap per il carico
                //-207 Errore aggiornando la MagCap per lo scarico
                //-210 Errore :Ci sono taglie con segno negativo oppure il totlalecapi è inferiore od uguale a zero
                //-211 Segno dell''operazione incongruente con segno della causale
                case -201:
                    err = "Barcode Specificato Inesistente";
                    break;
                case -202:
                    err = "Magazzino Inesistente";
                    break;
                case -203:
                    err = "Causale Inesistente";
                    break;
                case -204:
                    err = "Giacenza Insufficente per scaricare";
                    break;
                case -205:
                    err = "Errore inserendo la MagCapMov";
                    break;
                case -206:
                    err = "Errore inserendo la MagCap per il carico";
                    break;
                case -207:
                    err = "Errore aggiornando la MagCap per lo scarico";
                    break;
                case -210:
                    err = "Errore Ci sono taglie con segno negativo oppure il totlalecapi è inferiore od uguale a zero";
                    break;
                case -211:
                    err = "Segno dell''operazione incongruente con segno della causale";
                    break;

                default:
                    err = "Errore non definito";
                    break;
            }
            return err;
        }


        /// <summary>
        /// Returns the inventory header rows from PELBEVO_INVENTARIO_T for the warehouse linked to
        /// SOAID, in a table named "TESTATE".
        /// </summary>
        public override DataTable GetGestioneInventario(int SOAID)
        {
            DataTable dtFile = new DataTable();
            dtFile.TableName = "TESTATE";

            //estraggo il Magazzion
            string sWhsCode = base.GetMagazzino(SOAID);

            // The filter uses WhsCode from the extended warehouse record, not the code returned by
            // GetMagazzino.
            WareHouseExtBL lWareHouseExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            lWareHouseExtBL.SetDatabase(base.database);
            WarehouseExt warehouseExt = lWareHouseExtBL.GetWarehouseExt(sWhsCode);

            // The read uses nolock, so it can return rows from transactions that have not
            // committed yet.
            string CmdText = @"select * from PELBEVO_INVENTARIO_T  with (nolock) where whscode = @whscode";

            using (DbCommand DocCommand = base.database.GetSqlStringCommand(CmdText))
            {
                // Unlike the transfer queries, which have no time limit, this read gives up after
                // 60 seconds.
                DocCommand.CommandTimeout = 60;
                base.database.AddInParameter(DocCommand, "whscode", DbType.String, warehouseExt.WhsCode);

                using (IDataReader SDBInventoryRdr = base.database.ExecuteReader(DocCommand))
                {
                    dtFile.Load(SDBInventoryRdr);
                }
            }
            return dtFile;

        }

    }
}
