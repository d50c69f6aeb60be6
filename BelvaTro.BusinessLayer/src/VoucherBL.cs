/*
 * Mirrors the gift card conversions for vouchers, moving Voucher, Voucher_Mov, Voucher_Pag and
 * list objects in and out of DataSets through DataUtils. The tables use the same fixed names as
 * the gift card code (GIFTCARD, MOVIMENTO, PAGAMENTI, ELENCOGIFT), so a writer and its reader must
 * agree only on those names and the element type. Writers merge per-object tables into one table
 * per name, and readers take them apart one cloned row at a time. The info reader also maps a type
 * code and an expiry date. A SQL count reports whether posted movements with a positive amount
 * exist.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.Common;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.BusinessObjects;

#region VoucherBL

namespace BelvaTro.BusinessLayer
{
    /// <summary>
    /// The database member used by IsContabilizzata is inherited from BaseBL.
    /// </summary>
    public class VoucherBL : BaseBL
    {
        #region public methods

        /// <summary>
        /// Produces the three tables GetVoucherFromDS expects. Giftcard.Movimenti must hold at
        /// least one movement, because only index 0 is written and an empty list makes the indexing
        /// throw.
        /// </summary>
        public virtual DataSet GetDSFromVoucher(Voucher Giftcard)
        {
            DataSet ds = new DataSet();

            DataTable dtGift = DataUtils.GetDataTableFromObject(typeof(Voucher), Giftcard);
            dtGift.TableName = "GIFTCARD";

            DataTable dtTestata = new DataTable();
            dtTestata.TableName = "MOVIMENTO";

            DataTable dtDettaglio = new DataTable();
            dtTestata.TableName = "PAGAMENTI";

            DataTable dtTest = DataUtils.GetDataTableFromObject(typeof(Voucher_Mov), Giftcard.Movimenti[0]);
            // Merging into the empty table copies the movement's columns and rows, so no schema
            // has to be declared in advance.
            dtTestata.Merge(dtTest);
            // The name is fixed after the merge so the table is stored as MOVIMENTO.
            dtTestata.TableName = "MOVIMENTO";

            // Each payment of the first movement is merged into PAGAMENTI. A null TipoPagamento
            // throws here, and an empty one yields a table with no columns or rows.
            foreach (Voucher_Pag movpag in Giftcard.Movimenti[0].TipoPagamento)
            {
                DataTable dtDett = DataUtils.GetDataTableFromObject(typeof(Voucher_Pag), movpag);
                dtDettaglio.Merge(dtDett);
            }


            dtDettaglio.TableName = "PAGAMENTI";

            ds.Tables.Add(dtGift);
            ds.Tables.Add(dtTestata);
            ds.Tables.Add(dtDettaglio);

            return ds;
        }

        /// <summary>
        /// One row per ElencoVoucher, all in ELENCOGIFT. An empty input gives an empty table.
        /// GetElencoVoucherFromDS is the matching reader.
        /// </summary>
        public virtual DataSet GetDSFromElencoVoucher(List<ElencoVoucher> elencoGiftcard)
        {

            DataSet ds = new DataSet();

            DataTable dtGiftElenco = new DataTable();
            dtGiftElenco.TableName = "ELENCOGIFT";

            foreach (ElencoVoucher ef in elencoGiftcard)
            {
                DataTable dtGift = DataUtils.GetDataTableFromObject(typeof(ElencoVoucher), ef);
                dtGiftElenco.Merge(dtGift);
            }
            dtGiftElenco.TableName = "ELENCOGIFT";

            ds.Tables.Add(dtGiftElenco);

            return ds;
        }


        /// <summary>
        /// Same pattern for MovimentoVoucher, read back by GetElencoMovimVoucherFromDS.
        /// </summary>
        public virtual DataSet GetDSFromElencoMovimVoucher(List<MovimentoVoucher> elencoGiftcard)
        {

            DataSet ds = new DataSet();

            DataTable dtGiftElenco = new DataTable();
            dtGiftElenco.TableName = "ELENCOGIFT";

            foreach (MovimentoVoucher ef in elencoGiftcard)
            {
                DataTable dtGift = DataUtils.GetDataTableFromObject(typeof(MovimentoVoucher), ef);
                dtGiftElenco.Merge(dtGift);
            }
            dtGiftElenco.TableName = "ELENCOGIFT";

            ds.Tables.Add(dtGiftElenco);

            return ds;
        }

        /// <summary>
        /// Same pattern for Voucher_Mov, read back by GetVoucherUsateFromDS. Because every list
        /// writer uses ELENCOGIFT, the element type is the only thing that tells these DataSets
        /// apart.
        /// </summary>
        public virtual DataSet GetDSFromUtilizzoVoucher(List<Voucher_Mov> elencoGiftcardUsate)
        {

            DataSet ds = new DataSet();

            DataTable dtGiftElenco = new DataTable();
            dtGiftElenco.TableName = "ELENCOGIFT";

            foreach (Voucher_Mov ef in elencoGiftcardUsate)
            {
                DataTable dtGift = DataUtils.GetDataTableFromObject(typeof(Voucher_Mov), ef);
                dtGiftElenco.Merge(dtGift);
            }
            dtGiftElenco.TableName = "ELENCOGIFT";

            ds.Tables.Add(dtGiftElenco);

            return ds;
        }



        public virtual List<Voucher_Mov> GetVoucherUsateFromDS(DataSet ds)
        {
            Voucher_Mov vm = new Voucher_Mov();

            List<Voucher_Mov> voucher_mov = new List<Voucher_Mov>();

            // A missing ELENCOGIFT table gives null here, and the Rows access in the loop throws.
            DataTable elencoGif = ds.Tables["ELENCOGIFT"];

            DataRow dr;

            DataTable dt = new DataTable();

            for (int j = 0; j < elencoGif.Rows.Count; j++)
            {
                // Clone brings the columns without rows, and ImportRow copies row j in, so each
                // DataUtils call maps exactly one row. Two rows produce two Voucher_Mov objects in
                // row order.
                dt = elencoGif.Clone();
                dr = elencoGif.Rows[j];
                dt.ImportRow(dr);
                vm = (Voucher_Mov)DataUtils.GetObjectFormDataTable(typeof(Voucher_Mov), dt);
                voucher_mov.Add(vm);
            }

            return voucher_mov;
        }

        /// <summary>
        /// Row-by-row reader for ElencoVoucher, built the same way as GetVoucherUsateFromDS.
        /// </summary>
        public virtual List<ElencoVoucher> GetElencoVoucherFromDS(DataSet ds)
        {
            ElencoVoucher vm = new ElencoVoucher();
            List<ElencoVoucher> elencoGiftcard = new List<ElencoVoucher>();

            DataTable elencoGif = ds.Tables["ELENCOGIFT"];

            DataRow dr;

            DataTable dt = new DataTable();

            for (int j = 0; j < elencoGif.Rows.Count; j++)
            {
                dt = elencoGif.Clone();
                dr = elencoGif.Rows[j];
                dt.ImportRow(dr);
                vm = (ElencoVoucher)DataUtils.GetObjectFormDataTable(typeof(ElencoVoucher), dt);
                elencoGiftcard.Add(vm);
            }

            return elencoGiftcard;
        }

        /// <summary>
        /// Row-by-row reader for MovimentoVoucher, built the same way as GetVoucherUsateFromDS.
        /// </summary>
        public virtual List<MovimentoVoucher> GetElencoMovimVoucherFromDS(DataSet ds)
        {
            MovimentoVoucher vm = new MovimentoVoucher();
            List<MovimentoVoucher> elencoGiftcard = new List<MovimentoVoucher>();

            DataTable elencoGif = ds.Tables["ELENCOGIFT"];

            DataRow dr;

            DataTable dt = new DataTable();

            for (int j = 0; j < elencoGif.Rows.Count; j++)
            {
                dt = elencoGif.Clone();
                dr = elencoGif.Rows[j];
                dt.ImportRow(dr);
                vm = (MovimentoVoucher)DataUtils.GetObjectFormDataTable(typeof(MovimentoVoucher), dt);
                elencoGiftcard.Add(vm);
            }

            return elencoGiftcard;
        }

        /// <summary>
        /// The inverse of GetDSFromVoucher. It needs all three tables and at least one MOVIMENTO
        /// row.
        /// </summary>
        public virtual Voucher GetVoucherFromDS(DataSet ds)
        {
            Voucher Giftcard = new Voucher();
            Voucher_Mov vm = new Voucher_Mov();
            List<Voucher_Mov> movimenti = new List<Voucher_Mov>();
            Voucher_Pag vp = new Voucher_Pag();
            List<Voucher_Pag> tipopagamento = new List<Voucher_Pag>();

            DataTable dtGift = ds.Tables["GIFTCARD"];
            DataTable dtTestata = ds.Tables["MOVIMENTO"];
            DataTable dtDettaglio = ds.Tables["PAGAMENTI"];

            // GIFTCARD is handed to DataUtils whole rather than row by row.
            Giftcard = (Voucher)DataUtils.GetObjectFormDataTable(typeof(Voucher), dtGift);

            DataRow dr;

            DataTable dt = new DataTable();

            dt = dtTestata.Clone();
            // Reading only row 0 matches the writer, which stores one movement. An empty MOVIMENTO
            // throws IndexOutOfRangeException.
            dr = dtTestata.Rows[0];
            dt.ImportRow(dr);
            vm = (Voucher_Mov)DataUtils.GetObjectFormDataTable(typeof(Voucher_Mov), dt);
            movimenti.Add(vm);

            // Each PAGAMENTI row becomes one Voucher_Pag. Zero rows leave the list empty.
            for (int j = 0; j < dtDettaglio.Rows.Count; j++)
            {
                dt = dtDettaglio.Clone();
                dr = dtDettaglio.Rows[j];
                dt.ImportRow(dr);
                vp = (Voucher_Pag)DataUtils.GetObjectFormDataTable(typeof(Voucher_Pag), dt);
                tipopagamento.Add(vp);
            }


            Giftcard.Movimenti = movimenti;
            // Index 0 exists because Movimenti was assigned a one-item list on the line above.
            Giftcard.Movimenti[0].TipoPagamento = tipopagamento;

            return Giftcard;
        }


        /// <summary>
        /// Writes a lone movement as MOVIMENTO plus PAGAMENTI, without the GIFTCARD table, for
        /// GetVoucherMovFromDS to read.
        /// </summary>
        public virtual DataSet GetDSFromVoucherMov(Voucher_Mov Giftcard)
        {
            DataSet ds = new DataSet();

            DataTable dtTestata = new DataTable();
            dtTestata.TableName = "MOVIMENTO";

            DataTable dtDettaglio = new DataTable();
            dtTestata.TableName = "PAGAMENTI";

            DataTable dtTest = DataUtils.GetDataTableFromObject(typeof(Voucher_Mov), Giftcard);
            dtTestata.Merge(dtTest);
            dtTestata.TableName = "MOVIMENTO";

            foreach (Voucher_Pag movpag in Giftcard.TipoPagamento)
            {
                DataTable dtDett = DataUtils.GetDataTableFromObject(typeof(Voucher_Pag), movpag);
                dtDettaglio.Merge(dtDett);
            }


            dtDettaglio.TableName = "PAGAMENTI";


            ds.Tables.Add(dtTestata);
            ds.Tables.Add(dtDettaglio);

            return ds;
        }

        /// <summary>
        /// Reads row 0 of MOVIMENTO and every PAGAMENTI row. A missing table or an empty MOVIMENTO
        /// throws.
        /// </summary>
        public virtual Voucher_Mov GetVoucherMovFromDS(DataSet ds)
        {
            Voucher_Mov vm = new Voucher_Mov();
            Voucher_Pag vp = new Voucher_Pag();
            List<Voucher_Pag> tipopagamento = new List<Voucher_Pag>();
            DataTable dtTestata = ds.Tables["MOVIMENTO"];
            DataTable dtDettaglio = ds.Tables["PAGAMENTI"];

            DataRow dr;

            DataTable dt = new DataTable();

            dt = dtTestata.Clone();
            dr = dtTestata.Rows[0];
            dt.ImportRow(dr);
            vm = (Voucher_Mov)DataUtils.GetObjectFormDataTable(typeof(Voucher_Mov), dt);

            for (int j = 0; j < dtDettaglio.Rows.Count; j++)
            {
                dt = dtDettaglio.Clone();
                dr = dtDettaglio.Rows[j];
                dt.ImportRow(dr);
                vp = (Voucher_Pag)DataUtils.GetObjectFormDataTable(typeof(Voucher_Pag), dt);
                tipopagamento.Add(vp);
            }
            vm.TipoPagamento = tipopagamento;

            return vm;
        }

        public virtual VoucherInfo GetVoucherInfoFromDS(DataSet ds)
        {
            DataTable dt = ds.Tables["GIFT_INFO"];
            // Only row 0 of GIFT_INFO is used. TIPOVOUCHER must equal "G" exactly, case included,
            // to give GIFTCARD; "g", "V" or an empty value all give VOUCHER. A DBNull in IMPORTO
            // or DATASCADENZA throws InvalidCastException. A DBNull ID becomes an empty string and
            // makes Int32.Parse throw FormatException. IdLocale is always 0.
            VoucherInfo info = new VoucherInfo
                {
                    TipoVoucher = dt.Rows[0]["TIPOVOUCHER"].ToString().Equals("G") ? TipoVoucher.GIFTCARD : TipoVoucher.VOUCHER,
                    Nome = dt.Rows[0]["NOME"].ToString(),
                    Cognome = dt.Rows[0]["COGNOME"].ToString(),
                    Importo = Convert.ToDouble(dt.Rows[0]["IMPORTO"]),
                    Barcode = dt.Rows[0]["BARCODE"].ToString(),
                    Note = dt.Rows[0]["NOTE"].ToString(),
                    DataScadenza = Convert.ToDateTime(dt.Rows[0]["DATASCADENZA"]),
                    ID = Int32.Parse(dt.Rows[0]["ID"].ToString()),
                    IdLocale = 0,
                };

            return info;
        }

        /// <summary>
        /// Verifica se il voucher è stato contabilizzato
        /// </summary>
        /// <returns>True se esiste almeno un movimento contabilizzato con importo positivo</returns>
        public bool IsContabilizzata(int id)
        {
            // The id is an int, so the concatenated text can only be digits and an optional minus
            // sign. Both this check and the giftcard check query the same PELBEVO_GIFTCARD tables.
            string sql = @"select COUNT(*) 
                           from PELBEVO_GIFTCARD gc
                           join PELBEVO_GIFTCARD_MOV gcm on gc.ID = gcm.ID_TESTATA
                           where gc.id = " + id.ToString() + " and IMPORTO > 0 and AGGCONT > 0";

            // The COUNT(*) result arrives as a boxed int, so the unboxing cast matches. Any
            // matching row makes the method return true.
            int retVal = (int)database.ExecuteScalar(CommandType.Text, sql);

            return retVal > 0;
        }
        #endregion
    }
}
#endregion
