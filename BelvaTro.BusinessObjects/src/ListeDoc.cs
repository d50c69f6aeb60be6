/*
 * Holds one document header with its Righe rows, each row carrying a Taglie list of DocMis_Liste
 * entries, all as plain settable properties on top of EntityBase. The constructor gives most
 * strings an empty value, many flags "N" or "Y", several integers -1 and the date fields the
 * current day, so a new header differs from an all-default object in many places. Clone builds a
 * fresh header through that constructor and assigns the header properties one at a time. It then
 * walks Righe and each row's Taglie to build new row and entry objects, so adding, removing or
 * reassigning rows and entries on the copy leaves the source untouched.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Clone comes from ICloneable and returns object, so callers cast the result back to ListeDoc.
    /// </summary>
    public class ListeDoc : EntityBase, ICloneable
    {
        /// <summary>
        /// Properties not set below keep the language default. Tipo, OperPrevista, EvadiOrd,
        /// GenericList, CentroDiCosto and Progetto are null, while numbers such as DocEntry,
        /// DocNum, the FC and SC totals, PaidSum, TotalQty and TotalOpenQty are 0, so code reading
        /// a new header must expect those values.
        /// </summary>
        public ListeDoc()
        {
            // These codes are plain strings with no check on the letter, so any string, including
            // null, can be set later, and == comparisons against them are exact and
            // case-sensitive.
            DocType = "I";
            CANCELED = "N";
            Printed = "N";
            DocStatus = "O";
            // DocEntryCreato starts at -1, as do TargetEntry, TargetType, U_DOCBASE, Box and
            // GroupNum below, so a new header holds -1 in these rather than the 0 an unset int or
            // short would have.
            DocEntryCreato = -1;
            ObjTypeCreato = "";
            ObjType = "";
            // DocDate, DocDueDate and TaxDate take DateTime.Now.Date, the local date with the time
            // cut to midnight; a header built at 14:35 holds that day at 00:00 in all three.
            DocDate = DateTime.Now.Date;
            DocDueDate = DateTime.Now.Date;
            CardCode = "";
            CardName = "";
            Address = "";
            NumAtCard = "";
            // DocCur starts as "EUR" with DocRate 1, the same as the row constructor's Currency
            // and Rate defaults; nothing in these classes keeps header and rows in step once
            // either is changed.
            DocCur = "EUR";
            DocRate = 1;
            Ref1 = "";
            Ref2 = "";
            Comments = "";
            JrnlMemo = "";
            Confirmed = "Y";
            // UpdateDate and CreateDate keep the time of day, and each DateTime.Now is read on its
            // own, so CreateDate, read second, can be a few ticks later than UpdateDate.
            UpdateDate = DateTime.Now;
            CreateDate = DateTime.Now;
            TaxDate = DateTime.Now.Date;
            Address2 = "";
            PeyMethod = "";
            PIndicator = "";
            ManualNum = "";
            VatPercent = 0;
            VatSum = 0;
            DiscPrcnt = 0;
            DiscSum = 0;
            DocTotal = 0;

            // Righe starts as a new empty list; Clone relies on this when it adds the copied rows
            // straight to the new header's Righe without creating a list.
            Righe = new List<ListeDoc_Righe>();
            DalMagaz = "";
            Brand = "";
            CampAcqu = "";
            // DataDec starts at a fixed early date written in the code rather than
            // DateTime.MinValue, so a check for an unset DataDec must compare against that same
            // value.
            DataDec = new DateTime(1900, 01, 01);
            Magaz = "";
            CausaleCod = "";
            CausaleDes = "";
            // OrdCli through TrasfStock and OperSospesa start as "N", while AggGiacenza, like
            // Confirmed, starts as "Y".
            OrdCli = "N";
            ConsCli = "N";
            ResoCli = "N";
            OrdForn = "N";
            ConsForn = "N";
            ResoForn = "N";
            TrasfStock = "N";
            AggGiacenza = "Y";
            OperSospesa = "N";
            TargetEntry = -1;
            TargetType = -1;
            U_DOCBASE = -1;
            Box = -1;
            // ShipToCode is a string, so its start value is the text "-1"; a check written against
            // the integer -1 used for TargetEntry or Box does not apply to it.
            ShipToCode = "-1";
            StreetS = "";
            StateS = "";
            CityS = "";
            StreetNoS = "";
            CountryS = "";
            CountyS = "";
            ZipCodeS = "";
            StreetB = "";
            StateB = "";
            CityB = "";
            StreetNoB = "";
            CountryB = "";
            CountyB = "";
            ZipCodeB = "";
            Reserve = "N";

            // Decimal transport values start at 0 and text ones empty, so none of the U_PELBEVO_
            // properties is null on a new header.
            U_PELBEVO_NATURAIMBAL = "";
            U_PELBEVO_PESO = 0;
            U_PELBEVO_PESONETTO = 0;
            U_PELBEVO_COLLI = 0;
            U_PELBEVO_NOTE_MERCE = "";
            U_PELBEVO_PORTO = "";
            U_PELBEVO_CURATRASP = "";
            U_PELBEVO_VETTORE = "";
            U_PELBEVO_AUTORIZ = "";
            U_PELBEVO_IMP_ASSICUR = 0;
            ItemTrasporto = "";
            CostoBase = 0;
            CostoFinale = 0;
            GroupNum = -1;
            PeyMethod = "";
            Provenienza = "";
            U_OrderCode = "";
            U_StatoWeb = "";
            Header = "";
            Footer = "";
            VatGroup = "";
            TipoFornitura = "";
            Assicurare = "N";
            NonSpedibile = "N";
            // UpdSpedibileDate and U_WMS_DTA take the full current date and time, each from its
            // own DateTime.Now read, while U_WMS_TIM is set on its own to 0.
            UpdSpedibileDate = DateTime.Now;
            // The WMS flags start as "N" and the WMS text fields empty, so IsWMS and every U_WMS_
            // string is non-null on a new header.
            IsWMS = "N";
            U_WMS_SND = "N";
            U_WMS_MSG = "";
            U_WMS_DTA = DateTime.Now;
            U_WMS_TIM = 0;
            U_WMS_ENB = "N";
            U_WMS_STS = "";
            U_WMS_SIG = "";
        }

        #region Implementation
        /// <summary>
        /// DocEntry and DocNum stay 0 on a new header; Clone copies both, so a clone carries its
        /// source's identifiers until a caller changes them.
        /// </summary>
        public int DocEntry { get; set; }

        public int DocNum { get; set; }

        public string DocType { get; set; }

        public string CANCELED { get; set; }

        public string Printed { get; set; }

        public string DocStatus { get; set; }

        public string ObjType { get; set; }

        public int DocEntryCreato { get; set; }

        public string ObjTypeCreato { get; set; }

        public DateTime DocDate { get; set; }

        public DateTime DocDueDate { get; set; }

        public string CardCode { get; set; }

        public string CardName { get; set; }

        public string Address { get; set; }

        public string NumAtCard { get; set; }

        public decimal VatPercent { get; set; }

        public decimal VatSum { get; set; }

        public decimal VatSumFC { get; set; }

        public decimal DiscPrcnt { get; set; }

        public decimal DiscSum { get; set; }

        public decimal DiscSumFC { get; set; }

        public string DocCur { get; set; }

        public decimal DocRate { get; set; }

        public decimal DocTotal { get; set; }

        public decimal DocTotalFC { get; set; }

        public string Ref1 { get; set; }

        public string Ref2 { get; set; }

        public string Comments { get; set; }

        public string JrnlMemo { get; set; }

        public int TransId { get; set; }

        /// <summary>
        /// Like SlpCode, TrnspCode and the UserSign fields, GroupNum is a short, so values outside
        /// -32768 to 32767 cannot be stored in it.
        /// </summary>
        public short GroupNum { get; set; }

        public int DocTime { get; set; }

        public short SlpCode { get; set; }

        public short TrnspCode { get; set; }

        public string Confirmed { get; set; }

        public DateTime UpdateDate { get; set; }

        public DateTime CreateDate { get; set; }

        public int Series { get; set; }

        public DateTime TaxDate { get; set; }

        public short UserSign { get; set; }

        public short UserSign2 { get; set; }

        public decimal TotalExpns { get; set; }

        public decimal TotalExpFC { get; set; }

        public decimal TotalExpSC { get; set; }

        public string Address2 { get; set; }

        public decimal RoundDif { get; set; }

        public decimal RoundDifFC { get; set; }

        public decimal RoundDifSy { get; set; }

        public string PeyMethod { get; set; }

        public string PIndicator { get; set; }

        public string ManualNum { get; set; }

        public decimal PaidSum { get; set; }

        public decimal PaidSumFc { get; set; }

        public decimal PaidSumSc { get; set; }

        public string Reserve { get; set; }

        public int U_DOCBASE { get; set; }

        /// <summary>
        /// Righe has a public setter, so it can be replaced by another list or by null; Clone reads
        /// Righe.Count without a check, so a null Righe makes Clone throw NullReferenceException.
        /// </summary>
        public List<ListeDoc_Righe> Righe { get; set; }

        public string Tipo { get; set; }

        public string OperPrevista { get; set; }

        public string DalMagaz { get; set; }

        public string Brand { get; set; }

        public string CampAcqu { get; set; }

        public DateTime DataDec { get; set; }

        public int MagFase { get; set; }

        public string Magaz { get; set; }

        public int Riscontro { get; set; }

        public string CausaleCod { get; set; }

        public string CausaleDes { get; set; }

        public string OrdCli { get; set; }

        public string ConsCli { get; set; }

        public string ResoCli { get; set; }

        public string OrdForn { get; set; }

        public string ConsForn { get; set; }

        public string ResoForn { get; set; }

        public string TrasfStock { get; set; }

        public string AggGiacenza { get; set; }

        public string OperSospesa { get; set; }

        public string EvadiOrd { get; set; }

        public string GenericList { get; set; }

        public int TargetType { get; set; }

        public int TargetEntry { get; set; }

        public int Box { get; set; }

        public string ShipToCode { get; set; }

        public string StreetS { get; set; }

        public string CityS { get; set; }

        public string ZipCodeS { get; set; }

        public string CountyS { get; set; }

        public string StateS { get; set; }

        public string CountryS { get; set; }

        public string StreetNoS { get; set; }

        public string StreetB { get; set; }

        public string CityB { get; set; }

        public string ZipCodeB { get; set; }

        public string CountyB { get; set; }

        public string StateB { get; set; }

        public string CountryB { get; set; }

        public string StreetNoB { get; set; }

        public string U_PELBEVO_VETTORE { get; set; }

        public decimal U_PELBEVO_PESO { get; set; }

        public decimal U_PELBEVO_PESONETTO { get; set; }

        public decimal U_PELBEVO_COLLI { get; set; }

        public string U_PELBEVO_PORTO { get; set; }

        public string U_PELBEVO_CURATRASP { get; set; }

        public string U_PELBEVO_NATURAIMBAL { get; set; }

        public string U_PELBEVO_NOTE_MERCE { get; set; }

        public string U_PELBEVO_AUTORIZ { get; set; }

        public decimal U_PELBEVO_IMP_ASSICUR { get; set; }

        public string ItemTrasporto { get; set; }

        public decimal CostoFinale { get; set; }

        public decimal CostoBase { get; set; }

        public string CentroDiCosto { get; set; }

        public string Progetto { get; set; }

        public string Provenienza { get; set; }

        public string U_OrderCode { get; set; }

        public string U_StatoWeb { get; set; }

        public string Header { get; set; }

        public string Footer { get; set; }

        public string VatGroup { get; set; }

        public string TipoFornitura { get; set; }

        public string Assicurare { get; set; }

        public int IDAccorpamento { get; set; }

        public string NonSpedibile { get; set; }

        public short UserSign4 { get; set; }

        public DateTime UpdSpedibileDate { get; set; }

        public string IsWMS { get; set; }

        public string U_WMS_SND { get; set; }

        public string U_WMS_MSG { get; set; }

        public System.DateTime U_WMS_DTA { get; set; }

        public short U_WMS_TIM { get; set; }

        public string U_WMS_ENB { get; set; }

        public string U_WMS_STS { get; set; }

        public string U_WMS_SIG { get; set; }

        /// <summary>
        /// TotalQty and TotalOpenQty get no value in the constructor and Clone does not assign
        /// them, so a clone holds 0 in both whatever its source holds.
        /// </summary>
        public decimal TotalQty { get; set; }

        public decimal TotalOpenQty { get; set; }

        #endregion
        #region Clone
        /// <summary>
        /// Building the copy through the parameterless constructor means any property not assigned
        /// below keeps its constructor default. String properties share their references with the
        /// source, and since strings are immutable, setting one on either object replaces the
        /// reference and does not show in the other. A property added to ListeDoc reaches clones
        /// only once it is also assigned here.
        /// </summary>
        public object Clone()
        {
            ListeDoc r = new ListeDoc();
            r.Address = Address; r.Address2 = Address2; r.AggGiacenza = AggGiacenza; r.Box = Box; r.DocEntryCreato = DocEntryCreato;
            r.ObjTypeCreato = ObjTypeCreato; r.Brand = Brand; r.CampAcqu = CampAcqu; r.CANCELED = CANCELED; r.CardCode = CardCode;
            r.CardName = CardName; r.CausaleCod = CausaleCod; r.CausaleDes = CausaleDes; r.Comments = Comments; r.Confirmed = Confirmed;
            r.ConsCli = ConsCli; r.ConsForn = ConsForn; r.CreateDate = CreateDate; r.DalMagaz = DalMagaz; r.DataDec = DataDec;
            r.DiscPrcnt = DiscPrcnt; r.DiscSum = DiscSum; r.DiscSumFC = DiscSumFC; r.DocCur = DocCur; r.DocDate = DocDate;
            r.DocDueDate = DocDueDate; r.DocEntry = DocEntry; r.DocNum = DocNum; r.DocRate = DocRate; r.DocStatus = DocStatus;
            r.DocTime = DocTime; r.DocTotal = DocTotal; r.DocTotalFC = DocTotalFC; r.DocType = DocType; r.EvadiOrd = EvadiOrd;
            r.GenericList = GenericList; r.GroupNum = GroupNum; r.JrnlMemo = JrnlMemo; r.Magaz = Magaz; r.MagFase = MagFase;
            r.ManualNum = ManualNum; r.NumAtCard = NumAtCard; r.ObjType = ObjType; r.OperPrevista = OperPrevista; r.OperSospesa = OperSospesa;
            r.OrdCli = OrdCli; r.OrdForn = OrdForn; r.PaidSum = PaidSum; r.PaidSumFc = PaidSumFc; r.PaidSumSc = PaidSumSc; r.Reserve = Reserve;
            r.PeyMethod = PeyMethod; r.PIndicator = PIndicator; r.Printed = Printed; r.Ref1 = Ref1; r.Ref2 = Ref2;
            r.ResoCli = ResoCli; r.ResoForn = ResoForn; r.Riscontro = Riscontro; r.RoundDif = RoundDif; r.RoundDifFC = RoundDifFC;
            r.RoundDifSy = RoundDifSy; r.Series = Series; r.SlpCode = SlpCode; r.TargetEntry = TargetEntry; r.TargetType = TargetType;
            r.TaxDate = TaxDate; r.Tipo = Tipo; r.TotalExpFC = TotalExpFC; r.TotalExpns = TotalExpns; r.TotalExpSC = TotalExpSC;
            r.TransId = TransId; r.TrasfStock = TrasfStock; r.TrnspCode = TrnspCode; r.U_DOCBASE = U_DOCBASE; r.UpdateDate = UpdateDate;
            r.UserSign = UserSign; r.UserSign2 = UserSign2; r.VatPercent = VatPercent; r.VatSum = VatSum; r.VatSumFC = VatSumFC;

            r.ShipToCode = ShipToCode; r.StreetS = StreetS; r.StateS = StateS; r.CityS = CityS; r.StreetNoS = StreetNoS; r.CountryS = CountryS;
            r.CountyS = CountyS; r.ZipCodeS = ZipCodeS; r.StreetB = StreetB; r.StateB = StateB; r.CityB = CityB; r.StreetNoB = StreetNoB;
            r.CountryB = CountryB; r.CountyB = CountyB; r.ZipCodeB = ZipCodeB;
         
            // Transport fields (U_PELBEVO_*) and WMS fields (U_WMS_*) are copied as they are,
            // including the send flag and timestamp.
            r.U_PELBEVO_NATURAIMBAL = U_PELBEVO_NATURAIMBAL; r.U_PELBEVO_PESO = U_PELBEVO_PESO; r.U_PELBEVO_COLLI = U_PELBEVO_COLLI; r.U_PELBEVO_NOTE_MERCE = U_PELBEVO_NOTE_MERCE;
            r.U_PELBEVO_PORTO = U_PELBEVO_PORTO; r.U_PELBEVO_CURATRASP = U_PELBEVO_CURATRASP; r.U_PELBEVO_VETTORE = U_PELBEVO_VETTORE; r.U_PELBEVO_AUTORIZ = U_PELBEVO_AUTORIZ;
            r.U_PELBEVO_IMP_ASSICUR = U_PELBEVO_IMP_ASSICUR; r.U_PELBEVO_PESONETTO = U_PELBEVO_PESONETTO; r.CentroDiCosto = CentroDiCosto; r.Progetto = Progetto;
            r.Provenienza = Provenienza; r.U_OrderCode = U_OrderCode; r.U_StatoWeb = U_StatoWeb; r.Header = Header; r.Footer = Footer;
            r.ItemTrasporto = ItemTrasporto; r.CostoBase = CostoBase; r.CostoFinale = CostoFinale; r.VatGroup = VatGroup; r.TipoFornitura = TipoFornitura;
            r.Assicurare = Assicurare; r.IDAccorpamento = IDAccorpamento; r.NonSpedibile = NonSpedibile; r.UserSign4 = UserSign4;
            r.UpdSpedibileDate = UpdSpedibileDate;
            r.IsWMS = IsWMS; r.U_WMS_DTA = U_WMS_DTA; r.U_WMS_ENB = U_WMS_ENB; r.U_WMS_MSG = U_WMS_MSG; r.U_WMS_SIG = U_WMS_SIG;
            r.U_WMS_SND = U_WMS_SND; r.U_WMS_STS = U_WMS_STS; r.U_WMS_TIM = U_WMS_TIM;
 

            // Rows are rebuilt inline, field by field, rather than by calling
            // ListeDoc_Righe.Clone, so a property added to ListeDoc_Righe must be copied both here
            // and there to reach a header clone. An empty Righe gives a clone with an empty list,
            // and a null entry in Righe throws when its fields are read.
            for (var i = 0; i < Righe.Count; i++)
            {
                ListeDoc_Righe t = this.Righe[i];
                // The row constructor gives t1 its own empty Taglie list, which the inner loop
                // fills.
                ListeDoc_Righe t1 = new ListeDoc_Righe();
                t1.BaseDocNum = t.BaseDocNum; t1.BaseEntry = t.BaseEntry; t1.BaseLine = t.BaseLine; t1.BaseRef = t.BaseRef; t1.BaseType = t.BaseType;
                t1.Commission = t.Commission; t1.Currency = t.Currency; t1.DiscPrcnt = t.DiscPrcnt; t1.DocDate = t.DocDate; t1.DocEntry = t.DocEntry;
                t1.Dscription = t.Dscription; t1.INMPrice = t.INMPrice; t1.ItemCode = t.ItemCode; t1.LineNum = t.LineNum; t1.LineStatus = t.LineStatus;
                t1.LineTotal = t.LineTotal; t1.LogInstanc = t.LogInstanc; t1.NumPerMsr = t.NumPerMsr; t1.ObjType = t.ObjType; t1.OpenQty = t.OpenQty;
                t1.PickIdNo = t.PickIdNo; t1.PickOty = t.PickOty; t1.PickStatus = t.PickStatus; t1.Price = t.Price; t1.PriceAfVAT = t.PriceAfVAT;
                t1.PriceBefDi = t.PriceBefDi; t1.Quantity = t.Quantity; t1.Rate = t.Rate; t1.ShipDate = t.ShipDate; t1.SlpCode = t.SlpCode;
                t1.TargetType = t.TargetType; t1.TrgetEntry = t.TrgetEntry; t1.U_CAMPACQU = t.U_CAMPACQU; t1.U_COLORE = t.U_COLORE; t1.U_REFERENZA = t.U_REFERENZA;
                t1.U_rifcliente = t.U_rifcliente; t1.U_SCRIG1 = t.U_SCRIG1; t1.U_SCRIG2 = t.U_SCRIG2; t1.U_SCRIG3 = t.U_SCRIG3; t1.U_SCRIG4 = t.U_SCRIG4;
                t1.U_SCRIG5 = t.U_SCRIG5; t1.U_SCRIG6 = t.U_SCRIG6; t1.U_VARIANTE = t.U_VARIANTE; t1.unitMsr = t.unitMsr; t1.UpdInvntry = t.UpdInvntry;
                t1.VatGroup = t.VatGroup; t1.VatPrcnt = t.VatPrcnt; t1.VatSum = t.VatSum; t1.VisOrder = t.VisOrder; t1.WhsCode = t.WhsCode;
                // Row Text is not assigned in this copy, so each copied row keeps the null its
                // constructor leaves.
                t1.Progetto = t.Progetto; t1.CentroDiCosto = t.CentroDiCosto; t1.COGSCentroDiCosto = t.COGSCentroDiCosto; t1.FreeTxt = t.FreeTxt;
 
                // Righe[i].Taglie is the same list as t.Taglie, and a row whose Taglie is null
                // throws here. Each entry is rebuilt as a new DocMis_Liste, so the copy's rows
                // share no entry objects with the source.
                for (var j = 0; j < Righe[i].Taglie.Count; j++)
                {
                    DocMis_Liste k = t.Taglie[j];
                    DocMis_Liste k1 = new DocMis_Liste();

                    k1.BaseType = k.BaseType; k1.BaseTagLine = k.BaseTagLine; k1.CausReso = k.CausReso; k1.CodNum = k.CodNum; k1.CODTAG = k.CODTAG;
                    k1.DocEntry = k.DocEntry; k1.ID = k.ID; k1.INDTAG = k.INDTAG; k1.IsDraft = k.IsDraft; k1.ItemCode = k.ItemCode;
                    k1.LineNum = k.LineNum; k1.Note_temp = k.Note_temp; k1.ObjType = k.ObjType; k1.OpenQty = k.OpenQty; k1.Price = k.Price;
                    k1.PriceVnd = k.PriceVnd; k1.QtaNum = k.QtaNum; k1.QtaNumRiscontrata = k.QtaNumRiscontrata; k1.QtaRiscontrata = k.QtaRiscontrata;
                    k1.Quantity = k.Quantity; k1.Sconto = k.Sconto; k1.TagLineNum = k.TagLineNum;

                    t1.Taglie.Add(k1);
                }

                // Rows and their entries are appended in source order, so an index into the copy's
                // Righe or Taglie points at the copy of the item at that same position in the
                // source.
                r.Righe.Add(t1);
            }
            return r;
        }
        #endregion
    }
}
