/*
 * Finds the promotion price and discounts that apply to one item. GetSvePrice is the entry point:
 * it calls GetSvePriceArt, which runs up to three queries through the inherited database, and only
 * when that returns null does it call GetSveGrp, which searches an in-memory list of group
 * promotions and may load a card through CardBL. Both lookups fill a FiltroSvendita with the
 * promotion id, code, subcode, discounts and net price. Both catch their own exceptions and return
 * null, so a failed lookup looks the same to the caller as no promotion.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common.Business;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Data;

using BelvaTro.BusinessObjects;

using BelvaTro.Common;
using BelvaTro.Common.DevExUtils;
using BelvaTro.Common.Logging;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace BelvaTro.BusinessLayer
{    
    /// <summary>
    /// The methods work only from their arguments and the inherited database member. GetSvePriceArt
    /// also adds to the inherited ValidationErrors when it fails.
    /// </summary>
    public class FiltroSvenditaBL : BaseBL
    {
        /// <summary>
        /// Item promotions take priority; group promotions are tried only when no item promotion
        /// matched.
        /// </summary>
        public FiltroSvendita GetSvePrice(DateTime dataRiferimento, string ItmCode, int indTg, List<SvenditaGruppo> ListaSveGrp, decimal qta, string mag, long numcard)
        {            
            FiltroSvendita result = null;
            
            result = GetSvePriceArt(dataRiferimento, ItmCode, indTg, qta, mag);
            // GetSvePriceArt returns null both when nothing matches and when it caught an error,
            // so a database failure also falls through to the group lookup.
            if(result == null)
            {
                // Only the item code, list and card reach the group lookup. dataRiferimento,
                // indTg, qta and mag are not passed, so they do not filter group promotions on
                // this path.
                result = GetSveGrp(ItmCode, ListaSveGrp, numcard);
            }

            return result;
        }

        /// <summary>
        /// Tries three lookups in order and stops at the first hit: the item with the exact size
        /// index, then quantity tiers, then the item with size index 0. Each query takes only its
        /// first row. Returns null when nothing matches or on error.
        /// </summary>
        public FiltroSvendita GetSvePriceArt(DateTime dataRiferimento, string ItmCode, int indTg, decimal qta, string pdv)
        {
            // All three stages share this value. A stage that reads a row overwrites it, and the
            // check after each stage uses it to decide whether the next stage runs.
            int id = -1;
            FiltroSvendita fsve = null;
            bool found = false;
            try
            {
                // The placeholder text is replaced before each execution; the parameters added
                // below are shared by all three queries.
                using (DbCommand cmd = this.database.GetSqlStringCommand("*"))
                {
                    // @indtag is used only by the first query and @qta only by the second. The
                    // date, item and pdv parameters are used by all three.
                    this.database.AddInParameter(cmd, "datanow", DbType.DateTime, dataRiferimento);
                    this.database.AddInParameter(cmd,"itemcode",DbType.String,ItmCode);
                    this.database.AddInParameter(cmd, "pdv", DbType.String, pdv);
                    this.database.AddInParameter(cmd, "indtag", DbType.Int32, indTg);
                    this.database.AddInParameter(cmd, "qta", DbType.Decimal, qta);

                    // Stage 1 looks for an item promotion of type 'A' that has a '99_ITM' row for
                    // the code. It must be active on dataRiferimento, have CodPdv equal to pdv or
                    // '-1', and match indTg exactly, with a missing INDTAG counted as 0. A row
                    // value overrides the header unless it is null or zero: header Sco1 20 with
                    // row SCO1 0 gives 20, and with row SCO1 30 gives 30.
                    cmd.CommandText = @"SELECT  
                                  A.ID, 
                                  A.Codice, 
                                  A.SottoCod, 
                                  A.Ordine, 
                                  A.DataIni, 
                                  A.DataFin, 
                                  CASE ISNULL(B.SCO1, 0) WHEN 0 THEN A.Sco1 ELSE B.SCO1 END AS SCO1,
                                  CASE ISNULL(B.SCO2, 0) WHEN 0 THEN A.Sco2 ELSE B.SCO2 END AS SCO2, 
                                  CASE ISNULL(B.PrzNetto, 0) WHEN 0 THEN A.PrzNetto ELSE B.PrzNetto END AS PrzNetto, 
                                  A.CodPdv, 
                                  A.TipoSvendita, 
                                  B.Tipo, 
                                  B.Codice 
                                  FROM 
                                  PELBEVO_SVEDETT_T AS A 
                                  JOIN 
                                  PELBEVO_SVEDETT_R AS B ON A.ID=B.ID_SCOGRP 
                                  WHERE 
                                   A.TipoSvendita='A' And B.Tipo='99_ITM' AND B.Codice=@itemcode 
                                   AND A.DataIni<=@datanow AND A.DataFin>=@datanow 
                                   AND (CodPdv=@pdv Or CodPdv='-1')
                                   AND isnull(B.INDTAG,0)=@indtag 
                                   ORDER BY A.Ordine ";
                    using (IDataReader dr = this.database.ExecuteReader(cmd))
                    {
                        // Only the first row, the one with the lowest Ordine, is used. The direct
                        // casts need non-null Codice, SottoCod, SCO1, SCO2 and PrzNetto; a DBNull
                        // there throws and lands in the catch below.
                        if (dr.Read())
                        {
                            fsve = new FiltroSvendita();
                            fsve.IdSve = dr["ID"].ToString();
                            fsve.CodSve = (string)dr["Codice"];
                            fsve.SubCodSve = (string)dr["SottoCod"];
                            fsve.AppliedSco1 = (decimal)dr["SCO1"];
                            fsve.AppliedSco2 = (decimal)dr["SCO2"];
                            fsve.Price= (decimal)dr["PrzNetto"];
                            // ID is parsed a second time as Int32 only for the found check, while
                            // IdSve keeps its string form.
                            id = Int32.Parse(dr["ID"].ToString());
                            
                        }
                    }

                    // id starts at -1, so found only becomes true when a row with a positive ID
                    // was read.
                    if (id > 0)
                        found = true;

                    if (!found)
                    {
                        // Stage 2 uses quantity tiers keyed only by item code, so the size index
                        // is ignored. A tier qualifies when its QTASCA is at most qta, and the
                        // largest qualifying tier wins. With tiers 1, 5 and 10, qta 7 selects the
                        // 5 tier and qta 0.5 selects none.
                        cmd.CommandText = @"SELECT 
                                     A.ID, A.Codice, A.SottoCod, A.Ordine, A.DataIni, A.DataFin, 
                                     CASE ISNULL(B.SCO1, 0) WHEN 0 THEN A.Sco1 ELSE B.SCO1 END AS SCO1, 
                                     CASE ISNULL(B.SCO2, 0) WHEN 0 THEN A.Sco2 ELSE B.SCO2 END AS SCO2, 
                                     CASE ISNULL(B.PrzNetto, 0) WHEN 0 THEN A.PrzNetto ELSE B.PrzNetto END AS PrzNetto, 
                                     A.CodPdv, A.TipoSvendita, B.ITEMCODE 
                                                     FROM 
                                     PELBEVO_SVEDETT_T AS A 
                                                     Join 
                                     PELBEVO_SVEDETT_sca AS B ON A.ID=B.ID_TESTATA 
                                                     WHERE 
                                      A.TipoSvendita='A'  AND B.ITEMCODE=@itemcode 
                                      AND A.DataIni<=@datanow AND A.DataFin>=@datanow  
                                      AND (CodPdv=@pdv Or CodPdv='-1') AND B.QTASCA <=@qta 
                                      ORDER BY B.QTASCA desc ";

                        using (IDataReader dr = this.database.ExecuteReader(cmd))
                        {
                            if (dr.Read())
                            {
                                fsve = new FiltroSvendita();
                                fsve.IdSve = dr["ID"].ToString();
                                fsve.CodSve = (string)dr["Codice"];
                                fsve.SubCodSve = (string)dr["SottoCod"];
                                fsve.AppliedSco1 = (decimal)dr["SCO1"];
                                fsve.AppliedSco2 = (decimal)dr["SCO2"];
                                fsve.Price = (decimal)dr["PrzNetto"];
                                id = Int32.Parse(dr["ID"].ToString());
                                
                            }
                        }

                        if (id > 0)
                            found = true;
                    }

                    //  n3 - promo ART ind tg = 0
                    if (!found)
                    {
                        // Stage 3 repeats stage 1 with the size index fixed at 0. An item
                        // promotion defined without a size therefore applies to any size that had
                        // no specific match and no qualifying quantity tier.
                        cmd.CommandText = @"SELECT 
                                    A.ID, 
                                    A.Codice, 
                                    A.SottoCod, 
                                    A.Ordine, 
                                    A.DataIni, 
                                    A.DataFin, 
                                    CASE ISNULL(B.SCO1, 0) WHEN 0 THEN A.Sco1 ELSE B.SCO1 END AS SCO1, 
                                    CASE ISNULL(B.SCO2, 0) WHEN 0 THEN A.Sco2 ELSE B.SCO2 END AS SCO2, 
                                    CASE ISNULL(B.PrzNetto, 0) WHEN 0 THEN A.PrzNetto ELSE B.PrzNetto END AS PrzNetto, 
                                    A.CodPdv, 
                                    A.TipoSvendita, 
                                    B.Tipo, 
                                    B.Codice 
                                    FROM 
                                    PELBEVO_SVEDETT_T AS A 
                                    JOIN 
                                    PELBEVO_SVEDETT_R AS B ON A.ID=B.ID_SCOGRP 
                                    WHERE 
                                     A.TipoSvendita='A' And B.Tipo='99_ITM' AND B.Codice=@itemcode 
                                     AND A.DataIni<=@datanow AND A.DataFin>=@datanow 
                                     AND (CodPdv=@pdv Or CodPdv='-1')
                                     AND isnull(B.INDTAG,0)=0 
                                     ORDER BY A.Ordine ";
                        using (IDataReader dr = this.database.ExecuteReader(cmd))
                        {
                            if (dr.Read())
                            {
                                fsve = new FiltroSvendita();
                                fsve.IdSve = dr["ID"].ToString();
                                fsve.CodSve = (string)dr["Codice"];
                                fsve.SubCodSve = (string)dr["SottoCod"];
                                fsve.AppliedSco1 = (decimal)dr["SCO1"];
                                fsve.AppliedSco2 = (decimal)dr["SCO2"];
                                fsve.Price = (decimal)dr["PrzNetto"];
                                id = Int32.Parse(dr["ID"].ToString());                                

                            }
                        }
                    }

                    if (id > 0)
                        found = true;
                }
            }
            catch (Exception ex)
            {
                // The error is recorded as SVE01 in ValidationErrors. fsve is cleared so that an
                // object left half-filled by a failing cast is not returned.
                ValidationErrors.Add(new ValidationError("SVE01", ex.Message));
                Logger.Error(ex);
                fsve = null;
            }

            // Holds the row from whichever stage matched first, or null.
            return fsve;
        }

        /// <summary>
        /// Returns the first group promotion in list order that allows the card type and contains
        /// the item. Errors are logged and give null rather than being thrown.
        /// </summary>
        public FiltroSvendita GetSveGrp(string itemcode, List<SvenditaGruppo> listasve, long numcard)
        {
            FiltroSvendita fsve = null;
            try
            {

                // CardBL is taken from the shared manager and given this instance's database, so
                // the card lookup goes through the same database object.
                CardBL cardBL = BLManager.GetInstance().GetBusinessManager<CardBL>();
                cardBL.SetDatabase(this.database);
                
                Card c = new Card();
                string cardtype = "";

                // A card number of 0 means no card, so cardtype stays empty.
                if (numcard != 0)
                {
                    // The returned card is used directly. Any exception raised here or in GetCard
                    // is caught below, and the method then returns null.
                    c = cardBL.GetCard(numcard);
                    cardtype = c.TipoCard;
                }

                // The first group in list order that passes both checks wins. With no card,
                // cardtype is empty, so only groups whose TipoCard list is empty or contains an
                // empty string qualify.
                foreach (SvenditaGruppo sveGrp in listasve)
                {
                    // An empty TipoCard list means the group promotion is open to every card.
                    if (sveGrp.TipoCard.Contains(cardtype) || sveGrp.TipoCard.Count == 0)
                    {
                        // The item must appear in the group's ArtiColiSve list. A group whose card
                        // check passes but that lacks the item is skipped, and the search goes on
                        // to the next one.
                        if (sveGrp.ArtiColiSve.Contains(itemcode))      //verifica il coile
                        {
                            fsve = new FiltroSvendita();
                            fsve.IdSve = sveGrp.ID.ToString();
                            fsve.CodSve = sveGrp.Codice;
                            fsve.SubCodSve = sveGrp.SottoCod;
                            fsve.AppliedSco1 = sveGrp.Sco1;
                            // Group promotions carry one percentage plus a value discount in
                            // ScoVal; the second discount is always zero.
                            fsve.AppliedSco2 = decimal.Zero;
                            fsve.ScoVal = sveGrp.ScoVal;
                            fsve.Price = sveGrp.PrzNetto;

                            // Stops at the first match, so later groups that contain the same item
                            // are never considered.
                            break;
                        }
                    }
                }

                
            }
            catch (Exception ex)
            {
                // Unlike GetSvePriceArt, this catch adds nothing to ValidationErrors, so the debug
                // output and the log are the only record of the failure.
                Debug.Write(ex.Message);
                Logger.Error(ex);
            }

            return fsve;
        }
    }
}
