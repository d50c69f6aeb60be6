/*
 * Gathers label data in two ways: from the lines of chosen documents, or from the parcels of
 * packing lists. PrepNumLabelsFromDoc builds its SQL from fixed text plus pieces chosen by
 * document type, reads the rows into the oStapmaEt field, then passes that object to
 * SetBCodeTempTable and returns its result. The two PrepareLabelsColli methods copy parcel rows
 * into PELBEVO_TmpColli inside one transaction, all under one Tick taken from the clock, and
 * return that Tick as the key for reading the batch back. On an exception each method adds a
 * ValidationError and returns 0, so callers should treat 0 as failure and check ValidationErrors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.Common;
using BelvaTro.Common.Business;
using BelvaTro.Common.DevExUtils;
using BelvaTro.BusinessObjects;

namespace BelvaTro.BusinessLayer
{
    /// <summary>
    /// Secondo Business Layer,
    /// Business layer dell'etichette.
    /// </summary>
    public partial class EtichetteBL : BaseBL
    {
        /// <summary>
        /// Lettura dati per etichette NON per misurino
        /// </summary>
        public long PrepNumLabelsFromDoc(List<int> DocEntryList, int DocType, int ListNum, bool preview)
        {
            // Everything, including query building, the reads and the casts, sits in this try, so
            // any exception becomes an ETBL01 error and the method returns 0.
            try
            {
                // The result of GetDBFromObjType is used only by the default branch of the second
                // switch, where it is prefixed with "O" to name the document header table.
                string dbdoc = GetDBFromObjType(DocType);
                // The entry list is concatenated into the IN clause as text rather than passed as
                // a parameter, so this string must already be a valid SQL list.
                string query_docentry_list = GetQueryDocEntryList(DocEntryList);
                // Only barcodes with a non-empty CODNUM are joined, and each must match a document
                // line on both item code and CODNUM, so an item can yield several label rows. The
                // MISURA columns are constant empty strings. In SQL Server, a cast to nvarchar
                // with no length keeps at most 30 characters.
                var sqlcmd = @"SELECT 
                            IDBAR, 
                            A.BARCODE, 
                            A.ITEMCODE, 
                            OITM.ITEMNAME, 
                            OITM.ItmsGrpCod,
                            OITB.ItmsGrpNam, 
                            BP.CardName,
                            ISNULL(CASE ISNULL(ADR.CardCode, '') WHEN '' THEN ISNULL(BP.Address, '') + CHAR(13) + ISNULL(BP.ZipCode, '') + ' ' + ISNULL(BP.City, '') ELSE ISNULL(ADR.Street, '') + CHAR(13) + ISNULL(ADR.ZipCode, '') + ' ' + ISNULL(ADR.City, '') + ' (' + ISNULL(ADR.State, '') + ') ' END, '') As BPAddress,
                            OMRC.Firmname,
                            TM.DOCENTRY, 
                            DOC.DocNum, 
                            DOC.DocDate, 
                            DOC.CardCode,
                            DOC.CardName,
                            ISNULL(SERBAR, 0) AS SERBAR, 
                            ISNULL(A.IDTAG, 0) AS IDTAG, 
                            ISNULL(A.INDTAG, 0) AS INDTAG,  
                            ISNULL(A.QTA,1) AS QTA, 
                            TM.QtaNum AS Quantity,
                            A.CODNUM, 
                            S1.REFERENZA, 
                            S1.REF_FORN, 
                            ISNULL (S1.RICERCA, '') AS RICERCA, 
                            S1.COLORE, 
                            S1.COL_FORN,
                            S1.VARIANTE, 
                            S1.CARA01, 
                            S1.CAMPACQU, 
                            '' AS MISURA,  
                            (cast(OITM.ItemName as nvarchar))  AS DESCR, 
                            T.CODNAZ, 
                            '' AS MISURA2, 
                            '' AS MISURA3, 
                            ISNULL(I.Price, 0) AS Price,
                            ISNULL(I2.Price, 0) AS Price2
                            FROM 
                            dbo.PELBEVO_BARCODE AS A 
                            Join 
                            dbo.OITM ON OITM.ItemCode=A.ITEMCODE AND A.CODNUM<>''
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
                            (  
                            SELECT DocEntry, ObjType, Price, ItemCode, LineNum, CodNum, QtaNum ";
            // Types 10001 to 10005 read their lines from PELBEVO_DOCMIS_LISTE and their header from
            // PELBEVO_LISTA_T; every other type uses PELBEVO_DOCMIS and the O-prefixed document table.
            // These three switches must keep the same case set.
            switch (DocType)
            {
                case 10001: //DELIVERY NOTE
                case 10002: //GOODS RETURN
                case 10003: //INVENTORY
                case 10004: //STOCK TAKING  
                case 10005: //LISTA
                    sqlcmd = sqlcmd + " FROM PELBEVO_DOCMIS_LISTE ";
                    break;
                default:
                    sqlcmd = sqlcmd + " FROM PELBEVO_DOCMIS ";
                    break;
            }
            // The GROUP BY lists every column the subquery selects, so identical document lines
            // collapse into one row before the join.
            sqlcmd = sqlcmd + @" GROUP BY DocEntry, ObjType, Price, ItemCode, LineNum, CodNum, QtaNum 
                            ) AS TM ON TM.ItemCode = OITM.ItemCode AND A.CODNUM=TM.CODNUM 
                            Join ";
            switch (DocType)
            {
                case 10001: //DELIVERY NOTE
                case 10002: //GOODS RETURN
                case 10003: //INVENTORY
                case 10004: //STOCK TAKING  
                case 10005: //LISTA
                    sqlcmd = sqlcmd + "PELBEVO_LISTA_T AS DOC ON TM.DOCENTRY = DOC.DocEntry ";
                    break;
                default:
                    sqlcmd = sqlcmd + "O" + dbdoc + " AS DOC ON TM.DOCENTRY = DOC.DocEntry ";
                    break;
            }
            // The default ship-to address (AdresType 'S') is joined only when one exists; BPAddress falls
            // back to the partner's own address when ADR.CardCode is empty. Price and Price2 both
            // come from @listnum, so they are equal, or both 0 when the item has no price in that
            // list.
            sqlcmd = sqlcmd + @"
                            Join 
                            dbo.OCRD AS BP ON BP.CardCode = DOC.CardCode 
                            LEFT OUTER JOIN 
                            dbo.CRD1 AS ADR ON ADR.CardCode = BP.CardCode AND ADR.AdresType = 'S' AND ADR.Address = BP.ShipToDef
                            LEFT OUTER JOIN 
                            dbo.ITM1 AS I ON I.ItemCode = OITM.ItemCode AND I.PriceList = @listnum 
                            LEFT OUTER JOIN 
                            dbo.ITM1 AS I2 ON I2.ItemCode = OITM.ItemCode AND I2.PriceList = @listnum 
                            WHERE TM.DOCENTRY IN (" + query_docentry_list + ") ";
            // List-based types carry no ObjType filter; all other types must also match @objtype,
            // because PELBEVO_DOCMIS holds lines of several document types.
            switch (DocType)
            {
                case 10001: //DELIVERY NOTE
                case 10002: //GOODS RETURN
                case 10003: //INVENTORY
                case 10004: //STOCK TAKING 
                case 10005: //LISTA
                    break;
                default:
                    sqlcmd = sqlcmd + @" And TM.ObjType = @objtype ";
                    break;
            }
            // Rows are sorted by line number alone, so when several documents are requested, their
            // lines interleave by LineNum rather than staying grouped by document.
            sqlcmd = sqlcmd + @" ORDER BY TM.LineNum ";
        
            long ticks = 0;
            using (DbConnection cn = this.database.CreateConnection())
            {
                cn.Open();
                using (DbCommand dbCommand = cn.CreateCommand())
                {
                    dbCommand.CommandText = sqlcmd;
                    // The objtype parameter is always added, even for list-based types whose query
                    // never refers to @objtype.
                    this.database.AddInParameter(dbCommand, "objtype", System.Data.DbType.Int32, DocType);
                    this.database.AddInParameter(dbCommand, "listnum", System.Data.DbType.Int32, ListNum);
                    // oStapmaEt is a field, and each call replaces it with a new object, so it
                    // holds only the rows from the latest call.
                    oStapmaEt = new StampaEticehtte();
                    oStapmaEt.Righe = new List<RigaEtichette>();

                    using (IDataReader dataReader = dbCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // Header values are taken from the first row only. DocEntry comes from
                            // the first element of the input list, while DocNum, DocDate and the
                            // partner come from the first row in LineNum order, which may belong
                            // to a different document. When no rows come back, the header stays
                            // unset and Righe stays empty.
                            if (oStapmaEt.Righe.Count == 0)
                            {
                                oStapmaEt.DocEntry = DocEntryList[0];
                                oStapmaEt.DocType = DocType;
                                oStapmaEt.Listino = ListNum;
                                oStapmaEt.ShowPreview = preview;
                                // These are direct unboxing casts: a NULL or a column of a
                                // different type throws InvalidCastException, which the outer
                                // catch reports as ETBL01.
                                oStapmaEt.DocDate = (DateTime)dataReader["DocDate"];
                                oStapmaEt.DocNum = (int)dataReader["DocNum"];
                                oStapmaEt.CardCode = dataReader["CardCode"].ToString();
                                // The result has two CardName columns, BP.CardName and
                                // DOC.CardName; lookup by name returns the first one, the business
                                // partner's name from OCRD.
                                oStapmaEt.CardName = dataReader["Cardname"].ToString();
                            }

                            RigaEtichette o = new RigaEtichette();

                            o.ItemCode = dataReader["ITEMCODE"].ToString();
                            o.ItemName = dataReader["ITEMNAME"].ToString();
                            o.ItmsGrpCod = dataReader["ItmsGrpCod"].ToString();
                            o.ItemsGroup = dataReader["ItmsGrpNam"].ToString();
                            o.CardName = dataReader["CardName"].ToString();
                            o.CardAddress = dataReader["BPAddress"].ToString();
                            o.Brand = dataReader["FirmName"].ToString();
                            o.barcode = dataReader["BARCODE"].ToString();
                            o.colore = dataReader["COLORE"].ToString();
                            o.col_forn = dataReader["COL_FORN"].ToString();
                            o.CodRef = dataReader["REFERENZA"].ToString();
                            o.campacqu = dataReader["CAMPACQU"].ToString();
                            o.Ref_Forn = dataReader["REF_FORN"].ToString();
                            o.variante = dataReader["VARIANTE"].ToString();
                            // IDTAG and INDTAG are wrapped in ISNULL, so they are never DBNull,
                            // but they must be int columns for these casts to work. Quantity has
                            // no ISNULL, so a NULL QtaNum throws.
                            o.IndTag = (int)dataReader["INDTAG"];
                            o.IdTag = (int)dataReader["IDTAG"];
                            o.quantity = (decimal)dataReader["Quantity"];
                            o.misura = dataReader["MISURA"].ToString();
                            o.misura2 = dataReader["MISURA2"].ToString();
                            o.misura3 = dataReader["MISURA3"].ToString();
                            // Price and Price2 default to 0 through ISNULL when the item has no
                            // row in the price list.
                            o.price = (decimal)dataReader["Price"];
                            o.price2 = (decimal)dataReader["Price2"];
                            o.CodNum = dataReader["CODNUM"].ToString();

                            oStapmaEt.Righe.Add(o);
                        }
                    }
                    
                }
                cn.Close();
            }

            // This runs even when the reader returned no rows, so SetBCodeTempTable then receives
            // a header-less object with an empty Righe, along with the fixed argument -1.
            ticks = SetBCodeTempTable(oStapmaEt, -1);

            return ticks;
            }
            catch (Exception ex)
            {

                // Only the exception message is kept; execution then falls through to return 0.
                this.ValidationErrors.Add(new ValidationError("ETBL01", ex.Message));
            }
            return 0;
        }

        /// <summary>
        /// The connection is opened before the try, so a failure to open reaches the caller as an
        /// exception instead of becoming an ETBL04 error.
        /// </summary>
        public long PrepareLabelsColliFromLists(List<int> DocEntryList)
        {
            DbConnection cn = this.database.CreateConnection();
            cn.Open();
            DbTransaction tr = cn.BeginTransaction();
            long ticks = 0;
            try
            {
                // Copies every parcel row of each chosen packing list into PELBEVO_TmpColli under one
                // shared Tick, so the caller can read back the whole batch with the returned key.
                // Packing lists are matched to parcels through DocNum, not DocEntry.
                var sqlcmd = @"INSERT INTO [PELBEVO_TmpColli]
                               ([Tick],[NumLista],[DocEntry],[Collo],[Barcode],[IDFlusso],[UserSign],[Data])                              
                               SELECT @Tick, [NumLista],b.DocEntry,[Collo],[Barcode],[IDFlusso],a.[UserSign],[Data] 
                               FROM PELBEVO_LISTE_COLLI a join PELBEVO_LISTA_T b on a.NumLista = b.DocNum
                               Where b.DocEntry = @DocEntry ";
                // The key is the current local time in 100-nanosecond ticks, so each call gets a
                // large positive value, for example around 6.38e17.
                ticks = System.DateTime.Now.Ticks;         
                using (DbCommand dbCommand = cn.CreateCommand())
                {
                    dbCommand.CommandText = sqlcmd;
                    this.database.AddInParameter(dbCommand, "Tick", System.Data.DbType.Int64, ticks);
                    // DocEntry is created without a value, and the loop sets it before each run,
                    // so a single command object serves every document.
                    this.database.AddInParameter(dbCommand, "DocEntry", System.Data.DbType.Int32);
                    
                    // Each entry runs the insert once: a duplicate entry copies its parcels twice,
                    // and an empty list inserts nothing but still commits and returns a nonzero
                    // Tick.
                    foreach (int doc in DocEntryList)
                    {
                        this.database.SetParameterValue(dbCommand, "DocEntry", doc);
                        database.ExecuteNonQuery(dbCommand, tr);                       
                    }
                }
                // All inserts commit together; until this point none of them is visible outside
                // the transaction.
                tr.Commit();
                cn.Close();
            }
            catch (Exception ex)
            {
                // Tick is reset to 0 so the caller sees the failure, and the rollback undoes the
                // inserts already run for earlier entries.
                ticks = 0;
                tr.Rollback();
                this.ValidationErrors.Add(new ValidationError("ETBL04", ex.Message));
            }
            // These run on both the success and the failure path; closing a connection that is
            // already closed has no further effect.
            cn.Close();
            cn.Dispose();
            return ticks;
        }

        /// <summary>
        /// Works like PrepareLabelsColliFromLists but for one packing list, copying only the listed
        /// parcel numbers. A parcel number with no rows inserts nothing, and a repeated number
        /// inserts its rows again.
        /// </summary>
        public long PrepareLabelsColliFromColli(int docentry, List<int> colli)
        {
            DbConnection cn = this.database.CreateConnection();
            cn.Open();
            DbTransaction tr = cn.BeginTransaction();
            long ticks = 0;
            try
            {
                var sqlcmd = @"INSERT INTO [PELBEVO_TmpColli]
                               ([Tick],[NumLista],[DocEntry],[Collo],[Barcode],[IDFlusso],[UserSign],[Data])                              
                               SELECT @Tick, [NumLista],b.DocEntry,[Collo],[Barcode],[IDFlusso],a.[UserSign],[Data] 
                               FROM PELBEVO_LISTE_COLLI a join PELBEVO_LISTA_T b on a.NumLista = b.DocNum
                               Where b.DocEntry = @DocEntry and a.Collo = @Collo ";
                ticks = System.DateTime.Now.Ticks;
                using (DbCommand dbCommand = cn.CreateCommand())
                {
                    dbCommand.CommandText = sqlcmd;
                    this.database.AddInParameter(dbCommand, "Tick", System.Data.DbType.Int64, ticks);
                    this.database.AddInParameter(dbCommand, "DocEntry", System.Data.DbType.Int32, docentry);
                    // Here DocEntry stays fixed for the whole call, and only Collo changes on each
                    // pass of the loop.
                    this.database.AddInParameter(dbCommand, "Collo", System.Data.DbType.Int32);

                    foreach (int col in colli)
                    {
                        this.database.SetParameterValue(dbCommand, "Collo", col);
                        database.ExecuteNonQuery(dbCommand, tr);
                    }
                }
                tr.Commit();
                cn.Close();
            }
            catch (Exception ex)
            {
                ticks = 0;
                tr.Rollback();
                // This uses the same code, ETBL04, as PrepareLabelsColliFromLists, so the code
                // alone does not tell which of the two methods failed.
                this.ValidationErrors.Add(new ValidationError("ETBL04", ex.Message));
            }
            cn.Close();
            cn.Dispose();
            return ticks;
        }
    }
}
