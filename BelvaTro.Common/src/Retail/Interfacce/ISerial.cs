/*
 * Serial port settings exposed read-only and changed together through SetValues, using the
 * System.IO.Ports parity, stop-bit and handshake types.
 */
using System.IO.Ports;

namespace BelvaTro.Common.Retail.Interfacce
{
    public interface ISerial
    {
        int BaudRate { get; }
        int Port { get; }

        byte BitData { get; }
        Parity Parity { get; }
        StopBits StopBits { get; }
        Handshake CtrlFlow { get; }

        void SetValues(int baudRate, int port, byte bitData, Parity parity, StopBits stopBits, Handshake ctrlFlow);
    }
}
