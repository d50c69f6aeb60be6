using System.ServiceModel;
using BelvaTro.Services.Beans;
using System.ServiceModel.Web;
using System.IO;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface IMonitor
    {
        /// <summary>
        /// WebGet exposes this operation over HTTP GET. With a Bare body style, the returned stream
        /// is written as the raw response body, with no wrapping element.
        /// </summary>
        [WebGet(BodyStyle = WebMessageBodyStyle.Bare)]
        [OperationContract]
        Stream View();
    }
}
