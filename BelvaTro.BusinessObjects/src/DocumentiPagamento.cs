/*
 * Holds one document line settled by a payment, with string references and a decimal amount.
 * Instances are gathered in PagamentoSAPIn.DocPagamento.
 */
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class DocumentiPagamento : EntityBase
    {
        public string Descrizione { get; set; }

        public string Docentry { get; set; }

        public string RifType { get; set; }

        public string RifRata { get; set; }

        public decimal Importo { get; set; }
    }
}
