using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Brand, identified by its short code.
    /// </summary>
    public class Brand 
    {
        /// <summary>
        /// ID del brand
        /// </summary>
        public short FirmCode { get; set; }
        /// <summary>
        /// Nome del brand
        /// </summary>
        public String FirmName { get; set; }
    }
}
