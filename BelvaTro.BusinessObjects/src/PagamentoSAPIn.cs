/*
 * Input for a payment tied to one business partner code. The TipoDoc and TipoPagamento enums
 * choose the kind, separate groups of fields carry the data for each payment kind, and
 * DocPagamento lists the DocumentiPagamento it settles.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class PagamentoSAPIn : EntityBase
    {
        /// <summary>
        /// The values are fixed explicitly, and an unset DocType reads as Cliente (0).
        /// </summary>
        public enum TipoDoc
        {
            Cliente = 0,
            Fornitore = 1,
            Conto = 2
        }

        /// <summary>
        /// An unset PayType reads as Assegno (0), since the enum has no member for "none".
        /// </summary>
        public enum TipoPagamento
        {
            Assegno = 0,
            Bonifico = 1,
            CartaDiCredito = 2,
            Contanti = 3
        }
        /// <summary>
        /// SI is 0, so an unset AssegnoTrasferibile reads as SI.
        /// </summary>
        public enum TrasfAssegno
        {
            SI = 0,
            NO = 1
        }

        public PagamentoSAPIn.TipoDoc DocType { get; set; }

        public PagamentoSAPIn.TipoPagamento PayType { get; set; }

        public string BPCode { get; set; }

        public string Remarks { get; set; }

        public DateTime DataReg { get; set; }

        public decimal Importo { get; set; }

        public string ContoBonifico { get; set; }

        public DateTime DataBonifico { get; set; }

        public string RifBonifico { get; set; }

        public string ContoContanti { get; set; }

        public decimal ImportoCOntanti { get; set; }

        public string ContoAssegno { get; set; }

        public decimal ImportoAssegno { get; set; }

        public decimal NumAssegno { get; set; }

        public string CodBancaAssegno { get; set; }

        public DateTime DataScadenzaAssegno { get; set; }

        public PagamentoSAPIn.TrasfAssegno AssegnoTrasferibile { get; set; }

        public string CreditCardNumber { get; set; }

        public DateTime CreditCardDueDate { get; set; }

        public decimal CreditCardSum { get; set; }

        /// <summary>
        /// Not created here, so it stays null until assigned.
        /// </summary>
        public List<DocumentiPagamento> DocPagamento { get; set; }
    }
}
