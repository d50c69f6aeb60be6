namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Tipo di una consegna di merce in conto vendita: ContoVisione e FondoRischio escono dal magazzino
    /// conto vendita del negozio (consegna), Rientro vi rientra (reso).
    /// </summary>
    public enum Contabilizzazione
    {
        ContoVisione,
        FondoRischio,
        Rientro
    }
}
