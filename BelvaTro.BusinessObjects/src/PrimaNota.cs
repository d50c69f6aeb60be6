/*
 * A header with a series, a date and string fields, whose rows are held in Righe as RigaPrimaNota.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class PrimaNota : EntityBase
    {
        public PrimaNota()
        {
            // Righe is created empty so rows can be added without a null check.
            Righe = new List<RigaPrimaNota>();
        }

        public int Series { get; set; }

        public DateTime data { get; set; }

        public string Magazzino { get; set; }

        public string ListaIdV { get; set; }

        public List<RigaPrimaNota> Righe { get; set; }

        public string Tipo { get; set; }
    }
}
