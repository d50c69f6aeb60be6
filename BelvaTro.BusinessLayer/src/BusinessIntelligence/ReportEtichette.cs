/*
 * Builds stock rows for label printing and starts label preparation from them. CreaReport
 * assembles one SQL batch, with the item filter and an optional warehouse filter spliced in as
 * text. The batch copies the matching items into temp tables and totals stock per item, warehouse
 * and size from several movement sources. It writes the non-zero totals into
 * PELBEVO_Tmp_Rep_VENDETT, each tagged with a tick value, and then passes that same tick to
 * EtichetteBL so only this run's rows are used. GetItemCodes turns a reference prefix into a
 * quoted list for the item filter, and GetLayout reads the label layouts that can be chosen.
 */
using System;
using System.Data;
using BelvaTro.BusinessObjects;
using System.Data.Common;
using BelvaTro.Common.Business;

using Microsoft.Practices.EnterpriseLibrary.Data;

namespace BelvaTro.BusinessLayer.BusinessIntelligence
{
    /// <summary>
    /// Every method uses the inherited database member, so it must be set before any call;
    /// CreaReport passes it on to the other business objects it uses.
    /// </summary>
    public class ReportEtichette : BaseBL
    {

        /// <summary>
        /// Returns true once the insert batch has run and label preparation has been called; there
        /// is no try block, so a failing command or a null request or filter throws to the caller
        /// instead of returning false.
        /// </summary>
        public virtual bool CreaReport(RichiestaStampaEtichette orich)
        {
            bool ok = false;


                // ArticoliBL is taken from the shared BLManager and given this instance's database
                // before it builds filter text.
                BLManager bm = BLManager.GetInstance();
                ArticoliBL artBL = bm.GetBusinessManager<ArticoliBL>();

                artBL.SetDatabase(this.database);

                // The batch has one statement order that must be kept: the filter query fills
                // #TempFiltro; #TempArt then joins item master data to those item codes, turning
                // missing characteristic names into empty strings; TempGiac unions the movement
                // sources, where oivl with pelbevo_oinm_ana gives inflows and outflows, sales rows
                // give outflows for TipRiga 'V' and inflows for 'R' (only when AGGMAG = -1),
                // pelbevo_Cvis rows with stato 'A' give outflows, and PELBEVO_LISTE brings its own
                // quantities. The final INSERT regroups, fills unused report columns with
                // constants and drops totals equal to zero.
                string sqlI = @"Select * into #TempFiltro from (
                 ###QUERYFILTRO###) AS tmp_FILTRO
                 
                 
                select * into #TempArt from (
                SELECT s1.codtagope,
                S1.REFERENZA,S1.COLORE,S1.VARIANTE,S1.CAMPACQU,
                M.FirmName,
                FR.CardCode, FR.CardName,
                s1.Ref_forn, s1.Col_Forn,
                s1.ItemCode,c.ItemName,
                GR.ItmsGrpCod,
                GR.ItmsGrpNam,
                [CARA01],isnull(c01.name,'') c01,[CARA02],isnull(c02.name,'') c02,
                [CARA03],isnull(c03.name,'') c03,
                [CARA04],isnull(c04.name,'') c04,[CARA05],isnull(c05.name,'') c05,[CARA06],
                isnull(c06.name,'') c06,
                [CARA07],isnull(c07.name,'') c07,[CARA08],isnull(c08.name,'') c08,[CARA09],
                isnull(c09.name,'') c09,
                [CARA10],isnull(c10.name,'') c10,[CARA11],isnull(c11.name,'') c11,[CARA12],
                isnull(c12.name,'') c12,
                [CARA13],isnull(c13.name,'') c13,[CARA14],isnull(c14.name,'') c14,[CARA15],
                isnull(c15.name,'') c15,
                [CARA16],isnull(c16.name,'') c16
                FROM
                OITM AS C 
                JOIN
                PELBEVO_OITM_S1 AS S1 ON C.ItemCode=S1.ItemCode
                JOIN
                OMRC AS M ON C.FirmCode=M.FirmCode
                LEFT OUTER JOIN
                OCRD As FR ON C.CardCode=FR.CardCode
                LEFT OUTER JOIN
                OITB As GR ON C.ItmsGrpCod=GR.ItmsGrpCod
                left join pelbevo_cara01 c01 on s1.cara01=c01.code 
                left join pelbevo_cara02 c02 on s1.cara02=c02.code 
                left join pelbevo_cara03 c03 on s1.cara03=c03.code 
                left join pelbevo_cara04 c04 on s1.cara04=c04.code 
                left join pelbevo_cara05 c05 on s1.cara05=c05.code 
                left join pelbevo_cara06 c06 on s1.cara06=c06.code 
                left join pelbevo_cara07 c07 on s1.cara07=c07.code 
                left join pelbevo_cara08 c08 on s1.cara08=c08.code 
                left join pelbevo_cara09 c09 on s1.cara09=c09.code 
                left join pelbevo_cara10 c10 on s1.cara10=c10.code 
                left join pelbevo_cara11 c11 on s1.cara11=c11.code 
                left join pelbevo_cara12 c12 on s1.cara12=c12.code 
                left join pelbevo_cara13 c13 on s1.cara13=c13.code 
                left join pelbevo_cara14 c14 on s1.cara14=c14.code 
                left join pelbevo_cara15 c15 on s1.cara15=c15.code 
                left join pelbevo_cara16 c16 on s1.cara16=c16.code 
                where c.itemcode in (Select distinct Itemcode from #TempFiltro)
                Group By  S1.REFERENZA, S1.COLORE, S1.VARIANTE, S1.CAMPACQU, M.FirmName, 
                FR.CardCode, FR.CardName, 
                s1.Ref_forn, s1.Col_Forn,
                S1.ItemCode,C.ItemName, GR.ItmsGrpCod, 
                GR.ItmsGrpNam,  S1.CODTAGOPE,
                [CARA01] ,c01.name,[CARA02],c02.name,[CARA03],c03.name,[CARA04],c04.name,
                [CARA05],c05.name,[CARA06],c06.name,[CARA07],c07.name,[CARA08],c08.name,
                [CARA09],c09.name,[CARA10],c10.name,[CARA11],c11.name,[CARA12],c12.name,
                [CARA13],c13.name,[CARA14],c14.name,[CARA15],c15.name,[CARA16], c16.name ) as tmp;

                with TempGiac as (




select  A.Magazzino, A.DesMagazzino, A.Misura, A.IndTag, SUM(isnull(Entrate,0)-isnull(Uscite,0) ) as Giacenza,
                C.REFERENZA,C.COLORE,C.VARIANTE,C.CAMPACQU,C.FirmName as Brand,
                C.Cardcode as CodFornitore,c.Ref_Forn as RefFornitore,
                C.Col_Forn as DescColore,
                C.CardName as Fornitore,
                C.ItemCode,C.ItemName,
                C.ItmsGrpNam as GrpArticolo,
                c.CODTAGOPE,
                [C01],[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09],[C10],[C11],[C12],
                [C13],[C14],[C15],[C16]
                ,@tick as ticks
                        from (
                                    select 
	                                 m.ItemCode
                                    ,loccode as Magazzino
                                    ,h.WhsName as DesMagazzino
                                    ,tg.Misura as Misura
                                    ,a.InQty as Entrate
                                    ,a.OutQty as Uscite                                  
                                    ,a.IndTag as IndTag                                   
                                    from oivl m
                                    left outer join pelbevo_oinm_ana a on m.TransSeq=a.TransNum
                                    Left outer join OWHS h on h.WhsCode = loccode                                   
                                    left outer join PELBEVO_OITM_S1 S1 ON S1.ItemCode=m.ItemCode
                                    left outer join PELBEVO_TAGLIE tg on tg.CodTagOpe=s1.CodTagOpe and tg.IndTag=a.IndTag

                                    union all

                                    select
                                    r.ItemCode                                   
                                    ,t.CodMag as Magazzino
                                    ,h.WhsName as DesMagazzino
                                    , tg.Misura as Misura
                                    , 0 as Entrate
                                    ,Qta as Uscite                                  
                                    , r.INDTAG as Indatg                                 
                                    from pelbevo_ven_r r
                                    left outer join pelbevo_ven_t t on t.ID=r.ID_TESTATA 
                                    Left outer join OWHS h on h.WhsCode = t.CodMag              
                                    left outer join PELBEVO_OITM_S1 S1 ON S1.ItemCode=r.ItemCode
                                    left outer join PELBEVO_TAGLIE tg on tg.CodTagOpe=s1.CodTagOpe and tg.IndTag=r.IndTag
                                    where TipRiga='V' AND r.AGGMAG = -1 

                                    union all

                                    select
                                    r.ItemCode                                  
                                    ,t.CodMag as Magazzino
                                    ,h.WhsName As DesMagazzino
                                    , tg.Misura as Misura
                                    , Qta as Entrate
                                    ,0 as Uscite                                 
                                    , r.INDTAG as Indatg                                 
                                    from pelbevo_ven_r r
                                    left outer join pelbevo_ven_t t on t.ID=r.ID_TESTATA 
                                    Left outer join OWHS h on h.WhsCode = t.CodMag              
                                    left outer join PELBEVO_OITM_S1 S1 ON S1.ItemCode=r.ItemCode
                                    left outer join PELBEVO_TAGLIE tg on tg.CodTagOpe=s1.CodTagOpe and tg.IndTag=r.IndTag
                                    where TipRiga='R' AND r.AGGMAG = -1 

                                     union all 

                                    select
                                    r.ItemCode 
                                    ,t.CodMag as Magazzino
                                    ,h.WhsName as DesMagazzino
                                    , tg.Misura as Misura
                                    , 0 as Entrate
                                    ,Qta as Uscite                                  
                                    , r.INDTAG as Indatg                                
                                    from pelbevo_Cvis_r r
                                    left outer join pelbevo_Cvis_t t on t.Id_locale=r.Id_Locale
                                    Left outer join OWHS h on h.WhsCode = t.CodMag        
                                    left outer join PELBEVO_OITM_S1 S1 ON S1.ItemCode=r.ItemCode
                                    left outer join PELBEVO_TAGLIE tg on tg.CodTagOpe=s1.CodTagOpe and tg.IndTag=r.IndTag
                                    where r.AGGMAG = -1 AND  r.stato = 'A' 

                                    union all

			            --select ItemCode, PELBEVO_liste.WhsCode as Magazzino, h.WhsName as DesMagazzino, Misura, Entrate , Uscite, Indtag 
			            --from PELBEVO_LISTE  
                  --                  left outer join OWHS h on pelbevo_liste.whscode = h.WhsCode 

			            select PELBEVO_LISTE.ItemCode, PELBEVO_liste.WhsCode as Magazzino, h.WhsName as DesMagazzino, Misura, Entrate , Uscite, Indtag
			            from PELBEVO_LISTE  
                                    left outer join OWHS h on pelbevo_liste.whscode = h.WhsCode 
                                    left outer join PELBEVO_OITM_S1 s1 on s1.ItemCode = PELBEVO_LISTE.ItemCode

                            ) AS A
                JOIN #tempart AS C on A.ItemCode = C.ItemCode
                where 1=1 ##filtro##
                Group By REFERENZA, COLORE, VARIANTE, CAMPACQU, 
                FirmName, C.CardCode,Ref_Forn,Col_Forn,
                C.CardName,C.ItemCode,C.ItemName, ItmsGrpNam, A.Magazzino, A.DesMagazzino, A.IndTag, A.Misura,C.CODTAGOPE,
                [C01] ,[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09],
                [C10],[C11],[C12],[C13],[C14],[C15],[C16] 
                )
                
                  INSERT INTO PELBEVO_Tmp_Rep_VENDETT (ID, ID_Riga, Nome, Cognome, CodMagazzino, Magazzino, 
                  MagViaggiante, CodCollocaz, Collocazione, AddettoVendite, Misura, Qta, CostoUni, IndTag, codtagope,
                  QtaGiacenza, Referenza, Colore,
                   Variante, CampAcqu, Brand, ItemCode, ItemName, ItmsGrpNam, 
                       [CARA01] ,[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],[CARA10],[CARA11],
                    [CARA12],[CARA13],
                    [CARA14],[CARA15],[CARA16],TICK)
                     
                select 1 as ID, 1 as ID_Riga, '' as Nome, '' as Cognome, Magazzino, DesMagazzino, 
                '' as MagViaggiante, 0 as CodCollocaz, '' as Collocazione, '' As AddettoVendite,
                Misura, 0 as Qta, 0 as CostoUni, IndTag, CodTagOpe, Sum(Giacenza), referenza,colore,
	                variante,campacqu,brand,itemcode, Itemname, grparticolo,
                [C01] ,[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09],
                [C10],[C11],[C12],[C13],[C14],[C15],[C16]
                ,@tick
                 from TempGiac
                LEFT OUTER JOIN OWHS ON TempGiac.magazzino=OWHS.WhsCode
                group by referenza,colore,
	                variante,campacqu,brand,fornitore,TempGiac.itemcode,grparticolo,Magazzino, DesMagazzino,
	                   ItemName, WhsName, IndTag, CODTAGOPE, Misura,
                [C01] ,[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09],
                [C10],[C11],[C12],[C13],[C14],[C15],[C16] 
                Having SUM(Giacenza) <> 0
                order by referenza, colore, ItemName, TempGiac.Magazzino, DesMagazzino";
    

                string sqlF = "";
                // The appended conditions refer to an art alias and start with and, so the filter
                // text returned here must expose that alias and end in a where clause; its result
                // must also contain an Itemcode column, because #TempArt reads it from
                // #TempFiltro.
                string sqlFilter = artBL.GetQueryFiltro(orich.Filtro);

        
                // Optional reference prefix. Example: Referenza "AB" matches AB1 and AB2, giving "
                // and art.ItemCode in ('AB1', 'AB2')".
                if (!string.IsNullOrEmpty(orich.Referenza))
                {
                    string itemCodes = GetItemCodes(orich.Referenza);

                    if (!string.IsNullOrEmpty(itemCodes))
                    {
                        sqlFilter = sqlFilter + " and art.ItemCode in (" + itemCodes + ")";
                    }
                    else
                    {
                        // No matching items makes the filter always false, so nothing is inserted,
                        // yet CreaReport still returns true and still runs label preparation.
                        sqlFilter = sqlFilter + " and 1=0";
                    }
                }

                 // The search text starts with a space, which matches one of the spaces that
                 // indent the placeholder in the batch.
                 sqlI = sqlI.Replace(" ###QUERYFILTRO###", sqlFilter);
            

                    // The warehouse list is added to the where 1=1 inside TempGiac, so it limits
                    // movements before they are summed. Its text is placed right after "in", so
                    // GetListaMagazzini must supply the parentheses.
                    if (orich.Filtro.Magazzini.Count > 0)
                    {
                        sqlF = sqlF + " and Magazzino in " + artBL.GetListaMagazzini(orich.Filtro) + " ";
                    }


              // When no warehouse is chosen, sqlF is empty and "where 1=1" stays valid SQL.
              sqlI = sqlI.Replace("##filtro##", sqlF);

            // The tick tags every row this run inserts and is stored on the request, so later
            // steps read only these rows out of the shared temp report table.
            long ticks = DateTime.Now.Ticks;


                // scaricare query giacenze
                using (DbCommand dbCmd = database.GetSqlStringCommand(sqlI))
                {
                    // The whole batch, temp tables included, runs as one command under this
                    // 120-second limit.
                    dbCmd.CommandTimeout = 120;
                    // Binds @tick, which the batch uses both in TempGiac and in the final INSERT.
                    database.AddInParameter(dbCmd, "tick", DbType.Int64, ticks);

                    // The temp tables are created and used within this single command, so
                    // splitting the batch into separate calls could lose them between statements.
                    database.ExecuteNonQuery(dbCmd);
                    orich.ticks = ticks;
                    // ok is only reached after ExecuteNonQuery returns, so the check below is true
                    // whenever execution gets there.
                    ok = true;

                }


                //prelevo le giacenze per la stampa
                if (ok == true)
                {

                    // EtichetteBL is created directly rather than through BLManager and gets the
                    // same database, so it reads the rows just written.
                    EtichetteBL elb = new EtichetteBL();
                    elb.SetDatabase(this.database);

                    // Receives the tick and the request, which now also carries the tick in
                    // orich.ticks.
                    elb.PrepareLabelsFromSTPETI(ticks, orich);

                }

            return ok;


        }
      
        /// <summary>
        /// Returns the item codes whose referenza starts with the given text, as a comma-separated
        /// list of quoted SQL literals, or an empty string when none match. The prefix goes in as a
        /// parameter with % appended, so any wildcards in it still act as wildcards.
        /// </summary>
        public virtual string GetItemCodes(string referenza)
        {
            string res="";

            string sqlI = @"Select ItemCode 
                           from PELBEVO_OITM_S1
                           Where referenza like @referenza";

            using (DbCommand dbCmd = database.GetSqlStringCommand(sqlI))
            {
    

                database.AddInParameter(dbCmd, "referenza", DbType.String, referenza + "%");

                using (IDataReader dbReader = database.ExecuteReader(dbCmd))
                {
                    // The first code is written without a leading comma, and each later code adds
                    // ", " before its own quotes.
                    if (dbReader.Read())
                    {
                        // Single quotes are doubled so each code stays one literal, e.g. O'K
                        // becomes 'O''K'.
                        res = "'" + dbReader[0]?.ToString()?.Replace("'", "''") + "'";
                        while (dbReader.Read())
                        {
                            res = res + ", '" + dbReader[0]?.ToString()?.Replace("'", "''") + "'";
                        }
                    }
                }

            }

            return res;
        }

        /// <summary>
        /// Returns ID, Nome and Descrizione for the layouts with tipo 'I', TipoLayout 'C' and
        /// Group15 'True'; when none match, the table keeps those columns but has no rows.
        /// </summary>
        public virtual DataTable GetLayout( )
        {
            DataTable tbl =  new DataTable();

            string sqlI = @"select ID, Nome, Descrizione 
                             from pelbevo_layout 
                             where tipo='I' and TipoLayout='C' and Group15 = 'True'";

            using (IDataReader dbReader = database.ExecuteReader(CommandType.Text, sqlI))
            {
                // Load reads the whole reader, and the reader is disposed when the using block
                // ends.
                tbl.Load(dbReader);
            }

            return tbl;

        }



    }
}
