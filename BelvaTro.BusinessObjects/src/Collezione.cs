/*
 * A header with a name, campaign codes, a stored filter, a date, a status and a Listino, plus a
 * Righe list of CollezioneR rows. The constructor makes the three strings empty and the list
 * empty.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class Collezione : EntityBase
    {
        public Collezione()
        {
            Nome = "";
            CampAcqu = "";
            CampAcqRif = "";

            Righe = new List<CollezioneR>();
        }

        public int ID { get; set; }
        public string Nome { get; set; }
        public string CampAcqu { get; set; }
        /// <summary>
        /// Filtro here is a raw byte array with no default, unlike the Filtro object that AgioObj
        /// creates.
        /// </summary>
        public byte[] Filtro { get; set; }
        public string CampAcqRif { get; set; }
        public DateTime Data { get; set; }
        public string Stato { get; set; }
        public int Listino { get; set; }
        /// <summary>
        /// Righe is created empty, but its setter accepts null.
        /// </summary>
        public List<CollezioneR> Righe { get; set; }
       
    }
}
