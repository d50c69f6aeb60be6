/*
 * Computes on-hand and available stock for items with and without sizes, plus batches and serials,
 * from the stock tables and from cash movements with AGGMAG = -1. GetGiazenzaByItem and
 * GetGiacenzaByItemSenzaTaglie are the two base readers; both add
 * GetMovimentiCassaNonContabilizzati to the stored quantity. GetDisponibilita picks between them
 * through HaTaglie, and CheckGiacenza, GetDTCheckOrdine and the table builders call it once per
 * item, size or row. The horizontal grids run the pivot text of
 * GetQueryGiacenzaArticoloOrizzontale, whose size columns come from the first item's scale. The
 * stock history replays the movement list of GetQueryGiacenzaDettaglio in memory.
 */
namespace BelvaTro.BusinessLayer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;

    using Common.Data;
    using BusinessObjects;

    /// <summary>
    /// Giacenze e disponibilità degli articoli (con e senza taglie), lotti e seriali, letti da SAP (OITW, OINM/OIVL
    /// con il dettaglio per taglia PELBEVO_OINM_ANA, OIBT, OSRN/OSRQ) e dai movimenti di cassa non ancora
    /// contabilizzati (PELBEVO_VEN_R, PELBEVO_CVIS_R con AGGMAG = -1).
    /// </summary>
    public partial class ArticoliBL
    {
        #region GIACENZE

        /// <summary>
        /// Giacenza di una taglia di un articolo in un magazzino: carichi meno scarichi SAP della taglia; con
        /// consideraListeEM anche le vendite, i resi e i conti visione di cassa non ancora contabilizzati.
        /// </summary>
        public virtual decimal GetGiazenzaByItem(string itemcode, int indtag, string whscode, bool consideraListeEM)
        {
            // Each OIVL movement is matched to its per-IndTag detail rows through TransSeq =
            // TransNum, and InQty - OutQty is summed; ISNULL makes an item with no movements read
            // as 0 rather than NULL.
            string qry = @"SELECT ISNULL(SUM(a.InQty - a.OutQty), 0) AS Qta
                           FROM OIVL m WITH (NOLOCK)
                           JOIN PELBEVO_OINM_ANA a WITH (NOLOCK) ON a.TransNum = m.TransSeq
                           WHERE m.ItemCode = @ItemCode AND a.loccode = @WhsCode AND a.IndTag = @IndTag";
            decimal qta = 0;
            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                database.AddInParameter(cmd, "ItemCode", DbType.String, itemcode);
                database.AddInParameter(cmd, "WhsCode", DbType.String, whscode);
                database.AddInParameter(cmd, "IndTag", DbType.Int32, indtag);
                // Only the stored movements are in qta at this point; the cash rows are added
                // below only on request.
                qta = DataUtils.ReadDecimal(database.ExecuteScalar(cmd));
            }
            // With consideraListeEM false the result ignores every cash row, so a sale not yet
            // posted still counts as stock.
            if (consideraListeEM)
            {
                // Passing the real indtag limits the cash rows to the same IndTag, so both parts
                // of the sum refer to one size.
                qta += GetMovimentiCassaNonContabilizzati(itemcode, indtag, whscode);
            }
            return qta;
        }

        /// <summary>
        /// Giacenza di un articolo senza taglie in un magazzino: giacenza SAP (OITW) più i movimenti di cassa non
        /// ancora contabilizzati.
        /// </summary>
        public decimal GetGiacenzaByItemSenzaTaglie(string itemCode, string whsCode)
        {
            decimal qta = 0;
            // The quantity comes from the scalar database function SYS_getGiacenzaMagazzino, read
            // in one round trip.
            using (DbCommand cmd = database.GetSqlStringCommand("SELECT dbo.SYS_getGiacenzaMagazzino(@ItemCode, @WhsCode) AS Qta"))
            {
                database.AddInParameter(cmd, "ItemCode", DbType.String, itemCode);
                database.AddInParameter(cmd, "WhsCode", DbType.String, whsCode);
                qta = DataUtils.ReadDecimal(database.ExecuteScalar(cmd));
            }
            // indtag -1 turns off the IndTag filter in GetMovimentiCassaNonContabilizzati, so cash
            // rows of every size of the item are added.
            return qta + GetMovimentiCassaNonContabilizzati(itemCode, -1, whsCode);
        }

        /// <summary>
        /// Disponibilità di un articolo in un magazzino. Con una taglia (indTag >= 0) di un articolo a taglie è la
        /// giacenza della taglia; senza taglie è la giacenza meno la quantità impegnata negli ordini SAP (OITW).
        /// </summary>
        public decimal GetDisponibilita(string itemCode, string whsCode, int indTag)
        {
            // HaTaglie costs one extra query, and it runs only when a size was given; an indTag of
            // -1 sends even a sized item down the no-size path below.
            if (indTag >= 0 && HaTaglie(itemCode))
            {
                // On the sized path the committed quantity is not subtracted, because IsCommited
                // in OITW is held per item and warehouse, not per IndTag.
                return GetGiazenzaByItem(itemCode, indTag, whsCode, true);
            }
            decimal impegnato = 0;
            // SUM with ISNULL returns 0 when the item has no OITW row for the warehouse.
            using (DbCommand cmd = database.GetSqlStringCommand("SELECT ISNULL(SUM(IsCommited), 0) FROM OITW WITH (NOLOCK) WHERE ItemCode = @ItemCode AND WhsCode = @WhsCode"))
            {
                database.AddInParameter(cmd, "ItemCode", DbType.String, itemCode);
                database.AddInParameter(cmd, "WhsCode", DbType.String, whsCode);
                impegnato = DataUtils.ReadDecimal(database.ExecuteScalar(cmd));
            }
            // Example: a stock of 10 with cash rows of -2 gives 8, and with 3 committed the method
            // returns 5; the result can go negative.
            return GetGiacenzaByItemSenzaTaglie(itemCode, whsCode) - impegnato;
        }

        /// <summary>
        /// Verifica la quantità richiesta rispetto alla disponibilità: restituisce la quantità che si può
        /// prelevare, cioè la richiesta se disponibile, altrimenti solo la disponibilità (0 se non ce n'è).
        /// </summary>
        public decimal CheckGiacenza(string itemCode, int indTag, string whsCode, decimal quantity)
        {
            // One call to GetDisponibilita, so the same size rule applies: with indTag >= 0 on a
            // sized item the committed quantity is not deducted.
            decimal disponibile = GetDisponibilita(itemCode, whsCode, indTag);
            // A negative availability is clamped to 0, so the method never returns less than 0.
            if (disponibile < 0)
            {
                disponibile = 0;
            }
            // Example: 5 requested against 3 available returns 3; against -2 available it returns
            // 0; 2 requested against 3 returns 2.
            return quantity <= disponibile ? quantity : disponibile;
        }

        /// <summary>
        /// Giacenza nel magazzino degli articoli delle referenze (o dei codici) passate: una riga per taglia degli
        /// articoli a taglie, una riga per gli articoli senza taglie.
        /// </summary>
        public DataTable GetDTGiacenza(string[] references, object magazzino)
        {
            // Convert.ToString turns a null magazzino into an empty string, which is then used as
            // the warehouse code.
            string whscode = Convert.ToString(magazzino);
            DataTable dt = NuovaTabellaGiacenza();
            // A null or empty array returns the empty table with its columns, and no query runs.
            if (references == null || references.Length == 0)
            {
                return dt;
            }
            // The same @ref0..@refN parameters appear in both IN lists, so a value matches either
            // as a REFERENZA or as an ItemCode; the LEFT JOIN keeps items that have no
            // PELBEVO_OITM_S1 row when they match by code.
            string qry = @"SELECT o.ItemCode, o.ItemName, s.REFERENZA, s.CodTagOpe FROM OITM o WITH (NOLOCK)
                           LEFT JOIN PELBEVO_OITM_S1 s WITH (NOLOCK) ON s.ItemCode = o.ItemCode
                           WHERE s.REFERENZA IN (" + ListaParametri("ref", references.Length) + @")
                              OR o.ItemCode IN (" + ListaParametri("ref", references.Length) + @")
                           ORDER BY o.ItemCode";
            // Rows are collected first and processed after the reader closes, so the stock queries
            // of AggiungiGiacenzaArticolo never run while this reader is still open.
            var articoli = new List<string[]>();
            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                for (int i = 0; i < references.Length; i++)
                {
                    database.AddInParameter(cmd, "ref" + i, DbType.String, references[i]);
                }
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        articoli.Add(new[] { DataUtils.ReadString(dr["ItemCode"]), DataUtils.ReadString(dr["ItemName"], false, true),
                            DataUtils.ReadString(dr["REFERENZA"], false, true), DataUtils.ReadString(dr["CodTagOpe"], false, true) });
                    }
                }
            }
            foreach (string[] art in articoli)
            {
                // Each item costs at least one query for its sizes and one or more stock queries,
                // so the runtime grows with the number of items and sizes.
                AggiungiGiacenzaArticolo(dt, art[0], art[1], art[2], art[3], whscode);
            }
            return dt;
        }

        /// <summary>
        /// Giacenza di tutti gli articoli presenti in un magazzino (una riga per taglia degli articoli a taglie).
        /// </summary>
        public DataTable GetDTGiacenzaMagazzino(string whscode)
        {
            DataTable dt = NuovaTabellaGiacenza();
            // Only items with an OITW row for the warehouse and InvntItem = 'Y' are read; OITM is
            // an inner join, S1 stays optional.
            string qry = @"SELECT w.ItemCode, o.ItemName, s.REFERENZA, s.CodTagOpe FROM OITW w WITH (NOLOCK)
                           JOIN OITM o WITH (NOLOCK) ON o.ItemCode = w.ItemCode
                           LEFT JOIN PELBEVO_OITM_S1 s WITH (NOLOCK) ON s.ItemCode = w.ItemCode
                           WHERE w.WhsCode = @WhsCode AND o.InvntItem = 'Y'
                           ORDER BY w.ItemCode";
            var articoli = new List<string[]>();
            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                database.AddInParameter(cmd, "WhsCode", DbType.String, whscode);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        articoli.Add(new[] { DataUtils.ReadString(dr["ItemCode"]), DataUtils.ReadString(dr["ItemName"], false, true),
                            DataUtils.ReadString(dr["REFERENZA"], false, true), DataUtils.ReadString(dr["CodTagOpe"], false, true) });
                    }
                }
            }
            // Runs after the reader closes, for the same reason as in GetDTGiacenza.
            foreach (string[] art in articoli)
            {
                AggiungiGiacenzaArticolo(dt, art[0], art[1], art[2], art[3], whscode);
            }
            // Solo gli articoli con giacenza
            foreach (DataRow row in dt.Select("Giacenza = 0"))
            {
                dt.Rows.Remove(row);
            }
            return dt;
        }

        /// <summary>
        /// Verifica la disponibilità delle righe di un ordine (ItemCode, IndTag, Qta) nel magazzino: aggiunge a ogni
        /// riga la disponibilità (GIACENZA) e se la quantità richiesta è disponibile (DISPONIBILE Y/N).
        /// </summary>
        public DataTable GetDTCheckOrdine(byte[] vendArts, object magazzino)
        {
            string whscode = Convert.ToString(magazzino);
            // The zipped bytes must unpack to a table with ItemCode and Qta columns; IndTag is
            // optional.
            DataTable dt = DataUtils.GetDataTableFromZipBytes(vendArts);
            dt.Columns.Add("GIACENZA", typeof(decimal));
            dt.Columns.Add("DISPONIBILE", typeof(string));
            // Without an IndTag column every row is checked as an item without sizes.
            bool conTaglia = dt.Columns.Contains("IndTag");
            foreach (DataRow row in dt.Rows)
            {
                // A missing or DBNull IndTag becomes -1, which sends GetDisponibilita down the
                // no-size path that deducts committed stock.
                int indtag = conTaglia && row["IndTag"] != DBNull.Value ? Convert.ToInt32(row["IndTag"]) : -1;
                decimal disponibile = GetDisponibilita(Convert.ToString(row["ItemCode"]), whscode, indtag);
                row["GIACENZA"] = disponibile;
                // Example: Qta 2 against an availability of 1.5 gives "N"; Qta equal to the
                // availability gives "Y". The availability is not clamped at 0 here, unlike in
                // CheckGiacenza.
                row["DISPONIBILE"] = Convert.ToDecimal(row["Qta"]) <= disponibile ? "Y" : "N";
            }
            return dt;
        }

        /// <summary>
        /// Giacenza per taglia degli articoli, un magazzino per riga e una colonna per misura (la scala taglie del
        /// primo articolo), con il totale.
        /// </summary>
        public virtual DataTable GetDTGiacenzaArticoloOrizzontale(string[] itemCodes)
        {
            // itemCodes must hold at least one code, because the size columns come from the scale
            // of the first item only.
            DataTable taglie = GetTaglieArticolo(itemCodes[0]);
            DataTable dt = new DataTable();
            dt.Columns.Add("Magazzino", typeof(string));
            dt.Columns.Add("DesMagazzino", typeof(string));
            dt.Columns.Add("ItemCode", typeof(string));
            // The empty warehouse list together with colori false makes the query read every
            // warehouse.
            RiempiOrizzontale(dt, taglie, itemCodes, new List<string>(), false, "Totale");
            return dt;
        }

        /// <summary>
        /// Giacenza per taglia degli articoli nei magazzini abilitati all'utente, con colore e descrizione colore.
        /// </summary>
        public virtual DataTable GetDTGiacenzaArticoloOrizzontale(string[] itemCodes, string users)
        {
            DataTable taglie = GetTaglieArticolo(itemCodes[0]);
            DataTable dt = new DataTable();
            dt.Columns.Add("Warehouse", typeof(string));
            dt.Columns.Add("WarehouseName", typeof(string));
            dt.Columns.Add("ItemCode", typeof(string));
            dt.Columns.Add("Color", typeof(string));
            dt.Columns.Add("Descr. Color", typeof(string));
            // With no warehouses for the user the table keeps only its five fixed columns, with no
            // size or Total columns.
            List<string> magazzini = GetMagazziniUtente(users);
            if (magazzini.Count > 0)
            {
                // colori true also sets NoMagOK to false, so the query is always limited to the
                // user's warehouses.
                RiempiOrizzontale(dt, taglie, itemCodes, magazzini, true, "Total");
            }
            return dt;
        }

        /// <summary>
        /// Giacenza per taglia di un articolo nei magazzini abilitati all'utente.
        /// </summary>
        public DataTable GetDTGiacenzaArticolo(string itemCode, string user)
        {
            // Delegates to the user overload, so the result uses the English column names and
            // carries the colour columns.
            return GetDTGiacenzaArticoloOrizzontale(new[] { itemCode }, user);
        }

        /// <summary>
        /// Giacenza degli articoli senza taglie, un magazzino per riga.
        /// </summary>
        public DataTable GetDTGiacenzaArticoloOrizzontaleSenzaTaglie(string[] itemCodes)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Magazzino", typeof(string));
            dt.Columns.Add("DesMagazzino", typeof(string));
            dt.Columns.Add("ItemCode", typeof(string));
            dt.Columns.Add("Totale", typeof(decimal));
            // A null warehouse list keeps every OITW row of the items.
            RiempiSenzaTaglie(dt, itemCodes, null);
            return dt;
        }

        /// <summary>
        /// Giacenza degli articoli senza taglie nei magazzini abilitati all'utente.
        /// </summary>
        public DataTable GetDTGiacenzaArticoloOrizzontaleSenzaTaglie(string[] itemCodes, string user)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Warehouse", typeof(string));
            dt.Columns.Add("WarehouseName", typeof(string));
            dt.Columns.Add("ItemCode", typeof(string));
            dt.Columns.Add("Total", typeof(decimal));
            // With no warehouses for the user no query runs and the table stays empty.
            List<string> magazzini = GetMagazziniUtente(user);
            if (magazzini.Count > 0)
            {
                RiempiSenzaTaglie(dt, itemCodes, magazzini);
            }
            return dt;
        }

        /// <summary>
        /// Dati di giacenza SAP degli articoli senza taglie in un magazzino: giacenza, impegnato, ordinato e
        /// disponibile.
        /// </summary>
        public DataTable GetDatiGiacenzaByItemListSenzaTaglie(string[] itemCodes, string whscode)
        {
            DataTable dt = new DataTable();
            // A null or empty array returns a table with no columns at all, not the column set of
            // the query.
            if (itemCodes == null || itemCodes.Length == 0)
            {
                return dt;
            }
            // Disponibile is OnHand - IsCommited as stored in OITW; no cash rows are added here,
            // unlike in GetDisponibilita.
            string qry = @"SELECT o.ItemCode, o.ItemName, w.WhsCode, w.OnHand, w.IsCommited, w.OnOrder,
                                  w.OnHand - w.IsCommited AS Disponibile
                           FROM OITM o WITH (NOLOCK)
                           JOIN OITW w WITH (NOLOCK) ON w.ItemCode = o.ItemCode
                           WHERE w.WhsCode = @WhsCode AND o.ItemCode IN (" + ListaParametri("item", itemCodes.Length) + @")
                           ORDER BY o.ItemCode";
            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                database.AddInParameter(cmd, "WhsCode", DbType.String, whscode);
                for (int i = 0; i < itemCodes.Length; i++)
                {
                    database.AddInParameter(cmd, "item" + i, DbType.String, itemCodes[i]);
                }
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    // DataTable.Load takes its column names and types from the reader.
                    dt.Load(dr);
                }
            }
            return dt;
        }

        /// <summary>
        /// Query della giacenza per taglia (Magazzino, ItemCode, una colonna TgN per taglia della scala del primo
        /// articolo, Totale): movimenti SAP per taglia e movimenti di cassa non contabilizzati. Con NoMagOK e nessun
        /// magazzino legge tutti i magazzini.
        /// </summary>
        public virtual string GetQueryGiacenzaArticoloOrizzontale(string[] ItemCodes, List<string> WhsCodes, bool NoMagOK)
        {
            // ItemCodes must not be empty; only the first item's scale produces the TgN columns,
            // while Totale sums every IndTag, so for other items it matches the sum of the columns
            // only when all their sizes lie in that scale.
            DataTable taglie = GetTaglieArticolo(ItemCodes[0]);
            // The returned text carries no parameters, so item and warehouse codes are inlined as
            // quoted literals passed through EscapeSql.
            string items = string.Join(", ", ItemCodes.Select(i => "'" + EscapeSql(i) + "'"));
            // The union brings all sources to the same shape: stock movements, cash lines with
            // TipRiga 'V' as exits, lines with TipRiga 'R' as entries, and PELBEVO_CVIS_R lines
            // with stato 'A' as exits.
            string query = @" with temp as (
                        select * from (
                            select m.ItemCode, a.loccode as Magazzino, a.InQty as Entrate, a.OutQty as Uscite, a.IndTag as Indtag
                            from oivl m with (nolock) join pelbevo_oinm_ana a with (nolock) on a.TransNum = m.TransSeq
                            union all
                            select r.ItemCode, t.CodMag as Magazzino, 0 as Entrate, Qta as Uscite, r.INDTAG as Indtag
                            from pelbevo_ven_r r with (nolock) join pelbevo_ven_t t with (nolock) on t.ID = r.ID_TESTATA
                            where TipRiga = 'V' AND r.AGGMAG = -1
                            union all
                            select r.ItemCode, t.CodMag as Magazzino, Qta as Entrate, 0 as Uscite, r.INDTAG as Indtag
                            from pelbevo_ven_r r with (nolock) join pelbevo_ven_t t with (nolock) on t.ID = r.ID_TESTATA
                            where TipRiga = 'R' AND r.AGGMAG = -1
                            union all
                            select r.ItemCode, t.CodMag as Magazzino, 0 as Entrate, Qta as Uscite, r.INDTAG as Indtag
                            from pelbevo_Cvis_r r with (nolock) join pelbevo_Cvis_t t with (nolock) on t.Id_locale = r.Id_Locale
                            where r.AGGMAG = -1 AND r.stato = 'A'
                        ) A
                        where itemcode in (" + items + ") ";
            // The warehouse filter is skipped only when NoMagOK is true and the list is empty;
            // with NoMagOK false and an empty list the filter becomes IN (''), which matches only
            // a blank warehouse code.
            if (!NoMagOK || WhsCodes.Count > 0)
            {
                query += " and Magazzino in ('" + string.Join("', '", WhsCodes.Select(EscapeSql)) + "') ";
            }
            query += " ) select Magazzino, ItemCode ";
            foreach (DataRow t in taglie.Rows)
            {
                // The outer SUM collapses the per-IndTag rows of the inner query into one row per
                // item and warehouse; SUM skips the NULLs left by the CASE.
                query += ", SUM([Tg" + t["INDTAG"] + "]) as [Tg" + t["INDTAG"] + "] ";
            }
            query += ", SUM(Totale) as Totale from ( select ItemCode, Magazzino ";
            foreach (DataRow t in taglie.Rows)
            {
                // Example: IndTag 2 with 5 in and 1 out gives an inner row with [Tg2] = 4 and NULL
                // in every other TgN column, so the outer sum for [Tg2] is 4.
                query += ", CASE WHEN Indtag = " + t["INDTAG"] + " THEN SUM(Entrate - Uscite) END AS [Tg" + t["INDTAG"] + "] ";
            }
            // The inner query groups by Indtag as well, so each CASE sees exactly one IndTag per
            // group and can compare it against a constant.
            query += @", SUM(Entrate - Uscite) as Totale from temp group by ItemCode, Magazzino, Indtag ) as x
                        group by ItemCode, Magazzino order by Magazzino ";
            return query;
        }

        /// <summary>
        /// Query dei movimenti di un articolo (@Item) in un magazzino (@WhsCode), per taglia: documenti SAP del
        /// giornale di magazzino e scontrini, resi e conti visione di cassa non contabilizzati. Colonne: ItemCode,
        /// TipoDoc, objtype, Causale, Num_Doc, CodiceBP, DescrizioneBP, Data_reg, Magazzino, Misura, Segno, Qta,
        /// PrezzoUni, Indtag, Docentry.
        /// </summary>
        public virtual string GetQueryGiacenzaDettaglio()
        {
            // This method is virtual and SituazioneStock calls it only for sized items, so an
            // override changes only that path; items without sizes always go through
            // QueryDettaglioSAP.
            return QueryDettaglioSAP();
        }

        /// <summary>
        /// Movimenti SAP e di cassa di un articolo in un magazzino (la query di GetQueryGiacenzaDettaglio di questa
        /// classe, usata così com'è per gli articoli senza taglie).
        /// </summary>
        private static string QueryDettaglioSAP()
        {
            // The filter on @Item and @WhsCode sits outside the union, so every branch is read
            // first and filtered afterwards; both parameters must be added by the caller.
            return @" select * from (
                        select m.ItemCode, 'Documento SAP' as TipoDoc, cast(m.TransType as nvarchar(20)) as objtype,
                            isnull(m.Comments, '') as Causale, m.BASE_REF as Num_Doc, isnull(m.CardCode, '') as CodiceBP,
                            isnull(c.CardName, '') as DescrizioneBP, m.DocDate as Data_reg, m.Warehouse as Magazzino,
                            isnull(tg.Misura, '') as Misura,
                            case when isnull(a.InQty, m.InQty) - isnull(a.OutQty, m.OutQty) >= 0 then '+' else '-' end as Segno,
                            abs(isnull(a.InQty, m.InQty) - isnull(a.OutQty, m.OutQty)) as Qta,
                            abs(isnull(m.Price, 0)) as PrezzoUni, isnull(a.IndTag, 0) as Indtag, m.TransNum as Docentry
                        from OINM m with (nolock)
                        left outer join PELBEVO_OINM_ANA a with (nolock) on a.TransNum = m.TransNum
                        left outer join OCRD c with (nolock) on c.CardCode = m.CardCode
                        left outer join PELBEVO_OITM_S1 S1 with (nolock) on S1.ItemCode = m.ItemCode
                        left outer join PELBEVO_TAGLIE tg with (nolock) on tg.CodTagOpe = S1.CodTagOpe and tg.IndTag = a.IndTag
                        union all
                        select r.ItemCode, 'Scontrini' as TipoDoc, '0' as objtype, '' as Causale, cast(NUMSCO as nvarchar(20)) as Num_Doc,
                            isnull(cast(t.NumCard as nvarchar(15)), '') as CodiceBP, isnull(t.Nome + t.Cognome, '') as DescrizioneBP,
                            t.DatSco as Data_reg, t.CodMag as Magazzino, isnull(tg.Misura, '') as Misura, '-' as Segno, Qta as Qta,
                            abs(r.UNITPRICE) as PrezzoUni, r.INDTAG as Indtag, t.ID_LOCALE as Docentry
                        from pelbevo_ven_r r with (nolock)
                        left outer join pelbevo_ven_t t with (nolock) on t.ID = r.ID_TESTATA
                        left outer join PELBEVO_OITM_S1 S1 with (nolock) on S1.ItemCode = r.ItemCode
                        left outer join PELBEVO_TAGLIE tg with (nolock) on tg.CodTagOpe = S1.CodTagOpe and tg.IndTag = r.IndTag
                        where TipRiga = 'V' AND r.AGGMAG = -1
                        union all
                        select r.ItemCode, 'Reso Cliente' as TipoDoc, '0' as objtype, '' as Causale, cast(NUMSCO as nvarchar(20)) as Num_Doc,
                            isnull(cast(t.NumCard as nvarchar(15)), '') as CodiceBP, isnull(t.Nome + t.Cognome, '') as DescrizioneBP,
                            t.DatSco as Data_reg, t.CodMag as Magazzino, isnull(tg.Misura, '') as Misura, '+' as Segno, Qta as Qta,
                            abs(r.UNITPRICE) as PrezzoUni, r.INDTAG as Indtag, t.ID_LOCALE as Docentry
                        from pelbevo_ven_r r with (nolock)
                        left outer join pelbevo_ven_t t with (nolock) on t.ID = r.ID_TESTATA
                        left outer join PELBEVO_OITM_S1 S1 with (nolock) on S1.ItemCode = r.ItemCode
                        left outer join PELBEVO_TAGLIE tg with (nolock) on tg.CodTagOpe = S1.CodTagOpe and tg.IndTag = r.IndTag
                        where TipRiga = 'R' AND r.AGGMAG = -1
                        union all
                        select r.ItemCode, 'Conto. Vis.' as TipoDoc, '0' as objtype, '' as Causale, cast(NUMSCO as nvarchar(20)) as Num_Doc,
                            isnull(cast(t.NumCard as nvarchar(15)), '') as CodiceBP, isnull(t.Nome + t.Cognome, '') as DescrizioneBP,
                            t.DatSco as Data_reg, t.CodMag as Magazzino, isnull(tg.Misura, '') as Misura, '-' as Segno, Qta as Qta,
                            abs(r.UNITPRICE) as PrezzoUni, r.INDTAG as Indtag, t.ID_LOCALE as Docentry
                        from pelbevo_Cvis_r r with (nolock)
                        left outer join pelbevo_Cvis_t t with (nolock) on t.Id_locale = r.Id_Locale
                        left outer join PELBEVO_OITM_S1 S1 with (nolock) on S1.ItemCode = r.ItemCode
                        left outer join PELBEVO_TAGLIE tg with (nolock) on tg.CodTagOpe = S1.CodTagOpe and tg.IndTag = r.IndTag
                        where r.AGGMAG = -1 AND r.stato = 'A'
                    ) A
                    where ItemCode = @Item and Magazzino = @WhsCode ";
        }

        /// <summary>
        /// Situazione stock di un articolo a taglie in un magazzino tra due date: per ogni misura una riga di saldo
        /// dei movimenti precedenti a DataDa, poi i movimenti del periodo con entrate e uscite.
        /// </summary>
        public virtual DataTable GetDTSituazioneStock(string itemcode, string whscode, bool ListeAttivate, bool Totali, DateTime DataDa, DateTime DataA)
        {
            // Delegates with conTaglie true, which groups the opening balance by Indtag and fills
            // Misura and IndTag on every row.
            return SituazioneStock(itemcode, whscode, DataDa, DataA, true);
        }

        /// <summary>
        /// Situazione stock di un articolo senza taglie in un magazzino tra due date: una riga di saldo dei
        /// movimenti precedenti a DataDa, poi i movimenti del periodo.
        /// </summary>
        public DataTable GetDTSituazioneStockSenzaTaglie(string itemcode, string whscode, bool liste, bool p3, DateTime dataDa, DateTime dataA)
        {
            // conTaglie false makes every opening movement fall into one group with key 0, and
            // leaves Misura empty and IndTag 0 on the output rows.
            return SituazioneStock(itemcode, whscode, dataDa, dataA, false);
        }

        #endregion

        #region LOTTI E SERIALI

        /// <summary>
        /// Lotti di un articolo in un magazzino con quantità residua (un lotto preciso se BatchNum è indicato).
        /// </summary>
        public List<InfoLotto> GetInfoLotto(InfoLotto infoLotto)
        {
            var lista = new List<InfoLotto>();
            // Quantity > 0 leaves out exhausted batches, and the ordering returns the oldest
            // InDate first.
            string qry = @"SELECT ItemCode, BatchNum, WhsCode, Quantity, InDate, ExpDate, CreateDate FROM OIBT WITH (NOLOCK)
                           WHERE ItemCode = @ItemCode AND WhsCode = @WhsCode AND Quantity > 0";
            // The BatchNum filter is added to the text only when a batch is given.
            if (!string.IsNullOrEmpty(infoLotto.BatchNum))
            {
                qry += " AND BatchNum = @BatchNum";
            }
            qry += " ORDER BY InDate, BatchNum";
            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                database.AddInParameter(cmd, "ItemCode", DbType.String, infoLotto.ItemCode);
                database.AddInParameter(cmd, "WhsCode", DbType.String, infoLotto.WhsCode);
                // The parameter is always added, using an empty string for a null BatchNum, and it
                // has no effect when the filter was not added to the text.
                database.AddInParameter(cmd, "BatchNum", DbType.String, infoLotto.BatchNum ?? "");
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        lista.Add(new InfoLotto
                        {
                            ItemCode = DataUtils.ReadString(dr["ItemCode"]),
                            BatchNum = DataUtils.ReadString(dr["BatchNum"]),
                            WhsCode = DataUtils.ReadString(dr["WhsCode"]),
                            Quantity = DataUtils.ReadDecimal(dr["Quantity"]),
                            InDate = DataUtils.ReadDateTime(dr["InDate"]),
                            ExpDate = DataUtils.ReadDateTime(dr["ExpDate"]),
                            CreateDate = DataUtils.ReadDateTime(dr["CreateDate"])
                        });
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Seriali di un articolo presenti in un magazzino.
        /// </summary>
        public List<InfoSeriale> GetInfoSeriale(string itemCode, string whsCode)
        {
            var lista = new List<InfoSeriale>();
            // Serials are matched to their per-warehouse quantity through ItemCode and SysNumber;
            // serials with no quantity left in the warehouse are skipped.
            string qry = @"SELECT n.ItemCode, n.DistNumber, q.WhsCode, q.Quantity, n.CreateDate
                           FROM OSRN n WITH (NOLOCK)
                           JOIN OSRQ q WITH (NOLOCK) ON q.ItemCode = n.ItemCode AND q.SysNumber = n.SysNumber
                           WHERE n.ItemCode = @ItemCode AND q.WhsCode = @WhsCode AND q.Quantity > 0
                           ORDER BY n.DistNumber";
            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                database.AddInParameter(cmd, "ItemCode", DbType.String, itemCode);
                database.AddInParameter(cmd, "WhsCode", DbType.String, whsCode);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        lista.Add(new InfoSeriale
                        {
                            ItemCode = DataUtils.ReadString(dr["ItemCode"]),
                            DistNumber = DataUtils.ReadString(dr["DistNumber"]),
                            WhsCode = DataUtils.ReadString(dr["WhsCode"]),
                            Quantity = DataUtils.ReadDecimal(dr["Quantity"]),
                            CreateDate = DataUtils.ReadDateTime(dr["CreateDate"])
                        });
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Vero se il seriale dell'articolo è presente nel magazzino.
        /// </summary>
        public bool CheckSeriale(string itemcode, string whscode, string seriale)
        {
            // Counts matching serials with a positive quantity in the warehouse; any count above 0
            // means present.
            string qry = @"SELECT COUNT(*) FROM OSRN n WITH (NOLOCK)
                           JOIN OSRQ q WITH (NOLOCK) ON q.ItemCode = n.ItemCode AND q.SysNumber = n.SysNumber
                           WHERE n.ItemCode = @ItemCode AND n.DistNumber = @Seriale AND q.WhsCode = @WhsCode AND q.Quantity > 0";
            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                database.AddInParameter(cmd, "ItemCode", DbType.String, itemcode);
                database.AddInParameter(cmd, "Seriale", DbType.String, seriale);
                database.AddInParameter(cmd, "WhsCode", DbType.String, whscode);
                return Convert.ToInt32(database.ExecuteScalar(cmd)) > 0;
            }
        }

        #endregion

        #region SUPPORTO GIACENZE

        /// <summary>
        /// Vendite (-), resi (+) e conti visione aperti (-) di cassa non ancora contabilizzati (AGGMAG = -1) di un
        /// articolo in un magazzino; di una sola taglia se indtag >= 0.
        /// </summary>
        protected decimal GetMovimentiCassaNonContabilizzati(string itemcode, int indtag, string whscode)
        {
            // Each branch wraps its SUM in ISNULL, so the union always yields two rows and the
            // outer SUM never sees NULL. @IndTag < 0 turns off the size filter.
            string qry = @"SELECT ISNULL(SUM(Qta), 0) AS Qta FROM (
                            SELECT ISNULL(SUM(CASE WHEN TIPRIGA = 'V' THEN -QTA WHEN TIPRIGA = 'R' THEN QTA ELSE 0 END), 0) AS Qta
                            FROM PELBEVO_VEN_R WITH (NOLOCK)
                            WHERE ITEMCODE = @ItemCode AND (@IndTag < 0 OR INDTAG = @IndTag) AND AGGMAG = -1 AND CODMAG = @WhsCode
                            UNION ALL
                            SELECT ISNULL(SUM(-QTA), 0) AS Qta
                            FROM PELBEVO_CVIS_R WITH (NOLOCK)
                            WHERE ITEMCODE = @ItemCode AND (@IndTag < 0 OR INDTAG = @IndTag) AND AGGMAG = -1 AND STATO = 'A' AND CODMAG = @WhsCode
                           ) AS A";
            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                database.AddInParameter(cmd, "ItemCode", DbType.String, itemcode);
                database.AddInParameter(cmd, "IndTag", DbType.Int32, indtag);
                database.AddInParameter(cmd, "WhsCode", DbType.String, whscode);
                // Example: a sale of 2, a return of 1 and an open PELBEVO_CVIS_R line of 1 give -2
                // + 1 - 1 = -2.
                return DataUtils.ReadDecimal(database.ExecuteScalar(cmd));
            }
        }

        /// <summary>
        /// Vero se l'articolo ha una scala taglie (CodTagOpe con almeno una misura).
        /// </summary>
        protected bool HaTaglie(string itemcode)
        {
            // Runs the full scale query of GetTaglieArticolo and only counts its rows; an item
            // with no S1 row, or whose CodTagOpe has no rows in PELBEVO_TAGLIE, has no sizes.
            return GetTaglieArticolo(itemcode).Rows.Count > 0;
        }

        /// <summary>
        /// Misure della scala taglie di un articolo (INDTAG, MISURA).
        /// </summary>
        protected DataTable GetTaglieArticolo(string itemcode)
        {
            // Ordered by INDTAG, which sets the column order of the horizontal grids; the INDTAG
            // and MISURA names are read by RiempiOrizzontale and AggiungiGiacenzaArticolo.
            string qry = @"SELECT f.INDTAG, f.MISURA FROM PELBEVO_OITM_S1 b WITH (NOLOCK)
                           JOIN PELBEVO_TAGLIE f WITH (NOLOCK) ON f.CodTagOpe = b.CodTagOpe
                           WHERE b.ItemCode = @ItemCode ORDER BY f.INDTAG";
            DataTable dt = new DataTable();
            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                database.AddInParameter(cmd, "ItemCode", DbType.String, itemcode);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    dt.Load(dr);
                }
            }
            return dt;
        }

        /// <summary>
        /// Magazzini abilitati a un utente (PELBEVO_RETAIL_WHS).
        /// </summary>
        protected List<string> GetMagazziniUtente(string user)
        {
            var magazzini = new List<string>();
            // DISTINCT prevents the same warehouse from appearing twice in the IN list or in the
            // filter of RiempiSenzaTaglie.
            using (DbCommand cmd = database.GetSqlStringCommand("SELECT DISTINCT WhsCode FROM PELBEVO_RETAIL_WHS WITH (NOLOCK) WHERE UserCode = @user ORDER BY WhsCode"))
            {
                database.AddInParameter(cmd, "user", DbType.String, user);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        magazzini.Add(DataUtils.ReadString(dr["WhsCode"]));
                    }
                }
            }
            return magazzini;
        }

        private static string ListaParametri(string nome, int quanti)
        {
            return string.Join(", ", Enumerable.Range(0, quanti).Select(i => "@" + nome + i));
        }

        /// <summary>
        /// Column order matters, because AggiungiGiacenzaArticolo fills rows by position through
        /// Rows.Add.
        /// </summary>
        private static DataTable NuovaTabellaGiacenza()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ItemCode", typeof(string));
            dt.Columns.Add("ItemName", typeof(string));
            dt.Columns.Add("Referenza", typeof(string));
            dt.Columns.Add("IndTag", typeof(int));
            dt.Columns.Add("Misura", typeof(string));
            dt.Columns.Add("WhsCode", typeof(string));
            dt.Columns.Add("Giacenza", typeof(decimal));
            return dt;
        }

        /// <summary>
        /// Adds one row per size of the item, or a single row when it has none; an empty codtagope
        /// skips the scale query entirely.
        /// </summary>
        private void AggiungiGiacenzaArticolo(DataTable dt, string itemcode, string itemname, string referenza, string codtagope, string whscode)
        {
            DataTable taglie = string.IsNullOrEmpty(codtagope) ? new DataTable() : GetTaglieArticolo(itemcode);
            if (taglie.Rows.Count == 0)
            {
                // Items without sizes get IndTag 0 and an empty Misura, and their stock includes
                // cash rows of every IndTag.
                dt.Rows.Add(itemcode, itemname, referenza, 0, "", whscode, GetGiacenzaByItemSenzaTaglie(itemcode, whscode));
                return;
            }
            foreach (DataRow t in taglie.Rows)
            {
                int indtag = Convert.ToInt32(t["INDTAG"]);
                // Each sized row costs two queries: the stored movements and the cash rows of that
                // IndTag.
                dt.Rows.Add(itemcode, itemname, referenza, indtag, Convert.ToString(t["MISURA"]), whscode,
                    GetGiazenzaByItem(itemcode, indtag, whscode, true));
            }
        }

        /// <summary>
        /// Riempie la tabella orizzontale dalla query di GetQueryGiacenzaArticoloOrizzontale: una colonna per misura e
        /// il totale; con colori aggiunge colore e descrizione colore dell'articolo.
        /// </summary>
        private void RiempiOrizzontale(DataTable dt, DataTable taglie, string[] itemCodes, List<string> magazzini, bool colori, string colTotale)
        {
            // Columns take their names from MISURA, so the values in the scale must be distinct
            // and must not clash with the fixed column names or colTotale, otherwise Columns.Add
            // throws.
            foreach (DataRow t in taglie.Rows)
            {
                dt.Columns.Add(Convert.ToString(t["MISURA"]), typeof(decimal));
            }
            dt.Columns.Add(colTotale, typeof(decimal));
            var nomi = GetNomiMagazzini();
            DataTable giacenze = new DataTable();
            // The query reads all warehouses only when colori is false and magazzini is empty,
            // which is the case of the first overload.
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, GetQueryGiacenzaArticoloOrizzontale(itemCodes, magazzini, !colori)))
            {
                giacenze.Load(dr);
            }
            foreach (DataRow g in giacenze.Rows)
            {
                string whs = Convert.ToString(g["Magazzino"]);
                string item = Convert.ToString(g["ItemCode"]);
                DataRow row = dt.NewRow();
                // Positional writes rely on the callers adding the warehouse, warehouse name and
                // ItemCode columns first, in that order.
                row[0] = whs;
                // A warehouse missing from OWHS gets an empty name rather than an error.
                row[1] = nomi.TryGetValue(whs, out string nome) ? nome : "";
                row[2] = item;
                if (colori)
                {
                    // One extra query per output row; the colour is looked up per item, not per
                    // warehouse.
                    string[] colore = GetColoreArticolo(item);
                    row["Color"] = colore[0];
                    row["Descr. Color"] = colore[1];
                }
                foreach (DataRow t in taglie.Rows)
                {
                    // Each size column is read from the matching [TgN] column of the pivot by the
                    // same INDTAG, which keeps the two in step.
                    row[Convert.ToString(t["MISURA"])] = DataUtils.ReadDecimal(g["Tg" + t["INDTAG"]]);
                }
                row[colTotale] = DataUtils.ReadDecimal(g["Totale"]);
                dt.Rows.Add(row);
            }
        }

        /// <summary>
        /// Lists the item and warehouse pairs that exist in OITW and adds one row for each pair,
        /// carrying the stock with cash rows included.
        /// </summary>
        private void RiempiSenzaTaglie(DataTable dt, string[] itemCodes, List<string> magazzini)
        {
            var nomi = GetNomiMagazzini();
            string qry = @"SELECT ItemCode, WhsCode FROM OITW WITH (NOLOCK) WHERE ItemCode IN (" + ListaParametri("item", itemCodes.Length) + @")
                           ORDER BY WhsCode, ItemCode";
            var righe = new List<string[]>();
            using (DbCommand cmd = database.GetSqlStringCommand(qry))
            {
                for (int i = 0; i < itemCodes.Length; i++)
                {
                    database.AddInParameter(cmd, "item" + i, DbType.String, itemCodes[i]);
                }
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        righe.Add(new[] { DataUtils.ReadString(dr["WhsCode"]), DataUtils.ReadString(dr["ItemCode"]) });
                    }
                }
            }
            // A null list keeps every warehouse; otherwise the user's list filters the rows in
            // memory after the query.
            foreach (string[] r in righe.Where(r => magazzini == null || magazzini.Contains(r[0])))
            {
                // Each row costs two queries, one for the database function and one for the cash
                // rows.
                dt.Rows.Add(r[0], nomi.TryGetValue(r[0], out string nome) ? nome : "", r[1], GetGiacenzaByItemSenzaTaglie(r[1], r[0]));
            }
        }

        /// <summary>
        /// Maps every warehouse code to its name; the indexer assignment lets a repeated code
        /// overwrite the earlier one instead of throwing.
        /// </summary>
        private Dictionary<string, string> GetNomiMagazzini()
        {
            var nomi = new Dictionary<string, string>();
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, "SELECT WhsCode, WhsName FROM OWHS WITH (NOLOCK)"))
            {
                while (dr.Read())
                {
                    nomi[DataUtils.ReadString(dr["WhsCode"])] = DataUtils.ReadString(dr["WhsName"], false, true);
                }
            }
            return nomi;
        }

        /// <summary>
        /// Returns COLORE and Col_Forn of the item's first S1 row, or two empty strings when the
        /// item has no S1 row.
        /// </summary>
        private string[] GetColoreArticolo(string itemcode)
        {
            using (DbCommand cmd = database.GetSqlStringCommand("SELECT ISNULL(COLORE, '') AS Colore, ISNULL(Col_Forn, '') AS ColForn FROM PELBEVO_OITM_S1 WITH (NOLOCK) WHERE ItemCode = @ItemCode"))
            {
                database.AddInParameter(cmd, "ItemCode", DbType.String, itemcode);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        return new[] { DataUtils.ReadString(dr["Colore"]), DataUtils.ReadString(dr["ColForn"]) };
                    }
                }
            }
            return new[] { "", "" };
        }

        /// <summary>
        /// Situazione stock dai movimenti di GetQueryGiacenzaDettaglio: saldo precedente a dataDa (per misura se
        /// conTaglie) e movimenti del periodo, in ordine di data.
        /// </summary>
        private DataTable SituazioneStock(string itemcode, string whscode, DateTime dataDa, DateTime dataA, bool conTaglie)
        {
            DataTable movimenti = new DataTable();
            // Both query texts expect @Item and @WhsCode; the whole history of the item in the
            // warehouse is loaded and then split by date in memory.
            using (DbCommand cmd = database.GetSqlStringCommand(conTaglie ? GetQueryGiacenzaDettaglio() : QueryDettaglioSAP()))
            {
                database.AddInParameter(cmd, "Item", DbType.String, itemcode);
                database.AddInParameter(cmd, "WhsCode", DbType.String, whscode);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    movimenti.Load(dr);
                }
            }
            DataTable dt = new DataTable();
            dt.Columns.Add("ItemCode", typeof(string));
            dt.Columns.Add("Tipo_Doc", typeof(string));
            dt.Columns.Add("ObjType", typeof(string));
            dt.Columns.Add("Causale", typeof(string));
            dt.Columns.Add("Num_Doc", typeof(string));
            dt.Columns.Add("CodiceBP", typeof(string));
            dt.Columns.Add("DescrizioneBP", typeof(string));
            dt.Columns.Add("Data_reg", typeof(DateTime));
            dt.Columns.Add("Magazzino", typeof(string));
            dt.Columns.Add("Misura", typeof(string));
            dt.Columns.Add("Entrate", typeof(decimal));
            dt.Columns.Add("Uscite", typeof(decimal));
            dt.Columns.Add("PrezzoUni", typeof(decimal));
            dt.Columns.Add("IndTag", typeof(int));
            dt.Columns.Add("DocEntry", typeof(int));

            // The upper bound is the day after dataA, so movements at any time on dataA's own day
            // still fall inside the period; the time parts of both dates are dropped.
            DateTime da = dataDa.Date, a = dataA.Date.AddDays(1);
            // Turns Segno and the absolute Qta back into a signed quantity.
            Func<DataRow, decimal> netto = m => (DataUtils.ReadString(m["Segno"]) == "+" ? 1 : -1) * DataUtils.ReadDecimal(m["Qta"]);
            // Saldo dei movimenti precedenti al periodo (per misura con le taglie)
            var precedenti = movimenti.Rows.Cast<DataRow>().Where(m => DataUtils.ReadDateTime(m["Data_reg"]) < da)
                .GroupBy(m => conTaglie ? DataUtils.ReadInt(m["Indtag"]) : 0);
            foreach (var g in precedenti.OrderBy(g => g.Key))
            {
                // Example: earlier movements of +5, -2 and -7 give -4, written as Entrate 0 and
                // Uscite 4; a positive balance goes into Entrate instead.
                decimal saldo = g.Sum(netto);
                // The balance row is dated at the start of the period and takes its Misura from
                // the first movement of the group.
                dt.Rows.Add(itemcode, conTaglie ? "Saldo per misura" : "Saldo", "", "", "0", "", "", da, whscode,
                    conTaglie ? DataUtils.ReadString(g.First()["Misura"], false, true) : "", saldo >= 0 ? saldo : 0, saldo < 0 ? -saldo : 0, 0, g.Key, 0);
            }
            // Movements after dataA's day are never shown; ties on the same date are broken by
            // objtype and then by Num_Doc, both compared as strings.
            var periodo = movimenti.Rows.Cast<DataRow>()
                .Where(m => DataUtils.ReadDateTime(m["Data_reg"]) >= da && DataUtils.ReadDateTime(m["Data_reg"]) < a)
                .OrderBy(m => DataUtils.ReadDateTime(m["Data_reg"])).ThenBy(m => DataUtils.ReadString(m["objtype"])).ThenBy(m => DataUtils.ReadString(m["Num_Doc"]));
            foreach (DataRow m in periodo)
            {
                decimal qta = DataUtils.ReadDecimal(m["Qta"]);
                bool entrata = DataUtils.ReadString(m["Segno"]) == "+";
                // Values are passed in the same order the columns were added above; Magazzino is
                // always the requested warehouse, whatever the movement row holds.
                dt.Rows.Add(itemcode, DataUtils.ReadString(m["TipoDoc"]), DataUtils.ReadString(m["objtype"]), DataUtils.ReadString(m["Causale"], false, true),
                    DataUtils.ReadString(m["Num_Doc"], false, true), DataUtils.ReadString(m["CodiceBP"], false, true), DataUtils.ReadString(m["DescrizioneBP"], false, true),
                    DataUtils.ReadDateTime(m["Data_reg"]), whscode, conTaglie ? DataUtils.ReadString(m["Misura"], false, true) : "",
                    entrata ? qta : 0, entrata ? 0 : qta, DataUtils.ReadDecimal(m["PrezzoUni"]), conTaglie ? DataUtils.ReadInt(m["Indtag"]) : 0,
                    DataUtils.ReadInt(m["Docentry"]));
            }
            return dt;
        }

        #endregion
    }
}
