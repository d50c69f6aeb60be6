/*
 * Contract a plugin context fulfils: an Enterprise Library Database, store, language, currency and
 * taxation settings, an online flag it can read and set, messaging and dated notifications, and
 * the core plugin groups it exposes. CorePluginGroupEnum names those groups.
 */
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.Common.Retail;

namespace BelvaTro.Plugins
{
    public interface IContext
    {
        Database LocalDB { get; }
        int SOAID { get; }
        void SendMessage(string messaggio);

        System.Version Versione { get; }

        RetailOne.ICardManager CardManager { get; }

        string Warehouse { get; }

        bool IsOnline();

        void SetConnectionStatus(bool online);

        /// <summary>
        /// These three calls form a string-keyed store of arbitrary objects, and the interface sets
        /// no rule for duplicate or missing keys.
        /// </summary>
        void AddCustom(string key, object customObj);
        void RemoveCustom(string key);
        object GetCustom(string key);

        int Language { get; }
        string Currency { get; }
        string Taxation { get; }

        bool IsRTMode { get; }

        System.Collections.Generic.IEnumerable<CorePluginGroupEnum> CorePlugins { get; }

        void SendNotification(string message, TipoNotifica type, string listener, System.DateTime notificationDate);
    }

    public enum CorePluginGroupEnum
    {
        Voucher,
        AccontoFinanziario,
        Promozioni,
        Loyalty,
        Phygital,
        BackOffice
    }
}
