/*
 * Filter criteria: twenty-five string lists (including Cara1 to Cara16), a DocEntry list of ints
 * and a few scalars. The constructor gives every list an empty instance, so a new filter can be
 * read without null checks. Equals compares two filters field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelvaTro.BusinessObjects
{
    [Serializable]
    public class Filtro
    {
        #region Proprietà

        /// <summary>
        /// Members start at 1, so default(TipoFiltro), which is 0, matches no named member. The
        /// constructor sets FiltroStandard explicitly so a new filter never holds that unnamed
        /// value.
        /// </summary>
        public enum TipoFiltro
        {
            FiltroStandard = 1,
            FiltroPerArticoli = 2,
            Popolocalita = 3,
            ClienteModello = 4
        };
        public TipoFiltro Tipo;

        public List<string> CampagneAcq;
        public List<string> GruppiArt;
        public List<string> TavolozzaColori;
        public List<string> Marchi;
        public List<string> Cara1;
        public List<string> Cara2;
        public List<string> Cara3;
        public List<string> Cara4;
        public List<string> Cara5;
        public List<string> Cara6;
        public List<string> Cara7;
        public List<string> Cara8;
        public List<string> Cara9;
        public List<string> Cara10;
        public List<string> Cara11;
        public List<string> Cara12;
        public List<string> Cara13;
        public List<string> Cara14;
        public List<string> Cara15;
        public List<string> Cara16;
        public string Basici;
        public List<string> Magazzini;
        public List<string> Articoli;
        public List<string> BusinessPartners;
        public List<int> DocEntry;
        public string ObjType;
        public int Listino;
        public string Referenza;
        #endregion

        #region Costruttori
        public Filtro()
        {
            // Two freshly built filters are equal under Equals, since every list starts empty and
            // the scalars share these defaults.
            Tipo = TipoFiltro.FiltroStandard;
            CampagneAcq = new List<string>();
            TavolozzaColori = new List<string>();
            GruppiArt = new List<string>();
            Marchi = new List<string>();
            Magazzini = new List<string>();
            Cara1 = new List<string>();
            Cara2 = new List<string>();
            Cara3 = new List<string>();
            Cara4 = new List<string>();
            Cara5 = new List<string>();
            Cara6 = new List<string>();
            Cara7 = new List<string>();
            Cara8 = new List<string>();
            Cara9 = new List<string>();
            Cara10 = new List<string>();
            Cara11 = new List<string>();
            Cara12 = new List<string>();
            Cara13 = new List<string>();
            Cara14 = new List<string>();
            Cara15 = new List<string>();
            Cara16 = new List<string>();
            // Basici, ObjType and Listino start at non-empty defaults ("T", "22", -1). These
            // values take part in Equals, so changing a default changes which filters compare
            // equal.
            Basici = "T";
            Articoli = new List<string>();
            BusinessPartners = new List<string>();
            DocEntry = new List<int>();
            ObjType = "22";
            Listino = -1;
            Referenza = "";
        }
        #endregion

        #region Metodi

        /// <summary>
        /// Lists compare element by element in order: Marchi ["A","B"] against ["B","A"] is unequal
        /// even though they hold the same codes. The &amp;&amp; chain stops at the first
        /// difference. A null list on the other filter throws ArgumentNullException from
        /// SequenceEqual.
        /// </summary>
        public override bool Equals(object obj)
        {
            Filtro f = obj as Filtro;
            // Requires the exact same runtime type, so a subclass instance never equals a plain
            // Filtro. Because this check is applied from either side, the result stays symmetric.
            if (f == null || !this.GetType().Equals(obj.GetType()))
                return false;

            // Referenza is compared as well. GetHashCode
            // is not overridden here, so equal filters may hash apart in a dictionary. A null list
            // or Basici on this instance throws.
            return (Articoli.SequenceEqual(f.Articoli) &&
           Basici.Equals(f.Basici) &&
           BusinessPartners.SequenceEqual(f.BusinessPartners) &&
           CampagneAcq.SequenceEqual(f.CampagneAcq) &&
           Cara1.SequenceEqual(f.Cara1) &&
           Cara2.SequenceEqual(f.Cara2) &&
           Cara3.SequenceEqual(f.Cara3) &&
           Cara4.SequenceEqual(f.Cara4) &&
           Cara5.SequenceEqual(f.Cara5) &&
           Cara6.SequenceEqual(f.Cara6) &&
           Cara7.SequenceEqual(f.Cara7) &&
           Cara8.SequenceEqual(f.Cara8) &&
           Cara9.SequenceEqual(f.Cara9) &&
           Cara10.SequenceEqual(f.Cara10) &&
           Cara11.SequenceEqual(f.Cara11) &&
           Cara12.SequenceEqual(f.Cara12) &&
           Cara13.SequenceEqual(f.Cara13) &&
           Cara14.SequenceEqual(f.Cara14) &&
           Cara15.SequenceEqual(f.Cara15) &&
           Cara16.SequenceEqual(f.Cara16) &&
           DocEntry.SequenceEqual(f.DocEntry) &&
           GruppiArt.SequenceEqual(f.GruppiArt) &&
           Magazzini.SequenceEqual(f.Magazzini) &&
           Marchi.SequenceEqual(f.Marchi) &&
           ObjType.Equals(f.ObjType) &&
           Tipo.Equals(f.Tipo) &&
           Listino.Equals(f.Listino) &&
           string.Equals(Referenza, f.Referenza) &&
           TavolozzaColori.SequenceEqual(f.TavolozzaColori));
        }

        #endregion
    }
}
