/*
 * Defines the enumerations shared by the business objects: sale and row types, warehouse types,
 * function codes, error codes, document series, promotion choices, voucher kinds, tax-free options
 * and backoffice operations. Every member has an explicit number, and several enums give more than
 * one name to the same number. A few members of TipoVendita and TTType carry a one-letter
 * Description attribute from System.ComponentModel.
 */
using System.ComponentModel;

namespace BelvaTro.BusinessObjects
{
	/// <summary>
	/// OnLine is 0, so a field of this type that was never assigned reads as OnLine.
	/// </summary>
	public enum TipoModoOperativo
	{
		OnLine = 0,
		OffLine = 1,
	}

	/// <summary>
	/// Only Vendita, Reso and AnnulloVendita carry a Description, so any lookup of that attribute
	/// must handle members that have none. Their numbers 0, 7 and 8 match the TTType members of the
	/// same name, so a cast between the two enums keeps those three.
	/// </summary>
	public enum TipoVendita
	{
		[Description("V")]
		Vendita = 0,
		Bolletta = 1,
		ContoVisione = 2,
		Sospeso = 3,
		Fattura = 4,
		TaxFree = 5,
		Consegna = 6,
		[Description("R")]
		Reso = 7,
		[Description("A")]
		AnnulloVendita = 8,
	}

	/// <summary>
	/// Normale and VENDITA are aliases of Vendita (0), RESO of Reso (1), BUONO of Buono (4) and
	/// OMAGGIO of Omaggio (6). A switch cannot list both an alias and its target as case labels,
	/// and ToString on such a value may return either name. The distinct codes continue at ARTICOLO
	/// = 12, right after Campione = 11.
	/// </summary>
	public enum TipoRiga
	{
		Vendita = 0,
		Reso = 1,
		Acconto = 2,
		Rimborso = 3,
		Buono = 4,
		Testo = 5,
		Omaggio = 6,
		Cartolina = 7,
		Premio = 8,
		ResoOmaggio = 9,
		ResoPremio = 10,
		Campione = 11,
		Normale = Vendita,
		VENDITA = Vendita,
		RESO = Reso,
		BUONO = Buono,
		OMAGGIO = Omaggio,
		ARTICOLO = 12,
		BUONO_GENERICO = 13,
		GIFTCARD = 14,
		PLASTICA_FEDELTA = 15,
		BATCH_STORNO = 16,
		BATCH_PROMOZIONALE = 17,
		ABBUONO = 18,
		CLUSTERPREMIO = 19,
	}

	/// <summary>
	/// Numbering starts at 1, so the default 0 of an unassigned field matches no member.
	/// </summary>
	public enum TipoMagazzino
	{
		Proprio = 1,
		Concessionario = 2,
		Viaggiante = 3,
		Sospesi = 4,
		ContoVisione = 5,
		FranchiseeMisto = 6,
		FranchiseeCV = 7,
		ContoAcquisto = 8,
		Deposito = 9
	}

	/// <summary>
	/// Values are explicit and not in declaration order (CLIACC is 5 while APPLSCO is 2), and 0, 1,
	/// 3, 13 and 52 are unused. A new function needs a number that no member already uses,
	/// otherwise two names become equal and cannot both appear as switch cases.
	/// </summary>
	public enum Funzione
	{
		CLIACC = 5,			//Acconto cliente
		CLIRIM = 6,			//Rimborso cliente
		APPLSCO = 2,
		MOVMAG = 4,			//Riserva merce
		CHIUSCO = 7,
		CV = 8,				//Conto visione
		BOL = 9,			//Bolletta
		SOSP = 10,			//Sospesi
		GESTCV = 11,		//Riserva merce sul conto visione
		GESTBOL = 12,		//GESTIONE DELLA BOLLETTA
		ADDCARD = 14,
		STMPFAT = 15,		//STAMPA SCONTRINO DI VENDITA
		FINDCARD = 16,		//RICERCA CARD
		PRINTMOVCARD = 17,	//STAMPA MOVIMENTI CARD
		NEWVEND = 18,		//INIZIA NUOVA VENDITA
		GESTPRINTF = 19,	//GESTIONE STAMPANTE FISCALE
		MONCASSA = 20,		//CONTO ACCETTAZIONE ELETTRONICA
		REPPIVOT = 21,		//REPORT PIVOT
		REPCARDVEND = 22,
		REPCARDCV = 23,
		IMPPARAMBASE = 24,	//IMPOSTA PARAM BASE
		GESTCASS = 25,		//IMPOSTA CASSA
		CAMBIAPASS = 26,	//Camnbio Password
		IMPSOASERV = 27,	//IMPOSTA SERVER
		GESTNUMER = 28,		//GESTIONE NUMERATORI
		IMPDIALOGO = 29,	//PARAMETRI AVANZATI DIALOGO
		VISSINCRO = 30,		//VISUALIZZA SINCRONIZZAZIONE
		SINCROIMM = 31,		//SINCRONIZZAZIONE IMMEDIATA
		REPSCONTRINI = 32,
		GENFATT = 33,
		PRINTSCO = 34,
		PRINTVEND = 35,
		INFOCARD = 36,
		MODUSER = 37,		//MODIFICA UTENTE
		CERCAART = 38,
		FUNZUTENTE = 39,
		ELIMRIGA = 40,
		FATTSCO = 41,
		TAXFREESCO = 42,
		ABBTOT = 43,		//ABBUONO TOTALE
		SCOTOT = 44,		//SCONTO TOTALE
		VENDCRED = 45,		//VENDITA A CREDITO
		MODADDVEND = 46,
		RICHUSERV = 47,
		VEND2 = 48,			//VISUALIZZA SECONDO MONITOR
		ACC = 49,			//ACCONTO MERCE
		RIM = 50,			//RIMBORSO MERCE
		MODPR = 51,			//MODIFICA PREZZO
		TABREC = 53,		//TABELLA ACCONTI E RIMBORSI
		TABTAXFREE = 54,	//TABELLA TAXFREE
		TABFATT = 55,		//TABELLA FATTURE
		TABDATIPERS = 56,	//RICHIESTA DATI COMPLETI / TABELLA DATI PERSONALI
		TABFIDO = 57,		//TABELLA DEL FIDO
		STMPBOL = 58,		//STAMPA BOLLETTA
		ELENCOVEN = 59,		//ELENCO VENDITE
		PRELIEVO = 60,		//RIDUZIONE DELLA CASSA
		MODQTA = 61,		//MODIFICA QUANTITÀ
		MODBOL = 62,		//MODIFICA BOLLETTA
		RESOMER = 63,		//RESO MERCE
		GESTPREL = 64,		//GESTIONE PRELIEVI
		SCOMERCE = 65,		//SCONTO MERCE
		RICTERZI = 66,		//RICHIEDI TERZI
		RESTTERZI = 67,		//RESTITUISCI TERZI
		STAMPETI = 68,		//STAMPA ETICHETTE
		ANAGIORN = 69,
		TRASFSTOCK = 70,
		RISCMERCE = 71,
		ORDTRASF = 72,
		RESOFORN = 73,
		MERCECONS = 74,
		DDTFORN = 75,
		STAMPDDT = 76,
		NOTACREDITO = 77,
		INVENTARIO = 78,
		GCNZ = 79,
		PAGAMENTR = 80,
		CAMBIOMAG = 81,
		STAMPE = 82,
		TABNOTE = 83,
		TRATTDATI = 84,
		SCODEF = 85,
		PAGDIVERSI = 86,
		ANNVERSAM = 87,
		GESTFIDO = 88,
		TABFIDELITY = 89,
		ATTFIDO = 90,
		SUPERAFIDO = 91,
		SITFIDELITY = 92,
		INCFUTURO = 93,
		INCPASSATO = 94,
		DATAVEND = 95,
		ATTGIFT = 96,		//ATTIVAZIONE GIFTCARD
		APERTCASS = 97,		//APERTURA CASSETTO
		ESTRCONTO = 98,		//ESTRATTO CONTO
		REGCONS = 99,
		ANNGIFT = 100,		//ANNULLA ATTIVAZIONE CARD
		PRDFGIFT = 101,		//STAMPA RIF CARD GIFT
		MODPAGVEND = 102,	//MODIFICA PAGAMENTO
		VENREPARTO = 103,	//STAMPA PER REPARTO 
		VENACREDITO = 104,
		BUONIPASTO = 105,
		CONFVARIAZ = 106,
		SCOACREDITO = 107,
		RISCMANUALE = 108,
		RISCTUTTO = 109,
		RISCMERCECV = 110,
		RICHMERCE = 111,
		REPRIEPVENDPUBBLICO = 112,
		STMPMOVIM = 113,
		CAMBIOTAGLIA = 114,
		ORDINIIRETAIL = 115,
		BLOCCOTIPCARD = 116,
		ORDERB2C = 117,
		RESB2C = 118,
		STORNOVEN = 119,
		FLAGPRIVACY = 120,
		HIDEFAX = 121,
		STMPETIGIA = 122,
		LIST_REP_STOCK = 123,
		CLIOBBLIG = 124,
		EXPCLIXLS = 125,
		INTERCMP = 126,
		INVENTARIO_PV = 127,
		INVENTARIO_NEW = 128,
		SNZCLICOLL = 129,
		RICHMERCDIR = 130,
		TIPOCLIOBB = 131,
		PRELIEVOCASSAFORTE = 132,
		VOIDTAXFREE = 133,
		REPORTRIPARAZ = 134,
		ASSOCTESSERASCONTO = 135,
		FISCAL_CONNECTION = 136,
		VOIDOLDSALE = 137,
		RIEMISSIONE_DOC_RT = 138,
		ENTRCASSA = 139,
		BUONO_RESO_MAN = 140,
		RISTMPVOUCHER = 141,
		ELIMVOUCHER = 142,
		LISTEGENERICHE = 143,
		RISTETICHRISC = 144,
		REPORTSTOCK = 145,
		REPVENDGIACNEG = 146,
		GESTPOS = 147,
		POS_CONNECTION = 148,
		VERSAVOUCHEXIST = 149,
		VISUALVOUCH = 150,
		VISUALPINVOUCH = 151,
		GIACSULISTEGENERICHE = 152,
		AGGVOUCH = 153,
		BLOCCOPIVA = 154
	}

	/// <summary>
	/// NoError is 0, so a default-initialised ErrorCode reads as no error, and every failure kind
	/// must be set explicitly.
	/// </summary>
	public enum ErrorCode
	{
		NoError = 0,
		SqlError = 1,
		MissingTable = 2,
		GenericError = 3,
		MissmatchQty = 4,
		CheckQtyError = 5,
		CheckOpenQtyError = 6
	}

	public enum AddOnType
	{
		RetailOne = 0,
		SuitOne = 1,
		Retail = 2,
		Restaurant = 3,
		DA = 4,
		CAMPAGNA_ACQUISTI = 5,
		CaricoVeloce = 6,
		BelvaTroTnL = 7,
		SAPB1TAD = 8
	}

	/// <summary>
	/// Members run from 0 to 22 without gaps in declaration order, so a series appended at the end
	/// leaves the existing numbers unchanged.
	/// </summary>
	public enum DocSerie
	{
		FT = 0,
		NC = 1,
		TF = 2,
		VTF = 3,
		DT = 4,
		FP = 5,
		DL = 6,
		C1 = 7,
		CC = 8,
		RC = 9,
		OC = 10,
		FF = 11,
		NF = 12,
		EMF = 13,
		RF = 14,
		OA = 15,
		OFC = 16,
		PE = 17,
		PN = 18,
		PU = 19,
		EM = 20,
		UM = 21,
		TS = 22,
	}

	public enum TipoPuntegio
	{
		Riga = 0,
		Vendita = 1
	}

	/// <summary>
	/// Like TipoScelta, BaseCalcoloAgio, TypeInizioValidita and TypePeriodicitaDurata below,
	/// numbering starts at 1, so 0 names no member and an unset field can be told apart from any
	/// real choice.
	/// </summary>
	public enum TipoSceltaPromo
	{
		PrezzoFisso = 1,
		Sconto = 2,
		ScontoMerce = 3,
		BuonoPercentuale = 4,
		BuonoValore = 5
	}

	public enum TipoScelta
	{
		Magazzino = 1,
		Cluster = 2,
		GruppiMagazzino = 3
	}

	public enum BaseCalcoloAgio
	{
		PercSconto = 1,
		PrzNetto = 2
	}

	public enum TypeInizioValidita
	{
		Data = 1,
		PrimoUtilizzo = 2
	}

	public enum TypePeriodicitaDurata
	{
		AdEsaurimentoLimiteSpesa = 1,
		AdAnnoSolare = 2,
		Mesi12DalPrimoUtilizzo = 3,
		Mesi6DalPrimoUtilizzo = 4,
		DalPrimoUtilizzoAl31DicAnnoSeguente = 5,
		DalPrimoUtilizzoAl31DicAnnoCorrente = 6,
	}

	public enum TipoMovimentoEnum
	{
		CaricoInterno = 0,
		ConsumoInterno = 1,
		Trasferimento = 2,
		Consegna = 3,
		EntrataMerceFornitore = 4
	}

	/// <summary>
	/// Some names also appear in Funzione with different numbers (TRASFSTOCK is 1 here and 70
	/// there, NOTACREDITO is 9 here and 77 there), so a cast between the two enums does not map one
	/// onto the other.
	/// </summary>
	public enum TypeBackOffice
	{
		CONSINTERNO = 0,
		TRASFSTOCK = 1,
		RISCMERCE = 2,
		ORDTRASF = 3,
		EMRIP = 4,
		UMRIP = 5,
		EMISSGIFT = 6,
		CONSEGNA = 7,
		FATTURA = 8,
		NOTACREDITO = 9,
		CARICOINTERNO = 10,
		SALDOGIFT = 11,
		RESOFORNITORE = 12,
		DDTFORNITORE = 13,
		RESB2C = 14,
		ORDB2C = 15,
		INTERCOMPANY = 16,
		CONSINTER = 17,
		FATTINTER = 18,
		DraftIntercompany = 19,
	}

	/// <summary>
	/// Numbering starts at 1, so 0 matches no flag option.
	/// </summary>
	public enum TipoFlagOptionRetailEnum
	{
		BloccoInVendita = 1,
		NoSconto = 2,
		NoPrezzoZero = 3,
		TipoRigaOmaggi = 4,
		TipoRigaCampioni = 5,
	}

	/// <summary>
	/// Articolo is an alias of ItemCode (0), so the type has two distinct values and the two names
	/// compare equal.
	/// </summary>
	public enum TipoChiave
	{
		ItemCode = 0,
		Referenza = 1,
		Articolo = ItemCode,
	}

	public enum TipoContabilizzazioneImponibile
	{
		Magazzino = 77,
		TipoMerce = 84
	}

	public enum GestioneScontrinoSospeso
	{
		EmettiScontrino = 0,
		NessunaAzione = 1,
		Chiedi = 2,
		GestioneNormale = 3
	}

	/// <summary>
	/// The lowercase members undefined, acconto and rimborso are separate values 3 to 5. Standard
	/// is 0, so it is the value of any unassigned field.
	/// </summary>
	public enum TipoAccontoRimborso
	{
		Standard = 0,
		Finanziario = 1,
		FinanziarioNoBuono = 2,
		undefined = 3,
		acconto = 4,
		rimborso = 5
	}

	public enum TipoAccontoFinanziario
	{
		Acconto = 0,
		BuonoDaReso = 1,
		AccontoPerSospeso = 2,
		Nessuno = 3
	}

	/// <summary>
	/// Indica la tipologia del Voucher
	/// </summary>
	public enum TipoVoucher
	{
		/// <summary>
		/// Gift Card
		/// </summary>
		GiftCard = 0,

		/// <summary>
		/// Acconto finanziario
		/// </summary>
		AccontoFinanziario = 1,
		/// <summary>
		/// Gift and GIFTCARD equal GiftCard (0) and VOUCHER equals AccontoFinanziario (1), so the
		/// five names cover only two distinct values.
		/// </summary>
		Gift = GiftCard,
		GIFTCARD = GiftCard,
		VOUCHER = AccontoFinanziario
	}

	public enum GestioneTaxFree
	{
		Standard = 0,
		GlobalBlue = 1,
		TaxRefund = 2,
		STAMP = 3
	}

	public enum TFDocumentType
	{
		Passport = 0,
		IdentityCard = 1,
		DriverLicense = 2,
		Other = 3
	}

	/// <summary>
	/// Uses the numbers and Description letters of TipoVendita's Vendita, Reso and AnnulloVendita.
	/// It adds Gestionale at 9 with letter G, a number that TipoVendita does not define.
	/// </summary>
	public enum TTType
	{
		[Description("V")]
		Vendita = 0,
		[Description("R")]
		Reso = 7,
		[Description("A")]
		AnnulloVendita = 8,
		[Description("G")]
		Gestionale = 9,
	}

}
