/*
 * Reads extended warehouse records from PELBEVO_OWHS_S1 joined with OWHS and turns each row into a
 * WarehouseExt. Each lookup builds a SQL text, binds its parameters on the inherited database, and
 * passes each row it reads to Populate. Populate also resolves causale codes through a LogisticaBL
 * bound to that same database. GetAllWarehouseExt, GetWarehouseExtDestinazione and
 * GetAllWarehouseFromUser are built on the single-code lookup and follow the warehouse codes that
 * a record or a user row points to. The SOA id path first reads a warehouse code from a sync table
 * on the BELVATRO_COMMON connection and then loads that code like any other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelvaTro.Common;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using System.Data.Common;
using System.Data;
using BelvaTro.BusinessObjects;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace BelvaTro.BusinessLayer
{
    public class WareHouseExtBL : BaseBL  
    {
        #region Metodi di ricerca

        /// <summary>
        /// Returns the first matching row as an entity, or null when the code has no row in both
        /// tables. The inner join means a code present in PELBEVO_OWHS_S1 but missing from OWHS
        /// also gives null.
        /// </summary>
        public virtual WarehouseExt GetWarehouseExt(string warehouseCode)
        {
            WarehouseExt result = null;

            string query = @"Select A.*, B.WHSNAME, B.FedTaxID 
                           from PELBEVO_OWHS_S1 as A
                           JOIN OWHS AS B ON A.WHSCODE = B.WHSCODE
                           where A.WhsCode=@whscode";

     

            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(cmd, "whscode", DbType.String, warehouseCode);

         
                using (IDataReader dr = database.ExecuteReader(cmd))
                {

                    if (dr.Read())
                    {
                        result = Populate(dr);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// An empty or null argument adds no WHERE clause, so every joined row is returned.
        /// </summary>
        public List<WarehouseExt> GetWarehousesExt(params TipoMagazzino[] list)
        {
            List<WarehouseExt> items = new List<WarehouseExt>();


            string query = @"SELECT pelbevo.*, ow.WhsName, ow.FedTaxID  
                           FROM PELBEVO_OWHS_S1 pelbevo
                           JOIN OWHS ow on ow.WhsCode = pelbevo.WhsCode";

            if((list != null) && (list.Length > 0))
            {
                // Each enum value becomes the text of its numeric value, for example a value of 3
                // becomes "3". The list is written into the SQL as numbers rather than bound as
                // parameters.
                string[] arr = Array.ConvertAll(list, (value) => ((int)value).ToString());

                string listCodes = StringUtils.GetCommaSeparatedList(arr.ToList(), "");
                query += " WHERE TipoMagazzino IN (" + listCodes + ")";
            }

            using (IDataReader dr = database.ExecuteReader(CommandType.Text, query))
            {

                while (dr.Read())
                {
                    items.Add(Populate(dr));
                }
            }


            return items;
        }


        /// <summary>
        /// The warehouse itself comes first, followed by its linked warehouses in this order:
        /// arrivo, conto vendita, conto visione, esposizione, sospesi and viaggio conto vendita.
        /// Codes that are blank or have no row are skipped. Duplicates are kept, so two fields
        /// holding the same code add that warehouse twice.
        /// </summary>
        public virtual List<WarehouseExt> GetAllWarehouseExt(string warehouseCode)
        {
            List<WarehouseExt> listWarehouse = new List<WarehouseExt>();
            WarehouseExt result = null;
            WarehouseExt mag_aggiunta = null;

            // The code must exist, because the result is dereferenced below without a null check.
            result = GetWarehouseExt(warehouseCode);
            listWarehouse.Add(result);

            // A code made only of spaces counts as blank after Trim, so no lookup is made for it.
            if (result.MagArrivo != null && result.MagArrivo.Trim() != "")
            {
                mag_aggiunta = GetWarehouseExt(result.MagArrivo);
                if (mag_aggiunta != null)
                {
                    listWarehouse.Add(mag_aggiunta);
                }
            }
            if (result.MagContoVendita != null && result.MagContoVendita.Trim() != "")
            {
                mag_aggiunta = GetWarehouseExt(result.MagContoVendita);
                if (mag_aggiunta != null)
                {
                    listWarehouse.Add(mag_aggiunta);
                }
            }
            if (result.MagContoVis != null && result.MagContoVis.Trim() != "")
            {
                mag_aggiunta = GetWarehouseExt(result.MagContoVis);
                if (mag_aggiunta != null)
                {
                    listWarehouse.Add(mag_aggiunta);
                }
            }
            if (result.MagEsposizione != null && result.MagEsposizione.Trim() != "")
            {
                mag_aggiunta = GetWarehouseExt(result.MagEsposizione);
                if (mag_aggiunta != null)
                {
                    listWarehouse.Add(mag_aggiunta);
                }
            }
            if (result.MagSospesi != null && result.MagSospesi.Trim() != "")
            {
                mag_aggiunta = GetWarehouseExt(result.MagSospesi);
                if (mag_aggiunta != null)
                {
                    listWarehouse.Add(mag_aggiunta);
                }
            }
            if (result.MagViaggContoVendita != null && result.MagViaggContoVendita.Trim() != "")
            {
                mag_aggiunta = GetWarehouseExt(result.MagViaggContoVendita);
                if (mag_aggiunta != null)
                {
                    listWarehouse.Add(mag_aggiunta);
                }
            }


            return listWarehouse;
        }


        /// <summary>
        /// Returns one entry per PELBEVO_RETAIL_WHS row for the user, in reader order. A user with
        /// no rows gets an empty list.
        /// </summary>
        public virtual List<WarehouseExt> GetAllWarehouseFromUser(string UserCode)
        {
            string myUserCode = UserCode;

            List<WarehouseExt> listWarehouse = new List<WarehouseExt>();

            WarehouseExt input = null;
            WarehouseExt mag_aggiunta = null;

            try
            {
                string query = @"Select A.WhsCode from PELBEVO_RETAIL_WHS as A
                            where A.UserCode=@UserCode";


                using (DbCommand cmd = database.GetSqlStringCommand(query))
                {
                    database.AddInParameter(cmd, "UserCode", DbType.String, myUserCode);

                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        // Each code is resolved with a separate query while this reader is still
                        // open. A code with no PELBEVO_OWHS_S1 row adds a null entry. Any exception
                        // ends the loop, and the entries gathered so far are returned.
                        while (dr.Read())
                        {
                            mag_aggiunta = GetWarehouseExt(dr[0].ToString());
                            listWarehouse.Add(mag_aggiunta);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return listWarehouse;
        }


        /// <summary>
        /// Returns the codes of every warehouse whose Cluster is in the given list. Rows are not
        /// de-duplicated.
        /// </summary>
        public virtual List<string> GetMagazziniCluster(List<string> Clusters)
        {
            List<string> listWarehouse = new List<string>();

            // An empty input is replaced by a single empty-string value, so the IN list always has
            // at least one item. In that case the query only matches rows whose Cluster is an
            // empty string.
            List<string> values = Clusters.Count > 0 ? Clusters : new List<string> { "" };

            // Each value gets its own numbered placeholder. For example, ["N", "S"] produces "in
            // (@cluster0,@cluster1)". The loop below binds the same indexes, so the two must stay
            // in step.
            string query = @"Select WhsCode from [PELBEVO_OWHS_S1]
                               where Cluster in (" + string.Join(",", values.Select((v, idx) => "@cluster" + idx)) + ")";


            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                for (int idx = 0; idx < values.Count; idx++)
                {
                    database.AddInParameter(cmd, "cluster" + idx, DbType.String, values[idx]);
                }

                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        listWarehouse.Add(dr["WhsCode"].ToString());
                    }
                }
            }

            return listWarehouse;
        }


        /// <summary>
        /// Same placeholder scheme as GetMagazziniCluster, applied to group codes in SYS_GRUPPIMAG.
        /// DISTINCT collapses a warehouse that belongs to several of the requested groups into one
        /// entry.
        /// </summary>
        public virtual List<string> GetMagazziniGruppi( List<string> GruppiMag)
        {
            List<string> listWarehouse = new List<string>();

            // An empty group list becomes one empty-string code, which keeps the IN list valid.
            List<string> values = GruppiMag.Count > 0 ? GruppiMag : new List<string> { "" };

            string query = @"Select Distinct WhsCode from [SYS_GRUPPIMAG]
                               where Code in (" + string.Join(",", values.Select((v, idx) => "@code" + idx)) + ")";


            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                for (int idx = 0; idx < values.Count; idx++)
                {
                    database.AddInParameter(cmd, "code" + idx, DbType.String, values[idx]);
                }

                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        listWarehouse.Add(dr["WhsCode"].ToString());
                    }
                }
            }

            return listWarehouse;
        }


        /// <summary>
        /// Counts the warehouses that name this code as their conto vendita warehouse. The result
        /// is true for 0 or 1 references and false for 2 or more. For example, a count of 1 means
        /// only one store uses it, so it is unique.
        /// </summary>
        public virtual bool IsWhsCodeUniqueContoVendita(string warehouseCode)
        {
            bool output_result = true;
            // Starts at 1, so a query that returns no row still counts as unique.
            int count = 1;

            string query = @"Select count(*) as num
                           from PELBEVO_OWHS_S1 as A
                           JOIN OWHS AS B ON A.WHSCODE = B.WHSCODE
                           where A.MagContovend=@whscode";



            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(cmd, "whscode", DbType.String, warehouseCode);


                using (IDataReader dr = database.ExecuteReader(cmd))
                {

                    if (dr.Read())
                    {
                        count = DataUtils.ReadInt32(dr["num"]);
                    }
                }
            }

            if (count > 1)
            {
                output_result = false;
            }

            return output_result;
        }


        /// <summary>
        /// Finds the warehouse whose BpAssociato matches the business partner. If several
        /// warehouses share the partner, only the first row the server returns is used. NOLOCK
        /// reads without taking shared locks, so rows still being written by another transaction
        /// can be seen.
        /// </summary>
        public virtual WarehouseExt GetWarehouseExtFromBP(string clienteAssociato)
        {
            WarehouseExt result = null;

            string query = @"Select A.*, B.WHSNAME, B.FedTaxID  
                           from PELBEVO_OWHS_S1 as A with (nolock)
                           JOIN OWHS AS B with (nolock) ON A.WHSCODE = B.WHSCODE 
                           where A.BpAssociato=@bp";

          
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(cmd, "bp", DbType.String, clienteAssociato);

               
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        result = Populate(dr);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Returns 1 when the warehouse has no row and also when Priority is NULL, because ISNULL
        /// supplies the same default.
        /// </summary>
        public virtual int GetPriorityMag(string warehouseCode)
        {
            int result = 1;

            string query = @"Select isnull(Priority, 1) as  Priority
                           from PELBEVO_OWHS_S1 as A  with (nolock) 
                           JOIN OWHS AS B  with (nolock) ON A.WHSCODE = B.WHSCODE
                           where A.WhsCode=@whscode";

            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(cmd, "whscode", DbType.String, warehouseCode);


                using (IDataReader dr = database.ExecuteReader(cmd))
                {

                    if (dr.Read())
                    {
                        result = DataUtils.ReadInt32(dr["Priority"]);

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves the SOA id to a warehouse code through the sync table and then loads that
        /// warehouse. The result is null when the code has no row in the joined tables.
        /// </summary>
        public virtual WarehouseExt GetWarehouseExtFromSOAID( int SOAID)
        {
            WarehouseExt result = null;

            string whsCode = GetWarehouseExt(SOAID);



            string query = @"Select A.*, B.WHSNAME, B.FedTaxID  
                                    from PELBEVO_OWHS_S1 as A  with (nolock)
                                    JOIN OWHS AS B  with (nolock) ON A.WHSCODE = B.WHSCODE
                                    where A.whscode = @whscode";

 
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(cmd, "whscode", DbType.String, whsCode);

                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        result = Populate(dr);
                    }
                }
            }

           

            return result;
        }


        /// <summary>
        /// Follows MagArrivo one step. If it is empty or equals whsto, the warehouse itself is
        /// returned. Otherwise the arrival warehouse is returned. For example, M1 with MagArrivo
        /// "M2" returns M2's record. M2's own MagArrivo is not followed.
        /// </summary>
        public virtual WarehouseExt GetWarehouseExtDestinazione(string whsto)
        {
            WarehouseExt output_result = GetWarehouseExt(whsto);


            if (output_result == null)
            {
                // Unlike GetWarehouseExt, this method throws instead of returning null, so callers
                // can assume the result is never null.
                throw new Exception("Nessuna riga trovata nella tabella PELBEVO_OWHS_S1 per il magazzino " + whsto);
            }
            else
            {

                // MagArrivo is never null when it comes from Populate, because a NULL column
                // becomes "", so Equals is called without a guard.
                if (!output_result.MagArrivo.Equals("") && !output_result.MagArrivo.Equals(whsto))
                {
                    string whsCode = output_result.MagArrivo;
                    output_result = GetWarehouseExt(whsCode);

                    if (output_result == null)
                    {
                        throw new Exception("Nessuna riga trovata nella tabella PELBEVO_OWHS_S1 per il magazzino " + whsCode); ;
                    }


                }
            }

            return output_result;
        }


        /// <summary>
        /// Returns the Magazzino code recorded for the given SOA id.
        /// </summary>
        public virtual string GetWarehouseExt(int SOAID)
        {
            string query = "Select Magazzino from PELBEVO_SYNC_T  with (nolock) where SOA_ID =" + SOAID.ToString();

            // This query runs against the BELVATRO_COMMON connection, not the database field used
            // by the other methods. ExecuteScalar returns null when there is no row, and the cast
            // then yields null. A DBNull Magazzino would make the cast throw.
            Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");

            return (string)db.ExecuteScalar(CommandType.Text, query);
        }

        #endregion

        #region Metodi di appoggio

        /// <summary>
        /// Builds the entity from a row of PELBEVO_OWHS_S1 joined with OWHS. WhsCode, WhsName,
        /// BpAssociato and TipoMagazzino are read without a guard, so the row must contain them,
        /// and a NULL in the string columns throws InvalidCastException. Every later column is read
        /// inside its own try block, so a table without that column still yields an entity and the
        /// property keeps its default.
        /// </summary>
        private WarehouseExt Populate(IDataReader dr)
        {
            WarehouseExt entity = new WarehouseExt();

            // The helper is bound to this instance's database, so GetCausale reads through the
            // same connection settings as the row being populated.
            LogisticaBL logisticaBL = BLManager.GetInstance().GetBusinessManager<LogisticaBL>();
            logisticaBL.SetDatabase(database);

            entity.WhsCode = (string)dr["WhsCode"];
            entity.WhsName = (string)dr["WhsName"];
            entity.BpAssociato = (string)dr["BpAssociato"];
            // ListPrezzi and SerieCorr are unboxed directly, so the columns must hold int values.
            // NULL becomes 0, and any other type throws.
            entity.ListPrezzi = dr["ListPrezzi"] == DBNull.Value ? 0 : (int)dr["ListPrezzi"];
            entity.MagArrivo = dr["MagArrivo"] == DBNull.Value ? "" : (string)dr["MagArrivo"];
            entity.MagContoVis = dr["MagContoVis"] == DBNull.Value ? "" : (string)dr["MagContoVis"];
            // Preset so the property is "" rather than unset when the MagSospesi column is absent
            // and the read below fails.
            entity.MagSospesi = "";
            entity.SerieCorrispettivi =  dr["SerieCorr"] == DBNull.Value ? 0 : (int)dr["SerieCorr"];

            try
            {
                entity.MagSospesi = dr["MagSospesi"] == DBNull.Value ? "" : (string)dr["MagSospesi"];
            }
            catch (Exception exc)
            {

            }


            // These five causali share one try block. If one column is missing, the ones before it
            // keep their resolved values and the ones after it are left unset.
            try
            {
                entity.CauConsegna = logisticaBL.GetCausale(dr["CauConsegna"].ToString());
                entity.CauSospesi = logisticaBL.GetCausale(dr["CauSospesi"].ToString());
                entity.CauRientroSospesi = logisticaBL.GetCausale(dr["CauRientroSospesi"].ToString());
                entity.CauCVisione = logisticaBL.GetCausale(dr["CauCVisione"].ToString());
                entity.CauRientroCVisione = logisticaBL.GetCausale(dr["CauRientroCVisione"].ToString());
            }
            catch (Exception exc)
            {
                // Questi attributi non esistono, operazione non consentita
            }



            // Unboxing to the enum requires the column to hold a boxed int. A NULL or a different
            // numeric type throws here and aborts the whole Populate.
            entity.TipoMagazzino  = (TipoMagazzino)dr["TipoMagazzino"];

            // If VisFotoVendita is missing, neither CatFoto value is read. NULL foto categories
            // map to -1.
            try
            {

                entity.VisFotoVendita = dr["VisFotoVendita"] == DBNull.Value ? "N" : (string)dr["VisFotoVendita"];
                entity.CatFotoRef = dr["CatFotoRef"] == DBNull.Value ? -1 : (int)dr["CatFotoRef"];
                entity.CatFotoArt = dr["CatFotoArt"] == DBNull.Value ? -1 : (int)dr["CatFotoArt"];
            }
            catch (Exception exc)
            {
                //Non esiste la colonne
            }

            try
            {
                entity.TipoArrotondamento = dr["TipoArrot"] == DBNull.Value ? "" : (string)dr["TipoArrot"];
            }
            catch (Exception exc)
            {
                // Non ci sta la colonna
            }

            // Preset so the flag is false when the column is absent.
            entity.SommaScoTes = false;

            try
            {
                // Only the exact text "Y" gives true. NULL, "N" or any other value gives false.
                entity.SommaScoTes = (dr["SommaScoTes"] == DBNull.Value ? 0 : (string)dr["SommaScoTes"] == "Y" ? 1 : 0) == 0 ? false : true;
            }
            catch (Exception exc)
            {
                // Non ci sta la colonna
            }


            entity.FattIngrosso = false;

            try
            {
                entity.FattIngrosso = (dr["FattIngrosso"] == DBNull.Value ? 0 : (string)dr["FattIngrosso"] == "Y" ? 1 : 0) == 0 ? false : true;
            }
            catch (Exception exc)
            {
                // Non ci sta la colonna
            }

            // Preset so a missing or NULL MainCurncy column leaves the currency as "EUR".
            entity.MainCurncy = "EUR";

            try
            {
                entity.MainCurncy = dr["MainCurncy"] == DBNull.Value ? "EUR" : (string)dr["MainCurncy"];
            }
            catch (Exception exc)
            {
                // Non ci sta la colonna
            }

            try
            {
                // Both conto vendita codes are read in one block. A missing MagContoVend column
                // skips MagViaggContoVend as well.
                entity.MagContoVendita = dr["MagContoVend"] == DBNull.Value ? "" : (string)dr["MagContoVend"];
                entity.MagViaggContoVendita  = dr["MagViaggContoVend"] == DBNull.Value ? "" : (string)dr["MagViaggContoVend"];
            }
            catch (Exception exc)
            {
                
            }


            try
            {
                entity.CentroDiCosto = dr["PrcCode"] == DBNull.Value ? "" : (string)dr["PrcCode"];
            }
            catch (Exception exc)
            {

            }

            try
            {
                entity.MagEsposizione = dr["MagExp"] == DBNull.Value ? "" : (string)dr["MagExp"];
            }
            catch (Exception exc)
            {

            }


            try
            {
                // A NULL second price list maps to 0, the same default ListPrezzi uses.
                entity.ListPrezzi2 = dr["ListPrezzi2"] == DBNull.Value ? 0 : (int)dr["ListPrezzi2"];
            }
            catch (Exception exc)
            {

            }


            try
            {
                entity.GroupCode = dr["GroupCode"] == DBNull.Value ? 0 : (int)dr["GroupCode"];
            }
            catch (Exception exc)
            {

            }

            try
            {
                entity.IsWms = dr["IsWMS"] == DBNull.Value ? "N" : (string)dr["IsWMS"];
            }
            catch (Exception exc)
            {
                
            }


            try
            {
                // The column RettifRiscontri feeds IsRettificheAutomatiche, and NULL maps to "N".
                entity.IsRettificheAutomatiche = dr["RettifRiscontri"] == DBNull.Value ? "N" : (string)dr["RettifRiscontri"];
            }
            catch (Exception exc)
            {

            }

            try
            {
                // Resolved on its own, so a missing CausaleRettifRisc column does not affect the
                // other causali.
                entity.CauRettificheAutomatiche = logisticaBL.GetCausale(dr["CausaleRettifRisc"].ToString());
            }
            catch (Exception exc)
            {

            }

            try
            {
                // ToString accepts any column type here, unlike the string casts above, which
                // throw on non-string values.
                entity.IsRtFiscal = dr["IsRtFiscal"] == DBNull.Value ? "N" : dr["IsRtFiscal"].ToString();
            }
            catch (Exception exc)
            {

            }

            // Stays undefined unless TipoAR is exactly "V1" (acconto) or "V2" (rimborso). A NULL
            // column gives an empty string and matches neither case.
            entity.TipoAccontoRimborso = TipoAccontoRimborso.undefined;
            try
            {
                switch (dr["TipoAR"].ToString())
                {
                    case "V1" :
                        entity.TipoAccontoRimborso = TipoAccontoRimborso.acconto;
                        break;
                    case "V2" :
                        entity.TipoAccontoRimborso = TipoAccontoRimborso.rimborso;
                        break;
                }
            }
            catch (Exception exc)
            {

            }

            try
            {
                entity.CodiceAccontoBuonoDaReso = dr["CodiceABuonoDaReso"] == DBNull.Value ? "" : dr["CodiceABuonoDaReso"].ToString();
            }
            catch (Exception exc)
            {

            }

            try
            {
                entity.CodiceAccontoSospeso = dr["CodiceASospeso"] == DBNull.Value ? "" : dr["CodiceASospeso"].ToString();
            }
            catch (Exception exc)
            {

            }

            try
            {
                entity.Cluster = dr["Cluster"] == DBNull.Value ? "" : dr["Cluster"].ToString();
            }
            catch (Exception exc)
            {

            }

            try
            {
                entity.CodeNazione = dr["CodeNazione"] == DBNull.Value ? "" : dr["CodeNazione"].ToString();
            }
            catch (Exception exc)
            {

            }

            try
            {
                // FedTaxID comes from OWHS through the join. Every query in this class that calls
                // Populate selects it.
                entity.FedTaxID = dr["FedTaxID"] == DBNull.Value ? "" : dr["FedTaxID"].ToString();
            }
            catch (Exception exc)
            {

            }

            





            return entity;
        }

        #endregion
    }
}
