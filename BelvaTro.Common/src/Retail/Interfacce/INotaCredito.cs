/*
 * Credit-note contract: open it with a tax code, document, date and local id; add returned amounts
 * with VAT data, optionally with exemption nature and a service flag; send payments; close with
 * messages, getting an int back.
 */
using System;
using System.Collections.Generic;

namespace BelvaTro.Common.Retail.Interfacce
{
    public interface INotaCredito
    {
        void ApriNotaCredito(string codicefiscale, string documento, DateTime datadocumento, int idLocale);

        int ChiudiNotaCredito(List<string> messages);

        void ImportoReso(double importo, double iva, double impiva, string descrizione, double inmPrice);

        void ImportoReso(double importo, double iva, double impiva, string descrizione, double inmPrice, NaturaEsenzione natura, bool isService);

        void InviaPagamento(Pagamento pagamento, double importo, string descrizione);
    }
}
