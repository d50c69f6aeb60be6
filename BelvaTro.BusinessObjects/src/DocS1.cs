/*
 * A document header and its lines, shaped for XmlSerializer: each scalar property is written as an
 * element of the same name, and the line list reaches the serializer as an array. The constructor
 * gives every header field a neutral value and adds one blank DocMisS1 line. That line's own
 * constructor also clears every field. Because strings start as "" rather than null, a freshly
 * built document writes every element, empty ones included, instead of leaving any out.
 */
using System;
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    [Serializable]
    public class DocS1
    {
        [System.Xml.Serialization.XmlElement("ID")]
        public int ID { get; set; }
        [System.Xml.Serialization.XmlElement("ObjType")]
        public int ObjType { get; set; }
        [System.Xml.Serialization.XmlElement("DocEntry")]
        public int DocEntry { get; set; }
        [System.Xml.Serialization.XmlElement("Brand")]
        public string Brand { get; set; }
        [System.Xml.Serialization.XmlElement("CampAcqu")]
        public string CampAcqu { get; set; }
        [System.Xml.Serialization.XmlElement("DataDec")]
        public DateTime DataDec { get; set; }
        [System.Xml.Serialization.XmlElement("MagFase")]
        public string MagFase { get; set; }
        [System.Xml.Serialization.XmlElement("Magaz")]
        public string Magaz { get; set; }
        [System.Xml.Serialization.XmlElement("Riscontro")]
        public int Riscontro { get; set; }
        [System.Xml.Serialization.XmlElement("CausaleCod")]
        public string CausaleCod { get; set; }
        [System.Xml.Serialization.XmlElement("CausaleDes")]
        public string CausaleDes { get; set; }

        [System.Xml.Serialization.XmlElement("IsVenditaDett")]
        public string IsVenditaDett { get; set; }

        /// <summary>
        /// Written to XML through RigheXml, under an element named Righe.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<DocMisS1> Righe { get; set; }

        /// <summary>
        /// XML form of Righe; the array is assigned whole on read, replacing the constructor's list.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Righe")]
        public DocMisS1[] RigheXml
        {
            // ToArray makes a new array on each read, so replacing a slot in the returned array
            // leaves Righe unchanged. The DocMisS1 objects inside are the same instances, though,
            // so editing one of them edits the line held in Righe.
            get { return Righe == null ? null : Righe.ToArray(); }
            // The incoming array is copied into a new list, so later changes to that array do not
            // reach Righe. A null array sets Righe to null, and the getter then returns null as
            // well.
            set { Righe = value == null ? null : new List<DocMisS1>(value); }
        }

        public DocS1()
        {
            ID = 0;
            ObjType = 0;
            DocEntry = 0;
            Brand = "";
            CampAcqu = "";
            // DataDec starts at 1900-01-01, not at DateTime's default of 0001-01-01. Code that
            // reads a new header sees that 1900 date for an unset value.
            DataDec = new DateTime(1900, 1, 1);
            MagFase = "";
            Magaz = "";
            Riscontro = 0;
            CausaleCod = "";
            CausaleDes = "";
            // IsVenditaDett is a text flag, not a bool, and new headers start at "N".
            IsVenditaDett = "N";

            // A new document always starts with one empty line. Reading XML back replaces this
            // list with the saved lines through RigheXml.
            Righe = new List<DocMisS1>();
            Righe.Add(new DocMisS1());

        }
    }

    /// <summary>
    /// Holds the same line fields as DocMis except BaseEntry and BaseTagLine, each with an
    /// XmlElement name equal to its property name.
    /// </summary>
    [Serializable]
    public class DocMisS1
    {
        [System.Xml.Serialization.XmlElement("ID")]
        public int ID { get; set; }
        [System.Xml.Serialization.XmlElement("ObjType")]
        public int ObjType { get; set; }
        [System.Xml.Serialization.XmlElement("BaseType")]
        public int BaseType { get; set; }
        [System.Xml.Serialization.XmlElement("DocEntry")]
        public int DocEntry { get; set; }
        [System.Xml.Serialization.XmlElement("LineNum")]
        public int LineNum { get; set; }
        [System.Xml.Serialization.XmlElement("TagLineNum")]
        public int TagLineNum { get; set; }
        [System.Xml.Serialization.XmlElement("INDTAG")]
        public int INDTAG { get; set; }
        [System.Xml.Serialization.XmlElement("ItemCode")]
        public string ItemCode { get; set; }
        [System.Xml.Serialization.XmlElement("Quantity")]
        public decimal Quantity { get; set; }
        [System.Xml.Serialization.XmlElement("OpenQty")]
        public decimal OpenQty { get; set; }
        [System.Xml.Serialization.XmlElement("Price")]
        public decimal Price { get; set; }
        [System.Xml.Serialization.XmlElement("CODTAG")]
        public string CODTAG { get; set; }
        [System.Xml.Serialization.XmlElement("Sconto")]
        public decimal Sconto { get; set; }
        [System.Xml.Serialization.XmlElement("PriceVnd")]
        public decimal PriceVnd { get; set; }
        [System.Xml.Serialization.XmlElement("Note_temp")]
        public string Note_temp { get; set; }
        [System.Xml.Serialization.XmlElement("CodNum")]
        public string CodNum { get; set; }
        [System.Xml.Serialization.XmlElement("QtaNum")]
        public decimal QtaNum { get; set; }
        /// <summary>
        /// Every string is set to "" and every number to 0, so no property of a new line is null.
        /// </summary>
        public DocMisS1()
        {
            ID = 0;
            ObjType = 0;
            BaseType = 0;
            DocEntry = 0;
            LineNum = 0;
            TagLineNum = 0;
            INDTAG = 0;
            ItemCode = "";
            Quantity = 0;
            OpenQty = 0;
            Price = 0;
            CODTAG = "";
            Sconto = 0;
            PriceVnd = 0;
            Note_temp = "";
            CodNum = "";
            QtaNum = 0;
        }
    }

}
