/*
 * Contract for printing a barcode from its text in a chosen BarcodeType.
 */
namespace BelvaTro.Common.Retail.Interfacce
{
    public interface IBarcode
    {
        void PrintBarcode(BarcodeType type, string barcode);
    }
}
