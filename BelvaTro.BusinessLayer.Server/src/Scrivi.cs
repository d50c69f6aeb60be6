namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Chi scrive i messaggi della contabilizzazione delle vendite (lo scheduler, un log, la console):
    /// il testo e se va a capo.
    /// </summary>
    public delegate void Scrivi(string messaggio, bool p1);
}
