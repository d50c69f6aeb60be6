/*
 * Converts gift card objects to and from DataSets whose table names are fixed strings, so each
 * GetDSFrom writer has a FromDS reader that looks up the same names: GIFTCARD, MOVIMENTO and
 * PAGAMENTI for a single card or movement, and ELENCOGIFT for lists. Writers turn each object into
 * a DataTable through DataUtils and merge those tables into one table per name. Readers split a
 * table into one-row clones and pass each one to DataUtils to rebuild an object. Only the first
 * movement of a card goes through the DataSet. A separate SQL count tells whether a card has
 * posted movements with a positive amount.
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

namespace BelvaTro.BusinessLayer
{
    /// <summary>
    /// IsContabilizzata runs its query through the database member inherited from BaseBL.
    /// </summary>
    public class GiftCardBL:BaseBL
    {
         #region public methods

        /// <summary>
        /// Builds the three-table DataSet that GetGiftCardFromDS reads back. Giftcard and its
        /// Movimenti must be non-null and hold at least one movement, or the indexing of
        /// Movimenti[0] throws.
        /// </summary>
        public virtual DataSet GetDSFromGiftCard(GiftCard Giftcard)
        {
            DataSet ds = new DataSet();

            DataTable dtGift = DataUtils.GetDataTableFromObject(typeof(GiftCard), Giftcard);
            dtGift.TableName = "GIFTCARD";

            DataTable dtTestata = new DataTable();
            dtTestata.TableName = "MOVIMENTO";

            DataTable dtDettaglio = new DataTable();
            dtTestata.TableName = "PAGAMENTI";

            DataTable dtTest = DataUtils.GetDataTableFromObject(typeof(GiftCard_Mov), Giftcard.Movimenti[0]);
            // Merging into an empty DataTable adds the source's columns as well as its rows, so
            // the table takes on the movement's schema.
            dtTestata.Merge(dtTest);
            // The name is set after the merge, so the DataSet holds this table under MOVIMENTO,
            // the name the readers look up.
            dtTestata.TableName = "MOVIMENTO";

            // Only the first movement's payments are written. A null TipoPagamento throws in the
            // foreach. An empty one leaves PAGAMENTI with no columns and no rows, and the reader
            // turns that into an empty list.
            foreach (GiftCard_Pag movpag in Giftcard.Movimenti[0].TipoPagamento)
            {
                DataTable dtDett = DataUtils.GetDataTableFromObject(typeof(GiftCard_Pag), movpag);
                dtDettaglio.Merge(dtDett);
            }


            dtDettaglio.TableName = "PAGAMENTI";

            ds.Tables.Add(dtGift);
            ds.Tables.Add(dtTestata);
            ds.Tables.Add(dtDettaglio);

            return ds;
        }

        /// <summary>
        /// Each element becomes its own one-object table merged into ELENCOGIFT, so three entries
        /// give three rows under one schema, and an empty list gives an empty table.
        /// GetElencoGiftCardFromDS reads the result back.
        /// </summary>
        public virtual DataSet GetDSFromElencoGiftCard(List<ElencoGiftCard> elencoGiftcard)
        {

            DataSet ds = new DataSet();

            DataTable dtGiftElenco = new DataTable();
            dtGiftElenco.TableName = "ELENCOGIFT";

            foreach (ElencoGiftCard ef in elencoGiftcard)
            {
                DataTable dtGift = DataUtils.GetDataTableFromObject(typeof(ElencoGiftCard), ef);
                dtGiftElenco.Merge(dtGift);
            }
            dtGiftElenco.TableName = "ELENCOGIFT";

            ds.Tables.Add(dtGiftElenco);

            return ds;
        }


        /// <summary>
        /// Has the same shape as the method above, for MovimentoGiftCard elements.
        /// GetElencoMovimGiftCardFromDS reads the result back.
        /// </summary>
        public virtual DataSet GetDSFromElencoMovimGiftCard(List<MovimentoGiftCard> elencoGiftcard)
        {

            DataSet ds = new DataSet();

            DataTable dtGiftElenco = new DataTable();
            dtGiftElenco.TableName = "ELENCOGIFT";

            foreach (MovimentoGiftCard ef in elencoGiftcard)
            {
                DataTable dtGift = DataUtils.GetDataTableFromObject(typeof(MovimentoGiftCard), ef);
                dtGiftElenco.Merge(dtGift);
            }
            dtGiftElenco.TableName = "ELENCOGIFT";

            ds.Tables.Add(dtGiftElenco);

            return ds;
        }

        /// <summary>
        /// Writes GiftCard_Mov elements under ELENCOGIFT for GetGiftCardUsateFromDS. All list
        /// writers use that one name, so a reader must be paired with the writer of the same
        /// element type.
        /// </summary>
        public virtual DataSet GetDSFromUtilizzoGiftCard(List<GiftCard_Mov> elencoGiftcardUsate)
        {

            DataSet ds = new DataSet();

            DataTable dtGiftElenco = new DataTable();
            dtGiftElenco.TableName = "ELENCOGIFT";

            foreach (GiftCard_Mov ef in elencoGiftcardUsate)
            {
                DataTable dtGift = DataUtils.GetDataTableFromObject(typeof(GiftCard_Mov), ef);
                dtGiftElenco.Merge(dtGift);
            }
            dtGiftElenco.TableName = "ELENCOGIFT";

            ds.Tables.Add(dtGiftElenco);

            return ds;
        }



        public virtual List<GiftCard_Mov> GetGiftCardUsateFromDS(DataSet ds)
        {
            GiftCard_Mov vm = new GiftCard_Mov();

            List<GiftCard_Mov> giftcard_mov = new List<GiftCard_Mov>();

            // If the DataSet has no ELENCOGIFT table, the lookup returns null and the loop
            // condition throws.
            DataTable elencoGif = ds.Tables["ELENCOGIFT"];

            DataRow dr;

            DataTable dt = new DataTable();

            for (int j = 0; j < elencoGif.Rows.Count; j++)
            {
                // Clone copies only the columns, and ImportRow adds a copy of row j, so DataUtils
                // sees a one-row table on each pass. With 3 rows there are three calls, and the
                // list keeps row order.
                dt = elencoGif.Clone();
                dr = elencoGif.Rows[j];
                dt.ImportRow(dr);
                vm = (GiftCard_Mov)DataUtils.GetObjectFormDataTable(typeof(GiftCard_Mov), dt);
                giftcard_mov.Add(vm);
            }

            return giftcard_mov;
        }

        /// <summary>
        /// Reads ELENCOGIFT back into ElencoGiftCard objects one row at a time, as
        /// GetGiftCardUsateFromDS does.
        /// </summary>
        public virtual List<ElencoGiftCard> GetElencoGiftCardFromDS(DataSet ds)
        {
            ElencoGiftCard vm = new ElencoGiftCard();
            List<ElencoGiftCard> elencoGiftcard = new List<ElencoGiftCard>();

            DataTable elencoGif = ds.Tables["ELENCOGIFT"];

            DataRow dr;

            DataTable dt = new DataTable();

            for (int j = 0; j < elencoGif.Rows.Count; j++)
            {
                dt = elencoGif.Clone();
                dr = elencoGif.Rows[j];
                dt.ImportRow(dr);
                vm = (ElencoGiftCard)DataUtils.GetObjectFormDataTable(typeof(ElencoGiftCard), dt);
                elencoGiftcard.Add(vm);
            }

            return elencoGiftcard;
        }

        /// <summary>
        /// Reads ELENCOGIFT back into MovimentoGiftCard objects one row at a time, as
        /// GetGiftCardUsateFromDS does.
        /// </summary>
        public virtual List<MovimentoGiftCard> GetElencoMovimGiftCardFromDS(DataSet ds)
        {
            MovimentoGiftCard vm = new MovimentoGiftCard();
            List<MovimentoGiftCard> elencoGiftcard = new List<MovimentoGiftCard>();

            DataTable elencoGif = ds.Tables["ELENCOGIFT"];

            DataRow dr;

            DataTable dt = new DataTable();

            for (int j = 0; j < elencoGif.Rows.Count; j++)
            {
                dt = elencoGif.Clone();
                dr = elencoGif.Rows[j];
                dt.ImportRow(dr);
                vm = (MovimentoGiftCard)DataUtils.GetObjectFormDataTable(typeof(MovimentoGiftCard), dt);
                elencoGiftcard.Add(vm);
            }

            return elencoGiftcard;
        }

        /// <summary>
        /// Rebuilds a card from the three tables GetDSFromGiftCard writes. If any of the three
        /// names is missing, the lookup gives null and a later access throws.
        /// </summary>
        public virtual GiftCard GetGiftCardFromDS(DataSet ds)
        {
            GiftCard Giftcard = new GiftCard();
            GiftCard_Mov vm = new GiftCard_Mov();
            List<GiftCard_Mov> movimenti = new List<GiftCard_Mov>();
            GiftCard_Pag vp = new GiftCard_Pag();
            List<GiftCard_Pag> tipopagamento = new List<GiftCard_Pag>();

            DataTable dtGift = ds.Tables["GIFTCARD"];
            DataTable dtTestata = ds.Tables["MOVIMENTO"];
            DataTable dtDettaglio = ds.Tables["PAGAMENTI"];

            // The whole GIFTCARD table is passed at once, not split into rows.
            Giftcard = (GiftCard)DataUtils.GetObjectFormDataTable(typeof(GiftCard), dtGift);

            DataRow dr;

            DataTable dt = new DataTable();

            dt = dtTestata.Clone();
            // Only the first MOVIMENTO row is read, which matches the single movement the writer
            // stores. An empty table throws IndexOutOfRangeException.
            dr = dtTestata.Rows[0];
            dt.ImportRow(dr);
            vm = (GiftCard_Mov)DataUtils.GetObjectFormDataTable(typeof(GiftCard_Mov), dt);
            movimenti.Add(vm);

            // Every PAGAMENTI row becomes one payment, in row order.
            for (int j = 0; j < dtDettaglio.Rows.Count; j++)
            {
                dt = dtDettaglio.Clone();
                dr = dtDettaglio.Rows[j];
                dt.ImportRow(dr);
                vp = (GiftCard_Pag)DataUtils.GetObjectFormDataTable(typeof(GiftCard_Pag), dt);
                tipopagamento.Add(vp);
            }


            Giftcard.Movimenti = movimenti;
            // The payments hang on the single movement. Index 0 is safe because Movimenti was just
            // set to a one-item list.
            Giftcard.Movimenti[0].TipoPagamento = tipopagamento;

            return Giftcard;
        }


        /// <summary>
        /// Works like GetDSFromGiftCard but without the GIFTCARD table, for a movement on its own.
        /// GetGiftCardMovFromDS reads it back.
        /// </summary>
        public virtual DataSet GetDSFromGiftCardMov(GiftCard_Mov Giftcard)
        {
            DataSet ds = new DataSet();

            DataTable dtTestata = new DataTable();
            dtTestata.TableName = "MOVIMENTO";

            DataTable dtDettaglio = new DataTable();
            dtTestata.TableName = "PAGAMENTI";

            DataTable dtTest = DataUtils.GetDataTableFromObject(typeof(GiftCard_Mov), Giftcard);
            dtTestata.Merge(dtTest);
            dtTestata.TableName = "MOVIMENTO";

            foreach (GiftCard_Pag movpag in Giftcard.TipoPagamento)
            {
                DataTable dtDett = DataUtils.GetDataTableFromObject(typeof(GiftCard_Pag), movpag);
                dtDettaglio.Merge(dtDett);
            }


            dtDettaglio.TableName = "PAGAMENTI";


            ds.Tables.Add(dtTestata);
            ds.Tables.Add(dtDettaglio);

            return ds;
        }

        /// <summary>
        /// Needs both MOVIMENTO and PAGAMENTI, and at least one MOVIMENTO row.
        /// </summary>
        public virtual GiftCard_Mov GetGiftCardMovFromDS(DataSet ds)
        {
            GiftCard_Mov vm = new GiftCard_Mov();
            GiftCard_Pag vp = new GiftCard_Pag();
            List<GiftCard_Pag> tipopagamento = new List<GiftCard_Pag>();
            DataTable dtTestata = ds.Tables["MOVIMENTO"];
            DataTable dtDettaglio = ds.Tables["PAGAMENTI"];

            DataRow dr;

            DataTable dt = new DataTable();

            dt = dtTestata.Clone();
            dr = dtTestata.Rows[0];
            dt.ImportRow(dr);
            vm = (GiftCard_Mov)DataUtils.GetObjectFormDataTable(typeof(GiftCard_Mov), dt);

            for (int j = 0; j < dtDettaglio.Rows.Count; j++)
            {
                dt = dtDettaglio.Clone();
                dr = dtDettaglio.Rows[j];
                dt.ImportRow(dr);
                vp = (GiftCard_Pag)DataUtils.GetObjectFormDataTable(typeof(GiftCard_Pag), dt);
                tipopagamento.Add(vp);
            }
            vm.TipoPagamento = tipopagamento;

            return vm;
        }

        public virtual GiftCardInfo GetGiftCardInfoFromDS(DataSet ds)
        {
            DataTable dt = ds.Tables["GIFT_INFO"];
            GiftCardInfo info = new GiftCardInfo
                {
                    
                    Nome = dt.Rows[0]["NOME"].ToString(),
                    Cognome = dt.Rows[0]["COGNOME"].ToString(),
                    Importo = Convert.ToDouble(dt.Rows[0]["IMPORTO"]),
                    Barcode = dt.Rows[0]["BARCODE"].ToString(),
                    Note = dt.Rows[0]["NOTE"].ToString(),                    
                    IdLocale = 0,
                };

            return info;
        }
        
        /// <summary>
        /// Verifica se la giftcard è stata contabilizzata
        /// </summary>
        /// <returns>True se esiste almeno un movimento contabilizzato con importo positivo</returns>
        public bool IsContabilizzata(int id)
        {
            // Counts joined movement rows of the card with IMPORTO and AGGCONT both above zero.
            // For example, movements of 50 and -20, both with AGGCONT 1, count 1, so the result is
            // true.
            string sql = @"select COUNT(*) 
                           from PELBEVO_GIFTCARD gc
                           join PELBEVO_GIFTCARD_MOV gcm on gc.ID = gcm.ID_TESTATA
                           where gc.id = " + id.ToString() + " and IMPORTO > 0 and AGGCONT > 0";

            // COUNT(*) comes back as a boxed int, which is what makes the direct cast work.
            int retVal = (int)database.ExecuteScalar(CommandType.Text, sql);

            return retVal > 0;
        }
        #endregion
    }
}
