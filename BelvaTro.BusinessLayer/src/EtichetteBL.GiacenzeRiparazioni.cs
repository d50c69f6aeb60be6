/*
 * Builds the label print set for two sources: articles staged in PELBEVO_Tmp_Rep_VENDETT under a
 * ticks value, and repair documents chosen by id. Each method builds one SQL query, with optional
 * size columns for the two extra size systems in _mis2 and _mis3. It reads the rows into a new
 * StampaEticehtte stored in the oStapmaEt field, and can cut each row's label count to a da..a
 * position window. It then passes that object to SetBCodeTempTable, whose return value becomes the
 * method's result. Exceptions are recorded in ValidationErrors under ETBL01 and the method returns
 * 0; two short overloads forward with the window turned off.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using BelvaTro.Common.Business;
using BelvaTro.BusinessObjects;

namespace BelvaTro.BusinessLayer
{
    public partial class EtichetteBL : BaseBL
    {
        /// <summary>
        /// Builds labels for the staged stock rows of one ticks value, limited to barcode series
        /// _seriebcode. ListNum1 and ListNum2 choose the price lists for Price and Price2. When
        /// datarif is not empty, each row also gets sveprice, svesco and the codes returned by
        /// GetDatiSve for whscode and that date. Returns the value of SetBCodeTempTable, or 0 after
        /// recording an error.
        /// </summary>
        public long PrepareLabelsFromGiacenze(long ticks, int ListNum1,int ListNum2, int DocType, int da, int a,string whscode,string datarif)
        {
            // Any exception from building the query, reading rows, the per-row lookups or
            // SetBCodeTempTable ends in the catch below, so no partial result is returned.
            try
            {



                // Fetched once per call and used only inside GetDatiSve, so the lookup of the
                // articles layer is not repeated for each row.
                ArticoliBL objArcBl = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
            
			
                string tabellamisure = "";
                // Empty MISURA2 and MISURA3 columns are still selected when no extra size system
                // is set, so the reader below can always read both columns by name.
                string misure = " '' AS MISURA2, \r\n                                   '' AS MISURA3, \r\n                                     ";


                // The extra size joins are added when either size system code is set.
                if (_mis2 != "" || _mis3 != "")
                {
                    // Falling back to _mis2 changes the instance field, so later calls on this
                    // object also see the filled _mis3.
                    if (_mis3 == "") _mis3 = _mis2;
                        // Left joins keep the article row when the tag has no size in system @mis2
                        // or @mis3; those columns then fall back to '' through ISNULL.
                        tabellamisure = "LEFT OUTER JOIN \r\n                            dbo.PELBEVO_TAG_RIG AS M2 ON M2.CODTAG=T.CODTAG AND M2.INDTAG=A.INDTAG AND M2.CODNAZ=@mis2 \r\n                            LEFT OUTER JOIN \r\n                            dbo.PELBEVO_TAG_RIG AS M3 ON M3.CODTAG=T.CODTAG AND M3.INDTAG=A.INDTAG AND M3.CODNAZ=@mis3 ";

                        // For a tag header whose CODNAZ is 'INT' both extra sizes are forced to
                        // '', whatever the size rows hold.
                        misure = " CASE T.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M2.MISURA, '') END AS MISURA2,\r\n                                CASE T.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M3.MISURA, '') END AS MISURA3,\r\n                              ";
                }


                // The inner join to PELBEVO_Tmp_Rep_VENDETT on @ticks restricts the rows to the
                // articles staged under this ticks value. Ordering by INDTAG fixes the sequence
                // the da..a window counts over. MISURA takes the per-option size from PELBEVO_TAG_OPR
                // when it is non-empty, otherwise the size from the tag row.
                string q = "SELECT \r\n                           IDBAR, \r\n                            BARCODE, \r\n                            A.ITEMCODE, \r\n                            OITM.ITEMNAME, \r\n                            OITM.ItmsGrpCod,\r\n                            OMRC.Firmname,\r\n                            OITB.ItmsGrpNam, \r\n                            TM.DOCENTRY, \r\n                            DOC.DocNum, \r\n                            DOC.DocDate, \r\n                            DOC.CardCode,\r\n                            DOC.CardName,\r\n                            ISNULL(SERBAR, 0) AS SERBAR, \r\n                            ISNULL(A.IDTAG, 0) AS IDTAG, \r\n                            A.INDTAG,  \r\n                            ISNULL(A.QTA,1) AS QTA, \r\n                            TM.Quantity, \r\n                            A.CODNUM, \r\n                            S1.REFERENZA, \r\n                            S1.REF_FORN, \r\n                            ISNULL (S1.RICERCA, '') AS RICERCA, \r\n                            S1.COLORE, \r\n                            S1.COL_FORN,\r\n                            S1.VARIANTE, \r\n                            ISNULL(S1.CARA01, '') AS CARA01, \r\n                            ISNULL(S1.CARA02, '') AS CARA02,\r\n                            ISNULL(S1.CARA03, '') AS CARA03, \r\n                            ISNULL(S1.CARA04, '') AS CARA04, \r\n                            ISNULL(S1.CARA05, '') AS CARA05, \r\n                            ISNULL(S1.CARA06, '') AS CARA06, \r\n                            ISNULL(S1.CARA07, '') AS CARA07, \r\n                            ISNULL(S1.CARA08, '') AS CARA08, \r\n                            ISNULL(S1.CARA09, '') AS CARA09, \r\n                            ISNULL(S1.CARA10, '') AS CARA10, \r\n                            ISNULL(S1.CARA11, '') AS CARA11, \r\n                            ISNULL(S1.CARA12, '') AS CARA12, \r\n                            ISNULL(S1.CARA13, '') AS CARA13, \r\n                            ISNULL(S1.CARA14, '') AS CARA14, \r\n                            ISNULL(S1.CARA15, '') AS CARA15, \r\n                            ISNULL(S1.CARA16, '') AS CARA16,  \r\n                            S1.CAMPACQU, \r\n                            CASE ISNULL(F.MISURAOPE, '') WHEN '' THEN ISNULL(B.MISURA, '') ELSE F.MISURAOPE END AS MISURA, \r\n                            ISNULL(F.MISURAOPE, '') AS MISURAOPE, \r\n                            B.MISURA AS MisuraUNI,\r\n                            (cast(OITM.ItemName as nvarchar))  AS DESCR, \r\n                            T.CODNAZ, \r\n                            " + misure + "\r\n                            isnull((select dbo.pelbevo_getPrezzoItem(@listnum,A.ItemCode,A.INDTAG)),0) as Price,\r\n                            isnull((select dbo.pelbevo_getPrezzoItem(@listnum2,A.ItemCode,A.INDTAG)),0) as Price2,\r\n                            isnull(CA.NAME, '') as NAME,\r\n                            isnull(CA.DESCRIZIONE, '') as DESCRIZIONE,\r\n                            isnull(CA.ANNO, '') as ANNO,\r\n                            isnull(CA.PERIODO,'') as PERIODO,\r\n                            isnull(CA.DAL, 0) as DAL,\r\n                            isnull(CA.AL, 0) as AL\r\n                            FROM \r\n                            dbo.PELBEVO_BARCODE AS A \r\n                            Join dbo.OITM ON OITM.ItemCode=A.ITEMCODE \r\n                            Join dbo.OMRC ON OITM.FirmCode=OMRC.FirmCode \r\n                            Join dbo.OITB ON OITB.ItmsGrpCod=OITM.ItmsGrpCod \r\n                            Join dbo.PELBEVO_OITM_S1 AS S1 ON OITM.ItemCode=S1.ItemCode \r\n                            Join PELBEVO_TAG_OPT AS OPT ON S1.CODTAGOPE=OPT.CODTAGOPE \r\n                            Join PELBEVO_TAG_TES AS T ON T.CODTAG=OPT.CODTAG AND T.CODNAZ=OPT.CODNAZ \r\n                            Join PELBEVO_DOCMIS_LISTE AS TM ON TM.ItemCode = OITM.ItemCode \r\n                            Join PELBEVO_LISTA_T AS DOC ON DOC.DOCENTRY = TM.DOCENTRY AND TM.INDTAG=A.INDTAG \r\n                            Join dbo.PELBEVO_TAG_RIG AS B ON B.CODTAG=T.CODTAG AND B.INDTAG=A.INDTAG AND T.CODNAZ=B.CODNAZ \r\n                            " + tabellamisure + "    \r\n                            LEFT OUTER JOIN dbo.PELBEVO_TAG_OPR AS F ON F.CODTAGOPE=OPT.CODTAGOPE AND F.INDTAG=A.INDTAG AND F.CODNAZ=OPT.CODNAZ \r\n                            LEFT OUTER JOIN dbo.ITM1 AS I ON I.ItemCode=OITM.ItemCode AND I.PriceList = @listnum \r\n                            LEFT OUTER JOIN dbo.ITM1 AS I2 ON I2.ItemCode=OITM.ItemCode AND I2.PriceList = @listnum2                             \r\n                            LEFT OUTER JOIN PELBEVO_CAMPACQU CA ON S1.CAMPACQU=CA.CODE\r\n                            inner join PELBEVO_Tmp_Rep_VENDETT XX ON XX.IndTag = A.INDTAG and XX.ItemCode = OITM.ItemCode                             \r\n                            WHERE xx.tick = @ticks  AND A.SERBAR=" + this._seriebcode.ToString() + " ORDER BY  TM.INDTAG ";



                long res = 0;
                // The connection and command are disposed by their using blocks even when the
                // reader or a cast throws.
                using (DbConnection cn = database.CreateConnection())
                {
                    cn.Open();
                    using (DbCommand dbcmd = cn.CreateCommand())
                    {
                        // A timeout of 0 lets ADO.NET wait without limit, so a long query is not
                        // cut off.
                        dbcmd.CommandTimeout = 0;
                        dbcmd.CommandText = q;

                        // Only these parameters go to the database; the barcode series is written
                        // into the query text instead.
                        database.AddInParameter(dbcmd, "listnum", DbType.Int32, ListNum1);
                        database.AddInParameter(dbcmd, "listnum2", DbType.Int32, ListNum2);
                        database.AddInParameter(dbcmd, "ticks", DbType.Int64, ticks);
                        // @mis2 and @mis3 appear in the SQL only when the size joins were added,
                        // so the parameters are added under the same condition.
                        if (tabellamisure != "")
                        {
                            database.AddInParameter(dbcmd, "mis2", DbType.String, _mis2);
                            database.AddInParameter(dbcmd, "mis3", DbType.String, _mis3);
                        }

                        // Rows arrive ordered by INDTAG, and the label window below depends on
                        // that order.
                        using (IDataReader dr = dbcmd.ExecuteReader())
                        {
                            // A new object replaces whatever oStapmaEt held from an earlier call;
                            // SetBCodeTempTable receives it after the loop.
                            oStapmaEt = new StampaEticehtte();
                            oStapmaEt.Righe = new List<RigaEtichette>();
                            // indx is the 1-based position of the current row's first label within
                            // the running count of all rows read.
                            int indx = 1;
                            while (dr.Read())
                            {

                                // Rows cut to zero by the window are never added, so this block
                                // runs again for each leading skipped row. The header therefore
                                // ends up from the first row that is kept, or from the last row
                                // read if none is kept. DocEntry is -1 because this source has no
                                // single document.
                                if (oStapmaEt.Righe.Count == 0)
                                {
                                    oStapmaEt.DocEntry = -1;
                                    oStapmaEt.DocType = DocType;
                                    oStapmaEt.Listino = ListNum1;
                                    oStapmaEt.Listino2 = ListNum2;
                                    // These are unboxing casts, so a column of another type or a
                                    // NULL throws InvalidCastException, which the catch turns into
                                    // a return of 0.
                                    oStapmaEt.DocDate = (DateTime)dr["DocDate"];
                                    oStapmaEt.DocNum = (int)dr["DocNum"];
                                    oStapmaEt.CardCode = dr["CardCode"].ToString();
                                    oStapmaEt.CardName = dr["Cardname"].ToString();
                                }

                                RigaEtichette r = new RigaEtichette();
                                r.ItemCode = dr["ITEMCODE"].ToString();
                                r.ItemName = dr["ITEMNAME"].ToString();
                                r.Brand = dr["Firmname"].ToString();
                                r.ItmsGrpCod = dr["ItmsGrpCod"].ToString();
                                r.ItemsGroup = dr["ItmsGrpNam"].ToString();
                                r.barcode = dr["BARCODE"].ToString();
							
                                r.colore = dr["COLORE"].ToString();
                                r.col_forn = dr["COL_FORN"].ToString();
                                r.CodRef = dr["REFERENZA"].ToString();
                                r.campacqu = dr["CAMPACQU"].ToString();
							
                                // The department field and caratt_01 both take CARA01.
                                r.reparto = dr["CARA01"].ToString();

                                r.caratt_01 = dr["CARA01"].ToString();
                                r.caratt_02 = dr["CARA02"].ToString();
                                r.caratt_03 = dr["CARA03"].ToString();
                                r.caratt_04 = dr["CARA04"].ToString();
                                r.caratt_05 = dr["CARA05"].ToString();
                                r.caratt_06 = dr["CARA06"].ToString();
                                r.caratt_07 = dr["CARA07"].ToString();
                                r.caratt_08 = dr["CARA08"].ToString();
                                r.caratt_09 = dr["CARA09"].ToString();
                                r.caratt_10 = dr["CARA10"].ToString();
                                r.caratt_11 = dr["CARA11"].ToString();
                                r.caratt_12 = dr["CARA12"].ToString();
                                r.caratt_13 = dr["CARA13"].ToString();
                                r.caratt_14 = dr["CARA14"].ToString();
                                r.caratt_15 = dr["CARA15"].ToString();
                                r.caratt_16 = dr["CARA16"].ToString();

                                r.Ref_Forn = dr["REF_FORN"].ToString();
                                r.variante = dr["VARIANTE"].ToString();
                                // IDTAG is wrapped in ISNULL in the query but INDTAG is not, so a
                                // NULL INDTAG makes this cast throw.
                                r.IndTag = (int)dr["INDTAG"];
                                r.IdTag = (int)dr["IDTAG"];

                                if (da > 0 && a > 0)
                                {
                                    // Only rows with a positive result are added, so a row that
                                    // falls wholly outside the da..a window is dropped. indx is
                                    // the 1-based position of this row's first label in the
                                    // running count across all rows, in query order. Example:
                                    // da=3, a=6, rows of 2, 3 and 4 labels start at indx 1, 3 and
                                    // 6; the first gives 0, the second is taken whole as 3, and
                                    // the third, starting at a, gives 1. The window is applied
                                    // only when both da and a are positive; the short overloads
                                    // pass -1 to skip it.
                                    if (indx + Convert.ToInt32(dr["Quantity"]) <= da || indx > a)
                                        r.quantity = decimal.Zero;
                                    else if (indx < da && indx + Convert.ToInt32(dr["Quantity"]) > da)
                                        r.quantity = Math.Min(indx + Convert.ToInt32(dr["Quantity"]), a + 1) - da;
                                    else if (indx <= a && indx + Convert.ToInt32(dr["Quantity"]) > a)
                                        r.quantity = a - indx + 1;
                                    else
                                        r.quantity = (decimal)dr["Quantity"];
                                }
                                else
                                    r.quantity = (decimal)dr["Quantity"];


                                // MISURA is the per-option size when one exists, else the tag
                                // row's size; MISURAOPE keeps only the per-option value, '' when
                                // absent.
                                r.misura = dr["MISURA"].ToString();
                                r.misuraope = dr["MISURAOPE"].ToString();
                                // descmisura gets the size system code of the tag header, which
                                // labels the main size.
                                r.descmisura = dr["CODNAZ"].ToString();

                                r.misura2 = dr["MISURA2"].ToString(); 
                                // The descriptions of the extra sizes are the system codes
                                // themselves, so both are '' when no extra size system is set.
                                r.descmisura2 = _mis2;
                                r.misura3 = dr["MISURA3"].ToString();
                                r.descmisura3 = _mis3;

                                // Misura_Int is the tag row size B.MISURA without the per-option
                                // override and without ISNULL.
                                r.Misura_Int = dr["MisuraUni"].ToString();

                                // Campaign columns come from a left join, so a row with no
                                // matching campaign gets the ISNULL defaults in the query. The
                                // unboxing casts to DateTime and short then depend on what type
                                // those defaults take.
                                r.Campa_Al = (DateTime)dr["Al"];
                                r.Campa_Anno = (short)dr["Anno"];
                                r.Campa_Dal = (DateTime)dr["Dal"];
                                r.Campa_Desc = dr["Descrizione"].ToString();
                                r.Campa_Name = dr["Name"].ToString();
                                r.Campa_Periodo = dr["Periodo"].ToString();

                                // Both prices come from pelbevo_getPrezzoItem for the item and its
                                // INDTAG, and are 0 when the function returns NULL.
                                r.price = (decimal)dr["Price"];
                                r.price2 = (decimal)dr["Price2"];
                                r.CodNum = dr["CODNUM"].ToString();
                                // An empty datarif skips the lookup, so sveprice, svesco and the
                                // two code fields stay at the defaults of RigaEtichette.
                                if (datarif != "")
                                {
                                    // This runs one lookup per row read, including rows the window
                                    // later drops.
                                    DatiSve meglio = GetDatiSve(r.ItemCode, whscode, datarif, objArcBl, r.IndTag);

                                    // Both values start at 0, so a lookup with no net price,
                                    // percentage or amount leaves sveprice at 0. The two codes are
                                    // copied in every case.
                                    r.sveprice = 0;
                                    r.svesco = 0;
                                    r.svescodesc = meglio.codsve;
                                    r.svesottcodesc = meglio.sottcodsve;

                                    // Only one discount kind is applied: a net price wins over a
                                    // percentage, and a percentage wins over a fixed amount.
                                    // Example: prezzonetto 79.90 with sconto 20 gives sveprice
                                    // 79.90 and svesco 0.
                                    if (meglio.prezzonetto != decimal.Zero)
                                    {
                                        r.sveprice = meglio.prezzonetto;
                                    }
                                    else
                                        if (meglio.sconto != decimal.Zero)
                                        {
                                            decimal[] scos = new decimal[1];
                                            scos[0] = meglio.sconto;
                                            r.svesco = meglio.sconto;
                                            // The list price, a quantity argument of 1 and a
                                            // one-element discount array go to GetImportoRiga. Its
                                            // result becomes sveprice, and svesco records the
                                            // percentage used.
                                            r.sveprice = this.GetImportoRiga((decimal)dr["Price"], 1, scos);
                                        }
                                        else if (meglio.scoval != decimal.Zero)
                                        {
                                            // A fixed amount is taken off the list price: Price
                                            // 100 with scoval 15 gives sveprice 85. svesco stays
                                            // 0.
                                            r.sveprice = (decimal)dr["Price"] - meglio.scoval;
                                        }
                                   

                                }

                                // Only rows with a positive label count are kept. The total below
                                // adds the truncated integer count, so a dropped row adds 0.
                                if (r.quantity > decimal.Zero) oStapmaEt.Righe.Add(r);
                                oStapmaEt.NumEtichette += (int)r.quantity;

                                // indx always moves by the row's full Quantity, even for dropped
                                // or trimmed rows, so later positions keep counting from the true
                                // start of the list.
                                indx += Convert.ToInt32(dr["Quantity"]);

                            }
                        }

                    }
                    // The connection is closed before the temp table step, which opens its own
                    // access through SetBCodeTempTable.
                    cn.Close();
                }



                // -1 is passed here for both sources; the result of this call is the method's
                // return value. The call also runs when no row was kept and Righe is empty.
                res = SetBCodeTempTable(oStapmaEt, -1);

                return res;        
            }
            catch (Exception ex)
            {
                // The exception is not rethrown. The caller sees 0 and finds the message in
                // ValidationErrors under code ETBL01.
                ValidationErrors.Add(new ValidationError("ETBL01", ex.Message));
            }

            // Reached only after an exception, since the try block returns on success.
            return 0;

        }

        /// <summary>
        /// Builds labels for the repair documents whose DOCENTRY is in Id, using the same row
        /// mapping and da..a window as the stock method. The supplier comes from the document's
        /// return supplier joined to OCRD. There are no campaign, MisuraUNI or discount fields, so
        /// those row fields stay at their defaults.
        /// </summary>
        public long PrepareLabelsFromListaRiparaz(List<int> Id, int ListNum1, int ListNum2, int DocType, int da, int a)
        {
            try
            {
            

                string tabellamisure = "";
                string misure = " '' AS MISURA2, \r\n                                   '' AS MISURA3, \r\n                                     ";


                // Same size system handling as the stock method, including the lasting fill of
                // _mis3 from _mis2.
                if (_mis2 != "" || _mis3 != "")
                {
                    if (_mis3 == "") _mis3 = _mis2;
                        tabellamisure = "LEFT OUTER JOIN \r\n                            dbo.PELBEVO_TAG_RIG AS M2 ON M2.CODTAG=T.CODTAG AND M2.INDTAG=A.INDTAG AND M2.CODNAZ=@mis2 \r\n                            LEFT OUTER JOIN \r\n                            dbo.PELBEVO_TAG_RIG AS M3 ON M3.CODTAG=T.CODTAG AND M3.INDTAG=A.INDTAG AND M3.CODNAZ=@mis3 ";

                        misure = " CASE T.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M2.MISURA, '') END AS MISURA2,\r\n                                CASE T.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M3.MISURA, '') END AS MISURA3,\r\n                              ";
                }

                // The returned text is placed as is inside the IN (...) of the WHERE clause, so
                // the rows read are exactly those whose DOCENTRY matches it.
                string inList = GetQueryDocEntryList(Id);
                // Only the listed repair documents are read. Supplier code and name come from the
                // document's U_PELBEVO_FORN_RESO and OCRD. Unlike the stock-list query, there are no
                // campaign or MisuraUNI columns, so this path leaves those row fields unset.
                string q = "SELECT \r\n                           IDBAR, \r\n                            BARCODE, \r\n                            A.ITEMCODE, \r\n                            OITM.ITEMNAME, \r\n                            OITM.ItmsGrpCod,\r\n                            OMRC.Firmname,\r\n                            OITB.ItmsGrpNam, \r\n                            TM.DOCENTRY, \r\n                            DOC.DocNum, \r\n                            DOC.DocDate, \r\n                            DOC.U_PELBEVO_FORN_RESO as CardCode,\r\n                            BP.CardName,\r\n                            ISNULL(SERBAR, 0) AS SERBAR, \r\n                            ISNULL(A.IDTAG, 0) AS IDTAG, \r\n                            A.INDTAG,  \r\n                            ISNULL(A.QTA,1) AS QTA, \r\n                            TM.Quantity, \r\n                            A.CODNUM, \r\n                            S1.REFERENZA, \r\n                            S1.REF_FORN, \r\n                            ISNULL (S1.RICERCA, '') AS RICERCA, \r\n                            S1.COLORE, \r\n                            S1.COL_FORN,\r\n                            S1.VARIANTE, \r\n                            ISNULL(S1.CARA01, '') AS CARA01, \r\n                            ISNULL(S1.CARA02, '') AS CARA02, \r\n                            ISNULL(S1.CARA03, '') AS CARA03, \r\n                            ISNULL(S1.CARA04, '') AS CARA04, \r\n                            ISNULL(S1.CARA05, '') AS CARA05, \r\n                            ISNULL(S1.CARA06, '') AS CARA06, \r\n                            ISNULL(S1.CARA07, '') AS CARA07, \r\n                            ISNULL(S1.CARA08, '') AS CARA08, \r\n                            ISNULL(S1.CARA09, '') AS CARA09, \r\n                            ISNULL(S1.CARA10, '') AS CARA10, \r\n                            ISNULL(S1.CARA11, '') AS CARA11, \r\n                            ISNULL(S1.CARA12, '') AS CARA12, \r\n                            ISNULL(S1.CARA13, '') AS CARA13, \r\n                            ISNULL(S1.CARA14, '') AS CARA14, \r\n                            ISNULL(S1.CARA15, '') AS CARA15, \r\n                            ISNULL(S1.CARA16, '') AS CARA16,\r\n                            S1.CAMPACQU, \r\n                            CASE ISNULL(F.MISURAOPE, '') WHEN '' THEN ISNULL(B.MISURA, '') ELSE F.MISURAOPE END AS MISURA, \r\n                            ISNULL(F.MISURAOPE, '') AS MISURAOPE, \r\n                            (cast(OITM.ItemName as nvarchar))  AS DESCR, \r\n                            T.CODNAZ, \r\n                            " + misure + "\r\n                          isnull((select dbo.pelbevo_getPrezzoItem(@listnum,a.ItemCode,A.INDTAG)),0) as Price,\r\n                            isnull((select dbo.pelbevo_getPrezzoItem(@listnum2,a.ItemCode,A.INDTAG)),0) as Price2\r\n                            FROM \r\n                            dbo.PELBEVO_BARCODE AS A \r\n                            Join \r\n                            dbo.OITM ON OITM.ItemCode=A.ITEMCODE \r\n                            Join \r\n                            dbo.OMRC ON OITM.FirmCode=OMRC.FirmCode \r\n                            Join \r\n                            dbo.OITB ON OITB.ItmsGrpCod=OITM.ItmsGrpCod \r\n                            Join \r\n                            dbo.PELBEVO_OITM_S1 AS S1 ON OITM.ItemCode=S1.ItemCode \r\n                            Join \r\n                            PELBEVO_TAG_OPT AS OPT ON S1.CODTAGOPE=OPT.CODTAGOPE \r\n                            Join \r\n                            PELBEVO_TAG_TES AS T ON T.CODTAG=OPT.CODTAG AND T.CODNAZ=OPT.CODNAZ \r\n                            Join \r\n                            PELBEVO_RIPARAZIONI_R AS TM ON TM.ItemCode = OITM.ItemCode \r\n                            Join \r\n                            PELBEVO_RIPARAZIONI_T AS DOC ON DOC.DOCENTRY = TM.DOCENTRY AND TM.INDTAG=A.INDTAG \r\n                            Join \r\n                            OCRD as bp on bp.cardcode = doc.U_Pelbevo_FORN_RESO\r\n                            join\r\n                            dbo.PELBEVO_TAG_RIG AS B ON B.CODTAG=T.CODTAG AND B.INDTAG=A.INDTAG AND T.CODNAZ=B.CODNAZ \r\n                            " + tabellamisure + "    \r\n                            LEFT OUTER JOIN \r\n                            dbo.PELBEVO_TAG_OPR AS F ON F.CODTAGOPE=OPT.CODTAGOPE AND F.INDTAG=A.INDTAG AND F.CODNAZ=OPT.CODNAZ \r\n                            LEFT OUTER JOIN \r\n                            dbo.ITM1 AS I ON I.ItemCode=OITM.ItemCode AND I.PriceList = @listnum \r\n                            LEFT OUTER JOIN \r\n                            dbo.ITM1 AS I2 ON I2.ItemCode=OITM.ItemCode AND I2.PriceList = @listnum2                             \r\n                            WHERE TM.DOCENTRY IN (" + inList + ") ORDER BY TM.DocEntry, TM.LineNum, TM.INDTAG ";


                long res = 0;
                using (DbConnection cn = database.CreateConnection())
                {
                    cn.Open();
                    using (DbCommand dbcmd = cn.CreateCommand())
                    {
                        dbcmd.CommandTimeout = 0;
                        dbcmd.CommandText = q;

                        database.AddInParameter(dbcmd, "objtype", DbType.Int32, DocType);
                        database.AddInParameter(dbcmd, "listnum", DbType.Int32, ListNum1);
                        database.AddInParameter(dbcmd, "listnum2", DbType.Int32, ListNum2);
                        // Added only when the query text has the @mis2 and @mis3 joins.
                        if (tabellamisure != "")
                        {
                            database.AddInParameter(dbcmd, "mis2", DbType.String, _mis2);
                            database.AddInParameter(dbcmd, "mis3", DbType.String, _mis3);
                        }

                        using (IDataReader dr = dbcmd.ExecuteReader())
                        {
                            oStapmaEt = new StampaEticehtte();
                            oStapmaEt.Righe = new List<RigaEtichette>();
                            int indx = 1;
                            while (dr.Read())
                            {

                                // The header is taken as in the stock method, from the first row
                                // kept, or from the last row read when every row is cut to zero.
                                if (oStapmaEt.Righe.Count == 0)
                                {
                                    // DocEntry is the first requested id, even when the header row
                                    // comes from another document in the list. DocNum, DocDate and
                                    // the supplier come from that row.
                                    oStapmaEt.DocEntry = Id[0];
                                    oStapmaEt.DocType = DocType;
                                    oStapmaEt.Listino = ListNum1;
                                    oStapmaEt.Listino2 = ListNum2;
                                    oStapmaEt.DocDate = (DateTime)dr["DocDate"];
                                    oStapmaEt.DocNum = (int)dr["DocNum"];
                                    oStapmaEt.CardCode = dr["CardCode"].ToString();
                                    oStapmaEt.CardName = dr["Cardname"].ToString();
                                }

                                RigaEtichette r = new RigaEtichette();
                                r.ItemCode = dr["ITEMCODE"].ToString();
                                r.ItemName = dr["ITEMNAME"].ToString();
                                r.Brand = dr["Firmname"].ToString();
                                r.ItmsGrpCod = dr["ItmsGrpCod"].ToString();
                                r.ItemsGroup = dr["ItmsGrpNam"].ToString();
                                r.barcode = dr["BARCODE"].ToString();

                                r.colore = dr["COLORE"].ToString();
                                r.col_forn = dr["COL_FORN"].ToString();
                                r.CodRef = dr["REFERENZA"].ToString();
                                r.campacqu = dr["CAMPACQU"].ToString();

                                r.reparto = dr["CARA01"].ToString();

                                r.caratt_01 = dr["CARA01"].ToString();
                                r.caratt_02 = dr["CARA02"].ToString();
                                r.caratt_03 = dr["CARA03"].ToString();
                                r.caratt_04 = dr["CARA04"].ToString();
                                r.caratt_05 = dr["CARA05"].ToString();
                                r.caratt_06 = dr["CARA06"].ToString();
                                r.caratt_07 = dr["CARA07"].ToString();
                                r.caratt_08 = dr["CARA08"].ToString();
                                r.caratt_09 = dr["CARA09"].ToString();
                                r.caratt_10 = dr["CARA10"].ToString();
                                r.caratt_11 = dr["CARA11"].ToString();
                                r.caratt_12 = dr["CARA12"].ToString();
                                r.caratt_13 = dr["CARA13"].ToString();
                                r.caratt_14 = dr["CARA14"].ToString();
                                r.caratt_15 = dr["CARA15"].ToString();
                                r.caratt_16 = dr["CARA16"].ToString();

                                r.Ref_Forn = dr["REF_FORN"].ToString();
                                r.variante = dr["VARIANTE"].ToString();
                                r.IndTag = (int)dr["INDTAG"];
                                r.IdTag = (int)dr["IDTAG"];

                                // Rows are read in DocEntry, LineNum, INDTAG order, so the label
                                // positions run through the documents one after another, in that
                                // order.
                                if (da > 0 && a > 0)
                                {
                                    // When the window lies wholly inside one row, the second
                                    // branch takes both bounds. Example: da=3, a=6 and a single
                                    // row of 10 at indx 1 give Math.Min(11, 7) - 3 = 4 labels,
                                    // positions 3 to 6.
                                    if (indx + Convert.ToInt32(dr["Quantity"]) <= da || indx > a)
                                        r.quantity = decimal.Zero;
                                    else if (indx < da && indx + Convert.ToInt32(dr["Quantity"]) > da)
                                        r.quantity = Math.Min(indx + Convert.ToInt32(dr["Quantity"]), a + 1) - da;
                                    else if (indx <= a && indx + Convert.ToInt32(dr["Quantity"]) > a)
                                        r.quantity = a - indx + 1;
                                    else
                                        r.quantity = (decimal)dr["Quantity"];
                                }
                                else
                                    r.quantity = (decimal)dr["Quantity"];


                                r.misura = dr["MISURA"].ToString();
                                r.misuraope = dr["MISURAOPE"].ToString();
                                // As in the stock method, descmisura is the tag header's size
                                // system code.
                                r.descmisura =  dr["CODNAZ"].ToString();

                                r.misura2 = dr["MISURA2"].ToString();
                                r.descmisura2 = _mis2;
                                r.misura3 = dr["MISURA3"].ToString();
                                r.descmisura3 = _mis3;

                                // Prices use the same function and defaults as the stock path. No
                                // discount lookup is made here, so sveprice and svesco stay unset.
                                r.price = (decimal)dr["Price"];
                                r.price2 = (decimal)dr["Price2"];
                                r.CodNum = dr["CODNUM"].ToString();
                                
                                // A row cut to zero by the window is left out, while the label
                                // total only grows by the kept count.
                                if (r.quantity > decimal.Zero) oStapmaEt.Righe.Add(r);
                                oStapmaEt.NumEtichette += (int)r.quantity;

                                // Adding the full Quantity keeps later positions right across
                                // lines and documents, whatever the window did to this row.
                                indx += Convert.ToInt32(dr["Quantity"]);

                            }
                        }

                    }
                    cn.Close();
                }



                // Same hand-off as the stock method; its return value is passed back to the
                // caller.
                res = SetBCodeTempTable(oStapmaEt, -1);

                return res;
            }
            catch (Exception ex)
            {
                // Errors are recorded under the same ETBL01 code as the stock method, so the two
                // sources cannot be told apart by code.
                ValidationErrors.Add(new ValidationError("ETBL01", ex.Message));
            }

            return 0;

        }

        /// <summary>
        /// Forwards to the eight-argument overload with da and a at -1 and empty strings for the
        /// last two arguments.
        /// </summary>
        public long PrepareLabelsFromLista(List<int> DocEntryList, int ListNum1, int ListNum2, int DocType)
        {
            return PrepareLabelsFromLista(DocEntryList, ListNum1, ListNum2, DocType, -1, -1, "", "");
        }
        /// <summary>
        /// With da and a at -1, every row keeps its full Quantity and every row with a positive
        /// count is printed.
        /// </summary>
        public long PrepareLabelsFromListaRiparaz(List<int> DocEntryList, int ListNum1, int ListNum2, int DocType)
        {
            return PrepareLabelsFromListaRiparaz(DocEntryList, ListNum1, ListNum2, DocType, -1, -1);
        }
    }
}
