/*
 * Holds one record with a ScontoDa to ScontoA decimal range, six Sconto values, a DataDa to DataA
 * date range, a WhsCode, a Priorita and an article filter. The constructor gives every new
 * instance an empty Filtro and sets ConsideraAccontiRimborsi to "N", so neither starts out null.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class AgioObj: EntityBase
    {
        public AgioObj()
        {
            FiltroArticoli = new Filtro();
            ConsideraAccontiRimborsi = "N";
        }

        public int ID { get; set; }
        public decimal ScontoDa { get; set; }
        public decimal ScontoA { get; set; }
        public decimal Sconto1 { get; set; }
        public string WhsCode { get; set; }
        public DateTime DataDa { get; set; }
        public DateTime DataA { get; set; }
        public string Descrizione { get; set; }
        public short Priorita { get; set; }
        public decimal Sconto2 { get; set; }
        public decimal Sconto3 { get; set; }
        public decimal Sconto4 { get; set; }
        public decimal Sconto5 { get; set; }
        public decimal Sconto6 { get; set; }
        public short ListinoSpeciale { get; set; }
        /// <summary>
        /// FiltroArticoli and FiltroArticoliByte are separate properties, and nothing here keeps
        /// them in step, so a caller that changes one has to update the other itself.
        /// </summary>
        public Filtro FiltroArticoli { get; set; }
        public string NumArticoli { get; set; }
        public byte[] FiltroArticoliByte { get; set; }
        public BaseCalcoloAgio BaseCalcoloAgio { get; set; }
        public string ConsideraAccontiRimborsi { get; set; }
    }
}
