using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Pacchetti di aggiornamento dell'azienda (PELBEVO_PACKUPDATE): Tipo 'DB' aggiornamenti del database del client,
    /// 'SW' aggiornamenti del software. SoaId vuoto = pacchetto per tutti i client dell'azienda, altrimenti per il solo
    /// client SoaId; lo stato (Scaricato, Applicato, Errore) di un pacchetto per un solo client è sulla sua riga.
    /// Lo stato per client di ogni pacchetto è nel database comune (PELBEVO_SYNC_PACK).
    /// </summary>
    public class UpdatesBL : BaseBL
    {
        public const string TipoDatabase = "DB";
        public const string TipoSoftware = "SW";

        /// <summary>
        /// Pacchetti di tipo tipo del client soaID non ancora applicati, dal più vecchio (colonne ID, Descrizione,
        /// Versione, NomeFile, DataCreazione, Dimensione in byte), filtrati con FiltraTabella.
        /// </summary>
        public DataTable GetPacchetti(int soaID, string tipo, Database commonDB)
        {
            string sql = @"Select ID, Descrizione, Versione, NomeFile, DataCreazione, IsNull(DATALENGTH(Pacchetto), 0) as Dimensione 
                           from PELBEVO_PACKUPDATE 
                           where Tipo = @tipo and (SoaId is null or SoaId = @soaid) and IsNull(Applicato, 'N') <> 'Y' 
                           order by ID";
            DataTable tabella = new DataTable("PELBEVO_PACKUPDATE");
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "tipo", DbType.String, tipo);
                database.AddInParameter(cmd, "soaid", DbType.Int32, soaID);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    tabella.Load(dr);
                }
            }
            FiltraTabella(ref tabella, soaID, commonDB);
            return tabella;
        }

        /// <summary>
        /// Toglie dalla tabella dei pacchetti quelli che il client ha già applicato secondo il database comune
        /// (PELBEVO_SYNC_PACK dell'azienda): vale per i pacchetti di tutti i client, il cui stato non è sulla riga.
        /// </summary>
        public virtual void FiltraTabella(ref DataTable tabella, int soaID, Database commonDB)
        {
            string sql = @"Select IDUpdate 
                           from PELBEVO_SYNC_PACK 
                           where SOA_ID = @soaid and Azienda = @azienda and IsNull(Applicato, 'N') = 'Y'";
            List<int> applicati = new List<int>();
            using (DbCommand cmd = commonDB.GetSqlStringCommand(sql))
            {
                commonDB.AddInParameter(cmd, "soaid", DbType.Int32, soaID);
                commonDB.AddInParameter(cmd, "azienda", DbType.String, GetAzienda());
                using (IDataReader dr = commonDB.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        applicati.Add(DataUtils.ReadInt(dr["IDUpdate"]));
                    }
                }
            }
            foreach (DataRow riga in tabella.Select())
            {
                if (applicati.Contains(DataUtils.ReadInt(riga["ID"])))
                {
                    tabella.Rows.Remove(riga);
                }
            }
        }

        /// <summary>
        /// Parte del pacchetto idUpdate del client soaID: buffer byte da startPos (0 = inizio); dimensione è la
        /// lunghezza dell'intero pacchetto. Oltre la fine la parte è vuota.
        /// </summary>
        public byte[] GetParte(int idUpdate, int soaID, int startPos, int buffer, out long dimensione)
        {
            string sql = @"Select IsNull(DATALENGTH(Pacchetto), 0) as Dimensione, SUBSTRING(Pacchetto, @inizio, @lunghezza) as Parte 
                           from PELBEVO_PACKUPDATE 
                           where ID = @id and (SoaId is null or SoaId = @soaid)";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "inizio", DbType.Int32, startPos + 1);
                database.AddInParameter(cmd, "lunghezza", DbType.Int32, buffer);
                database.AddInParameter(cmd, "id", DbType.Int32, idUpdate);
                database.AddInParameter(cmd, "soaid", DbType.Int32, soaID);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (!dr.Read())
                    {
                        throw new Exception("Aggiornamento " + idUpdate + " non trovato");
                    }
                    dimensione = Convert.ToInt64(dr["Dimensione"]);
                    return dr["Parte"] is DBNull ? new byte[0] : (byte[])dr["Parte"];
                }
            }
        }

        /// <summary>
        /// Pacchetto scaricato dal client soaID.
        /// </summary>
        public void SetScaricato(int idUpdate, int soaID)
        {
            SetStato(idUpdate, soaID, "Scaricato = 'Y', DataScaricato = @data", null);
        }

        /// <summary>
        /// Pacchetto applicato dal client soaID: l'eventuale errore precedente è superato.
        /// </summary>
        public void SetApplicato(int idUpdate, int soaID)
        {
            SetStato(idUpdate, soaID, "Applicato = 'Y', DataApplicato = @data, Errore = NULL", null);
        }

        /// <summary>
        /// Applicazione del pacchetto fallita sul client soaID con l'errore dato: il pacchetto resta da applicare.
        /// </summary>
        public void SetErrore(int idUpdate, int soaID, string errore)
        {
            SetStato(idUpdate, soaID, "Applicato = 'N', Errore = @errore", errore);
        }

        /// <summary>
        /// Il pacchetto deve essere del client (suo o di tutti); lo stato si scrive sulla riga solo se è il suo.
        /// </summary>
        private void SetStato(int idUpdate, int soaID, string campi, string errore)
        {
            string sqlCheck = @"Select count(*) from PELBEVO_PACKUPDATE 
                                where ID = @id and (SoaId is null or SoaId = @soaid)";
            using (DbCommand cmd = database.GetSqlStringCommand(sqlCheck))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, idUpdate);
                database.AddInParameter(cmd, "soaid", DbType.Int32, soaID);
                if (Convert.ToInt32(database.ExecuteScalar(cmd)) == 0)
                {
                    throw new Exception("Aggiornamento " + idUpdate + " non trovato");
                }
            }
            string sql = "Update PELBEVO_PACKUPDATE set " + campi + " where ID = @id and SoaId = @soaid";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "data", DbType.DateTime, DateTime.Now);
                database.AddInParameter(cmd, "errore", DbType.String, errore);
                database.AddInParameter(cmd, "id", DbType.Int32, idUpdate);
                database.AddInParameter(cmd, "soaid", DbType.Int32, soaID);
                database.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// L'ultimo aggiornamento software dell'azienda per tutti i client (colonne ID, Versione, NomeFile, Pacchetto),
        /// null se non ce n'è.
        /// </summary>
        public DataRow GetUltimoSoftware()
        {
            string sql = @"Select TOP 1 ID, Versione, NomeFile, Pacchetto 
                           from PELBEVO_PACKUPDATE 
                           where Tipo = @tipo and SoaId is null 
                           order by ID desc";
            DataTable tabella = new DataTable("PELBEVO_PACKUPDATE");
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "tipo", DbType.String, TipoSoftware);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    tabella.Load(dr);
                }
            }
            return tabella.Rows.Count == 0 ? null : tabella.Rows[0];
        }

        /// <summary>
        /// Nome dell'azienda: il database su cui lavora la classe.
        /// </summary>
        private string GetAzienda()
        {
            return new SqlConnectionStringBuilder(database.ConnectionString).InitialCatalog;
        }
    }
}
