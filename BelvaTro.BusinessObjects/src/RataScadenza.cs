/*
 * One instalment in a PagamentoRate.Rate list, with IDs, two dates, an amount and its number.
 * DatPag is a non-nullable DateTime, so a missing date reads as DateTime.MinValue.
 */
using System;
using System.Xml.Serialization;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class RataScadenza : EntityBase
    {
        public int ID_RIGA { get; set; }

        public int ID_LOCALE { get; set; }

        public int ID_VENPAG { get; set; }

        public DateTime DatSca { get; set; }

        public DateTime DatPag { get; set; }

        public decimal ImpRata { get; set; }

        public int NumRata { get; set; }

        public int ID_ADDEB { get; set; }

        public String UID { get; set; }
    }
}
