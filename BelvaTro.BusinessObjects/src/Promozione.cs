using System;
using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Promotion definition. Day flags, Attiva and AutoApplica are strings holding Y or N, not
    /// bools.
    /// </summary>
    public class Promozione : EntityBase
    {
        ///<summary>
        /// Identificativo  univoco (generato in automatico)
        /// </summary>
        public int ID { get; set; }

        ///<summary>
        /// Codice promozione
        /// </summary>
        public String Codice { get; set; }

        ///<summary>
        /// Descrizione promozione
        /// </summary>
        public String Descrizione { get; set; }

        ///<summary>
        /// Data di aggiornamento record
        /// </summary>
        public DateTime DataUpdate { get; set; }

        ///<summary>
        /// Data inizio validà promozione
        /// </summary>
        public DateTime DataIni { get; set; }


        ///<summary>
        /// Data fine di validà promozione
        /// </summary>
        
        public DateTime DataFin { get; set; }

        ///<summary>
        /// LUNEDI' valido
        /// </summary>
        
        public String Lunedi { get; set; }

        ///<summary>
        ///  MARTEDI' valido
        /// </summary>
        
        public String Martedi { get; set; }

        ///<summary>
        ///  MERCOLEDI' valido
        /// </summary>
        
        public String Mercoledi { get; set; }

        ///<summary>
        ///  GIOVEDI' valido
        /// </summary>
        
        public String Giovedi { get; set; }

        ///<summary>
        /// VENERDI' valido
        /// </summary>
        
        public String Venerdi { get; set; }

        ///<summary>
        /// SABATO valido
        /// </summary>
        
        public String Sabato { get; set; }

        ///<summary>
        /// DOMENICA valido
        /// </summary>
        
        public String Domenica { get; set; }

        ///<summary>
        /// Lista dei codici magazzino su cui validà la promozione (vuoto tutti)
        /// </summary>
        
        public List<String> WhsCodes { get; set; }

        ///<summary>
        /// Lista delle tipologie card (pressoche' obbligatorio) su cui validà la promozione
        /// </summary>
        
        public List<String> TipoCard { get; set; }

        ///<summary>
        /// Contiene il filtro per selezionare gli articoli
        /// </summary>
        
        public Filtro FiltroSel { get; set; }

        ///<summary>
        /// Contiene la lista di articoli selezionati dal filtro x la promo
        /// </summary>
        
        public List<String> ArticoliPromo { get; set; }

        ///<summary>
        /// Contiene il filtro che genera il buono
        /// </summary>
        
        public Filtro FiltroPremi { get; set; }

        ///<summary>
        /// Contiene la lista di articoli selezionati dal filtro che genera il buono
        /// </summary>
        
        public List<String> ArticoliPremio { get; set; }

        ///<summary>
        /// TipoPromo
        /// </summary>
        
        public String TipoPromo { get; set; }

        ///<summary>
        /// Abilita o meno la promozione sui POS
        /// </summary>
        
        public String Attiva { get; set; }

        ///<summary>
        /// Indica se la promo va applicata su richiesta (N) oppure in automatico (Y)
        /// </summary>
        
        public String AutoApplica { get; set; }

        ///<summary>
        /// Numero di articoli che devo selezionare x avere il premio
        /// </summary>
        
        public int NumArtSel { get; set; }

        ///<summary>
        /// Numero di articoli premio
        /// </summary>
        
        public int NumArtPremio { get; set; }

        ///<summary>
        /// Valore del premio. Es. percentuale o prezzo specificato dipende dal tipo di promozione 
        /// </summary>
        
        public decimal Premio { get; set; }

        ///<summary>
        /// Descrizione della selezione
        /// </summary>
        
        public String DescSelezione { get; set; }

        ///<summary>
        /// Descrizione del premio
        /// </summary>
        
        public String DescPremio { get; set; }

        /// <summary>
        /// Display text for TipoPromo; it is kept with no link to that code.
        /// </summary>
        public String DescrizioneTipoPromo { get; set; }

        ///<summary>
        /// Riferimento alla testata del doc dove e' stata applicata la promozione : Y Si, N No
        /// </summary>
        
        public String Raggiunta { get; set; }

        ///<summary>
        /// Riferimento alla posizione riga dove e' stata applicata la promozione : Y Si, N No
        /// </summary>
        
        public String Applicata { get; set; }

        ///<summary>
        /// Lista sconti riga. Lo stesso articolo puo' essere presente 2 volte
        /// </summary>
        
        public List<double> Discounts { get; set; }

        ///<summary>
        /// Lista prezzi netti riga. Se maggiore di zero forza il prezzo invece dello sconto
        /// </summary>
        
        public List<double> Prezzi { get; set; }

        ///<summary>
        /// Riporta la descrizione di cio' che e' stata fatta x la promo. Esempio per la combo B2G1 la descrizione comprende l'articolo scontato o regalato
        /// </summary>
        
        public String TestoScontrino { get; set; }


        ///<summary>
        /// Identifica la priorità di applicazione delle promozioni. La promo con valore minore viene calcolata prima
        /// </summary>        
        public int Priority { get; set; }

        ///<summary>
        /// Data da cui si può utilizzare il buono
        /// </summary>
        
        public DateTime DataUtilizzoDa { get; set; }

        ///<summary>
        /// Data a cui si può utilizzare il buono
        /// </summary>
        
        public DateTime DataUtilizzoA { get; set; }

        ///<summary>
        /// Prefisso barcode
        /// </summary>
        
        public String PrefissoBarcodeBuono { get; set; }

        ///<summary>
        /// Articolo sconto x il caricamento del buono
        /// </summary>
        
        public String ItemCodeUtilizzoBuono { get; set; }

        ///<summary>
        /// Indica se può essere applicato lo sconto della card oltre al buono / promozione
        /// </summary>
        public Boolean ApplicaScontoCard { get; set; }

        ///<summary>
        /// Valore minimo di vendita richiesto x emettere il buono. Utilizzato su promo di tipo 5
        /// </summary>
        
        public decimal ValMinimoScontrEmissione { get; set; }

        ///<summary>
        /// Valore minimo di vendita richiesto x utilizzare buono. Utilizzato per la promo di tipo 5
        /// </summary>
        
        public decimal ValMinimoScontrApplicazione { get; set; }

        ///<summary>
        /// Stabilisce se il value del buono puo' essere applicato su articoli promo. N Può valere su articoli in promo, Y No
        /// </summary>
        public Boolean ValidoSoloSuArtNonPromo { get; set; }

        ///<summary>
        /// Valore di sconto del buono. E' l'oggetto CREDITOR x promo tipo 8. 
        /// </summary>
        
        public decimal ValBuono { get; set; }
        
        /// <summary>
        /// Kept apart from Premio and ValBuono; which of them applies depends on TipoPromo.
        /// </summary>
        public decimal Sconto { get; set; }

        /// <summary>
        /// Lists and filters here have no defaults, so WhsCodes, TipoCard, FiltroSel, Discounts and
        /// Prezzi start as null.
        /// </summary>
        public TipoSceltaPromo TipoScelta { get; set; }
    }
}
