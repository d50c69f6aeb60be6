/*
 * Serves update packages to clients and records what each client did with them. Package rows and
 * bytes come from the company database, through an UpdatesBL pointed at dbName on every call. Each
 * client's state is also written to PELBEVO_SYNC_PACK in the shared database held in coreDatabase.
 * A client lists its pending packages and pulls each one in parts with GetPartUpdate until
 * Completed is true. It then reports SetDownloaded, and afterwards SetApplied or SetFault.
 * CreateSwFile instead writes the newest software package to disk, so clients can fetch it by URI.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Services.Beans;
using BelvaTro.Services.Server;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace BelvaTro.Services.ServiceManager
{
    /// <summary>
    /// Distribuzione degli aggiornamenti ai client: i pacchetti sono nel database dell'azienda (UpdatesBL,
    /// PELBEVO_PACKUPDATE), lo stato di ogni pacchetto per client (scaricato, applicato, errore) nel database comune
    /// BELVATRO_COMMON (PELBEVO_SYNC_PACK).
    /// </summary>
    public class UpdateBusinessManager
    {
        private readonly Database coreDatabase;

        public UpdateBusinessManager()
        {
            // Resolved once per instance from the Enterprise Library container by name; every
            // status write made through SetStato and Esegui goes to this database, never to the
            // company one.
            coreDatabase = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
        }

        private static UpdatesBL GetUpdatesBL(string dbName)
        {
            // Called anew by every operation, so the business object is always pointed at the
            // database named by dbName before it is used.
            UpdatesBL bl = BLManager.GetInstance().GetBusinessManager<UpdatesBL>();
            bl.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));
            return bl;
        }

        private static PackUpdate ToPackUpdate(DataRow riga)
        {
            PackUpdate pack = new PackUpdate();
            pack.IDUpdate = DataUtils.ReadInt(riga["ID"]);
            pack.Descrizione = DataUtils.ReadString(riga["Descrizione"], false, true);
            pack.Data = DataUtils.ReadDateTime(riga["DataCreazione"]);
            // Convert.ToInt64 throws InvalidCastException when Dimensione is DBNull, so every
            // package row needs a size.
            pack.Size = Convert.ToInt64(riga["Dimensione"]);
            return pack;
        }

        /// <summary>
        /// Aggiornamenti del database ancora da applicare per il client, dal più vecchio.
        /// </summary>
        public PackUpdate[] GetUpdates(int SOAID, string dbName)
        {
            // Rows are mapped in the order GetPacchetti returns them; an empty table gives an
            // empty array, not null.
            DataTable pacchetti = GetUpdatesBL(dbName).GetPacchetti(SOAID, UpdatesBL.TipoDatabase, coreDatabase);
            List<PackUpdate> lista = new List<PackUpdate>();
            foreach (DataRow riga in pacchetti.Rows)
            {
                lista.Add(ToPackUpdate(riga));
            }
            return lista.ToArray();
        }

        /// <summary>
        /// L'ultimo aggiornamento software ancora da applicare per il client, null se non ce n'è.
        /// </summary>
        public PackUpdate GetSwUpdates(int SOAID, string dbName)
        {
            DataTable pacchetti = GetUpdatesBL(dbName).GetPacchetti(SOAID, UpdatesBL.TipoSoftware, coreDatabase);
            // Taking the last row relies on GetPacchetti returning rows oldest first: with three
            // pending packages, Rows[2] (the newest) is returned and the older two are skipped.
            return pacchetti.Rows.Count == 0 ? null : ToPackUpdate(pacchetti.Rows[pacchetti.Rows.Count - 1]);
        }

        /// <summary>
        /// Parte del pacchetto: buffer byte da startPos; Completed quando la parte arriva alla fine del pacchetto.
        /// </summary>
        public PartialUpdate GetPartUpdate(string sessionID, int IDUpdate, int startPos, int buffer, string dbName)
        {
            if (startPos < 0 || buffer <= 0)
            {
                throw new Exception("Parte dell'aggiornamento non valida: posizione " + startPos + ", dimensione " + buffer);
            }
            // The client is found through its session rather than a SOAID argument; an unknown
            // sessionID makes GetSOAID throw before any package data is read.
            int SOAID = SessionManager.GetInstance().GetSOAID(sessionID);
            long dimensione;
            byte[] dati = GetUpdatesBL(dbName).GetParte(IDUpdate, SOAID, startPos, buffer, out dimensione);
            PartialUpdate parte = new PartialUpdate();
            parte.IDUpdate = IDUpdate;
            parte.StartPos = startPos;
            parte.Data = dati;
            // For example, with dimensione 1000 and startPos 768, a part of 232 bytes gives 768 +
            // 232 = 1000, so Completed is true. A part ending before byte 1000 leaves it false,
            // and the client asks again from the next position.
            parte.Completed = startPos + dati.Length >= dimensione;
            return parte;
        }

        public void SetDownloaded(int SOAID, int IDUpdate, string dbName)
        {
            // The company database is written first; if SetScaricato throws, the shared status row
            // is left untouched.
            GetUpdatesBL(dbName).SetScaricato(IDUpdate, SOAID);
            SetStato(SOAID, IDUpdate, dbName, "Scaricato = 'Y', DataDownload = @data", null);
        }

        public void SetApplied(int SOAID, int IDUpdate, string dbName)
        {
            GetUpdatesBL(dbName).SetApplicato(IDUpdate, SOAID);
            // Errore is cleared so that a package which failed once and is later applied no longer
            // shows the old error.
            SetStato(SOAID, IDUpdate, dbName, "Applicato = 'Y', DataApplicazione = @data, Errore = NULL", null);
        }

        public void SetFault(int SOAID, int IDUpdate, string dbName, string errorDescription)
        {
            GetUpdatesBL(dbName).SetErrore(IDUpdate, SOAID, errorDescription);
            // Applicato goes back to 'N', so a failed package counts as not applied; the error
            // text is kept both in the common table and in the log.
            SetStato(SOAID, IDUpdate, dbName, "Applicato = 'N', Errore = @errore", errorDescription);
            Logger.Error("Aggiornamento " + IDUpdate + " non applicato dal client " + SOAID + ": " + errorDescription);
        }

        /// <summary>
        /// Stato del pacchetto per il client nel database comune: la riga (SOA_ID, Azienda, IDUpdate) nasce al primo stato.
        /// </summary>
        private void SetStato(int SOAID, int IDUpdate, string dbName, string campi, string errore)
        {
            // campi is one of the fixed fragments passed by SetDownloaded, SetApplied and
            // SetFault, and is concatenated into the statement, while all values travel as
            // parameters.
            string sql = "Update PELBEVO_SYNC_PACK set " + campi + " where SOA_ID = @soaid and Azienda = @azienda and IDUpdate = @idupdate";
            // Esegui returns the affected row count, so 0 means no row exists yet. A row with both
            // flags 'N' is then inserted and the same update runs again. For example, the first
            // SetDownloaded of package 12 for client 7 inserts (7, dbName, 12, 'N', 'N') and then
            // sets Scaricato to 'Y'.
            if (Esegui(sql, SOAID, IDUpdate, dbName, errore) == 0)
            {
                Esegui(@"Insert into PELBEVO_SYNC_PACK(SOA_ID, Azienda, IDUpdate, Scaricato, Applicato) 
                         Values(@soaid, @azienda, @idupdate, 'N', 'N')", SOAID, IDUpdate, dbName, errore);
                Esegui(sql, SOAID, IDUpdate, dbName, errore);
            }
        }

        private int Esegui(string sql, int SOAID, int IDUpdate, string dbName, string errore)
        {
            using (DbCommand cmd = coreDatabase.GetSqlStringCommand(sql))
            {
                // All five parameters are added to every statement, including those it does not
                // use, so the insert and the three updates can share this method; @data is the
                // server's local time.
                coreDatabase.AddInParameter(cmd, "data", DbType.DateTime, DateTime.Now);
                coreDatabase.AddInParameter(cmd, "errore", DbType.String, errore);
                coreDatabase.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                coreDatabase.AddInParameter(cmd, "azienda", DbType.String, dbName);
                coreDatabase.AddInParameter(cmd, "idupdate", DbType.Int32, IDUpdate);
                return coreDatabase.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Mette l'ultimo aggiornamento software dell'azienda nel file pathSw\dbName\NomeFile, che i client scaricano
        /// da uriSw + dbName/NomeFile. Gli errori tornano nel risultato.
        /// </summary>
        public CreateSwUpdateResult CreateSwFile(string dbName, string uriSw, string pathSw)
        {
            CreateSwUpdateResult result = new CreateSwUpdateResult();
            try
            {
                DataRow software = GetUpdatesBL(dbName).GetUltimoSoftware();
                // Having no software package is not treated as an exception: Result keeps its
                // default and only Message is set.
                if (software == null)
                {
                    result.Message = "Nessun aggiornamento software per l'azienda " + dbName;
                    return result;
                }
                // Path.GetFileName drops any folder part of the stored name, so the file is always
                // written directly inside pathSw\dbName.
                string nomeFile = Path.GetFileName(DataUtils.ReadString(software["NomeFile"], false, true));
                if (nomeFile == "" || software["Pacchetto"] is DBNull)
                {
                    throw new Exception("Aggiornamento software " + software["ID"] + " senza file");
                }
                string cartella = Path.Combine(pathSw, dbName);
                // CreateDirectory does nothing when the folder already exists, and WriteAllBytes
                // replaces an earlier file of the same name.
                Directory.CreateDirectory(cartella);
                File.WriteAllBytes(Path.Combine(cartella, nomeFile), (byte[])software["Pacchetto"]);

                result.Result = true;
                // Trailing slashes are trimmed and both parts are escaped: with uriSw ending in
                // "/sw/", dbName "AZ 1" and file "setup.msi", the URI ends in
                // "/sw/AZ%201/setup.msi".
                result.Uri = uriSw.TrimEnd('/') + "/" + Uri.EscapeDataString(dbName) + "/" + Uri.EscapeDataString(nomeFile);
                result.Message = "Aggiornamento software " + DataUtils.ReadString(software["Versione"], false, true) + " pronto";
                Logger.Log(result.Message + ": " + result.Uri);
            }
            catch (Exception ex)
            {
                // Every failure, including the missing-file exception above and any database or
                // disk error, is logged and returned in the result instead of propagating.
                Logger.Error(ex);
                result.Result = false;
                result.Message = ex.Message;
            }
            return result;
        }
    }
}
