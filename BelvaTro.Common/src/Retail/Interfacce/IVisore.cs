/*
 * Contract for showing two description strings and clearing what is shown.
 */
namespace BelvaTro.Common.Retail.Interfacce
{
    public interface IVisore
    {
        void StampaInfo(string descrizione1, string descrizione2);

        void Clear();
    }
}
