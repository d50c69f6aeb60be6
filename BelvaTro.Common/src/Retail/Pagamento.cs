/*
 * Payment methods: cash, credit card, cheque, credit, ticket, or other.
 */
namespace BelvaTro.Common.Retail
{
    public enum Pagamento
    {
        Contanti,
        CartaDiCredito,
        Assegno,
        Credito,
        Ticket,
        Altro
    }
}
