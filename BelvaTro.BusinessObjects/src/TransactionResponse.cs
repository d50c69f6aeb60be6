namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Risposta di una transazione di pagamento elettronico, nell'elenco di PpuResult.
    /// </summary>
    public class TransactionResponse
    {
    }
}
