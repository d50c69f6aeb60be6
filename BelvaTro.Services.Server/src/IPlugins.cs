using System.Collections.Generic;
using System.ServiceModel;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio dll'importazione delle funzioni di terze parti
    /// </summary>
    [ServiceContract]
    public interface IPlugins
    {
        /// <summary>
        /// Ritorna il Dictionary (Key Plugin, Value verHash) dei plugins
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        Dictionary<string, string> CheckPlugins();

        /// <summary>
        /// Ritorna il file relativo a un data Plugin
        /// </summary>
        /// <param name="NomePlugin"></param>
        /// <returns></returns>
        [OperationContract]

        byte[] GetPlugin(string NomePlugin);

        /// <summary>
        /// Ritorna il dictionary Plugin - File globali lato server
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        byte[] CheckPluginsGlobal();
    }
}
