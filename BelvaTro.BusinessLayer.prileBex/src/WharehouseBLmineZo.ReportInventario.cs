/*
 * Builds an inventory differences report in PELBEVO_Tmp_Rep_INVENTARIO and then lets its
 * quantities be recomputed. creaReportDifferenze reads the open inventory's stored filter and
 * warehouse and turns the filter into item codes. It has the detailed stock saved under a
 * time-based key, purges report rows older than yesterday, and runs one SQL batch that inserts
 * per-item, per-size rows of stock, counted quantity, differences and list-price values. The key
 * tags every inserted row and is returned. updateRepInventario takes that key, rewrites the
 * quantity columns from movements up to each inventory date, and drops rows with nothing in stock
 * or counted.
 */
#region Using Directives

using System;
using System.Xml.Serialization;

using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Microsoft.Practices.EnterpriseLibrary.Data;

using BelvaTro.BusinessObjects;

using BelvaTro.Common.Data;
using BelvaTro.Common.SAP;
using BelvaTro.Common.Logging;

using BelvaTro.BusinessLayer.Server;
using BelvaTro.Common.Business;

#endregion


namespace BelvaTro.BusinessLayer._prileBex
{
    public partial class WharehouseBLmineZo : WarehousesBL
    {
        /// <summary>
        /// Returns the ticks value that tags this run's rows in the report table, so a caller reads
        /// or updates the report by that key. On any error the exception propagates after rollback,
        /// so no key is returned.
        /// </summary>
        public override long creaReportDifferenze(int idinv, string listino, string dataInv, int SOAID, string azienda, AddOnType addonType, string SERBAR = "")
        {
            Logger.Log("4S - creaReportDifferenze: DEB 1");
            bool conCodIni = false;
            long TICKS = 0;
            string sMag = "";
            // DateTime.Now ticks serve as the run key. They are passed to GetGiacenzaDettaglio4S,
            // bound as @ticks in the batch and stored in the TICKS column, so all three must share
            // this one value.
            TICKS = System.DateTime.Now.Ticks;
            DbConnection connection;
            connection = database.CreateConnection();
            connection.Open();

            Logger.Log("4S - creaReportDifferenze - idinv: " + idinv.ToString());
            Logger.Log("4S - creaReportDifferenze - listino: " + listino);
            Logger.Log("4S - creaReportDifferenze - dataInv: " + dataInv);
            Logger.Log("4S - creaReportDifferenze - SOAID: " + SOAID.ToString());
            Logger.Log("4S - creaReportDifferenze - ticks: " + TICKS.ToString());

            // Only the purge DELETE and the final batch run inside this transaction. The reads
            // below use database.ExecuteReader without it, and the transaction is not passed to
            // GetGiacenzaDettaglio4S.
            DbTransaction transaction = connection.BeginTransaction();

            try
            {
                // SetDatabase points the article manager at this same database, so the filter SQL
                // it builds targets the tables queried here.
                ArticoliBL articoliBL = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                articoliBL.SetDatabase(database);
                Filtro filtroInv = new Filtro();
                // Only open inventories (stato 'O') are read. If none matches, filtroInv stays a
                // new empty Filtro. If several rows match, the last one read wins.
                string query = @"SELECT ID, DataInv, filtro, AllChecked, whscode FROM PELBEVO_INVENTARIO_T  with (nolock) WHERE ID=@ID AND stato='O'";
                using (DbCommand cmdinv = database.GetSqlStringCommand(query))
                {
                    database.AddInParameter(cmdinv, "ID", DbType.Int32, idinv);
                    using (IDataReader readerInv = database.ExecuteReader(cmdinv))
                    {
                        while (readerInv.Read())
                        {
                            // The filtro column is cast straight to byte[], so a DBNull value
                            // throws here and the whole call rolls back.
                            filtroInv = DeserializzaFiltro((byte[])readerInv["filtro"]);
                        }
                    }
                }
                Logger.Log("4S - creaReportDifferenze: DeserializzaFiltro OK");

                //lista dei magazzini su cui fare l'invenario
                List<string> whscode = new List<string>();
                // This read has no stato condition. sMag ends up holding the whscode of the last
                // row read, and that single code is what the later steps use as the warehouse.
                string query1 = "SELECT whscode FROM PELBEVO_Inventario_T WHERE ID=@ID ";
                using (DbCommand cmd = database.GetSqlStringCommand(query1))
                {
                    database.AddInParameter(cmd, "ID", DbType.Int32, idinv);
                    using (IDataReader reader = database.ExecuteReader(cmd))
                    {
                        while (reader.Read())
                        {
                            sMag = DataUtils.ReadString(reader["whscode"], true);
                            whscode.Add(DataUtils.ReadString(reader["whscode"], true));
                        }
                    }
                }
                Logger.Log("4S - creaReportDifferenze: codmag " + sMag);
                // The returned SQL must yield a column named ItemCode, because the item loop below
                // and #TempFiltro in the batch both read that column.
                string sqlFiltro = articoliBL.GetQueryFiltro(filtroInv);

                List<string> items = new List<string>();
                string query12 = " ###QUERYFILTRO### ";
                // The search text starts with a space, so " ###QUERYFILTRO### " becomes the filter
                // SQL followed by one trailing space.
                query12 = query12.Replace(" ###QUERYFILTRO###", sqlFiltro);
                using (DbCommand cmd = database.GetSqlStringCommand(query12))
                {
                    using (IDataReader reader = database.ExecuteReader(cmd))
                    {
                        while (reader.Read())
                        {
                            // Codes are added as read, so a filter that returns an item more than
                            // once adds it more than once. The batch itself uses DISTINCT on the
                            // same filter.
                            items.Add(DataUtils.ReadString(reader["ItemCode"], true));
                        }
                    }
                }

                string[] itemCodes = items.ToArray();
                Logger.Log("4S - creaReportDifferenze: ItemCodes:  " + itemCodes.Length.ToString());

                //Salvataggio giacenza in tabella
                Logger.Log("4S - GetGiacenzaDettaglio4S: INIZIO");
                // The stock detail is saved under TICKS before the batch runs. The batch's second
                // branch reads PELBEVO_TMPGIACDETERP only where Tick equals this same value.
                GetGiacenzaDettaglio4S(itemCodes, sMag, TICKS, dataInv);
                Logger.Log("4S - GetGiacenzaDettaglio4S: FINE");

                string query13 = @"DELETE FROM PELBEVO_Tmp_Rep_INVENTARIO WHERE TICKS < ";
                DateTime date = System.DateTime.Today;
                date = date.AddDays(-1);
                // TICKS values are local DateTime ticks, so a plain numeric comparison works as a
                // time cutoff. Run at any hour today, the cutoff is midnight at the start of
                // yesterday, so rows written yesterday or today survive and older ones are
                // deleted, including those of other runs.
                string query3 = query13 + date.Ticks.ToString();
                using (DbCommand cmd = database.GetSqlStringCommand(query3))
                {
                    database.ExecuteNonQuery(cmd, transaction);
                }

#region query giacenza
                // The batch builds #TempFiltro from the filter SQL and #TempArt with item
                // attributes and 16 characteristic codes and names. #qtaliste holds net movements
                // (entrate minus uscite) per item, size and warehouse. TempGiac joins both sources
                // to the size tables, so rows without a matching size are dropped. MISURA is the
                // two-digit size index plus its label, e.g. index 3 gives "03 - " followed by the
                // label. The insert computes QtyDiff as Rilevato minus summed Quantity. Rilevato 5
                // against stock 8 gives QtyDiff -3, QtyNegDiff 3 and QtyPosDiff 0. At price 10
                // that gives ListPriceDiff -30 and ListPriceNegDiff 30.
                string query4 = @" Select * into #TempFiltro from (
 ###QUERYFILTRO###) AS tmp_FILTRO
 
 
select * into #TempArt from (
SELECT s1.codtagope, S1.REFERENZA,S1.COLORE,S1.VARIANTE,S1.CAMPACQU,M.FirmName,FR.CardName,s1.ItemCode,
GR.ItmsGrpNam,[CARA01],[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],[CARA10],[CARA11],[CARA12],
[CARA13],[CARA14],[CARA15],[CARA16],isnull(C1.NAME,'') as [DESCARA01],isnull(C2.NAME ,'')as [DESCARA02],isnull(C3.NAME ,'')as [DESCARA03],
isnull(C4.NAME ,'')as [DESCARA04],isnull(C5.NAME ,'')as [DESCARA05]
,isnull(C6.NAME ,'')as [DESCARA06],isnull(C7.NAME ,'')as [DESCARA07],isnull(C8.NAME ,'')as [DESCARA08],isnull(C9.NAME ,'')as [DESCARA09]
,isnull(C10.NAME ,'')as [DESCARA10],isnull(C11.NAME ,'')as [DESCARA11],isnull(C12.NAME ,'')as [DESCARA12],isnull(C13.NAME ,'')as [DESCARA13]
,isnull(C14.NAME ,'')as [DESCARA14],isnull(C15.NAME ,'')as [DESCARA15],isnull(C16.NAME ,'')as [DESCARA16],isnull(COL_FORN, '') as [COL_FORN]
FROM OITM AS C  with (nolock) 
JOIN PELBEVO_OITM_S1 AS S1  with (nolock) ON C.ItemCode=S1.ItemCode
JOIN OMRC AS M  with (nolock) ON C.FirmCode=M.FirmCode
LEFT OUTER JOIN OCRD As FR  with (nolock) ON C.CardCode=FR.CardCode
LEFT OUTER JOIN OITB As GR  with (nolock) ON C.ItmsGrpCod=GR.ItmsGrpCod
LEFT JOIN PELBEVO_CARA01 C1 with (nolock)  on C1.Code = S1.CARA01
LEFT JOIN PELBEVO_CARA02 C2 with (nolock)  on C2.Code = S1.CARA02
LEFT JOIN PELBEVO_CARA03 C3  with (nolock) on C3.Code = S1.CARA03
LEFT JOIN PELBEVO_CARA04 C4  with (nolock) on C4.Code = S1.CARA04
LEFT JOIN PELBEVO_CARA05 C5 with (nolock)  on C5.Code = S1.CARA05
LEFT JOIN PELBEVO_CARA06 C6 with (nolock)  on C6.Code = S1.CARA06
LEFT JOIN PELBEVO_CARA07 C7  with (nolock) on C7.Code = S1.CARA07
LEFT JOIN PELBEVO_CARA08 C8  with (nolock) on C8.Code = S1.CARA08
LEFT JOIN PELBEVO_CARA09 C9  with (nolock) on C9.Code = S1.CARA09
LEFT JOIN PELBEVO_CARA10 C10  with (nolock) on C10.Code = S1.CARA10
LEFT JOIN PELBEVO_CARA11 C11  with (nolock) on C11.Code = S1.CARA11
LEFT JOIN PELBEVO_CARA12 C12  with (nolock) on C12.Code = S1.CARA12
LEFT JOIN PELBEVO_CARA13 C13  with (nolock) on C13.Code = S1.CARA13
LEFT JOIN PELBEVO_CARA14 C14  with (nolock) on C14.Code = S1.CARA14
LEFT JOIN PELBEVO_CARA15 C15  with (nolock) on C15.Code = S1.CARA15
LEFT JOIN PELBEVO_CARA16 C16  with (nolock) on C16.Code = S1.CARA16
where c.itemcode in (Select distinct Itemcode from #TempFiltro)
Group By  S1.REFERENZA, S1.COLORE, S1.VARIANTE, S1.CAMPACQU, M.FirmName, 
FR.CardName, S1.ItemCode, GR.ItmsGrpNam,  S1.CODTAGOPE,[CARA01] ,[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],
[CARA10],[CARA11],[CARA12],[CARA13],[CARA14],[CARA15],[CARA16],C1.NAME, C2.NAME,C3.NAME,
C4.NAME,C5.NAME,C6.NAME,C7.NAME,C8.NAME,C9.NAME,C10.NAME,C11.NAME,C12.NAME,C13.NAME,
C14.NAME,C15.NAME,C16.NAME,COL_FORN ) as tmp;

select * into #qtaliste from 
(
select SUM(entrate - uscite)as qtalst,
itemcode, indtag, whscode as mag from pelbevo_liste with (nolock) 
where Tipo in ( ##tipi## )
and itemcode in (select distinct itemcode from #TempArt)
##filtroliste## 
Group by ItemCode,Indtag, whscode 
) As ABC;

with TempGiac as (
SELECT '(G) GIACENZA' AS entita, -1 as idinv,  A1.INDTAG, RIGHT('00' +  CONVERT(VARCHAR,TR.INDTAG), 2) + ' - ' + TB.MISURA AS MISURA ,
A1.qtalst As Quantity,0 as Rilevato, B1.REFERENZA,B1.COLORE,B1.VARIANTE,B1.CAMPACQU,B1.FirmName as Brand,B1.CardName as Fornitore,
B1.ItemCode, B1.ItmsGrpNam as GrpArticolo, @whscode as Magazzino,
[CARA01],[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],[CARA10],[CARA11],[CARA12],
[CARA13],[CARA14],[CARA15],[CARA16],@ticks as ticks,
[DESCARA01],[DESCARA02],[DESCARA03],[DESCARA04],[DESCARA05],[DESCARA06],[DESCARA07],[DESCARA08],[DESCARA09],[DESCARA10],
[DESCARA11],[DESCARA12],[DESCARA13],[DESCARA14],[DESCARA15],[DESCARA16],[COL_FORN]
FROM #qtaliste  AS A1
JOIN #tempart AS B1 ON A1.ItemCode=B1.Itemcode
JOIN PELBEVO_TAG_OPT AS T  with (nolock) ON T.CODTAGOPE=B1.CODTAGOPE
JOIN PELBEVO_TAG_OPR AS TR  with (nolock) ON TR.CODTAGOPE=T.CODTAGOPE AND TR.CODNAZ=T.CODNAZ AND TR.INDTAG=A1.INDTAG
JOIN PELBEVO_TAG_RIG As TB  with (nolock) ON TB.CODTAG=T.CODTAG AND TB.CODNAZ=T.CODNAZ AND TB.INDTAG=TR.INDTAG
UNION ALL
SELECT '(G) GIACENZA' AS entita, -1 as idinv,  A1.INDTAG, RIGHT('00' +  CONVERT(VARCHAR,TR.INDTAG), 2) + ' - ' + TB.MISURA AS MISURA ,
A1.qta As Quantity, A1.Rilevato, B1.REFERENZA,B1.COLORE,B1.VARIANTE,B1.CAMPACQU,B1.FirmName as Brand,B1.CardName as Fornitore,
B1.ItemCode, B1.ItmsGrpNam as GrpArticolo, @whscode as Magazzino,
[CARA01],[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],[CARA10],[CARA11],[CARA12],
[CARA13],[CARA14],[CARA15],[CARA16],@ticks as ticks,
[DESCARA01],[DESCARA02],[DESCARA03],[DESCARA04],[DESCARA05],[DESCARA06],[DESCARA07],[DESCARA08],[DESCARA09],[DESCARA10],
[DESCARA11],[DESCARA12],[DESCARA13],[DESCARA14],[DESCARA15],[DESCARA16],[COL_FORN]
FROM (
select itemcode, indtag, mag, sum(rilevato) as rilevato, sum(qta) as qta from (
select  AX.itemcode, AX.indtag, @whscode as mag, 0 as rilevato,  qta from PELBEVO_TMPGIACDETERP AX
where Tick = @ticks
union all 
select  BX.itemcode, BX.indtag, @whscode as mag, rilevato,  0 as qta  
from PELBEVO_inventario_r BX  with (nolock) where  idinv=@idinv
) as t1
group by itemcode, indtag, mag
) AS A1
 JOIN #tempart AS B1 ON A1.ItemCode=B1.Itemcode
 JOIN PELBEVO_TAG_OPT AS T  with (nolock) ON T.CODTAGOPE=B1.CODTAGOPE
 JOIN PELBEVO_TAG_OPR AS TR with (nolock)  ON TR.CODTAGOPE=T.CODTAGOPE AND TR.CODNAZ=T.CODNAZ AND TR.INDTAG=A1.INDTAG
 JOIN PELBEVO_TAG_RIG As TB  with (nolock) ON TB.CODTAG=T.CODTAG AND TB.CODNAZ=T.CODNAZ AND TB.INDTAG=TR.INDTAG
)

  INSERT INTO PELBEVO_Tmp_Rep_INVENTARIO (entita, idinv, INDTAG, MISURA, Qty, QtyInvnt, ListPriceInvnt, QtyDiff,ListPriceDiff, QtyPosDiff,  ListPricePosDiff, QtyNegDiff, ListPriceNegDiff, LstPrice, Referenza, Colore,
   Variante, CampAcquisti, Brand, Fornitore, ItemCode, ItemName, GrpArticolo, Magazzino, 
    [CARA01] ,[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],[CARA10],[CARA11],[CARA12],[CARA13],
    [CARA14],[CARA15],[CARA16],TICKS, [DESCARA01],[DESCARA02],[DESCARA03],[DESCARA04],[DESCARA05],
[DESCARA06],[DESCARA07],[DESCARA08],[DESCARA09],[DESCARA10],[DESCARA11],[DESCARA12],[DESCARA13],[DESCARA14],[DESCARA15],[DESCARA16],[COL_FORN]) 

Select entita, idinv, indtag, misura, qta, rilevato, ListPriceRilevato, qtyDiff, ListPriceDiff,
CASE WHEN qtyDiff >=0 THEN qtyDiff  ELSE 0 END AS qtyPosDiff,
CASE WHEN qtyDiff >=0 THEN ListPriceDiff ELSE 0 END AS ListPricePosDiff, 
CASE WHEN qtyDiff <0 THEN ABS(qtyDiff)  ELSE 0 END AS qtyNegDiff,
CASE WHEN qtyDiff <0 THEN ABS(ListPriceDiff) ELSE 0 END AS ListPriceNegDiff, 
price, referenza,colore,variante,campacqu,brand,fornitore,itemcode,itemname,grparticolo, magazzino,
[CARA01] ,[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],
[CARA10],[CARA11],[CARA12],[CARA13],[CARA14],[CARA15],[CARA16],
@ticks as TICKS, [DESCARA01],[DESCARA02],[DESCARA03],[DESCARA04],[DESCARA05],
[DESCARA06],[DESCARA07],[DESCARA08],[DESCARA09],[DESCARA10],[DESCARA11],[DESCARA12],[DESCARA13],[DESCARA14],[DESCARA15],[DESCARA16],[COL_FORN]
FROM
(
select entita, idinv, indtag, misura,sum(qta) as qta, sum(rilevato) as rilevato, sum(ListPriceRilevato) as  ListPriceRilevato, 
sum(qtyDiff)as qtyDiff,sum(ListPriceDiff) as ListPriceDiff,
sum(price) as price, referenza,colore,variante,campacqu,brand,fornitore,itemcode,itemname,grparticolo, magazzino,
[CARA01] ,[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],
[CARA10],[CARA11],[CARA12],[CARA13],[CARA14],[CARA15],[CARA16],
@ticks as TICKS, [DESCARA01],[DESCARA02],[DESCARA03],[DESCARA04],[DESCARA05],
[DESCARA06],[DESCARA07],[DESCARA08],[DESCARA09],[DESCARA10],[DESCARA11],[DESCARA12],[DESCARA13],[DESCARA14],[DESCARA15],[DESCARA16],[COL_FORN]
FROM
(
SELECT entita,idinv,indtag,misura, sum(ISNULL(Quantity,0)) as Qta, sum(ISNULL(Quantity,0)*isnull(price,0)) Price,
ISNULL(Rilevato,0) AS Rilevato, ISNULL(Rilevato,0)*isnull(price,0) As ListPriceRilevato, (ISNULL(Rilevato,0)-sum(ISNULL(Quantity,0))) As QtyDiff, 
(ISNULL(Rilevato,0)-sum(ISNULL(Quantity,0)))*isnull(price,0) As ListPriceDiff,referenza,colore,
variante,campacqu,brand,fornitore,TempGiac.ITEMCODE,OITM.ITEMNAME,grparticolo, magazzino,
[CARA01] ,[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],[CARA10],[CARA11],[CARA12],[CARA13],[CARA14],[CARA15],[CARA16] 
,@ticks as TICKS, [DESCARA01],[DESCARA02],[DESCARA03],[DESCARA04],[DESCARA05],
[DESCARA06],[DESCARA07],[DESCARA08],[DESCARA09],[DESCARA10],[DESCARA11],[DESCARA12],[DESCARA13],[DESCARA14],[DESCARA15],[DESCARA16],[COL_FORN]
 from TempGiac with (nolock) 
 LEFT OUTER JOIN  OITM  with (nolock) ON OITM.ItemCode=TempGiac.ItemCode
 LEFT OUTER JOIN ITM1 PR with (nolock)  ON TempGiac.ITEMCODE=PR.ITEMCODE AND PRICELIST=##listino## 
group by entita, idinv, indtag,misura,referenza,colore, variante,campacqu,brand,fornitore,TempGiac.ITEMCODE,OITM.ITEMNAME,grparticolo, rilevato,price, magazzino,
[CARA01] ,[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],
[CARA10],[CARA11],[CARA12],[CARA13],[CARA14],[CARA15],[CARA16] , [DESCARA01],[DESCARA02],[DESCARA03],[DESCARA04],[DESCARA05],
[DESCARA06],[DESCARA07],[DESCARA08],[DESCARA09],[DESCARA10],[DESCARA11],[DESCARA12],[DESCARA13],[DESCARA14],[DESCARA15],[DESCARA16],[COL_FORN]
) AS AB
group by entita,idinv, referenza,colore, indtag,misura, variante,campacqu,brand,fornitore,itemcode,itemname,grparticolo, magazzino,
[CARA01] ,[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],
[CARA10],[CARA11],[CARA12],[CARA13],[CARA14],[CARA15],[CARA16], [DESCARA01],[DESCARA02],[DESCARA03],[DESCARA04],[DESCARA05],
[DESCARA06],[DESCARA07],[DESCARA08],[DESCARA09],[DESCARA10],[DESCARA11],[DESCARA12],[DESCARA13],[DESCARA14],[DESCARA15],[DESCARA16],[COL_FORN]
) AS ABB
group by entita, idinv, referenza,colore, indtag,misura,qta, rilevato, price,ListPriceRilevato, qtyDiff,ListPriceDiff,
variante,campacqu,brand,fornitore,itemcode,itemname,grparticolo, magazzino,
[CARA01] ,[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],
[CARA10],[CARA11],[CARA12],[CARA13],[CARA14],[CARA15],[CARA16], [DESCARA01],[DESCARA02],[DESCARA03],[DESCARA04],[DESCARA05],
[DESCARA06],[DESCARA07],[DESCARA08],[DESCARA09],[DESCARA10],[DESCARA11],[DESCARA12],[DESCARA13],[DESCARA14],[DESCARA15],[DESCARA16],[COL_FORN]
Order By Referenza, Misura ";
                // The filter SQL sits in query4 after "(" and a newline, on a line that starts
                // with a space, so this search text with its leading space matches.
                query4 = query4.Replace(" ###QUERYFILTRO###", sqlFiltro);

                //filtro per la PELBEVO_INVENTARIO_R
                string filtrinAgg = "", filtrinAggIfr = "", filtrinAggListe = "";

                if (dataInv.Equals(""))
                {
                    // With no inventory date, filtrinAggListe stays empty, so #qtaliste sums
                    // movements of every date.
                    filtrinAgg = " DataInv=getdate() ";
                }
                else
                {
                    // @dataInv is bound as a string and compared to DocDate, so SQL Server must
                    // convert the caller's date text. A format it cannot read fails the batch.
                    filtrinAgg = " DataInv=@dataInv ";
                    filtrinAggIfr = " and B.docdate<=@dataInv";
                    filtrinAggListe = "and DocDate<=@dataInv";
                }

                //aggiungo il magazzino ai filtri che popolano la tabella del report
                if (filtroInv.Magazzini.Count != 0)
                {
                    // When the filter lists warehouses, filtrinAggListe gets no warehouse
                    // condition, so #qtaliste sums movements across all warehouses. Every output
                    // row is still labelled with @whscode, the single sMag code.
                    filtrinAgg = filtrinAgg + " and B.LocCode in " + articoliBL.GetListaMagazzini(filtroInv);
                }
                else
                {
                    filtrinAgg = filtrinAgg + " and IR.IdInv=" + idinv.ToString();
                    filtrinAggIfr += " and ISNULL(B.LocCode,'0')=@whscode";
                    // Without filter warehouses, movements are limited to @whscode, the code read
                    // from the inventory header.
                    filtrinAggListe += " and whscode=@whscode";
                }

                //poste escluse solo giacente
                query4 = query4.Replace("##NOGIAC##", "LEFT OUTER ");

                //poste escluse anche senza giacenza ma non inventariate
                if (conCodIni)
                {
                    query4 = query4.Replace("##ALLINVENT##", "LEFT OUTER ");
                }
                else
                {
                    query4 = query4.Replace("##ALLINVENT##", "");
                }

                // The price list becomes the @listino parameter, matched against PRICELIST in the
                // ITM1 join. Items without a price row get price 0 through isnull, so their value
                // columns are 0.
                query4 = query4.Replace("##listino##", "@listino");
                query4 = query4.Replace("##filtro##", filtrinAgg);
                query4 = query4.Replace("##filtrowhs##", filtrinAggIfr);
                query4 = query4.Replace("##filtroliste##", filtrinAggListe);

                string tipi = "";
                if (tipi.Equals(""))
                {
                    // These Tipo values are inserted verbatim into the IN list that limits which
                    // pelbevo_liste rows #qtaliste sums.
                    tipi = "10001,10005";
                }

                query4 = query4.Replace("##tipi##", tipi);
                query4 = query4.Replace("##ID_SERBAR##", SERBAR);
#endregion

                using (DbCommand cmdr = database.GetSqlStringCommand(query4))
                {
                    database.AddInParameter(cmdr, "ticks", DbType.Int64, TICKS);
                    database.AddInParameter(cmdr, "whscode", DbType.String, sMag);
                    database.AddInParameter(cmdr, "idinv", DbType.Int32, idinv);
                    database.AddInParameter(cmdr, "listino", DbType.String, listino);
                    database.AddInParameter(cmdr, "dataInv", DbType.String, dataInv);
                    // CommandTimeout is in seconds, giving the whole batch up to 500 seconds
                    // before it fails and rolls back.
                    cmdr.CommandTimeout = 500;
                    database.ExecuteNonQuery(cmdr, transaction);
                }
                // The commit publishes the purge and the insert together, so a caller holding the
                // returned key sees either all of this run's rows or none.
                transaction.Commit();
            }
            catch (Exception ex)
            {
                Logger.Log("creaReportDifferenze: " + ex.Message.ToString());
                TICKS = -1;
                // Rollback undoes both the purge and any rows inserted, and the exception is
                // thrown on to the caller.
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                // The connection is closed and disposed on both the success path and the failure
                // path.
                connection.Close();
                connection.Dispose();
            }
            Logger.Log("ticks: " + TICKS.ToString());
            return TICKS;
        }

        /// <summary>
        /// The method returns true when it finishes. Any error is thrown again as a new Exception
        /// with the original message appended, so a caller does not receive false. It uses no
        /// transaction, so rows already updated stay changed if a later row fails.
        /// </summary>
        private bool updateRepInventario(long TICKS)
        {
            bool Ok = true;

            DataTable Rep = new DataTable();
            Rep.TableName = "REP";
            try
            {
                // The inner join keeps only report rows that also have a counted row for the same
                // item, size and inventory. Rows with no stock, or with a nonzero count, are
                // selected. Rows with stock but a zero count are left as inserted.
                string query0 = @"select A.ID, A.IDINV, A.IndTag, A.Itemcode, A.QtyInvnt, B.DataInv, B.whscode    
                from PELBEVO_Tmp_Rep_INVENTARIO A  with (nolock) 
                inner join PELBEVO_INVENTARIO_R B  with (nolock)  ON B.Itemcode =  A.ItemCode and B.IndTag = A.INDTAG and A.IDINV = B.IDInv                
                where TICKS = @tick and (qty = 0 or QtyInvnt <> 0 )";

                using (DbCommand cmd0 = database.GetSqlStringCommand(query0))
                {
                    database.AddInParameter(cmd0, "tick", DbType.Int64, TICKS);
                    using (IDataReader reader = database.ExecuteReader(cmd0))
                    {
                        Rep.Load(reader);
                    }
                }
                // The casts require IndTag as int, DataInv as a non-null DateTime, whscode as
                // string and QtyInvnt as decimal. Any other stored type throws and aborts the
                // remaining rows.
                for (int i = 0; i < Rep.Rows.Count; i++)
                {
                    string Itemcode = (string)Rep.Rows[i]["Itemcode"];
                    int IndTag = (int)Rep.Rows[i]["IndTag"];
                    string dataIt = System.DateTime.Now.ToString("yyyyMMdd");
                    DateTime dtlast = (DateTime)Rep.Rows[i]["DataInv"];
                    string dataLast = dtlast.ToString("yyyyMMdd");
                    string whscode = (string)Rep.Rows[i]["whscode"];
                    // Stock is recomputed from movements up to the row's own inventory date,
                    // formatted as yyyyMMdd, in that row's warehouse. The result becomes the new
                    // Qty.
                    decimal giaDaMov = getInventoryForItem(Itemcode, IndTag, dataLast, whscode);
                    decimal Giac = (decimal)Rep.Rows[i]["QtyInvnt"];

                    #region query update
                    string query = @"UPDATE [dbo].[PELBEVO_Tmp_Rep_INVENTARIO] set 
                        [Qty] = @OnHandBefRett, 
                        [QtyDiff] = @QtyDiff, 
                        [QtyPosDiff] = @QtyPosDiff, 
                        [QtyNegDiff] = @QtyNegDiff 
                        where  TICKS = @chiave and ItemCode=@Itemcode and IndTag=@IndTag ";
                    #endregion
                    using (DbCommand cmd2 = database.GetSqlStringCommand(query))
                    {
                        database.AddInParameter(cmd2, "chiave", DbType.Int64, TICKS);
                        database.AddInParameter(cmd2, "Itemcode", DbType.String, Itemcode);
                        database.AddInParameter(cmd2, "IndTag", DbType.Int32, IndTag);
                        database.AddInParameter(cmd2, "OnHandBefRett", DbType.Decimal, giaDaMov);
                        // With non-negative stock, the gap splits into one positive part and a
                        // zero. Counted 4 against stock 6 gives QtyDiff -2, QtyNegDiff 2 and
                        // QtyPosDiff 0.
                        if (giaDaMov >= 0)
                        {
                            database.AddInParameter(cmd2, "QtyDiff", DbType.Decimal, Giac - giaDaMov);
                            database.AddInParameter(cmd2, "QtyNegDiff", DbType.Decimal, Math.Max(giaDaMov - Giac, 0));
                            database.AddInParameter(cmd2, "QtyPosDiff", DbType.Decimal, Math.Max(Giac - giaDaMov, 0));
                        }
                        else
                        {
                            // With negative stock, the whole gap is written as positive. Counted 3
                            // against stock -2 gives QtyDiff 5, QtyPosDiff 5 and QtyNegDiff 0.
                            database.AddInParameter(cmd2, "QtyDiff", DbType.Decimal, Giac - giaDaMov);
                            database.AddInParameter(cmd2, "QtyPosDiff", DbType.Decimal, Giac - giaDaMov);
                            database.AddInParameter(cmd2, "QtyNegDiff", DbType.Decimal, 0);
                        }
                        // When both counted and stock are zero, the row is left as inserted. The
                        // update matches every row under this key with the same item and size.
                        // Only the quantity columns change, and the ListPrice columns keep the
                        // values from the insert.
                        if (Giac != 0 || giaDaMov != 0)
                        {
                            database.ExecuteNonQuery(cmd2);
                        }
                    }
                }

                // The cleanup covers every row under the key, including rows the select above
                // skipped, whenever both stock and counted quantity are zero.
                string query2 = @"DELETE from [dbo].[PELBEVO_Tmp_Rep_INVENTARIO] where  TICKS = @chiave and Qty=0 and QtyInvnt=0 ";

                using (DbCommand cmd3 = database.GetSqlStringCommand(query2))
                {
                    database.AddInParameter(cmd3, "chiave", DbType.Int64, TICKS);
                    database.ExecuteNonQuery(cmd3);
                }                
            }
            catch (Exception ex)
            {
                Ok = false;
                throw new Exception("Errore nel controllo updateRepInventario " + ex.Message);
            }

            return Ok;
        }
    }
}
