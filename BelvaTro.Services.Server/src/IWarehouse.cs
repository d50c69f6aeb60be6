using System;
using System.ServiceModel;
using BelvaTro.Services.Beans;
using BelvaTro.Server.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio principale
    /// </summary>
    [ServiceContract]
    public interface IWarehouse
    {
        /// <summary>
        /// Takes no arguments, so the answer can only depend on server-side state.
        /// </summary>
        [OperationContract]
        bool CheckSAPCompany();

        /// <summary>
        /// Returns opaque bytes; client and server must share the serialized type.
        /// </summary>
        [OperationContract]
        byte[] GetFornitori();

        /// <summary>
        /// This and GetAllDocDaRiscontrare differ only in name, as neither takes a filter.
        /// </summary>
        [OperationContract]
        byte[] GetDocDaRiscontrare();

        /// <summary>
        /// Takes no filter, so its scope is decided only on the server.
        /// </summary>
        [OperationContract]
        byte[] GetAllDocDaRiscontrare();


        /// <summary>
        /// Unlike the two operations above, this one takes serialized filter data.
        /// </summary>
        [OperationContract]
        byte[] GetAllDocRiscontrati(byte[] dati);

        /// <summary>
        /// ObjType is passed as a string, so an unknown value is not caught by the contract.
        /// </summary>
        [OperationContract]
        byte[] GetAllOrdDaRiscontrare(string ObjType);

        /// <summary>
        /// ObjType is passed as a string, as in GetAllOrdDaRiscontrare.
        /// </summary>
        [OperationContract]
        byte[] GetAllOrdB2C(string ObjType);

        /// <summary>
        /// ObjType is passed as a string, as in GetAllOrdDaRiscontrare.
        /// </summary>
        [OperationContract]
        byte[] GetAllResiB2C(string ObjType);


        /// <summary>
        /// The CV variant of GetDocDaRiscontrare, with the same argument-free shape.
        /// </summary>
        [OperationContract]
        byte[] GetDocDaRiscontrareCV();

        /// <summary>
        /// The CV variant of GetAllDocDaRiscontrare, with the same argument-free shape.
        /// </summary>
        [OperationContract]
        byte[] GetAllDocDaRiscontrareCV();

        /// <summary>
        /// Only a bool reports the outcome, so a false result gives no reason.
        /// </summary>
        [OperationContract]
        bool EliminaRiscontro(int DocEntry);

        /// <summary>
        /// Estrae rispettivamente nell'ordine i seguenti oggetti
        /// 0)L'elenco degli articoli presenti in ddt (Listiano=Articolo) per l'elenco dei documenti selezionati
        /// 1)L'elenco degli articoli delle commesse da cliente (Commesse x Articolo) x IT NO TAGLIE (Listino=Commessa/Cliente)
        /// 2)L'elenco degli articoli delle commesse da cliente (Commesse x Ordine) x IT TAGLIE (Listino=Commessa/Cliente)
        /// 3)L'elenco degli articoli delle commesse da cliente (Commesse x Articolo) x IT NO TAGLIE (Listino=Commessa da riassortimento)
        /// 4)L'elenco degli articoli delle commesse da cliente (Commesse x Ordine) x IT TAGLIE (Listino=Commessa da riassortimento)
        /// 5)L'elenco degli articoli di ordini eseguiti da resi (Listino.A_SALES_INFO.ARTICOLO)
        /// 6)L'elenco delle commesse da cliente corrispondenti ad ogni voce articolo 1 (Listino.C_SALES_INFO) (si estrae assieme alla voce 1)
        /// 7)L'elenco delle commesse da cliente corrispondenti ad ogni voce articolo 2 (Listino.C_SALES_INFO) (si estrae assieme alla voce 2)
        /// 8)L'elenco delle commesse da cliente corrispondenti ad ogni voce articolo 3 (Listino.C_SALES_INFO) (si estrae assieme alla voce 3)
        /// 9)L'elenco delle commesse da cliente corrispondenti ad ogni voce articolo 4 (Listino.C_SALES_INFO) (si estrae assieme alla voce 4)
        /// 10)L'elenco dati degli elementi (Listino.A_SALES_INFO.ARTICOLO) artref di resi
        /// </summary>
        /// <param name="dati">Elenco DocEntry documenti da 0)</param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetDettaglioDocDaRiscontrare(byte[] dati);

        /// <summary>
        /// Variant of GetDettaglioDocDaRiscontrare whose input bytes also carry the object type.
        /// </summary>
        [OperationContract]
        byte[] GetDettaglioDocDaRiscontrareWithObjType(byte[] dati);

        /// <summary>
        /// Same serialized input shape as the other WithObjType details.
        /// </summary>
        [OperationContract]
        byte[] GetDettaglioOrdDaRiscontrareWithObjType(byte[] dati);

        /// <summary>
        /// Same serialized input shape as the other WithObjType details.
        /// </summary>
        [OperationContract]
        byte[] GetDettaglioOrdB2CDaRiscontrareWithObjType(byte[] dati);

        /// <summary>
        /// The CV variant of GetDettaglioDocDaRiscontrare.
        /// </summary>
        [OperationContract]
        byte[] GetDettaglioDocDaRiscontrareCV(byte[] dati);

        /// <summary>
        /// The CV variant combined with the object type in the input.
        /// </summary>
        [OperationContract]
        byte[] GetDettaglioDocDaRiscontrareCVWithObjType(byte[] dati);


        /// <summary>
        /// Estrae dati pagamenti integrati per accont carta fedeltà 
        /// </summary>
        /// <param name="cardcods">Elenco BP (può anche essere null)</param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetDTPagamentiAperti(string[] cardcods, DateTime datefrom);

        /// <summary>
        /// Ritorna tutti gli ordini di trasferimento (in attesa + in lavorazione) - DocumentoServizio o OrdineService
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        byte[] GetOrdiniTrasferimento(bool approvati);


        /// <summary>
        /// Dato un DocEntry di un ordine di trasferimento, estrae il dettaglio (DocumentoServizio, ArticoloQtaSerial)
        /// </summary>
        /// <param name="docEntry"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetDettaglioOrdiniTrasferimento(int docEntry);

        /// <summary>
        /// Input and output are opaque bytes; the filter type is not declared in the contract.
        /// </summary>
        [OperationContract]
        byte[] GetElencoDocBackOffice(byte[] dati);

        /// <summary>
        /// Input and output are opaque bytes, like the other IRetail order operations.
        /// </summary>
        [OperationContract]
        byte[] GetElencoOrdiniIRetail(byte[] dati);

        /// <summary>
        /// Input and output are opaque bytes, like the other IRetail order operations.
        /// </summary>
        [OperationContract]
        byte[] GetRigheOrdiniIRetail(byte[] dati);

        /// <summary>
        /// Input and output are opaque bytes, like the other IRetail order operations.
        /// </summary>
        [OperationContract]
        byte[] GetPropOrdiniIRetail(byte[] dati);

        /// <summary>
        /// Only a bool reports whether the order was closed.
        /// </summary>
        [OperationContract]
        bool ChiudiOrdineIRetail(byte[] dati);

        /// <summary>
        /// Ritorna i clienti card con capienza maggiore di zero, con la possibilità di passare le opzioni
        /// 0 = scaduti (fidelity)
        /// 1 = solo loyalty
        /// 2 = tutti
        /// </summary>
        /// <param name="whsCode"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetClientiCard(string whsCode, string[] options);

        /// <summary>
        /// Takes no arguments, so the list depends only on server data.
        /// </summary>
        [OperationContract]
        byte[] GetMagazziniReso();

        /// <summary>
        /// Scrive un trasferimento di magazzino (dati è serializzazione di DocumentoServizio)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        DocServiceResult WriteStockTransfer(byte[] dati);


        /// <summary>
        /// Returns a bool, so the caller cannot tell "not found" from a check that failed without a
        /// fault.
        /// </summary>
        [OperationContract]
        bool CheckTransfRecordExists(byte[] dati);


        /// <summary>
        /// Returns DocServiceResult, like the other document writes.
        /// </summary>
        [OperationContract]
        DocServiceResult WriteMovIntercompany(byte[] dati);


        /// <summary>
        /// Scrive un riscontro (dati è serializzazione di DocumentoServizio)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        BoolServiceResult WriteRiscontro(byte[] dati);

        /// <summary>
        /// The WithObjType variant of WriteRiscontro; it keeps the BoolServiceResult return.
        /// </summary>
        [OperationContract]
        BoolServiceResult WriteRiscontroWithObjType(byte[] dati);

        /// <summary>
        /// This order variant returns DocServiceResult, unlike WriteRiscontro, which returns
        /// BoolServiceResult.
        /// </summary>
        [OperationContract]
        DocServiceResult WriteRiscontroOrdWithObjType(byte[] dati);

        /// <summary>
        /// Returns only a bool, unlike the other writes, which return result objects.
        /// </summary>
        [OperationContract]
        bool WritePackingList(byte[] dati);
        /// <summary>
        /// The key is the document entry together with ObjType, so the same docentry with a
        /// different ObjType is a different document.
        /// </summary>
        [OperationContract]
        byte[] GetPackingList(int docentry, string ObjType);

        /// <summary>
        /// Uses the same docentry and ObjType key as GetPackingList.
        /// </summary>
        [OperationContract]
        int GetNextPackNum(int docentry, string ObjType);

        /// <summary>
        /// packnum picks one pack under the docentry and ObjType key.
        /// </summary>
        [OperationContract]
        bool EliminaPack(int docentry, string ObjType, int packnum);

        /// <summary>
        /// Acts on every pack under the docentry and ObjType key, unlike EliminaPack.
        /// </summary>
        [OperationContract]
        bool EliminaPacks(int docentry, string ObjType);


        /// <summary>
        /// The B2C counterpart of WriteRiscontroOrdWithObjType.
        /// </summary>
        [OperationContract]
        DocServiceResult WriteRiscontroOrdB2CWithObjType(byte[] dati);


        /// <summary>
        /// The CV counterpart of WriteRiscontro.
        /// </summary>
        [OperationContract]
        BoolServiceResult WriteRiscontroCV(byte[] dati);

        /// <summary>
        /// The CV counterpart of WriteRiscontroWithObjType.
        /// </summary>
        [OperationContract]
        BoolServiceResult WriteRiscontroCVWithObjType(byte[] dati);

        /// <summary>
        /// Returns DocServiceResult, like WriteStockTransfer.
        /// </summary>
        [OperationContract]
        DocServiceResult WriteStockTransferDaOrdine(byte[] dati);

        /// <summary>
        /// Scrive un trasferimento di riso a fornitori
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        DocServiceResult WriteTrasferimentoResoAFornitore(byte[] dati);

        /// <summary>
        /// Scrive un trasferimento di riso da fornitori
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        DocServiceResult WriteTrasferimentoResoDaFornitore(byte[] dati);

        /// <summary>
        /// Scrive una reso a fornitore (quindi scarico purologico)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        DocServiceResult WriteResoFornitore(byte[] dati);

        /// <summary>
        /// Scrive una reso a fornitore (quindi scarico purologico) compreso terzi se il magazzino non è fra uno dei due
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        DocServiceResult WriteResoFornitoreDaRiparazione(byte[] dati);
        /// <summary>
        /// Scrive un carico per riparazione
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        DocServiceResult WriteCaricoGenericoPerRiparazione(byte[] dati);

        /// <summary>
        /// Scrive un scarico per riparazione
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        DocServiceResult WriteUscitaGenericaPerRiparazione(byte[] dati);

        /// <summary>
        /// Returns DocServiceResult, like the other document writes.
        /// </summary>
        [OperationContract]
        DocServiceResult WriteUscitaGenerica(byte[] dati);
        /// <summary>
        /// Returns DocServiceResult, like the other document writes.
        /// </summary>
        [OperationContract]
        DocServiceResult WriteCaricoGenerico(byte[] dati);

        /// <summary>
        /// The document type is carried inside the serialized bytes, not in the signature.
        /// </summary>
        [OperationContract]
        DocServiceResult WriteSAPDocument(byte[] dati);

        /// <summary>
        /// Returns IntServiceResult rather than DocServiceResult.
        /// </summary>
        [OperationContract]
        IntServiceResult WriteSAPInPayment(byte[] dati);

        /// <summary>
        /// Returns IntServiceResult, as WriteSAPInPayment does.
        /// </summary>
        [OperationContract]
        IntServiceResult WriteR1MoneyMovement(byte[] dati);

        /// <summary>
        /// Estrae una lista di magazzini possibili per destinazione (dati= ServizioWarehouseDestinazione)
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        byte[] GetListWhsDestinazione();


        /// <summary>
        /// Takes no arguments, so the result depends only on server data.
        /// </summary>
        [OperationContract]
        byte[] GetListWhsStessaPIVA();

        /// <summary>
        /// Estrae un magazzino di destinazione (dati= ServizioWarehouseDestinazione)
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetWhsDestinazione(string userCode);

        /// <summary>
        /// Takes no arguments, unlike GetWhsDestinazione, which takes a user code.
        /// </summary>
        [OperationContract]
        byte[] GetWhsDestinazioneIntercompany();


        /// <summary>
        /// Estrae i magazzini utilizzabili dall'utente userCode
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        byte[] GetListAvailableWhs(string userCode);


        /// <summary>
        /// Estrae i magazzini utilizzabili dall'utente userCode
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        byte[] GetListGiacWhs(string userCode);

        /// <summary>
        /// Estrae la lista di tutti i magazzini con logostica
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        byte[] GetListWhs();

        /// <summary>
        /// The blank line between the attribute and the method is allowed; the attribute still
        /// applies to this method.
        /// </summary>
        [OperationContract]

        byte[] GetListMerceDaConsegnareDaProforma(string cardCode);


        /// <summary>
        /// Estrae una lista di WMS_TABLEINVMERCERICHIESTA
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        byte[] GetListMerceRichiesta();


        /// <summary>
        /// Estrae la lista righe degli ordini di acquista beneficiando del flag wms
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        byte[] GetListRigheOrdiniFornitore(string codiceFornitore);

        /// <summary>
        /// Untyped object parameters and result; every runtime type must be known to the
        /// serializer.
        /// </summary>
        [OperationContract]
        object  GetMerceInviataAFornitore(object[] parametri);
        /// <summary>
        /// Untyped object parameters and result, as in GetMerceInviataAFornitore.
        /// </summary>
        [OperationContract]
        object GetMerceTerzi(object[] parametri);

        /// <summary>
        /// Untyped object parameters and result; the known-type limits of the serializer apply.
        /// </summary>
        [OperationContract]
        object CustomMethod1(object[] parametri);
        /// <summary>
        /// Same untyped shape as CustomMethod1.
        /// </summary>
        [OperationContract]
        object CustomMethod2(object[] parametri);
        /// <summary>
        /// Same untyped shape as CustomMethod1.
        /// </summary>
        [OperationContract]
        object CustomMethod3(object[] parametri);
        /// <summary>
        /// Same untyped shape as CustomMethod1.
        /// </summary>
        [OperationContract]
        object CustomMethod4(object[] parametri);

        /// <summary>
        /// Estrae la lista delle causali di reso + interne
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        byte[] GetCausali();

        /// <summary>
        /// Estrae la lista delle causali di trasferimento per un certo magazzino di destinazione (dati è un intero con websale di magazzino di destinazione)
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        byte[] GetCausaliTrasferimento(string magazzinoDestinazione);


        /// <summary>
        /// Richiede un articolo per Commessa Automatica
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        BoolServiceResult RichiediArticolo(string itemCode, int indTag, decimal qta, string userCode, string whsCodeRichiesta);


        /// <summary>
        /// Ritorna dove si trova la merce di deposito, sotto 
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string GetMagazzinoDeposito();


        /// <summary>
        /// Both arguments are free strings and the result is a plain string, so the contract checks
        /// no values.
        /// </summary>
        [OperationContract]
        string GetToBeCreBackOffice(string whscode, string doctype);


        /// <summary>
        /// Takes no arguments, so the result depends only on server data.
        /// </summary>
        [OperationContract]
        byte[] GetGestioneInventario();

        /// <summary>
        /// Returns BoolServiceResult, while WriteTestataInventario returns IntServiceResult.
        /// </summary>
        [OperationContract]
        BoolServiceResult WriteInventario(byte[] dati);
        /// <summary>
        /// ticks is a long, so the caller can pass a DateTime.Ticks value exactly.
        /// </summary>
        [OperationContract]
        byte[] GetRep_INVENTARIO(long ticks);

        /// <summary>
        /// Returns IntServiceResult rather than the BoolServiceResult of WriteInventario.
        /// </summary>
        [OperationContract]
        IntServiceResult WriteTestataInventario(byte[] dati);

        /// <summary>
        /// dataInv is passed as a string, so client and server must agree on the date format.
        /// </summary>
        [OperationContract]
        long creaReportDifferenze(int idinv, string listino, string dataInv);
    }
}
