/*
 * Non-fiscal printing: start and end a command sequence with a positioned message, and send
 * messages either positioned or split left and right.
 */
namespace BelvaTro.Common.Retail.Interfacce
{
    public interface INotFiscalPrinter
    {
        void IniziaInvioComandi(string messaggio, PosizioneTesto posizione);

        void TerminaInvioComandi(string messaggio, PosizioneTesto posizione);

        void InviaMessaggio(string messaggio, PosizioneTesto posizione);

        void InviaMessaggio(string msgSinistra, string msgDestra);
    }
}
