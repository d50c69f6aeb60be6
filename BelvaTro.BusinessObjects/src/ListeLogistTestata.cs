using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    public class ListeLogistTestata : BelvaTro.Common.Business.EntityBase
    {
        /// <summary>
        /// The constructor sets every string to an empty string and every date to today, so a new
        /// list can be bound or saved without null checks.
        /// </summary>
        public ListeLogistTestata()
        {
            Codice = "";
            Descrizione = "";
            // DateTime.Today gives midnight of the local date, so the time part is always zero.
            // DataMod, TaxDate, DocDueDate and DocDate start the same way.
            DataCreazione = System.DateTime.Today;
            Operatore = "";
            CardCodeC = "";
            CardNameC = "";
            CardCodeF = "";
            CardNameF = "";
            Tipo = "";
            OperPrevista = "";
            WhsCode = "";
            Note = "";
            DataMod = System.DateTime.Today;
            OperatoreMod = "";
            // A new list starts open ("O"). The documented values are O, C and G.
            Stato = "O";
            CampAcqu = "";
            Brand = "";
            OrdCli = "";
            OrdForn = "";
            ConsCli = "";
            ConsForn = "";
            ResoCli = "";
            ResoForn = "";
            GenericList = "";
            EvadiOrd = "";
            OperSospesa = "";
            TrasfStock = "";
            AggGiacenza = "";
            TaxDate = System.DateTime.Today;
            DocDueDate = System.DateTime.Today;
            DocDate = System.DateTime.Today;

            // The three child collections are created here so that callers can add to them
            // straight away. A setter can still replace them, with null too.
            Righe = new List<ListeLogistRighe>();
            Clienti = new List<ListeLogistClienti>();
            Magazzini = new List<ListeLogistMagazzini>();
        }

        public int ID { get; set; }
        /// <summary>
        /// Codice Lista Logistica
        /// </summary>
        public string Codice { get; set; }
        /// <summary>
        /// Descrizione Lista Logistica
        /// </summary>
        public string Descrizione { get; set; }
        /// <summary>
        /// Data creazione Lista Logistica
        /// </summary>
        public System.DateTime DataCreazione { get; set; }
        /// <summary>
        /// Nome dell'operatore che ha creato la lista
        /// </summary>
        public string Operatore { get; set; }
        /// <summary>
        /// Codice Cliente se é associata alla lista
        /// </summary>
        public string CardCodeC { get; set; }
        /// <summary>
        /// Ragione sociale del cliente se é associata alla lista
        /// </summary>
        public string CardNameC { get; set; }
        /// <summary>
        /// Codice Fornitore se é associato alla lista
        /// </summary>
        public string CardCodeF { get; set; }
        /// <summary>
        /// Ragione sociale del fornitore se é associato alla lista
        /// </summary>
        public string CardNameF { get; set; }
        /// <summary>
        /// Tipologia Lista Logistica, utile a definire il numeratore per i documenti associati B2B
        /// </summary>
        public string Tipo { get; set; }
        /// <summary>
        /// Tipo operazione prevista per B2B
        /// </summary>
        public string OperPrevista { get; set; }
        /// <summary>
        /// Codice magazzino da qui parte la merce
        /// </summary>
        public string WhsCode { get; set; }
        /// <summary>
        /// Campo note su cui é possibile scrivere delle note da associare a un documento B2B
        /// </summary>
        public string Note { get; set; }
        /// <summary>
        /// Data di modifica della lista logistica
        /// </summary>
        public System.DateTime DataMod { get; set; }
        /// <summary>
        /// Nome dell'operatore che ha effettuato l'ultima modifica alla lista
        /// </summary>
        public string OperatoreMod { get; set; }
        /// <summary>
        /// Stato della Lista Logistica può assumere i valori: O = OPEN, C = CHIUSA, G = Generica
        /// </summary>
        public string Stato { get; set; }
        /// <summary>
        /// Codice causale da associare al documento B2B
        /// </summary>
        public string CampAcqu { get; set; }
        /// <summary>
        /// Codice da associare ad un importatore
        /// </summary>
        public string Brand { get; set; }
        /// <summary>
        /// Riferimento ordine cliente sul documento B2B
        /// </summary>
        public string OrdCli { get; set; }
        /// <summary>
        /// Riferimento consegna cliente sul documento B2B
        /// </summary>
        public string ConsCli { get; set; }
        /// <summary>
        /// Riferimento reso cliente
        /// </summary>
        public string ResoCli { get; set; }
        /// <summary>
        /// Riferimento ordine fornitore sul documento
        /// </summary>
        public string OrdForn { get; set; }
        /// <summary>
        /// Riferimento consegna fornitore sul documento 
        /// </summary>
        public string ConsForn { get; set; }
        /// <summary>
        /// Riferimento reso fornitore sul documento
        /// </summary>
        public string ResoForn { get; set; }
        /// <summary>
        /// Lista Generica
        /// </summary>
        public string GenericList { get; set; }
        /// <summary>
        /// Evasione Ordine
        /// </summary>
        public string EvadiOrd { get; set; }
        /// <summary>
        /// Operazioni sospese di magazzino
        /// </summary>
        public string OperSospesa { get; set; }
        /// <summary>
        /// Trasferimento stock
        /// </summary>
        public string TrasfStock { get; set; }
        /// <summary>
        /// Consente di far aggiornare la giacenza da parte del cliente SMAdmin
        /// </summary>
        public string AggGiacenza { get; set; }
        /// <summary>
        /// Data Registrazione del documento
        /// </summary>
        public System.DateTime DocDate { get; set; }
        /// <summary>
        /// Data Giacenza del documento
        /// </summary>
        public System.DateTime TaxDate { get; set; }
        /// <summary>
        /// Data Scadenza del documento
        /// </summary>
        public System.DateTime DocDueDate { get; set; }
        /// <summary>
        /// Rows of this list. Each row points back to its header through
        /// ListeLogistRighe.ID_Testata.
        /// </summary>
        public List<ListeLogistRighe> Righe { get; set; }
        public List<ListeLogistClienti> Clienti { get; set; }
        public List<ListeLogistMagazzini> Magazzini { get; set; }
    }
}
