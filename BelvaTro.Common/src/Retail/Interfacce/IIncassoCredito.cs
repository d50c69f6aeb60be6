/*
 * Declares opening a collection, registering amounts, sending payments by Pagamento type, and
 * closing it.
 */
namespace BelvaTro.Common.Retail.Interfacce
{
    public interface IIncassoCredito
    {
        void ApriIncasso();
        void RegistraImportoIncasso(decimal importo, string descrizione);
        void InviaPagamentoIncasso(Pagamento pagamento, decimal importo, string descrizione);
        void ChiudiIncasso();
    }
}
