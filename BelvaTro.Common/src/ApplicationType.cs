namespace BelvaTro.Common
{
    /// <summary>
    /// Identificativo dell'applicazione utilizzato per il debug
    /// </summary>
    public enum ApplicationType
    {
        /// <summary>
        /// Member order fixes the underlying values, RetailOne being 0.
        /// </summary>
        RetailOne,
        SuitOneAddon,
        RetailOneAddon
    }
}
