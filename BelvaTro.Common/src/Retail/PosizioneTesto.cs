/*
 * Text alignment choices for printed messages: left, right, or centred.
 */
namespace BelvaTro.Common.Retail
{
    public enum PosizioneTesto { Sinistra, Destra, Centro }
}
