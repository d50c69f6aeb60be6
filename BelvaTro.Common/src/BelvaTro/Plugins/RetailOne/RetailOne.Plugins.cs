/*
 * Card lookup contract, marked obsolete, reached through IContext.CardManager.
 */
namespace BelvaTro.Plugins.RetailOne
{
    [System.Obsolete]
    public interface ICardManager
    {
        long CercaCard();
    }
}
