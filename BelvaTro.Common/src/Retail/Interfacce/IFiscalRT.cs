/*
 * Receipt operations: void a previous receipt, issue a return, send a payment, and close with
 * notes, plus a StampanteNativa flag.
 */
using System.Collections.Generic;
using BelvaTro.Common.Retail.Models;

namespace BelvaTro.Common.Retail.Interfacce
{
    public interface IFiscalRT
    {
        RTReceiptCloseResult AnnullaScontrinoPrecedente(RTReceipt receipt);

        RTReceiptCloseResult Reso(RTReceipt receipt);

        void InviaPagamento(RTPayment payment);

        RTReceiptCloseResult ChiudiScontrino(List<string> note);

        bool StampanteNativa { get; set; }
    }
}
