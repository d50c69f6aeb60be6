/*
 * Exposes gift cards as a thin layer over VoucherBL: every public method converts gift card
 * objects into voucher objects, or back, and hands the real work to a VoucherBL bound to this
 * instance's database. Input goes through DataUtils.CopyObjectData with the nested lists left out,
 * and those lists are then converted item by item, because the gift card and voucher list types
 * differ. Queries pass TipoGift so that VoucherBL returns only vouchers of the gift card type. No
 * state is kept between calls apart from the two constants.
 */
using System;
using System.Collections.Generic;
using System.Data;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Gift card del server: sono voucher di tipo 'G' nelle stesse tabelle (PELBEVO_GIFTCARD, _MOV, _P), perciò il
    /// lavoro lo fa VoucherBL del server; qui si convertono gli oggetti GiftCard in quelli Voucher e ritorno.
    /// </summary>
    public class GiftCardBL : BaseBL
    {
        /// <summary>
        /// Passed as the display name to the VoucherBL calls that take one, and used in the
        /// not-found message of GetGiftCardById.
        /// </summary>
        private const string Nome = "Gift card";
        /// <summary>
        /// Computed once per process from TipoVoucher.GiftCard and passed as the type filter to
        /// every VoucherBL query that accepts one.
        /// </summary>
        private static readonly string TipoGift = VoucherBL.CodiceTipoVoucher(TipoVoucher.GiftCard);

        /// <summary>
        /// Fetches a VoucherBL from BLManager on every call and points it at this instance's
        /// database, so that gift card work runs against the same database this BL was given.
        /// </summary>
        private VoucherBL Voucher()
        {
            VoucherBL bl = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
            bl.SetDatabase(database);
            return bl;
        }

        /// <summary>
        /// Copies every member except Movimenti, then forces the type to GiftCard and the advance
        /// type to Nessuno whatever the caller sent. A null movement list becomes an empty one. The
        /// result is the value returned by VoucherBL.Emetti.
        /// </summary>
        public int EmettiGiftCard(GiftCard r_Tickket)
        {
            Voucher voucher = new Voucher();
            DataUtils.CopyObjectData(r_Tickket, voucher, DataUtils.MemberAccess, "Movimenti");
            voucher.TipoVoucher = TipoVoucher.GiftCard;
            voucher.TipoAcconto = TipoAccontoFinanziario.Nessuno;
            voucher.Movimenti = r_Tickket.Movimenti == null ? new List<Voucher_Mov>() : r_Tickket.Movimenti.ConvertAll(AMovimentoVoucher);
            return Voucher().Emetti(voucher, Nome);
        }

        public List<ElencoGiftCard> GetElencoGiftCard(long numCard, DateTime dataDa, DateTime dataA)
        {
            // The four range overloads differ only in codUffEsterno (null when it is not given)
            // and in the flag, which is true in the SoloConResiduo variants. The fifth argument is
            // always null and the advance type is always Nessuno.
            return AElencoGift(Voucher().GetElenco(numCard, dataDa, dataA, null, null, TipoAccontoFinanziario.Nessuno, false, TipoGift));
        }

        public List<ElencoGiftCard> GetElencoGiftCard(long numCard, DateTime dataDa, DateTime dataA, string codUffEsterno)
        {
            return AElencoGift(Voucher().GetElenco(numCard, dataDa, dataA, codUffEsterno, null, TipoAccontoFinanziario.Nessuno, false, TipoGift));
        }

        public List<ElencoGiftCard> GetElencoGiftCardSoloConResiduo(long numCard, DateTime dataDa, DateTime dataA)
        {
            return AElencoGift(Voucher().GetElenco(numCard, dataDa, dataA, null, null, TipoAccontoFinanziario.Nessuno, true, TipoGift));
        }

        public List<ElencoGiftCard> GetElencoGiftCardSoloConResiduo(long numCard, DateTime dataDa, DateTime dataA, string codUffEsterno)
        {
            return AElencoGift(Voucher().GetElenco(numCard, dataDa, dataA, codUffEsterno, null, TipoAccontoFinanziario.Nessuno, true, TipoGift));
        }

        /// <summary>
        /// The ID-list overloads differ only in the second argument, which is passed through as
        /// given (null here).
        /// </summary>
        public List<ElencoGiftCard> GetElencoGiftCard(List<int> iDList)
        {
            return AElencoGift(Voucher().GetElencoById(iDList, null, TipoGift));
        }

        public List<ElencoGiftCard> GetElencoGiftCard(List<int> iDList, string p1)
        {
            return AElencoGift(Voucher().GetElencoById(iDList, p1, TipoGift));
        }

        public ElencoGiftCard GetGiftCardByCodPredef(string codPredef)
        {
            // Wraps the single result in a one-item list so it can reuse AElencoGift, then takes
            // element 0.
            return AElencoGift(new List<ElencoVoucher> { Voucher().GetByCodPredef(codPredef, null, TipoGift, Nome) })[0];
        }

        public GiftCard GetGiftCardById(int idGift)
        {
            // GetVoucherById loads a voucher of any type. The check that follows makes a voucher
            // of another type look like a missing gift card.
            Voucher voucher = Voucher().GetVoucherById(idGift);
            if (voucher.TipoVoucher != TipoVoucher.GiftCard)
                throw new Exception(Nome + " " + idGift + " non trovata");
            GiftCard card = new GiftCard();
            // Movimenti is left out of the member copy because its item type differs. It is
            // rebuilt below: each movement is copied without TipoPagamento, and its payments are
            // then copied one by one into GiftCard_Pag.
            DataUtils.CopyObjectData(voucher, card, DataUtils.MemberAccess, "Movimenti");
            card.Movimenti = voucher.Movimenti.ConvertAll(mov =>
            {
                GiftCard_Mov m = new GiftCard_Mov();
                DataUtils.CopyObjectData(mov, m, DataUtils.MemberAccess, "TipoPagamento");
                m.TipoPagamento = mov.TipoPagamento.ConvertAll(pag =>
                {
                    GiftCard_Pag p = new GiftCard_Pag();
                    DataUtils.CopyObjectData(pag, p);
                    return p;
                });
                return m;
            });
            return card;
        }

        public List<MovimentoGiftCard> GetEstrattoContoGiftCard(List<int> iDList)
        {
            return AMovimentiGift(Voucher().GetEstrattoConto(iDList, TipoGift));
        }

        public List<MovimentoGiftCard> GetEstrattoContoGiftCardByNumCard(long numCard)
        {
            return AMovimentiGift(Voucher().GetEstrattoContoByNumCard(numCard, TipoGift));
        }

        public List<MovimentoGiftCard> GetMovimentiByUID(List<string> uIDList)
        {
            // Unlike the other movement queries, this one passes no type filter, so it returns
            // whatever movements VoucherBL finds for the given UIDs.
            return AMovimentiGift(Voucher().GetMovimentiByUID(uIDList));
        }

        public int InserisciMovimentoGiftCard(GiftCard_Mov r)
        {
            return Voucher().InserisciMovimento(AMovimentoVoucher(r), Nome);
        }

        public List<int> UsaGiftCard(List<GiftCard_Mov> r)
        {
            // Every movement is converted with AMovimentoVoucher before the whole list goes to
            // VoucherBL.Usa. The IDs come back from Usa.
            return Voucher().Usa(r.ConvertAll(AMovimentoVoucher), Nome);
        }

        /// <summary>
        /// I tipi di gift card del negozio (PELBEVO_GIFTCARD_TIPO, TipoVoucher 'G').
        /// </summary>
        public DataTable GetTipiGiftCard(string codUfficio)
        {
            // The third argument is always null here. The type filter limits the result to gift
            // card types.
            return Voucher().GetTipi(codUfficio, TipoGift, null);
        }

        public bool AnnullaGiftCardByID(int iD)
        {
            return Voucher().Annulla(iD);
        }

        public DataTable GetGiftCardInfoById(int id, int type)
        {
            return Voucher().GetInfo(id, type, Nome);
        }

        public bool EliminaUtilizzoGiftCardByUIDUtilizzo(string uidUtilizzo)
        {
            return Voucher().EliminaUtilizzo(uidUtilizzo);
        }

        /// <summary>
        /// Reverse of the conversion in GetGiftCardById. When TipoPagamento is null it is not
        /// converted, so the new Voucher_Mov keeps its own default list.
        /// </summary>
        private static Voucher_Mov AMovimentoVoucher(GiftCard_Mov mov)
        {
            Voucher_Mov m = new Voucher_Mov();
            DataUtils.CopyObjectData(mov, m, DataUtils.MemberAccess, "TipoPagamento");
            if (mov.TipoPagamento != null)
            {
                m.TipoPagamento = mov.TipoPagamento.ConvertAll(pag =>
                {
                    Voucher_Pag p = new Voucher_Pag();
                    DataUtils.CopyObjectData(pag, p);
                    return p;
                });
            }
            return m;
        }

        /// <summary>
        /// One-to-one copy that keeps order and count. An empty list gives an empty list.
        /// </summary>
        private static List<ElencoGiftCard> AElencoGift(List<ElencoVoucher> elenco)
        {
            return elenco.ConvertAll(v =>
            {
                ElencoGiftCard e = new ElencoGiftCard();
                DataUtils.CopyObjectData(v, e);
                return e;
            });
        }

        /// <summary>
        /// Same one-to-one copy as AElencoGift, for statement lines.
        /// </summary>
        private static List<MovimentoGiftCard> AMovimentiGift(List<MovimentoVoucher> elenco)
        {
            return elenco.ConvertAll(v =>
            {
                MovimentoGiftCard m = new MovimentoGiftCard();
                DataUtils.CopyObjectData(v, m);
                return m;
            });
        }
    }
}
