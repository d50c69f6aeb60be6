/*
 * An EntityBase record with a Code, Name, Descrizione, a short Anno, a Periodo and a Dal to Al
 * date range. Nothing here checks that Dal comes before Al.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Classe CampAcq
    /// </summary>
    public class CampAcq: EntityBase
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Descrizione { get; set; }
        public short Anno { get; set; }
        public string Periodo { get; set; }
        public DateTime Dal { get; set; }
        public DateTime Al { get; set; }
    }
}
