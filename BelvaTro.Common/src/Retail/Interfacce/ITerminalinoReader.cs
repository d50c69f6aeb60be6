/*
 * Reader fed by a StreamReader, exposing a barcode and an integer or decimal quantity.
 */
using System.IO;

namespace BelvaTro.Common.Retail.Interfacce
{
    public interface ITerminalinoReader
    {
        void LoadDati(StreamReader dati);
        bool Read();
        string GetBarcode();
        int GetQta();
        decimal GetQtaDecimal();
    }
}
