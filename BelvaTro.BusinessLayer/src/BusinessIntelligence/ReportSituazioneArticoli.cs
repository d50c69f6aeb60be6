/*
 * Builds an article situation report by running one large SQL batch. The batch stages the filtered
 * items and the names of their attribute codes in temporary tables. It then derives stock and
 * movement figures for each item, warehouse and document between two dates. Finally it inserts
 * totals per item and warehouse into the shared table PELBEVO_Tmp_Rep_ARTICOLI, tagging every row
 * with a tick value. The caller passes a RichiestaSitArticoli carrying the filter, the date range
 * and the price list, and gets the tick back on that request. Two lookup methods return warehouses
 * and layouts as DataTables, all through the inherited database field.
 */
namespace BelvaTro.BusinessLayer.BusinessIntelligence
{
  using Microsoft.Practices.EnterpriseLibrary.Data;
  using System;
  using System.Data;
  using System.Data.Common;
  using System.Data.SqlClient;
  using BelvaTro.Common.Business;
  using BelvaTro.BusinessObjects;




  /// <summary>
  /// Every method reads or writes through the database field inherited from BaseBL and uses it
  /// without a null check, so it has to be set before any call.
  /// </summary>
  public class ReportSituazioneArticoli : BaseBL
  {
        /// <summary>
        /// Fills the placeholders of the SQL template in a fixed order, runs the batch once and
        /// returns true once it completes. A failure inside ExecuteNonQuery throws out of the
        /// method, so false is never actually returned. orich and orich.Filtro are dereferenced
        /// without null checks. The inserted rows stay in PELBEVO_Tmp_Rep_ARTICOLI; nothing here
        /// deletes them.
        /// </summary>
        virtual public bool CreaReport(RichiestaSitArticoli orich)
        {
                bool bln_return = false;

                // The ArticoliBL instance comes from the shared manager. It is handed this
                // object's database before GetQueryFiltro and GetListaMagazzini are called on it
                // below.
                BLManager blManager = BLManager.GetInstance();
                ArticoliBL mRepoBL = blManager.GetBusinessManager<ArticoliBL>();
                mRepoBL.SetDatabase(this.database);

                // The batch has four stages that share one session's temporary tables. First, the
                // filter query result goes into #TempFiltro. Next, #TempArt joins each filtered
                // item with its S1 row, brand, supplier, group and the names of its sixteen CARA
                // codes; isnull turns an unmatched code into an empty name. Then the TempGiac CTE
                // lists the OINM rows of those items grouped by warehouse, date, CreatedBy and
                // transtype. Last, the INSERT sums those columns per item and warehouse and adds
                // price-list values and sales and purchase order quantities.
                string strsql = " Select * into #TempFiltro from ( "+
                                 "###QUERYFILTRO###) AS tmp_FILTRO "+
                                 " "+
                                 " "+
                                " select * into #TempArt from ( "+
                                "SELECT s1.codtagope, "+
                                "S1.REFERENZA,S1.COLORE,S1.VARIANTE,S1.CAMPACQU, "+
                                "M.FirmName, "+
                                "FR.CardCode, FR.CardName, "+
                                "s1.Ref_forn, s1.Col_Forn, "+
    	                        "s1.ItemCode,c.ItemName, "+
    	                        "GR.ItmsGrpNam, "+
    	                        "[CARA01],isnull(c01.name,'') c01,[CARA02],isnull(c02.name,'') c02,  "+
                                "[CARA03],isnull(c03.name,'') c03, "+
                                "[CARA04],isnull(c04.name,'') c04,[CARA05],isnull(c05.name,'') c05,[CARA06],  "+
                                "isnull(c06.name,'') c06, "+
                                "[CARA07],isnull(c07.name,'') c07,[CARA08],isnull(c08.name,'') c08,[CARA09],  "+
                                "isnull(c09.name,'') c09, "+
                                "[CARA10],isnull(c10.name,'') c10,[CARA11],isnull(c11.name,'') c11,[CARA12],  "+
                                "isnull(c12.name,'') c12, "+
    		                    "[CARA13],isnull(c13.name,'') c13,[CARA14],isnull(c14.name,'') c14,[CARA15],  "+
    		                    "isnull(c15.name,'') c15, "+
                                " [CARA16],isnull(c16.name,'') c16  "+
    		                    "FROM  "+
                                "OITM AS C  "+
                                "JOIN "+
                                "PELBEVO_OITM_S1 AS S1 ON C.ItemCode=S1.ItemCode "+
                                "JOIN "+
                                "OMRC AS M ON C.FirmCode=M.FirmCode "+
                                "LEFT OUTER JOIN "+
                                "OCRD As FR ON C.CardCode=FR.CardCode "+
                                "LEFT OUTER JOIN "+
                                "OITB As GR ON C.ItmsGrpCod=GR.ItmsGrpCod "+
                                "left join pelbevo_cara01 c01 on s1.cara01=c01.code "+
                                "left join pelbevo_cara02 c02 on s1.cara02=c02.code "+
                                "left join pelbevo_cara03 c03 on s1.cara03=c03.code "+
                                "left join pelbevo_cara04 c04 on s1.cara04=c04.code "+
                                "left join pelbevo_cara05 c05 on s1.cara05=c05.code "+
                                "left join pelbevo_cara06 c06 on s1.cara06=c06.code "+
                                "left join pelbevo_cara07 c07 on s1.cara07=c07.code "+
                                "left join pelbevo_cara08 c08 on s1.cara08=c08.code "+
                                "left join pelbevo_cara09 c09 on s1.cara09=c09.code "+
                                "left join pelbevo_cara10 c10 on s1.cara10=c10.code "+
                                "left join pelbevo_cara11 c11 on s1.cara11=c11.code "+
                                "left join pelbevo_cara12 c12 on s1.cara12=c12.code "+
                                "left join pelbevo_cara13 c13 on s1.cara13=c13.code "+
                                "left join pelbevo_cara14 c14 on s1.cara14=c14.code "+
                                "left join pelbevo_cara15 c15 on s1.cara15=c15.code "+
                                "left join pelbevo_cara16 c16 on s1.cara16=c16.code "+
                                "where c.itemcode in (Select distinct Itemcode from #TempFiltro) "+
                                "Group By  S1.REFERENZA, S1.COLORE, S1.VARIANTE, S1.CAMPACQU, M.FirmName,  "+
                                "FR.CardCode, FR.CardName,  "+
                                "s1.Ref_forn, s1.Col_Forn, "+
                                "S1.ItemCode,C.ItemName, GR.ItmsGrpNam,  S1.CODTAGOPE, "+
                                "[CARA01] ,c01.name,[CARA02],c02.name,[CARA03],c03.name,[CARA04],c04.name, "+
    	                        "[CARA05],c05.name,[CARA06],c06.name,[CARA07],c07.name,[CARA08],c08.name, "+
                                "[CARA09],c09.name,[CARA10],c10.name,[CARA11],c11.name,[CARA12],c12.name, "+
                                "[CARA13],c13.name,[CARA14],c14.name,[CARA15],c15.name,[CARA16], c16.name ) as tmp; "+
    	                        " "+
    	                        " "+
                                "with TempGiac as ( "+
    	                        "SELECT  "+
    	                        "(select isnull(sum(g1.inQty - g1.OutQty),0) from oinm as g1  "+
    		                        "where itemcode = c.itemcode and g1.docdate<=##DATADA## and g1.warehouse=B.warehouse "+
    			                        "and g1.createdby=b.createdby and g1.transtype=b.transtype "+
    			                        " "+
                                "	) as G1, "+
    	                        "(select sum(isnull(g1.inQty - g1.OutQty,0)) as g1CM "+
                                 "from oinm as g1  "+
    		                        "where itemcode = c.itemcode and g1.docdate<=##DATADA## and g1.warehouse=B.warehouse "+
    			                        "and g1.createdby=b.createdby and g1.transtype=b.transtype "+
    			                        " "+
    	                        "	)* [dbo].[PELBEVO_GetCostoMedioAz](C.itemcode,##DATADA##) as G1CM, "+
    	                        "(select isnull(sum(g2.inQty - g2.OutQty),0) from oinm as g2  "+
    		                        "where itemcode = C.itemcode and g2.docdate<=##DATAA## and g2.warehouse=B.warehouse "+
    			                        "and g2.createdby=b.createdby and g2.transtype=b.transtype "+
    			                        " "+
    	                        "	) as G2, "+
    	                        "(select sum(isnull(g2.inQty - g2.OutQty,0)) as g2CM "+
    	                        "from oinm as g2  "+
    		                        "where itemcode = C.itemcode and g2.docdate<=##DATAA## and g2.warehouse=B.warehouse "+
    			                        "and g2.createdby=b.createdby and g2.transtype=b.transtype "+
    			                        " "+
    	                        "	)*[dbo].[PELBEVO_GetCostoMedioAz](C.itemcode,##DATAA##) as G2CM, "+
    	                        "(select isnull(sum(a.inQty - a.OutQty),0) from oinm as a  "+
    		                        "where itemcode = C.itemcode and (a.transtype in (20,18) and a.docdate>##DATADA##  "+
    		                        "and a.docdate<=##DATAA##)and a.warehouse=B.warehouse "+
    			                        "and a.createdby=b.createdby and a.transtype=b.transtype "+
    	                        ") as a, "+
    	                        "(select isnull(sum(isnull(a.inQty - a.OutQty,0)*isnull(Price,0)),0) from oinm as a  "+
    		                        "where itemcode = C.itemcode and (a.transtype in (20,18) and a.docdate>##DATADA##  "+
    		                        "and a.docdate<=##DATAA##)and a.warehouse=B.warehouse "+
    			                        "and a.createdby=b.createdby and a.transtype=b.transtype "+
    	                        ") as aEff, "+
    	                        "(select isnull(sum(v.OutQty - v.InQty),0) from oinm as v  "+
    		                        "where itemcode = C.itemcode and (v.transtype in (15,13,16) and v.docdate>##DATADA##  "+
    		                        "and v.docdate<=##DATAA##)and v.warehouse=B.warehouse "+
    			                        "and v.createdby=b.createdby and v.transtype=b.transtype "+
    	                        ") as v, "+
    	                        "(select isnull(sum(isnull(v.OutQty - v.InQty,0)*isnull(Price,0)),0) from oinm as v  "+
    		                        "where itemcode = C.itemcode and (v.transtype in (15,13,16) and v.docdate>##DATADA##  "+
    		                        "and v.docdate<=##DATAA##)and v.warehouse=B.warehouse "+
    			                        "and v.createdby=b.createdby and v.transtype=b.transtype "+
    	                        ") as VEff, "+
    	                        "(select isnull(sum(isnull(v.OutQty - v.InQty,0)*isnull([dbo].[PELBEVO_GetCostoMedioAz](itemcode,v.docdate),0)),0) from oinm as v  "+
    		                        "where itemcode = C.itemcode and (v.transtype in (15,13,16) and v.docdate>##DATADA##  "+
    		                        "and v.docdate<=##DATAA##)and v.warehouse=B.warehouse "+
    			                        "and v.createdby=b.createdby and v.transtype=b.transtype "+
    	                        ") as VCM, "+
    	                        "(select isnull(sum(Rf.OutQty - Rf.InQty),0) from oinm as Rf "+
    		                        "where itemcode = C.itemcode and (Rf.transtype in (21,19) and Rf.docdate>##DATADA##  "+
    		                        "and Rf.docdate<=##DATAA##)and Rf.warehouse=B.warehouse "+
    			                        "and Rf.createdby=b.createdby and rf.transtype=b.transtype "+
    	                        ") as Rf, "+
    	                        "(select isnull(sum(isnull(Rf.OutQty - Rf.InQty,0)*isnull(Price,0)),0) from oinm as Rf "+
    		                        "where itemcode = C.itemcode and (Rf.transtype in (21,19) and Rf.docdate>##DATADA##  "+
    		                        "and Rf.docdate<=##DATAA##)and Rf.warehouse=B.warehouse "+
    			                        "and Rf.createdby=b.createdby and rf.transtype=b.transtype "+
    	                        ") as RfEff, "+
    	                        "(select isnull(sum(Te.InQty),0) from oinm as Te  "+
    		                        "where itemcode = C.itemcode and (Te.transtype in (67,59) and Te.docdate>##DATADA## "+
    		                        "and Te.docdate<=##DATAA##)and Te.warehouse=B.warehouse "+
    		                        "and Te.createdby=b.createdby and te.transtype=b.transtype "+
    	                        ") as Te, "+
    	                        "(select sum(isnull(Te.InQty,0)*[dbo].[Pelbevo_GetCostoMedioAz](itemcode,Te.docdate)) as TeCM "+
    	                        " from oinm as Te  "+
    		                        "where itemcode = C.itemcode and (Te.transtype in (67,59) and Te.docdate>##DATADA## "+
    		                        "and Te.docdate<=##DATAA##)and Te.warehouse=B.warehouse "+
    		                        "and Te.createdby=b.createdby and te.transtype=b.transtype "+
    	                        ") as TeCM, "+
    	                        "(select isnull(sum(Tu.OutQty),0) from oinm as Tu  "+
    		                        "where itemcode = C.itemcode and (Tu.transtype in (67,60) and Tu.docdate>##DATADA## "+
    		                        "and Tu.docdate<=##DATAA##)and Tu.warehouse=B.warehouse "+
    		                        "and Tu.createdby=b.createdby and tu.transtype=b.transtype "+
    	                        ") as Tu, "+
    	                        "(select sum(isnull(Tu.OutQty,0)*[dbo].[Pelbevo_GetCostoMedioAz](itemcode,Tu.docdate)) as TuCM "+
                                "  from oinm as Tu  "+
    		                        "where itemcode = C.itemcode and (Tu.transtype in (67,60) and Tu.docdate>##DATADA## "+
    		                        "and Tu.docdate<=##DATAA##)and Tu.warehouse=B.warehouse "+
    		                        "and Tu.createdby=b.createdby and tu.transtype=b.transtype "+
    	                        ") as TuCM, "+
    	                        "C.REFERENZA,C.COLORE,C.VARIANTE,C.CAMPACQU,C.FirmName as Brand, "+
    	                        "C.Cardcode as CodFornitore,c.Ref_Forn as RefFornitore, "+
    	                        "C.Col_Forn as DescColore, "+ 
    	                        "C.CardName as Fornitore, "+
    	                        "C.ItemCode,C.ItemName, "+
    	                        "C.ItmsGrpNam as GrpArticolo,B.Warehouse as Magazzino, "+
    	                        "B.CreatedBy as Docentry,B.DocDate,B.transtype as DocType, "+
    	                        "[C01],[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09],[C10],[C11],[C12],  "+
    		                    "[C13],[C14],[C15],[C16] "+
    		                    ",@ticks as ticks "+
    	                        "FROM  "+
    	                        "#tempart AS C  "+
                                " ##NOGIAC##  JOIN "+
    	                        "OINM AS B on c.itemcode=b.itemcode "+
    	                        "where 1=1 ##filtro## "+
    	                        "Group By REFERENZA, COLORE, VARIANTE, CAMPACQU,  "+
    	                        "FirmName, C.CardCode,Ref_Forn,Col_Forn, "+
    	                        "C.CardName, B.TransType,C.ItemCode,C.ItemName, ItmsGrpNam, B.Warehouse, B.DocDate, B.TransType,  "+
    	                        "B.CreatedBy,[C01] ,[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09], "+
                                "[C10],[C11],[C12],[C13],[C14],[C15],[C16]  "+
                                ") "+

                                "  INSERT INTO PELBEVO_Tmp_Rep_ARTICOLI (Giac1, ValGiac1C, "+
                                "  Giac2, ValGiac2C, "+
                                "  QtaVend, QtaForn,ValFornC, "+
    	                        "QtaResiF,ValResiFc,  "+
    	                        "QtaCarichi, ValCarichiC, "+
    	                        "QtaScarichi, ValScarichiC, "+
    		                        "ValGiac1L, ValGiac2L, ValVendL, ValVendC, "+
    		                        "QtaOrdCli, ValOrdCliL, ValOrdCliC, "+
    		                        "QtaOrdCliTot,ValOCTotL, ValOCTotC, "+
    		                        "QtaOrdForn,ValOrdFornL, ValOrdFornC, "+
    		                        " QtaOrdFornTot, ValOFTotL, ValOFTotC, "+
    	                        "Referenza, Colore, "+
                               "Variante, CampAcquisti, Brand, Fornitore, TempGiac.ItemCode, GrpArticolo, Magazzino,  "+
                               "ItemName, WhsName, CodFornitore, RefFornitore, DescColore, "+
                                   "[CARA01] ,[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],[CARA10],[CARA11], "+
                                "[CARA12],[CARA13], "+
                                "[CARA14],[CARA15],[CARA16],TICKS)  "+
                                "select  sum(g1), sum(g1cm), "+
                                 "sum(g2), sum(g2cm), "+
                                "sum(v),sum(a),sum(aeff), "+
    			                "sum(Rf), sum(RfEff),sum(Te), sum(TeCM), "+
    			                "sum(Tu), sum(TuCM), "+
    			                "sum(g1)*Price, sum(g2)*Price, sum(VEff), sum(VCM), "+
                            "(select isnull(sum(openqty),0) from rdr1 as Oc "+
    	                        "where itemcode = TempGiac.itemcode and Oc.whscode=TempGiac.Magazzino "+
    	                        "and linestatus='O' and Oc.docdate>##DATADA## "+
    	                        "and Oc.docdate<=##DATAA##) as Oc, "+
                            "(select isnull(sum(openqty),0) from rdr1 as Oc "+
    	                        "where itemcode = TempGiac.itemcode and Oc.whscode=TempGiac.Magazzino "+
    	                        "and linestatus='O' and Oc.docdate>##DATADA## "+
    	                        "and Oc.docdate<=##DATAA##) * Price as ValOrdCliL, "+
                            "(select sum(isnull(openqty,0)*isnull(inmprice,0)) from rdr1 as Oc "+
    	                        "where itemcode = TempGiac.itemcode and Oc.whscode=TempGiac.Magazzino "+
    	                        "and linestatus='O' and Oc.docdate>##DATADA## "+
    	                        "and Oc.docdate<=##DATAA##)  as ValOrdCliC, "+
    	                    "		 "+
                            "(select isnull(sum(quantity),0) from rdr1 as Oc "+
    	                        "where itemcode = TempGiac.itemcode and Oc.whscode=TempGiac.Magazzino "+
    	                        "and Oc.docdate>##DATADA## "+
    	                        "and Oc.docdate<=##DATAA##) as OcliTot, "+
                            "(select isnull(sum(quantity),0) from rdr1 as Oc "+
    	                        "where itemcode = TempGiac.itemcode and Oc.whscode=TempGiac.Magazzino "+
    	                        "and Oc.docdate>##DATADA## "+
    	                        "and Oc.docdate<=##DATAA##) * Price as ValOCTotL, "+
                            "(select sum(isnull(quantity,0)*isnull(inmprice,0)) from rdr1 as Oc "+
    	                        "where itemcode = TempGiac.itemcode and Oc.whscode=TempGiac.Magazzino "+
    	                        "and Oc.docdate>##DATADA## "+
    	                        "and Oc.docdate<=##DATAA##)  as ValOCTotC,	 "+
    	                    " "+
    	                    "(select isnull(sum(openqty),0) from por1 as Ofor "+
    	                        "where itemcode = TempGiac.itemcode and Ofor.whscode=TempGiac.Magazzino "+
    	                        "and linestatus='O' and Ofor.docdate>##DATADA## "+
    	                        "and Ofor.docdate<=##DATAA##) as Ofor, "+
                            "(select isnull(sum(openqty),0) from por1 as Ofor "+
    	                        "where itemcode = TempGiac.itemcode and Ofor.whscode=TempGiac.Magazzino "+
    	                        "and linestatus='O' and Ofor.docdate>##DATADA## "+
    	                        "and Ofor.docdate<=##DATAA##) * Price as ValOrdFornL, "+
                            "(select sum(isnull(openqty,0)*isnull(inmprice,0)) from por1 as Ofor "+
    	                        "where itemcode = TempGiac.itemcode and Ofor.whscode=TempGiac.Magazzino "+
    	                        "and linestatus='O' and Ofor.docdate>##DATADA## "+
    	                        "and Ofor.docdate<=##DATAA##) as ValOrdFornC,	 "+
    	                    " "+
    	                    "(select isnull(sum(quantity),0) from por1 as Ofor "+
    	                        "where itemcode = TempGiac.itemcode and Ofor.whscode=TempGiac.Magazzino "+
    	                        "and Ofor.docdate>##DATADA## "+
    	                        "and Ofor.docdate<=##DATAA##) as OforTot, "+
                            "(select isnull(sum(quantity),0) from por1 as Ofor "+
    	                        "where itemcode = TempGiac.itemcode and Ofor.whscode=TempGiac.Magazzino "+
    	                        "and Ofor.docdate>##DATADA## "+
    	                        "and Ofor.docdate<=##DATAA##) * Price as ValOFTotL, "+
                            "(select sum(isnull(quantity,0)*isnull(inmprice,0)) from por1 as Ofor "+
    	                        "where itemcode = TempGiac.itemcode and Ofor.whscode=TempGiac.Magazzino "+
    	                        "and Ofor.docdate>##DATADA## "+
    	                        "and Ofor.docdate<=##DATAA##) as ValOFTotC, "+
    	                    " "+
    		                "referenza,colore, "+
    	                "variante,campacqu,brand,fornitore,TempGiac.itemcode,grparticolo,magazzino, "+
    	                   "ItemName, WhsName, CodFornitore, RefFornitore, DescColore, "+
                        "[C01] ,[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09], "+
                        "[C10],[C11],[C12],[C13],[C14],[C15],[C16] "+
                        ",@ticks "+
                        " from TempGiac "+
                        "LEFT OUTER JOIN "+
                        "ITM1 PR ON TempGiac.ITEMCODE=PR.ITEMCODE AND PRICELIST=##listino## "+
                        "LEFT OUTER JOIN OWHS ON TempGiac.magazzino=OWHS.WhsCode "+
                        "group by referenza,colore, "+
    	                "variante,campacqu,brand,fornitore,TempGiac.itemcode,grparticolo,magazzino, "+
    	                "                                 ItemName, WhsName, CodFornitore, RefFornitore, DescColore, price,  "+
                        "[C01] ,[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09], "+
                        "[C10],[C11],[C12],[C13],[C14],[C15],[C16] "+
                        "order by referenza"
    	                ;

                  // Stays empty unless warehouses are selected. It is appended after "where 1=1",
                  // so every condition added to it must begin with " and ".
                  string query_where="";

                  // The returned SQL is pasted verbatim into the #TempFiltro subquery. It must
                  // expose an Itemcode column, because #TempArt keeps only items whose code
                  // appears there.
                  string query_filtro = mRepoBL.GetQueryFiltro(orich.Filtro);

                  // The invariant culture with an explicit pattern fixes the separator as "/" and
                  // the positions of day, month and year, which the substring calls below depend
                  // on.
                  string strdata_init=orich.Datada.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                  string strdata_end=orich.Dataa.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);  

                  // Rearranges the ten-character dd/MM/yyyy string into yyyyMMdd: characters 6 to
                  // 9 are the year, 3 and 4 the month, 0 and 1 the day. The time of day is
                  // dropped, and the result is quoted below as an unseparated SQL date literal.
                  strdata_init = strdata_init.Substring(6, 4) + strdata_init.Substring(3, 2) + strdata_init.Substring(0, 2);
                  strdata_end = strdata_end.Substring(6, 4) + strdata_end.Substring(3, 2) + strdata_end.Substring(0, 2);

                  // The search text includes the space after the opening parenthesis of the
                  // template. Because the filter SQL is inserted first, any ##DATADA## or
                  // ##DATAA## marker inside it is also filled by the next two lines.
                  strsql = strsql.Replace(" ###QUERYFILTRO###", query_filtro);
                  // The start date bounds the opening stock columns (docdate <= start) and is the
                  // exclusive lower end of every period window, for both movements and orders.
                  // Each TempGiac subquery is correlated on the outer row's warehouse, CreatedBy
                  // and transtype, so it counts only that row's own movements. For example, a row
                  // with inQty 5 and OutQty 2 dated before the start adds 3 to both G1 and G2; the
                  // INSERT then sums those per item and warehouse.
                  strsql = strsql.Replace("##DATADA##", "'"+strdata_init+"'");
                  // The end date bounds the closing stock columns and is the inclusive upper end
                  // of each period window. The period columns A, V, Rf, Te and Tu count only the
                  // transtype values in their own IN lists. The CM columns multiply quantities by
                  // PELBEVO_GetCostoMedioAz, evaluated at the boundary date for G1CM and G2CM and
                  // at each movement's own date for VCM, TeCM and TuCM.
                  strsql = strsql.Replace("##DATAA##", "'"+strdata_end+"'");

                  
                  // Magazzini must not be null. When it is empty, no warehouse condition is added
                  // and every warehouse found in OINM reaches the report.
                  if (orich.Filtro.Magazzini.Count != 0)
                  {
                      // The text lands in the TempGiac WHERE clause. There the unqualified
                      // warehouse column can only belong to OINM, since #TempArt has none, so it
                      // limits which movement rows and warehouses are counted. The list text from
                      // ArticoliBL is inserted as it comes.
                      query_where = query_where + " and warehouse in " + mRepoBL.GetListaMagazzini(orich.Filtro) + " ";
                  }

                      // Clearing the marker leaves a plain inner JOIN. An item with no OINM rows
                      // therefore produces no TempGiac row and never appears in the report.
                      strsql = strsql.Replace("##NOGIAC##", "");
                  // Chooses which ITM1 price list supplies Price. The join is a left outer join,
                  // so an item without a row in that list gets a null Price, and every L value
                  // multiplied by it, such as sum(g1)*Price, becomes null too.
                  strsql = strsql.Replace("##listino##", orich.listino.ToString());
                  // With an empty string, "where 1=1" is left without any extra condition.
                  strsql = strsql.Replace("##filtro##", query_where);

                  // The current local time in ticks becomes the tag written into every inserted
                  // row. It is handed back through orich.ticks so this run's rows can be told
                  // apart from other rows in the shared table.
                  long ticks = System.DateTime.Now.Ticks;
                
                  // The whole batch is sent as one command text, so the temporary tables created
                  // by its first statements are still visible to the later ones in the same
                  // session.
                  using (DbCommand cm = this.database.GetSqlStringCommand(strsql))
                  {
                    // Both the TempGiac SELECT and the INSERT refer to @ticks, so this single
                    // value is stored in every row of the run.
                    this.database.AddInParameter(cm, "ticks", System.Data.DbType.Int64, ticks);

                    // The affected-row count is ignored. An error raised by the batch propagates
                    // to the caller before orich.ticks is assigned.
                    this.database.ExecuteNonQuery(cm);
                    
                    // Set only after the batch has run without throwing, so a failed call leaves
                    // the request's previous ticks unchanged.
                    orich.ticks = ticks;
                    bln_return = true;
                  }
      
                return bln_return;
        }

        /// <summary>
        /// Loads the code and name of every OWHS row, sorted by code, into a new DataTable. An
        /// empty table comes back when there are no warehouses.
        /// </summary>
        virtual public DataTable GetListaMagazzini()
        {

                DataTable dt = new DataTable();
                string cmdText = "Select whscode, whsname from OWHS order by whscode, whsname";

                // The using block closes the reader once DataTable.Load has consumed all its rows.
                using (IDataReader dtReader = this.database.ExecuteReader(CommandType.Text, cmdText))
                {
                  dt.Load(dtReader);
                }

                return dt;

            }

    /// <summary>
    /// Returns ID, Nome and Descrizione of the pelbevo_layout rows whose tipo, TipoLayout and
    /// Group15 equal fixed literal values. The query takes no parameters.
    /// </summary>
    virtual public DataTable GetLayout()
    {
        DataTable dt = new DataTable();
        string cmdText = @"select ID, Nome, Descrizione 
                             from pelbevo_layout 
                             where tipo='I' and TipoLayout='C' and Group15 = 'True'";

      // As in GetListaMagazzini, the reader is fully loaded into the table and then closed.
      using (IDataReader dtReader = this.database.ExecuteReader(CommandType.Text, cmdText))
      {
        dt.Load(dtReader);
      }

      return dt;

    }
    



    }
}
