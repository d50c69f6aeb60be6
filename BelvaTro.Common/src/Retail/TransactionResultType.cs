/*
 * Outcome of a transaction, either success or failure.
 */
namespace BelvaTro.Common.Retail
{
    public enum TransactionResultType {
        TR_OK,
        TR_KO
    }
}
