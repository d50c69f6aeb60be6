using System.ServiceModel;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Services.Beans;
using BelvaTro.Server;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.Common.Business;
using BelvaTro.BusinessObjects;
using BelvaTro.BusinessLayer;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Implemetantazione dei metodi di gestione degli ordini
    /// </summary>
    public class Orders : IOrders
    {
    }
}
