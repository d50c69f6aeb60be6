using System;
using System.Xml.Serialization;
using BelvaTro.Common;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
	/// <summary>
	/// Settings object. Most flags are strings compared with 'Y'/'N', and the constructor sets a
	/// default for every one.
	/// </summary>
	public class SuitOne_Config : EntityBase
	{
		/// <summary>
		/// Numbering starts at 1, so default(SapItemCodeTypeEnum) is 0 and names no member. The
		/// constructor sets Prefix explicitly for that reason.
		/// </summary>
		public enum SapItemCodeTypeEnum
		{
			Concat = 1,
			Prefix,
		}

		/// <summary>
		/// Starts at 1 like SapItemCodeTypeEnum, so a zero value is not a valid option. The
		/// constructor sets ValoreFisso.
		/// </summary>
		public enum IntrastatUnitaDiMisuraEnum
		{
			ValoreFisso = 1,
			DaHsCode,
		}

		/// <summary>
		/// Verifica che l'acquirente sia stato impostato, in caso contrario blocca la merce
		/// </summary>
		public string BrandObbligAcq { get; set; }

		/// <summary>
		/// Se a 'Y' apre il magazzino preimpostato a all'apertura dell'ordine di vendita
		/// </summary>
		public string MagPreimpostato { get; set; }

		/// <summary>
		/// Specifica la campagna di acquisto impostata di default sugli ordini di vendita
		/// </summary>
		public string CampAcquDefault { get; set; }
		
		/// <summary>
		/// Colore di default negli ordini
		/// </summary>
		public string ColoreDefault { get; set; }

		/// <summary>
		/// Password di fallback per il Reso Merce
		/// </summary>
		public string PassModifRef { get; set; }

		/// <summary>
		/// Impostare a 'Y' per gestire la generazione degli abbinamenti
		/// </summary>
		public string GestAbbinamenti { get; set; }

		/// <summary>
		/// Impostare a 'Y' per passare come base listino sugli ordini di acquisto il listino FOB lordo
		/// </summary>
		public string BaseListinoFOBLordo { get; set; }

		/// <summary>
		/// Impostare a 'Y' per attivare la gestione delle referenze a doppia taglia
		/// </summary>
		public string CodDoppiaTaglia { get; set; }

		/// <summary>
		/// Impostare a Y gestire le etichette esterne
		/// </summary>
		public string EtichetteExt { get; set; }

		/// <summary>
		/// Specifica il magazzino triangolazione per gli ordini di acquisto
		/// </summary>
		public string MagTriang { get; set; }

		/// <summary>
		/// Impostare a 'Y' per l'univocità del nome del brand
		/// </summary>
		public string BrandEstesoUnivoco { get; set; }

		/// <summary>
		/// ID entry listino 1EUR
		/// </summary>
		public int List1EleRef { get; set; }

		/// <summary>
		/// ID entry listino 2EUR
		/// </summary>
		public int List2EleRef { get; set; }

		/// <summary>
		/// Impostare a 'Y' per gestire lo spostamento a multipli della qta sulla casella qta
		/// </summary>
		public string SpostMultiploQta { get; set; }

		/// <summary>
		/// Template di stampa Excel 1 o 2
		/// </summary>
		public int TemplateXLS { get; set; }

		/// <summary>
		/// Impostare a 'Y' per gestire la GESTPICKINGLISTONE
		/// </summary>
		public string ControllingOne { get; set; }

		/// <summary>
		/// Chiave di localizzazione presa dall’area dati utente ELEMTESTRE.U_LOCATION
		/// </summary>
		public string Localizzazione { get; set; }

		/// <summary>
		/// Impostare a 'N' per sbloccare gli ordini di vendita collegati a liste riservate
		/// </summary>
		public string BloccoOrdCollegatoALista { get; set; }

		/// <summary>
		/// Gestione interfaccia verso PLM; 0 = nessuna, altri valori = interfacce specifiche
		/// </summary>
		public int InterfacciaPLM { get; set; }

		/// <summary>
		/// Configura la gestione ordini per OC multipli; 0 = standard, 1 = per singolo articolo
		/// </summary>
		public int TipoGestioneOFdaOC { get; set; }

		/// <summary>
		/// Configura la stampa massiva  documento; 0 = nessun documento, 1 = packing list
		/// </summary>
		public int InterfacciaStampaMassivaDoc { get; set; }

		/// <summary>
		/// Colore di default grezzo per
		/// </summary>
		public string ColoreProntoPerTinta { get; set; }

		/// <summary>
		/// Abilita la gestione dei Prepack
		/// </summary>
		public string GestPrepack { get; set; }

		/// <summary>
		/// Chooses between Concat and Prefix. The constructor default is Prefix.
		/// </summary>
		public SapItemCodeTypeEnum SapItemCodeType { get; set; }

		/// <summary>
		/// Defaults to String.Empty, so a prefix built from it adds no characters until it is
		/// configured.
		/// </summary>
		public string SapItemCodePrefix { get; set; }

		public string IntrastatUsareDefault { get; set; }

		/// <summary>
		/// With ValoreFisso, the unit comes from IntrastatUnitaDiMisuraValue. DaHsCode names the HS
		/// code as the source instead.
		/// </summary>
		public IntrastatUnitaDiMisuraEnum IntrastatUnitaDiMisuraOpt { get; set; }

		/// <summary>
		/// Empty by default. Used together with the ValoreFisso option.
		/// </summary>
		public string IntrastatUnitaDiMisuraValue { get; set; }

		/// <summary>
		/// Defaults to 1, so applying it as a factor leaves a quantity unchanged: 5 × 1 = 5.
		/// </summary>
		public double IntrastatFattoreUnitaDiMisura { get; set; }

		public string IntrastatUtilizzarePeso { get; set; }

		/// <summary>
		/// Every member gets a value here, so no string setting starts as null.
		/// </summary>
		public SuitOne_Config()
		{
			this.BrandObbligAcq = "N";
			this.MagPreimpostato = "Y";
			this.CampAcquDefault = "";
			this.ColoreDefault = "";
			this.PassModifRef = "";
			this.GestAbbinamenti = "N";
			this.BaseListinoFOBLordo = "N";
			this.CodDoppiaTaglia = "N";
			this.EtichetteExt = "N";
			this.MagTriang = "";
			this.BrandEstesoUnivoco = "N";
			// Both price-list references start at -1 rather than 0, so an unset reference can be
			// told apart from an entry with ID 0.
			this.List1EleRef = -1;
			this.List2EleRef = -1;
			this.SpostMultiploQta = "N";
			// Defaults to template 2 of the two templates (1 or 2).
			this.TemplateXLS = 2;
			// Defaults to 'D', a value other than 'Y' or 'N'. Code that tests only for 'Y' treats
			// it as not enabled.
			this.ControllingOne = "D";
			this.Localizzazione = "1";
			// Defaults to 'R'. The documented unlock value is 'N', so 'R' is neither that value
			// nor 'Y'.
			this.BloccoOrdCollegatoALista = "R";
			// These three integer settings default to 0, the documented "none"/"standard" value.
			this.InterfacciaPLM = 0;
			this.TipoGestioneOFdaOC = 0;
			this.InterfacciaStampaMassivaDoc = 0;
			this.ColoreProntoPerTinta = "";
			this.GestPrepack = "N";
			this.SapItemCodeType = SapItemCodeTypeEnum.Prefix;
			this.SapItemCodePrefix = String.Empty;
			this.IntrastatUnitaDiMisuraOpt = IntrastatUnitaDiMisuraEnum.ValoreFisso;
			this.IntrastatUnitaDiMisuraValue = "";
			this.IntrastatFattoreUnitaDiMisura = 1;
            this.IntrastatUtilizzarePeso = "N";
			this.IntrastatUsareDefault = "N";
        }
    }
}
