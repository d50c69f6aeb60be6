/*
 * Builds the group markdowns (svendite) that are active on a given date for a given warehouse.
 * Each table row holds its warehouse list, its article filter and its card-type list as
 * BinaryFormatter blobs, and these are deserialized per row. The article filter is turned into SQL
 * by ArticoliBL.GetQueryFiltro and run to collect the matching item codes. Any exception is
 * recorded under code SVEBL01 and ends the loop.
 */
namespace BelvaTro.BusinessLayer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;
    using BelvaTro.BusinessObjects;
    using BelvaTro.Common.Business;

    public class SvenditeGruppoBL : BaseBL
    {
        public List<SvenditaGruppo> GetSveAttivePerMag(string codmag, DateTime data)
        {
            var sveList = new List<SvenditaGruppo>();
            ArticoliBL articoliBL = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
            try
            {
                // Both date bounds are inclusive, and the result keeps the Ordine order.
                string sql = @"Select * from PELBEVO_SVEDETT_GRUPPO 
                WHERE DATAINI<=@data AND DATAFIN>=@data AND ATTIVA='Y' 
                order by Ordine ";
                using (DbCommand cmd = base.database.GetSqlStringCommand(sql))
                {
                    base.database.AddInParameter(cmd, "data", DbType.DateTime, data);
                    using (var dr = base.database.ExecuteReader(cmd))
                    {
                        while (dr.Read())
                        {
                            var whsCodes = new List<string>();
                            // creo la lista di WhsCodes dai dati serializzati nel db
                            var bytes = (byte[])dr["WhsCodes"];
                            MemoryStream ms = new MemoryStream(bytes);
                            var bf = new BinaryFormatter();
                            whsCodes = (List<string>)bf.Deserialize(ms);

                            // An empty warehouse list means the markdown applies to every
                            // warehouse.
                            if (whsCodes.Contains(codmag) || whsCodes.Count == 0) // aggiungo gruppo sconto alla lista solo se il codice magazzino è tra quelli attivi
                            {
                                var sve = new SvenditaGruppo();
                                sve.ID = (int)dr["ID"];
                                sve.Codice = (string)dr["Codice"];                                
                                sve.SottoCod = (string)dr["SottoCod"];                                
                                sve.Ordine = (int)dr["Ordine"];                                
                                sve.Descr = (string)dr["Descr"];
                                sve.DataIni = (DateTime)dr["DataIni"];
                                sve.DataFin = (DateTime)dr["DataFin"];
                                sve.Sco1 = (decimal)dr["Sco1"];
                                sve.ScoVal = (decimal)dr["ScoVal"];
                                sve.PrzNetto = (decimal)dr["PrzNetto"];
                                sve.WhsCodes = whsCodes;

                                // creo l'oggetto Filtro Articoli dai dati serializzati nel db
                                bytes = (byte[])dr["FiltroArticoli"];
                                ms = new MemoryStream(bytes);
                                bf = new BinaryFormatter();
                                sve.FiltroArticoli = (Filtro)bf.Deserialize(ms);

                                // Leggo tutti gli ItemCode filtrati
                                sve.ArtiColiSve = new List<string>();                                

                                // Runs one extra query per matching markdown while the outer
                                // reader is still open.
                                string sqlString = articoliBL.GetQueryFiltro(sve.FiltroArticoli);
                                using(DbCommand cmd1 = base.database.GetSqlStringCommand(sqlString))
                                { 
                                  using (var dr1 = base.database.ExecuteReader(cmd1))
                                  {
                                      while (dr1.Read())
                                      {
                                        sve.ArtiColiSve.Add((string)dr1["Itemcode"]);
                                      }
                                  }
                                }

                                // array tipi anagrafica
                                bytes = (byte[])dr["TipoCard"];
                                ms = new MemoryStream(bytes);
                                bf = new BinaryFormatter();
                                sve.TipoCard = (List<string>)bf.Deserialize(ms);

                                sve.Attiva = (string)dr["Attiva"];
                                sveList.Add(sve);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            { ValidationErrors.Add(new ValidationError("SVEBL01", exp.Message)); System.Diagnostics.Debug.Print(exp.Message + " " + exp.StackTrace); }
            // After an exception, the markdowns added before the failure are still returned,
            // alongside the recorded error.
            return sveList;
        }
    }
}
