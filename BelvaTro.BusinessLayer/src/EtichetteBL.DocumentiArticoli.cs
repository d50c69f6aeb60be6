/*
 * Builds label print data from documents. The main method either hands list, picking, eBay and
 * repair types to other preparers, or reads the document lines joined to barcodes, item data, size
 * tables, prices and purchase campaigns. It turns each row into a label row, trims quantities to
 * an optional label range, applies promotional prices, and passes the result, held in the member
 * oStapmaEt, to SetBCodeTempTable. A counting method sums document line quantities, and the
 * overloads forward to other preparers with fixed arguments. Preparer failures are logged in
 * ValidationErrors as ETBL01 and reported as zero labels.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using BelvaTro.Common;
using BelvaTro.Common.Business;

using BelvaTro.BusinessObjects;

#endregion

namespace BelvaTro.BusinessLayer
{
	/// <summary>
	/// Summary description for EtichetteBL.
	/// </summary>
	public partial class EtichetteBL : BaseBL
	{
		#region metodi di business
        /// <summary>
        /// Preparo le informazioni necessarie per la stampa delle etichette a partire dai docEntry (fatture o ordini)
        /// inserite nella lista
        /// </summary>
        public long PrepareLabelsFromDocArticoli(List<int> DocEntryList, int DocType, int ListNum1, int ListNum2, int da, int a, string whscode, string datarif, List<string> listart)
        {
            // Every branch and the catch assign this, so the starting value of 1 is never
            // returned.
            long numEtichette = 1;
            try
            {
                //bisogna preparare le etichette in base documenti passati in fase di stampa
                if (DocType==(int)BusinessObjects.TipoDocumento.PELBEVO_LISTINI || DocType == (int)BusinessObjects.TipoDocumento.PELBEVO_LISTINI_BLU
                    || DocType == (int)BusinessObjects.TipoDocumento.PELBEVO_PREL_MAG || DocType == (int)BusinessObjects.TipoDocumento.PELBEVO_PREL_MAG_BLU
                    || DocType == (int)BusinessObjects.TipoDocumento.PELBEVO_STAMPA_ART_EBAY)
                {
                    // Price lists, picking lists (standard and blue variants) and eBay item prints
                    // come from a list rather than a document, so another preparer handles them
                    // and also gets the warehouse, reference date and item list.
                    numEtichette = PrepareLabelsFromListaArt(DocEntryList, ListNum1, ListNum2, DocType, da, a, whscode, datarif,listart);
                }
                else if (DocType == (int)BusinessObjects.TipoDocumento.PELBEVO_RIPARAZIONI)
                {
                    // Repairs have their own preparer, which gets the price lists and label range
                    // but not the warehouse, date or item filter.
                    numEtichette = PrepareLabelsFromListaRiparaz(DocEntryList, ListNum1, ListNum2, DocType, da, a);
                }
                else
                {
                    // The returned fragment is placed after the letter O in the FROM clause to
                    // name the document header table joined as DOC.
                    string DBDoc = GetDBFromObjType(DocType);
                    string query = "";
                    // Fetched once here and reused for every row's GetDatiSve call.
                    ArticoliBL blArt = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                    string sqlJoin = "";
                    // The default selects empty MISURA2 and MISURA3 columns, so the reader finds
                    // both columns even when no extra size system is set.
                    string sqlSelMis = " '' AS MISURA2, \r\n                                       '' AS MISURA3, \r\n                                     ";
                    // The extra size joins are added only when at least one of the two extra size
                    // systems is set.
                    if (this._mis2 != "" || this._mis3 != "")
                    {
                        // If only the second system is set, the third copies it. This changes the
                        // member itself, so descmisura3 below and any later call also see the
                        // copied value.
                        if (this._mis3 == "")
                            this._mis3 = this._mis2;
                        // Each alias looks up the same tag and size index in PELBEVO_TAG_RIG under
                        // another country code. LEFT joins keep the row when that system has no
                        // entry.
                        sqlJoin = "LEFT OUTER JOIN \r\n                            dbo.PELBEVO_TAG_RIG AS M2 ON M2.CODTAG=T.CODTAG AND M2.INDTAG=A.INDTAG AND M2.CODNAZ=@mis2 \r\n                            LEFT OUTER JOIN \r\n                            dbo.PELBEVO_TAG_RIG AS M3 ON M3.CODTAG=T.CODTAG AND M3.INDTAG=A.INDTAG AND M3.CODNAZ=@mis3 ";
                        // Rows whose own size system is INT get blank extra sizes, and missing
                        // lookups become empty strings.
                        sqlSelMis = " CASE T.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M2.MISURA, '') END AS MISURA2,\r\n                                    CASE T.CODNAZ WHEN 'INT' THEN '' ELSE ISNULL(M3.MISURA, '') END AS MISURA3,\r\n                                  ";
                   }
                    // This fragment goes straight into the IN list of the WHERE clause.
                    string strDocEntry = GetQueryDocEntryList(DocEntryList);
                    // A null item list is treated as empty.
                    int numArt = listart != null ? listart.Count : 0;
                    List<string> artParams = new List<string>();
                    for (int i = 0; i < numArt; i++)
                        artParams.Add("@art" + i.ToString());
                    // For items A and B this gives "(@art0, @art1)". With no items it gives
                    // "(NULL)", and an IN test against NULL is never true in SQL, so no rows come
                    // back.
                    string strListMast = "(" + (artParams.Count > 0 ? string.Join(", ", artParams) : "NULL") + ")";
                    // The ORDER BY on line number and ID matters: the label range below counts
                    // labels cumulatively in this order. Only barcodes of the series in
                    // _seriebcode are read, and both prices come from pelbevo_getPrezzoItem for
                    // the item and size index.
                    query = string.Concat(new string[]
                    {
                        "SELECT \r\n                            IDBAR, \r\n                            BARCODE, \r\n                            A.ITEMCODE, \r\n                            OITM.ITEMNAME, \r\n                            OITM.ItmsGrpCod,\r\n                            OITB.ItmsGrpNam, \r\n                            OMRC.Firmname,\r\n                            TM.DOCENTRY, \r\n                            DOC.DocNum, \r\n                            DOC.DocDate, \r\n                            DOC.CardCode,\r\n                            DOC.CardName,\r\n                            ISNULL(SERBAR, 0) AS SERBAR, \r\n                            ISNULL(A.IDTAG, 0) AS IDTAG, \r\n                            A.INDTAG,  \r\n                            ISNULL(A.QTA,1) AS QTA, \r\n                            TM.Quantity, \r\n                            A.CODNUM, \r\n                            OITM.SalUnitMsr,\r\n                            S1.REFERENZA,\r\n                            S1.REF_FORN, \r\n                            ISNULL (S1.RICERCA, '') AS RICERCA, \r\n                            S1.COLORE, \r\n                            S1.COL_FORN, \r\n                            S1.VARIANTE, \r\n                            ISNULL(S1.CARA01, '') AS CARA01, \r\n                            ISNULL(S1.CARA02, '') AS CARA02, \r\n                            ISNULL(S1.CARA03, '') AS CARA03, \r\n                            ISNULL(S1.CARA04, '') AS CARA04, \r\n                            ISNULL(S1.CARA05, '') AS CARA05, \r\n                            ISNULL(S1.CARA06, '') AS CARA06, \r\n                            ISNULL(S1.CARA07, '') AS CARA07, \r\n                            ISNULL(S1.CARA08, '') AS CARA08, \r\n                            ISNULL(S1.CARA09, '') AS CARA09, \r\n                            ISNULL(S1.CARA10, '') AS CARA10, \r\n                            ISNULL(S1.CARA11, '') AS CARA11, \r\n                            ISNULL(S1.CARA12, '') AS CARA12, \r\n                            ISNULL(S1.CARA13, '') AS CARA13, \r\n                            ISNULL(S1.CARA14, '') AS CARA14, \r\n                            ISNULL(S1.CARA15, '') AS CARA15, \r\n                            ISNULL(S1.CARA16, '') AS CARA16, \r\n                            S1.CAMPACQU, \r\n                            CASE ISNULL(F.MISURAOPE, '') WHEN '' THEN ISNULL(B.MISURA, '') ELSE F.MISURAOPE END AS MISURA, \r\n                            ISNULL(F.MISURAOPE, '') AS MISURAOPE, \r\n                             B.MISURA AS MisuraUNI,\r\n                           (cast(OITM.ItemName as nvarchar))  AS DESCR, \r\n                            T.CODNAZ, \r\n                            ", sqlSelMis, "\r\n                            isnull((select dbo.pelbevo_getPrezzoItem(@listnum,A.ItemCode,A.INDTAG)),0) as Price,\r\n                            isnull((select dbo.pelbevo_getPrezzoItem(@listnum2,a.ItemCode,A.INDTAG)),0) as Price2,\r\n                            isnull(CA.NAME, '') as NAME,\r\n                            isnull(CA.DESCRIZIONE, '') as DESCRIZIONE,\r\n                            isnull(CA.ANNO, '') as ANNO,\r\n                            isnull(CA.PERIODO,'') as PERIODO,\r\n                            isnull(CA.DAL, 0) as DAL,\r\n                            isnull(CA.AL, 0) as AL\r\n                            FROM \r\n                            dbo.PELBEVO_BARCODE AS A \r\n                            Join \r\n                            dbo.OITM ON OITM.ItemCode=A.ITEMCODE     \r\n                            Join \r\n                            dbo.OMRC ON OITM.FirmCode=OMRC.FirmCode \r\n                            Join \r\n                            dbo.OITB ON OITB.ItmsGrpCod=OITM.ItmsGrpCod \r\n                            Join \r\n                            dbo.PELBEVO_OITM_S1 AS S1 ON OITM.ItemCode=S1.ItemCode \r\n                            Join \r\n                            PELBEVO_TAG_OPT AS OPT ON S1.CODTAGOPE=OPT.CODTAGOPE \r\n                            Join \r\n                            PELBEVO_TAG_TES AS T ON T.CODTAG=OPT.CODTAG AND T.CODNAZ=OPT.CODNAZ \r\n                            Join \r\n                            PELBEVO_DOCMIS AS TM ON TM.ItemCode = OITM.ItemCode \r\n                            Join O",
                        DBDoc,
                        " AS DOC ON DOC.DOCENTRY=TM.DOCENTRY AND TM.INDTAG=A.INDTAG \r\n                            Join  \r\n                            dbo.PELBEVO_TAG_RIG AS B ON B.CODTAG=T.CODTAG AND B.INDTAG=A.INDTAG AND T.CODNAZ=B.CODNAZ \r\n                            ",
                        sqlJoin,
                        "                         \r\n                            LEFT OUTER JOIN \r\n                            dbo.PELBEVO_TAG_OPR AS F ON F.CODTAGOPE=OPT.CODTAGOPE AND F.INDTAG=A.INDTAG AND F.CODNAZ=OPT.CODNAZ \r\n                            LEFT OUTER JOIN \r\n                            dbo.ITM1 AS I ON I.ItemCode=OITM.ItemCode AND I.PriceList = @listnum \r\n                            LEFT OUTER JOIN \r\n                            dbo.ITM1 AS I2 ON I2.ItemCode=OITM.ItemCode AND I2.PriceList = @listnum2 \r\n                            LEFT OUTER JOIN PELBEVO_CAMPACQU CA ON S1.CAMPACQU=CA.CODE\r\n                            WHERE TM.DOCENTRY IN (",
                        strDocEntry,
                        ") \r\n                            And TM.ObjType=@objtype and oitm.itemcode in ",
                        strListMast,
                        " AND A.SERBAR=" + this._seriebcode.ToString() + " ORDER BY TM.LineNum, TM.ID "
                    });
                    using (DbConnection cnn = database.CreateConnection())
                    {
                        cnn.Open();
                        using (DbCommand cmd = cnn.CreateCommand())
                        {
                            // In ADO.NET a timeout of 0 means the command waits with no limit.
                            cmd.CommandTimeout = 0;
                            cmd.CommandText = query;
                            database.AddInParameter(cmd, "objtype", DbType.Int32, DocType);
                            database.AddInParameter(cmd, "listnum", DbType.Int32, ListNum1);
                            database.AddInParameter(cmd, "listnum2", DbType.Int32, ListNum2);
                            // One parameter per item, named to match the placeholders built for
                            // the IN list.
                            for (int i = 0; i < numArt; i++)
                                database.AddInParameter(cmd, "art" + i.ToString(), DbType.String, listart[i]);
                            // The size parameters exist in the SQL only when the joins were added,
                            // so they are bound only then.
                            if (sqlJoin != "")
                            {
                                database.AddInParameter(cmd, "mis2", DbType.String, this._mis2 ?? "");
                                database.AddInParameter(cmd, "mis3", DbType.String, this._mis3 ?? "");
                            }
                            // A fresh object replaces the member on each call; SetBCodeTempTable
                            // receives it below.
                            oStapmaEt = new StampaEticehtte();
                            oStapmaEt.Righe = new List<RigaEtichette>();
                            using (IDataReader dr = cmd.ExecuteReader())
                            {
                                // Running total of line quantities already read, whether or not
                                // they were kept, so each row covers labels intProg+1 to
                                // intProg+Quantity.
                                int intProg = 0;
                                while (dr.Read())
                                {
                                    // Header fields are set while no row has been kept yet. Rows
                                    // zeroed by the range overwrite them, so the header ends up
                                    // from the first kept row. DocEntry always comes from the
                                    // first entry in the list.
                                    if (oStapmaEt.Righe.Count == 0)
                                    {
                                        oStapmaEt.DocEntry = DocEntryList[0];
                                        oStapmaEt.DocType = DocType;
                                        oStapmaEt.Listino = ListNum1;
                                        oStapmaEt.Listino2 = ListNum2;
                                        oStapmaEt.DocDate = (DateTime)dr["DocDate"];
                                        oStapmaEt.DocNum = (int)dr["DocNum"];
                                        oStapmaEt.NumEtichette = 0;
                                        oStapmaEt.CardCode = dr["CardCode"].ToString();
                                        oStapmaEt.CardName = dr["Cardname"].ToString();
                                    }
                                    RigaEtichette riga = new RigaEtichette();
                                    riga.ItemCode = dr["ITEMCODE"].ToString();
                                    riga.ItemName = dr["ITEMNAME"].ToString();
                                    riga.Brand = dr["Firmname"].ToString();
                                    riga.unit_msr = dr["SalUnitMsr"].ToString();
                                    riga.ItemsGroup = dr["ItmsGrpNam"].ToString();
                                    riga.ItmsGrpCod = dr["ItmsGrpCod"].ToString();
                                    riga.barcode = dr["BARCODE"].ToString();
                                    riga.colore = dr["COLORE"].ToString();
                                    riga.col_forn = dr["COL_FORN"].ToString();
                                    riga.CodRef = dr["REFERENZA"].ToString();
                                    riga.Ref_Forn = dr["REF_FORN"].ToString();
                                    riga.variante = dr["VARIANTE"].ToString();
                                    riga.campacqu = dr["CAMPACQU"].ToString();
                                    // Department and the first feature both come from CARA01.
                                    riga.reparto = dr["CARA01"].ToString();
                                    riga.caratt_01 = dr["CARA01"].ToString();
                                    riga.caratt_02 = dr["CARA02"].ToString();
                                    riga.caratt_03 = dr["CARA03"].ToString();
                                    riga.caratt_04 = dr["CARA04"].ToString();
                                    riga.caratt_05 = dr["CARA05"].ToString();
                                    riga.caratt_06 = dr["CARA06"].ToString();
                                    riga.caratt_07 = dr["CARA07"].ToString();
                                    riga.caratt_08 = dr["CARA08"].ToString();
                                    riga.caratt_09 = dr["CARA09"].ToString();
                                    riga.caratt_10 = dr["CARA10"].ToString();
                                    riga.caratt_11 = dr["CARA11"].ToString();
                                    riga.caratt_12 = dr["CARA12"].ToString();
                                    riga.caratt_13 = dr["CARA13"].ToString();
                                    riga.caratt_14 = dr["CARA14"].ToString();
                                    riga.caratt_15 = dr["CARA15"].ToString();
                                    riga.caratt_16 = dr["CARA16"].ToString();
                                    // The direct int casts need the index columns to come back as
                                    // integers; IDTAG is set to 0 by the SQL when null.
                                    riga.IndTag = (int)dr["INDTAG"];
                                    riga.IdTag = (int)dr["IDTAG"];
                                    //se da e a sono valorizzati...metto il quantity... 
                                    if (da > 0 && a > 0)
                                    {
                                        // Keeps only the part of this row's labels that falls
                                        // within da..a. Example with da=5, a=12 and quantities 3,
                                        // 6, 10: row 1 covers 1-3 and gets 0. Row 2 covers 4-9 and
                                        // gets min(12,9)-5+1=5. Row 3 covers 10-19, goes past a,
                                        // and gets 12-9=3. That totals 8, which is 12-5+1.
                                        if ((intProg + System.Convert.ToInt32(dr["Quantity"])) < da || intProg >= a)
                                            riga.quantity = decimal.Zero;
                                        else if (intProg + 1 < da && (intProg + System.Convert.ToInt32(dr["Quantity"])) >= da)
                                            riga.quantity = (decimal)(Math.Min(a, intProg + System.Convert.ToInt32(dr["Quantity"])) - da + 1);
                                        else if (intProg < a && (intProg + System.Convert.ToInt32(dr["Quantity"])) > a)
                                            riga.quantity = (decimal)(a - intProg);
                                        else
                                            riga.quantity = (decimal)dr["Quantity"];
                                    }
                                    else
                                        riga.quantity = (decimal)dr["Quantity"];
                                    // MISURA is the operator size if there is one, otherwise the
                                    // base size; MISURAOPE keeps the operator size on its own.
                                    riga.misura = dr["MISURA"].ToString();
                                    riga.misuraope = dr["MISURAOPE"].ToString();
                                    // Holds the row's own size system code, while descmisura2 and
                                    // descmisura3 hold the requested extra systems.
                                    riga.descmisura = dr["CODNAZ"].ToString();
                                    riga.misura2 = dr["MISURA2"].ToString();
                                    riga.descmisura2 = this._mis2;
                                    riga.misura3 = dr["MISURA3"].ToString();
                                    riga.descmisura3 = this._mis3;
                                    riga.Misura_Int = dr["MisuraUni"].ToString();
                                    // The campaign casts need DAL, AL and ANNO to come back as
                                    // date and smallint values even when no campaign matches and
                                    // the SQL falls back to 0 or ''.
                                    riga.Campa_Al = (DateTime)dr["Al"];
                                    riga.Campa_Anno = (short)dr["Anno"];
                                    riga.Campa_Dal = (DateTime)dr["Dal"];
                                    riga.Campa_Desc = dr["Descrizione"].ToString();
                                    riga.Campa_Name = dr["Name"].ToString();
                                    riga.Campa_Periodo = dr["Periodo"].ToString();
                                    riga.price = (decimal)dr["Price"];
                                    riga.price2 = (decimal)dr["Price2"];
                                    riga.CodNum = dr["CODNUM"].ToString();
                                    // Promotional pricing runs only when a reference date is
                                    // given; the warehouse and the size index go with it.
                                    if (datarif != "")
                                    {
                                        // Called once per row, so each label row makes its own
                                        // lookup.
                                        DatiSve oSve = GetDatiSve(riga.ItemCode, whscode, datarif, blArt, riga.IndTag);
                                        riga.sveprice = 0;
                                        riga.svesco = 0;
                                        riga.svescodesc = oSve.codsve;
                                        riga.svesottcodesc = oSve.sottcodsve;
                                        // The first non-zero rule wins: net price, then percentage
                                        // discount, then fixed discount. The two codes are copied
                                        // in every case, and sveprice stays 0 when none applies.
                                        if (oSve.prezzonetto != decimal.Zero)
                                        {
                                            riga.sveprice = oSve.prezzonetto;
                                        }
                                        else if (oSve.sconto != decimal.Zero)
                                        {
                                            // The discount goes in as a one-element array and is
                                            // applied to the first list price for a quantity of 1.
                                            decimal[] scontiRiga = { oSve.sconto };
                                            riga.svesco = oSve.sconto;
                                            riga.sveprice = GetImportoRiga((decimal)dr["Price"], 1, scontiRiga);
                                        }
                                        else if (oSve.scoval != 0)
                                        {
                                            // A fixed discount is subtracted from the first list
                                            // price.
                                            riga.sveprice = (decimal)dr["Price"] - oSve.scoval;
                                        }
                                    }
                                    // Rows zeroed by the range are dropped. Adding their 0 to the
                                    // count changes nothing, and the total stays equal to the kept
                                    // quantities cut to whole numbers.
                                    if (riga.quantity > decimal.Zero)
                                        oStapmaEt.Righe.Add(riga);
                                    oStapmaEt.NumEtichette += (int)riga.quantity;
                                    // Uses the full line quantity, not the trimmed one, so label
                                    // positions stay aligned with the document.
                                    intProg = intProg + System.Convert.ToInt32(dr["Quantity"]);
                                }
                            }
                        }
                        // Closed explicitly before the using block disposes it.
                        cnn.Close();
                    }
                    // The assembled labels go to SetBCodeTempTable with -1, and its return becomes
                    // the label count; this runs even when no rows were read.
                    numEtichette = SetBCodeTempTable(oStapmaEt, -1);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dispatch, query or mapping is recorded rather than thrown,
                // and the caller sees zero labels.
                ValidationErrors.Add(new ValidationError("ETBL01",ex.Message));
                numEtichette = 0;
            }
            return numEtichette;
        }

        /// <summary>
        /// Preparo le informazioni necessarie per la stampa delle etichette a partire dai docEntry (fatture o ordini)
        /// inserite nella lista
        /// </summary>
        public long PrepareLabelsFromDoc(List<int> DocEntryList, int DocType, int ListNum1, int ListNum2)
        {
            // Forwards to the eight-argument overload with -1 for both range bounds and empty
            // strings for the last two arguments.
            return PrepareLabelsFromDoc(DocEntryList, DocType, ListNum1, ListNum2,-1,-1, "", "");
        }
        public long GetNumLabelsForDoc_NoTag(List<int> DocEntryList, int DocType)
        {
            string query = "";
            string DBDoc = GetDBFromObjType(DocType);
            string strDocEntry = GetQueryDocEntryList(DocEntryList);

            // Joins line table DBDoc+"1" to barcodes with size index 1. Each matching barcode row
            // adds the line quantity again. ISNULL around SUM makes the result 0 instead of NULL
            // when nothing matches.
            query = @"SELECT 
                            ISNULL(SUM(ISNULL(TM.Quantity,0)),0) AS Quantity
                            FROM 
                            dbo.PELBEVO_BARCODE AS A 
                            JOIN                         
                            " + DBDoc + @"1 AS TM ON TM.ItemCode = A.ItemCode AND A.INDTAG=1
                            WHERE TM.DOCENTRY IN (" + strDocEntry + @") And TM.ObjType=@objtype  ";
            // The aggregate returns exactly one row, so the loop adds a single value.
            long numfakeBarCode = 0;
            using (DbConnection cnn = database.CreateConnection())
            {
                cnn.Open();
                using (DbCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = query;
                    database.AddInParameter(cmd, "objtype", DbType.Int32, DocType);
                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            numfakeBarCode = numfakeBarCode + System.Convert.ToInt64(dr["Quantity"]);
                        }
                    }
                }
                cnn.Close();
                // Returns after the explicit close; the using blocks still dispose the connection
                // and command.
                return numfakeBarCode;
            }
        }

        public long PrepareLabelsFromDoc_NoTag(List<int> DocEntryList, int DocType, int ListNum, int da, int a)
        {
            long numEtichette = 1;
            try
            {
                // Only price lists and picking lists go to the list preparer, here with no second
                // list (-1) and no warehouse or date.
                if (DocType == (int)BusinessObjects.TipoDocumento.PELBEVO_LISTINI || DocType == (int)BusinessObjects.TipoDocumento.PELBEVO_PREL_MAG)
                {
                    numEtichette = PrepareLabelsFromLista(DocEntryList, ListNum, -1, DocType, da, a, "", "");
                }
                else
                {
                    // Every other type, including ordinary documents, goes through the repair
                    // preparer with no second price list.
                    numEtichette = PrepareLabelsFromListaRiparaz(DocEntryList, ListNum,  -1, DocType, da, a);
                }
            }
            catch (Exception ex)
            {
                // Uses the same error code and zero result as the main method.
                ValidationErrors.Add(new ValidationError("ETBL01", ex.Message));
                numEtichette = 0;
            }
            return numEtichette;
        }
        public long PrepareLabelsFromDoc_NoTag(List<int> DocEntryList, int DocType, int ListNum1, int ListNum2)
        {
            // Forwards the documents, type and first price list, with -1 for the second list and
            // both range bounds and empty strings for the last two arguments.
            return PrepareLabelsFromDoc(DocEntryList, DocType, ListNum1, -1, -1, -1, "", "");
        }
		#endregion

	}
}
