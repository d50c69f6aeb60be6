/*
 * Describes a payment in instalments: header data, customer and cashier fields, totals, and two
 * child lists, PagamentiDiversi and Rate of RataScadenza. Neither list is created here, so both
 * stay null until assigned.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class PagamentoRate : EntityBase
    {
        public int ID_LOCALE { get; set; }

        public Int64 INVIATO { get; set; }

        public DateTime DatPag { get; set; }

        public DateTime OraPag { get; set; }

        public string CodMag { get; set; }

        public Card CardRef { get; set; }

        public string Nome { get; set; }

        public string Cognome { get; set; }

        public int NumCas { get; set; }

        public string CassCode { get; set; }

        public string CassName { get; set; }

        public decimal TotSco { get; set; }

        public decimal TotPag { get; set; }

        public string CodPag { get; set; }

        public string DocCur { get; set; }

        public string Note { get; set; }

        /// <summary>
        /// Causale and DescPag start as empty strings, and every other string starts null.
        /// </summary>
        public string Causale { get; set; } = String.Empty;

        public Guid UniqueID { get; set; }

        public string TipoPag { get; set; }

        public string Stato { get; set; }

        public List<RigaPagDiversiRate> PagamentiDiversi { get; set; }

        public List<RataScadenza> Rate { get; set; }

        /// <summary>
        /// Nullable, so a missing code reads as null rather than 0.
        /// </summary>
        public int? SlpCode { get; set; }

        public string DescPag { get; set; } = "";
    }
}
