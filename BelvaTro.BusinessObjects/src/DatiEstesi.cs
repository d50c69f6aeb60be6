/*
 * An EntityBase record holding Vettore, Peso, NColli, packaging and transport strings, NoteMerce
 * and NTracking. NColli is a decimal, so fractional counts are accepted.
 */
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class DatiEstesi: EntityBase
    {
        public string Vettore { get; set; }
        public decimal Peso { get; set; }
        public decimal NColli { get; set; }
        public string AspettoColli { get; set; }
        public string TipoTrasporto { get; set; }
        public string TrasportoACura { get; set; }
        public string NaturaImballaggio { get; set; }
        public string NoteMerce { get; set; }
        public string NTracking { get; set; }
    }
}
