/*
 * Stages one label print job in the table PELBEVO_TmpBcode, stamping every row it writes with one
 * shared ticks value. A single parameterized INSERT is built and its parameters are declared once.
 * Each row is then written by assigning parameter values and running that same command again. Rows
 * go in a fixed order: an optional header row, blank filler rows for label positions to skip, then
 * each item row repeated once per copy, then an optional footer row. The class flags _showhead and
 * _showfoot decide whether the header and footer are written, and SetCampiCustom is run on the job
 * after the header and filler rows and before the item rows are read.
 */
#region Using Directives

using System;
using BelvaTro.Common.Business;
using System.Data.Common;
using System.Data;
using BelvaTro.Common;
using BelvaTro.BusinessObjects;

#endregion

namespace BelvaTro.BusinessLayer
{
    #region EtichetteBL

    public partial class EtichetteBL : BaseBL
    {
        /// <summary>
        /// Writes one batch of label rows into PELBEVO_TmpBcode and returns the ticks value that tags
        /// every row of the batch. Callers use that value to find the batch again. When Righe is
        /// empty, nothing is written at all, not even the header or footer, and 0 is returned. A
        /// ticks argument of -1 asks for a new key. Any other value is used as given, so several
        /// calls that pass the same value add their rows to one batch.
        /// </summary>
        public virtual long SetBCodeTempTable(StampaEticehtte oPrintLabels, long myticks)
        {
            // oPrintLabels and its Righe list are used here without a null check, so a null for
            // either throws NullReferenceException before any connection is opened or any row is
            // written.
            if (oPrintLabels.Righe.Count > 0)
            {
                // The query text is fixed and holds no caller data; every value reaches the
                // database through a parameter, so label text with quotes or other SQL characters
                // is stored as plain data.
                string sTempBarcodeQuery = "";
                // The column list and the VALUES list pair by position. To add a column, put its
                // placeholder at the same position in VALUES and declare a parameter of that name
                // below. Some placeholders do not share their column's name: @docdate fills
                // DATAORD, @misura fills MISURA_ITA, @unitmsr fills SalUnitMsr, @codnaz fills
                // CODNAZ_ITA and @price fills PREZZO.
                sTempBarcodeQuery += "INSERT INTO PELBEVO_TmpBcode  (\r\n" +
                             "                             BARCODE, ITEMCODE, ITEMNAME,BRAND, ITMSGRPCOD, ITEMSGROUP, \r\n" +
                             "                             DOCENTRY,DOCNUM, CARDCODE, CARDNAME, CARDADDRESS, DATAORD,\r\n" +
                             "                             SERBAR, IDTAG, INDTAG, Quantity, QTABCODE, CODNUM, \r\n" +
                             "                             REFERENZA, REF_FORN, RICERCA, COLORE, COL_FORN, \r\n" +
                             "                             VARIANTE, CARA01, CARA02, CARA03, CARA04, CARA05, CARA06, \r\n" +
                             "                             CARA07, CARA08, CARA09, CARA10, CARA11, CARA12, CARA13, CARA14, \r\n" +
                             "                             CARA15, CARA16, CAMPACQU, MISURA_ITA, MISURAOPE, \r\n" +
                             "                             MISURA2, MISURA3, SalUnitMsr, CODNAZ_ITA, CODNAZ2,CODNAZ3, DESCR, \r\n" +
                             "                             PREZZO, PREZZOINT, PREZZODEC, PREZZO2, PREZZO2INT, PREZZO2DEC,\r\n" +
                             "                             PREZZOSVE, PREZZOSVEINT, PREZZOSVEDEC, SCOSVE, SCOSVEDESC, CODTAGOPE, \r\n" +
                             "                             TOTLABELS, TICKS,\r\n" +
                            "                            CAMPA_NAME,CAMPA_DESC,CAMPA_ANNO,CAMPA_PERIODO,CAMPA_DAL,CAMPA_AL,\r\n" +
                            "                            MISURA_INT, CUSTOM01, CUSTOM02, CUSTOM03, CUSTOM04, CUSTOM05, CUSTOM06, \r\n" +
                            "                            CUSTOM07, CUSTOM08, CUSTOM09, CUSTOM10, SCOSOTTCOSVEDESC) \r\n" +
                             "                             VALUES \r\n" +
                             "                             (@barcode, @itemcode, @itemname, @brand, @itmsgrpcod, \r\n" +
                @"                @itemsgroup , @docentry, @docnum,  @cardcode, @cardname, @cardaddress, 
                             @docdate, @serbar, @idtag, @indtag, @quantity, 
                             @qtabcode, @codnum, @referenza, @ref_forn, @ricerca, 
                             @colore, @col_forn, @variante, @cara01, @cara02, 
                             @cara03, @cara04, @cara05, @cara06, @cara07, @cara08, 
                             @cara09, @cara10, @cara11, @cara12, @cara13, @cara14, 
                             @cara15, @cara16, 
                             @campacqu, @misura, @misuraope, @misura2, @misura3,
                             @unitmsr, @codnaz, @codnaz2, @codnaz3,@descr,
                             @price, @priceint, @pricedec, @price2, @price2int, @price2dec, 
                             @pricesve, @pricesveint, @pricesvedec, @scosve,
                             @scosvedesc, @codtagope, @totlabels, @ticks,
                             @campa_name,@campa_desc,@campa_anno,@campa_periodo,@campa_dal,
                             @campa_al,@misura_int, @custom01, @custom02, @custom03, @custom04, 
                             @custom05, @custom06, @custom07, @custom08, @custom09, @custom10, @SCOSOTTCOSVEDESC) ";

                // Declared but not read or written again in this method.
                long iExRow = 0;

                // Only the exact value -1 triggers a new key. Zero, other negatives and positive
                // values are all written as given and returned unchanged.
                if (myticks == -1)
                {
                    // DateTime.Now.Ticks counts 100-nanosecond intervals in local time and is a
                    // large positive number. So a generated key cannot equal the -1 request value
                    // or the 0 that is returned for an empty job.
                    myticks = DateTime.Now.Ticks;
                }

                // The connection lives only for this call. The using block disposes it when the
                // method returns and also when an insert throws, so a failed batch does not leave
                // a connection open.
                using (DbConnection cn = database.CreateConnection()) 
                {
                    // The connection must be open before the first ExecuteNonQuery. Every insert
                    // below reuses this one connection instead of opening a new one for each row.
                    cn.Open();

                    // One command object serves every row of the batch. Only the parameter values
                    // change between executions, never the SQL text or the parameter set.
                    using (DbCommand cmd = cn.CreateCommand())
                     {

                        // The whole batch reuses this single statement, so it is built once and
                        // not rebuilt for each row.
                        cmd.CommandText = sTempBarcodeQuery;

                        //DEFINIZIONE PARAMETRI
                        //*********************************************************

                        database.AddInParameter(cmd, "barcode", DbType.String);
                        // Parameters are declared without values, except ticks. A parameter value
                        // set before one ExecuteNonQuery stays on the command for the next
                        // execution unless it is overwritten. So each row block below writes
                        // whatever the earlier blocks left in any parameter it does not set
                        // itself.
                        database.AddInParameter(cmd, "itemcode", DbType.String);
                        database.AddInParameter(cmd, "itemname", DbType.String);
                        database.AddInParameter(cmd, "brand", DbType.String);
                        database.AddInParameter(cmd, "itmsgrpcod", DbType.String);
                        database.AddInParameter(cmd, "itemsgroup", DbType.String);
                        // The document keys are typed Int32. Header, footer and item rows copy
                        // them from the job, while filler rows set them to null.
                        database.AddInParameter(cmd, "docentry", DbType.Int32);
                        database.AddInParameter(cmd, "docnum", DbType.Int32);
                        database.AddInParameter(cmd, "cardcode", DbType.String);
                        database.AddInParameter(cmd, "cardname", DbType.String);
                        database.AddInParameter(cmd, "cardaddress", DbType.String);
                        // Bound to the DATAORD column, not a column named after the parameter. It
                        // carries the job's DocDate on header, footer and item rows.
                        database.AddInParameter(cmd, "docdate", DbType.DateTime);
                        // Filled from the job's Serie on header, footer and item rows, and set to
                        // null on filler rows.
                        database.AddInParameter(cmd, "serbar", DbType.Int32);
                        database.AddInParameter(cmd, "idtag", DbType.Int32);
                        database.AddInParameter(cmd, "indtag", DbType.Int32);
                        // qtabcode and quantity are separate columns. quantity is the row's own
                        // value. It also sets how many copies of that row are inserted, while
                        // qtabcode is stored as given.
                        database.AddInParameter(cmd, "qtabcode", DbType.Int32);
                        database.AddInParameter(cmd, "quantity", DbType.Int32);
                        database.AddInParameter(cmd, "codnum", DbType.String);
                        database.AddInParameter(cmd, "referenza", DbType.String);
                        database.AddInParameter(cmd, "ref_forn", DbType.String);
                        database.AddInParameter(cmd, "ricerca", DbType.String);
                        database.AddInParameter(cmd, "colore", DbType.String);
                        database.AddInParameter(cmd, "col_forn", DbType.String);
                        database.AddInParameter(cmd, "variante", DbType.String);
                        database.AddInParameter(cmd, "cara01", DbType.String);
                        database.AddInParameter(cmd, "cara02", DbType.String);
                        database.AddInParameter(cmd, "cara03", DbType.String);
                        database.AddInParameter(cmd, "cara04", DbType.String);
                        database.AddInParameter(cmd, "cara05", DbType.String);
                        database.AddInParameter(cmd, "cara06", DbType.String);
                        database.AddInParameter(cmd, "cara07", DbType.String);
                        database.AddInParameter(cmd, "cara08", DbType.String);
                        database.AddInParameter(cmd, "cara09", DbType.String);
                        database.AddInParameter(cmd, "cara10", DbType.String);
                        database.AddInParameter(cmd, "cara11", DbType.String);
                        database.AddInParameter(cmd, "cara12", DbType.String);
                        database.AddInParameter(cmd, "cara13", DbType.String);
                        database.AddInParameter(cmd, "cara14", DbType.String);
                        database.AddInParameter(cmd, "cara15", DbType.String);
                        database.AddInParameter(cmd, "cara16", DbType.String);
                        database.AddInParameter(cmd, "campacqu", DbType.String);
                        // The size and national code columns are named differently from their
                        // parameters: misura goes to MISURA_ITA and codnaz to CODNAZ_ITA. The item
                        // rows fill the codnaz parameters from the row's descmisura fields.
                        database.AddInParameter(cmd, "misura", DbType.String);
                        database.AddInParameter(cmd, "misuraope", DbType.String);
                        database.AddInParameter(cmd, "misura2", DbType.String);
                        database.AddInParameter(cmd, "misura3", DbType.String);
                        database.AddInParameter(cmd, "unitmsr", DbType.String);
                        database.AddInParameter(cmd, "codnaz", DbType.String);
                        database.AddInParameter(cmd, "codnaz2", DbType.String);
                        database.AddInParameter(cmd, "codnaz3", DbType.String);
                        database.AddInParameter(cmd, "descr", DbType.String);
                        // Each price goes in three times: the full decimal value, plus an Int32
                        // whole part and an Int32 two-digit fraction. The item loop computes those
                        // two parts, and the other row kinds set all three to zero.
                        database.AddInParameter(cmd, "price", DbType.Decimal);
                        database.AddInParameter(cmd, "priceint", DbType.Int32);
                        database.AddInParameter(cmd, "pricedec", DbType.Int32);
                        database.AddInParameter(cmd, "price2", DbType.Decimal);
                        database.AddInParameter(cmd, "price2int", DbType.Int32);
                        database.AddInParameter(cmd, "price2dec", DbType.Int32);
                        // The pricesve group holds the row's sveprice. scosve is a separate
                        // decimal column that receives the row's svesco.
                        database.AddInParameter(cmd, "pricesve", DbType.Decimal);
                        database.AddInParameter(cmd, "pricesveint", DbType.Int32);
                        database.AddInParameter(cmd, "pricesvedec", DbType.Int32);
                        database.AddInParameter(cmd, "scosve", DbType.Decimal);
                        database.AddInParameter(cmd, "scosvedesc", DbType.String);
                        database.AddInParameter(cmd, "totlabels", DbType.Int32);
                        
                        // ticks gets its value once, here, and is never reassigned. So header,
                        // filler, item and footer rows all carry the same key, and that key is the
                        // value this method returns.
                        database.AddInParameter(cmd, "ticks", DbType.Int64, myticks);

                        database.AddInParameter(cmd, "campa_name", DbType.String);
                        database.AddInParameter(cmd, "campa_desc", DbType.String);
                        // The campaign year is declared as a 16-bit integer, so it holds values
                        // from -32768 to 32767.
                        database.AddInParameter(cmd, "campa_anno", DbType.Int16);
                        database.AddInParameter(cmd, "campa_periodo", DbType.String);
                        // The campaign start and end dates are declared as DateTime but may be
                        // written as database nulls. The item loop sends DBNull when a date was
                        // left at its default.
                        database.AddInParameter(cmd, "campa_dal", DbType.DateTime);
                        database.AddInParameter(cmd, "campa_al", DbType.DateTime);

                        database.AddInParameter(cmd, "misura_int", DbType.String);

                        database.AddInParameter(cmd, "custom01", DbType.String);
                        database.AddInParameter(cmd, "custom02", DbType.String);
                        database.AddInParameter(cmd, "custom03", DbType.String);
                        database.AddInParameter(cmd, "custom04", DbType.String);
                        database.AddInParameter(cmd, "custom05", DbType.String);
                        database.AddInParameter(cmd, "custom06", DbType.String);
                        database.AddInParameter(cmd, "custom07", DbType.String);
                        database.AddInParameter(cmd, "custom08", DbType.String);
                        database.AddInParameter(cmd, "custom09", DbType.String);
                        database.AddInParameter(cmd, "custom10", DbType.String);

                        // Declared near the end, but CODTAGOPE sits before TOTLABELS in the column
                        // list. The @codtagope placeholder in VALUES is at the matching position.
                        database.AddInParameter(cmd, "codtagope", DbType.String);

                        // The only parameter whose name is written in capitals. It must match the
                        // @SCOSOTTCOSVEDESC placeholder in the query exactly.
                        database.AddInParameter(cmd, "SCOSOTTCOSVEDESC", DbType.String);

                        //*********************************************************

                        //AGGIUNGO UNA RIGA DI HEADER!!
                        //INDICATORE DI INIZIO LAVORO NELLA BASE DATI
                        //@BARCODE SARA' SEMPRE E COMUNQUE VUOTO
                        if (_showhead)
                        {
                            // An empty barcode marks the header and footer apart from filler rows,
                            // which use "EMPTY", and from item rows, which carry the row's real
                            // barcode.
                            database.SetParameterValue(cmd, "barcode", "");
                            database.SetParameterValue(cmd, "itemcode", "");
                            database.SetParameterValue(cmd, "itemname", "");
                            database.SetParameterValue(cmd, "brand", "");
                            database.SetParameterValue(cmd, "itmsgrpcod", "");
                            database.SetParameterValue(cmd, "itemsgroup", "");
                            // The header carries the job's document keys, customer, date and
                            // series, so the batch can be tied to its source document even though
                            // it prints no item.
                            database.SetParameterValue(cmd, "docentry", oPrintLabels.DocEntry);
                            database.SetParameterValue(cmd, "docnum", oPrintLabels.DocNum);
                            database.SetParameterValue(cmd, "cardcode", oPrintLabels.CardCode);
                            // The header takes the customer name from the job itself. Item rows
                            // take it from each row's own CardName.
                            database.SetParameterValue(cmd, "cardname", oPrintLabels.CardName);
                            database.SetParameterValue(cmd, "cardaddress", "");
                            database.SetParameterValue(cmd, "docdate", oPrintLabels.DocDate);
                            database.SetParameterValue(cmd, "serbar", oPrintLabels.Serie);
                            // All numeric item fields are zeroed, so the header adds no label
                            // quantity and no price to the batch.
                            database.SetParameterValue(cmd, "idtag", 0);
                            database.SetParameterValue(cmd, "indtag", 0);
                            database.SetParameterValue(cmd, "qtabcode", 0);
                            database.SetParameterValue(cmd, "quantity", 0);
                            database.SetParameterValue(cmd, "codnum", "");
                            database.SetParameterValue(cmd, "referenza", "");
                            database.SetParameterValue(cmd, "ref_forn", "");
                            database.SetParameterValue(cmd, "ricerca", "");
                            database.SetParameterValue(cmd, "colore", "");
                            database.SetParameterValue(cmd, "col_forn", "");
                            database.SetParameterValue(cmd, "variante", "");
                            database.SetParameterValue(cmd, "cara01", "");
                            database.SetParameterValue(cmd, "cara02", "");
                            database.SetParameterValue(cmd, "cara03", "");
                            database.SetParameterValue(cmd, "cara04", "");
                            database.SetParameterValue(cmd, "cara05", "");
                            database.SetParameterValue(cmd, "cara06", "");
                            database.SetParameterValue(cmd, "cara07", "");
                            database.SetParameterValue(cmd, "cara08", "");
                            database.SetParameterValue(cmd, "cara09", "");
                            database.SetParameterValue(cmd, "cara10", "");
                            database.SetParameterValue(cmd, "cara11", "");
                            database.SetParameterValue(cmd, "cara12", "");
                            database.SetParameterValue(cmd, "cara13", "");
                            database.SetParameterValue(cmd, "cara14", "");
                            database.SetParameterValue(cmd, "cara15", "");
                            database.SetParameterValue(cmd, "cara16", "");
                            database.SetParameterValue(cmd, "campacqu", "");
                            database.SetParameterValue(cmd, "misura", "");
                            database.SetParameterValue(cmd, "misuraope", "");
                            database.SetParameterValue(cmd, "misura2", "");
                            database.SetParameterValue(cmd, "misura3", "");
                            database.SetParameterValue(cmd, "unitmsr", "");
                            database.SetParameterValue(cmd, "codnaz", "");
                            database.SetParameterValue(cmd, "codnaz2", "");
                            database.SetParameterValue(cmd, "codnaz3", "");
                            // The text HEADER in the description column is what tells this row
                            // apart from the footer, since both have an empty barcode.
                            database.SetParameterValue(cmd, "descr", "HEADER");
                            database.SetParameterValue(cmd, "price", 0);
                            database.SetParameterValue(cmd, "priceint", 0);
                            database.SetParameterValue(cmd, "pricedec", 0);
                            database.SetParameterValue(cmd, "price2", 0);
                            database.SetParameterValue(cmd, "price2int", 0);
                            database.SetParameterValue(cmd, "price2dec", 0);
                            database.SetParameterValue(cmd, "pricesve", 0);
                            database.SetParameterValue(cmd, "pricesveint", 0);
                            database.SetParameterValue(cmd, "pricesvedec", 0);
                            database.SetParameterValue(cmd, "scosve", 0);
                            database.SetParameterValue(cmd, "scosvedesc", "");
                            // The header records the job's total label count, NumEtichette. The
                            // footer repeats the same value.
                            database.SetParameterValue(cmd, "totlabels", oPrintLabels.NumEtichette);
                            database.SetParameterValue(cmd, "campa_name", "");
                            database.SetParameterValue(cmd, "campa_desc", "");
                            // Campaign year is 0 and the campaign dates are set to null, because
                            // the header belongs to no campaign.
                            database.SetParameterValue(cmd, "campa_anno", 0);
                            database.SetParameterValue(cmd, "campa_periodo", "");
                            database.SetParameterValue(cmd, "campa_dal", null);
                            database.SetParameterValue(cmd, "campa_al", null);
                            database.SetParameterValue(cmd, "misura_int", "");
                            database.SetParameterValue(cmd, "custom01", "");
                            database.SetParameterValue(cmd, "custom02", "");
                            database.SetParameterValue(cmd, "custom03", "");
                            database.SetParameterValue(cmd, "custom04", "");
                            database.SetParameterValue(cmd, "custom05", "");
                            database.SetParameterValue(cmd, "custom06", "");
                            database.SetParameterValue(cmd, "custom07", "");
                            database.SetParameterValue(cmd, "custom08", "");
                            database.SetParameterValue(cmd, "custom09", "");
                            database.SetParameterValue(cmd, "custom10", "");
                            database.SetParameterValue(cmd, "codtagope", "");
                            database.SetParameterValue(cmd, "SCOSOTTCOSVEDESC", "");
                            // Runs once, before any filler or item row, so the header is the first
                            // row written for this ticks value.
                            cmd.ExecuteNonQuery();
                        }

                        //AGGIUNGO RIGHE FITTIZIE DA STAMPARE PRIMA DELLA LABEL ASPETTATA
                        //DEFINIZIONE DELLA STESSA POSIZIONE DI STAMPA IN AVANZO
                        //LE RIGHE SARANNO TUTTE CON @BARCODE = 'EMPTY'
                        if (oPrintLabels.StampaEtichetteDa > 1)
                        {
                            // Writes StampaEtichetteDa - 1 filler rows. For example,
                            // StampaEtichetteDa = 4 runs i = 1, 2, 3 and writes three filler rows
                            // ahead of the first item row. A value of 1 or less skips the block.
                            for (int i = 1; i <= (oPrintLabels.StampaEtichetteDa - 1); i++)
                            {
                                // Filler rows put "EMPTY" in barcode and in most text fields, so
                                // they can be told apart from real items and from the header and
                                // footer.
                                database.SetParameterValue(cmd, "barcode", "EMPTY");
                                database.SetParameterValue(cmd, "itemcode", "EMPTY");
                                database.SetParameterValue(cmd, "itemname", "EMPTY");
                                database.SetParameterValue(cmd, "brand", "EMPTY");
                                database.SetParameterValue(cmd, "itmsgrpcod", "EMPTY");
                                database.SetParameterValue(cmd, "itemsgroup", "EMPTY");
                                // Document keys, date and series are set to null on filler rows,
                                // so these rows carry no link to the source document.
                                database.SetParameterValue(cmd, "docentry", null);
                                database.SetParameterValue(cmd, "docnum", null);
                                database.SetParameterValue(cmd, "cardcode", "EMPTY");
                                database.SetParameterValue(cmd, "cardname", "EMPTY");
                                database.SetParameterValue(cmd, "cardaddress", "EMPTY");
                                database.SetParameterValue(cmd, "docdate", null);
                                database.SetParameterValue(cmd, "serbar", null);
                                // Tag ids, quantities and every price part are zero, so filler
                                // rows add no labels or amounts.
                                database.SetParameterValue(cmd, "idtag", 0);
                                database.SetParameterValue(cmd, "indtag", 0);
                                database.SetParameterValue(cmd, "qtabcode", 0);
                                database.SetParameterValue(cmd, "quantity", 0);
                                // A few text fields get an empty string rather than "EMPTY":
                                // codnum, ricerca, campacqu and the codnaz fields.
                                database.SetParameterValue(cmd, "codnum", "");
                                database.SetParameterValue(cmd, "referenza", "EMPTY");
                                database.SetParameterValue(cmd, "ref_forn", "EMPTY");
                                database.SetParameterValue(cmd, "ricerca", "");
                                database.SetParameterValue(cmd, "colore", "EMPTY");
                                database.SetParameterValue(cmd, "col_forn", "EMPTY");
                                database.SetParameterValue(cmd, "variante", "EMPTY");
                                database.SetParameterValue(cmd, "cara01", "EMPTY");
                                database.SetParameterValue(cmd, "cara02", "EMPTY");
                                database.SetParameterValue(cmd, "cara03", "EMPTY");
                                database.SetParameterValue(cmd, "cara04", "EMPTY");
                                database.SetParameterValue(cmd, "cara05", "EMPTY");
                                database.SetParameterValue(cmd, "cara06", "EMPTY");
                                database.SetParameterValue(cmd, "cara07", "EMPTY");
                                database.SetParameterValue(cmd, "cara08", "EMPTY");
                                database.SetParameterValue(cmd, "cara09", "EMPTY");
                                database.SetParameterValue(cmd, "cara10", "EMPTY");
                                database.SetParameterValue(cmd, "cara11", "EMPTY");
                                database.SetParameterValue(cmd, "cara12", "EMPTY");
                                database.SetParameterValue(cmd, "cara13", "EMPTY");
                                database.SetParameterValue(cmd, "cara14", "EMPTY");
                                database.SetParameterValue(cmd, "cara15", "EMPTY");
                                database.SetParameterValue(cmd, "cara16", "EMPTY");
                                database.SetParameterValue(cmd, "campacqu", "");
                                database.SetParameterValue(cmd, "misura", "EMPTY");
                                database.SetParameterValue(cmd, "misuraope", "EMPTY");
                                database.SetParameterValue(cmd, "misura2", "EMPTY");
                                database.SetParameterValue(cmd, "misura3", "EMPTY");
                                database.SetParameterValue(cmd, "unitmsr", "EMPTY");
                                database.SetParameterValue(cmd, "codnaz", "");
                                database.SetParameterValue(cmd, "codnaz2", "");
                                database.SetParameterValue(cmd, "codnaz3", "");
                                database.SetParameterValue(cmd, "descr", "EMPTY");
                                database.SetParameterValue(cmd, "price", 0);
                                database.SetParameterValue(cmd, "priceint", 0);
                                database.SetParameterValue(cmd, "pricedec", 0);
                                database.SetParameterValue(cmd, "price2", 0);
                                database.SetParameterValue(cmd, "price2int", 0);
                                database.SetParameterValue(cmd, "price2dec", 0);
                                database.SetParameterValue(cmd, "pricesve", 0);
                                database.SetParameterValue(cmd, "pricesveint", 0);
                                database.SetParameterValue(cmd, "pricesvedec", 0);
                                database.SetParameterValue(cmd, "scosve", 0);
                                database.SetParameterValue(cmd, "scosvedesc", "");
                                // totlabels is 0 here, unlike the header and footer, which carry
                                // the job's NumEtichette.
                                database.SetParameterValue(cmd, "totlabels", 0);
                                database.SetParameterValue(cmd, "campa_name", "");
                                database.SetParameterValue(cmd, "campa_desc", "");
                                database.SetParameterValue(cmd, "campa_anno", 0);
                                database.SetParameterValue(cmd, "campa_periodo", "");
                                database.SetParameterValue(cmd, "campa_dal", null);
                                database.SetParameterValue(cmd, "campa_al", null);
                                database.SetParameterValue(cmd, "misura_int", "");

                                // The custom fields get "EMPTY" like the other filler text fields.
                                database.SetParameterValue(cmd, "custom01", "EMPTY");
                                database.SetParameterValue(cmd, "custom02", "EMPTY");
                                database.SetParameterValue(cmd, "custom03", "EMPTY");
                                database.SetParameterValue(cmd, "custom04", "EMPTY");
                                database.SetParameterValue(cmd, "custom05", "EMPTY");
                                database.SetParameterValue(cmd, "custom06", "EMPTY");
                                database.SetParameterValue(cmd, "custom07", "EMPTY");
                                database.SetParameterValue(cmd, "custom08", "EMPTY");
                                database.SetParameterValue(cmd, "custom09", "EMPTY");
                                database.SetParameterValue(cmd, "custom10", "EMPTY");

                                database.SetParameterValue(cmd, "codtagope", "");
                                database.SetParameterValue(cmd, "SCOSOTTCOSVEDESC", "");

                                // Each pass inserts one filler row with the same parameter values,
                                // so the filler rows of a batch are identical.
                                cmd.ExecuteNonQuery();
                            }
                        }

                        // These locals hold the split price parts and are recomputed for each item
                        // row. SetCampiCustom runs after the header and filler rows are written
                        // and before the first item row is read. So anything it changes in the job
                        // reaches the item inserts but not the rows already written.
                        decimal myprice;
                        decimal myprice2;
                        decimal myscosve;
                        int pricei;
                        int priced;
                        int price2i;
                        int price2d;
                        int scosvei;
                        int scosved;

                        //*********************************************************

                        //AGGIORNO I CAMPI CUSTOM 
                        SetCampiCustom(oPrintLabels);

                        //SCORRO LE RIGHE DA STAMPARE
                        for (int i = 0; i < (oPrintLabels.Righe.Count); i++)
                        {

                            //#####################################################
                            //##### CALCOLO POSIZIONE PREZZI PER I FONT SPECIALI ###
                            //#####################################################
                            myprice = oPrintLabels.Righe[i].price;
                            // price2 gets the same split as price below.
                            myprice2 = oPrintLabels.Righe[i].price2;
                            // The third price split uses the row's sveprice, even though the
                            // locals that hold it are named scosve.
                            myscosve = oPrintLabels.Righe[i].sveprice;

                            // Math.Truncate cuts toward zero, and the difference times 100 is
                            // truncated again, so the fraction is cut and not rounded. For 12.349
                            // the whole part is 12 and the fraction is 34. For -3.75 the parts are
                            // -3 and -75. Casting a decimal outside the Int32 range throws
                            // OverflowException.
                            pricei = (int)Math.Truncate(myprice);
                            // The fraction keeps only two digits. For 5.05 the fraction is
                            // truncate(0.05 * 100) = 5, so any zero padding is left to the reader
                            // of the two values.
                            priced = (int)Math.Truncate((myprice - pricei) * 100);

                            // Same split for the second price. For 7.99 this gives 7 and 99.
                            price2i = (int)Math.Truncate(myprice2);
                            price2d = (int)Math.Truncate((myprice2 - price2i) * 100);

                            // The whole part of sveprice, later bound to pricesveint.
                            scosvei = (int)Math.Truncate(myscosve);
                            // The two-digit fraction of sveprice, later bound to pricesvedec.
                            scosved = (int)Math.Truncate((myscosve - scosvei) * 100);
                            //#####################################################


                            database.SetParameterValue(cmd, "barcode", oPrintLabels.Righe[i].barcode);
                            // From here every parameter is set from either the current row or the
                            // job-level fields. Header and filler values for these fields are
                            // overwritten before the row is inserted.
                            database.SetParameterValue(cmd, "itemcode", oPrintLabels.Righe[i].ItemCode);
                            database.SetParameterValue(cmd, "itemname", oPrintLabels.Righe[i].ItemName);
                            database.SetParameterValue(cmd, "brand", oPrintLabels.Righe[i].Brand);
                            database.SetParameterValue(cmd, "itmsgrpcod", oPrintLabels.Righe[i].ItmsGrpCod);
                            database.SetParameterValue(cmd, "itemsgroup", oPrintLabels.Righe[i].ItemsGroup);
                            // Document keys, card code, date and series come from the job, so they
                            // are the same on every item row of the batch.
                            database.SetParameterValue(cmd, "docentry", oPrintLabels.DocEntry);
                            database.SetParameterValue(cmd, "docnum", oPrintLabels.DocNum);
                            database.SetParameterValue(cmd, "cardcode", oPrintLabels.CardCode);
                            // The customer name and address come from the row itself, so rows
                            // within one job can show different values here.
                            database.SetParameterValue(cmd, "cardname", oPrintLabels.Righe[i].CardName);
                            database.SetParameterValue(cmd, "cardaddress", oPrintLabels.Righe[i].CardAddress);
                            database.SetParameterValue(cmd, "docdate", oPrintLabels.DocDate);
                            database.SetParameterValue(cmd, "serbar", oPrintLabels.Serie);
                            // The tag ids are copied from the row as they are. The header, footer
                            // and filler rows put 0 in these columns.
                            database.SetParameterValue(cmd, "idtag", oPrintLabels.Righe[i].IdTag);
                            database.SetParameterValue(cmd, "indtag", oPrintLabels.Righe[i].IndTag);
                            database.SetParameterValue(cmd, "qtabcode", (oPrintLabels.Righe[i].qtabcode));
                            database.SetParameterValue(cmd, "quantity", (oPrintLabels.Righe[i].quantity));
                            // CodNum goes to codnum, and the row's CodRef goes to the referenza
                            // column.
                            database.SetParameterValue(cmd, "codnum", (oPrintLabels.Righe[i].CodNum));
                            database.SetParameterValue(cmd, "referenza", (oPrintLabels.Righe[i].CodRef));
                            database.SetParameterValue(cmd, "ref_forn", (oPrintLabels.Righe[i].Ref_Forn));
                            database.SetParameterValue(cmd, "ricerca", (oPrintLabels.Righe[i].ricerca));
                            database.SetParameterValue(cmd, "colore", (oPrintLabels.Righe[i].colore));
                            database.SetParameterValue(cmd, "col_forn", (oPrintLabels.Righe[i].col_forn));
                            database.SetParameterValue(cmd, "variante", (oPrintLabels.Righe[i].variante));
                            // The row's caratt_01 to caratt_16 fields fill cara01 to cara16 in
                            // order.
                            database.SetParameterValue(cmd, "cara01", (oPrintLabels.Righe[i].caratt_01));
                            database.SetParameterValue(cmd, "cara02", (oPrintLabels.Righe[i].caratt_02));
                            database.SetParameterValue(cmd, "cara03", (oPrintLabels.Righe[i].caratt_03));
                            database.SetParameterValue(cmd, "cara04", (oPrintLabels.Righe[i].caratt_04));
                            database.SetParameterValue(cmd, "cara05", (oPrintLabels.Righe[i].caratt_05));
                            database.SetParameterValue(cmd, "cara06", (oPrintLabels.Righe[i].caratt_06));
                            database.SetParameterValue(cmd, "cara07", (oPrintLabels.Righe[i].caratt_07));
                            database.SetParameterValue(cmd, "cara08", (oPrintLabels.Righe[i].caratt_08));
                            database.SetParameterValue(cmd, "cara09", (oPrintLabels.Righe[i].caratt_09));
                            database.SetParameterValue(cmd, "cara10", (oPrintLabels.Righe[i].caratt_10));
                            database.SetParameterValue(cmd, "cara11", (oPrintLabels.Righe[i].caratt_11));
                            database.SetParameterValue(cmd, "cara12", (oPrintLabels.Righe[i].caratt_12));
                            database.SetParameterValue(cmd, "cara13", (oPrintLabels.Righe[i].caratt_13));
                            database.SetParameterValue(cmd, "cara14", (oPrintLabels.Righe[i].caratt_14));
                            database.SetParameterValue(cmd, "cara15", (oPrintLabels.Righe[i].caratt_15));
                            database.SetParameterValue(cmd, "cara16", (oPrintLabels.Righe[i].caratt_16));
                            database.SetParameterValue(cmd, "campacqu", (oPrintLabels.Righe[i].campacqu));
                            database.SetParameterValue(cmd, "misura", (oPrintLabels.Righe[i].misura));
                            database.SetParameterValue(cmd, "misuraope", (oPrintLabels.Righe[i].misuraope));
                            database.SetParameterValue(cmd, "misura2", (oPrintLabels.Righe[i].misura2));
                            database.SetParameterValue(cmd, "misura3", (oPrintLabels.Righe[i].misura3));
                            // The unit of measure comes from the row's unit_msr field and is
                            // stored in the SalUnitMsr column.
                            database.SetParameterValue(cmd, "unitmsr", (oPrintLabels.Righe[i].unit_msr));
                            // The codnaz parameters take the row's descmisura fields and not
                            // fields named codnaz.
                            database.SetParameterValue(cmd, "codnaz", (oPrintLabels.Righe[i].descmisura));
                            database.SetParameterValue(cmd, "codnaz2", (oPrintLabels.Righe[i].descmisura2));
                            database.SetParameterValue(cmd, "codnaz3", (oPrintLabels.Righe[i].descmisura3));
                            database.SetParameterValue(cmd, "descr", oPrintLabels.Righe[i].Descrizione);
                            // The full price is stored next to the whole and fraction parts
                            // computed above. For 12.349, the stored row holds 12.349, 12 and 34.
                            database.SetParameterValue(cmd, "price", oPrintLabels.Righe[i].price);
                            database.SetParameterValue(cmd, "priceint", pricei);
                            database.SetParameterValue(cmd, "pricedec", priced);
                            database.SetParameterValue(cmd, "price2", oPrintLabels.Righe[i].price2);
                            database.SetParameterValue(cmd, "price2int", price2i);
                            database.SetParameterValue(cmd, "price2dec", price2d);
                            // sveprice goes in full, and its parts from scosvei and scosved go to
                            // pricesveint and pricesvedec.
                            database.SetParameterValue(cmd, "pricesve", oPrintLabels.Righe[i].sveprice);
                            database.SetParameterValue(cmd, "pricesveint", scosvei);
                            database.SetParameterValue(cmd, "pricesvedec", scosved);
                            // scosve takes the row's svesco, which is a different field from the
                            // sveprice behind the pricesve group.
                            database.SetParameterValue(cmd, "scosve", oPrintLabels.Righe[i].svesco);
                            database.SetParameterValue(cmd, "scosvedesc", oPrintLabels.Righe[i].svescodesc);

                            database.SetParameterValue(cmd, "campa_name", oPrintLabels.Righe[i].Campa_Name);
                            database.SetParameterValue(cmd, "campa_desc", oPrintLabels.Righe[i].Campa_Desc);
                            // Campa_Anno goes to a 16-bit parameter, so the row's value must fit
                            // in that range.
                            database.SetParameterValue(cmd, "campa_anno", oPrintLabels.Righe[i].Campa_Anno);
                            database.SetParameterValue(cmd, "campa_periodo", oPrintLabels.Righe[i].Campa_Periodo);
                            // Year 1 means the DateTime was left at its default value, 0001-01-01.
                            // That date is sent as a database null instead of being stored as a
                            // real date.
                            if (oPrintLabels.Righe[i].Campa_Dal.Year == 1)
                            {
                                database.SetParameterValue(cmd, "campa_dal", DBNull.Value);
                            }
                            else
                            {
                                // Any date not in year 1 is stored as given, time part included.
                                database.SetParameterValue(cmd, "campa_dal", oPrintLabels.Righe[i].Campa_Dal);
                            }
                            // The end date follows the same rule: a date left at its default is
                            // stored as a database null.
                            if (oPrintLabels.Righe[i].Campa_Al.Year == 1)
                            {
                                database.SetParameterValue(cmd, "campa_al", DBNull.Value);
                            }
                            else
                            {
                                database.SetParameterValue(cmd, "campa_al", oPrintLabels.Righe[i].Campa_Al);
                            }
                            // Misura_Int fills the misura_int parameter, whose column MISURA_INT
                            // sits after the campaign dates.
                            database.SetParameterValue(cmd, "misura_int", oPrintLabels.Righe[i].Misura_Int);

                            // The row's Custom01 to Custom10 fields fill custom01 to custom10 in
                            // order.
                            database.SetParameterValue(cmd, "custom01", oPrintLabels.Righe[i].Custom01);
                            database.SetParameterValue(cmd, "custom02", oPrintLabels.Righe[i].Custom02);
                            database.SetParameterValue(cmd, "custom03", oPrintLabels.Righe[i].Custom03);
                            database.SetParameterValue(cmd, "custom04", oPrintLabels.Righe[i].Custom04);
                            database.SetParameterValue(cmd, "custom05", oPrintLabels.Righe[i].Custom05);
                            database.SetParameterValue(cmd, "custom06", oPrintLabels.Righe[i].Custom06);
                            database.SetParameterValue(cmd, "custom07", oPrintLabels.Righe[i].Custom07);
                            database.SetParameterValue(cmd, "custom08", oPrintLabels.Righe[i].Custom08);
                            database.SetParameterValue(cmd, "custom09", oPrintLabels.Righe[i].Custom09);
                            database.SetParameterValue(cmd, "custom10", oPrintLabels.Righe[i].Custom10);

                            // The row's CodTagOpe is stored as the item's tag code. The other row
                            // kinds leave this column empty.
                            database.SetParameterValue(cmd, "codtagope", oPrintLabels.Righe[i].CodTagOpe);
                            database.SetParameterValue(cmd, "scosvedesc", oPrintLabels.Righe[i].svescodesc);
                            // svesottcodesc fills the capitalised SCOSOTTCOSVEDESC parameter, the
                            // last column in the list.
                            database.SetParameterValue(cmd, "SCOSOTTCOSVEDESC", oPrintLabels.Righe[i].svesottcodesc);

                            // Each copy's insert result is stored here, but the method never reads
                            // it.
                            int iResInsert = 0;
                            // The row is inserted once per unit of quantity, with identical
                            // parameter values. A quantity of 3 writes three identical rows, and a
                            // quantity of 0 or less writes none for that row. If quantity holds a
                            // fraction, Convert.ToInt32 rounds it to the nearest whole number,
                            // with halves going to the even number.
                            for (int j = 0; j < Convert.ToInt32(oPrintLabels.Righe[i].quantity); j++)
                            {
                                // A failed insert of one copy is passed on to the caller, so no
                                // ticks are returned for an incomplete batch.
                                try
                                {
                                    // Each copy is a separate execution. So rows already inserted
                                    // for this batch, header and filler included, stay in the
                                    // table if a later copy fails.
                                    iResInsert = cmd.ExecuteNonQuery();
                                }
                                catch (Exception)
                                {
                                    // -1 marks the failure only in this local before the
                                    // exception is thrown again.
                                    iResInsert = -1;
                                    // The bare throw keeps the original exception and its stack
                                    // trace, and the footer is not written for a batch that fails
                                    // here.
                                    throw;
                                }
                            }

                        }
                        //*************************************

                        //AGGIUNGO UNA RIGA DI FOOTER!!
                        //INDICATORE DI FINE LAVORO NELLA BASE DATI
                        //@BARCODE SARA' SEMPRE E COMUNQUE VUOTO
                        if (_showfoot)
                        {
                            // The footer mirrors the header, with an empty barcode and the job's
                            // document data, and closes the batch after the last item copy.
                            database.SetParameterValue(cmd, "barcode", "");
                            database.SetParameterValue(cmd, "itemcode", "");
                            database.SetParameterValue(cmd, "itemname", "");
                            database.SetParameterValue(cmd, "brand", "");
                            database.SetParameterValue(cmd, "itmsgrpcod", "");
                            database.SetParameterValue(cmd, "itemsgroup", "");
                            // The document keys, customer, date and series are set back to the
                            // job's values, replacing whatever the last item row left in these
                            // parameters.
                            database.SetParameterValue(cmd, "docentry", oPrintLabels.DocEntry);
                            database.SetParameterValue(cmd, "docnum", oPrintLabels.DocNum);
                            database.SetParameterValue(cmd, "cardcode", oPrintLabels.CardCode);
                            // Like the header, the footer takes the customer name from the job,
                            // not from any row.
                            database.SetParameterValue(cmd, "cardname", oPrintLabels.CardName);
                            database.SetParameterValue(cmd, "cardaddress", "");
                            database.SetParameterValue(cmd, "docdate", oPrintLabels.DocDate);
                            database.SetParameterValue(cmd, "serbar", oPrintLabels.Serie);
                            database.SetParameterValue(cmd, "idtag", 0);
                            database.SetParameterValue(cmd, "indtag", 0);
                            database.SetParameterValue(cmd, "qtabcode", 0);
                            database.SetParameterValue(cmd, "quantity", 0);
                            database.SetParameterValue(cmd, "codnum", "");
                            database.SetParameterValue(cmd, "referenza", "");
                            database.SetParameterValue(cmd, "ref_forn", "");
                            database.SetParameterValue(cmd, "ricerca", "");
                            database.SetParameterValue(cmd, "colore", "");
                            database.SetParameterValue(cmd, "col_forn", "");
                            // The cara fields are cleared so that no characteristic of the last
                            // item row is written into the footer.
                            database.SetParameterValue(cmd, "cara01", "");
                            database.SetParameterValue(cmd, "cara02", "");
                            database.SetParameterValue(cmd, "cara03", "");
                            database.SetParameterValue(cmd, "cara04", "");
                            database.SetParameterValue(cmd, "cara05", "");
                            database.SetParameterValue(cmd, "cara06", "");
                            database.SetParameterValue(cmd, "cara07", "");
                            database.SetParameterValue(cmd, "cara08", "");
                            database.SetParameterValue(cmd, "cara09", "");
                            database.SetParameterValue(cmd, "cara10", "");
                            database.SetParameterValue(cmd, "cara11", "");
                            database.SetParameterValue(cmd, "cara12", "");
                            database.SetParameterValue(cmd, "cara13", "");
                            database.SetParameterValue(cmd, "cara14", "");
                            database.SetParameterValue(cmd, "cara15", "");
                            database.SetParameterValue(cmd, "cara16", "");
                            // The purchase campaign, size, unit and national code fields are
                            // cleared in the footer.
                            database.SetParameterValue(cmd, "campacqu", "");
                            database.SetParameterValue(cmd, "misura", "");
                            database.SetParameterValue(cmd, "misuraope", "");
                            database.SetParameterValue(cmd, "misura2", "");
                            database.SetParameterValue(cmd, "misura3", "");
                            database.SetParameterValue(cmd, "unitmsr", "");
                            database.SetParameterValue(cmd, "codnaz", "");
                            database.SetParameterValue(cmd, "codnaz2", "");
                            database.SetParameterValue(cmd, "codnaz3", "");
                            // The text FOOTER in the description column tells this row apart from
                            // the header, since both have an empty barcode.
                            database.SetParameterValue(cmd, "descr", "FOOTER");
                            // The prices and all their split parts are zeroed, so the footer adds
                            // no amount to the batch.
                            database.SetParameterValue(cmd, "price", 0);
                            database.SetParameterValue(cmd, "priceint", 0);
                            database.SetParameterValue(cmd, "pricedec", 0);
                            database.SetParameterValue(cmd, "price2", 0);
                            database.SetParameterValue(cmd, "price2int", 0);
                            database.SetParameterValue(cmd, "price2dec", 0);
                            database.SetParameterValue(cmd, "pricesve", 0);
                            database.SetParameterValue(cmd, "pricesveint", 0);
                            database.SetParameterValue(cmd, "pricesvedec", 0);
                            database.SetParameterValue(cmd, "scosve", 0);
                            database.SetParameterValue(cmd, "scosvedesc", "");
                            // The footer repeats the job's NumEtichette, the same total that the
                            // header records.
                            database.SetParameterValue(cmd, "totlabels", oPrintLabels.NumEtichette);
                            database.SetParameterValue(cmd, "campa_name", "");
                            database.SetParameterValue(cmd, "campa_desc", "");
                            database.SetParameterValue(cmd, "campa_anno", 0);
                            database.SetParameterValue(cmd, "campa_periodo", "");
                            // As in the header, the footer gets campaign year 0 and null campaign
                            // dates.
                            database.SetParameterValue(cmd, "campa_dal", null);
                            database.SetParameterValue(cmd, "campa_al", null);
                            database.SetParameterValue(cmd, "misura_int", "");

                            // The custom fields are emptied so the footer carries no custom text
                            // from the last item row.
                            database.SetParameterValue(cmd, "custom01", "");
                            database.SetParameterValue(cmd, "custom02", "");
                            database.SetParameterValue(cmd, "custom03", "");
                            database.SetParameterValue(cmd, "custom04", "");
                            database.SetParameterValue(cmd, "custom05", "");
                            database.SetParameterValue(cmd, "custom06", "");
                            database.SetParameterValue(cmd, "custom07", "");
                            database.SetParameterValue(cmd, "custom08", "");
                            database.SetParameterValue(cmd, "custom09", "");
                            database.SetParameterValue(cmd, "custom10", "");
                            database.SetParameterValue(cmd, "codtagope", "");
                            database.SetParameterValue(cmd, "SCOSOTTCOSVEDESC", "");
                            // When written, this is the last insert for this ticks value.
                            cmd.ExecuteNonQuery();
                        }
                        // The connection is closed explicitly once the footer is written. Disposal
                        // by the using block would also release it.
                        cn.Close();
                    }
                }


                    // Returns the key every row of this call was written with: either the one
                    // generated above or the value the caller passed in.
                    return myticks;
            }
            else return 0;
        }
    }
    #endregion
}
