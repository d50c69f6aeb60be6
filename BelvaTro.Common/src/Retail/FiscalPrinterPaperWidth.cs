namespace BelvaTro.Common.Retail
{
    /// <summary>
    /// W80MM is 0 and W58MM is 1, so stored values depend on this order.
    /// </summary>
    public enum FiscalPrinterPaperWidth
    {
        /// <summary>
        /// Carta larga 80mm
        /// </summary>
        W80MM,
        /// <summary>
        /// Carta larga 58mm
        /// </summary>
        W58MM
    }
}
