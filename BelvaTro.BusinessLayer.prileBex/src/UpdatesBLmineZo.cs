using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.Data.Common;

using BelvaTro.BusinessLayer.Server;
using System.Transactions;

namespace BelvaTro.BusinessLayer._prileBex
{
    /// <summary>
    /// Classe UpdatesBL di uso specifico del cliente
    /// </summary>
    public class UpdatesBLmineZo : UpdatesBL
    {
        /// <summary>
        /// Overrides the base filter with an empty body, so the table passed by reference comes
        /// back unchanged; soaID and commonDB are ignored.
        /// </summary>
        public override void FiltraTabella(ref DataTable tabella, int soaID, Database commonDB)
        {
            //nn fa nulla in update luce
        }
    }
}
