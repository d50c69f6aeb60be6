/*
 * Reads, validates and stores fidelity card records in SYS_CLIENTI_FIDELITY through the inherited
 * database object. A DataTable of cards goes through RegistraFidelities, which maps its rows into
 * CardFidelity objects and hands them to a single parameterised insert loop. A single card is read
 * back by code and mapped by the reader-based mapper. Database failures are mostly turned into a
 * false or null result plus an entry in ValidationErrors, so callers must check both the return
 * value and that list.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common.Business;
using System.Data;
using System.Data.Common;

using Microsoft.Practices.EnterpriseLibrary.Data;

using BelvaTro.BusinessObjects;
using BelvaTro.Common;
using BelvaTro.Common.DevExUtils;
using BelvaTro.Common.Logging;

// ReSharper disable once CheckNamespace
namespace BelvaTro.BusinessLayer
{
    public class FidelityCardBL : BaseBL
    {
        public virtual decimal GetSaldoPuntiCliente()
        {

            var res = default(decimal);
            var stmt = @"Select sum(punti) from PELBEVO_PUNTIFID 
                           where liquidato <> 'S'";
            return res;
        }

        /// <summary>
        /// Returns null both when no row matches and when a DbException occurs; when several rows
        /// share the code, only the first one read is mapped.
        /// </summary>
        public virtual CardFidelity GetFidelityInfo(string cardID)
        {
            CardFidelity fid = null;

            var stmt = @"SELECT *
                              FROM [SYS_CLIENTI_FIDELITY] with(nolock)
                              where CodFidelity = @cardID ";
            try
            {
                using (DbCommand cmd = this.database.GetSqlStringCommand(stmt))
                {
                    this.database.AddInParameter(cmd, "cardID", DbType.String, cardID);
                    cmd.CommandText = stmt;
                    using (IDataReader dr = this.database.ExecuteReader(cmd))
                    {
                        if (dr.Read())
                        {
                            // PopolaFidelity casts some columns directly, so a DBNull in NumCard,
                            // ID_Cluster, Predefinita or Canale throws InvalidCastException, which
                            // the DbException handler below does not catch and therefore reaches
                            // the caller.
                            fid = this.PopolaFidelity(dr);
                        }
                    }
                }
            }
            catch (DbException ex)
            {
                ValidationErrors.Add(new ValidationError("CRDBL05", ex.Message));
            }

            return fid;
        }

        /// <summary>
        /// Catching Exception here covers cast failures raised while mapping the table.
        /// ScriviFidelities already traps and records its own errors and returns false.
        /// </summary>
        public virtual bool RegistraFidelities(DataTable fids, int SOAID)
        {
            var result = false;
            try
            {
                List<CardFidelity> daRegistrare = this.PopolaFidelities(fids);

                result = ScriviFidelities(daRegistrare);
               
                
            }
            catch (Exception ex)
            {
                ValidationErrors.Add(new ValidationError("CRDBL05", ex.Message));
            }

            return result;
        }
    

        /// <summary>
        /// Expects the reader to be positioned on a row. Nullable columns fall back to "" for
        /// CodFidelity and "N" for Attivo, and the dates and NegozioBlocco are left unset. OnServer
        /// is not read, so it keeps the CardFidelity default.
        /// </summary>
        public virtual CardFidelity PopolaFidelity(IDataReader dr)
        {
            var fid = new CardFidelity();
            fid.NumCard = (long)dr["NumCard"];
            fid.CodFidelity = dr["CodFidelity"] != DBNull.Value ? (string)dr["CodFidelity"] : "";
            fid.Attivo = dr["Attivo"] != DBNull.Value ? (string)dr["Attivo"] : "N";
            if (dr["DataAssociazioneCliente"] != DBNull.Value) fid.DataAssociazioneCliente = (DateTime)dr["DataAssociazioneCliente"];
            fid.ID_Cluster = (int)dr["ID_Cluster"];
            if (dr["DataInserimento"] != DBNull.Value) fid.DataInserimento = (DateTime)dr["DataInserimento"];
            if (dr["DataAggiornamento"] != DBNull.Value) fid.DataAggiornamento = (DateTime)dr["DataAggiornamento"];
            fid.Predefinita = (string)dr["Predefinita"];
            fid.Canale = (string)dr["Canale"];
            if (dr["DataBlocco"] != DBNull.Value) fid.DataBlocco = (DateTime)dr["DataBlocco"];

           

            if (dr["NegozioBlocco"] != DBNull.Value) fid.NegozioBlocco = (string)dr["NegozioBlocco"];            

            return fid;
        }

        /// <summary>
        /// Row-by-row counterpart of PopolaFidelity with the same column rules, except that every
        /// card is marked OnServer = 1 and a null NegozioBlocco stays null. An empty table yields
        /// an empty list.
        /// </summary>
        public virtual List<CardFidelity> PopolaFidelities(DataTable dt)
        {
            var fids = new List<CardFidelity>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                fids.Add(new CardFidelity
                {

                    NumCard = (long)dt.Rows[i]["NumCard"],
                    CodFidelity = dt.Rows[i]["CodFidelity"] != DBNull.Value ? (string)dt.Rows[i]["CodFidelity"] : "",
                    Attivo = dt.Rows[i]["Attivo"] != DBNull.Value ? (string)dt.Rows[i]["Attivo"] : "N",
                    DataAssociazioneCliente = dt.Rows[i]["DataAssociazioneCliente"] != DBNull.Value ? (DateTime?)dt.Rows[i]["DataAssociazioneCliente"] : null,
                    ID_Cluster = (int)dt.Rows[i]["ID_Cluster"],
                    DataInserimento = dt.Rows[i]["DataInserimento"] != DBNull.Value ? (DateTime?)dt.Rows[i]["DataInserimento"] : null,
                    DataAggiornamento = dt.Rows[i]["DataAggiornamento"] != DBNull.Value ? (DateTime?)dt.Rows[i]["DataAggiornamento"] : null,
                    Predefinita = (string)dt.Rows[i]["Predefinita"],
                    Canale = (string)dt.Rows[i]["Canale"],
                    DataBlocco = dt.Rows[i]["DataBlocco"] != DBNull.Value ? (DateTime?)dt.Rows[i]["DataBlocco"] : null,
                    NegozioBlocco = dt.Rows[i]["NegozioBlocco"] != DBNull.Value ? (string)dt.Rows[i]["NegozioBlocco"] : null,
                    OnServer = 1
                });
            }

            return fids;
        }

        /// <summary>
        /// True when at least one configured range accepts the code. The code's length must equal
        /// LunghezzaCodice, and the code must fall between prefix+RangeDa+suffix and
        /// prefix+RangeA+suffix as a string comparison. Example: prefix 'A', range 100–199, no
        /// suffix, length 4; 'A150' lies between 'A100' and 'A199', so the result is true.
        /// </summary>
        public virtual bool IsValidFidelityRange(string CardID)
        {
            var result = false;

            var stmt = @"SELECT count(*) as num
                              FROM [SYS_RANGE_FIDELITY]
                              where len(@cardID) = LunghezzaCodice and
                                    @cardID between isnull(Prefisso,'') + cast(RangeDa as nvarchar) + isnull(suffisso, '') and isnull(prefisso,'') +cast(RangeA as nvarchar) + isnull(suffisso, '')
                              ";
            try
            {
                using (DbCommand cmd = this.database.GetSqlStringCommand(stmt))
                {
                    this.database.AddInParameter(cmd, "cardID", DbType.String, CardID);
                    cmd.CommandText = stmt;
                    // count(*) comes back as an int, so the unboxing cast matches. Zero rows gives
                    // 0 and leaves result false.
                    int res = (int)this.database.ExecuteScalar(cmd);
                    if (res > 0)
                    {
                        result = true;
                    }                    
                }
            }
            catch (DbException ex)
            {
                // On a database error the code is reported as not in range, with the reason added
                // to ValidationErrors.
                ValidationErrors.Add(new ValidationError("CRDBL05", ex.Message));
            }

            return result;
        }

        /// <summary>
        /// Inserts each card unless a row with the same NumCard and CodFidelity already exists, so
        /// re-sending the same cards adds no duplicates. Returns true only if the whole list was
        /// processed without an exception, and an empty list returns true.
        /// </summary>
        public virtual bool ScriviFidelities(List<CardFidelity> fids)
        {
            bool result = false;
            // The existence check and the insert run as one batch per card, keyed on the
            // NumCard/CodFidelity pair rather than on NumCard alone.
            var stmt = @" IF NOT EXISTS ( select * from SYS_CLIENTI_FIDELITY where [NumCard] = @NumCard and [CodFidelity] = @CodFidelity)
                                    INSERT INTO [SYS_CLIENTI_FIDELITY]
                                       ([NumCard],[CodFidelity],[Attivo],[DataAssociazioneCliente],[ID_Cluster]
                                       ,[DataInserimento],[DataAggiornamento],[Predefinita],[Canale]
                                       ,[DataBlocco],[NegozioBlocco],[OnServer])
                                    VALUES
                                       (@NumCard, @CodFidelity, @Attivo, @DataAssociazioneCliente, @ID_Cluster,
                                         @DataInserimento, @DataAggiornamento, @Predefinita, @Canale,
                                         @DataBlocco, @NegozioBlocco, @OnServer)";
            try
            {
                using (DbCommand cmd = this.database.GetSqlStringCommand(stmt))
                {
                    // Parameters are declared once, outside the loop, and only their values change
                    // per card, so one command object serves the whole list.
                    this.database.AddInParameter(cmd, "NumCard", DbType.Int64);
                    this.database.AddInParameter(cmd, "CodFidelity", DbType.String);
                    this.database.AddInParameter(cmd, "Attivo", DbType.String);
                    this.database.AddInParameter(cmd, "DataAssociazioneCliente", DbType.DateTime);
                    this.database.AddInParameter(cmd, "ID_Cluster", DbType.Int32);                    
                    this.database.AddInParameter(cmd, "DataInserimento", DbType.DateTime);
                    this.database.AddInParameter(cmd, "DataAggiornamento", DbType.DateTime);
                    this.database.AddInParameter(cmd, "Predefinita", DbType.String);
                    this.database.AddInParameter(cmd, "Canale", DbType.String);
                    this.database.AddInParameter(cmd, "DataBlocco", DbType.DateTime);                    
                    this.database.AddInParameter(cmd, "NegozioBlocco", DbType.String);
                    this.database.AddInParameter(cmd, "OnServer", DbType.Int32);

                    foreach (CardFidelity f in fids)
                    {
                        this.database.SetParameterValue(cmd, "NumCard", f.NumCard);
                        this.database.SetParameterValue(cmd, "CodFidelity", f.CodFidelity);
                        this.database.SetParameterValue(cmd, "Attivo", f.Attivo);
                        this.database.SetParameterValue(cmd, "DataAssociazioneCliente", f.DataAssociazioneCliente);
                        this.database.SetParameterValue(cmd, "ID_Cluster", f.ID_Cluster);                        
                        this.database.SetParameterValue(cmd, "DataInserimento", f.DataInserimento);
                        this.database.SetParameterValue(cmd, "DataAggiornamento", f.DataAggiornamento);
                        this.database.SetParameterValue(cmd, "Predefinita", f.Predefinita);
                        this.database.SetParameterValue(cmd, "Canale", f.Canale);                        
                        this.database.SetParameterValue(cmd, "DataBlocco", f.DataBlocco);
                        this.database.SetParameterValue(cmd, "NegozioBlocco", f.NegozioBlocco);
                        this.database.SetParameterValue(cmd, "OnServer", f.OnServer);
                        // Each card is executed separately, and an exception stops the loop at
                        // that card. Cards already executed have been sent to the database before
                        // the catch runs.
                        this.database.ExecuteNonQuery(cmd);
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                // The exception is both logged and recorded as a validation error, and the method
                // then returns false.
                Logger.Error(ex);
                ValidationErrors.Add(new ValidationError("CRDBL01", ex.Message));
            }

            return result;
        }

        
    }
}
