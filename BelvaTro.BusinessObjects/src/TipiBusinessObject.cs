/*
 * Plain data carriers for a retail back office: fidelity settings, document and reference filters,
 * notifications, payment results, daily cash-register closures with their child rows, vouchers
 * with their movements and payments, multi-order and production working rows, and label-print
 * requests. Almost every type is a bag of public properties or fields with no logic. Several
 * constructors preset strings to "" and lists to empty instances, so callers can add to them
 * without a null check. The one method with real behaviour is ElencoVoucher.Clone, which copies
 * its properties one by one.
 */
using System;
using System.Collections.Generic;
// Classi di entità
using BelvaTro.Common.Business;
using BelvaTro.Common;
using BelvaTro.Common.Retail;


namespace BelvaTro.BusinessObjects
{
  #region museo
  /// <summary>
  /// Settings bag with no constructor, so the Int16 and decimal members start at 0 and the flags at
  /// false. Both Int16 counts top out at 32767.
  /// </summary>
  public class FidelityCfg
  {
    public Int16 Durata { get; set; }
    /// <summary>
    /// Nullable, so "no date given" is kept apart from DateTime.MinValue; every other member here
    /// is a non-nullable value type.
    /// </summary>
    public DateTime? DataIniziale { get; set; }
    public Boolean DataAttivazioneCliente { get; set; }
    public Boolean AccreditaPuntiBenvenuto { get; set; }
    public decimal PuntiBenvenuto { get; set; }
    public Int16 DurataBuoni { get; set; }
  }
  /// <summary>
  /// Filter criteria held as public fields, not properties, so binding code that looks only at
  /// properties will not see them. Each range is a Da/A pair, and every bound is a String, so
  /// nothing here parses or checks the values.
  /// </summary>
  public class FiltriDocUsati : EntityBase
	{
    public String NumDa;
    public String NumA;
    public FiltroBP Bp;
    /// <summary>
    /// Dates are kept as text with no format enforced by the type, so the code that reads them must
    /// parse them and cope with empty or malformed input.
    /// </summary>
    public String DtInConDa;
    public String DtInConA;
    public String DtConDa;
    public String DtConA;
    public String DtDocDa;
    public String DtDocA;
    /// <summary>
    /// Amounts are strings too, so a bound such as "10,50" is passed through unparsed and
    /// unvalidated.
    /// </summary>
    public String ImpDa;
    public String ImpA;
    public String CodCaus;
    public String Camp;
    public String WhsCode;
    public String approv;
    public String aperti;
    public String brand;
    public String GroupCode;
    public String NumAtCard;
    public String Vettore;
    public String Serie;
  }
  /// <summary>
  /// Adds three nullable decimals to the inherited filter, so a null value can stay apart from an
  /// explicit 0.
  /// </summary>
  public class FiltroReferenzaExt : FiltroReferenza
  {
    public Decimal? Sconto1 { get; set; }
    public Decimal? Sconto2 { get; set; }
    public Decimal? Prezzo { get; set; }
  }
  /// <summary>
  /// Letta, DataLettura and UtenteLettura are set on their own, and nothing here keeps them
  /// consistent; for example, Letta can be true while DataLettura is still null.
  /// </summary>
  public class Notifica
  {
    public int Id { get; set; }
    public TipoNotifica Tipo { get; set; }
    public DateTime DataNotifica { get; set; }
    public string Listener { get; set; }
    public string Descrizione { get; set; }
    public bool Letta { get; set; }
    public DateTime? DataLettura { get; set; }
    public string UtenteLettura { get; set; }
  } 
  /// <summary>
  /// Read-only wrapper: its fields are assigned only in the constructor and exposed through
  /// getters. The array and list are stored as given, so a caller holding them can still change
  /// their contents.
  /// </summary>
  public class PpuResult
  {
    #region private members
    private bool continuaValue;
    private ModPagamento[] ppuValue;
    private List<TransactionResponse> responseValue;
    #endregion
    public bool Continua { get { return continuaValue; } }
    public ModPagamento[] Ppu { get { return ppuValue; } }
    public List<TransactionResponse> Response { get { return responseValue; } }
    /// <summary>
    /// Parameter order is continua, response, ppu, which differs from the property order (Continua,
    /// Ppu, Response), so watch positional calls. Nulls are accepted unchecked.
    /// </summary>
    public PpuResult(bool continua, List<TransactionResponse> response, ModPagamento[] ppu)
    {
      continuaValue = continua;
      responseValue = response;
      ppuValue = ppu;
    }
  } 
  /// <summary>
  /// Header for one closure record. The constructor gives every string a non-null value and every
  /// child collection an instance; ID_LOCALE, IMPORTO and ZNumSco keep the type default 0, and
  /// SignatureCode stays null.
  /// </summary>
  public class RetailDay : EntityBase
  {
    public RetailDay()
    {
      TIPORIGA = "A";
      CODMAG = "";
      // Captures the local date at construction with the time zeroed: an object built at 23:59 on
      // day D carries D, and one built two minutes later carries D+1.
      DATA = DateTime.Now.Date;
      NOTE = "";
      UID = "";
      // Starts at -1 rather than 0, as SlpCode does below, so a test against 0 does not match a
      // freshly built object.
      INVIATO = -1;
      STATO = "";
      NUMCAS = 1;
      CASSCODE = "";
      CASSNAME = "";
      PERSONE = 0;
      // SlpCode is int?, but the constructor sets it to -1, so it is null only if something
      // assigns null later.
      SlpCode = -1;
      MatricolaRt = "";
      StatoRt = 0;
      Retail_Day_Ext = new List<RetailDayExt>();
      Retail_Day_Detail = new List<RetailDay_Detail>();
      Retail_Day_Detail_RT = new List<RetailDay_DetailRT>();
      Retail_Day_Detail_RT_Tipo = new List<RetailDay_DetailRT_Tipo>();
      Retail_Day_DocTotal = new List<RetailDay_DocTotal>();
      // A single object rather than a list; its own constructor starts NUMFILE at 0 and gives it
      // an empty detail list.
      Retail_Day_NonInviatiRT = new RetailDay_NonInviatiRT();
      Retail_Day_IncassiVendite = new List<RetailDay_IncassiVendite>();
    }

    public Int64 ID_LOCALE { get; set; }
    public String TIPORIGA { get; set; }
    public String CODMAG { get; set; }
    public DateTime DATA { get; set; }
    public String NOTE { get; set; }
    public String UID { get; set; }
    public Int64 INVIATO { get; set; }
    public String STATO { get; set; }
    public int NUMCAS { get; set; }
    public decimal IMPORTO { get; set; }
    public String CASSCODE { get; set; }
    public String CASSNAME { get; set; }
    public int PERSONE { get; set; }
    public int? SlpCode { get; set; }
    public String MatricolaRt { get; set; }
    public int StatoRt { get; set; }
    public int ZNumSco { get; set; }
    public string SignatureCode { get; set; }
    /// <summary>
    /// The collection setters are public, so assigning null here undoes the constructor's non-null
    /// guarantee.
    /// </summary>
    public List<RetailDayExt> Retail_Day_Ext { get; set; }
    public List<RetailDay_Detail> Retail_Day_Detail { get; set; }
    public List<RetailDay_DetailRT> Retail_Day_Detail_RT { get; set; }
    public List<RetailDay_DetailRT_Tipo> Retail_Day_Detail_RT_Tipo { get; set; }
    public List<RetailDay_DocTotal> Retail_Day_DocTotal { get; set; }
    public RetailDay_NonInviatiRT Retail_Day_NonInviatiRT { get; set; }
    public List<RetailDay_IncassiVendite> Retail_Day_IncassiVendite { get; set; }
  }
  /// <summary>
  /// Key/value row: CHIAVE names the entry, and the value can sit in VALORE, VALORE_SISTEMA, VALSTR
  /// or the VALIMG bytes. It repeats the header's ID_LOCALE, CODMAG, NUMCAS and UID; nothing in
  /// these classes copies them from the parent, so the caller must set them to match.
  /// </summary>
  public class RetailDayExt : EntityBase
  {
    public Int64 ID_LOCALE { get; set; }
    public String CODMAG { get; set; }
    public int NUMCAS { get; set; }
    public String UID { get; set; }
    public String CHIAVE { get; set; }
    public decimal VALORE { get; set; }
    public String VALSTR { get; set; }
    public decimal VALORE_SISTEMA { get; set; }
    public byte[] VALIMG { get; set; }
  }
  /// <summary>
  /// Carries the same fields as RetailDay_DetailRT_Tipo, in a different order; RetailDay_DetailRT
  /// lacks CODIVA and TIPODOC.
  /// </summary>
  public class RetailDay_Detail : EntityBase
  {
    public String UID { get; set; }
    public Int32 REPARTO { get; set; }
    public String CODIVA { get; set; }
    public decimal PERCIVA { get; set; }
    public decimal IMPONIBILE { get; set; }
    public decimal IMPOSTA { get; set; }
    public String TIPODOC { get; set; }

  }
  /// <summary>
  /// A lighter version of the detail row with no VAT code and no document type, so its rows can
  /// only be grouped by REPARTO and PERCIVA.
  /// </summary>
  public class RetailDay_DetailRT : EntityBase
  {
    public String UID { get; set; }
    public Int32 REPARTO { get; set; }
    public decimal IMPONIBILE { get; set; }
    public decimal IMPOSTA { get; set; }
    public decimal PERCIVA { get; set; }
  }
  public class RetailDay_DetailRT_Tipo : EntityBase
  {
    public String UID { get; set; }
    public Int32 REPARTO { get; set; }
    public decimal PERCIVA { get; set; }
    public decimal IMPONIBILE { get; set; }
    public decimal IMPOSTA { get; set; }
    public String TIPODOC { get; set; }
  }
  /// <summary>
  /// Per-document-type count and total. NUMDOCUMENTI and TOTDOCUMENTI are stored, not worked out
  /// from other rows.
  /// </summary>
  public class RetailDay_DocTotal : EntityBase
  {
    public String UID { get; set; }
    public String TIPODOC { get; set; }
    public Int32 NUMDOCUMENTI { get; set; }
    public decimal TOTDOCUMENTI { get; set; }
  }
  /// <summary>
  /// The constructor starts NUMFILE at 0 and makes the detail list empty. NUMFILE is not tied to
  /// the list's Count, so the two can differ.
  /// </summary>
  public class RetailDay_NonInviatiRT : EntityBase
  {
    public RetailDay_NonInviatiRT()
    {
      NUMFILE = 0;
      Details_NonInviatiRT = new List<RetailDay_NonInviatiDetailRT>();
    }
    public String UID { get; set; }
    public Int32 NUMFILE { get; set; }
    public List<RetailDay_NonInviatiDetailRT> Details_NonInviatiRT { get; set; }
  }
  public class RetailDay_NonInviatiDetailRT : EntityBase
  {
    public String UID { get; set; }
    public DateTime DATA { get; set; }
    public String NOTE { get; set; }
    /// <summary>
    /// Initialised to -1, while RetailDay.ZNumSco has no initialiser and starts at 0.
    /// </summary>
    public Int32 ZNumSco { get; set; } = -1;
  }
  /// <summary>
  /// NumCardACredito is Int64, the same type as Voucher.NumCard, so no narrowing is needed between
  /// them.
  /// </summary>
  public class RetailDay_IncassiVendite : EntityBase
  {
    public String UID { get; set; }
    public String TIPPAG { get; set; }
    public String CODPAG { get; set; }
    public decimal IMPORTO { get; set; }
    public String CodiceVoucher { get; set; }
    public Int64 NumCardACredito { get; set; }
  }
  public class PaymentSummary
  {
    public string CodTipo { get; set; }
    public string TipPag { get; set; }
    public decimal Importo { get; set; }
    public int Ordine { get; set; }
  }
  /// <summary>
  /// Holds the plain amounts and the RT amounts side by side as stored values; nothing works out a
  /// total. For example, Imponibile 100 and Imposta 22 leave Totale at 0 until the caller sets it
  /// to 122.
  /// </summary>
  public class Corrispettivi
  {
    ///CONTABILI
    public string CodeIVA { get; set; }
    public string NameIVA { get; set; }
    public decimal PercIVA { get; set; }
    public int Reparto { get; set; }
    public string RtType { get; set; }
    public decimal Imponibile { get; set; }
    public decimal Imposta { get; set; }
    public decimal Totale { get; set; }
    ///RETAIL
    public decimal ImponibileRT { get; set; }
    public decimal ImpostaRT { get; set; }
    public decimal TotaleRT { get; set; }
    ///FLAG
    public bool RTDataFromRetail { get; set; } = false;
  }
  /// <summary>
  /// Six independent decimals, all starting at 0; no field is derived from the others.
  /// </summary>
  public class CashDetail
  {
    public decimal FondoCassa { get; set; }
    public decimal ContanteAssegni { get; set; }
    public decimal VersamentiDaCliente { get; set; }
    public decimal PrelieviDiCassa { get; set; }
    public decimal DenaroNelCassetto { get; set; }
    public decimal Cassaforte { get; set; }
  }
  /// <summary>
  /// The member is spelled ContateAssegni here but ContanteAssegni in CashDetail, so code mapping
  /// one onto the other must use each spelling as it stands.
  /// </summary>
  public class CustomerPaymentDetail
  {
    public decimal ContateAssegni { get; set; }
    public decimal VersamentiConCarta { get; set; }
  }
  /// <summary>
  /// FromNumber, ToNumber and NumDocumenti are stored separately, and nothing checks that
  /// NumDocumenti equals ToNumber - FromNumber + 1 (for example, 5 to 9 gives 5).
  /// </summary>
  public class DocumentsEmitted
  {
    public string TypeDocument { get; set; }
    public string TypeDocumentLbl { get; set; }
    public int FromNumber { get; set; }
    public int ToNumber { get; set; }
    public int NumDocumenti { get; set; }
    public decimal ImportoTotale { get; set; }
  }
  public class SumPayments
  {
    public string Label { get; set; }
    public decimal TotalSum { get; set; }
  }
  public class PaymentSummaryDetail
  {
    public string CodPag { get; set; }
    public string DescPag { get; set; }
    public decimal Importo { get; set; }
  }
  public class RTReceiptSummaryItem
  {
    public decimal VAT { get; set; }
    public decimal Total { get; set; }
  }
  /// <summary>
  /// The constructor makes Items an empty list, so it can be enumerated at once. The setter takes
  /// any IList, including null.
  /// </summary>
  public class RTReceiptSummary
  {
    public int ZNumber { get; set; }
    public int FiscalNumber { get; set; }
    public DateTime ReceiptDate { get; set; }
    public string RegistrationNumber { get; set; }
    public IList<RTReceiptSummaryItem> Items { get; set; }
    public RTReceiptSummary()
    {
      Items = new List<RTReceiptSummaryItem>();
    }
  }
  /// <summary>
  /// Magazzini has no initialiser and stays null until assigned, unlike the constructor-built lists
  /// elsewhere in this file.
  /// </summary>
  public class SysCausaliCassa
  {
    public String Causale { get; set; }
    public String Descrizione { get; set; }
    public String TipoMov { get; set; }
    public String Segno { get; set; }
    public List<String> Magazzini { get; set; }
  }
  /// <summary>
  /// Defaults: an empty TableName, the Magazzino enum member, and a MaxArrotondamento of 0.2 as an
  /// exact decimal literal.
  /// </summary>
  public class TipoContabilizzazioneImponib : EntityBase
  {
    public int ID { get; set; }
    public String TableName { get; set; }
    public TipoContabilizzazioneImponibile TipoContabiliz { get; set; }
    public Decimal MaxArrotondamento { get; set; }
    public TipoContabilizzazioneImponib()
    {
      TableName = "";
      TipoContabiliz = TipoContabilizzazioneImponibile.Magazzino;
      MaxArrotondamento = 0.2M;
    }
  }
  /// <summary>
  /// Importo is Double, while the voucher movement and payment rows use decimal, so moving amounts
  /// between them takes a conversion that can bring binary rounding error.
  /// </summary>
  public class VoucherInfo
  {
    public int ID { get; set; }
    public int IdLocale { get; set; }
    public TipoVoucher TipoVoucher { get; set; }
    public String Nome { get; set; }
    public String Cognome { get; set; }
    public Double Importo { get; set; }
    public String Barcode { get; set; }
    public String Note { get; set; }
    /// <summary>
    /// Starts at DateTime.MinValue, which is the same as the type default.
    /// </summary>
    public DateTime DataScadenza { get; set; } = DateTime.MinValue;
  }
  /// <summary>
  /// The constructor only creates Movimenti. SignatureCode starts as string.Empty, while the other
  /// strings start null.
  /// </summary>
  public class Voucher : EntityBase
	{
    public Voucher()
    {
      Movimenti = new List<Voucher_Mov>();
    }
    public int ID { get; set; }
    public TipoVoucher TipoVoucher { get; set; }
    public TipoAccontoFinanziario TipoAcconto { get; set; }
    public Int64 NumCard { get; set; }
    public String Nome { get; set; }
    public String Cognome { get; set; }
    public String PIN { get; set; }
    public String Stato { get; set; }
    public String Gift_ID { get; set; }
    public String EmailPIN { get; set; }
    public String Descrizione { get; set; }
    public DateTime DataEmissione { get; set; }
    public String magazzino { get; set; }
    public String TipoGiftCard { get; set; }
    public String isDiscCard { get; set; }
    public DateTime DataScadenza { get; set; }
    public String MagazzinoSospeso { get; set; }
    public int SlpCode { get; set; }
    public int CassaSospeso { get; set; }
    public int IDSospeso { get; set; }
    public String SignatureCode { get; set; } = string.Empty;
    public List<Voucher_Mov> Movimenti { get; set; }
  }
  /// <summary>
  /// The constructor makes TipoPagamento empty, so payment rows can be added straight away.
  /// UlterioreAbbuono is a separate decimal that is not folded into Importo.
  /// </summary>
  public class Voucher_Mov : EntityBase
	{
    public Voucher_Mov()
    {
      TipoPagamento = new List<Voucher_Pag>();
    }
    public int ID { get; set; }
    public int ID_Testata { get; set; }
    public decimal Importo { get; set; }
    public String Note { get; set; }
    public String CassCode { get; set; }
    public String CassName { get; set; }
    public DateTime Data { get; set; }
    public String TipoUtilizzo { get; set; }
    public String UID_Utilizzo { get; set; }
    public int AGGCONT { get; set; }
    public String Magazzino { get; set; }
    public int Cassa { get; set; }
    public String UID { get; set; }
    public decimal UlterioreAbbuono { get; set; }
    public List<Voucher_Pag> TipoPagamento { get; set; }    
  }
  /// <summary>
  /// Data is a DateTime but VoidDate is a String, so the two dates need different handling when
  /// compared or stored.
  /// </summary>
  public class Voucher_Pag : EntityBase
	{
    public int ID { get; set; }
    public int ID_Mov { get; set; }
    public String CODPAG { get; set; }
    public decimal Importo { get; set; }
    public int NumCassa { get; set; }
    public String CodDivisa { get; set; }
    /// <summary>
    /// The exchange rate and the foreign-currency amount are both stored; neither is worked out
    /// from Importo, so the caller keeps them consistent.
    /// </summary>
    public decimal CambioInDivisa { get; set; }
    public decimal ImportoInDivisa { get; set; }
    public DateTime Data { get; set; }
    public String Magazzino { get; set; }
    public String TipPag { get; set; }
    public String PosSTAN { get; set; }
    public String PosTid { get; set; }
    public String PosOpn { get; set; }
    public String PosCardId { get; set; }
    public String PosPAN { get; set; }
    public String PosAcqid { get; set; }
    public String PosOpnV { get; set; }
    public String PosSTANV { get; set; }
    public String VoidDate { get; set; }
  }
  /// <summary>
  /// List row that can be duplicated through ICloneable.
  /// </summary>
  public class ElencoVoucher : EntityBase, ICloneable
  {
    public int ID { get; set; }
    public TipoVoucher TipoVoucher { get; set; }
    public TipoAccontoFinanziario TipoAccontoFinanziario { get; set; }
    public Int64 NumCard { get; set; }
    public String Descrizione { get; set; }
    public DateTime DataEmissione { get; set; }
    public decimal Residuo { get; set; }
    public decimal Importo { get; set; }
    public String TipoGiftCard { get; set; }
    public String Magazzino { get; set; }
    public String Cliente { get; set; }
    public String isDiscCard { get; set; }
    public DateTime DataScadenza { get; set; }
    public String SignatureCode { get; set; }
    public String SpendibileUnicaSoluzione { get; set; }
    /// <summary>
    /// Builds a new instance and copies each property declared in this class. All of them are value
    /// types or strings, so the copy shares no mutable state with the original. Anything held by
    /// EntityBase is left as the new instance's constructor set it, and a new property here needs
    /// its own line added.
    /// </summary>
    public Object Clone()
    {
      ElencoVoucher e = new ElencoVoucher();
      e.ID = this.ID;
      e.TipoVoucher = this.TipoVoucher;
      e.TipoAccontoFinanziario = this.TipoAccontoFinanziario;
      e.NumCard = this.NumCard;
      e.Descrizione = this.Descrizione;
      e.DataEmissione = this.DataEmissione;
      e.Residuo = this.Residuo;
      e.Importo = this.Importo;
      e.TipoGiftCard = this.TipoGiftCard;
      e.Magazzino = this.Magazzino;
      e.Cliente = this.Cliente;
      e.isDiscCard = this.isDiscCard;
      e.DataScadenza = this.DataScadenza;
      e.SignatureCode = this.SignatureCode;
      e.SpendibileUnicaSoluzione = this.SpendibileUnicaSoluzione;
      return e;
    }
  }
  /// <summary>
  /// Flat movement row; unlike Voucher_Mov, it carries the card number and no payment list.
  /// </summary>
  public class MovimentoVoucher : EntityBase
	{
    public int ID { get; set; }
    public Int64 NumCard { get; set; }
    public String Descrizione { get; set; }
    public DateTime Data { get; set; }
    public decimal Importo { get; set; }
    public String Note { get; set; }
    public String Magazzino { get; set; }
    public int Cassa { get; set; }
    public String CassCode { get; set; }
    public String CassName { get; set; }
    public String UID { get; set; }
  }
  /// <summary>
  /// Same shape as VoucherInfo, without ID, TipoVoucher and DataScadenza; Importo is again Double.
  /// </summary>
  public class GiftCardInfo
	{
    public int IdLocale { get; set; }
    public String Nome { get; set; }
    public String Cognome { get; set; }
    public Double Importo { get; set; }
    public String Barcode { get; set; }
    public String Note { get; set; }
  }
  /// <summary>
  /// Two mirrored sets of settings, one with the Out suffix and one with In, nine fields each;
  /// CardCodeIn is the only one with no Out counterpart. ListNum and Serie are Int16.
  /// </summary>
  public class IntercomanyObj : EntityBase
	{
    public String DBSapOut { get; set; }
    public String WhsCodeOut { get; set; }
    public Int16 ListNumOut { get; set; }
    public String VatCodeOut { get; set; }
    public String ObjTypeOut { get; set; }
    public Int16 SerieOut { get; set; }
    public String LayoutOut { get; set; }
    public String DivisaOut { get; set; }
    public String CausaleOut { get; set; }
    public String DBSapIn { get; set; }
    public String WhsCodeIn { get; set; }
    public Int16 ListNumIn { get; set; }
    public String VatCodeIn { get; set; }
    public String ObjTypeIn { get; set; }
    public Int16 SerieIn { get; set; }
    public String LayoutIn { get; set; }
    public String DivisaIn { get; set; }
    public String CausaleIn { get; set; }
    public String CardCodeIn { get; set; }
  }
  public class ItemGroup
  {
    public string ItmsGrpCod { get; set; }
    public string ItmsGrpNam { get; set; }
  }
  /// <summary>
  /// The constructor stores flags as the strings "N", sets Stato to "O", sets both listini to -1
  /// and gives an empty Magazzini list; the byte-array filters stay null.
  /// </summary>
  public class MultiordinePP : EntityBase
	{
    public MultiordinePP()
    {
      Codice = "";
      Descrizione = "";
      Data = DateTime.Now.Date;
      Utente = "";
      Stato = "O";
      GeneraOrdiniCli = "N";
      GeneraOrdiniForn = "N";
      GeneraOrdiniSeparati = "N";
      FiltroPuntiVendita = TipoScelta.Magazzino;
      ListinoCli = -1;
      ListinoForn = -1;
      Magazzini = new List<String>();
    }
    public int ID { get; set; }
    public String Codice { get; set; }
    public String Descrizione { get; set; }
    public String Utente { get; set; }
    public DateTime Data { get; set; }
    public String Stato { get; set; }
    public byte[] FiltroArticoli { get; set; }
    public TipoScelta FiltroPuntiVendita { get; set; }
    public byte[] PuntiVendita { get; set; }
    public List<String> Magazzini { get; set; }
    public String GeneraOrdiniCli { get; set; }
    public String GeneraOrdiniForn { get; set; }
    public String GeneraOrdiniSeparati { get; set; }
    public Int32 ListinoCli { get; set; }
    public Int32 ListinoForn { get; set; }
  }
  /// <summary>
  /// Working row keyed by IdPrepack rather than an ItemCode. TipoRiga defaults to "C", and tick is
  /// a long.
  /// </summary>
  public class MultiordinePPTMP : EntityBase
	{
    public MultiordinePPTMP()
    {
      WhsGroup = "";
      TipoRiga = "C";
      CodFornitore = "";
    }
    public int ID { get; set; }
    public String WhsGroup { get; set; }
    public Int32 IdPrepack { get; set; }
    public String TipoRiga { get; set; }
    public decimal Qta { get; set; }
    public decimal PriceVen { get; set; }
    public decimal PriceAcq { get; set; }
    public String CodFornitore { get; set; }
    public long tick { get; set; }
  }
  /// <summary>
  /// Same defaults as MultiordinePP plus GeneraOrdiniFornSuMagazzini = "N". MagazziniDiponibilita
  /// starts null, so a change to one constructor usually belongs in the other as well.
  /// </summary>
  public class Multiordine : EntityBase
	{
    public Multiordine()
    {
      Codice = "";
      Descrizione = "";
      Data = DateTime.Now.Date;
      Utente = "";
      Stato = "O";
      GeneraOrdiniCli = "N";
      GeneraOrdiniForn = "N";
      GeneraOrdiniSeparati = "N";
      FiltroPuntiVendita = TipoScelta.Magazzino;
      ListinoCli = -1;
      ListinoForn = -1;
      Magazzini = new List<String>();
      GeneraOrdiniFornSuMagazzini = "N";
    }
    public int ID { get; set; }
    public String Codice { get; set; }
    public String Descrizione { get; set; }
    public String Utente { get; set; }
    public DateTime Data { get; set; }
    public String Stato { get; set; }
    public byte[] FiltroArticoli { get; set; }
    public TipoScelta FiltroPuntiVendita { get; set; }
    public byte[] PuntiVendita { get; set; }
    public List<String> Magazzini { get; set; }
    public String GeneraOrdiniCli { get; set; }
    public String GeneraOrdiniForn { get; set; }
    public String GeneraOrdiniSeparati { get; set; }
    public Int32 ListinoCli { get; set; }
    public Int32 ListinoForn { get; set; }
    public String GeneraOrdiniFornSuMagazzini { get; set; }
    public byte[] MagazziniDiponibilita { get; set; }
  }
  /// <summary>
  /// Adds CodNum, which defaults to "", and QtaNum, which starts at 1 rather than 0, so an unset
  /// quantity multiplier leaves values unchanged.
  /// </summary>
  public class MultiordineTMP : EntityBase
	{
    public MultiordineTMP()
    {
      WhsGroup = "";
      ItemCode = "";
      TipoRiga = "C";
      CodFornitore = "";
      CodNum = "";
      QtaNum = 1;
    }
    public int ID { get; set; }
    public String WhsGroup { get; set; }
    public String ItemCode { get; set; }
    public String TipoRiga { get; set; }
    public decimal Qta { get; set; }
    public decimal PriceVen { get; set; }
    public decimal PriceAcq { get; set; }
    public String CodFornitore { get; set; }
    public int IndTag { get; set; }
    public String CodNum { get; set; }
    public decimal QtaNum { get; set; }
    public long tick { get; set; }
  }
  /// <summary>
  /// All three dates default to today's local date, InfoFornitori is empty and ConsideraListeEM is
  /// "N"; the other strings stay null.
  /// </summary>
  public class DatiOrdiniMultiordini : EntityBase
	{
    public DatiOrdiniMultiordini()
    {
      DataDoc = DateTime.Now.Date;
      DataConsegna = DateTime.Now.Date;
      DataDecorrenza = DateTime.Now.Date;
      InfoFornitori = new List<DatiFornitoriMultiordini>();
      ConsideraListeEM = "N";
    }
    public String Tipo { get; set; }
    public DateTime DataDoc { get; set; }
    public DateTime DataConsegna { get; set; }
    public DateTime DataDecorrenza { get; set; }
    public String Magazzino { get; set; }
    public String CampAcqusti { get; set; }
    public String Brand { get; set; }
    public String Causale { get; set; }
    public String DesCausale { get; set; }
    public String TipoFornitura { get; set; }
    public String Descrizione { get; set; }
    public String RifDocumento { get; set; }
    public String ConsideraListeEM { get; set; }
    public List<DatiFornitoriMultiordini> InfoFornitori { get; set; }
  }
  /// <summary>
  /// IsNew is a string flag, not a bool; DocentryOrdine starts at 0.
  /// </summary>
  public class DatiFornitoriMultiordini : EntityBase
	{
    public String CodFornitore { get; set; }
    public String IsNew { get; set; }
    public int DocentryOrdine { get; set; }
  }
  /// <summary>
  /// Does not derive from EntityBase. Its dates are non-nullable and start at DateTime.MinValue
  /// when not set.
  /// </summary>
  public class MultiordineTMPRefDocs
  {
    public String WhsGroup { get; set; }
    public String ItemCode { get; set; }
    public String TipoRiga { get; set; }
    public String BaseType { get; set; }
    public int BaseEntry { get; set; }
    public int BaseLine { get; set; }
    public DateTime DataIniConsegna { get; set; }
    public DateTime DataFinConsegna { get; set; }
  }
  /// <summary>
  /// Marked [Serializable] so serializers that require the attribute, such as binary formatters,
  /// accept it.
  /// </summary>
  [Serializable]
  public class ParamBuonoFidelity
  {
    public Int64 ID_LOCALE { get; set; }
    public String WhsCode { get; set; }
  }
  /// <summary>
  /// Price is a double, unlike the decimal prices used by the working rows above.
  /// </summary>
  public class PriceExtended
  {
    public string ItemCode { get; set; }
    public string ListName { get; set; }
    public int IndTag { get; set; }
    public double Price { get; set; }
    public string Currency { get; set; }
  }
  /// <summary>
  /// The constructor presets Codice, Descrizione, Data and Stato = "O", but not Utente, which stays
  /// null, unlike Multiordine where it is "".
  /// </summary>
  public class ProduzioneTerzistiObj : EntityBase
	{
    public ProduzioneTerzistiObj()
    {
      Codice = "";
      Descrizione = "";
      Data = DateTime.Now.Date;
      Stato = "O";
    }
    public int ID { get; set; }
    public String Codice { get; set; }
    public String Descrizione { get; set; }
    public String Utente { get; set; }
    public String Stato { get; set; }
    public DateTime Data { get; set; }
    public byte[] FiltroArticoli { get; set; }
    public byte[] ElencoDocumenti { get; set; }
    public String CampAcqusti { get; set; }
    public String Causale { get; set; }
    public String DesCausale { get; set; }
    public String TipoFornitura { get; set; }
  }
  /// <summary>
  /// The constructor sets the listed strings to "" and Fase to 0. Sequenza and ItemLavorazione are
  /// not set and stay null, and the decimal quantities start at 0.
  /// </summary>
  public class ProduzioneTMP : EntityBase
	{
    public ProduzioneTMP()
    {
      Variante = "";
      ItemCode = "";
      Referenza = "";
      Fornitore = "";
      Colore = "";
      CampaAcqu = "";
      Fase = 0;
      CodTagOpe = "";
    }
    public Int64 tick { get; set; }
    public String Fornitore { get; set; }
    public int Fase { get; set; }
    public String ItemCode { get; set; }
    public String Referenza { get; set; }
    public String Colore { get; set; }
    public String Variante { get; set; }
    public String CampaAcqu { get; set; }
    public decimal Fabbisogno { get; set; }
    public decimal InOrdine { get; set; }
    public decimal Giacenza { get; set; }
    public decimal DaAcquistare { get; set; }
    public decimal Price { get; set; }
    public int IndTag { get; set; }
    public String CodTagOpe { get; set; }
    public int Provenienza_ord { get; set; }
    public decimal Differenze { get; set; }
    public String Sequenza { get; set; }
    public String ItemLavorazione { get; set; }
  }
  /// <summary>
  /// [Serializable] request holding mostly public fields and two auto-properties. The constructor
  /// makes Filtro and ListaObj non-null; the DateTime fields start at MinValue, and the int fields
  /// at 0.
  /// </summary>
  [Serializable]
  public class RichiestaStampaEtichette
  {
    public Filtro Filtro;
    public DateTime Datada;
    public DateTime Dataa;
    public List<string> ListaObj;
    public long ticks;
    public int idlayout;
    public int Listino1;
    public int Listino2;
    public string MagazzinoSel;
    public int Serie;
    public int StampaEtichetteDa;
    public DateTime DocDate;
    public String Formato;
    public RichiestaStampaEtichette()
    {
      Filtro = new Filtro();
      ListaObj = new List<string>();
    }
    public string Referenza { get; set; }
    public string Itemcode { get; set; }
  }

  #endregion
}
