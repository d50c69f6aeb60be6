/*
 * Exemption natures N1 to N7 take values 1 to 7 and the descriptive names take 8 to 14;
 * NessunaEsenzione is an alias of Nessuna.
 */
namespace BelvaTro.Common.Retail
{
    public enum NaturaEsenzione { Nessuna, N1, N2, N3, N4, N5, N6, N7,
        NessunaEsenzione = Nessuna, EsenzioneNormativaNazionale = 8, EsenzioneNormativaComunitaria, EsenzioneFuoriCampoIva,
        EsenzioneRegimeMarginale, InversioneContabile, ImponibileIVAEsenzioneSostitutiva, ImponibileIVAEsenzioneRivenditeFuoriCampoIva }
}
