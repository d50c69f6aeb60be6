/*
 * A plain holder with no logic or defaults that pairs an ItemCode with an IndTag, a Giacenza, a
 * Qta and a MISURAOPE string.
 */
using System;

namespace BelvaTro.BusinessObjects
{
    public class AlertGiacNeg
    {
        /// <summary>
        /// Codice Articolo
        /// </summary>
        public string ItemCode { get; set; }
        public int IndTag { get; set; }

        public Decimal Giacenza { get; set; }

        public decimal Qta { get; set; }
        public string MISURAOPE { get; set; }
    }
}
