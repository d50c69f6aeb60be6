/*
 * Adds a single Barcode string on top of every field of ArticoloExtended.
 */
namespace BelvaTro.BusinessObjects
{
    public class BarcodeItem : ArticoloExtended
    {
        public string Barcode { get; set; }
    }
}
