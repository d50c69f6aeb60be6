namespace BelvaTro.Common.Retail
{
    /// <summary>
    /// Single keeps only the first payment selected; Multiple adds up all payment types.
    /// </summary>
    public enum PaymentSelectMode
    {
        /// <summary>
        /// Prende solo la prima selezione di un pagamento, gli altri vengono eliminati
        /// </summary>
        Single,
        /// <summary>
        /// Aggrega tutti i diversi tipi di pagamento
        /// </summary>
        Multiple
    }
}
