/*
 * Extends Articolo with web and customs text, DESC_CARA01 to DESC_CARA16 descriptions that match
 * the inherited Cara01 to Cara16 codes, physical dimensions with unit strings, and a list of
 * PriceExtended. Three inherited members are hidden with new and get their own storage.
 */
using System;
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    public class ArticoloExtended : Articolo
    {
        public string WEB { get; set; }
        public string VatGourpSa { get; set; }
        public string VatGroupPu { get; set; }
        /// <summary>
        /// These new properties have the same types as the base members but store values
        /// separately: after ext.FirmCode = 5, ((Articolo)ext).FirmCode is still 0.
        /// </summary>
        public new string CardCode { get; set; }
        public new short FirmCode { get; set; }
        public new short ItmsGrpCod { get; set; }
        public string BuyUnitMsr { get; set; }
        public string SalUnitMsr { get; set; }
        public string Stato { get; set; }
        public string Nomenclatura { get; set; }
        public string Composizione { get; set; }
        public string TagIndossata { get; set; }
        public string AltzModella { get; set; }
        public string SpecificheWeb { get; set; }
        public string Dettagli { get; set; }
        public string DESC_CARA01 { get; set; }
        public string DESC_CARA02 { get; set; }
        public string DESC_CARA03 { get; set; }
        public string DESC_CARA04 { get; set; }
        public string DESC_CARA05 { get; set; }
        public string DESC_CARA06 { get; set; }
        public string DESC_CARA07 { get; set; }
        public string DESC_CARA08 { get; set; }
        public string DESC_CARA09 { get; set; }
        public string DESC_CARA10 { get; set; }
        public string DESC_CARA11 { get; set; }
        public string DESC_CARA12 { get; set; }
        public string DESC_CARA13 { get; set; }
        public string DESC_CARA14 { get; set; }
        public string DESC_CARA15 { get; set; }
        public string DESC_CARA16 { get; set; }
        public string Trattato { get; set; }
        public DateTime DataWrite { get; set; }
        public DateTime DataRead { get; set; }
        public string Articolo { get; set; }
        public string TipoArt { get; set; }
        public short GruppoDoganale { get; set; }
        /// <summary>
        /// Lunghezza, Larghezza, Altezza and Peso are decimals, each with its own unit string in
        /// the matching UM property.
        /// </summary>
        public decimal Lunghezza { get; set; }
        public decimal Larghezza { get; set; }
        public decimal Altezza { get; set; }
        public decimal Peso { get; set; }
        public string UMLunghezza { get; set; }
        public string UMLarghezza { get; set; }
        public string UMAltezza { get; set; }
        public string UMPeso { get; set; }
        /// <summary>
        /// Prices has no initialiser, so it is null until assigned.
        /// </summary>
        public IList<PriceExtended> Prices { get; set; }
        public string UOM { get; set; }
        /// <summary>
        /// Volume is a double and VolumeUM an int, unlike the decimal measures and string units
        /// above.
        /// </summary>
        public double Volume { get; set; }
        public int VolumeUM { get; set; }
        public string Fornitore { get; set; }
        public string Treat { get; set; }
    }
}
