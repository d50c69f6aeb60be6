/*
 * Prepares label print jobs. PrepareLabelsFromSTPETI reads item, barcode, size and price data for
 * the rows staged under a ticks key and works out a sale price per row through GetDatiSve and
 * GetImportoRiga. It then hands the resulting StampaEticehtte to SetBCodeTempTable under the same
 * ticks. StampaByBL later turns the data staged for that ticks value into PDF bytes. The other
 * methods load lookup tables (barcode series, price lists, layouts) and resolve an item's layout
 * and a layout's printer. The lookup methods catch errors and add them to ValidationErrors, the
 * DataTable loaders let them propagate, and every method opens and closes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using BelvaTro.Common.Business;
using BelvaTro.BusinessObjects;

using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.Common;
using System.Data.SqlClient;
using BelvaTro.Common.DevExUtils.Etichette;

namespace BelvaTro.BusinessLayer
{	
	public partial class EtichetteBL: BaseBL
	{
		private string docentry = "";
		private int doctype = -1;
		private int _seriebcode = 1;
		
        /// <summary>
        /// Replaces a null Custom01 to Custom10 with an empty string on every row, so later
        /// consumers never meet null in these fields; Righe must not be null. Being virtual, it can
        /// be overridden.
        /// </summary>
        public virtual void SetCampiCustom(StampaEticehtte etichette)
        {
            foreach (RigaEtichette item in etichette.Righe)
            {
                item.Custom01 = item.Custom01 == null ? "" : item.Custom01;
                item.Custom02 = item.Custom02 == null ? "" : item.Custom02;
                item.Custom03 = item.Custom03 == null ? "" : item.Custom03;
                item.Custom04 = item.Custom04 == null ? "" : item.Custom04;
                item.Custom05 = item.Custom05 == null ? "" : item.Custom05;
                item.Custom06 = item.Custom06 == null ? "" : item.Custom06;
                item.Custom07 = item.Custom07 == null ? "" : item.Custom07;
                item.Custom08 = item.Custom08 == null ? "" : item.Custom08;
                item.Custom09 = item.Custom09 == null ? "" : item.Custom09;
                item.Custom10 = item.Custom10 == null ? "" : item.Custom10;
            }
        }

        /// <summary>
        /// Joins the ids into comma-separated text: [5, 7] builds "  5, 7, " and the last two
        /// characters are cut, giving "  5, 7". The two leading spaces keep the cut valid on an
        /// empty list, which yields an empty string.
        /// </summary>
        private string GetQueryDocEntryList(List<int> DocEntryList)
        {
            string DocEntryCodes = "  ";
            foreach (int DocEntry in DocEntryList)
            {
                DocEntryCodes += DocEntry.ToString() + ", ";
            }
            DocEntryCodes = DocEntryCodes.Substring(0, DocEntryCodes.Length - 2);
            return DocEntryCodes;
        }

        /// <summary>
        /// Maps a numeric object type to a three-letter code through a fixed table; any type not
        /// listed returns an empty string, which callers must check for.
        /// </summary>
        public static string GetDBFromObjType(int ObjType)
        {
            string DB = "";
            switch (ObjType)
            {
                case 13: DB = "INV"; break;
                case 17: DB = "RDR"; break;
                case 15: DB = "DLN"; break;
                case 18: DB = "PCH"; break;
                case 22: DB = "POR"; break;
                case 20: DB = "PDN"; break;
                case 23: DB = "QUT"; break;
                case 14: DB = "RIN"; break;
                case 16: DB = "RDN"; break;
                case 21: DB = "RPD"; break;
                case 19: DB = "RPC"; break;
                case 59: DB = "IGN"; break;
                case 60: DB = "IGE"; break;
                case 67: DB = "WTR"; break;

                default: DB = ""; break;
            }

            return DB;

        }

        /// <summary>
        /// Finds the print layout code for an item. It first tries the item's own codereport in
        /// pelbevo_oitm_s1. If that is missing or empty, it takes a codereport of the item's group
        /// from PELBEVO_OITB_S1.
        /// </summary>
        public string GetLayoutRef(string itemcode)
        {
            string layoutref = "";
            try
            {
                //recupero il layout di stampa
                string queryLay = @"Select isnull(codereport,'')codereport
                from pelbevo_oitm_s1 where itemcode=@itemcode ";                

                using (DbConnection cn = database.CreateConnection())
                {
                    cn.Open();
                    using (DbCommand cm = cn.CreateCommand())
                    {
                        cm.CommandText = queryLay;
                        database.AddInParameter(cm, "itemcode", DbType.String, itemcode);
                        using (IDataReader rd = cm.ExecuteReader())
                        {
                            if (rd.Read())
                            {
                                // isnull in the query keeps this cast from meeting DBNull; when no
                                // row exists, layoutref stays empty and the group lookup runs.
                                layoutref = (string)rd["codereport"];
                            }
                        }

                        // The second query reuses the same command, so the @itemcode parameter
                        // added above is still bound to it.
                        if (layoutref == "")
                        {
                            // top 1 without ORDER BY returns any one matching group row, and
                            // isnull turns a null code into an empty string for the cast below.
                            queryLay = @"select top 1 isnull(codereport,'') codereport
                            from PELBEVO_OITB_S1 s1 
                            join OITM on s1.ItmsGrpCod=oitm.ItmsGrpCod 
                            where ItemCode=@itemcode";
                            cm.CommandText = queryLay;                            
                            using (IDataReader rd = cm.ExecuteReader())
                            {
                                if (rd.Read())
                                {
                                    layoutref = (string)rd["codereport"];
                                }
                            }


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any database error is recorded as ETIBL04, and the method returns an empty
                // string, the same as when no layout is found.
                ValidationErrors.Add(new ValidationError("ETIBL04", ex.Message));
                Debug.Print(ex.Message + " " + ex.StackTrace);
                layoutref = "";

            }
            return layoutref;

        }
        
        /// <summary>
        /// Returns the printer set for a layout code in PELBEVO_REPORT_LAYOUT. An unknown code or a
        /// null printer gives an empty string; errors are recorded as ETIBL05 and also give an
        /// empty string.
        /// </summary>
        public string GetLayoutPrinter(string coderep)
        {
            string stampa = "";
            try
            {
                string query = @"select isnull(printer,'')stampante 
                from PELBEVO_REPORT_LAYOUT 
                where CodeReport=@coderep";

                using (DbConnection cn = database.CreateConnection())
                {
                    cn.Open();
                    using (DbCommand cm = cn.CreateCommand())
                    {
                        cm.CommandText = query;
                        database.AddInParameter(cm, "coderep", DbType.String, coderep);
                        using (IDataReader rd = cm.ExecuteReader())
                        {
                            if (rd.Read())
                            {
                                stampa = (string)rd["stampante"];
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ValidationErrors.Add(new ValidationError("ETIBL05", ex.Message));
                Debug.Print(ex.Message + " " + ex.StackTrace);
                stampa = "";

            }
            return stampa;

        }

		/// <summary>
		/// Result of GetDatiSve: the sale code and sub-code plus three pricing options, which
		/// PrepareLabelsFromSTPETI reads in the order net price, then percentage, then fixed
		/// amount. A null code and zero values mean no sale was found.
		/// </summary>
		private class DatiSve
		{
			public string codsve;
			public string sottcodsve;
			public decimal prezzonetto;
			public decimal sconto;
			/// <summary>
			/// Fixed amount taken off the price; only a group sale sets it, and item-level matches
			/// leave it 0.
			/// </summary>
			public decimal scoval;
			
		}
		
		/// <summary>
		/// Looks up the sale that applies to an item in a warehouse on a date, in three steps that
		/// stop at the first hit: item rows for the given size index, then item rows for any size,
		/// then sale groups whose article filter includes the item. Within each step the lowest
		/// Ordine wins. datarif goes in as a string parameter, and PrepareLabelsFromSTPETI passes
		/// it as yyyyMMdd.
		/// </summary>
		private DatiSve GetDatiSve(string itemcode, string whscode, string datarif, ArticoliBL artBL,int indtag )
		{
			//We have to get the right SVE to print depending on mag-item e date
			DatiSve dvs =new DatiSve();
			//cerco prima per qualla valida per itemcode
			string query = @"select CASE ISNULL(r.SCO1, 0) WHEN 0 THEN t.Sco1 ELSE r.SCO1 END AS SCO1, CASE ISNULL(r.PrzNetto, 0) WHEN 0 THEN t.PrzNetto ELSE r.PrzNetto END AS PrzNetto,t.Codice, t.SottoCod 
                 from PELBEVO_SVEDETT_t t
                 left join PELBEVO_SVEDETT_R r on t.id=r.ID_SCOGRP 
                 where TipoSvendita='A' and (t.codpdv=@mag or t.codpdv='-1')
                 and t.DataIni<=@datarif and t.DataFin >=@datarif 
                 and r.Codice=@itemcode and isnull(R.INDTAG,0)=@indtag
                 order by Ordine asc ";
			System.Collections.Generic.List<SvenditaGruppo> sve=null;
			try {
				using (DbConnection cn = database.CreateConnection()) {
					cn.Open();
					using (DbCommand cm = cn.CreateCommand()) {
						// A non-zero SCO1 or PrzNetto on the PELBEVO_SVEDETT_R row overrides the
						// header value from PELBEVO_SVEDETT_t; codpdv '-1' makes a sale valid for
						// every warehouse.
						cm.CommandText = query;
						// These parameters stay on the command for every later query in this
						// method, including the filter query built by GetQueryFiltro.
						database.AddInParameter(cm, "mag", DbType.String, whscode);
						database.AddInParameter(cm, "datarif", DbType.String, datarif);
						database.AddInParameter(cm, "itemcode", DbType.String, itemcode);
                        database.AddInParameter(cm, "indtag", DbType.Int32, indtag);
						using (IDataReader rd = cm.ExecuteReader()) {
							if (rd.Read()) {
								dvs.codsve = (string)rd["Codice"];
								dvs.prezzonetto = (decimal)rd["PrzNetto"];
								dvs.sconto = (decimal)rd["SCO1"];
								dvs.sottcodsve =(string)rd["SottoCod"];
								dvs.scoval = 0;
							}
						}
						// No match for the exact size index: the query is retried without the
						// INDTAG condition, so a sale defined for the item as a whole still
						// applies.
						if (dvs.codsve==null || dvs.codsve ==""){
                            query = @"select CASE ISNULL(r.SCO1, 0) WHEN 0 THEN t.Sco1 ELSE r.SCO1 END AS SCO1,CASE ISNULL(r.PrzNetto, 0) WHEN 0 THEN t.PrzNetto ELSE r.PrzNetto END AS PrzNetto,t.Codice , t.SottoCod
                                 from PELBEVO_SVEDETT_t t
                                 left join PELBEVO_SVEDETT_R r on t.id=r.ID_SCOGRP 
                                 where TipoSvendita='A' and (t.codpdv=@mag or t.codpdv='-1')
                                 and t.DataIni<=@datarif and t.DataFin >=@datarif 
                                 and r.Codice=@itemcode 
                                 order by Ordine asc ";
							cm.CommandText =  query;
							using ( IDataReader rd = cm.ExecuteReader()){
								if (rd.Read()) {
									dvs.codsve = (string)rd["Codice"];
									dvs.prezzonetto = (decimal)rd["PrzNetto"];
									dvs.sconto = (decimal)rd["SCO1"];
									dvs.sottcodsve =(string)rd["SottoCod"];
									dvs.scoval = 0;
								}
							}
							// Still nothing: every active group sale valid on the date is loaded,
							// and each is tested for whether the item is among its filtered
							// articles.
							if (dvs.codsve==null ||dvs.codsve=="") {
								//se non trovo nessuna SVE itemcode-by-itemcode cerco nelle gruppo se l'articolo fa parte di un gruppo
								sve = new List<SvenditaGruppo>() ;
								query = @"select codice, Sco1, prznetto, ScoVal,
                         WhsCodes,FiltroArticoli, ordine , SottoCod 
                         from PELBEVO_SVEDETT_GRUPPO 
                         where DataIni<=@datarif and DataFin>=@datarif 
                         and Attiva='Y'
                         order by Ordine asc ";
								cm.CommandText = query;
								using (IDataReader rd = cm.ExecuteReader()) {
									while (rd.Read()) {							
										//creo il gruppo
										SvenditaGruppo grp = new SvenditaGruppo();
										//filtroArticoli being a binary type needs to be first converted in a Filtro Object
										MemoryStream streamFiltroArticoli = new MemoryStream((byte[])rd["FiltroArticoli"]);
										BinaryFormatter formatterFiltroArticoli = new BinaryFormatter();
										// FiltroArticoli and WhsCodes are stored as
										// BinaryFormatter streams of a Filtro and a List<string>.
										// Any other stored type makes the cast throw and sends the
										// whole lookup into the catch below.
										grp.FiltroArticoli = (Filtro)formatterFiltroArticoli.Deserialize(streamFiltroArticoli);
										//Same as for filtro Articoli for Whses....
										byte[] whsesBf = (byte[])rd["WhsCodes"];
										MemoryStream whsesstream = new MemoryStream(whsesBf);
										BinaryFormatter whsesformatter = new BinaryFormatter();
										grp.WhsCodes = (List<string>)whsesformatter.Deserialize(whsesstream);
										// An empty warehouse list means the group applies to every
										// warehouse; groups for other warehouses are dropped
										// before their articles are queried.
										if (grp.WhsCodes.Count == 0 || grp.WhsCodes.Contains(whscode)) {
											//solo se il Magazzino è nel gruppo
											grp.Codice = (string)rd["Codice"];
											grp.SottoCod = (string)rd["SottoCod"];
											grp.Sco1 = (Decimal)rd["Sco1"];
											grp.ScoVal = (Decimal)rd["ScoVal"];
											grp.PrzNetto = (Decimal)rd["prznetto"];
											grp.Ordine =(int) rd["Ordine"];
											grp.ArtiColiSve = new List<string>();
											sve.Add(grp);
										}
									}
								}
								// Groups are tested in Ordine order. Each runs its own filter
								// query, and the first group whose result contains the itemcode
								// supplies all five values, including the fixed discount ScoVal.
								foreach (SvenditaGruppo grups in sve) {
									//cerco se il codice è fra codici della sve
									query = artBL.GetQueryFiltro(grups.FiltroArticoli);
									cm.CommandText = query;
									using (IDataReader rd = cm.ExecuteReader()) {
										while (rd.Read()) {
											// The filter query must return a string column named
											// Itemcode.
											grups.ArtiColiSve.Add((string)rd["Itemcode"]);
										}
									}
									if (grups.ArtiColiSve.Contains(itemcode)) {
										dvs.codsve = grups.Codice;
										dvs.prezzonetto = grups.PrzNetto;
										dvs.sconto = grups.Sco1;
										dvs.sottcodsve = grups.SottoCod;
										dvs.scoval = grups.ScoVal;
										break;
									}
								}
							}
						}
					}
				}
				
				
			} catch (Exception ex) {
				// Errors are recorded as ETIBL03, and dvs is still returned with whatever had been
				// filled before the failure, so the caller carries on without a sale for that row.
				ValidationErrors.Add(new ValidationError("ETIBL03", ex.Message));
				Debug.Print(ex.Message + " " + ex.StackTrace);
			}
			return dvs;
				
		}
		
		/// <summary>
		/// Loads the barcode series with TIPOBAR 1 into the caller's table and returns that same
		/// instance; rows are added to any already there. A CommandTimeout of 0 lets the query run
		/// without a time limit, and errors are not caught here.
		/// </summary>
		public virtual DataTable getDTableSer(DataTable DTableSer) {
            string queryS1= "SELECT CODSER As Codice, DESSER As [Nome Serie] FROM PELBEVO_BARCODE_SERIE WHERE TIPOBAR=1 ORDER BY CODSER";
            using (DbConnection cn = database.CreateConnection()) {
                cn.Open();
                using (DbCommand cm = cn.CreateCommand()) {
                    cm.CommandTimeout = 0;
                    cm.CommandText = queryS1;
                    DTableSer.Load(cm.ExecuteReader());
                }
                cn.Close();
            }
            return DTableSer;
        }

        /// <summary>
        /// Same pattern for all price lists in OPLN, ordered by number.
        /// </summary>
        public virtual DataTable getDTableList(DataTable DTableList) {
            string queryPLN = "SELECT ListNum As Codice, ListName As [Nome Listino] FROM OPLN ORDER BY ListNum";
            using (DbConnection cn = database.CreateConnection()) {
                cn.Open();
                using (DbCommand cm = cn.CreateCommand()) {
                    cm.CommandTimeout = 0;
                    cm.CommandText = queryPLN;
                    DTableList.Load(cm.ExecuteReader());
                }
                cn.Close();
            }
            return DTableList;
        }

        /// <summary>
        /// Builds a new table of label layouts to choose from: report layouts whose code starts
        /// with LABEL_ (the [_] makes the underscore literal in LIKE), plus PELBEVO_PROP keys for
        /// this warehouse or for all warehouses ('*'). In '%_STPETI%' the underscore is a wildcard,
        /// so a key matches when any one character comes before STPETI.
        /// </summary>
        public virtual DataTable getDTableLayout(string Magazzino) {
            DataTable DTableLayout = new DataTable();

            string queryL01 = @" Select CodeReport as Codice, Descrizione from PELBEVO_REPORT_LAYOUT  where CodeReport like 'LABEL[_]%' union all 
                          select chiave as Codice, chiave as Descrizione from PELBEVO_PROP  
                          where chiave like '%_STPETI%' and (WhsCode = @mag OR WhsCode ='*' ) ";
            using (DbConnection cn = database.CreateConnection()) {
                cn.Open();
                using (DbCommand cm = cn.CreateCommand()) {
                    cm.CommandTimeout = 0;
                    cm.CommandText = queryL01;
                    database.AddInParameter(cm, "mag", DbType.String, Magazzino);
                    DTableLayout.Load(cm.ExecuteReader());
                }
                cn.Close();

            }
            return DTableLayout;
        }

        /// <summary>
        /// Builds the label set for the rows staged in PELBEVO_Tmp_Rep_VENDETT under ticks, stores
        /// it through SetBCodeTempTable with the same ticks and returns that call's result. It
        /// produces one row per barcode of series _seriebcode, carrying both list prices, size
        /// labels and a sale price. On any error it records ETBL01 and returns 0.
        /// </summary>
        public long PrepareLabelsFromSTPETI(long ticks, RichiestaStampaEtichette orich) {
            try {
            int Listino = (int)orich.Listino1, Listino2 = (int)orich.Listino2;
            string magSel = orich.MagazzinoSel;
            // Formatted as yyyyMMdd, the date string always has eight characters, so the mydate
            // check below always passes and GetDatiSve runs for every row.
            string mydate = orich.DocDate.ToString("yyyyMMdd");
            ArticoliBL artBL = BLManager.GetInstance().GetBusinessManager<ArticoliBL>() as ArticoliBL;

            string strJoinMisure = "";
            string strMis2 = " '' AS MISURA2, '' AS MISURA3, ";
            // When a second or third measure code is set, two extra left joins pull the size label
            // for those codes from PELBEVO_TAG_RIG. Otherwise MISURA2 and MISURA3 are empty
            // literals, and @mis2 and @mis3 are still added as parameters.
            if (_mis2 != "" || _mis3 != "") {
            	// A missing third code falls back to the second; this writes the field itself, so
            	// later calls keep the copied value.
            	if (_mis3 =="") _mis3=_mis2;
                strJoinMisure = @"LEFT OUTER JOIN 
                            dbo.PELBEVO_TAG_RIG AS M2 ON M2.CODTAG=MTAG.CODTAG AND M2.INDTAG=BC.INDTAG AND M2.CODNAZ=@mis2 
                            LEFT OUTER JOIN 
                            dbo.PELBEVO_TAG_RIG AS M3 ON M3.CODTAG=MTAG.CODTAG AND M3.INDTAG=BC.INDTAG AND M3.CODNAZ=@mis3 ";
                // Sizes whose option CODNAZ is 'INT' get no alternative labels.
                strMis2 = @" CASE OPT.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M2.MISURA, '') END AS MISURA2,
                                CASE OPT.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M3.MISURA, '') END AS MISURA3,
                              ";

            }
            // The inner joins on ITM1 for both lists mean an item missing from either price list
            // gets no label. PRICE takes the per-size price from PELBEVO_ITM1_TG_S1 when present,
            // else the item's list price, else 0. The quantity used is the staged QtaGiacenza, not
            // BC.QTA.
            string querydata = @"SELECT 
                BC.INDTAG,BARCODE,  A.ITEMCODE,  A.ITEMNAME,  ISNULL(MR.FirmName, '') As BRAND, A.ItmsGrpCod,  
                GR.ItmsGrpNam, ISNULL(S1.REFERENZA, '') AS REFERENZA,  ISNULL(S1.REF_FORN, '') AS REF_FORN,  ISNULL(BC.IDTAG, 0) AS IDTAG, 
                ISNULL(S1.COLORE,'') AS COLORE,  ISNULL(S1.COL_FORN, '') AS COL_FORN, ISNULL(S1.VARIANTE, '') AS VARIANTE, ISNULL(S1.CARA01, '') AS CARA01, ISNULL(S1.CARA02, '') AS CARA02,  
                ISNULL(S1.CARA03, '') AS CARA03, ISNULL(S1.CARA04, '') AS CARA04, ISNULL(S1.CARA05, '') AS CARA05, ISNULL(S1.CARA06, '') AS CARA06,  
                ISNULL(S1.CARA07, '') AS CARA07, ISNULL(S1.CARA08, '') AS CARA08, ISNULL(S1.CARA09, '') AS CARA09, ISNULL(S1.CARA10, '') AS CARA10,  
                ISNULL(S1.CARA11, '') AS CARA11, ISNULL(S1.CARA12, '') AS CARA12, ISNULL(S1.CARA13, '') AS CARA13, ISNULL(S1.CARA14, '') AS CARA14,  
                ISNULL(S1.CARA15, '') AS CARA15, ISNULL(S1.CARA16, '') AS CARA16, 
                S1.CAMPACQU, 
                BC.QTA,               
                COALESCE(PLT.PRICE, PL.Price, 0) as PRICE, COALESCE(PLT2.PRICE, PL2.Price, 0) as PRICE2, 
                MTAG.MISURA, " + strMis2 + @" MTAG.MISURAOPE, S1.CODTAGOPE , XX.QtaGiacenza 
                FROM  OITM As A 
                JOIN ITM1 AS PL ON PL.ItemCode=A.ItemCode And PL.PriceList = @listnum
                JOIN ITM1 AS PL2 ON PL2.ItemCode=A.ItemCode And PL2.PriceList = @listnum2
                JOIN OITB As GR ON A.ItmsGrpCod=GR.ItmsGrpCod
                JOIN PELBEVO_OITM_S1 AS  S1 ON A.ItemCode=S1.ItemCode 
                JOIN PELBEVO_BARCODE AS BC ON S1.ItemCode=BC.ItemCode 
                JOIN PELBEVO_TAG_OPT AS OPT ON OPT.CODTAGOPE=S1.CODTAGOPE 
                JOIN PELBEVO_TAGLIE AS MTAG ON MTAG.CODTAGOPE=S1.CODTAGOPE AND MTAG.INDTAG=BC.INDTAG " + strJoinMisure + @"
                LEFT OUTER JOIN OMRC AS MR ON MR.FirmCode=A.FirmCode 
                LEFT JOIN PELBEVO_ITM1_TG_S1 AS PLT ON PLT.ITEMCODE = A.ITEMCODE AND PLT.PriceList=@listnum AND PLT.INDTAG = BC.INDTAG
                LEFT JOIN PELBEVO_ITM1_TG_S1 AS PLT2 ON PLT2.ITEMCODE = A.ITEMCODE AND PLT2.PriceList=@listnum2 AND PLT2.INDTAG = BC.INDTAG
                 inner join PELBEVO_Tmp_Rep_VENDETT XX ON XX.IndTag = BC.INDTAG and XX.ItemCode = A.ItemCode                             
                 WHERE xx.tick = @ticks  AND BC.SERBAR= @series ORDER BY  BC.INDTAG ";
            long retCode = 0;

                using (DbConnection cn = database.CreateConnection()) {
                    cn.Open();
                    using (DbCommand cm = cn.CreateCommand()) {
                        cm.CommandTimeout = 0;
                        cm.CommandText = querydata;
                        database.AddInParameter(cm, "listnum", DbType.Int32, Listino);
                        database.AddInParameter(cm, "listnum2", DbType.Int32, Listino2);
                        database.AddInParameter(cm, "ticks", DbType.Int64, ticks);
                        database.AddInParameter(cm, "series", DbType.Int32, _seriebcode);
                        database.AddInParameter(cm, "mis2", DbType.String, _mis2);
                        database.AddInParameter(cm, "mis3", DbType.String, _mis3);

                        using (IDataReader rd = cm.ExecuteReader()) {

                            // oStapmaEt is replaced on each call, and its Righe is the same list
                            // object as DocRows, so adding to DocRows fills the label set.
                            oStapmaEt = new StampaEticehtte();
                            List<RigaEtichette> DocRows = new List<RigaEtichette>();
                            oStapmaEt.Righe = DocRows;
                            oStapmaEt.StampaEtichetteDa = orich.StampaEtichetteDa;
                            int c = 1;
                            while (rd.Read()) {
                                // Header values are set while no row has been kept yet; every set
                                // built here gets DocEntry -1 and DocType 1, and DocDate is the
                                // current time rather than orich.DocDate.
                                if (oStapmaEt.Righe.Count == 0) {
                                    oStapmaEt.DocEntry = -1;
                                    oStapmaEt.DocType = 1;
                                    oStapmaEt.Listino = Listino;
                                    oStapmaEt.Listino2 = Listino2;
                                    oStapmaEt.DocDate = DateTime.Now;

                                }
                                RigaEtichette oRow = new RigaEtichette();
                                oRow.ItemCode = rd["ITEMCODE"].ToString();
                                oRow.ItemName = rd["ITEMNAME"].ToString();
                                oRow.Brand = rd["BRAND"].ToString();
                                oRow.ItmsGrpCod = rd["ItmsGrpCod"].ToString();
                                oRow.ItemsGroup = rd["ItmsGrpNam"].ToString();
                                oRow.barcode = rd["BARCODE"].ToString();
                                oRow.colore = rd["COLORE"].ToString();
                                oRow.col_forn = rd["COL_FORN"].ToString();

                                oRow.CodRef = rd["REFERENZA"].ToString();
                                oRow.campacqu = rd["CAMPACQU"].ToString();
                                // reparto is filled from CARA01, the same value as caratt_01.
                                oRow.reparto = rd["CARA01"].ToString();
                                oRow.caratt_01 = rd["CARA01"].ToString();
                                oRow.caratt_02 = rd["CARA02"].ToString();
                                oRow.caratt_03 = rd["CARA03"].ToString();
                                oRow.caratt_04 = rd["CARA04"].ToString();
                                oRow.caratt_05 = rd["CARA05"].ToString();
                                oRow.caratt_06 = rd["CARA06"].ToString();
                                oRow.caratt_07 = rd["CARA07"].ToString();
                                oRow.caratt_08 = rd["CARA08"].ToString();
                                oRow.caratt_09 = rd["CARA09"].ToString();
                                oRow.caratt_10 = rd["CARA10"].ToString();
                                oRow.caratt_11 = rd["CARA11"].ToString();
                                oRow.caratt_12 = rd["CARA12"].ToString();
                                oRow.caratt_13 = rd["CARA13"].ToString();
                                oRow.caratt_14 = rd["CARA14"].ToString();
                                oRow.caratt_15 = rd["CARA15"].ToString();
                                oRow.caratt_16 = rd["CARA16"].ToString();
                                oRow.Ref_Forn = rd["REF_FORN"].ToString();
                                oRow.variante = rd["VARIANTE"].ToString();
                                // These casts need INDTAG and IDTAG as int columns and QtaGiacenza
                                // as decimal; any other type throws and ends the whole method in
                                // the catch.
                                oRow.IndTag = (int)rd["INDTAG"];
                                oRow.IdTag = (int)rd["IDTAG"];
                                oRow.quantity = (Decimal)rd["QtaGiacenza"];
                                oRow.CodTagOpe = rd["CODTAGOPE"].ToString();
                                oRow.misura = rd["MISURA"].ToString();
                                oRow.misuraope = rd["MISURAOPE"].ToString();

                                oRow.misura2 = rd["MISURA2"].ToString();
                                oRow.descmisura2 = _mis2;
                                oRow.misura3 = rd["MISURA3"].ToString();
                                oRow.descmisura3 = _mis3;
                                oRow.price = (Decimal)rd["Price"];
                                oRow.price2 = (Decimal)rd["Price2"];

                                if (mydate != "") {
                                    DatiSve dvs = this.GetDatiSve(oRow.ItemCode, magSel, mydate, artBL, oRow.IndTag);
                                    oRow.sveprice = 0;
                                    oRow.svesco = 0;
                                    oRow.svescodesc = dvs.codsve;
                                    oRow.svesottcodesc = dvs.sottcodsve;
                                    // The first non-zero option wins. A net price replaces the
                                    // price; a percentage is applied to list price 1, e.g. 80.00
                                    // with 25 gives 60.00; a fixed amount is subtracted, e.g.
                                    // 80.00 − 15 = 65.00. With no sale both sveprice and svesco
                                    // stay 0.
                                    if (dvs.prezzonetto != 0) {
                                        oRow.sveprice = dvs.prezzonetto;
                                    } else if (dvs.sconto != 0) {
                                        oRow.svesco = dvs.sconto;
                                        oRow.sveprice = this.GetImportoRiga((Decimal)rd["Price"], 1, new Decimal[] { dvs.sconto });
                                    } else if (dvs.scoval != 0) {
                                        oRow.sveprice = (Decimal)rd["Price"] - dvs.scoval;
                                    }
                                }
                                // Rows with a zero or negative staged quantity are not kept, but
                                // NumEtichette still adds each row's quantity truncated to an int,
                                // e.g. 2.7 adds 2.
                                if (oRow.quantity > 0)
                                    DocRows.Add(oRow);
                                oStapmaEt.NumEtichette += (int)oRow.quantity;
                                c += Convert.ToInt32(rd["QtaGiacenza"]);
                            }


                        }
                    }
                    cn.Close();
                }

                // Called after the connection is closed; it receives the built set and the same
                // ticks.
                retCode = SetBCodeTempTable(oStapmaEt, ticks);

                return retCode;
            } catch (Exception ex) {
                ValidationErrors.Add(new ValidationError("ETBL01", ex.Message));

            }
            return 0;
        }

        //Metodo per il calcolo dell'importo di riga.
        //Il valore di base è calcolato moltiplicando il prezzo unitario della riga per la quantità
        //dopo di che viene applicato lo sconto
        public virtual decimal GetImportoRiga(decimal prezzoUnitario, decimal quantita, decimal[] sconti) {
            // Example: 19.99 × 3 = 59.97, a 10 discount gives 53.973, rounded to 53.97. Rounding
            // happens once, after all discounts.
            decimal retVal = prezzoUnitario * quantita;
            retVal = ApplicaSconti(retVal, sconti);
            // AwayFromZero moves an exact half cent away from zero: 10.125 becomes 10.13, where
            // the default banker's rounding would give 10.12.
            retVal = Math.Round(retVal, 2, MidpointRounding.AwayFromZero);
            return retVal;
        }

        /// <summary>
        /// Applies each positive percentage in turn to the amount left by the previous one, so
        /// discounts compound: 100 with {10, 20} gives 90, then 72, not 70. Zero or negative
        /// entries are skipped, an empty array returns the amount unchanged, and no rounding is
        /// done here.
        /// </summary>
        public virtual decimal ApplicaSconti(decimal importo, decimal[] sconti) {
            decimal retVal = importo;
            foreach (decimal sc in sconti) {
                if (sc > 0) { //ha perso significato il !=0 per via del fatto che non posso impostare valori negativini nei dettagli
                    retVal = retVal - (retVal * (sc / 100));
                }
            }
            return retVal;
        }


        /// <summary>
        /// Renders the label data staged under ticks as PDF bytes through LabelManager.PdfFromTMP,
        /// using the given layout format and an open SQL connection. The connection from database
        /// is cast to SqlConnection, so it must come from a SQL Server provider. A ticks value of 0
        /// skips rendering and returns null.
        /// </summary>
        public byte[] StampaByBL(long ticks, string formato) {
            byte[] pdataonly = null;
            using (SqlConnection sqlConn = (SqlConnection)database.CreateConnection()) {
            sqlConn.Open();
            if (ticks != 0) {
                LabelManager lbl = new LabelManager();
                pdataonly = lbl.PdfFromTMP(formato, ticks, sqlConn, true, true, "2");
            }
            }
            return pdataonly;
        }

        /// <summary>
        /// Loads into the caller's table the price lists set as ListPrezzi or ListPrezzi2 on the
        /// warehouses tied to the host configuration with SOA_ID equal to Id. UNION ALL keeps
        /// duplicates, so a list used in both columns appears twice.
        /// </summary>
        public virtual DataTable getDTableListFromUser(DataTable DTableList, string Id) {
            string queryList = @"SELECT ListNum As Codice, ListName As [Nome Listino] FROM OPLN 
                        where ListNum in (
                        SELECT ListPrezzi FROM PELBEVO_OWHS_S1 
                        JOIN PELBEVO_HOSTCONFIG on PELBEVO_OWHS_S1.WhsCode = PELBEVO_HOSTCONFIG.Magazzino where SOA_ID = @id
                        )
                        union all 
                        SELECT ListNum As Codice, ListName As [Nome Listino] FROM OPLN 
                        where ListNum in (
                        SELECT ListPrezzi2 FROM PELBEVO_OWHS_S1 
                        JOIN PELBEVO_HOSTCONFIG on PELBEVO_OWHS_S1.WhsCode = PELBEVO_HOSTCONFIG.Magazzino where SOA_ID = @id
                        )";
            using (DbConnection cn = database.CreateConnection()) {
                cn.Open();
                using (DbCommand cm = cn.CreateCommand()) {
                    cm.CommandTimeout = 0;
                    cm.CommandText = queryList;
                    database.AddInParameter(cm, "id", DbType.String, Id);
                    DTableList.Load(cm.ExecuteReader());
                }
                cn.Close();
            }
            return DTableList;
        }


        private bool showpreview = false;
        private bool _showhead = false;
        private bool _showfoot = false;
        /// <summary>
        /// Measure codes matched against CODNAZ in PrepareLabelsFromSTPETI; empty means no extra
        /// size labels, and _mis3 may be overwritten with _mis2 there.
        /// </summary>
        private string _mis2 = "";
        private string _mis3 = "";
    }
}
