/*
 * Reports whether a card ID exists. It always checks the database of the company configured as
 * AziendaDefault in app settings, never a per-session company.
 */
using BelvaTro.Common.Business;
using BelvaTro.Common.Logging;

using System.ServiceModel;
using System.ServiceModel.Web;

using BelvaTro.BusinessLayer;
using BelvaTro.Server;
using System.Configuration;

namespace BelvaTro.Services.Server
{
    public class CardSemplified : ICardSemplified
    {
        /// <summary>
        /// Nothing is caught here, so a lookup error reaches the caller unwrapped.
        /// </summary>
        public bool CardIDExists(string cardID)
        {
            string numAzienda = ConfigurationManager.AppSettings.Get("AziendaDefault");
            CardBL cardbl = BLManager.GetInstance().GetBusinessManager<CardBL>();
            cardbl.SetDatabase(Utils.GetDataBase(numAzienda));

            return cardbl.GetCardByCardID(cardID) != null;
        }
    }
}
