/*
 * Two serializable request records. Each exposes ticks as a public long field beside a Magazzino
 * property, and the second adds NumCard. Nothing is set by default.
 */
using System;

namespace BelvaTro.BusinessObjects
{
    [Serializable]
    public class RichiestaStampaCRiparazione : Common.Business.EntityBase
    {
        public long ticks;
        public string Magazzino { get; set; }
    }

    [Serializable]
    public class RichiestaAvanzamentoCRiparazione : Common.Business.EntityBase
    {
        public long ticks;
        public string Magazzino { get; set; }
        public long NumCard { get; set; }
    }
}
