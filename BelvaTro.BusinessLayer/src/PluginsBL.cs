/*
 * Reads plugin registrations from PELBEVO_PLUGINS in three forms: a dictionary from name to
 * version, whole-table DataTables with the blob column left empty, and the full rows for one
 * plugin name. Every method catches any exception, adds a ValidationError to ValidationErrors and
 * returns null. Callers must therefore check for null before use.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessLayer
{
  /// <summary>
  /// Classe per la gestione dei plugin SOA
  /// </summary>
  public class PluginsBL : BaseBL
  {
    /// <summary>
    /// Verifica lo stato dei plugin
    /// </summary>
    /// <returns></returns>
    public virtual Dictionary<string, string> CheckPlugins()
    {
      // A duplicate PluginName makes Dictionary.Add throw, and a NULL name or version fails the
      // string cast. In both cases control reaches the catch, which returns null instead of a
      // partial dictionary.
      Dictionary<string, string> dictNomeVersione = new Dictionary<string, string>();
      try
      {
        string Sql = "SELECT PluginName,PluginVer FROM PELBEVO_PLUGINS";

        using (IDataReader dr = database.ExecuteReader(CommandType.Text, Sql))
        {
          while (dr.Read())
          {
            dictNomeVersione.Add((string)dr["PluginName"], (string)dr["PluginVer"]);
          }
        }
      }
      catch (Exception ex)
      {
        ValidationErrors.Add(new ValidationError("PLG01", "Errore durante l'aggiornamento dei plugin. " + ex.Message));
        dictNomeVersione = null;
      }
      return dictNomeVersione;
    }

    public virtual DataTable CheckPluginsGlobal()
    {
      DataTable tablePlugins = new DataTable();
      try
      {
        // PluginBlob is selected as NULL, so the table keeps that column in its schema without
        // carrying the blob contents.
        string Sql = "SELECT [PluginName]\r\n                              ,[PluginVer]\r\n                              ,[PluginInfo]\r\n                              ,NULL as [PluginBlob]\r\n                              ,[WhsCode]\r\n                              ,[SoaId]\r\n                              ,[DataUpd]\r\n                              ,[Attivo]\r\n                              ,[PluginDLL]\r\n                              ,[Tipo]\r\n                              ,[WhsCodes]\r\n                              ,[Cluster]\r\n                              ,[GruppiMag]\r\n                              ,[MagManuale]\r\n                          FROM [PELBEVO_PLUGINS]";

        using (IDataReader dr = database.ExecuteReader(CommandType.Text, Sql))
        {
          tablePlugins.Load(dr);
        }
      }
      catch (Exception ex)
      {
        ValidationErrors.Add(new ValidationError("PLG03", "Errore durante l'aggiornamento dei plugin. " + ex.Message));
        tablePlugins = null;
      }
      return tablePlugins;
    }

    public virtual DataTable CheckPluginsGlobalClient()
    {
      DataTable tablePlugins = new DataTable();
      try
      {
        // Same as CheckPluginsGlobal without Cluster, GruppiMag and MagManuale, and it reports
        // errors under the same PLG03 code.
        string Sql = "SELECT [PluginName]\r\n                              ,[PluginVer]\r\n                              ,[PluginInfo]\r\n                              ,NULL as [PluginBlob]\r\n                              ,[WhsCode]\r\n                              ,[SoaId]\r\n                              ,[DataUpd]\r\n                              ,[Attivo]\r\n                              ,[PluginDLL]\r\n                              ,[Tipo]\r\n                              ,[WhsCodes]\r\n                          FROM [PELBEVO_PLUGINS]";

        using (IDataReader dr = database.ExecuteReader(CommandType.Text, Sql))
        {
          tablePlugins.Load(dr);
        }
      }
      catch (Exception ex)
      {
        ValidationErrors.Add(new ValidationError("PLG03", "Errore durante l'aggiornamento dei plugin. " + ex.Message));
        tablePlugins = null;
      }
      return tablePlugins;
    }

    /// <summary>
    /// Ritorna la riga del plugin Locale che specifico passandogli il nome
    /// </summary>
    /// <param name="NomePlugin"></param>
    /// <returns></returns>
    public virtual DataTable GetPlugin(string NomePlugin)
    {
      DataTable tablePlugins = new DataTable();
      try
      {
        // Selects every column, PluginBlob included. An unknown name gives an empty table, while
        // null signals an error.
        string Sql = "SELECT * FROM PELBEVO_PLUGINS where \r\n                                      PluginName=@nome  ";

        using (DbCommand comm = database.GetSqlStringCommand(Sql))
        {
          database.AddInParameter(comm, "nome", DbType.String, NomePlugin);
          using (IDataReader dr = database.ExecuteReader(comm))
          {
            tablePlugins.Load(dr);
          }
        }
      }
      catch (Exception ex)
      {
        ValidationErrors.Add(new ValidationError("PLG02", "Errore durante l'aggiornamento dei plugin. " + ex.Message));
        tablePlugins = null;
      }
      return tablePlugins;
    }
  }
}
