/*
 * Defines the filter of a restock request as an XML-serializable class. Its elements are named
 * after the properties, and it holds nested Filtro objects and a list of priority entries.
 * priority pairs the string magaz with the int priory and clones itself by copying both fields.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    [Serializable]
    public class RiassortimentoFiltro
    {
        /// <summary>
        /// The dates are strings, so their format is whatever the caller writes, and nothing here
        /// parses them.
        /// </summary>
        [XmlElement("DataDa")]
        public string DataDa { get; set; }

        [XmlElement("DataA")]
        public string DataA { get; set; }

        [XmlElement("MagazzinoPrelievo")]
        public string MagazzinoPrelievo { get; set; }

        [XmlElement("chkGiacenzaListeEM")]
        public string chkGiacenzaListeEM { get; set; }

        [XmlElement("GestioneBox")]
        public string GestioneBox { get; set; }

        [XmlElement("FiltroArticoli")]
        public Filtro FiltroArticoli { get; set; }

        [XmlElement("ElencoPDV")]
        public Filtro ElencoPDV { get; set; }

        /// <summary>
        /// XmlArray with no name wraps the items in a PriorityPDV element and writes each one as a
        /// priority element, named after the type. The list is not created here, so it is null
        /// until assigned.
        /// </summary>
        [XmlArray]
        public List<priority> PriorityPDV { get; set; }

        [XmlElement("FiltroMagTrasf")]
        public Filtro FiltroMagTrasf { get; set; }

        [XmlElement("DescrizioneLista")]
        public string DescrizioneLista { get; set; }

        [XmlElement("CampAcqu")]
        public string CampAcqu { get; set; }

        /// <summary>
        /// A decimal value type, so XmlSerializer always writes it, as 0 when unset.
        /// </summary>
        [XmlElement("IncrementoQta")]
        public Decimal IncrementoQta { get; set; }

        [XmlElement("Brand")]
        public string Brand { get; set; }

        [XmlElement("RifDoc")]
        public string RifDoc { get; set; }

        [XmlElement("CausaleCod")]
        public string CausaleCod { get; set; }

        [XmlElement("CausaleDes")]
        public string CausaleDes { get; set; }

        [XmlElement("TipoFornitura")]
        public string TipoFornitura { get; set; }

        [XmlElement("chkGiacenza")]
        public string chkGiacenza { get; set; }
    }

    [Serializable]
    public class priority : ICloneable
    {
        /// <summary>
        /// These are public fields rather than properties, and XmlSerializer still writes them
        /// under the given element names.
        /// </summary>
        [XmlElement("priory")]
        public int priory;
        [XmlElement("magaz")]
        public string magaz;
        #region ICloneable Membri di

        /// <summary>
        /// Builds a new instance with both fields copied. Strings are immutable, so sharing magaz
        /// is enough for an independent copy.
        /// </summary>
        public object Clone()
        {
            priority local = new priority();
            local.magaz = magaz;
            local.priory = priory;
            return local;
        }
        #endregion
    }
}
