using BelvaTro.Common.Business;
using BelvaTro.BusinessLayer;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Logica di magazzino del server: negozio del client, liste magazzini, riscontri, trasferimenti, documenti SAP.
    /// </summary>
    public partial class WarehousesBL : BaseBL
    {
        protected object locker = new object();

        public int SOAID { get; set; }

        /// <summary>
        /// Codice del magazzino (negozio) del client SOAID, dal database comune.
        /// </summary>
        public string GetMagazzino(int ssoaID)
        {
            return BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>().GetWarehouseExt(ssoaID);
        }
    }
}
