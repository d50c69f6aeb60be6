/*
 * Request that joins a Filtro with two dates, a Referenza and a few options. The constructor
 * builds a default Filtro so a new request's filter is not null. Datada and Dataa stay at
 * DateTime.MinValue until assigned.
 */
using System;

namespace BelvaTro.BusinessObjects
{
    [Serializable]
    public class RichiestaStampaGiacenza : Common.Business.EntityBase
    {
        public Filtro Filtro;
        public DateTime Datada;
        public DateTime Dataa;
        public string Referenza { get; set; }
        public long ticks;
        public int idlayout;
        public bool SoloNegative;

        public RichiestaStampaGiacenza()
        {
            Filtro = new Filtro();
        }
    }
}
