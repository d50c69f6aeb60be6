/*
 * Contract for printing a promotional message and a promotional barcode.
 */
namespace BelvaTro.Common.Retail.Interfacce
{
    public interface IMessaggioPromozionale
    {
        void StampaPromozione(string messaggio);
        
        void PrintBarcodePromozione(BarcodeType type, string barcode);
    }
}
