using System;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Document line; BaseType, BaseEntry and BaseTagLine point to the source document line.
    /// </summary>
    [Serializable]
    public class DocMis : Common.Business.EntityBase
    {
        public int ID { get; set; }
        public int ObjType { get; set; }
        public int BaseType { get; set; }
        public int BaseTagLine { get; set; }
        public int BaseEntry { get; set; }
        public int DocEntry { get; set; }
        public int LineNum { get; set; }
        public int TagLineNum { get; set; }
        public int INDTAG { get; set; }
        public string ItemCode { get; set; }
        public decimal Quantity { get; set; }
        public decimal OpenQty { get; set; }
        public decimal Price { get; set; }
        public string CODTAG { get; set; }
        public decimal Sconto { get; set; }
        public decimal PriceVnd { get; set; }
        public string Note_temp { get; set; }
        public string CodNum { get; set; }
        public decimal QtaNum { get; set; }

    }


    /// <summary>
    /// Adds return reason, draft flag and checked quantities for list views.
    /// </summary>
    public class DocMis_Liste : DocMis, ICloneable
    {
        public string CausReso { get; set; }
        /// <summary>
        /// Imposta se si tratta di uno scontrino di vendita o sola stampa commessa cliente
        /// </summary>
        public string IsDraft { get; set; }
        /// <summary>
        /// Indica la quantità di pezzi riscontrati per la riga in considerazione
        /// </summary>
        public decimal QtaNumRiscontrata { get; set; }
        /// <summary>
        /// Indica la quantità di carichi riscontrata per la riga
        /// </summary>
        public decimal QtaRiscontrata { get; set; }

        /// <summary>
        /// Copies each property into a new instance; any property added later must be listed here
        /// too.
        /// </summary>
        public object Clone()
        {
            // Price, discount and quantity fields are value types, so the copy shares no mutable
            // state.
            DocMis_Liste ml = new DocMis_Liste();
            // BaseEntry is copied along with BaseType and BaseTagLine, so a clone keeps its source line.
            ml.BaseType = BaseType;
            ml.BaseEntry = BaseEntry;
            ml.BaseTagLine = BaseTagLine;
            ml.CausReso = CausReso;
            ml.CodNum = CodNum;
            ml.CODTAG = CODTAG;
            ml.DocEntry= DocEntry;
            ml.ID = ID;
            ml.INDTAG = INDTAG;
            ml.IsDraft = IsDraft;
            ml.ItemCode= ItemCode;
            ml.LineNum = LineNum;
            ml.Note_temp = Note_temp;
            ml.ObjType = ObjType;
            ml.OpenQty = OpenQty;
            ml.Price = Price;
            ml.PriceVnd = PriceVnd;
            ml.QtaNum = QtaNum;
            ml.QtaNumRiscontrata = QtaNumRiscontrata;
            ml.QtaRiscontrata = QtaRiscontrata;
            ml.Quantity = Quantity;
            ml.Sconto = Sconto;
            ml.TagLineNum = TagLineNum;
            return ml;
        }
    }

}
