/*
 * Builds a label print batch from one or more list documents and stores it through
 * SetBCodeTempTable, returning the id it gives back. Both public methods build the same SQL
 * SELECT, which joins barcodes, items, brands, groups, item extensions, tag options, sizes and
 * campaign data to the list document lines. They then map each result row to a RigaEtichette
 * inside a new StampaEticehtte held in the class member oStapmaEt. PrepareLabelsFromListaArt also
 * limits the items through an IN clause of @artN placeholders from GetListaParametriArt, and binds
 * one parameter per placeholder. Both methods read the instance values _mis2, _mis3 and
 * _seriebcode, and may overwrite _mis3. A positive da/a pair trims label counts by running
 * position, and a non-empty datarif adds one GetDatiSve lookup per row.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using BelvaTro.BusinessObjects;
using BelvaTro.Common;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;

namespace BelvaTro.BusinessLayer
{
    public partial class EtichetteBL : BaseBL
    {
        /// <summary>
        /// Returns the id from SetBCodeTempTable, or 0 when anything inside the try throws,
        /// including the final save. Rows come from the list documents in Id, filtered to barcodes
        /// whose SERBAR equals _seriebcode. Prices come from lists ListNum1 and ListNum2. The first
        /// element of Id is read as soon as the first row arrives.
        /// </summary>
        public long PrepareLabelsFromLista(List<int> Id, int ListNum1, int ListNum2, int DocType, int da, int a, string whscode, string datarif)
        {
            try
            {
                // Fetched once and then passed to every GetDatiSve call below, rather than looked
                // up again for each row.
                ArticoliBL BLArt = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();

                // Stays empty when no extra size codes are set, so the query then joins only the
                // base size table B.
                String innerURL = "";
                // These constant empty columns keep MISURA2 and MISURA3 in the result set, so the
                // reader lookups below work whether or not the extra joins are added.
                String misuraURL = " '' AS MISURA2, \r\n" +
                                   "'' AS MISURA3, \r\n" +
                                     "";
                // A null code also enters this branch, because null differs from the empty string.
                // The parameters bound below send null as an empty string.
                if (_mis2 != "" || _mis3 != "")
                {
                    // This writes the instance field. With _mis2 = "X" and _mis3 = "", both joins
                    // M2 and M3 look up code "X", and later calls on this object also see _mis3 =
                    // "X".
                    if (_mis3 == "")
                        _mis3 = _mis2;
                    // Left joins are used, so an item with no size row for the extra codes still
                    // appears, with an empty size instead of being dropped.
                    innerURL = "LEFT OUTER JOIN \r\n" +
                            "dbo.PELBEVO_TAG_RIG AS M2 ON M2.CODTAG=T.CODTAG AND M2.INDTAG=A.INDTAG AND M2.CODNAZ=@mis2 \r\n" +
                            "LEFT OUTER JOIN \r\n" +
                            "dbo.PELBEVO_TAG_RIG AS M3 ON M3.CODTAG=T.CODTAG AND M3.INDTAG=A.INDTAG AND M3.CODNAZ=@mis3 ";
                    // When the tag header's CODNAZ is 'INT', both extra sizes are blanked.
                    // Otherwise the joined size is used, or '' when no row joined.
                    misuraURL = " CASE T.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M2.MISURA, '') END AS MISURA2,\r\n" +
                                "CASE T.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M3.MISURA, '') END AS MISURA3,\r\n" +
                              "";
                }
                // The text returned for Id is pasted unchanged between the parentheses of the
                // WHERE ... IN clause.
                String query_elenco = GetQueryDocEntryList(Id);
                // The inner joins keep a barcode only when it has an item, a brand, a group, an S1
                // row, a tag option, a tag header, a list line with the same INDTAG, a list header
                // and a base size row. MISURA takes the operator size F.MISURAOPE when it is
                // non-empty, and falls back to B.MISURA otherwise. The ISNULL defaults on the
                // campaign columns give the casts below a value when no PELBEVO_CAMPACQU row
                // matches. The ORDER BY fixes the sequence in which the running position i counts
                // labels.
                string queryString = "SELECT \r\n" +
                           "IDBAR, \r\n" +
                            "BARCODE, \r\n" +
                            "A.ITEMCODE, \r\n" +
                            "OITM.ITEMNAME, \r\n" +
                            "OITM.ItmsGrpCod,\r\n" +
                            "OMRC.Firmname,\r\n" +
                            "OITB.ItmsGrpNam, \r\n" +
                            "TM.DOCENTRY, \r\n" +
                            "DOC.DocNum, \r\n" +
                            "DOC.DocDate, \r\n" +
                            "DOC.CardCode,\r\n" +
                            "DOC.CardName,\r\n" +
                            "ISNULL(SERBAR, 0) AS SERBAR, \r\n" +
                            "ISNULL(A.IDTAG, 0) AS IDTAG, \r\n" +
                            "A.INDTAG,  \r\n" +
                            "ISNULL(A.QTA,1) AS QTA, \r\n" +
                            "TM.Quantity, \r\n" +
                            "A.CODNUM, \r\n" +
                            "S1.REFERENZA, \r\n" +
                            "S1.REF_FORN, \r\n" +
                            "ISNULL (S1.RICERCA, '') AS RICERCA, \r\n" +
                            "S1.COLORE, \r\n" +
                            "S1.COL_FORN,\r\n" +
                            "S1.VARIANTE, \r\n" +
                            "ISNULL(S1.CARA01, '') AS CARA01, \r\n" +
                            "ISNULL(S1.CARA02, '') AS CARA02, \r\n" +
                            "ISNULL(S1.CARA03, '') AS CARA03, \r\n" +
                            "ISNULL(S1.CARA04, '') AS CARA04, \r\n" +
                            "ISNULL(S1.CARA05, '') AS CARA05, \r\n" +
                            "ISNULL(S1.CARA06, '') AS CARA06, \r\n" +
                            "ISNULL(S1.CARA07, '') AS CARA07, \r\n" +
                            "ISNULL(S1.CARA08, '') AS CARA08, \r\n" +
                            "ISNULL(S1.CARA09, '') AS CARA09, \r\n" +
                            "ISNULL(S1.CARA10, '') AS CARA10, \r\n" +
                            "ISNULL(S1.CARA11, '') AS CARA11, \r\n" +
                            "ISNULL(S1.CARA12, '') AS CARA12, \r\n" +
                            "ISNULL(S1.CARA13, '') AS CARA13, \r\n" +
                            "ISNULL(S1.CARA14, '') AS CARA14, \r\n" +
                            "ISNULL(S1.CARA15, '') AS CARA15, \r\n" +
                            "ISNULL(S1.CARA16, '') AS CARA16, \r\n" +
                            "S1.CAMPACQU, \r\n" +
                            "CASE ISNULL(F.MISURAOPE, '') WHEN '' THEN ISNULL(B.MISURA, '') ELSE F.MISURAOPE END AS MISURA, \r\n" +
                            "ISNULL(F.MISURAOPE, '') AS MISURAOPE, \r\n" +
                            "B.MISURA AS MisuraUNI,\r\n" +
                            "(cast(OITM.ItemName as nvarchar))  AS DESCR, \r\n" +
                            "T.CODNAZ, \r\n" +
                            misuraURL +
                          "isnull((select dbo.pelbevo_getPrezzoItem(@listnum,a.ItemCode,A.INDTAG)),0) as Price,\r\n" +
                            "isnull((select dbo.pelbevo_getPrezzoItem(@listnum2,a.ItemCode,A.INDTAG)),0) as Price2,\r\n" +
                            "isnull(CA.NAME, '') as NAME,\r\n" +
                            "isnull(CA.DESCRIZIONE, '') as DESCRIZIONE,\r\n" +
                            "isnull(CA.ANNO, '') as ANNO,\r\n" +
                            "isnull(CA.PERIODO,'') as PERIODO,\r\n" +
                            "isnull(CA.DAL, 0) as DAL,\r\n" +
                            "isnull(CA.AL, 0) as AL\r\n" +
                            "FROM \r\n" +
                            "dbo.PELBEVO_BARCODE AS A \r\n" +
                            " Join \r\n" +
                            "dbo.OITM ON OITM.ItemCode=A.ITEMCODE \r\n" +
                            " Join \r\n" +
                            "dbo.OMRC ON OITM.FirmCode=OMRC.FirmCode \r\n" +
                            " Join \r\n" +
                            "dbo.OITB ON OITB.ItmsGrpCod=OITM.ItmsGrpCod \r\n" +
                            " Join \r\n" +
                            "dbo.PELBEVO_OITM_S1 AS S1 ON OITM.ItemCode=S1.ItemCode \r\n" +
                            " Join \r\n" +
                            "PELBEVO_TAG_OPT AS OPT ON S1.CODTAGOPE=OPT.CODTAGOPE \r\n" +
                            " Join \r\n" +
                            "PELBEVO_TAG_TES AS T ON T.CODTAG=OPT.CODTAG AND T.CODNAZ=OPT.CODNAZ \r\n" +
                            " Join \r\n" +
                            "PELBEVO_DOCMIS_LISTE AS TM ON TM.ItemCode = OITM.ItemCode \r\n" +
                            " Join \r\n" +
                            "PELBEVO_LISTA_T AS DOC ON DOC.DOCENTRY = TM.DOCENTRY AND TM.INDTAG=A.INDTAG \r\n" +
                            "Join \r\n" +
                            "dbo.PELBEVO_TAG_RIG AS B ON B.CODTAG=T.CODTAG AND B.INDTAG=A.INDTAG AND T.CODNAZ=B.CODNAZ \r\n" +
                            innerURL +
                            "LEFT OUTER JOIN \r\n" +
                            "dbo.PELBEVO_TAG_OPR AS F ON F.CODTAGOPE=OPT.CODTAGOPE AND F.INDTAG=A.INDTAG AND F.CODNAZ=OPT.CODNAZ \r\n" +
                            "LEFT OUTER JOIN \r\n" +
                            "dbo.ITM1 AS I ON I.ItemCode=OITM.ItemCode AND I.PriceList = @listnum \r\n" +
                            "LEFT OUTER JOIN \r\n" +
                            "dbo.ITM1 AS I2 ON I2.ItemCode=OITM.ItemCode AND I2.PriceList = @listnum2 " +
                            "LEFT OUTER JOIN PELBEVO_CAMPACQU CA ON S1.CAMPACQU=CA.CODE\r\n" +
                            "WHERE TM.DOCENTRY IN (" + query_elenco + ") AND A.SERBAR=" + _seriebcode + "\r\n " +
                            "ORDER BY TM.DocEntry, TM.LineNum, TM.INDTAG ";

                // Stays 0 unless SetBCodeTempTable completes.
                long idstampa = 0;

                // The using block disposes the connection even when reading throws, so the catch
                // below is reached with the connection released.
                using (DbConnection connection = database.CreateConnection())
                {
                    connection.Open();
                    using (DbCommand command = connection.CreateCommand())
                    {
                        // A timeout of 0 lets the command run without a time limit. The per-row
                        // price functions can make large documents slow.
                        command.CommandTimeout = 0;
                        command.CommandText = queryString;
                        database.AddInParameter(command, "objtype", DbType.Int32, DocType);
                        // @listnum feeds both pelbevo_getPrezzoItem and the ITM1 join alias I.
                        // @listnum2 feeds Price2 and alias I2.
                        database.AddInParameter(command, "listnum", DbType.Int32, ListNum1);
                        database.AddInParameter(command, "listnum2", DbType.Int32, ListNum2);
                        // Both size codes are bound even when innerURL is empty and the query has
                        // no @mis2 or @mis3.
                        database.AddInParameter(command, "mis2", DbType.String, _mis2 ?? "");
                        database.AddInParameter(command, "mis3", DbType.String, _mis3 ?? "");
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            // A new batch replaces whatever oStapmaEt held before. It is created
                            // before the first Read, so an empty result still reaches
                            // SetBCodeTempTable as a batch with no lines.
                            oStapmaEt = new StampaEticehtte();
                            oStapmaEt.Righe = new List<RigaEtichette>();

                            // i is the 1-based position of the current row's first label across
                            // all rows in query order. For example, rows with Quantity 5 then 3
                            // start at positions 1 and 6.
                            int i = 1;
                            while (reader.Read())
                            {

                                // The header is refilled from every row until the first row with a
                                // positive quantity is kept. When the da/a window drops the early
                                // rows, the header comes from the first row that was kept, or from
                                // the last row read if none is kept.
                                if (oStapmaEt.Righe.Count == 0)
                                {
                                    // Only the first document entry is recorded, even when Id
                                    // lists several documents whose lines all go into this batch.
                                    oStapmaEt.DocEntry = Id[0];
                                    oStapmaEt.DocType = DocType;
                                    oStapmaEt.Listino = ListNum1;
                                    oStapmaEt.Listino2 = ListNum2;
                                    // These are direct casts. A DBNull DocDate or DocNum throws
                                    // InvalidCastException, which ends up in the catch block and
                                    // makes the method return 0.
                                    oStapmaEt.DocDate = (DateTime)reader["DocDate"];
                                    oStapmaEt.DocNum = (int)reader["DocNum"];
                                    oStapmaEt.CardCode = reader["CardCode"].ToString();
                                    oStapmaEt.CardName = reader["Cardname"].ToString();
                                }


                                // One label line is built for each result row, that is, for each
                                // barcode joined to each matching list line.
                                RigaEtichette oNewRiga = new RigaEtichette();
                                oNewRiga.ItemCode = reader["ITEMCODE"].ToString();
                                oNewRiga.ItemName = reader["ITEMNAME"].ToString();
                                oNewRiga.Brand = reader["Firmname"].ToString();
                                oNewRiga.ItmsGrpCod = reader["ItmsGrpCod"].ToString();
                                oNewRiga.ItemsGroup = reader["ItmsGrpNam"].ToString();
                                oNewRiga.barcode = reader["BARCODE"].ToString();
                                oNewRiga.colore = reader["COLORE"].ToString();
                                oNewRiga.col_forn = reader["COL_FORN"].ToString();
                                oNewRiga.CodRef = reader["REFERENZA"].ToString();
                                oNewRiga.campacqu = reader["CAMPACQU"].ToString();
                                // reparto and caratt_01 both carry the same CARA01 value.
                                oNewRiga.reparto = reader["CARA01"].ToString();
                                oNewRiga.caratt_01 = reader["CARA01"].ToString();
                                oNewRiga.caratt_02 = reader["CARA02"].ToString();
                                oNewRiga.caratt_03 = reader["CARA03"].ToString();
                                oNewRiga.caratt_04 = reader["CARA04"].ToString();
                                oNewRiga.caratt_05 = reader["CARA05"].ToString();
                                oNewRiga.caratt_06 = reader["CARA06"].ToString();
                                oNewRiga.caratt_07 = reader["CARA07"].ToString();
                                oNewRiga.caratt_08 = reader["CARA08"].ToString();
                                oNewRiga.caratt_09 = reader["CARA09"].ToString();
                                oNewRiga.caratt_10 = reader["CARA10"].ToString();
                                oNewRiga.caratt_11 = reader["CARA11"].ToString();
                                oNewRiga.caratt_12 = reader["CARA12"].ToString();
                                oNewRiga.caratt_13 = reader["CARA13"].ToString();
                                oNewRiga.caratt_14 = reader["CARA14"].ToString();
                                oNewRiga.caratt_15 = reader["CARA15"].ToString();
                                oNewRiga.caratt_16 = reader["CARA16"].ToString();
                                oNewRiga.Ref_Forn = reader["REF_FORN"].ToString();
                                oNewRiga.variante = reader["VARIANTE"].ToString();
                                // INDTAG is cast without a default, so it must be a non-null int.
                                // IDTAG already falls back to 0 in the query.
                                oNewRiga.IndTag = (int)reader["INDTAG"];
                                oNewRiga.IdTag = (int)reader["IDTAG"];
                                // Windowing applies only when both bounds are positive, otherwise
                                // the full Quantity is kept. In the window, a row with i = 1,
                                // Quantity = 10, da = 3 and a = 5 takes the second branch: Min(11,
                                // 6) - 3 = 3 labels. A row with i = 4, Quantity = 2 lies wholly
                                // inside 3..8 and keeps 2.
                                if (da > 0 && a > 0)
                                {
                                    // With Quantity 5, a row starting at i=1 with da=3 keeps 1+5-3
                                    // = 3 labels (3, 4, 5). A row starting at i=6 with a=8 keeps
                                    // 8-6+1 = 3 labels (6, 7, 8). A row ending before da, or
                                    // starting after a, keeps 0.
                                    if (i + Convert.ToInt32(reader["Quantity"]) <= da || i > a)
                                        oNewRiga.quantity = 0;
                                    else if (i < da && i + Convert.ToInt32(reader["Quantity"]) > da)
                                        oNewRiga.quantity = (Math.Min(i + Convert.ToInt32(reader["Quantity"]), a + 1) - da);
                                    else if (i <= a && (i + Convert.ToInt32(reader["Quantity"])) > a)
                                        oNewRiga.quantity = (a - i + 1);
                                    else
                                        oNewRiga.quantity = (decimal)reader["Quantity"];
                                }
                                else
                                    oNewRiga.quantity = (decimal)reader["Quantity"];
                                // MISURA has already been resolved in SQL to the operator size or
                                // the base size. MISURAOPE keeps the raw operator value, and
                                // MisuraUni keeps the base size.
                                oNewRiga.misura = reader["MISURA"].ToString();
                                oNewRiga.misuraope = reader["MISURAOPE"].ToString();
                                // descmisura gets the tag header's CODNAZ. descmisura2 and
                                // descmisura3 get the requested size codes from the fields.
                                oNewRiga.descmisura = reader["CODNAZ"].ToString();
                                oNewRiga.misura2 = reader["MISURA2"].ToString();
                                oNewRiga.descmisura2 = _mis2;
                                oNewRiga.misura3 = reader["MISURA3"].ToString();
                                // After the copy near the top of the method, this equals _mis2
                                // whenever _mis3 was empty.
                                oNewRiga.descmisura3 = _mis3;
                                oNewRiga.Misura_Int = reader["MisuraUni"].ToString();
                                // Al and Dal are cast straight to DateTime, so they rely on the
                                // query's ISNULL defaults when no campaign matches.
                                oNewRiga.Campa_Al = (DateTime)reader["Al"];
                                // Anno is unboxed as Int16 and then widened, because a boxed short
                                // cannot be unboxed straight to int. The column must arrive as
                                // smallint.
                                oNewRiga.Campa_Anno = (int)(Int16)reader["Anno"];
                                oNewRiga.Campa_Dal = (DateTime)reader["Dal"];
                                oNewRiga.Campa_Desc = reader["Descrizione"].ToString();
                                oNewRiga.Campa_Name = reader["Name"].ToString();
                                oNewRiga.Campa_Periodo = reader["Periodo"].ToString();
                                // Price and Price2 come from pelbevo_getPrezzoItem per item and size
                                // index. A missing price becomes 0, so the decimal cast never sees
                                // DBNull.
                                oNewRiga.price = (decimal)reader["Price"];
                                // price2 is stored only. The GetDatiSve prices below are worked
                                // out from Price, not from Price2.
                                oNewRiga.price2 = (decimal)reader["Price2"];
                                oNewRiga.CodNum = reader["CODNUM"].ToString();
                                // GetDatiSve lookups run only when a reference date is given.
                                // Otherwise sveprice and svesco keep their initial values.
                                if (datarif != "")
                                {
                                    // This makes one lookup per result row, so its cost grows with
                                    // the number of rows, including rows later dropped by the da/a
                                    // window.
                                    DatiSve DatiSv = GetDatiSve(oNewRiga.ItemCode, whscode, datarif, BLArt, oNewRiga.IndTag);
                                    // Both values are reset to 0, so a lookup with all three
                                    // values at zero leaves the line with 0 values and only the
                                    // codes filled.
                                    oNewRiga.sveprice = 0;
                                    oNewRiga.svesco = 0;
                                    oNewRiga.svescodesc = DatiSv.codsve;
                                    oNewRiga.svesottcodesc = DatiSv.sottcodsve;
                                    // Precedence is prezzonetto, then sconto, then scoval, and
                                    // only the first non-zero value is applied.
                                    if (DatiSv.prezzonetto != 0)
                                    {
                                        oNewRiga.sveprice = DatiSv.prezzonetto;
                                    }
                                    else if (DatiSv.sconto != 0)
                                    {
                                        // The single discount is wrapped in a one-element array,
                                        // because GetImportoRiga takes a sequence of discounts.
                                        // The quantity of 1 prices a single unit.
                                        decimal[] scoperc = new decimal[1];
                                        scoperc[0] = DatiSv.sconto;
                                        // svesco is set only in this branch. A net price or a
                                        // value discount leaves it at 0.
                                        oNewRiga.svesco = DatiSv.sconto;
                                        oNewRiga.sveprice = GetImportoRiga((decimal)reader["Price"], 1, scoperc);
                                    }
                                    else if (DatiSv.scoval != 0)
                                    {
                                        // The value discount is taken from Price on list 1. For
                                        // example, Price 100 and scoval 15 give sveprice 85.
                                        oNewRiga.sveprice = (decimal)reader["Price"] - DatiSv.scoval;
                                    }
                                }
                                // Rows trimmed to 0 by the window are not added, but they still
                                // advance i below.
                                if (oNewRiga.quantity > 0)
                                    oStapmaEt.Righe.Add(oNewRiga);
                                // The cast to int truncates a fractional quantity. For example,
                                // 2.5 adds 2 labels.
                                oStapmaEt.NumEtichette = oStapmaEt.NumEtichette + (int)oNewRiga.quantity;
                                // i moves forward by the full row Quantity, not by the trimmed
                                // count, so the positions stay the same whatever the window is.
                                // Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5
                                // becomes 4.
                                i = i + Convert.ToInt32(reader["Quantity"]);
                            }
                        }

                    }
                    // Closes the connection before the batch is saved. The using block would
                    // dispose it anyway.
                    connection.Close();
                }
                // This call sits inside the try, so a failure while saving is also reported as
                // ETBL01 with a return value of 0.
                idstampa = SetBCodeTempTable(oStapmaEt, -1);
                return idstampa;

            }
            catch (Exception Ex)
            {
                // Only the exception message is kept. Both public methods use the code ETBL01, so
                // the code alone does not tell which one failed.
                ValidationErrors.Add(new ValidationError("ETBL01", Ex.Message));
            }
            // A return value of 0 tells the caller that the batch was not saved and that
            // ValidationErrors holds the reason.
            return 0;
        }


        /// <summary>
        /// Stampa etichette con selezione di subset di articoli.
        /// </summary>
        /// <param name="listart">List of articoli da stampare</param>
        public long PrepareLabelsFromListaArt(List<int> Id, int ListNum1, int ListNum2, int DocType, int da, int a, string whscode, string datarif, List<string> listart)
        {
            // The flow matches PrepareLabelsFromLista, except that the rows are also limited to
            // item codes in listart through bound parameters.
            try
            {
                // Looked up once and reused for each GetDatiSve call in the read loop.
                ArticoliBL BLArt = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();

                // Empty unless extra size codes are set, in which case the M2 and M3 joins are
                // added.
                String innerURL = "";
                // These placeholder columns keep MISURA2 and MISURA3 readable when no extra sizes
                // are joined.
                String misuraURL = " '' AS MISURA2, \r\n" +
                                   "'' AS MISURA3, \r\n" +
                                     "";
                // Null also counts as set here, and null is sent as an empty string below.
                if (_mis2 != "" || _mis3 != "")
                {
                    // This overwrites the instance field _mis3 with _mis2, which also affects
                    // later calls on the same object.
                    if (_mis3 == "")
                        _mis3 = _mis2;
                    // Left joins keep items that lack a size row for the extra codes.
                    innerURL = "LEFT OUTER JOIN \r\n" +
                            "dbo.PELBEVO_TAG_RIG AS M2 ON M2.CODTAG=T.CODTAG AND M2.INDTAG=A.INDTAG AND M2.CODNAZ=@mis2 \r\n" +
                            "LEFT OUTER JOIN \r\n" +
                            "dbo.PELBEVO_TAG_RIG AS M3 ON M3.CODTAG=T.CODTAG AND M3.INDTAG=A.INDTAG AND M3.CODNAZ=@mis3 ";
                    // Extra sizes are blanked for tag headers with CODNAZ 'INT'.
                    misuraURL = " CASE T.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M2.MISURA, '') END AS MISURA2,\r\n" +
                                "CASE T.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M3.MISURA, '') END AS MISURA3,\r\n" +
                              "";
                }

                // The returned text fills the document IN list of the WHERE clause.
                String query_elenco = GetQueryDocEntryList(Id);
                // For ["A", "B"], elenco is "(@art0, @art1)". The values themselves are bound as
                // parameters near the ExecuteReader call.
                string elenco = GetListaParametriArt(listart);

                // This is the same SELECT as in PrepareLabelsFromLista, with an extra
                // OITM.ITEMCODE IN filter. An empty or null listart gives IN (NULL), which matches
                // no row, so the batch stays empty.
                string queryString = "SELECT \r\n" +
                           "IDBAR, \r\n" +
                            "BARCODE, \r\n" +
                            "A.ITEMCODE, \r\n" +
                            "OITM.ITEMNAME, \r\n" +
                            "OITM.ItmsGrpCod,\r\n" +
                            "OMRC.Firmname,\r\n" +
                            "OITB.ItmsGrpNam, \r\n" +
                            "TM.DOCENTRY, \r\n" +
                            "DOC.DocNum, \r\n" +
                            "DOC.DocDate, \r\n" +
                            "DOC.CardCode,\r\n" +
                            "DOC.CardName,\r\n" +
                            "ISNULL(SERBAR, 0) AS SERBAR, \r\n" +
                            "ISNULL(A.IDTAG, 0) AS IDTAG, \r\n" +
                            "A.INDTAG,  \r\n" +
                            "ISNULL(A.QTA,1) AS QTA, \r\n" +
                            "TM.Quantity, \r\n" +
                            "A.CODNUM, \r\n" +
                            "S1.REFERENZA, \r\n" +
                            "S1.REF_FORN, \r\n" +
                            "ISNULL (S1.RICERCA, '') AS RICERCA, \r\n" +
                            "S1.COLORE, \r\n" +
                            "S1.COL_FORN,\r\n" +
                            "S1.VARIANTE, \r\n" +
                            "ISNULL(S1.CARA01, '') AS CARA01, \r\n" +
                            "ISNULL(S1.CARA02, '') AS CARA02,\r\n" +
                            "ISNULL(S1.CARA03, '') AS CARA03, \r\n" +
                            "ISNULL(S1.CARA04, '') AS CARA04, \r\n" +
                            "ISNULL(S1.CARA05, '') AS CARA05, \r\n" +
                            "ISNULL(S1.CARA06, '') AS CARA06, \r\n" +
                            "ISNULL(S1.CARA07, '') AS CARA07, \r\n" +
                            "ISNULL(S1.CARA08, '') AS CARA08, \r\n" +
                            "ISNULL(S1.CARA09, '') AS CARA09, \r\n" +
                            "ISNULL(S1.CARA10, '') AS CARA10, \r\n" +
                            "ISNULL(S1.CARA11, '') AS CARA11, \r\n" +
                            "ISNULL(S1.CARA12, '') AS CARA12, \r\n" +
                            "ISNULL(S1.CARA13, '') AS CARA13, \r\n" +
                            "ISNULL(S1.CARA14, '') AS CARA14, \r\n" +
                            "ISNULL(S1.CARA15, '') AS CARA15, \r\n" +
                            "ISNULL(S1.CARA16, '') AS CARA16,  \r\n" +
                            "S1.CAMPACQU, \r\n" +
                            "CASE ISNULL(F.MISURAOPE, '') WHEN '' THEN ISNULL(B.MISURA, '') ELSE F.MISURAOPE END AS MISURA, \r\n" +
                            "ISNULL(F.MISURAOPE, '') AS MISURAOPE, \r\n" +
                            "B.MISURA AS MisuraUNI,\r\n" +
                            "(cast(OITM.ItemName as nvarchar))  AS DESCR, \r\n" +
                            "T.CODNAZ, \r\n" +
                            misuraURL +

                            "isnull((select dbo.pelbevo_getPrezzoItem(@listnum,A.ItemCode,A.INDTAG)),0) as Price,\r\n" +
                            "isnull((select dbo.pelbevo_getPrezzoItem(@listnum2,A.ItemCode,A.INDTAG)),0) as Price2,\r\n" +
                            "isnull(CA.NAME, '') as NAME,\r\n" +
                            "isnull(CA.DESCRIZIONE, '') as DESCRIZIONE,\r\n" +
                            "isnull(CA.ANNO, '') as ANNO,\r\n" +
                            "isnull(CA.PERIODO,'') as PERIODO,\r\n" +
                            "isnull(CA.DAL, 0) as DAL,\r\n" +
                            "isnull(CA.AL, 0) as AL\r\n" +
                            "FROM \r\n" +
                            "dbo.PELBEVO_BARCODE AS A \r\n" +
                            " Join \r\n" +
                            "dbo.OITM ON OITM.ItemCode=A.ITEMCODE \r\n" +
                            " Join \r\n" +
                            "dbo.OMRC ON OITM.FirmCode=OMRC.FirmCode \r\n" +
                            " Join \r\n" +
                            "dbo.OITB ON OITB.ItmsGrpCod=OITM.ItmsGrpCod \r\n" +
                            " Join \r\n" +
                            "dbo.PELBEVO_OITM_S1 AS S1 ON OITM.ItemCode=S1.ItemCode \r\n" +
                            " Join \r\n" +
                            "PELBEVO_TAG_OPT AS OPT ON S1.CODTAGOPE=OPT.CODTAGOPE \r\n" +
                            " Join \r\n" +
                            "PELBEVO_TAG_TES AS T ON T.CODTAG=OPT.CODTAG AND T.CODNAZ=OPT.CODNAZ \r\n" +
                            " Join \r\n" +
                            "PELBEVO_DOCMIS_LISTE AS TM ON TM.ItemCode = OITM.ItemCode \r\n" +
                            " Join \r\n" +
                            "PELBEVO_LISTA_T AS DOC ON DOC.DOCENTRY = TM.DOCENTRY AND TM.INDTAG=A.INDTAG \r\n" +
                            "Join \r\n" +
                            "dbo.PELBEVO_TAG_RIG AS B ON B.CODTAG=T.CODTAG AND B.INDTAG=A.INDTAG AND T.CODNAZ=B.CODNAZ \r\n" +
                            innerURL +
                            "LEFT OUTER JOIN \r\n" +
                            "dbo.PELBEVO_TAG_OPR AS F ON F.CODTAGOPE=OPT.CODTAGOPE AND F.INDTAG=A.INDTAG AND F.CODNAZ=OPT.CODNAZ \r\n" +
                            "LEFT OUTER JOIN \r\n" +
                            "dbo.ITM1 AS I ON I.ItemCode=OITM.ItemCode AND I.PriceList = @listnum \r\n" +
                            "LEFT OUTER JOIN \r\n" +
                            "dbo.ITM1 AS I2 ON I2.ItemCode=OITM.ItemCode AND I2.PriceList = @listnum2 " +
                            "LEFT OUTER JOIN PELBEVO_CAMPACQU CA ON S1.CAMPACQU=CA.CODE\r\n" +
                            "WHERE TM.DOCENTRY IN (" + query_elenco +
                            ") and OITM.ITEMCODE IN " +elenco+" AND A.SERBAR=" + _seriebcode + " ORDER BY TM.DocEntry, TM.LineNum, TM.INDTAG ";

                // Stays 0 unless the batch is saved.
                long idstampa = 0;

                // Disposed by the using block even when reading throws.
                using (DbConnection connection = database.CreateConnection())
                {
                    connection.Open();
                    using (DbCommand command = connection.CreateCommand())
                    {
                        // A timeout of 0 means the command has no time limit.
                        command.CommandTimeout = 0;
                        command.CommandText = queryString;
                        // The list and size parameters are bound the same way as in the other
                        // method.
                        database.AddInParameter(command, "objtype", DbType.Int32, DocType);
                        database.AddInParameter(command, "listnum", DbType.Int32, ListNum1);
                        database.AddInParameter(command, "listnum2", DbType.Int32, ListNum2);
                        database.AddInParameter(command, "mis2", DbType.String, _mis2 ?? "");
                        database.AddInParameter(command, "mis3", DbType.String, _mis3 ?? "");
                        // The names art0, art1 and so on must match the placeholders from
                        // GetListaParametriArt, since both loop k from 0 to Count - 1. A null list
                        // binds nothing, which fits the "(NULL)" text.
                        if (listart != null)
                        {
                            for (int k = 0; k < listart.Count; k++)
                                database.AddInParameter(command, "art" + k, DbType.String, listart[k]);
                        }
                        // A failure in ExecuteReader, such as a placeholder without a bound value,
                        // is caught below and gives a return value of 0.
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            // Replaces oStapmaEt with a new empty batch before reading.
                            oStapmaEt = new StampaEticehtte();
                            oStapmaEt.Righe = new List<RigaEtichette>();

                            // This is the 1-based running label position, advanced by each row's
                            // full Quantity.
                            int i = 1;
                            while (reader.Read())
                            {
                                // The header is refilled from each row until the first line is
                                // kept.
                                if (oStapmaEt.Righe.Count == 0)
                                {
                                    // Only Id[0] is recorded as DocEntry, even when several
                                    // documents contribute lines.
                                    oStapmaEt.DocEntry = Id[0];
                                    oStapmaEt.DocType = DocType;
                                    oStapmaEt.Listino = ListNum1;
                                    oStapmaEt.Listino2 = ListNum2;
                                    // A DBNull DocDate or DocNum makes these casts throw, and the
                                    // catch then returns 0.
                                    oStapmaEt.DocDate = (DateTime)reader["DocDate"];
                                    oStapmaEt.DocNum = (int)reader["DocNum"];
                                    oStapmaEt.CardCode = reader["CardCode"].ToString();
                                    oStapmaEt.CardName = reader["Cardname"].ToString();
                                }

                                // One label line is built per result row.
                                RigaEtichette oNewRiga = new RigaEtichette();
                                oNewRiga.ItemCode = reader["ITEMCODE"].ToString();
                                oNewRiga.ItemName = reader["ITEMNAME"].ToString();
                                oNewRiga.Brand = reader["Firmname"].ToString();
                                oNewRiga.ItmsGrpCod = reader["ItmsGrpCod"].ToString();
                                oNewRiga.ItemsGroup = reader["ItmsGrpNam"].ToString();
                                oNewRiga.barcode = reader["BARCODE"].ToString();
                                oNewRiga.colore = reader["COLORE"].ToString();
                                oNewRiga.col_forn = reader["COL_FORN"].ToString();
                                oNewRiga.CodRef = reader["REFERENZA"].ToString();
                                oNewRiga.campacqu = reader["CAMPACQU"].ToString();
                                // reparto duplicates CARA01.
                                oNewRiga.reparto = reader["CARA01"].ToString();
                                oNewRiga.caratt_01 = reader["CARA01"].ToString();
                                oNewRiga.caratt_02 = reader["CARA02"].ToString();
                                oNewRiga.caratt_03 = reader["CARA03"].ToString();
                                oNewRiga.caratt_04 = reader["CARA04"].ToString();
                                oNewRiga.caratt_05 = reader["CARA05"].ToString();
                                oNewRiga.caratt_06 = reader["CARA06"].ToString();
                                oNewRiga.caratt_07 = reader["CARA07"].ToString();
                                oNewRiga.caratt_08 = reader["CARA08"].ToString();
                                oNewRiga.caratt_09 = reader["CARA09"].ToString();
                                oNewRiga.caratt_10 = reader["CARA10"].ToString();
                                oNewRiga.caratt_11 = reader["CARA11"].ToString();
                                oNewRiga.caratt_12 = reader["CARA12"].ToString();
                                oNewRiga.caratt_13 = reader["CARA13"].ToString();
                                oNewRiga.caratt_14 = reader["CARA14"].ToString();
                                oNewRiga.caratt_15 = reader["CARA15"].ToString();
                                oNewRiga.caratt_16 = reader["CARA16"].ToString();
                                oNewRiga.Ref_Forn = reader["REF_FORN"].ToString();
                                oNewRiga.variante = reader["VARIANTE"].ToString();
                                // INDTAG must be a non-null int. IDTAG is already defaulted to 0
                                // in SQL.
                                oNewRiga.IndTag = (int)reader["INDTAG"];
                                oNewRiga.IdTag = (int)reader["IDTAG"];
                                // The window cases are the same as in PrepareLabelsFromLista. For
                                // example, i = 1, Quantity = 10, da = 3 and a = 5 keep 3 labels.
                                if (da > 0 && a > 0)
                                {
                                    if (i + Convert.ToInt32(reader["Quantity"]) <= da || i > a)
                                        oNewRiga.quantity = 0;
                                    else if (i < da && i + Convert.ToInt32(reader["Quantity"]) > da)
                                        oNewRiga.quantity = (Math.Min(i + Convert.ToInt32(reader["Quantity"]), a + 1) - da);
                                    else if (i <= a && (i + Convert.ToInt32(reader["Quantity"])) > a)
                                        oNewRiga.quantity = (a - i + 1);
                                    else
                                        oNewRiga.quantity = (decimal)reader["Quantity"];
                                }
                                else
                                    oNewRiga.quantity = (decimal)reader["Quantity"];
                                // MISURA has already been chosen in SQL between the operator size
                                // and the base size.
                                oNewRiga.misura = reader["MISURA"].ToString();
                                oNewRiga.misuraope = reader["MISURAOPE"].ToString();
                                oNewRiga.descmisura = reader["CODNAZ"].ToString();
                                oNewRiga.misura2 = reader["MISURA2"].ToString();
                                // This equals _mis2 or an empty string for the row's second
                                // requested code.
                                oNewRiga.descmisura2 = _mis2;
                                oNewRiga.misura3 = reader["MISURA3"].ToString();
                                // This equals _mis2 when _mis3 was empty at the start of the call.
                                oNewRiga.descmisura3 = _mis3;
                                oNewRiga.Misura_Int = reader["MisuraUni"].ToString();
                                // The campaign dates rely on the ISNULL defaults when no campaign
                                // row matches.
                                oNewRiga.Campa_Al = (DateTime)reader["Al"];
                                // The Int16 unbox requires Anno to come back as smallint.
                                oNewRiga.Campa_Anno = (int)(Int16)reader["Anno"];
                                oNewRiga.Campa_Dal = (DateTime)reader["Dal"];
                                oNewRiga.Campa_Desc = reader["Descrizione"].ToString();
                                oNewRiga.Campa_Name = reader["Name"].ToString();
                                oNewRiga.Campa_Periodo = reader["Periodo"].ToString();
                                // The price functions return 0 through ISNULL when no price is
                                // found.
                                oNewRiga.price = (decimal)reader["Price"];
                                oNewRiga.price2 = (decimal)reader["Price2"];
                                oNewRiga.CodNum = reader["CODNUM"].ToString();
                                // Lookups run only when a reference date is supplied.
                                if (datarif != "")
                                {
                                    // One lookup per row, whether or not the row is kept.
                                    DatiSve DatiSv = GetDatiSve(oNewRiga.ItemCode, whscode, datarif, BLArt, oNewRiga.IndTag);
                                    oNewRiga.sveprice = 0;
                                    oNewRiga.svesco = 0;
                                    oNewRiga.svescodesc = DatiSv.codsve;
                                    oNewRiga.svesottcodesc = DatiSv.sottcodsve;
                                    // Net price wins over percentage discount, which wins over
                                    // value discount.
                                    if (DatiSv.prezzonetto != 0)
                                    {
                                        oNewRiga.sveprice = DatiSv.prezzonetto;
                                    }
                                    else if (DatiSv.sconto != 0)
                                    {
                                        // GetImportoRiga takes an array of discounts, and a single
                                        // one is passed here.
                                        decimal[] scoperc = new decimal[1];
                                        scoperc[0] = DatiSv.sconto;
                                        oNewRiga.svesco = DatiSv.sconto;
                                        oNewRiga.sveprice = GetImportoRiga((decimal)reader["Price"], 1, scoperc);
                                    }
                                    else if (DatiSv.scoval != 0)
                                    {
                                        // With Price 100 and scoval 15, sveprice is 85.
                                        oNewRiga.sveprice = (decimal)reader["Price"] - DatiSv.scoval;
                                    }
                                }
                                // Lines with a trimmed quantity of 0 are left out of Righe.
                                if (oNewRiga.quantity > 0)
                                    oStapmaEt.Righe.Add(oNewRiga);
                                // The int cast truncates fractional quantities.
                                oStapmaEt.NumEtichette = oStapmaEt.NumEtichette + (int)oNewRiga.quantity;
                                // The position advances by the untrimmed Quantity, rounded half to
                                // even by Convert.ToInt32.
                                i = i + Convert.ToInt32(reader["Quantity"]);
                            }
                        }

                    }
                    // Closed before the batch is saved. Dispose would also close it.
                    connection.Close();
                }
                // A save failure is caught below and gives a return value of 0.
                idstampa = SetBCodeTempTable(oStapmaEt, -1);
                return idstampa;

            }
            catch (Exception Ex)
            {
                // Reports the failure under the same code ETBL01 as PrepareLabelsFromLista.
                ValidationErrors.Add(new ValidationError("ETBL01", Ex.Message));
            }
            // 0 signals that the batch was not saved.
            return 0;
        }

        /// <summary>
        /// Produces only placeholder text, never the item codes themselves, so the codes reach SQL
        /// through parameters. Duplicate codes each get their own placeholder, which IN accepts.
        /// </summary>
        private static string GetListaParametriArt(List<string> listart)
        {
            // "(NULL)" keeps the SQL valid, because an empty "()" would be a syntax error. IN
            // (NULL) selects no rows.
            if (listart == null || listart.Count == 0)
                return "(NULL)";
            List<string> nomi = new List<string>();
            for (int k = 0; k < listart.Count; k++)
                nomi.Add("@art" + k);
            // For three items the result is "(@art0, @art1, @art2)".
            return "(" + String.Join(", ", nomi) + ")";
        }

    }
}
