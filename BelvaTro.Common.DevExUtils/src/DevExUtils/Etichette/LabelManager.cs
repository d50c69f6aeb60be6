/*
 * Builds barcode label reports from the rows one batch left in PELBEVO_TmpBcode, where the batch
 * is identified by a ticks value, then shows, prints, returns or exports them as PDF. Each public
 * method stores the caller's connection in oSqlConn and fills a DataTable with its own column list
 * for that batch, ordered by CHIAVE. Only when rows exist does it call LoadRepLayout.
 * LoadRepLayout first runs CheckTable, which creates PELBEVO_REPORT_LAYOUT if it is absent, then
 * reads the layout bytes stored under the format code and binds the DataTable to a DevExpress
 * XtraReport. Both private helpers open their own connections from oSqlConn's connection string,
 * so that field must be set before either runs.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Windows.Forms;
using BelvaTro.Common;
using BelvaTro.Common.DevExUtils.Report;
using BelvaTro.Common.DevExUtils.Report.DSReportTableAdapters;
using DevExpress.XtraReports.UI;


namespace BelvaTro.Common.DevExUtils.Etichette
{
    /// <summary>
    /// Mantiene il Layout del report 
    /// Mantiene la connessione SQL
    /// </summary>
    public class LabelManager
    {
        /// <summary>
        /// Set by every public entry point before LoadRepLayout runs. Only its ConnectionString is
        /// used later: to open separate connections in LoadRepLayout and CheckTable, and to hand to
        /// the print dialog.
        /// </summary>
        SqlConnection oSqlConn;
        /// <summary>
        /// Passed unchanged to every Report.PrintDialog the class builds, so it must be assigned
        /// before a show method is called to have any effect.
        /// </summary>
        public string codcli = "";
        /// <summary>
        /// When true, the show methods call OpentToPDF on the print dialog instead of opening the
        /// dialog or the preview. ShowLabelsFromTMP and ShowLabelsManualeFromTMP read it only when
        /// editable is false; ShowNumLabFromTMP reads it only when editable is true.
        /// </summary>
        public bool showtoPDF = false;

        /// <summary>
        /// Visualizza etichette 
        /// </summary>
        public bool ShowLabelsFromTMP(string formato, Int64 ticks, SqlConnection dbconn, Boolean editable, Boolean showprice, string tipofoto)
        {
            // Impostazioni di connessione al DB
            oSqlConn = dbconn;

            // Carica il report Layout ed i relativi linguaggi SQL
            string sqlstr = "SELECT * FROM PELBEVO_TmpBcode WHERE TICKS=@ticks";
            // Each CARAnn_DSC column returns 'EMPTY' unchanged when the code is 'EMPTY'. Otherwise
            // it returns the Name from PELBEVO_CARAnn, or '' when no row matches, so the layout never
            // sees NULL.
            sqlstr = "SELECT CHIAVE, BARCODE, QTABCODE, ITEMCODE, ITEMNAME,BRAND, " +
            "ITMSGRPCOD, ITEMSGROUP, TIPOLOGIA, DOCENTRY, DOCNUM, CARDCODE, CARDNAME, " +
            "DATAORD, SERBAR, IDTAG, INDTAG, CODNUM, DESCNUM, REFERENZA, REF_FORN, " +
            "COLORE, COL_FORN, VARIANTE, DESCR, MISURA_ITA, " +
            "MISURAOPE, MISURA2, MISURA3, CODNAZ_ITA, CODNAZ2, CODNAZ3, SalUnitMsr, " +
            "PREZZO, PREZZOINT, PREZZODEC, PREZZO2, PREZZO2INT, PREZZO2DEC, " +
            "PREZZOSVE, PREZZOSVEINT, PREZZOSVEDEC, " +
            "SCOSVE, SCOSVEDESC, TICKS, CARA01, CARA02, " +
            "CARA03, CARA04, CARA05, CARA06, CARA07, CARA08, CARA09, CARA10, CARA11, CARA12, " +
            "CARA13, CARA14, CARA15, CARA16, " +
            "REPARTO, CAMPACQU, RICERCA, TOTLABELS, CAMPA_NAME,CAMPA_DESC,CAMPA_ANNO,"+
            "CAMPA_DAL,CAMPA_AL, CAMPA_PERIODO, MISURA_INT,"+
            "(SELECT TOP (1) NomeFile FROM PELBEVO_ATTACHMENT AS A WHERE (Chiave = PELBEVO_TmpBcode.REFERENZA) AND (Categoria = @tipofoto) ORDER BY Id) AS NomeFile, " +
            "(SELECT TOP (1) BlobFile FROM PELBEVO_ATTACHMENT AS A WHERE (Chiave = PELBEVO_TmpBcode.REFERENZA) AND (Categoria =  @tipofoto) ORDER BY Id) AS BlobFile, " +
            "CASE PELBEVO_TmpBcode.CARA01 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA01 AS A WHERE (Code = PELBEVO_TmpBcode.CARA01)), '') END AS CARA01_DSC, " +
            "CASE PELBEVO_TmpBcode.CARA02 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA02 AS A WHERE (Code = PELBEVO_TmpBcode.CARA02)), '') END AS CARA02_DSC," +
            "CASE PELBEVO_TmpBcode.CARA03 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA03 AS A WHERE (Code = PELBEVO_TmpBcode.CARA03)), '') END AS CARA03_DSC, "  +
            "CASE PELBEVO_TmpBcode.CARA04 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA04 AS A WHERE (Code = PELBEVO_TmpBcode.CARA04)), '') END AS CARA04_DSC," +
            "CASE PELBEVO_TmpBcode.CARA05 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA05 AS A WHERE (Code = PELBEVO_TmpBcode.CARA05)), '') END AS CARA05_DSC, " +
            "CASE PELBEVO_TmpBcode.CARA06 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA06 AS A WHERE (Code = PELBEVO_TmpBcode.CARA06)), '') END AS CARA06_DSC," +
            "CASE PELBEVO_TmpBcode.CARA07 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA07 AS A WHERE (Code = PELBEVO_TmpBcode.CARA07)), '') END AS CARA07_DSC, " +
            "CASE PELBEVO_TmpBcode.CARA08 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA08 AS A WHERE (Code = PELBEVO_TmpBcode.CARA08)), '') END AS CARA08_DSC,"  +
            "CASE PELBEVO_TmpBcode.CARA09 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA09 AS A WHERE (Code = PELBEVO_TmpBcode.CARA09)), '') END AS CARA09_DSC, " +
            "CASE PELBEVO_TmpBcode.CARA10 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA10 AS A WHERE (Code = PELBEVO_TmpBcode.CARA10)), '') END AS CARA10_DSC,"  +
            "CASE PELBEVO_TmpBcode.CARA11 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA11 AS A WHERE (Code = PELBEVO_TmpBcode.CARA11)), '') END AS CARA11_DSC, " +
            "CASE PELBEVO_TmpBcode.CARA12 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA12 AS A WHERE (Code = PELBEVO_TmpBcode.CARA12)), '') END AS CARA12_DSC," +
            "CASE PELBEVO_TmpBcode.CARA13 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA13 AS A WHERE (Code = PELBEVO_TmpBcode.CARA13)), '') END AS CARA13_DSC, " +
            "CASE PELBEVO_TmpBcode.CARA14 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA14 AS A WHERE (Code = PELBEVO_TmpBcode.CARA14)), '') END AS CARA14_DSC,"  +
            "CASE PELBEVO_TmpBcode.CARA15 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA15 AS A WHERE (Code = PELBEVO_TmpBcode.CARA15)), '') END AS CARA15_DSC, " +
            "CASE PELBEVO_TmpBcode.CARA16 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA16 AS A WHERE (Code = PELBEVO_TmpBcode.CARA16)), '') END AS CARA16_DSC," +
            "CUSTOM01, CUSTOM02, CUSTOM03, CUSTOM04, CUSTOM05, CUSTOM06, CUSTOM07, CUSTOM08, CUSTOM09, CUSTOM10, SCOSOTTCOSVEDESC " +
            "FROM PELBEVO_TmpBcode " +
            "WHERE " +
            "(TICKS = @ticks) ORDER BY CHIAVE";

            // The table name matters: LoadRepLayout uses it as the report's DataMember, so stored
            // layouts must bind to a member called PELBEVO_TmpBcode.
            DataTable DS1BarCode1 = new DataTable("PELBEVO_TmpBcode");
            // The using block disposes the caller's connection when it ends, so dbconn cannot be
            // reused after this method returns, even when the batch turns out to be empty.
            using (SqlConnection mdbconn = dbconn)
            {
                using (SqlCommand cmd = mdbconn.CreateCommand())
                {
                    cmd.CommandText = sqlstr;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    // The Int64 value makes the parameter a bigint; only rows whose TICKS equals
                    // it are read. For example, ticks 42 loads just the rows tagged 42, sorted by
                    // CHIAVE.
                    da.SelectCommand.Parameters.AddWithValue("@ticks", ticks);
                    // @tipofoto is the attachment Categoria used by both photo subqueries. For
                    // each label row, NomeFile and BlobFile come from the matching attachment with
                    // the lowest Id for that REFERENZA and category, or are NULL when there is
                    // none.
                    da.SelectCommand.Parameters.AddWithValue("@tipofoto", tipofoto);
                    // Fill opens the connection itself if it is closed and closes it again
                    // afterwards, so the caller does not have to open dbconn first.
                    da.Fill(DS1BarCode1);

                    // With an empty batch nothing is shown and the method still returns true, so
                    // the result does not tell the caller whether any labels existed.
                    if (DS1BarCode1.Rows.Count > 0)
                    {
                        // Throws when no layout is stored under formato; the exception leaves the
                        // method before any dialog appears.
                        XtraReport r = LoadRepLayout(formato, DS1BarCode1, "#LB#");
                        // The price flag is applied only when the layout's first parameter is
                        // named showprice. A layout with parameters [showprice, X] receives the
                        // value; one with [X, showprice] keeps the default stored in its layout.
                        if (r.Parameters.Count > 0 && r.Parameters[0].Name == "showprice")
                        {
                            r.Parameters["showprice"].Value = showprice;
                        }

                        // Non-editable output is either the PDF path of the print dialog or the
                        // plain DevExpress preview window, chosen by showtoPDF.
                        if (!editable)
                        {
                            // The dialog is given the bound report, the format code, the
                            // connection string and codcli.
                            Report.PrintDialog prn = new Report.PrintDialog(r, formato, oSqlConn.ConnectionString, codcli);
                            if (showtoPDF)
                                prn.OpentToPDF();
                            else
                                r.ShowPreviewDialog();
                        }
                        else
                        {
                            // In editable mode the print dialog is always opened, whatever
                            // showtoPDF says.
                            Report.PrintDialog prn = new Report.PrintDialog(r, formato, oSqlConn.ConnectionString, codcli);
                            prn.ShowDialog();
                        }
                    }
                }
            }
            // Every path that does not throw returns true.
            return true;
        }
        public bool ShowLabelsFromTMP(string formato, Int64 ticks, SqlConnection dbconn, Boolean editable, Boolean showprice) {
            // Same as the full overload with the photo category fixed to "2".
            return ShowLabelsFromTMP(formato, ticks, dbconn, editable, showprice, "2");
        }
        /// <summary>
        /// Visualizza etichette generate in manuale 
        /// </summary>
        public bool ShowLabelsManualeFromTMP(string formato, Int64 ticks, SqlConnection dbconn, Boolean editable)
        {
            // Impostazioni di connessione al DB
            oSqlConn = dbconn;

            // Carica il report Layout ed i relativi linguaggi SQL
            string sqlstr = "SELECT CUSTOM01, CUSTOM02, CUSTOM03, CUSTOM04, CUSTOM05, CUSTOM06, CUSTOM07, CUSTOM08, CUSTOM09, CUSTOM10\r\n" +
            "            FROM PELBEVO_TmpBcode \r\n" +
            "            WHERE \r\n" +
            "            (TICKS = @ticks) ORDER BY CHIAVE";

            // This variant selects only the ten CUSTOM columns, so its layouts can bind nothing
            // else, and the query needs no @tipofoto parameter.
            DataTable DS1BarCode1 = new DataTable("PELBEVO_TmpBcode");
            // As in the other methods, the caller's connection is disposed when this block ends.
            using (SqlConnection mdbconn = dbconn)
            {
                using (SqlCommand cmd = mdbconn.CreateCommand())
                {
                    cmd.CommandText = sqlstr;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.SelectCommand.Parameters.AddWithValue("@ticks", ticks);
                    da.Fill(DS1BarCode1);

                    if (DS1BarCode1.Rows.Count > 0)
                    {
                        XtraReport r = LoadRepLayout(formato, DS1BarCode1, "#LB#");
                        if (!editable)
                        {
                            // The extra null and true arguments pick a different PrintDialog
                            // constructor from the one ShowLabelsFromTMP uses. No showprice value
                            // is ever set for these labels.
                            Report.PrintDialog prn = new Report.PrintDialog(r, formato, oSqlConn.ConnectionString, codcli, null, true);
                            if (showtoPDF)
                                prn.OpentToPDF();
                            else
                                r.ShowPreviewDialog();
                        }
                        else
                        {
                            Report.PrintDialog prn = new Report.PrintDialog(r, formato, oSqlConn.ConnectionString, codcli, null, true);
                            prn.ShowDialog();
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Stampa direttamente le etichette senza mostrare il report
        /// </summary>
        public bool PrintLabelsFromTMP(string formato, Int64 ticks, SqlConnection dbconn, string PrinterName, Boolean showprice, Int32 Xsize, Int32 Ysize, bool landscape, string tipofoto)
        {
            // Impostazioni di connessione al DB
            oSqlConn = dbconn;

            // Carica il report Layout ed i relativi linguaggi SQL
            string sqlstr = "SELECT * FROM PELBEVO_TmpBcode WHERE TICKS=@ticks";
            // A narrower column list than the show methods: no CARA03 to CARA16, no CUSTOM columns
            // and no split price columns. Here CARA01_DSC and CARA02_DSC come from a plain ISNULL,
            // so a code of 'EMPTY' yields '' unless the code table really has a row with that
            // Code.
            sqlstr = "SELECT CHIAVE, BARCODE, QTABCODE, ITEMCODE, ITEMNAME, BRAND,\r\n" +
            "            ITMSGRPCOD, ITEMSGROUP, TIPOLOGIA, DOCENTRY, DOCNUM, CARDCODE, CARDNAME,\r\n" +
            "            DATAORD, SERBAR, IDTAG, INDTAG, CODNUM, DESCNUM, REFERENZA, REF_FORN, \r\n" +
            "            COLORE, COL_FORN, VARIANTE, DESCR, MISURA_ITA,MISURAOPE,MISURA2, MISURA3,\r\n" +
            "            CODNAZ_ITA, CODNAZ2, CODNAZ3,\r\n" +
            "            SalUnitMsr, PREZZO, PREZZO2,  PREZZOSVE, SCOSVE, SCOSVEDESC, TICKS, \r\n" +
            "            CARA01, CARA02, REPARTO, CAMPACQU, RICERCA, TOTLABELS, CAMPA_NAME, \r\n" +
            "            CAMPA_DESC, CAMPA_ANNO, CAMPA_PERIODO, CAMPA_DAL, CAMPA_AL, MISURA_INT,"+
            "(SELECT TOP (1) NomeFile FROM PELBEVO_ATTACHMENT AS A WHERE (Chiave = PELBEVO_TmpBcode.REFERENZA) AND (Categoria = @tipofoto) ORDER BY Id) AS NomeFile, \r\n" +
            "(SELECT TOP (1) BlobFile FROM PELBEVO_ATTACHMENT AS A WHERE (Chiave = PELBEVO_TmpBcode.REFERENZA) AND (Categoria =  @tipofoto) ORDER BY Id) AS BlobFile, \r\n" +
            "ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA01 AS A WHERE (Code = PELBEVO_TmpBcode.CARA01)), '') AS CARA01_DSC,\r\n" +
            "ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA02 AS A WHERE (Code = PELBEVO_TmpBcode.CARA02)), '') AS CARA02_DSC \r\n" +
            "FROM PELBEVO_TmpBcode \r\n" +
            "WHERE \r\n" +
            "(TICKS = @ticks) ORDER BY CHIAVE";

            DataTable DS1BarCode1 = new DataTable("PELBEVO_TmpBcode");
            using (SqlConnection mdbconn = dbconn)
            {
                using (SqlCommand cmd = mdbconn.CreateCommand())
                {
                    cmd.CommandText = sqlstr;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.SelectCommand.Parameters.AddWithValue("@ticks", ticks);
                    da.SelectCommand.Parameters.AddWithValue("@tipofoto", tipofoto);
                    da.Fill(DS1BarCode1);

                    if (DS1BarCode1.Rows.Count > 0)
                    {
                        // Throws before any page is printed when formato has no stored layout.
                        XtraReport r = LoadRepLayout(formato, DS1BarCode1, "#LB#");
                        if (r.Parameters.Count > 0 && r.Parameters[0].Name == "showprice")
                        {
                            r.Parameters["showprice"].Value = showprice;
                        }
                        // Landscape is only ever switched on here; passing false keeps the
                        // orientation stored in the layout.
                        if (landscape)
                        {
                            r.Landscape = true;
                        }

                        // CreateDocument builds the pages that the loop below reads from r.Pages,
                        // so it has to run before the loop.
                        r.CreateDocument();
                        // Each page is added to a fresh report and printed on its own, so N pages
                        // become N separate print jobs. For example, 3 pages give i1 = 0, 1, 2 and
                        // three jobs.
                        for (int i1 = 0; i1 <= r.Pages.Count - 1; i1++)
                        {
                            XtraReport s = new XtraReport();
                            s.Pages.Add(r.Pages[i1]);
                            // Prints straight to the printer named by PrinterName, without showing
                            // a dialog.
                            s.Print(PrinterName);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Stampa direttamente le etichette senza mostrare il report
        /// </summary>
        public bool PrintLabelsFromTMP(string formato, Int64 ticks, SqlConnection dbconn, string PrinterName, Boolean showprice)
        {
            // Defaults: -1 for both sizes, the orientation stored in the layout, and photo
            // category "2".
            return PrintLabelsFromTMP(formato, ticks, dbconn, PrinterName, showprice, -1, -1, false, "2");
        }

        /// <summary>
        /// Returns the bound report without displaying it, or null when the batch has no rows. Its
        /// rows are already held in the in-memory DataTable, while dbconn is disposed on return.
        /// </summary>
        public XtraReport  GetLabelsRepFromTMP(string formato, Int64 ticks, SqlConnection dbconn, string tipofoto)
        {
            // Impostazioni di connessione al DB
            oSqlConn = dbconn;

            // Carica il report Layout ed i relativi linguaggi SQL
            string sqlstr = "SELECT * FROM PELBEVO_TmpBcode WHERE TICKS=@ticks";
            // Layouts fetched here can bind only these columns. There are no CAMPA_ fields, no
            // MISURA_INT, no CARA description columns and no CUSTOM columns.
            sqlstr = "SELECT CHIAVE, BARCODE, QTABCODE, ITEMCODE, ITEMNAME, BRAND,ITMSGRPCOD,ITEMSGROUP, TIPOLOGIA, DOCENTRY, DOCNUM, CARDCODE, CARDNAME, DATAORD, SERBAR, IDTAG, INDTAG, CODNUM, DESCNUM, REFERENZA, REF_FORN, COLORE, COL_FORN, VARIANTE, DESCR, MISURA_ITA, MISURAOPE, MISURA2, MISURA3, CODNAZ_ITA, CODNAZ2, CODNAZ3, SalUnitMsr, PREZZO, PREZZO2,  PREZZOSVE, SCOSVE, SCOSVEDESC, TICKS, CARA01, CARA02, REPARTO, CAMPACQU, RICERCA, TOTLABELS, (SELECT TOP (1) NomeFile FROM PELBEVO_ATTACHMENT AS A WHERE (Chiave = PELBEVO_TmpBcode.REFERENZA) AND (Categoria = @tipofoto) ORDER BY Id) AS NomeFile, (SELECT TOP (1) BlobFile FROM PELBEVO_ATTACHMENT AS A WHERE (Chiave = PELBEVO_TmpBcode.REFERENZA) AND (Categoria =  @tipofoto) ORDER BY Id) AS BlobFile FROM PELBEVO_TmpBcode WHERE (TICKS = @ticks) ORDER BY CHIAVE";

            DataTable DS1BarCode1 = new DataTable("PELBEVO_TmpBcode");
            using (SqlConnection mdbconn = dbconn)
            {
                using (SqlCommand cmd = mdbconn.CreateCommand())
                {
                    cmd.CommandText = sqlstr;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.SelectCommand.Parameters.AddWithValue("@ticks", ticks);
                    da.SelectCommand.Parameters.AddWithValue("@tipofoto", tipofoto);
                    da.Fill(DS1BarCode1);

                    if (DS1BarCode1.Rows.Count > 0)
                    {
                        XtraReport r = LoadRepLayout(formato, DS1BarCode1, "#LB#");
                        // Returning inside both using blocks still disposes the command and the
                        // caller's connection.
                        return r;
                    }
                }
            }
            return null;
        }

        public XtraReport GetLabelsRepFromTMP(string formato, Int64 ticks, SqlConnection dbconn)
        {
            // Same as the full overload with the photo category fixed to "2".
            return GetLabelsRepFromTMP(formato, ticks, dbconn, "2");

        }
        /// <summary>
        /// Carica il layout del Report
        /// </summary>
        private XtraReport LoadRepLayout(string formato, DataTable DS1BarCode1, string labeltype)
        {
            Boolean showprice = false;

            // Runs on every layout load, so the existence check query is made each time a report
            // is built, and the layout table exists before the adapter reads it.
            CheckTable();

            XtraReport r = new XtraReport();
            try
            {
                // Carica il report Layout da Database

                DSReport.PELBEVO_REPORT_LAYOUTDataTable dt = new DSReport.PELBEVO_REPORT_LAYOUTDataTable();
                PELBEVO_REPORT_LAYOUTTableAdapter ta;

                ta = new PELBEVO_REPORT_LAYOUTTableAdapter();
                // The adapter gets its own connection built from the connection string instead of
                // sharing dbconn, which the caller's using block still owns.
                ta.Connection = new SqlConnection(oSqlConn.ConnectionString);
                // Passes formato as the adapter's filter argument; the rows it returns are the
                // candidate layouts.
                ta.Fill(dt, formato);
                // When nothing matches, an Exception is thrown whose Italian message says no
                // format matches the input code.
                if (dt.Rows.Count < 1)
                {
                    throw new Exception("Nessun formato corrisponde al codice di input");
                }

                // If several layout rows come back, only the first row's Layout bytes are used.
                DSReport.PELBEVO_REPORT_LAYOUTRow findRow = (DSReport.PELBEVO_REPORT_LAYOUTRow)dt.Rows[0];
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    byte[] rep = findRow.Layout;
                    memoryStream.Write(rep, 0, rep.Length);
                    // Rewinding is required: after Write the position sits at the end, and
                    // LoadLayout reads from the current position, so it would otherwise find no
                    // data.
                    memoryStream.Position = 0;

                    // The layout is loaded before the binding is set, so the DataSource and
                    // DataMember assigned next take precedence over any stored in the layout.
                    r.LoadLayout(memoryStream);
                    r.DataSource = DS1BarCode1;
                    // DataMember has to equal the DataTable's name, which every caller sets to
                    // PELBEVO_TmpBcode.
                    r.DataMember = DS1BarCode1.TableName;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the missing-format case, reaches the caller as a plain
                // Exception that carries only the original message.
                throw new Exception(ex.Message);
            }
            return r;
        }
        /// <summary>
        /// Controlla se esistono le tabelle di appoggio
        /// </summary>
        private bool CheckTable()
        {
            string mTabella = "PELBEVO_REPORT_LAYOUT";
            // Uses a separate connection, which the finally block closes whether the check
            // succeeds or fails.
            SqlConnection mdbconn = new SqlConnection(oSqlConn.ConnectionString);
            try
            {
                mdbconn.Open();
                Boolean TableExist = false;
                using (SqlCommand cmd = mdbconn.CreateCommand())
                {
                    // Looks for a user table (type U) named PELBEVO_REPORT_LAYOUT in the dbo
                    // schema; any returned row means it already exists.
                    cmd.CommandText = "SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[" + mTabella + "]') AND type in (N'U')";
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            TableExist = true;
                        }
                    }
                    if (!TableExist)
                    {
                        // Layout is varbinary(max), the column LoadRepLayout reads as the
                        // serialized report. id is an identity primary key, CodeReport holds up to
                        // 80 characters, and every other column is nullable.
                        cmd.CommandText = "CREATE TABLE [dbo].[PELBEVO_REPORT_LAYOUT]( [id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY, [CodeReport] [nvarchar](80) NULL, [Descrizione] [nvarchar] (100) NULL, [Sistema] [nvarchar] (1)   NULL, [User_Code] [nvarchar](8)  NULL, [CardCode] [nvarchar](15)  NULL, [Layout] [varbinary](max) NULL, [Note] [ntext] NULL,)";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                mdbconn.Close();
            }
            // Returns true whenever no exception is thrown; LoadRepLayout ignores this result.
            return true;
        }
        /// <summary>
        /// Visualizza etichette 
        /// </summary>
        public bool ShowNumLabFromTMP(string formato, Int64 ticks, SqlConnection dbconn, Boolean editable, string azienda, string indirizzo)
        {
            // Impostazioni di connessione al DB
            oSqlConn = dbconn;

            // Carica il report Layout ed i relativi linguaggi SQL
            string sqlstr = "SELECT * FROM PELBEVO_TmpBcode WHERE TICKS=@ticks";
            // This list adds CARDADDRESS and drops CARDCODE, TOTLABELS, the campaign fields, the
            // description columns and the CUSTOM columns.
            sqlstr = "SELECT CHIAVE, BARCODE, QTABCODE, ITEMCODE, ITEMNAME,BRAND, ITMSGRPCOD, ITEMSGROUP, CARDNAME, CARDADDRESS, TIPOLOGIA, DOCENTRY, DOCNUM, DATAORD, SERBAR, IDTAG, INDTAG, CODNUM, DESCNUM, REFERENZA, REF_FORN, COLORE, COL_FORN, VARIANTE, DESCR, MISURA_ITA, MISURAOPE, MISURA2, MISURA3, CODNAZ_ITA, CODNAZ2, CODNAZ3, SalUnitMsr, PREZZO, PREZZO2,  PREZZOSVE, SCOSVE, SCOSVEDESC, TICKS, CARA01, CARA02, REPARTO, CAMPACQU, RICERCA, (SELECT TOP (1) NomeFile FROM PELBEVO_ATTACHMENT AS A WHERE (Chiave = PELBEVO_TmpBcode.REFERENZA) AND (Categoria = @tipofoto) ORDER BY Id) AS NomeFile, (SELECT TOP (1) BlobFile FROM PELBEVO_ATTACHMENT AS A WHERE (Chiave = PELBEVO_TmpBcode.REFERENZA) AND (Categoria =  @tipofoto) ORDER BY Id) AS BlobFile FROM PELBEVO_TmpBcode WHERE (TICKS = @ticks) ORDER BY CHIAVE";

            DataTable DS1BarCode1 = new DataTable("PELBEVO_TmpBcode");
            using (SqlConnection mdbconn = dbconn)
            {
                using (SqlCommand cmd = mdbconn.CreateCommand())
                {
                    cmd.CommandText = sqlstr;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.SelectCommand.Parameters.AddWithValue("@ticks", ticks);
                    // The photo category is fixed at "2" here, and no overload lets the caller
                    // change it.
                    da.SelectCommand.Parameters.AddWithValue("@tipofoto", "2");
                    da.Fill(DS1BarCode1);

                    if (DS1BarCode1.Rows.Count > 0)
                    {
                        XtraReport r = LoadRepLayout(formato, DS1BarCode1, "#LC#");
                        // Parameters are matched by both position and name: index 0 Azienda, 1
                        // Indirizzo, 2 connstr, 3 codnum. A parameter sitting at any other
                        // position is left unset.
                        if (r.Parameters.Count > 0 && r.Parameters[0].Name == "Azienda")
                        {
                            r.Parameters["Azienda"].Value = azienda;
                            // A non-empty company name also overwrites CARDNAME in every row, so
                            // fields bound to that column show it too. An empty string keeps the
                            // database values.
                            if(azienda != "")
                            {
                                for (int intR = 0; intR < DS1BarCode1.Rows.Count; intR++) {
                                    DS1BarCode1.Rows[intR]["CARDNAME"] = azienda;
                                }
                            }
                        }
                        if (r.Parameters.Count > 1 && r.Parameters[1].Name == "Indirizzo")
                        {
                            r.Parameters["Indirizzo"].Value = indirizzo;
                            // A non-empty address overwrites CARDADDRESS in every row in the same
                            // way; an empty string keeps the stored addresses.
                            if (indirizzo != "")
                            {
                                for (int intR = 0; intR < DS1BarCode1.Rows.Count; intR++)
                                {
                                    DS1BarCode1.Rows[intR]["CARDADDRESS"] = indirizzo;
                                }
                            }
                        }
                        if (r.Parameters.Count > 2 && r.Parameters[2].Name == "connstr")
                        {
                            // mdbconn is the caller's dbconn, so the layout receives the caller's
                            // connection string.
                            r.Parameters["connstr"].Value = mdbconn.ConnectionString;
                        }
                        if (r.Parameters.Count > 3 && r.Parameters[3].Name == "codnum")
                        {
                            // Taken from the first row only. DataTable column lookup ignores case
                            // when the name is unique, so "CodNum" finds the CODNUM column. A NULL
                            // value becomes "" through DBNull's ToString.
                            r.Parameters["codnum"].Value = DS1BarCode1.Rows[0]["CodNum"].ToString();
                        }
                        // Here the non-editable path always shows the preview, and showtoPDF is
                        // read only in the editable branch, the reverse of ShowLabelsFromTMP.
                        if (!editable)
                        {
                            r.ShowPreviewDialog();
                        }
                        else
                        {
                            // This PrintDialog constructor takes the string "labelnum" as its
                            // first argument, ahead of the report.
                            Report.PrintDialog prn = new Report.PrintDialog("labelnum", r, formato, oSqlConn.ConnectionString, codcli);
                            if (showtoPDF)
                                prn.OpentToPDF();
                            else
                                prn.ShowDialog();
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the batch's labels as PDF file bytes, or null when the batch has no rows.
        /// </summary>
        public byte[] PdfFromTMP(string formato, Int64 ticks, SqlConnection dbconn, Boolean editable, Boolean showprice, string tipofoto)
        {
            byte[] bpdf = null;
            // Impostazioni di connessione al DB
            oSqlConn = dbconn;

            // Carica il report Layout ed i relativi linguaggi SQL
            string sqlstr = "SELECT * FROM PELBEVO_TmpBcode WHERE TICKS=@ticks";
            // Same column list as ShowLabelsFromTMP, so layouts built for the show path can be
            // exported here unchanged.
            sqlstr = "SELECT CHIAVE, BARCODE, QTABCODE, ITEMCODE, ITEMNAME,BRAND, \r\n" +
            "            ITMSGRPCOD, ITEMSGROUP, TIPOLOGIA, DOCENTRY, DOCNUM, CARDCODE, CARDNAME, \r\n" +
            "            DATAORD, SERBAR, IDTAG, INDTAG, CODNUM, DESCNUM, REFERENZA, REF_FORN, \r\n" +
            "            COLORE, COL_FORN, VARIANTE, DESCR, MISURA_ITA, \r\n" +
            "            MISURAOPE, MISURA2, MISURA3, CODNAZ_ITA, CODNAZ2, CODNAZ3, SalUnitMsr, \r\n" +
            "            PREZZO, PREZZOINT, PREZZODEC, PREZZO2, PREZZO2INT, PREZZO2DEC, \r\n" +
            "            PREZZOSVE, PREZZOSVEINT, PREZZOSVEDEC, \r\n" +
            "            SCOSVE, SCOSVEDESC, TICKS, CARA01, CARA02, \r\n" +
            "            CARA03, CARA04, CARA05, CARA06, CARA07, CARA08, CARA09, CARA10, CARA11, CARA12, \r\n" +
            "            CARA13, CARA14, CARA15, CARA16, \r\n" +
            "            REPARTO, CAMPACQU, RICERCA, TOTLABELS, CAMPA_NAME,CAMPA_DESC,CAMPA_ANNO,\r\n" +
            "            CAMPA_DAL,CAMPA_AL, CAMPA_PERIODO, MISURA_INT,\r\n" +
            "            (SELECT TOP (1) NomeFile FROM PELBEVO_ATTACHMENT AS A WHERE (Chiave = PELBEVO_TmpBcode.REFERENZA) AND (Categoria = @tipofoto) ORDER BY Id) AS NomeFile, \r\n" +
            "            (SELECT TOP (1) BlobFile FROM PELBEVO_ATTACHMENT AS A WHERE (Chiave = PELBEVO_TmpBcode.REFERENZA) AND (Categoria =  @tipofoto) ORDER BY Id) AS BlobFile, \r\n" +
            "            CASE PELBEVO_TmpBcode.CARA01 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA01 AS A WHERE (Code = PELBEVO_TmpBcode.CARA01)), '') END AS CARA01_DSC, " +
            "            CASE PELBEVO_TmpBcode.CARA02 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA02 AS A WHERE (Code = PELBEVO_TmpBcode.CARA02)), '') END AS CARA02_DSC," +
            "            CASE PELBEVO_TmpBcode.CARA03 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA03 AS A WHERE (Code = PELBEVO_TmpBcode.CARA03)), '') END AS CARA03_DSC, " +
            "            CASE PELBEVO_TmpBcode.CARA04 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA04 AS A WHERE (Code = PELBEVO_TmpBcode.CARA04)), '') END AS CARA04_DSC," +
            "            CASE PELBEVO_TmpBcode.CARA05 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA05 AS A WHERE (Code = PELBEVO_TmpBcode.CARA05)), '') END AS CARA05_DSC, " +
            "            CASE PELBEVO_TmpBcode.CARA06 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA06 AS A WHERE (Code = PELBEVO_TmpBcode.CARA06)), '') END AS CARA06_DSC," +
            "            CASE PELBEVO_TmpBcode.CARA07 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA07 AS A WHERE (Code = PELBEVO_TmpBcode.CARA07)), '') END AS CARA07_DSC, " +
            "            CASE PELBEVO_TmpBcode.CARA08 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA08 AS A WHERE (Code = PELBEVO_TmpBcode.CARA08)), '') END AS CARA08_DSC,\r\n" +
            "            CASE PELBEVO_TmpBcode.CARA09 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA09 AS A WHERE (Code = PELBEVO_TmpBcode.CARA09)), '') END AS CARA09_DSC, " +
            "            CASE PELBEVO_TmpBcode.CARA10 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA10 AS A WHERE (Code = PELBEVO_TmpBcode.CARA10)), '') END AS CARA10_DSC,\r\n" +
            "            CASE PELBEVO_TmpBcode.CARA11 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA11 AS A WHERE (Code = PELBEVO_TmpBcode.CARA11)), '') END AS CARA11_DSC, " +
            "            CASE PELBEVO_TmpBcode.CARA12 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA12 AS A WHERE (Code = PELBEVO_TmpBcode.CARA12)), '') END AS CARA12_DSC,\r\n" +
            "            CASE PELBEVO_TmpBcode.CARA13 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA13 AS A WHERE (Code = PELBEVO_TmpBcode.CARA13)), '') END AS CARA13_DSC, " +
            "            CASE PELBEVO_TmpBcode.CARA14 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA14 AS A WHERE (Code = PELBEVO_TmpBcode.CARA14)), '') END AS CARA14_DSC,\r\n" +
            "            CASE PELBEVO_TmpBcode.CARA15 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA15 AS A WHERE (Code = PELBEVO_TmpBcode.CARA15)), '') END AS CARA15_DSC, " +
            "            CASE PELBEVO_TmpBcode.CARA16 WHEN 'EMPTY' THEN 'EMPTY' ELSE ISNULL((SELECT TOP (1) Name FROM PELBEVO_CARA16 AS A WHERE (Code = PELBEVO_TmpBcode.CARA16)), '') END AS CARA16_DSC,\r\n" +
            "            CUSTOM01, CUSTOM02, CUSTOM03, CUSTOM04, CUSTOM05, CUSTOM06, CUSTOM07, CUSTOM08, CUSTOM09, CUSTOM10, SCOSOTTCOSVEDESC\r\n" +
            "            FROM PELBEVO_TmpBcode \r\n" +
            "            WHERE \r\n" +
            "            (TICKS = @ticks) ORDER BY CHIAVE";

            DataTable DS1BarCode1 = new DataTable("PELBEVO_TmpBcode");
            using (SqlConnection mdbconn = dbconn)
            {
                using (SqlCommand cmd = mdbconn.CreateCommand())
                {
                    cmd.CommandText = sqlstr;
                    // Gives the query 120 seconds, above the SqlCommand default of 30; this is the
                    // only method that changes the timeout.
                    cmd.CommandTimeout = 120;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.SelectCommand.Parameters.AddWithValue("@ticks", ticks);
                    da.SelectCommand.Parameters.AddWithValue("@tipofoto", tipofoto);
                    da.Fill(DS1BarCode1);

                    if (DS1BarCode1.Rows.Count > 0)
                    {
                        XtraReport r = LoadRepLayout(formato, DS1BarCode1, "#LB#");
                        if (r.Parameters.Count > 0 && r.Parameters[0].Name == "showprice")
                        {
                            r.Parameters["showprice"].Value = showprice;
                        }


                        // The report is exported into memory, not to a file on disk.
                        MemoryStream pdfOptions = new MemoryStream();
                            r.ExportToPdf(pdfOptions);
                        

                        // Rewinds the stream so that FileToByte, which reads from the current
                        // position, starts at byte 0.
                        pdfOptions.Position = 0;
                        bpdf = FileToByte(pdfOptions);
                    }
                }
                // Returning inside the using block still disposes the caller's connection.
                return bpdf;
            }
        }

        /// <summary>
        /// Copies a stream into an array sized to its full Length using a single Read, then closes
        /// the stream. The caller must position it at 0 first and cannot use it afterwards; for a
        /// MemoryStream at position 0, that one Read fills the whole array.
        /// </summary>
        private byte[] FileToByte(Stream fi)
        {
            byte[] bReturn = new byte[fi.Length];
            fi.Read(bReturn, 0, bReturn.Length);
            fi.Close();
            return bReturn;
        }

    }
}
