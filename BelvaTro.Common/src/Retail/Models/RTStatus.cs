namespace BelvaTro.Common.Retail.Models
{
    /// <summary>
    /// Only IN_SERVICE allows fiscal transactions.
    /// </summary>
    public enum RTStatus 
    {
        // Out of service (transactions not allowed)
        OUT_OF_SERVICE,
        // The fiscal RT is in service (fiscal transactions allowed)
        IN_SERVICE
    }
}
