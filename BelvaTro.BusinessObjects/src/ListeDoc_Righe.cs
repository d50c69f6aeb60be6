/*
 * Holds one document row with its Taglie list of DocMis_Liste entries as plain settable properties
 * on top of EntityBase. The constructor gives most strings an empty value, several integers -1 and
 * both dates the current day, and creates the empty Taglie list that Clone later fills. Clone
 * builds a new row through that constructor, copies each property declared here and rebuilds every
 * Taglie entry as a new object, so reassigning or adding entries on the copy leaves the source row
 * untouched.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Clone comes from ICloneable and returns object, so callers cast the result back to
    /// ListeDoc_Righe.
    /// </summary>
    public class ListeDoc_Righe : EntityBase, ICloneable
    {
        /// <summary>
        /// TargetType, BaseType, BaseDocNum, BaseEntry and SlpCode start at -1, while BaseLine,
        /// TrgetEntry, DocEntry and LineNum stay 0, so a 0 in those four does not tell a new row
        /// from a filled one. FreeTxt and Text get no value and start null.
        /// </summary>
        public ListeDoc_Righe()
        {
            TargetType = -1;
            BaseType = -1;
            BaseDocNum = -1;
            BaseEntry = -1;
            BaseRef = "";
            LogInstanc = 0;
            PickStatus = "N";
            LineStatus = "O";
            ItemCode = "";
            Dscription = "";
            // ShipDate and DocDate take DateTime.Now.Date, the local date at midnight, each from
            // its own read of the clock.
            ShipDate = DateTime.Now.Date;
            Currency = "EUR";
            Rate = 1;
            DiscPrcnt = 0;
            SlpCode = -1;
            WhsCode = "";
            DocDate = DateTime.Now.Date;
            VatGroup = "";
            VatPrcnt = 0;
            UpdInvntry = "";
            ObjType = "";
            unitMsr = "";
            U_REFERENZA = "";
            U_CAMPACQU = "";
            U_COLORE = "";
            U_VARIANTE = "";
            COGSCentroDiCosto = "";
            CentroDiCosto = "";
            Progetto = "";

            Taglie = new List<DocMis_Liste>();
        }

        public int DocEntry { get; set; }

        public int LineNum { get; set; }

        public int TargetType { get; set; }

        public int TrgetEntry { get; set; }

        public string BaseRef { get; set; }

        public int BaseType { get; set; }

        public int BaseEntry { get; set; }

        public int BaseLine { get; set; }

        public string LineStatus { get; set; }

        public string ItemCode { get; set; }

        public string Dscription { get; set; }

        public decimal Quantity { get; set; }

        public DateTime ShipDate { get; set; }

        public decimal OpenQty { get; set; }

        public decimal Price { get; set; }

        public string Currency { get; set; }

        public decimal Rate { get; set; }

        public decimal DiscPrcnt { get; set; }

        public decimal LineTotal { get; set; }

        public string WhsCode { get; set; }

        /// <summary>
        /// SlpCode is an int here but a short on ListeDoc, so moving a row value to the header
        /// needs an explicit cast, and values above 32767 do not fit.
        /// </summary>
        public int SlpCode { get; set; }

        public decimal Commission { get; set; }

        public decimal PriceBefDi { get; set; }

        public DateTime DocDate { get; set; }

        public decimal VatPrcnt { get; set; }

        public string VatGroup { get; set; }

        public decimal PriceAfVAT { get; set; }

        public string UpdInvntry { get; set; }

        public int BaseDocNum { get; set; }

        public decimal VatSum { get; set; }

        public string ObjType { get; set; }

        public short LogInstanc { get; set; }

        public int VisOrder { get; set; }

        public decimal INMPrice { get; set; }

        public string PickStatus { get; set; }

        public decimal PickOty { get; set; }

        public int PickIdNo { get; set; }

        public string unitMsr { get; set; }

        public decimal NumPerMsr { get; set; }

        public string U_REFERENZA { get; set; }

        public string U_COLORE { get; set; }

        public string U_VARIANTE { get; set; }

        public string U_CAMPACQU { get; set; }

        public decimal U_SCRIG1 { get; set; }

        public decimal U_SCRIG2 { get; set; }

        public decimal U_SCRIG3 { get; set; }

        public decimal U_SCRIG4 { get; set; }

        public decimal U_SCRIG5 { get; set; }

        public decimal U_SCRIG6 { get; set; }

        public short U_rifcliente { get; set; }

        public string Progetto { get; set; }

        public string CentroDiCosto { get; set; }

        public string COGSCentroDiCosto { get; set; }

        public string FreeTxt { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Taglie has a public setter; a null Taglie makes Clone throw NullReferenceException when
        /// it reads Taglie.Count.
        /// </summary>
        public List<DocMis_Liste> Taglie { get; set; }

        #region ICloneable Members

        /// <summary>
        /// Only this row is copied, so the copy keeps the source's DocEntry, LineNum and base
        /// references. String properties share references with the source, and since strings are
        /// immutable, setting one on either row does not show in the other.
        /// </summary>
        public object Clone()
        {
            ListeDoc_Righe r = new ListeDoc_Righe();
            r.BaseDocNum = BaseDocNum; r.BaseEntry = BaseEntry; r.BaseLine = BaseLine; r.BaseRef = BaseRef; r.BaseType = BaseType;
            r.Commission = Commission; r.Currency = Currency; r.DiscPrcnt = DiscPrcnt; r.DocDate = DocDate; r.DocEntry = DocEntry;
            r.Dscription = Dscription; r.INMPrice = INMPrice; r.ItemCode = ItemCode; r.LineNum = LineNum; r.LineStatus = LineStatus;
            r.LineTotal = LineTotal; r.LogInstanc = LogInstanc; r.NumPerMsr = NumPerMsr; r.ObjType = ObjType; r.OpenQty = OpenQty;
            r.PickIdNo = PickIdNo; r.PickOty = PickOty; r.PickStatus = PickStatus; r.Price = Price; r.PriceAfVAT = PriceAfVAT;
            r.PriceBefDi = PriceBefDi; r.Quantity = Quantity; r.Rate = Rate; r.ShipDate = ShipDate; r.SlpCode = SlpCode;
            r.TargetType = TargetType; r.TrgetEntry = TrgetEntry; r.U_CAMPACQU = U_CAMPACQU; r.U_COLORE = U_COLORE; r.U_REFERENZA = U_REFERENZA;
            r.U_rifcliente = U_rifcliente; r.U_SCRIG1 = U_SCRIG1; r.U_SCRIG2 = U_SCRIG2; r.U_SCRIG3 = U_SCRIG3; r.U_SCRIG4 = U_SCRIG4;
            r.U_SCRIG5 = U_SCRIG5; r.U_SCRIG6 = U_SCRIG6; r.U_VARIANTE = U_VARIANTE; r.unitMsr = unitMsr; r.UpdInvntry = UpdInvntry;
            r.VatGroup = VatGroup; r.VatPrcnt = VatPrcnt; r.VatSum = VatSum; r.VisOrder = VisOrder; r.WhsCode = WhsCode;

            r.Progetto = Progetto; r.CentroDiCosto = CentroDiCosto; r.COGSCentroDiCosto = COGSCentroDiCosto; r.FreeTxt = FreeTxt;
            r.Text = Text;

            // An empty Taglie gives a copy with an empty list. Each entry is rebuilt field by
            // field rather than shared, and a null entry throws when its fields are read.
            for (var i = 0; i < Taglie.Count; i++)
            {
                DocMis_Liste t = this.Taglie[i];
                DocMis_Liste t1 = new DocMis_Liste();
                t1.BaseType = t.BaseType; t1.BaseTagLine = t.BaseTagLine; t1.CausReso = t.CausReso; t1.CodNum = t.CodNum; t1.CODTAG = t.CODTAG;
                t1.DocEntry = t.DocEntry; t1.ID = t.ID; t1.INDTAG = t.INDTAG; t1.IsDraft = t.IsDraft; t1.ItemCode = t.ItemCode;
                t1.LineNum = t.LineNum; t1.Note_temp = t.Note_temp; t1.ObjType = t.ObjType; t1.OpenQty = t.OpenQty; t1.Price = t.Price;
                t1.PriceVnd = t.PriceVnd; t1.QtaNum = t.QtaNum; t1.QtaNumRiscontrata = t.QtaNumRiscontrata; t1.QtaRiscontrata = t.QtaRiscontrata;
                t1.Quantity = t.Quantity; t1.Sconto = t.Sconto; t1.TagLineNum = t.TagLineNum;

                // Entries are appended in source order into the list the constructor created, so
                // an index in the copy matches the same position in the source.
                r.Taglie.Add(t1);
            }

            return r;
        }

        #endregion
    }
}
