/*
 * Two request objects for item reports. Each has a Filtro created in its constructor, a date
 * range, a ticks value and a layout id.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{

    [Serializable]
    public class RichiestaSitArticoli : EntityBase
    {
        public Filtro Filtro;

        /// <summary>
        /// new DateTime() is DateTime.MinValue, so an unset range starts at the lowest date.
        /// </summary>
        public DateTime Datada = new DateTime();

        public DateTime Dataa = new DateTime();

        /// <summary>
        /// Starts at -1 rather than 0.
        /// </summary>
        public int listino = -1;

        public Int64 ticks;

        public int idlayout;

        public RichiestaSitArticoli()
        {
            Filtro = new Filtro();
        }
    }

    [Serializable]
    public class RichiestaStampaMovimenti
    {
        public Filtro Filtro;

        public DateTime Datada = new DateTime();

        public DateTime Dataa = new DateTime();

        /// <summary>
        /// ListaObj starts empty, while Referenza and Itemcode stay null until set.
        /// </summary>
        public List<string> ListaObj = new List<string>();

        public Int64 ticks;

        public int idlayout;



        public RichiestaStampaMovimenti()
        {
            Filtro = new Filtro();
        }

        public string Referenza { get; set; }
        public string Itemcode { get; set; }

    }
}
