/*
 * Payment kinds for receipts: cash, electronic, not paid, ticket not paid, and discount to pay.
 */
namespace BelvaTro.Common.Retail.Models
{
    public enum RTPaymentType
    {
        Cash,
        ElectronicPayment,
        NotPaid,
        TicketNotPaid,
        DiscountToPay
    }
}
