/*
 * Barcode symbologies accepted by the barcode printing methods.
 */
namespace BelvaTro.Common
{
    public enum BarcodeType
    {
        EAN13,
        EAN8,
        CODE39,
        CODE128,
        EAN128
    }
}
