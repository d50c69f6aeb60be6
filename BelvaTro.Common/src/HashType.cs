namespace BelvaTro.Common
{
    /// <summary>
    /// Member order fixes the underlying values, MD5 being 0, so reordering changes any value
    /// stored as a number.
    /// </summary>
    public enum HashType
    {
        /// <summary>
        /// Famigerato MD5
        /// </summary>
        MD5,
        /// <summary>
        /// SHA1 (160 bit)
        /// </summary>
        SHA1,
        /// <summary>
        /// SHA256 (256 bit)
        /// </summary>
        SHA256,
        /// <summary>
        /// SHA384 (384 bit)
        /// </summary>
        SHA384,
        /// <summary>
        /// SHA512 (512 bit)
        /// </summary>
        SHA512
    }
}
