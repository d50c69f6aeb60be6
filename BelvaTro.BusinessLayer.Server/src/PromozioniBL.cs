/*
 * Reads promo vouchers from PELBEVO_PROMO_BUONI: GetBuonoByBarcode finds one voucher by barcode
 * and fills a BuonoPromozione, and GetBuoniUtilizzabiliByID lists the detail rows of a voucher
 * only while the voucher is active and inside its validity window on the day of the call. Both are
 * plain parameterised reads on this instance's database. RetailBL also uses GetBuonoByBarcode to
 * avoid storing the same barcode twice.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Buoni promo: lettura di un buono dal barcode e delle quote utilizzabili di un buono di capienza.
    /// </summary>
    public class PromozioniBL : BaseBL
    {
        /// <summary>
        /// Il buono promo con quel barcode (PELBEVO_PROMO_BUONI), null se non c'è.
        /// </summary>
        public BuonoPromozione GetBuonoByBarcode(string codiceInput)
        {
            BuonoPromozione buono = null;
            // The LEFT JOIN keeps vouchers with no matching PROMOZIONE. TipoPromoPromozione takes
            // the promotion's type when one exists and falls back to the voucher's own TipoPromo.
            string sql = @"Select b.*, isnull(p.TipoPromo, b.TipoPromo) as TipoPromoPromozione 
                           from PELBEVO_PROMO_BUONI b 
                           left join PROMOZIONE p on p.ID = b.ID_PROMO 
                           where b.BarCode = @barcode";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "barcode", DbType.String, codiceInput);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    // Only the first row is read. If several vouchers share the barcode, the one
                    // returned depends on the order the database produces.
                    if (dr.Read())
                    {
                        buono = new BuonoPromozione();
                        buono.ID = DataUtils.ReadInt(dr["ID"]);
                        buono.BarCode = DataUtils.ReadString(dr["BarCode"], true);
                        buono.Importo = DataUtils.ReadDecimal(dr["Importo"]);
                        buono.DataEmissione = DataUtils.ReadDateTime(dr["DataEmissione"]);
                        buono.Id_locale_Emissione = DataUtils.ReadInt(dr["Id_locale_Emissione"]);
                        buono.Mag_Emissione = DataUtils.ReadString(dr["Mag_Emissione"], true);
                        buono.UtilizzabileDa = DataUtils.ReadDateTime(dr["UtilizzabileDa"]);
                        buono.UtilizzabileA = DataUtils.ReadDateTime(dr["UtilizzabileA"]);
                        buono.NumCard = DataUtils.ReadInt64(dr["NumCard"]);
                        buono.Stato = DataUtils.ReadString(dr["Stato"], true);
                        buono.CodPromo = DataUtils.ReadString(dr["CodPromo"], true);
                        buono.ItemCodeUtilizzoBuono = DataUtils.ReadString(dr["ItemCodeUtilizzoBuono"], true);
                        buono.ValMinimoScontrApplicazione = DataUtils.ReadDecimal(dr["ValMinimoScontrApplicazione"]);
                        // Only "Y" gives true. Any other value, or an empty one, gives false.
                        buono.ApplicaSoloSuArtNonPromo = DataUtils.ReadString(dr["ApplicaSoloSuArtNonPromo"], true) == "Y";
                        // Filled from the computed column, so the promotion's type takes
                        // precedence over the one stored on the voucher.
                        buono.TipoPromo = DataUtils.ReadString(dr["TipoPromoPromozione"], true);
                    }
                }
            }
            return buono;
        }

        /// <summary>
        /// Le quote (PELBEVO_PROMO_BUONI_DETAIL) del buono nId che si possono ancora usare: il buono è
        /// attivo (Stato 'A') e oggi è nel suo periodo di utilizzo.
        /// </summary>
        public List<BuonoPromozioneDetail> GetBuoniUtilizzabiliByID(int nId)
        {
            List<BuonoPromozioneDetail> buoni = new List<BuonoPromozioneDetail>();
            // A null Stato counts as active, and null UtilizzabileDa or UtilizzabileA count as an
            // open bound. A voucher with no start date that ended yesterday is excluded, while one
            // with both dates null is always included.
            string sql = @"Select d.ID, d.ID_T, d.Importo, d.Id_locale_Emissione, d.ValMinimoScontrApplicazione, d.ApplicaSoloSuArtNonPromo 
                           from PELBEVO_PROMO_BUONI_DETAIL d 
                           join PELBEVO_PROMO_BUONI b on b.ID = d.ID_T 
                           where d.ID_T = @id and isnull(b.Stato, 'A') = 'A' 
                           and isnull(b.UtilizzabileDa, @oggi) <= @oggi and isnull(b.UtilizzabileA, @oggi) >= @oggi 
                           order by d.ID";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "id", DbType.Int32, nId);
                // DateTime.Today has no time part, so the window is checked against midnight of
                // the current day.
                database.AddInParameter(cmd, "oggi", DbType.DateTime, DateTime.Today);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        BuonoPromozioneDetail d = new BuonoPromozioneDetail();
                        d.ID = DataUtils.ReadInt(dr["ID"]);
                        d.ID_T = DataUtils.ReadInt(dr["ID_T"]);
                        d.Importo = DataUtils.ReadDecimal(dr["Importo"]);
                        d.Id_locale_Emissione = DataUtils.ReadInt(dr["Id_locale_Emissione"]);
                        d.ValMinimoScontrApplicazione = DataUtils.ReadDecimal(dr["ValMinimoScontrApplicazione"]);
                        // Kept as the raw string here, whereas GetBuonoByBarcode turns the same
                        // column into a bool.
                        d.ApplicaSoloSuArtNonPromo = DataUtils.ReadString(dr["ApplicaSoloSuArtNonPromo"], true);
                        buoni.Add(d);
                    }
                }
            }
            return buoni;
        }
    }
}
