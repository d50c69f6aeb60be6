/*
 * Document object types, each fixed to an explicit numeric code rather than its declaration order.
 */
namespace BelvaTro.Common.Business
{
    public enum ObjType
    {
        Fattura = 13,
        Pagamento = 24,
        Consegna = 15,
        ResoFornitore = 21,
        Carico = 20,
        CaricoGenerico = 59,
        UscitaGenerica = 60,
        OrdineCliente = 17,
        NotaCreditoVendita = 14,
    }

}
