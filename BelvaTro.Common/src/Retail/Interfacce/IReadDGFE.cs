using BelvaTro.Common.Retail.Models;

namespace BelvaTro.Common.Retail.Interfacce
{
    /// <summary>
    /// Permette di leggere il totale per ogni Depart dalla memoria fiscale
    /// </summary>
    public interface IReadDGFE 
    {
        /// <summary>
        /// Legge i totali cumulativi per reparto di ogni CC - da usare solo dopo avere eseguito una chiusura
        /// </summary>
        /// <returns>Elenco reparti con dati</returns>
        TotalDepartments ReadCurrentTotalDepartments();
    }
}
