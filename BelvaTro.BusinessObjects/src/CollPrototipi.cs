/*
 * Describes a prototype: a header with codes and attributes plus seven child lists of small
 * EntityBase classes, each of which carries an int IDProt. The constructor sets sentinel and text
 * defaults and creates every list empty. Nothing here sets a child's IDProt, so any link between a
 * child and the header ID must be kept by the code that fills these lists.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class CollPrototipi : EntityBase
    {
        public CollPrototipi()
        {
            // ID starts at -1 instead of 0, so a test for the default 0 will not recognise a fresh
            // instance.
            this.ID = -1;
            this.Codice = "";
            this.Descrizione = "";
            // Brand, GruppoArt and Collezione also start at -1 rather than their type default of
            // 0.
            this.Brand = -1;
            this.GruppoArt = -1;
            this.Materiale = "";
            this.CampAcqu = "";
            this.Collezione = -1;
            this.TagOpe = "";
            // MisuraBase starts at 1, not 0.
            this.MisuraBase = 1;
            this.UM = "";
            this.Modellista = "";
            this.FornPrototp = "";
            // Stato and TipoLavorazione hold the text "1", not a number, so comparisons must use
            // strings.
            this.Stato = "1";
            this.TipoLavorazione = "1";
            this.Referenza = "";

            // Creating all seven lists here lets callers Add without a null check, but the public
            // setters can still replace any list with null.
            this.DescTecnica = new List<DescTecnica>();
            this.Iter = new List<Iter>();
            this.Varianti = new List<Varianti>();
            this.Caratteristiche = new List<Caratteristiche>();
            this.Distinta = new List<Distinta>();
            this.Misure = new List<Misure>();
            this.Composizioni = new List<Composizioni>();
            
        }
        public int          ID                  { get; set; }
        public string       Codice              { get; set; }
        public string       Descrizione         { get; set; }
        public short        Brand               { get; set; }
        public short        GruppoArt           { get; set; }
        public String       Materiale           { get; set; }
        public String       CampAcqu            { get; set; }
        public int          Collezione          { get; set; }
        public string       TagOpe              { get; set; }
        public int          MisuraBase          { get; set; }
        public string       UM                  { get; set; }
        public string       Modellista          { get; set; }
        public string       FornPrototp         { get; set; }
        public string       Stato               { get; set; }
        public string       Referenza           { get; set; }
        public string       TipoLavorazione     { get; set; }
        /// <summary>
        /// Each list property has the same name as its element type, for example DescTecnica holds
        /// List&lt;DescTecnica&gt;.
        /// </summary>
        public List<DescTecnica>       DescTecnica         { get; set; }
        public List<Iter>       Iter                { get; set; }
        public List<Varianti>       Varianti            { get; set; }
        public List<Caratteristiche>       Caratteristiche     { get; set; }
        public List<Distinta>       Distinta            { get; set; }
        public List<Misure>       Misure              { get; set; }
        public List<Composizioni>       Composizioni        { get; set; }
    }
    /// <summary>
    /// A technical description line with its IDProt, a CodiceDT and a Descrizione.
    /// </summary>
    public class DescTecnica : EntityBase
    {
        public      int       IDProt                  { get; set; }
        public      string    CodiceDT                { get; set; }
        public      string    Descrizione             { get; set; }

    }
    /// <summary>
    /// A step with a text Fatto flag and an Email. DeadLine is a non-nullable DateTime, so it reads
    /// as DateTime.MinValue when never set.
    /// </summary>
    public class Iter : EntityBase
    {
        public      int        IDProt                 { get; set; }
        public      string     CodiceIter                  { get; set; }
        public      string     Descrizione            { get; set; }
        public      string     Fatto                   { get; set; }
        public      string     Email                  { get; set; }
        public      DateTime   DeadLine                { get; set; }
    }
    /// <summary>
    /// A measurement entry with IDProt, CodiceMisura and Descrizione.
    /// </summary>
    public class Misure : EntityBase
    {
        public      int          IDProt                 { get; set; }
        public      string       CodiceMisura                 { get; set; }
        public      string       Descrizione            { get; set; }
    }
    /// <summary>
    /// Holds up to four Fibra and Perc pairs. Nothing here checks that the percentages fall in a
    /// range or add up to 100, so values such as 60 and 50 are accepted.
    /// </summary>
    public class Composizioni : EntityBase
    {
        public int      IDProt                  { get; set; }
        public string   CodiceComposizione      { get; set; }
        public string    Descrizione            { get; set; }
        public string    Fibra1                 { get; set; }
        public decimal    Perc1                  { get; set; }
        public string    Fibra2                 { get; set; }
        public decimal    Perc2                  { get; set; }
        public string    Fibra3                 { get; set; }
        public decimal    Perc3                  { get; set; }
        public string    Fibra4                 { get; set; }
        public decimal    Perc4                  { get; set; }

       
    }
    /// <summary>
    /// A colour and variant pair with a text Approvato flag.
    /// </summary>
    public class Varianti : EntityBase
    {
        public int      IDProt                  { get; set; }
        public string   Colore                  { get; set; }
        public string   Variante                { get; set; }
        public string   Approvato               { get; set; }
    }
    /// <summary>
    /// Has a different shape from the singular Caratteristica class: it holds Codice, CodCara and
    /// nameCara rather than Code, Name and NumCara.
    /// </summary>
    public class Caratteristiche : EntityBase
    {
        public int      IDProt                  { get; set; }
        public string   Codice                  { get; set; }
        public string   CodCara                 { get; set; }
        public string   nameCara                { get; set; }
    }
    /// <summary>
    /// A component row whose qta, CostoUnitario and Costo are independent: qta 2.5 with
    /// CostoUnitario 4 leaves Costo at 0 unless a caller sets it to 10.
    /// </summary>
    public class Distinta : EntityBase
    {
        public int      IDProt                  { get; set; }
        public string   Colore                  { get; set; }
        public string   Variante                { get; set; }
        public string   TipoCompon              { get; set; }
        public string   CompProvv               { get; set; }
        public string   ColoreProvv             { get; set; }
        public string   UM                      { get; set; }
        public decimal  qta                     { get; set; }
        public decimal  CostoUnitario           { get; set; }
        public decimal  Costo                   { get; set; }
        /// <summary>
        /// Ref, Col, Var and Camp are kept separately from CompProvv and ColoreProvv and from
        /// ItemCode, and nothing here keeps them consistent.
        /// </summary>
        public string   Ref                     { get; set; }
        public string   Col                     { get; set; }
        public string   Var                     { get; set; }
        public string   Camp                    { get; set; }
        public string   ItemCode                { get; set; }
        
    }

}
