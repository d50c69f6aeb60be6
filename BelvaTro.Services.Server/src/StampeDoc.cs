/*
 * Renders printable documents to PDF through the server's Crystal wrapper, against the database
 * bound to the caller's session. Both operations take a zipped DataTable and read its first row
 * for the document id and layout information. They return the PDF zipped inside a one-row STAMPA
 * table. StampaDoc picks the layout itself and adds copy count and preview, while
 * StampaDocGenerica uses a layout sent by the caller. Every failure, including a missing layout,
 * is logged and returned to the client as a FaultException.
 */
using System;
using System.ServiceModel;
using BelvaTro.Common.Logging;
namespace BelvaTro.Services.Server
{
    public class StampeDoc : IStampeDoc
    {
        public byte[] StampaDoc(byte[] rich)
        {
            byte[] ret = null;
            try
            {
                // The database name is looked up from the incoming session id. That name is
                // resolved to a database again for each Crystal call below.
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                BelvaTro.BusinessLayer.Server.StampeDocBL stampa = BelvaTro.Common.Business.BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.Server.StampeDocBL>();
                stampa.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                // The reply table is built up front with a single empty row, which is filled only
                // once a PDF exists.
                System.Data.DataTable Stampa = new System.Data.DataTable();
                Stampa.TableName = "STAMPA";
                Stampa.Columns.Add("PdfBlob", typeof(byte[]));
                Stampa.Columns.Add("NumCopie", typeof(int));
                Stampa.Columns.Add("Preview", typeof(string));
                Stampa.Rows.Add();

                System.Data.DataTable data = BelvaTro.Common.Data.DataUtils.GetDataTableFromZipBytes(rich);
                // The request row must hold Docentry as an int, and Whscode and Doctype as
                // strings. An empty table, a missing column or another type throws and ends in the
                // fault below.
                int Docentry = (int)data.Rows[0]["Docentry"];
                string Whscode = (string)data.Rows[0]["Whscode"];
                string Doctype = (string)data.Rows[0]["Doctype"];
                string sObjtype = "";

                // Objtype is optional. When it is absent, sObjtype stays empty and the PDF is made
                // without an object type.
                if (data.Columns.Contains("Objtype"))
                {
                    sObjtype = (string)data.Rows[0]["Objtype"];
                }
                BelvaTro.BusinessObjects.ObjStampeDoc result = new BelvaTro.BusinessObjects.ObjStampeDoc();

                // An explicit Idlayout takes precedence over the type-based lookup. In this branch
                // only Layout is set on the new ObjStampeDoc, so NumCopie and Preview keep
                // whatever that object starts with.
                if (data.Columns.Contains("Idlayout"))
                {
                    result.Layout = stampa.GetCRStandard((string)data.Rows[0]["Idlayout"]);
                }
                else
                {
                    // Doctype must be a TypeBackOffice name, otherwise Enum.Parse throws. A draft
                    // intercompany document gets its layout from Whscode plus the optional WhsTo
                    // and the object type. Any other type is resolved from Whscode, the parsed
                    // type and Docentry.
                    if ((BelvaTro.BusinessObjects.TypeBackOffice)Enum.Parse(typeof(BelvaTro.BusinessObjects.TypeBackOffice), Doctype) ==
                              BelvaTro.BusinessObjects.TypeBackOffice.DraftIntercompany)
                    {
                        string Boddestcode = "";
                        if (data.Columns.Contains("WhsTo"))
                        {
                            Boddestcode = (string)data.Rows[0]["WhsTo"];
                        }
                        result = stampa.GetLayoutIntercompany(Whscode, Boddestcode, Docentry, sObjtype);
                    }
                    else
                    {
                        result = stampa.GetLayoutConsInterno(Whscode, (BelvaTro.BusinessObjects.TypeBackOffice)Enum.Parse(typeof(BelvaTro.BusinessObjects.TypeBackOffice), Doctype), Docentry);
                    }
                }


                // A null layout is turned into an exception naming the document type. The handler
                // below catches it, so the client receives a fault rather than an empty reply.
                if (result.Layout != null)
                {
                    BelvaTro.Server.Crystal objCr = new BelvaTro.Server.Crystal();
                    byte[] pdfByte;
                    // ORDB2C and RESB2C always print without an object type, even when Objtype was
                    // sent. Without Idlayout these strings must also parse as TypeBackOffice names
                    // to get this far.
                    if (Doctype == "ORDB2C" || Doctype == "RESB2C")
                    {
                        pdfByte = objCr.CreaCrystalStampaGenericaPDF(Docentry, result.Layout, BelvaTro.Server.Utils.GetDataBase(dbName));
                    }
                    else
                    {
                        if (data.Columns.Contains("Objtype"))
                        {
                            pdfByte = objCr.CreaCrystalStampaGenericaPDFWithObjType(Docentry, sObjtype, result.Layout, BelvaTro.Server.Utils.GetDataBase(dbName));
                        }
                        else
                        {
                            pdfByte = objCr.CreaCrystalStampaGenericaPDF(Docentry, result.Layout, BelvaTro.Server.Utils.GetDataBase(dbName));
                        }
                    }
                    objCr = null;
                    Stampa.Rows[0]["PdfBlob"] = pdfByte;
                    Stampa.Rows[0]["NumCopie"] = result.NumCopie;
                    Stampa.Rows[0]["Preview"] = result.Preview;

                    // The zipped one-row table carries the PDF bytes, the copy count and the
                    // preview flag, and it is the value returned to the client.
                    ret = BelvaTro.Common.Data.DataUtils.GetZipFromTable(Stampa);
                }
                else
                {
                    throw new Exception("Nessun layout di stampa impostato " + Doctype);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei dati della stampa");
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento dei dati della stampa " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Prints with a layout supplied by the caller. The request row holds the document id in
        /// column ID and the layout bytes in column layout. The reply table has only the PdfBlob
        /// column.
        /// </summary>
        public byte[] StampaDocGenerica(byte[] rich)
        {
            byte[] ret = null;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                BelvaTro.BusinessLayer.Server.StampeDocBL stampa = BelvaTro.Common.Business.BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.Server.StampeDocBL>();
                stampa.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                System.Data.DataTable Stampa = new System.Data.DataTable();
                Stampa.TableName = "STAMPA";
                Stampa.Columns.Add("PdfBlob", typeof(byte[]));
                Stampa.Rows.Add();

                System.Data.DataTable data = BelvaTro.Common.Data.DataUtils.GetDataTableFromZipBytes(rich);
                int Docentry = (int)data.Rows[0]["ID"];
                byte[] Layout = (byte[])data.Rows[0]["layout"];
                                
                // A null layout takes the same throw-and-fault path as in StampaDoc.
                if (Layout != null)
                {
                    BelvaTro.Server.Crystal objCr = new BelvaTro.Server.Crystal();
                    byte[] pdfByte;
                    
                    pdfByte = objCr.CreaCrystalStampaGenericaPDF(Docentry, Layout, BelvaTro.Server.Utils.GetDataBase(dbName));
                    
                    objCr = null;
                    Stampa.Rows[0]["PdfBlob"] = pdfByte;
                    

                    ret = BelvaTro.Common.Data.DataUtils.GetZipFromTable(Stampa);
                }
                else
                {
                    throw new Exception("Nessun layout di stampa impostato ");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei dati della stampa");
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento dei dati della stampa " + ex.Message);
            }
            return ret;
        }
    }
}
