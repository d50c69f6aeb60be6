/*
 * Builds label data for documents from barcode, item, measurement, price and campaign tables.
 * GetNumLabelsForDoc totals the label quantity for a set of document entries. PrepareLabelsFromDoc
 * either hands certain document types to other preparation methods, or fills the shared oStapmaEt
 * object with one row per labelled line and passes it to SetBCodeTempTable. The measurement
 * settings mis2/mis3 and the barcode series seriebcode must be set on the instance before
 * PrepareLabelsFromDoc runs, because they shape its query. Errors there are recorded in
 * ValidationErrors with code ETBL01 and the method returns 0.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using BelvaTro.Common.Business;
using BelvaTro.BusinessObjects;
using Microsoft.Practices.EnterpriseLibrary.Data;


namespace BelvaTro.BusinessLayer
{
    public partial class EtichetteBL : BaseBL
    {

        /// <summary>
        /// Result of the last default-branch PrepareLabelsFromDoc call: a header plus label rows.
        /// It is replaced with a new object on every such call, so callers must read it before
        /// preparing again.
        /// </summary>
        public StampaEticehtte oStapmaEt;

        public bool WriteHeadLabel { get => _showhead; set => _showhead = value; }

        public bool WriteFootLabel { get => _showfoot; set => _showfoot = value; }

        /// <summary>
        /// Second measurement code. When it or mis3 is non-empty, PrepareLabelsFromDoc adds joins
        /// to fetch that extra measurement, and copies it into each row's descmisura2.
        /// </summary>
        public string mis2 { get => _mis2; set => _mis2 = value; }

        /// <summary>
        /// Third measurement code. If it is empty while mis2 is set, PrepareLabelsFromDoc
        /// overwrites it with mis2, and that value stays for later calls.
        /// </summary>
        public string mis3 { get => _mis3; set => _mis3 = value; }

        /// <summary>
        /// Barcode series. Its number is written straight into the WHERE clause as A.SERBAR, so
        /// only barcodes of this series produce labels.
        /// </summary>
        public int seriebcode { get => _seriebcode; set => _seriebcode = value; }
        /// <summary>
        /// Returns the total label quantity of the given document entries of one object type. Only
        /// document lines that have a matching barcode on both ItemCode and INDTAG are counted.
        /// </summary>
        public long GetNumLabelsForDoc(List<int> DocEntryList, int DocType)
        {
            string _sql = "";
            string db = GetDBFromObjType(DocType);
            // Gives the text placed inside the IN (...) list of the WHERE clause.
            string densentlist = GetQueryDocEntryList(DocEntryList);

            // The outer ISNULL makes the query return 0 rather than NULL when no line matches, so
            // Convert.ToInt64 never sees DBNull.
            _sql = @"SELECT 
                            ISNULL(SUM(ISNULL(TM.Quantity,0)),0) AS Quantity
                            FROM 
                            dbo.PELBEVO_BARCODE AS A 
                            JOIN                         
                            PELBEVO_DOCMIS AS TM ON TM.ItemCode = A.ItemCode AND TM.INDTAG=A.INDTAG 
                            WHERE TM.DOCENTRY IN (" + densentlist + ") And TM.ObjType=@objtype  ";
            long result = 0;
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                using (DbCommand fetchCommand = conn.CreateCommand())
                {
                    fetchCommand.CommandText = _sql;
                    // The object type is a parameter, while the entry list is spliced into the SQL
                    // text.
                    database.AddInParameter(fetchCommand, "objtype", DbType.Int32, DocType);
                    using (IDataReader reader = fetchCommand.ExecuteReader())
                    {
                        // SUM without GROUP BY yields exactly one row, so this loop adds a single
                        // value.
                        while (reader.Read())
                        {
                            result += Convert.ToInt64(reader["Quantity"]);
                        }
                    }
                }
                conn.Close();
                return result;
            }

        }

        /// <summary>
        /// Prepares label rows for the given documents and returns the value of the step that
        /// stores them, or 0 on any exception. ListNum1/ListNum2 select the two price lists. da and
        /// a, when both positive, limit output to the labels numbered da through a (1-based,
        /// inclusive) across all lines. whscode and datarif drive the sale-price lookup.
        /// </summary>
        public long PrepareLabelsFromDoc(List<int> DocEntryList, int DocType, int ListNum1, int ListNum2, int da, int a, string whscode, string datarif)
        {
            long ret = 1;

            try
            {

                // Types 10001–10005 and 50001 are handled entirely by other methods. The repair
                // variant 50001 receives neither the warehouse nor the reference date.
                switch (DocType)
                {
                    case 10001:
                    case 10002:
                    case 10003:
                    case 10004:
                    case 10005:
                        return PrepareLabelsFromLista(DocEntryList, ListNum1, ListNum2, DocType, da, a, whscode, datarif);
                    case 50001:
                        return PrepareLabelsFromListaRiparaz(DocEntryList, ListNum1, ListNum2, DocType, da, a);
                    default:

                        string db = GetDBFromObjType(DocType);
                        string _sql = "";
                        // Used only by GetDatiSve when a reference date is given.
                        ArticoliBL artBL = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();


                        /*
                         * modifiche per gestione misure
                         * */
                        string addFiledMis = "";
                        // The default keeps the MISURA2 and MISURA3 columns present as empty
                        // strings, so the reader code below works whether or not extra
                        // measurements are requested.
                        string addFiledMis2 = @" '' AS MISURA2, 
                                       '' AS MISURA3, 
                                     ";

                        // Enters this branch when either code differs from the empty string. It
                        // then joins the same tag-row table twice, once per measurement code.
                        if ((_mis2 != "") || (_mis3 != ""))
                        {
                            if (_mis3 == "") _mis3 = _mis2;
                            addFiledMis = @"LEFT OUTER JOIN 
                            dbo.PELBEVO_TAG_RIG AS M2 ON M2.CODTAG=T.CODTAG AND M2.INDTAG=A.INDTAG AND M2.CODNAZ=@mis2 
                            LEFT OUTER JOIN 
                            dbo.PELBEVO_TAG_RIG AS M3 ON M3.CODTAG=T.CODTAG AND M3.INDTAG=A.INDTAG AND M3.CODNAZ=@mis3 ";
                            // Tags whose CODNAZ is 'INT' never show the extra measurements.
                            // Missing joins also fall back to an empty string.
                            addFiledMis2 = @" CASE T.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M2.MISURA, '') END AS MISURA2,
                                    CASE T.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M3.MISURA, '') END AS MISURA3,
                                  ";

                        }


                        string densentlist = GetQueryDocEntryList(DocEntryList);

                        // MISURA prefers the operator-specific measurement (F.MISURAOPE) and falls
                        // back to the tag-row measurement B.MISURA. The document header table name
                        // is built from "O" plus the value from GetDBFromObjType. The ORDER BY by
                        // line number and ID fixes the order in which the running label count
                        // below advances.
                        _sql = @"SELECT 
                            IDBAR, 
                            BARCODE, 
                            A.ITEMCODE, 
                            OITM.ITEMNAME, 
                            OITM.ItmsGrpCod,
                            OITB.ItmsGrpNam, 
                            OMRC.Firmname,
                            TM.DOCENTRY, 
                            DOC.DocNum, 
                            DOC.DocDate, 
                            DOC.CardCode,
                            DOC.CardName,
                            ISNULL(SERBAR, 0) AS SERBAR, 
                            ISNULL(A.IDTAG, 0) AS IDTAG, 
                            A.INDTAG,  
                            ISNULL(A.QTA,1) AS QTA, 
                            TM.Quantity, 
                            A.CODNUM, 
                            OITM.SalUnitMsr,
                            S1.REFERENZA,
                            S1.REF_FORN, 
                            ISNULL (S1.RICERCA, '') AS RICERCA, 
                            S1.COLORE, 
                            S1.COL_FORN, 
                            S1.VARIANTE, 
                            ISNULL(S1.CARA01, '') AS CARA01, 
                            ISNULL(S1.CARA02, '') AS CARA02, 
                            ISNULL(S1.CARA03, '') AS CARA03, 
                            ISNULL(S1.CARA04, '') AS CARA04, 
                            ISNULL(S1.CARA05, '') AS CARA05, 
                            ISNULL(S1.CARA06, '') AS CARA06, 
                            ISNULL(S1.CARA07, '') AS CARA07, 
                            ISNULL(S1.CARA08, '') AS CARA08, 
                            ISNULL(S1.CARA09, '') AS CARA09, 
                            ISNULL(S1.CARA10, '') AS CARA10, 
                            ISNULL(S1.CARA11, '') AS CARA11, 
                            ISNULL(S1.CARA12, '') AS CARA12, 
                            ISNULL(S1.CARA13, '') AS CARA13, 
                            ISNULL(S1.CARA14, '') AS CARA14, 
                            ISNULL(S1.CARA15, '') AS CARA15, 
                            ISNULL(S1.CARA16, '') AS CARA16, 
                            S1.CAMPACQU, 
                            CASE ISNULL(F.MISURAOPE, '') WHEN '' THEN ISNULL(B.MISURA, '') ELSE F.MISURAOPE END AS MISURA, 
                            ISNULL(F.MISURAOPE, '') AS MISURAOPE, 
                            B.MISURA as MisuraUNI,
                            (cast(OITM.ItemName as nvarchar))  AS DESCR, 
                            T.CODNAZ, 
                            " + addFiledMis2 +
                                @"
                            isnull((select dbo.pelbevo_getPrezzoItem(@listnum,A.ItemCode,A.INDTAG)),0) as Price,
                            isnull((select dbo.pelbevo_getPrezzoItem(@listnum2,A.ItemCode,A.INDTAG)),0) as Price2,
                            isnull(CA.NAME, '') as NAME,
                            isnull(CA.DESCRIZIONE, '') as DESCRIZIONE,
                            isnull(CA.ANNO, '') as ANNO,
                            isnull(CA.PERIODO,'') as PERIODO,
                            isnull(CA.DAL, 0) as DAL,
                            isnull(CA.AL, 0) as AL
                            FROM 
                            dbo.PELBEVO_BARCODE AS A 
                            Join 
                            dbo.OITM ON OITM.ItemCode=A.ITEMCODE     
                            Join 
                            dbo.OMRC ON OITM.FirmCode=OMRC.FirmCode 
                            Join 
                            dbo.OITB ON OITB.ItmsGrpCod=OITM.ItmsGrpCod 
                            Join 
                            dbo.PELBEVO_OITM_S1 AS S1 ON OITM.ItemCode=S1.ItemCode 
                            Join 
                            PELBEVO_TAG_OPT AS OPT ON S1.CODTAGOPE=OPT.CODTAGOPE 
                            Join 
                            PELBEVO_TAG_TES AS T ON T.CODTAG=OPT.CODTAG AND T.CODNAZ=OPT.CODNAZ 
                            Join 
                            PELBEVO_DOCMIS AS TM ON TM.ItemCode = OITM.ItemCode 
                            Join O" + db + @" AS DOC ON DOC.DOCENTRY=TM.DOCENTRY AND TM.INDTAG=A.INDTAG 
                            Join  
                            dbo.PELBEVO_TAG_RIG AS B ON B.CODTAG=T.CODTAG AND B.INDTAG=A.INDTAG AND T.CODNAZ=B.CODNAZ 
                            " + addFiledMis +
                               @"                         
                            LEFT OUTER JOIN 
                            dbo.PELBEVO_TAG_OPR AS F ON F.CODTAGOPE=OPT.CODTAGOPE AND F.INDTAG=A.INDTAG AND F.CODNAZ=OPT.CODNAZ 
                            LEFT OUTER JOIN 
                            dbo.ITM1 AS I ON I.ItemCode=OITM.ItemCode AND I.PriceList = @listnum 
                            LEFT OUTER JOIN 
                            dbo.ITM1 AS I2 ON I2.ItemCode=OITM.ItemCode AND I2.PriceList = @listnum2 
                            LEFT OUTER JOIN PELBEVO_CAMPACQU CA on S1.CAMPACQU=CA.CODE
                            WHERE TM.DOCENTRY IN (" + densentlist + ") And TM.ObjType=@objtype AND A.SERBAR=" + _seriebcode + @" ORDER BY TM.LineNum, TM.ID ";

                        using (DbConnection conn = database.CreateConnection())
                        {
                            conn.Open();
                            using (DbCommand fetchCommand = conn.CreateCommand())
                            {
                                // A timeout of 0 lets the command wait without limit, because this
                                // query runs two price functions per row.
                                fetchCommand.CommandTimeout = 0;
                                fetchCommand.CommandText = _sql;
                                database.AddInParameter(fetchCommand, "objtype", DbType.Int32, DocType);
                                database.AddInParameter(fetchCommand, "listnum", DbType.Int32, ListNum1);
                                database.AddInParameter(fetchCommand, "listnum2", DbType.Int32, ListNum2);
                                // Both measurement parameters are always supplied, with null
                                // turned into an empty string, even when the joins that use them
                                // were not added.
                                database.AddInParameter(fetchCommand, "mis2", DbType.String, _mis2 ?? "");
                                database.AddInParameter(fetchCommand, "mis3", DbType.String, _mis3 ?? "");
                                oStapmaEt = new StampaEticehtte();
                                oStapmaEt.Righe = new List<RigaEtichette>();

                                using (IDataReader reader = fetchCommand.ExecuteReader())
                                {
                                    int parz = 0;
                                    while (reader.Read())
                                    {
                                        // Header fields come from the first row only. DocEntry is
                                        // always the first entry of the list, even when several
                                        // documents are processed.
                                        if (oStapmaEt.Righe.Count == 0)
                                        {
                                            oStapmaEt.DocEntry = DocEntryList[0];
                                            oStapmaEt.DocType = DocType;
                                            oStapmaEt.Listino = ListNum1;
                                            oStapmaEt.Listino2 = ListNum2;
                                            oStapmaEt.DocDate = (DateTime)reader["DocDate"];
                                            oStapmaEt.DocNum = (int)reader["DocNum"];
                                            oStapmaEt.NumEtichette = 0;
                                            oStapmaEt.CardCode = reader["CardCode"].ToString();
                                            oStapmaEt.CardName = reader["Cardname"].ToString();
                                        }
                                        RigaEtichette rec = new RigaEtichette();
                                        rec.ItemCode = reader["ITEMCODE"].ToString();
                                        rec.ItemName = reader["ITEMNAME"].ToString();
                                        rec.Brand = reader["Firmname"].ToString();
                                        rec.unit_msr = reader["SalUnitMsr"].ToString();
                                        rec.ItemsGroup = reader["ItmsGrpNam"].ToString();
                                        rec.ItmsGrpCod = reader["ItmsGrpCod"].ToString();
                                        rec.barcode = reader["BARCODE"].ToString();
                                        rec.colore = reader["COLORE"].ToString();
                                        rec.col_forn = reader["COL_FORN"].ToString();
                                        rec.CodRef = reader["REFERENZA"].ToString();
                                        rec.Ref_Forn = reader["REF_FORN"].ToString();
                                        rec.variante = reader["VARIANTE"].ToString();
                                        rec.campacqu = reader["CAMPACQU"].ToString();
                                        // reparto and caratt_01 both take CARA01.
                                        rec.reparto = reader["CARA01"].ToString();
                                        rec.caratt_01 = reader["CARA01"].ToString();
                                        rec.caratt_02 = reader["CARA02"].ToString();
                                        rec.caratt_03 = reader["CARA03"].ToString();
                                        rec.caratt_04 = reader["CARA04"].ToString();
                                        rec.caratt_05 = reader["CARA05"].ToString();
                                        rec.caratt_06 = reader["CARA06"].ToString();
                                        rec.caratt_07 = reader["CARA07"].ToString();
                                        rec.caratt_08 = reader["CARA08"].ToString();
                                        rec.caratt_09 = reader["CARA09"].ToString();
                                        rec.caratt_10 = reader["CARA10"].ToString();
                                        rec.caratt_11 = reader["CARA11"].ToString();
                                        rec.caratt_12 = reader["CARA12"].ToString();
                                        rec.caratt_13 = reader["CARA13"].ToString();
                                        rec.caratt_14 = reader["CARA14"].ToString();
                                        rec.caratt_15 = reader["CARA15"].ToString();
                                        rec.caratt_16 = reader["CARA16"].ToString();
                                        rec.IndTag = (int)reader["INDTAG"];
                                        rec.IdTag = (int)reader["IDTAG"];
                                        // parz is the total quantity of all earlier rows, so this
                                        // row covers label numbers parz+1 through parz+Quantity.
                                        // The cases clip that span to [da, a]. Example with da=5,
                                        // a=12 and rows of 3, 6, 10: row 1 (1–3) gives 0; row 2
                                        // (4–9) straddles the start and gives min(9,12)+1-5 = 5;
                                        // row 3 (10–19) straddles the end and gives 12-9 = 3. That
                                        // totals 8, which is 12-5+1.
                                        if ((da > 0) && (a > 0))
                                        {

                                            if ((parz + Convert.ToInt32(reader["Quantity"]) < da) || (parz >= a))
                                                rec.quantity = 0;
                                            else if (((parz + 1) < da) && ((parz + Convert.ToInt32(reader["Quantity"])) >= da))
                                                rec.quantity = Math.Min(parz + Convert.ToInt32(reader["Quantity"]), a) + 1 - da;
                                            else if (((parz) < a) && ((parz + Convert.ToInt32(reader["Quantity"])) > a))
                                                rec.quantity = a - parz;
                                            else
                                                rec.quantity = (decimal)reader["Quantity"];
                                        }
                                        else
                                            rec.quantity = (decimal)reader["Quantity"];
                                        // The three measurement values are paired with their
                                        // codes: CODNAZ for the main one, and the instance's
                                        // mis2/mis3 for the extra ones.
                                        rec.misura = reader["MISURA"].ToString();
                                        rec.misuraope = reader["MISURAOPE"].ToString();
                                        rec.descmisura = reader["CODNAZ"].ToString();
                                        rec.misura2 = reader["MISURA2"].ToString();
                                        rec.descmisura2 = _mis2;
                                        rec.misura3 = reader["MISURA3"].ToString();
                                        rec.descmisura3 = _mis3;
                                        rec.Misura_Int = reader["MisuraUni"].ToString();
                                        // These direct casts depend on the ISNULL fallbacks in the
                                        // query, which keep the campaign columns from being DBNull
                                        // when no campaign matches.
                                        rec.Campa_Al = (DateTime)reader["Al"];
                                        rec.Campa_Anno = (short)reader["Anno"];
                                        rec.Campa_Dal = (DateTime)reader["Dal"];
                                        rec.Campa_Desc = reader["Descrizione"].ToString();
                                        rec.Campa_Name = reader["Name"].ToString();
                                        rec.Campa_Periodo = reader["Periodo"].ToString();


                                        rec.price = (decimal)reader["Price"];
                                        rec.price2 = (decimal)reader["Price2"];
                                        rec.CodNum = reader["CODNUM"].ToString();
                                        // controllihamo se c'è la gestione delle svendite
                                        if (datarif != "")
                                        {
                                            // Sale data is looked up per item and tag for the
                                            // warehouse and reference date. The sale price
                                            // defaults to 0, and the first non-zero option wins: a
                                            // net price, then a percentage discount, then a fixed
                                            // amount off.
                                            DatiSve s = GetDatiSve(rec.ItemCode, whscode, datarif, artBL, rec.IndTag);
                                            rec.sveprice = 0;
                                            rec.svesco = 0;
                                            rec.svescodesc = s.codsve;
                                            rec.svesottcodesc = s.sottcodsve;
                                            if (s.prezzonetto != 0)
                                                rec.sveprice = s.prezzonetto;
                                            else if (s.sconto != 0)
                                            {
                                                // The discount is passed as a one-element array with
                                                // quantity 1, so GetImportoRiga works on the unit
                                                // price from list ListNum1.
                                                decimal[] v = new decimal[1];
                                                v[0] = s.sconto;
                                                rec.svesco = s.sconto;
                                                rec.sveprice = GetImportoRiga((decimal)reader["Price"], 1, v);
                                            }
                                            else if (s.scoval != 0)
                                            {
                                                // A fixed discount is subtracted from the first list
                                                // price.
                                                rec.sveprice = (decimal)reader["Price"] - s.scoval;
                                            }
                                        }


                                        // controlliamo se quantnominale nulla e in caso non aggiungiamo
                                        if (rec.quantity > 0)
                                            oStapmaEt.Righe.Add(rec);
                                        // Rows clipped to zero by the da/a range are not stored
                                        // and add nothing to this count.
                                        oStapmaEt.NumEtichette += (int)rec.quantity;
                                        // The full database quantity is added, not the clipped
                                        // one, so label numbering runs over every row whether or
                                        // not it was kept.
                                        parz += Convert.ToInt32(reader["Quantity"]);

                                    }

                                }

                            }
                            conn.Close();
                        }
                        // Runs even when no rows were read, passing a header with an empty row
                        // list. Its return value becomes the method's result in place of the
                        // initial 1.
                        ret = SetBCodeTempTable(oStapmaEt, -1);
                        break;
                }
                return ret;

            }
            catch (Exception e)
            {
                // Any failure, including a cast on an unexpected column type, is turned into a
                // validation error, and 0 signals it to the caller.
                this.ValidationErrors.Add(new ValidationError("ETBL01", e.Message));
                return 0;
            }

        }
    }
}
