using System;
using System.Data;
using System.Data.Common;
using BelvaTro.Common.Business;
using BelvaTro.Common.Logging;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Aggiornamenti pianificati: stato dei pacchetti di variazione prezzi/pezzi (PELBEVO_VARIAZIONI_T) comunicati ai
    /// negozi.
    /// </summary>
    public class SchedulerUpdatesBL : BaseBL
    {
        /// <summary>
        /// Imposta un campo di stato del pacchetto (Confermato o Stampato) al valore dato. Vero se il pacchetto esiste
        /// ed è stato aggiornato; un campo che non è uno stato del pacchetto è rifiutato.
        /// </summary>
        public bool SetStatoPacchetto(int id, string campo, string valore)
        {
            string colonna;
            switch ((campo ?? "").Trim().ToUpperInvariant())
            {
                case "CONFERMATO": colonna = "Confermato"; break;
                case "STAMPATO": colonna = "Stampato"; break;
                default:
                    throw new ArgumentException("Campo di stato del pacchetto non valido: " + campo);
            }
            string qry = "UPDATE PELBEVO_VARIAZIONI_T SET " + colonna + " = @valore WHERE ID = @ID";
            try
            {
                using (DbCommand cmd = database.GetSqlStringCommand(qry))
                {
                    database.AddInParameter(cmd, "valore", DbType.String, valore);
                    database.AddInParameter(cmd, "ID", DbType.Int32, id);
                    return database.ExecuteNonQuery(cmd) > 0;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SetStatoPacchetto: errore nell'aggiornamento del pacchetto " + id);
                Logger.Error(ex);
                throw;
            }
        }
    }
}
