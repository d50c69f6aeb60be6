namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Tipo del documento di riferimento di una stampa o di un riscontro.
    /// </summary>
    public enum DocumentoRiferimentoType
    {
        TrasferimentoDiMagazzino
    }
}
