/*
 * A mutable article record derived from EntityBase that holds codes, sixteen string slots from
 * Cara01 to Cara16, cost figures, six Sconto values, a currency with its rate, dates and an Iva
 * object. It has no constructor, so strings and Iva start as null, DateTime fields start at
 * DateTime.MinValue and decimals start at zero, and code that reads a fresh instance must allow
 * for all of these.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class Articolo:EntityBase
    {
        public int ID { get; set; }
        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        /// <summary>
        /// ArticoloExtended hides ItmsGrpCod, FirmCode and CardCode with its own new properties, so
        /// a value set through an ArticoloExtended reference is not seen when the same object is
        /// read as an Articolo.
        /// </summary>
        public short ItmsGrpCod { get; set; }
        public string CardCode { get; set; }
        public short FirmCode { get; set; }
        public string Referenza { get; set; }
        public string Colore { get; set; }
        public string Variante { get; set; }
        public string CampAcqu { get; set; }
        public string Basico { get; set; }
        public string AutoUpdt { get; set; }
        public string CodTagOpe { get; set; }
        public string Ref_Forn { get; set; }
        public string Col_Forn { get; set; }
        public string Ricerca { get; set; }
        public DateTime DataInCons { get; set; }
        public string Cara01 { get; set; }
        public string Cara02 { get; set; }
        public string Cara03 { get; set; }
        public string Cara04 { get; set; }
        public string Cara05 { get; set; }
        public string Cara06 { get; set; }
        public string Cara07 { get; set; }
        public string Cara08 { get; set; }
        public string Cara09 { get; set; }
        public string Cara10 { get; set; }
        public string Cara11 { get; set; }
        public string Cara12 { get; set; }
        public string Cara13 { get; set; }
        public string Cara14 { get; set; }
        public string Cara15 { get; set; }
        public string Cara16 { get; set; }
        /// <summary>
        /// The cost fields from CostoFOB to Ricarico are independent decimals, and nothing here
        /// derives CostoBase from the others.
        /// </summary>
        public decimal CostoFOB { get; set; }
        public decimal NoloFOB { get; set; }
        public decimal DazioFOB { get; set; }
        public decimal LavInterne { get; set; }
        public decimal CostoBase { get; set; }
        public decimal Ricarico { get; set; }
        public string Trasporto { get; set; }
        public DateTime Data_Cons { get; set; }
        public DateTime Data_Decorr { get; set; }
        /// <summary>
        /// Iva is a reference with no default, so it stays null until a caller assigns it.
        /// </summary>
        public Iva Iva { get; set; }
        public decimal Sconto1 { get; set; }
        public decimal Sconto2 { get; set; }
        public decimal Sconto3 { get; set; }
        public decimal Sconto4 { get; set; }
        public decimal Sconto5 { get; set; }
        public decimal Sconto6 { get; set; }
        public string Divisa { get; set; }
        public decimal RateChange { get; set; }
        public string CodeReport { get; set; }
        public int ID_Colore { get; set; }
        public string Flash { get; set; }
        public string ClienteModello { get; set; }
        /// <summary>
        /// Articol0 is a different property from the Articolo string that ArticoloExtended adds, so
        /// the two must not be confused when mapping.
        /// </summary>
        public string Articol0 { get; set; }
        public string VarianteArticolo { get; set; }
        public string CartellaColore { get; set; }
        public string VarianteCapo { get; set; }
        public string Lavaggio { get; set; }
        public string DropCapo { get; set; }
        public string Statura { get; set; }
        public string Collezione { get; set; }
        /// <summary>
        /// Servizio is a bool and is false on a new instance.
        /// </summary>
        public bool Servizio { get; set; }
        public string Des_Var { get; set; }
    }
}
