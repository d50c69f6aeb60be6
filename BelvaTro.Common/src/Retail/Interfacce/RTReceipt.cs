/*
 * Declares RTReceipt as a public class with no members, carrying no state or behaviour.
 */
namespace BelvaTro.Common.Retail.Interfacce
{
    public class RTReceipt
    {
    }
}
