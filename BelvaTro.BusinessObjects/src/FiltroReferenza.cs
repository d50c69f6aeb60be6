/*
 * A flat record of string properties describing one item reference. There is no constructor and
 * there are no defaults, so every property reads as null until assigned, and code that joins or
 * compares them must allow for null. Referenza is documented as a combination of several codes,
 * while parts such as Colore, Statura and Brand also exist as separate properties. Nothing in this
 * class keeps them consistent with each other.
 */
namespace BelvaTro.BusinessObjects
{
    public class FiltroReferenza : Common.Business.EntityBase
    {
        public string ItemCode { get; set; }
        /// <summary>
        /// Dentro ci mettiamo il CodiceM+Marchio+Stagione+Modello+sku+colore+Statura
        /// </summary>
        public string Referenza { get; set; }
        public string Variante { get; set; }
        public string Colore { get; set; }
        /// <summary>
        /// Va a leggere la descrizione colore
        /// </summary>
        public string DesColore { get; set; }

        public string CampAcqu { get; set; }
        public string GruppoArticolo { get; set; }
        public string Fornitore { get; set; }
        public string Descrizione { get; set; }
        public string Brand { get; set; }
        public string Ref_Forn { get; set; }
        public string Flash { get; set; }
        public string ClienteModello { get; set; }
        public string Articolo { get; set; }
        public string VarianteArticolo { get; set; }
        public string CartellaColore { get; set; }
        public string VarianteCapo { get; set; }
        public string Lavaggio { get; set; }
        public string DropCapo { get; set; }
        public string Statura { get; set; }
        public string Collezione { get; set; }
    }
}
