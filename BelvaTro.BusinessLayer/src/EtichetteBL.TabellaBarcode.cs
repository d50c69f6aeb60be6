/*
 * Fills a shared temporary table with the rows of one label print run: one row for each physical
 * label, plus optional header, blank and footer rows, all stamped with one tick value.
 * EtichetteBL.SetBCodeTempTable reads the document fields and the Righe lines of a StampaEticehtte
 * and opens a connection from the class's database object. It prepares one parameterized INSERT,
 * then overwrites its parameter values and executes it once per row. The class flags _showhead and
 * _showfoot decide whether the first and last rows are written, so they must hold the wanted
 * values before the call. SetCampiCustom runs on the same object between the blank rows and the
 * label rows, and the tick value returned is the only handle the caller gets on the rows written.
 */
using System;
using BelvaTro.BusinessLayer;
using System.Data;
using System.Data.Common;
using BelvaTro.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.Common.Business;
using BelvaTro.BusinessObjects;


namespace BelvaTro.BusinessLayer
{
    public partial class EtichetteBL : BaseBL
    {

        #region PRINT LABELS GENERATION

        

        /// <summary>
        /// Writes one label print run into PELBEVO_TmpBcode and returns the tick value that identifies
        /// its rows. Rows go in this order: an optional header, StampaEtichetteDa - 1 blank rows,
        /// one row per unit of quantity for each document line, then an optional footer. When Righe
        /// is empty, nothing is written and 0 is returned, so a return of 0 means no batch.
        /// </summary>
        public virtual long SetBCodeTempTable(StampaEticehtte oPrintLabels)
        {

            // Returning 0 here also means no header, blank or footer rows are written when there
            // are no lines, even if _showhead or _showfoot is set.
            if (oPrintLabels.Righe.Count > 0)
            {
                // The statement text is built once per call from constant pieces. The regular
                // literals end their lines with \r\n, and the last piece is a verbatim literal
                // whose own line breaks and indentation become part of the text, which SQL reads
                // as whitespace. Several columns take a parameter with a different name: DATAORD
                // gets @docdate, MISURA_ITA gets @misura, SalUnitMsr gets @unitmsr, CODNAZ_ITA
                // gets @codnaz, and PREZZO, PREZZOINT and PREZZOSVE get @price, @priceint and
                // @pricesve.
                string m_SQL = "";
                // Columns and values are paired only by position: the sixteenth column, Quantity,
                // takes the sixteenth value, @quantity, and QTABCODE takes @qtabcode right after
                // it. Adding a column means adding its name here and its value name at the same
                // position. It also needs an AddInParameter and a SetParameterValue in each of the
                // header, blank, label and footer blocks. Any block that skips it writes whatever
                // value the parameter last held.
                m_SQL += "INSERT INTO PELBEVO_TmpBcode  (\r\n" +
                             "BARCODE, ITEMCODE, ITEMNAME,BRAND, ITMSGRPCOD, ITEMSGROUP, \r\n" +
                             "DOCENTRY,DOCNUM, CARDCODE, CARDNAME, CARDADDRESS, DATAORD,\r\n" +
                             "SERBAR, IDTAG, INDTAG, Quantity, QTABCODE, CODNUM, \r\n" +
                             "REFERENZA, REF_FORN, RICERCA, COLORE, COL_FORN, \r\n" +
                             "VARIANTE, CARA01, CARA02, CARA03, CARA04, CARA05, CARA06, \r\n" +
                             "CARA07, CARA08, CARA09, CARA10, CARA11, CARA12, CARA13, CARA14, \r\n" +
                             "CARA15, CARA16, CAMPACQU, MISURA_ITA, MISURAOPE, \r\n" +
                             "MISURA2, MISURA3, SalUnitMsr, CODNAZ_ITA, CODNAZ2,CODNAZ3, DESCR, \r\n" +
                             "PREZZO, PREZZOINT, PREZZODEC, PREZZO2, PREZZO2INT, PREZZO2DEC,\r\n" +
                             "PREZZOSVE, PREZZOSVEINT, PREZZOSVEDEC, SCOSVE, SCOSVEDESC, CODTAGOPE, \r\n" +
                             "TOTLABELS, TICKS,\r\n" +
                            "CAMPA_NAME,CAMPA_DESC,CAMPA_ANNO,CAMPA_PERIODO,CAMPA_DAL,CAMPA_AL,\r\n" +
                            "MISURA_INT, CUSTOM01, CUSTOM02, CUSTOM03, CUSTOM04, CUSTOM05, CUSTOM06, \r\n" +
                            "CUSTOM07, CUSTOM08, CUSTOM09, CUSTOM10, SCOSOTTCOSVEDESC) \r\n" +
                             "VALUES \r\n" +
                             "(@barcode, @itemcode, @itemname, @brand, @itmsgrpcod, \r\n" +
                @"@itemsgroup , @docentry, @docnum,  @cardcode, @cardname, @cardaddress, 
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

                // The current tick count is written into every row of this batch and returned to
                // the caller. It is the only value that ties the header, the blank rows, the
                // detail rows and the footer of one print run together in the shared table, so it
                // must stay the same for all rows written here.
                long mx_TICKS = 0;
                    // The tick value is taken only after Righe is known to have lines.
                    // DateTime.Now.Ticks counts the 100-nanosecond intervals of the current local
                    // time, so it is always a large positive number and never 0. That keeps 0 free
                    // as the result that means nothing was written. Its size is why the ticks
                    // parameter is Int64 and the method returns long.
                    mx_TICKS = DateTime.Now.Ticks;

                    // All rows reuse one connection and one command. Only the parameter values
                    // change between executions, so the SQL text and the parameter list are built
                    // only once per call.
                    using (DbConnection conn = database.CreateConnection())
                    {
                        // No transaction is opened on this connection, so each ExecuteNonQuery
                        // stands on its own. If an insert throws partway through, the rows written
                        // before it stay in the table with this call's tick value. The caller then
                        // gets the exception and not the tick value.
                        conn.Open();

                        // The command is created from the open connection, so it is already bound
                        // to it. Its CommandType stays at the default, Text, which is what the
                        // plain INSERT string needs. The parameters below are created through the
                        // database object, not directly on cmd.
                        using (DbCommand cmd = conn.CreateCommand())
                        {

                            // Every name used in the VALUES list needs a matching AddInParameter
                            // below, and the column list and value list must stay in the same
                            // order. The parameters are added in a different order from the SQL
                            // text and are matched by name.
                            cmd.CommandText = m_SQL;
                            // Each parameter is created here with a name and a type but, apart
                            // from ticks, no value. The value each row writes comes from the
                            // SetParameterValue calls in the blocks that follow. The names are
                            // given without the @ prefix that appears in the SQL text.
                            database.AddInParameter(cmd, "barcode", DbType.String);
                            database.AddInParameter(cmd, "itemcode", DbType.String);
                            database.AddInParameter(cmd, "itemname", DbType.String);
                            database.AddInParameter(cmd, "brand", DbType.String);
                            database.AddInParameter(cmd, "itmsgrpcod", DbType.String);
                            database.AddInParameter(cmd, "itemsgroup", DbType.String);
                            // docentry and docnum are Int32. The DocEntry and DocNum values of the
                            // print object must therefore convert to 32-bit integers when each
                            // insert runs.
                            database.AddInParameter(cmd, "docentry", DbType.Int32);
                            database.AddInParameter(cmd, "docnum", DbType.Int32);
                            database.AddInParameter(cmd, "cardcode", DbType.String);
                            database.AddInParameter(cmd, "cardname", DbType.String);
                            database.AddInParameter(cmd, "cardaddress", DbType.String);
                            // docdate feeds the DATAORD column. It carries the document's DocDate
                            // on the header, label and footer rows.
                            database.AddInParameter(cmd, "docdate", DbType.DateTime);
                            // serbar, idtag, indtag, qtabcode and quantity are all Int32. serbar
                            // receives Serie, and the others receive the per-line tag and quantity
                            // values, which the non-label rows set to 0.
                            database.AddInParameter(cmd, "serbar", DbType.Int32);
                            database.AddInParameter(cmd, "idtag", DbType.Int32);
                            database.AddInParameter(cmd, "indtag", DbType.Int32);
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
                            database.AddInParameter(cmd, "misura", DbType.String);
                            database.AddInParameter(cmd, "misuraope", DbType.String);
                            database.AddInParameter(cmd, "misura2", DbType.String);
                            database.AddInParameter(cmd, "misura3", DbType.String);
                            database.AddInParameter(cmd, "unitmsr", DbType.String);
                            database.AddInParameter(cmd, "codnaz", DbType.String);
                            database.AddInParameter(cmd, "codnaz2", DbType.String);
                            database.AddInParameter(cmd, "codnaz3", DbType.String);
                            database.AddInParameter(cmd, "descr", DbType.String);
                            // The three prices (price, price2, pricesve) and the discount scosve
                            // are Decimal. Each price's split parts are Int32, matching the whole
                            // and cents values computed in the label loop.
                            database.AddInParameter(cmd, "price", DbType.Decimal);
                            database.AddInParameter(cmd, "priceint", DbType.Int32);
                            database.AddInParameter(cmd, "pricedec", DbType.Int32);
                            database.AddInParameter(cmd, "price2", DbType.Decimal);
                            database.AddInParameter(cmd, "price2int", DbType.Int32);
                            database.AddInParameter(cmd, "price2dec", DbType.Int32);
                            database.AddInParameter(cmd, "pricesve", DbType.Decimal);
                            database.AddInParameter(cmd, "pricesveint", DbType.Int32);
                            database.AddInParameter(cmd, "pricesvedec", DbType.Int32);
                            database.AddInParameter(cmd, "scosve", DbType.Decimal);
                            database.AddInParameter(cmd, "scosvedesc", DbType.String);
                            // totlabels is Int32 and receives NumEtichette on the header and
                            // footer rows and 0 on blank rows.
                            database.AddInParameter(cmd, "totlabels", DbType.Int32);
                            // The ticks parameter gets its value once, when it is created, and is
                            // never set again. Every row written through this command therefore
                            // carries the same batch value.
                            database.AddInParameter(cmd, "ticks", DbType.Int64, mx_TICKS);
                            database.AddInParameter(cmd, "campa_name", DbType.String);
                            database.AddInParameter(cmd, "campa_desc", DbType.String);
                            // campa_anno is the only Int16 parameter, so any year given for it has
                            // to fit between -32768 and 32767 when the command runs.
                            database.AddInParameter(cmd, "campa_anno", DbType.Int16);
                            database.AddInParameter(cmd, "campa_periodo", DbType.String);
                            // campa_dal and campa_al are the DateTime parameters that label rows
                            // set to DBNull.Value when a line's campaign date is still at its
                            // default.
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
                            // codtagope and SCOSOTTCOSVEDESC are added last although the SQL
                            // places @codtagope earlier. SCOSOTTCOSVEDESC keeps the same uppercase
                            // spelling in the SQL text, here and in every SetParameterValue call,
                            // so lookups by name always meet the same string.
                            database.AddInParameter(cmd, "codtagope", DbType.String);
                            database.AddInParameter(cmd, "SCOSOTTCOSVEDESC", DbType.String);


                            // Parameter values stay on the command after each ExecuteNonQuery. Any
                            // parameter that a later block does not set again is written with the
                            // last value assigned before it, so each block below sets nearly every
                            // parameter explicitly.
                            if (_showhead)
                            {
                                // The header row carries the document-level data (document entry
                                // and number, customer, date, series) and the total label count,
                                // with "HEADER" in DESCR so the report can tell it apart from
                                // label rows.
                                database.SetParameterValue(cmd, "barcode", "");
                                database.SetParameterValue(cmd, "itemcode", "");
                                database.SetParameterValue(cmd, "itemname", "");
                                database.SetParameterValue(cmd, "brand", "");
                                database.SetParameterValue(cmd, "itmsgrpcod", "");
                                database.SetParameterValue(cmd, "itemsgroup", "");
                                // The header's document entry and number come from the print
                                // object itself. Label rows repeat the same values, which ties the
                                // header to the document as well as to the tick value.
                                database.SetParameterValue(cmd, "docentry", oPrintLabels.DocEntry);
                                database.SetParameterValue(cmd, "docnum", oPrintLabels.DocNum);
                                database.SetParameterValue(cmd, "cardcode", oPrintLabels.CardCode);
                                database.SetParameterValue(cmd, "cardname", oPrintLabels.CardName);
                                database.SetParameterValue(cmd, "cardaddress", "");
                                // The header's date is the document's DocDate, written to DATAORD.
                                database.SetParameterValue(cmd, "docdate", oPrintLabels.DocDate);

                                // Serie goes to SERBAR as an Int32 and is the same on the header,
                                // every label row and the footer.
                                database.SetParameterValue(cmd, "serbar", oPrintLabels.Serie);
                                // All per-line numeric fields are 0 on the header, so no tag,
                                // barcode quantity or label quantity appears on it.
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
                                database.SetParameterValue(cmd, "descr", "HEADER");
                                // All prices and their split parts are 0 on the header. The price
                                // columns carry no document total.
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
                                // NumEtichette is stored only on the header and footer rows. Label
                                // rows do not set totlabels themselves.
                                database.SetParameterValue(cmd, "totlabels", oPrintLabels.NumEtichette);
                                // Campaign text fields are empty and the campaign year is 0 on the
                                // header.
                                database.SetParameterValue(cmd, "campa_name", "");
                                database.SetParameterValue(cmd, "campa_desc", "");
                                database.SetParameterValue(cmd, "campa_anno", 0);
                                database.SetParameterValue(cmd, "campa_periodo", "");
                                // Passing null here leaves the campaign dates empty for the header
                                // row, unlike the DBNull.Value used for detail rows. The DateTime
                                // parameter was created without a value.
                                database.SetParameterValue(cmd, "campa_dal", null);
                                database.SetParameterValue(cmd, "campa_al", null);
                                database.SetParameterValue(cmd, "misura_int", "");
                                // The header's custom fields are empty strings. At this point
                                // SetCampiCustom has not yet run, because it is called only after
                                // the header and blank rows are written.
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
                                // The header insert is not wrapped in try. If it fails, the
                                // exception leaves the method at once, and no blank, label or
                                // footer rows are written for this call.
                                cmd.ExecuteNonQuery();

                            }

                            /////////// scrivo le etichette vuote 
                            if (oPrintLabels.StampaEtichetteDa > 1)
                            {
                                // The loop runs StampaEtichetteDa - 1 times. For StampaEtichetteDa
                                // = 4, j takes 1, 2 and 3, so three blank rows are written and the
                                // first label row is the fourth row after any header. A value of 1
                                // or less fails the guard above and writes no blank rows. A large
                                // value writes that many blank rows, one insert each.
                                for (var j = 1; j <= oPrintLabels.StampaEtichetteDa - 1; j++)
                                {
                                    // Blank rows are marked with "EMPTY" in most text columns so
                                    // the label layout can print nothing in those positions.
                                    // Document keys, date and series are null, so these rows do
                                    // not carry document data.
                                    database.SetParameterValue(cmd, "barcode", "EMPTY");
                                    database.SetParameterValue(cmd, "itemcode", "EMPTY");
                                    database.SetParameterValue(cmd, "itemname", "EMPTY");
                                    database.SetParameterValue(cmd, "brand", "EMPTY");
                                    database.SetParameterValue(cmd, "itmsgrpcod", "EMPTY");
                                    database.SetParameterValue(cmd, "itemsgroup", "EMPTY");
                                    database.SetParameterValue(cmd, "docentry", null);
                                    database.SetParameterValue(cmd, "docnum", null);
                                    database.SetParameterValue(cmd, "cardcode", "EMPTY");
                                    database.SetParameterValue(cmd, "cardname", "EMPTY");
                                    database.SetParameterValue(cmd, "cardaddress", "EMPTY");
                                    database.SetParameterValue(cmd, "docdate", null);

                                    database.SetParameterValue(cmd, "serbar", null);
                                    // The numeric line fields are 0 on blank rows, as on the
                                    // header.
                                    database.SetParameterValue(cmd, "idtag", 0);
                                    database.SetParameterValue(cmd, "indtag", 0);
                                    database.SetParameterValue(cmd, "qtabcode", 0);
                                    database.SetParameterValue(cmd, "quantity", 0);
                                    // Not every text column gets EMPTY. codnum, ricerca, campacqu,
                                    // codnaz, codnaz2, codnaz3, scosvedesc, misura_int, codtagope
                                    // and SCOSOTTCOSVEDESC get an empty string. Code that looks
                                    // for the EMPTY marker finds it only in the other text
                                    // columns.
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
                                    // Prices and their split parts are 0 on blank rows, as on the
                                    // header.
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
                                    // Setting totlabels to 0 here also sets the value that the
                                    // following detail rows inherit, because the detail loop never
                                    // assigns totlabels.
                                    database.SetParameterValue(cmd, "totlabels", 0);
                                    // The campaign fields on blank rows match the header: empty
                                    // texts, year 0 and null dates.
                                    database.SetParameterValue(cmd, "campa_name", "");
                                    database.SetParameterValue(cmd, "campa_desc", "");
                                    database.SetParameterValue(cmd, "campa_anno", 0);
                                    database.SetParameterValue(cmd, "campa_periodo", "");
                                    database.SetParameterValue(cmd, "campa_dal", null);
                                    database.SetParameterValue(cmd, "campa_al", null);
                                    database.SetParameterValue(cmd, "misura_int", "");
                                    // Custom fields get EMPTY on blank rows. The header and footer
                                    // leave them as empty strings instead.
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
                                    // Every pass sets the same values, so all blank rows are
                                    // identical apart from their insertion order. Only their count
                                    // affects the output.
                                    cmd.ExecuteNonQuery();
                                }
                            }



                            // These hold the current line's prices and their split parts. They are
                            // reassigned for every line before use, so their starting values are
                            // never written.
                            decimal DecPrice = 0;
                            decimal DecPrice2 = 0;
                            decimal DecPriceSve = 0;

                            // The split parts are Int32 to match the priceint, pricedec and
                            // related parameters they are written to.
                            int intPriceInt = 0;
                            int intPriceDec = 0;
                            int intPrice2Int = 0;
                            int intPrice2Dec = 0;
                            int intPriceSveInt = 0;
                            int intPriceSveDec = 0;

                            // SetCampiCustom runs once, before the detail loop, so any change it
                            // makes to oPrintLabels is in place before the lines are read.
                            SetCampiCustom(oPrintLabels);

                            // The document-level values (DocEntry, DocNum, CardCode, DocDate,
                            // Serie) are repeated on every label row. Customer name and address
                            // come from the line itself instead.
                            for (int i = 0; i < oPrintLabels.Righe.Count; i++)
                            {
                                // The three prices are read once per line, so the split below
                                // works on exactly the values that the price, price2 and pricesve
                                // parameters receive from the same line.
                                DecPrice = oPrintLabels.Righe[i].price;
                                DecPrice2 = oPrintLabels.Righe[i].price2;
                                DecPriceSve = oPrintLabels.Righe[i].sveprice;
                                // Each price is split into a whole part and a two-digit cents part
                                // for the label layout. Math.Truncate cuts toward zero and does
                                // not round, so 12.345 gives 12 and 34, and 9.999 gives 9 and 99.
                                // A negative price keeps its sign in both parts: -3.75 gives -3
                                // and -75. The (int) cast throws OverflowException for a price
                                // whose whole part falls outside the Int32 range.
                                intPriceInt = (int)Math.Truncate(DecPrice);
                                // For 7.05, intPriceInt is 7, and 7.05 - 7 is 0.05, which times
                                // 100 is 5, so pricedec holds 5 with no leading zero. Decimal
                                // arithmetic is base 10, so 0.05 stays exact and no 4 comes out of
                                // a rounding error. A price of 12.345 gives 12 and 34.
                                intPriceDec = (int)Math.Truncate((DecPrice - (decimal)intPriceInt) * 100);

                                intPrice2Int = (int)Math.Truncate(DecPrice2);
                                // price2 is split the same way. 0.99 gives 0 and 99, and a whole
                                // number such as 20 gives 20 and 0.
                                intPrice2Dec = (int)Math.Truncate((DecPrice2 - (decimal)intPrice2Int) * 100);


                                intPriceSveInt = (int)Math.Truncate(DecPriceSve);
                                // sveprice follows the same rule. A sveprice of 0 gives 0 and 0,
                                // and 15.5 gives 15 and 50.
                                intPriceSveDec = (int)Math.Truncate((DecPriceSve - (decimal)intPriceSveInt) * 100);



                                // From here each parameter is set from the current line or from
                                // the document. This overwrites every value left by the header,
                                // the blank rows or the previous line, apart from totlabels and
                                // ticks.
                                database.SetParameterValue(cmd, "barcode", oPrintLabels.Righe[i].barcode);
                                database.SetParameterValue(cmd, "itemcode", oPrintLabels.Righe[i].ItemCode);
                                database.SetParameterValue(cmd, "itemname", oPrintLabels.Righe[i].ItemName);
                                database.SetParameterValue(cmd, "brand", oPrintLabels.Righe[i].Brand);
                                database.SetParameterValue(cmd, "itmsgrpcod", oPrintLabels.Righe[i].ItmsGrpCod);
                                database.SetParameterValue(cmd, "itemsgroup", oPrintLabels.Righe[i].ItemsGroup);
                                // DocEntry, DocNum and CardCode are the document's own values and
                                // stay the same for every line of the batch.
                                database.SetParameterValue(cmd, "docentry", oPrintLabels.DocEntry);
                                database.SetParameterValue(cmd, "docnum", oPrintLabels.DocNum);
                                database.SetParameterValue(cmd, "cardcode", oPrintLabels.CardCode);
                                // cardname is taken from the line here, while the header and
                                // footer take it from the document.
                                database.SetParameterValue(cmd, "cardname", oPrintLabels.Righe[i].CardName);
                                // cardaddress comes from the line, as cardname does. The header
                                // and footer write an empty address.
                                database.SetParameterValue(cmd, "cardaddress", oPrintLabels.Righe[i].CardAddress);
                                database.SetParameterValue(cmd, "docdate", oPrintLabels.DocDate);
                                database.SetParameterValue(cmd, "serbar", oPrintLabels.Serie);
                                // IdTag, IndTag and qtabcode come from the line and are passed to
                                // Int32 parameters.
                                database.SetParameterValue(cmd, "idtag", oPrintLabels.Righe[i].IdTag);
                                database.SetParameterValue(cmd, "indtag", oPrintLabels.Righe[i].IndTag);
                                database.SetParameterValue(cmd, "qtabcode", oPrintLabels.Righe[i].qtabcode);
                                // Every row repeated for a line stores the line's full quantity,
                                // not 1. A line with quantity 3 produces three rows, each with
                                // Quantity 3.
                                database.SetParameterValue(cmd, "quantity", oPrintLabels.Righe[i].quantity);
                                database.SetParameterValue(cmd, "codnum", oPrintLabels.Righe[i].CodNum);
                                // referenza is filled from the line's CodRef, and ref_forn from
                                // Ref_Forn.
                                database.SetParameterValue(cmd, "referenza", oPrintLabels.Righe[i].CodRef);
                                database.SetParameterValue(cmd, "ref_forn", oPrintLabels.Righe[i].Ref_Forn);
                                database.SetParameterValue(cmd, "ricerca", oPrintLabels.Righe[i].ricerca);
                                database.SetParameterValue(cmd, "colore", oPrintLabels.Righe[i].colore);
                                database.SetParameterValue(cmd, "col_forn", oPrintLabels.Righe[i].col_forn);
                                database.SetParameterValue(cmd, "variante", oPrintLabels.Righe[i].variante);
                                // The sixteen cara parameters take caratt_01 to caratt_16 in the
                                // same order: CARA01 gets caratt_01 and CARA16 gets caratt_16.
                                database.SetParameterValue(cmd, "cara01", oPrintLabels.Righe[i].caratt_01);
                                database.SetParameterValue(cmd, "cara02", oPrintLabels.Righe[i].caratt_02);
                                database.SetParameterValue(cmd, "cara03", oPrintLabels.Righe[i].caratt_03);
                                database.SetParameterValue(cmd, "cara04", oPrintLabels.Righe[i].caratt_04);
                                database.SetParameterValue(cmd, "cara05", oPrintLabels.Righe[i].caratt_05);
                                database.SetParameterValue(cmd, "cara06", oPrintLabels.Righe[i].caratt_06);
                                database.SetParameterValue(cmd, "cara07", oPrintLabels.Righe[i].caratt_07);
                                database.SetParameterValue(cmd, "cara08", oPrintLabels.Righe[i].caratt_08);
                                database.SetParameterValue(cmd, "cara09", oPrintLabels.Righe[i].caratt_09);
                                database.SetParameterValue(cmd, "cara10", oPrintLabels.Righe[i].caratt_10);
                                database.SetParameterValue(cmd, "cara11", oPrintLabels.Righe[i].caratt_11);
                                database.SetParameterValue(cmd, "cara12", oPrintLabels.Righe[i].caratt_12);
                                database.SetParameterValue(cmd, "cara13", oPrintLabels.Righe[i].caratt_13);
                                database.SetParameterValue(cmd, "cara14", oPrintLabels.Righe[i].caratt_14);
                                database.SetParameterValue(cmd, "cara15", oPrintLabels.Righe[i].caratt_15);
                                database.SetParameterValue(cmd, "cara16", oPrintLabels.Righe[i].caratt_16);
                                database.SetParameterValue(cmd, "campacqu", oPrintLabels.Righe[i].campacqu);
                                // misura feeds the MISURA_ITA column. misuraope, misura2 and
                                // misura3 go to the columns of the same names.
                                database.SetParameterValue(cmd, "misura", oPrintLabels.Righe[i].misura);
                                database.SetParameterValue(cmd, "misuraope", oPrintLabels.Righe[i].misuraope);
                                database.SetParameterValue(cmd, "misura2", oPrintLabels.Righe[i].misura2);
                                database.SetParameterValue(cmd, "misura3", oPrintLabels.Righe[i].misura3);
                                // The line's unit_msr goes to the SalUnitMsr column.
                                database.SetParameterValue(cmd, "unitmsr", oPrintLabels.Righe[i].unit_msr);
                                // The three CODNAZ columns are filled from descmisura, descmisura2
                                // and descmisura3 of the line, in that order.
                                database.SetParameterValue(cmd, "codnaz", oPrintLabels.Righe[i].descmisura);
                                database.SetParameterValue(cmd, "codnaz2", oPrintLabels.Righe[i].descmisura2);
                                database.SetParameterValue(cmd, "codnaz3", oPrintLabels.Righe[i].descmisura3);
                                // descr takes the line's Descrizione. Only the header, footer and
                                // blank rows get the fixed HEADER, FOOTER or EMPTY values.
                                database.SetParameterValue(cmd, "descr", oPrintLabels.Righe[i].Descrizione);
                                // The full decimal price is stored next to its split parts, so the
                                // layout can use either form.
                                database.SetParameterValue(cmd, "price", oPrintLabels.Righe[i].price);
                                // These split parts are the ones computed at the top of this
                                // iteration, so they always belong to the same line as the full
                                // price set just before them.
                                database.SetParameterValue(cmd, "priceint", intPriceInt);
                                database.SetParameterValue(cmd, "pricedec", intPriceDec);
                                database.SetParameterValue(cmd, "price2", oPrintLabels.Righe[i].price2);
                                database.SetParameterValue(cmd, "price2int", intPrice2Int);
                                database.SetParameterValue(cmd, "price2dec", intPrice2Dec);
                                database.SetParameterValue(cmd, "pricesve", oPrintLabels.Righe[i].sveprice);
                                database.SetParameterValue(cmd, "pricesveint", intPriceSveInt);
                                database.SetParameterValue(cmd, "pricesvedec", intPriceSveDec);
                                // The discount scosve is stored only as a decimal, with no split
                                // parts, and its description comes from svescodesc.
                                database.SetParameterValue(cmd, "scosve", oPrintLabels.Righe[i].svesco);
                                database.SetParameterValue(cmd, "scosvedesc", oPrintLabels.Righe[i].svescodesc);
                                // Campaign name, description, year and period come from the line
                                // unchanged. Only the two campaign dates get the default-date
                                // check below.
                                database.SetParameterValue(cmd, "campa_name", oPrintLabels.Righe[i].Campa_Name);
                                database.SetParameterValue(cmd, "campa_desc", oPrintLabels.Righe[i].Campa_Desc);
                                database.SetParameterValue(cmd, "campa_anno", oPrintLabels.Righe[i].Campa_Anno);
                                database.SetParameterValue(cmd, "campa_periodo", oPrintLabels.Righe[i].Campa_Periodo);
                                // A DateTime left at its default value has Year 1, so a campaign
                                // start that was never filled in is written as a database NULL,
                                // not as 01/01/0001. Only that default case is detected; any other
                                // real date, however old, goes through as it is.
                                if (oPrintLabels.Righe[i].Campa_Dal.Year == 1)
                                {
                                    database.SetParameterValue(cmd, "campa_dal", System.DBNull.Value);
                                }
                                else
                                {
                                    database.SetParameterValue(cmd, "campa_dal", oPrintLabels.Righe[i].Campa_Dal);
                                }

                                // Same rule as the start date: a default end date (Year 1) is
                                // stored as NULL.
                                if (oPrintLabels.Righe[i].Campa_Al.Year == 1)
                                {
                                    database.SetParameterValue(cmd, "campa_al", System.DBNull.Value);
                                }
                                else
                                {
                                    database.SetParameterValue(cmd, "campa_al", oPrintLabels.Righe[i].Campa_Al);
                                }

                                // Misura_Int is passed as a string to the MISURA_INT column.
                                database.SetParameterValue(cmd, "misura_int", oPrintLabels.Righe[i].Misura_Int);
                                // Custom01 to Custom10 go to CUSTOM01 to CUSTOM10 in order, read
                                // from each line after SetCampiCustom has already run on the print
                                // object.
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
                                // CodTagOpe from the line goes to CODTAGOPE. The header, blank and
                                // footer rows leave it as an empty string.
                                database.SetParameterValue(cmd, "codtagope", oPrintLabels.Righe[i].CodTagOpe);
                                // scosvedesc was already set from the same field a few statements
                                // above; both assignments write the same value.
                                database.SetParameterValue(cmd, "scosvedesc", oPrintLabels.Righe[i].svescodesc);
                                // svesottcodesc is the last value set for the line. After this,
                                // every parameter except totlabels and ticks holds this line's
                                // data for all of its repeated inserts.
                                database.SetParameterValue(cmd, "SCOSOTTCOSVEDESC", oPrintLabels.Righe[i].svesottcodesc);
                                // result is overwritten by every execution and is not read after
                                // the loop, so it does not affect the return value.
                                int result = 0;

                                // Each document line becomes as many identical rows as its
                                // quantity, one per physical label, by running the same command
                                // with unchanged parameter values. Convert.ToInt32 rounds a
                                // fractional quantity to the nearest integer, with halves going to
                                // the even number, so 2.5 gives 2 rows and 3.5 gives 4. A quantity
                                // of zero or below writes no rows for that line, although its
                                // parameters have already been set.
                                for (int j = 0; j < Convert.ToInt32(oPrintLabels.Righe[i].quantity); j++)
                                {
                                    // A failed insert sets result to -1 and rethrows the error, so
                                    // the caller gets the exception instead of the tick value, as
                                    // with a failed header, blank or footer insert.
                                    try
                                    {
                                        // For a single-row INSERT, ExecuteNonQuery normally
                                        // returns 1. The count is kept only in result.
                                        result = cmd.ExecuteNonQuery();

                                    }
                                    catch (Exception) //se va male comando update
                                    {
                                        result = -1;
                                        // A bare throw rethrows the same exception with its
                                        // original stack trace. Leaving the method this way still
                                        // disposes cmd and conn through their using blocks.
                                        throw;
                                    }
                                }
                            }
                            // The footer mirrors the header (document data, total label count,
                            // "FOOTER" in DESCR) and is written after all label rows, so in
                            // insertion order it comes last.
                            if (_showfoot)
                            {

                                // The text line fields are blanked again because the command still
                                // holds the values of the last label row written.
                                database.SetParameterValue(cmd, "barcode", "");
                                database.SetParameterValue(cmd, "itemcode", "");
                                database.SetParameterValue(cmd, "itemname", "");
                                database.SetParameterValue(cmd, "brand", "");
                                database.SetParameterValue(cmd, "itmsgrpcod", "");
                                database.SetParameterValue(cmd, "itemsgroup", "");
                                // The footer's document entry, number, customer code, customer
                                // name and date come from the print object, as on the header.
                                database.SetParameterValue(cmd, "docentry", oPrintLabels.DocEntry);
                                database.SetParameterValue(cmd, "docnum", oPrintLabels.DocNum);
                                database.SetParameterValue(cmd, "cardcode", oPrintLabels.CardCode);
                                database.SetParameterValue(cmd, "cardname", oPrintLabels.CardName);
                                // cardaddress is reset to an empty string because the label rows
                                // filled it from their line.
                                database.SetParameterValue(cmd, "cardaddress", "");
                                database.SetParameterValue(cmd, "docdate", oPrintLabels.DocDate);

                                // Serie is written to SERBAR as on every other row of the batch.
                                database.SetParameterValue(cmd, "serbar", oPrintLabels.Serie);
                                // The per-line numeric fields are 0 on the footer, as on the
                                // header.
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
                                // variante is not assigned in this block, so the footer row keeps
                                // the variante of the last row written before it.
                                database.SetParameterValue(cmd, "cara01", "");
                                // The sixteen cara fields are empty strings on the footer.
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
                                database.SetParameterValue(cmd, "descr", "FOOTER");
                                // Prices and their split parts are 0 on the footer, as on the
                                // header.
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
                                // The footer repeats the same total label count as the header, so
                                // the layout can read it from either end of the batch.
                                database.SetParameterValue(cmd, "totlabels", oPrintLabels.NumEtichette);
                                // Campaign text fields are empty and the campaign year is 0 on the
                                // footer.
                                database.SetParameterValue(cmd, "campa_name", "");
                                database.SetParameterValue(cmd, "campa_desc", "");
                                database.SetParameterValue(cmd, "campa_anno", 0);
                                database.SetParameterValue(cmd, "campa_periodo", "");
                                // The campaign dates get null here, the same as on the header,
                                // while label rows use DBNull.Value for a default date.
                                database.SetParameterValue(cmd, "campa_dal", null);
                                database.SetParameterValue(cmd, "campa_al", null);
                                database.SetParameterValue(cmd, "misura_int", "");
                                // The footer's custom fields are empty strings, like the header's,
                                // even though SetCampiCustom has run by now.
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
                                // The footer is the last insert with this tick value, and it is
                                // not wrapped in try. If it fails, all label rows of the batch are
                                // already in the table, and the caller gets the exception.
                                cmd.ExecuteNonQuery();

                            }

                            // The using blocks would close the connection anyway; the explicit
                            // Close only happens when no exception escapes from the header, blank
                            // row or footer inserts, which are not wrapped in try.
                            conn.Close();
                        }

                        // The caller needs this tick value to select, print and later remove
                        // exactly this batch's rows from the temporary table.
                        return mx_TICKS;

                    }
            }
            else
                return 0;
        }

        #endregion
    }
}
