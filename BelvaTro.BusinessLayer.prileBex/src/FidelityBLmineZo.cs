/*
 * Extends the fidelity logic so that a card and all cards linked to it are treated as one family
 * account. Each query first gets the family head from GetCapoFamiglia. It then selects movements
 * in Pelbevo_Fidelity_mov for every card whose numCard or linkedCard equals that head.
 * SalvaMovimFidelityVendita ties the pieces together: CalcolaPunti, GetPunti and GetImportoVendita
 * produce an earning movement, GetAbbuonoVendita produces a redemption movement, and both are
 * written through InsertMovFidelity. For the catalog sbo_zaltenix_def, points are truncated and
 * redeemed amounts are rescaled.
 */
using System;
using System.Linq;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using System.Data;
using BelvaTro.Common.Logging;
using BelvaTro.BusinessObjects;
using ICSharpCode.SharpZipLib.Zip;
using BelvaTro.Common.SAP;
using System.Data.SqlClient;
using BelvaTro.BusinessLayer.Server;

namespace BelvaTro.BusinessLayer._prileBex
{
    public class FidelityBLmineZo : FidelityBL
    {
        /// <summary>
        /// Returns every fidelity movement of the family's cards, ordered by date and then
        /// ID_LOCALE, together with the receipt discount TotSco from Pelbevo_ven_T. A movement
        /// without a matching receipt still appears, and the left join plus isnull give it a TotSco
        /// of 0.
        /// </summary>
        public override DataTable GetSituazioneCard(Card card)
        {
            DataTable dt = new DataTable();

            String SQL_STR = "";

            
            long capofamiglia = GetCapoFamiglia(card);

            SQL_STR = @" SELECT a.*, isnull(b.TotSco, 0) as TotSco FROM Pelbevo_Fidelity_mov a with (nolock) left join Pelbevo_ven_T b  with (nolock) on a.IdScontrino = b.ID
                       WHERE a.NumCard in (select numCard from Pelbevo_card  with (nolock) where linkedCard = " + capofamiglia.ToString() + @" or numCard = " + capofamiglia.ToString() + @") Order by a.Data, a.ID_LOCALE";

            using (IDataReader dr = database.ExecuteReader(CommandType.Text, SQL_STR))
            {
                dt.Load(dr);
            }

            return dt;
        }

        /// <summary>
        /// Returns the sold rows of every receipt linked to the family's movements, adding item
        /// attributes and the size label through left joins. Movements with idScontrino 0 and rows
        /// flagged buonofidelity 'Y' are skipped. DISTINCT collapses rows repeated when several
        /// movements point to the same receipt, and the outer select orders the result by Datsco
        /// and id_locale.
        /// </summary>
        public override DataTable GetDettaglioVendSituazioneCard(Card card)
        {
            DataTable dt = new DataTable();

            String SQL_STR = "";


            long capofamiglia = GetCapoFamiglia(card);

            SQL_STR = @" select * from (
                        SELECT distinct b.*, c.Referenza, c.Colore, C.Variante, C.Campacqu, d.misura 
                        FROM Pelbevo_Fidelity_mov a  with (nolock) join pelbevo_ven_R b  with (nolock) on a.idScontrino = b.id_testata
                              left join Pelbevo_oitm_s1 c  with (nolock) on c.ItemCode = b.ItemCode
                              left join Pelbevo_Taglie d  with (nolock) on b.CODTAGOPE = d.codtagope and d.indtag = b.indtag                
                       WHERE NumCard in (select numCard from Pelbevo_card  with (nolock) where linkedCard = " + capofamiglia.ToString() + @" or numCard = " + capofamiglia.ToString() + @") and a.idScontrino <> 0 and buonofidelity <> 'Y' 
                        ) as A order by Datsco, id_locale ";

            using (IDataReader dr = database.ExecuteReader(CommandType.Text, SQL_STR))
            {
                dt.Load(dr);
            }

            return dt;
        }

        /// <summary>
        /// Writes up to two movements for a sale and returns the result of the last
        /// InsertMovFidelity call made. Any exception is logged and added to ValidationErrors as
        /// FID01 instead of being thrown, and the method then returns false.
        /// </summary>
        public override bool SalvaMovimFidelityVendita(Vendita vendita)
        {
            bool valid = true;

            try
            {
                long capofamiglia = GetCapoFamiglia(vendita.CardRef);

                decimal puntiCalcolati = CalcolaPunti(capofamiglia, vendita);

                // No earning movement is written when the computed points are exactly zero, which
                // includes the case where GetLivelloByVendita finds no level. Negative points are
                // still written.
                if (puntiCalcolati != 0)
                {
                    ObjFidelity m = new ObjFidelity();
                    m.TipoMov = "E";
                    m.CauMov = "VENDITA";
                    m.Punti = puntiCalcolati;
                    m.Valore = GetImportoVendita(vendita);
                    m.Data = vendita.DatSco;
                    m.Note = "";
                    // The card stored is the one used on the sale, not the family head. The family
                    // queries still find it because they select every card linked to the head as
                    // well as the head itself.
                    m.NumCard = vendita.CardRef.NumCard;
                    m.NumCas = vendita.NumCas;
                    m.IDScontrino = vendita.ID;

                    valid = InsertMovFidelity(m);
                }

                // A redemption is considered only if at least one Normale row was paid with a
                // fidelity voucher. Its points are the abbuono negated, so an abbuono of 200
                // becomes -200 points and lowers the sum that GetBuonoApplicabile returns.
                bool utilizzaBuono = vendita.Righe.Exists(p => p.TipRiga == TipoRiga.Normale && p.BuonoFidelity == "Y");

                if (utilizzaBuono)
                {
                    decimal AbbuonoUtilizzato = GetAbbuonoVendita(vendita);
                    ObjFidelity m1 = new ObjFidelity();
                    
                    // An abbuono of zero or less writes no redemption movement.
                    if (AbbuonoUtilizzato > 0)
                    {
                        m1 = new ObjFidelity();
                        m1.TipoMov = "U";
                        m1.CauMov = "UTILIZZO";
                        m1.Punti = -1 * AbbuonoUtilizzato;
                        m1.Valore = 0;
                        m1.Data = vendita.DatSco;
                        m1.Note = "";
                        m1.NumCard = vendita.CardRef.NumCard;
                        m1.NumCas = vendita.NumCas;
                        m1.IDScontrino = vendita.ID;

                        valid = InsertMovFidelity(m1);
                    }
                }

            }
            catch (Exception ex)
            {
                valid = false;
                Logger.Log("Errore durante la scrittura del movimento fidelity. " + ex.Message);
                ValidationErrors.Add(new ValidationError("FID01", "Errore durante la scrittura del movimento fidelity. " + ex.Message));
            }

            return valid;
        }

        /// <summary>
        /// The applicable voucher equals the total Punti of all the family's movements, that is,
        /// earnings minus redemptions. For example, earnings of 350 and a redemption of -200 give
        /// 150, and isnull yields 0 for a family with no movements.
        /// </summary>
        public override decimal GetBuonoApplicabile(long capofamiglia, SemestreAccumulo semestre)
        {
            decimal buonoApplicabile = 0;

            decimal PuntiRaggiuntiSemestre = 0;

            String SQL_STR = "";

            SQL_STR = @" SELECT isnull(Sum(Punti), 0.0) as Punti FROM Pelbevo_Fidelity_mov with (nolock)  
                       WHERE NumCard in (select numCard from Pelbevo_card  with (nolock) where linkedCard = " + capofamiglia.ToString() + @" or numCard = " + capofamiglia.ToString() + @") ";

            using (IDataReader dr = database.ExecuteReader(CommandType.Text, SQL_STR))
            {
                while (dr.Read())
                {
                    PuntiRaggiuntiSemestre = (decimal)dr["Punti"];
                }
            }

            buonoApplicabile = PuntiRaggiuntiSemestre;

            return buonoApplicabile;
        }

        /// <summary>
        /// Asks GetLivelloByVendita for the reached value and the effective amount of the sale, and
        /// earns no points when it returns false. The previous-semester discount passed to GetPunti
        /// is always 0.
        /// </summary>
        public override decimal CalcolaPunti(long CapoFamiglia, Vendita vendita)
        {
            decimal punti = 0;

            decimal VdpRaggiunto = 0;
            decimal sconto = 0;
            decimal valoreEffettivo = 0;
            decimal percenutaleSconto = 0;
            if (GetLivelloByVendita(vendita, CapoFamiglia, ref VdpRaggiunto, ref sconto, ref valoreEffettivo, ref percenutaleSconto))
            {
                punti = GetPunti(VdpRaggiunto, valoreEffettivo, 0);
            }
            return punti;
        }


        /// <summary>
        /// Calcolo dei punti rispetto al valore effettivo
        /// </summary>
        public override decimal GetPunti(decimal valore_di_partenza, decimal valoreEffettivo, decimal scontoSemestrePrec)
        {
            decimal puntiRitornati = base.GetPunti(valore_di_partenza, valoreEffettivo, scontoSemestrePrec);

            // The catalog name comes from the Initial Catalog of the current connection string and
            // is compared in lower case.
            SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string dbName = connStrBuilder.InitialCatalog;

            // For this catalog the base result is truncated toward zero, so 12.7 becomes 12 and
            // -3.5 becomes -3. Other catalogs keep the decimals.
            if (dbName.ToLower().Equals("sbo_zaltenix_def"))
            {
                puntiRitornati = Math.Truncate(puntiRitornati);
            }

            return puntiRitornati;
        }

        /// <summary>
        /// Sums Valore over all the family's movements. The aggregate always returns one row, and
        /// isnull makes the sum 0 when there are no movements.
        /// </summary>
        public override decimal GetValoreRaggiunto(SemestreAccumulo semestre, long capofamiglia)
        {
            decimal valoreRaggiungo = 0;

            String SQL_STR = "";

            SQL_STR = @" SELECT isnull(Sum(Valore), 0.0) as Valore FROM PELBEVO_Fidelity_Mov with (nolock)  
                       WHERE NumCard in (select numCard from pelbevo_card  with (nolock) where linkedCard = " + capofamiglia.ToString() + @" or numCard = " + capofamiglia.ToString() + @") ";

            using (DbCommand cmd = database.GetSqlStringCommand(SQL_STR))
            {
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        valoreRaggiungo = (Decimal)dr["Valore"];
                    }
                }
            }

            return valoreRaggiungo;
        }

        public override decimal GetScontoSemestrePrec(long capofamiglia)
        {
            return 0;
        }

        /// <summary>
        /// Computes the amount eligible for points. With CodPag "-1" it adds only the Pagamento
        /// rows whose code is active for fidelity, so 30 active plus 20 inactive gives 30.
        /// Otherwise the whole TotSco counts if the sale's code is active; an inactive code adds
        /// FIDELITY03 to ValidationErrors and yields 0.
        /// </summary>
        public override decimal GetImportoVendita(Vendita vendita)
        {
            decimal importoTotale = 0;
            ModPagamentoBL modPagBL = BLManager.GetInstance().GetBusinessManager<ModPagamentoBL>();
            // The payment-method logic is bound to this instance's database before
            // IsCodPagActiveForFidelity is called.
            modPagBL.SetDatabase(this.database);
            if (vendita.CodPag == "-1")
            {
                foreach (Pagamento p in vendita.Pagamenti)
                {
                    if (modPagBL.IsCodPagActiveForFidelity(p.CodPag))
                    {
                        importoTotale = importoTotale + p.Importo;
                    }
                }
            }
            else
            {
                if (modPagBL.IsCodPagActiveForFidelity(vendita.CodPag))
                {
                    importoTotale = vendita.TotSco;
                }
                else
                {
                    ValidationErrors.Add(new ValidationError("FIDELITY03", "Modalità di pagamento non attiva per fidelity"));
                    importoTotale = 0;
                }
            }
            return importoTotale;
        }

        /// <summary>
        /// Performs the same family sum as GetValoreRaggiunto but over Punti. The sum is aliased
        /// Valore, which is the column name read below.
        /// </summary>
        public override decimal GetPuntiRaggiunti(SemestreAccumulo semestre, long capofamiglia)
        {
            decimal puntiRaggiungo = 0;

            String SQL_STR = "";

            SQL_STR = @" SELECT isnull(Sum(Punti), 0.0) as Valore FROM PELBEVO_Fidelity_Mov with (nolock)  
                       WHERE NumCard in (select numCard from pelbevo_card  with (nolock) where linkedCard = " + capofamiglia.ToString() + @" or numCard = " + capofamiglia.ToString() + @") ";

            using (DbCommand cmd = database.GetSqlStringCommand(SQL_STR))
            {
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        puntiRaggiungo = (Decimal)dr["Valore"];
                    }
                }
            }

            return puntiRaggiungo;
        }

        /// <summary>
        /// For sbo_zaltenix_def, the base abbuono is converted as value / 5 * 100. For example, 10
        /// becomes 200, so it matches the points the use row subtracts.
        /// </summary>
        public override decimal GetAbbuonoVendita(Vendita vendita)
        {
            decimal abbuono = base.GetAbbuonoVendita(vendita);
            
            SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string dbName = connStrBuilder.InitialCatalog;

            if (dbName.ToLower().Equals("sbo_zaltenix_def"))
            {
                string tmpCast100 = "100";
                decimal Cast100 = decimal.Parse(tmpCast100);

                string tmpCast5 = "5";
                decimal Cast5 = decimal.Parse(tmpCast5);
                
                // The division is done in decimal, so fractions are kept: 7.5 becomes 150.
                abbuono = (abbuono / Cast5) * Cast100;
            }

            return abbuono;
        }
    }
}
