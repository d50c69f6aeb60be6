/*
 * Reads and writes payment methods stored in PELBEVO_CONDPAG, together with their per-warehouse
 * account rows in PELBEVO_OWHS_CONDPAG. AddModPag and UpdateModPagamento each open a connection
 * and a transaction, then pass both to a protected worker that runs its statements on that
 * transaction. They commit only when the worker returns true. The workers turn any exception into
 * a ValidationError and return false, which leads to a rollback. Most reads map rows through
 * PopolaModPag, which replaces NULL columns with defaults such as "EUR", 1, -2, "X" and "-1";
 * Clear assigns the same defaults, and the writers turn a "-1" CCCircuito back into NULL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelvaTro.Common.Business;
using System.Data.Common;
using BelvaTro.Common.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using BelvaTro.BusinessObjects;

namespace BelvaTro.BusinessLayer
{
  /// <summary>
  /// Classe che gestisce le modalità di pagamento
  /// </summary>
  public class ModPagamentoBL : BaseBL
  {
    /// <summary>
    /// Aggiunge una modalità di pagamento
    /// </summary>
    /// <param name="OPag"></param>
    /// <returns></returns>
    public virtual bool AddModPag(ModPagamento OPag)
    {
      // Stays false unless the worker reports success. The value decides between commit and
      // rollback and is also returned to the caller, who finds the error details in
      // ValidationErrors.
      bool retVal = false;
      using (DbConnection conn = database.CreateConnection())
      {
        conn.Open();
        // The method row and its account rows are all written inside this one transaction, so a
        // failure on any account row also discards the method row.
        using (DbTransaction trans = conn.BeginTransaction())
        {
          retVal = ScriviModPagamento(OPag, conn, trans);
          // The worker catches its own exceptions, so a failure arrives here as false rather than
          // as an exception; rollback is the only path that undoes rows already inserted.
          if (retVal)
          {
            trans.Commit();
          }
          else
          {
            trans.Rollback();
          }
        }
      }
      return retVal;
    }

    /// <summary>
    /// Scrive il nuovo modpagamento
    /// </summary>
    /// <param name="Opag"></param>
    /// <param name="conn"></param>
    /// <param name="trans"></param>
    /// <returns></returns>
    protected virtual bool ScriviModPagamento(ModPagamento Opag, DbConnection conn, DbTransaction trans)
    {
      // Inserts one PELBEVO_CONDPAG row, then one PELBEVO_OWHS_CONDPAG row for each entry in
      // Opag.Conti, all on the caller's connection and transaction. It never commits; AddModPag
      // does that.
      bool retVal = false;
      string Sql = " INSERT INTO [PELBEVO_CONDPAG] "
            + " ([CodPag], [DescPag], [ExtCode], [TipPag], [PayMethCod] "
            + " ,[Attivo], [Ordine], [Standard], [Fidelity], [NumRate], [CAMDIV], [CODDIV], "
            + " [SCONTOATTIVO], [SCONTO],[GroupNum],[ListSOAID],[AttivoPPU],[CCCircuito],[TotFis],[FisNaz],[TFCodPag]) "
            + " VALUES " +
            " (@CodPag, @DescPag, @ExtCode, @TipPag, @PayMethCod, "
            + "  @Attivo, @Ordine, @Standard, @Fidelity, @numrate, @cambio, @divisa, @scontoattivo, @sconto,@GroupNum,@ListSOAID,@AttivoPPU,@CCCircuito,@TotFis,@FisNaz,@TFCodPag)";

      string Sql2 = " INSERT INTO [PELBEVO_OWHS_CONDPAG] "
          + " ([WhsCode], [Attivo], [Conto], [CodPag]) "
          + " VALUES " +
          " (@WhsCode, @Attivo, @Conto, @CodPag)";

      try
      {
        using (DbCommand comm = conn.CreateCommand())
        {
          comm.CommandText = Sql;

          database.AddInParameter(comm, "CodPag", DbType.String, Opag.CodPag);
          database.AddInParameter(comm, "DescPag", DbType.String, Opag.DescPag);
          database.AddInParameter(comm, "ExtCode", DbType.String, Opag.ExtCode);
          database.AddInParameter(comm, "TipPag", DbType.String, Opag.TipPag);
          database.AddInParameter(comm, "PayMethCod", DbType.String, Opag.PayMethCod);
          database.AddInParameter(comm, "Attivo", DbType.String, Opag.Attivo);
          database.AddInParameter(comm, "Ordine", DbType.Int16, Opag.Ordine);
          database.AddInParameter(comm, "Standard", DbType.String, Opag.Standard);
          database.AddInParameter(comm, "Fidelity", DbType.String, Opag.Fidelity);
          database.AddInParameter(comm, "numrate", DbType.Int32, Opag.NumRate);
          database.AddInParameter(comm, "cambio", DbType.Decimal, Opag.Cambio);
          database.AddInParameter(comm, "divisa", DbType.String, Opag.Divisa);
          // The bool is stored as "Y" or "N"; PopolaModPag reads it back as true only for the
          // exact string "Y".
          database.AddInParameter(comm, "scontoattivo", DbType.String, Opag.ScontoAttivo ? "Y" : "N");
          database.AddInParameter(comm, "sconto", DbType.Decimal, Opag.Sconto);
          database.AddInParameter(comm, "GroupNum", DbType.Int16, Opag.GroupNum);

          // Stores the station ids as one comma-separated string, e.g. ["3","7","12"] becomes
          // "3,7,12", and an empty list becomes "". A null ElencoSoaID throws here, inside the
          // try, so the method records MPAG01 and returns false.
          var elencosoaID = String.Join(",", Opag.ElencoSoaID.ToArray()); // Trasforma la lista in una stringa
          database.AddInParameter(comm, "ListSOAID", DbType.String, elencosoaID);
          database.AddInParameter(comm, "AttivoPPU", DbType.String, Opag.AttivoPPU);

          // "-1" is the in-memory marker for no circuit. It is written as NULL, and both
          // PopolaModPag and Clear turn NULL back into "-1".
          if (Opag.CCCircuito == "-1") { database.AddInParameter(comm, "CCCircuito", DbType.String, DBNull.Value); }
          else { database.AddInParameter(comm, "CCCircuito", DbType.String, Opag.CCCircuito); }

          database.AddInParameter(comm, "TotFis", DbType.String, Opag.TotFis);
          database.AddInParameter(comm, "FisNaz", DbType.String, Opag.FisNaz);
          database.AddInParameter(comm, "TFCodPag", DbType.String, Opag.TaxFreeCod);

          // Runs on the passed transaction, so it belongs to the same unit of work as the account
          // rows below.
          database.ExecuteNonQuery(comm, trans);
        }
        using (DbCommand comm2 = conn.CreateCommand())
        {
          comm2.CommandText = Sql2;
          // The parameters are declared once without values and then reassigned for each row, so a
          // single command object serves every insert in the loop.
          database.AddInParameter(comm2, "WhsCode", DbType.String);
          database.AddInParameter(comm2, "Attivo", DbType.String);
          database.AddInParameter(comm2, "Conto", DbType.String);
          database.AddInParameter(comm2, "CodPag", DbType.String);

          // When Conti is null or empty, only the method row is written.
          if (Opag.Conti != null)
          {
            for (int i = 0; i < Opag.Conti.Count; i++)
            {
              ContiModPagamento riga = Opag.Conti[i];
              database.SetParameterValue(comm2, "WhsCode", riga.WhsCode);
              database.SetParameterValue(comm2, "Attivo", riga.Attivo);
              database.SetParameterValue(comm2, "Conto", riga.Conto);
              // Each account row is written with its own CodPag rather than Opag.CodPag, so the
              // link to this method holds only if the caller set that code on every row.
              database.SetParameterValue(comm2, "CodPag", riga.CodPag);
              database.ExecuteNonQuery(comm2, trans);
            }
          }
        }
        // Reached only when every statement ran without throwing; the number of affected rows is
        // not checked.
        retVal = true;
      }
      catch (Exception ex)
      {
        // Any exception is reported as MPAG01 with the provider message appended, and the false
        // result makes AddModPag roll back.
        ValidationErrors.Add(new ValidationError("MPAG01", "Errore durante la scrittura del metodo di pagamento. " + ex.Message));
        retVal = false;
      }
      return retVal;
    }

    /// <summary>
    /// Aggiorna la modalità di pagamento
    /// </summary>
    /// <param name="Pag"></param>
    /// <returns></returns>
    public virtual bool UpdateModPagamento(ModPagamento Pag)
    {
      // Follows the same pattern as AddModPag. The update, the delete of the old account rows and
      // the reinserts share one transaction, so a failure leaves the stored rows as they were.
      bool retVal = false;
      using (DbConnection conn = database.CreateConnection())
      {
        conn.Open();
        using (DbTransaction trans = conn.BeginTransaction())
        {
          retVal = AggiornaModPag(Pag, conn, trans);
          if (retVal)
          {
            trans.Commit();
          }
          else
          {
            trans.Rollback();
          }
        }
      }
      return retVal;
    }

    /// <summary>
    /// Aggiorna la modalità di pagamento
    /// </summary>
    /// <param name="Opag"></param>
    /// <param name="conn"></param>
    /// <param name="trans"></param>
    /// <returns></returns>
    protected virtual bool AggiornaModPag(ModPagamento Opag, DbConnection conn, DbTransaction trans)
    {
      // Updates the method row keyed by CodPag, deletes every account row for that code and
      // reinserts Opag.Conti, all on the caller's transaction.
      bool retVal = false;
      string Sql = " Update PELBEVO_CONDPAG " +
             " set Attivo=@Attivo, " +
             " descpag=@descpag, " +
             " tippag=@tippag , " +
             " paymethcod=@paymethcod , " +
             " Extcode=@extcode , " +
             " Fidelity = @Fidelity, " +
             " CODDIV = @divisa, " +
             " CAMDIV = @cambio, " +
             " NumRate = @numrate, " +
             " scontoattivo = @scontoattivo, " +
             " sconto=@sconto, " +
             " GroupNum=@GroupNum," +
             " ListSOAID = @ListSOAID, " +
             " AttivoPPU = @AttivoPPU, " +
             " CCCircuito = @CCCircuito, " +
             " TotFis = @TotFis, " +
             " FisNaz = @FisNaz, " +
             " TFCodPag = @TFCodPag " +
    " where codpag=@codpag";

      string Sql2 = "Delete from pelbevo_owhs_condpag where codpag = @codpag";
      string Sql3 = " INSERT INTO [PELBEVO_OWHS_CONDPAG] "
             + " ([WhsCode], [Attivo], [Conto], [CodPag]) "
             + " VALUES " +
             " (@WhsCode, @Attivo, @Conto, @CodPag)";
      try
      {
        using (DbCommand comm = conn.CreateCommand())
        {
          comm.CommandText = Sql;

          database.AddInParameter(comm, "CodPag", DbType.String, Opag.CodPag);
          database.AddInParameter(comm, "DescPag", DbType.String, Opag.DescPag);
          database.AddInParameter(comm, "ExtCode", DbType.String, Opag.ExtCode);
          database.AddInParameter(comm, "TipPag", DbType.String, Opag.TipPag);
          database.AddInParameter(comm, "PayMethCod", DbType.String, Opag.PayMethCod);
          database.AddInParameter(comm, "Attivo", DbType.String, Opag.Attivo);
          database.AddInParameter(comm, "Ordine", DbType.Int16, Opag.Ordine);
          database.AddInParameter(comm, "Standard", DbType.String, Opag.Standard);
          database.AddInParameter(comm, "Fidelity", DbType.String, Opag.Fidelity);
          database.AddInParameter(comm, "divisa", DbType.String, Opag.Divisa);
          database.AddInParameter(comm, "cambio", DbType.Decimal, Opag.Cambio);
          database.AddInParameter(comm, "numrate", DbType.Int32, Opag.NumRate);
          database.AddInParameter(comm, "scontoattivo", DbType.String, Opag.ScontoAttivo ? "Y" : "N");
          database.AddInParameter(comm, "sconto", DbType.Decimal, Opag.Sconto);
          database.AddInParameter(comm, "GroupNum", DbType.Int16, Opag.GroupNum);

          // Uses the same comma-joined encoding as ScriviModPagamento; an empty list sets
          // ListSOAID to "".
          var elencosoaID = String.Join(",", Opag.ElencoSoaID.ToArray()); // Trasforma la lista in una stringa
          database.AddInParameter(comm, "ListSOAID", DbType.String, elencosoaID);
          database.AddInParameter(comm, "AttivoPPU", DbType.String, Opag.AttivoPPU);

          if (Opag.CCCircuito == "-1") { database.AddInParameter(comm, "CCCircuito", DbType.String, DBNull.Value); }
          else { database.AddInParameter(comm, "CCCircuito", DbType.String, Opag.CCCircuito); }

          database.AddInParameter(comm, "TotFis", DbType.String, Opag.TotFis);
          database.AddInParameter(comm, "FisNaz", DbType.String, Opag.FisNaz);
          database.AddInParameter(comm, "TFCodPag", DbType.String, Opag.TaxFreeCod);

          // An unknown CodPag updates no row and raises no error, so execution continues to the
          // delete and the inserts.
          database.ExecuteNonQuery(comm, trans);
        }
        using (DbCommand comm2 = conn.CreateCommand())
        {
          comm2.CommandText = Sql2;
          // All four parameters are declared up front even though the delete uses only @codpag.
          // The same command is reused for the insert once its text is swapped.
          database.AddInParameter(comm2, "WhsCode", DbType.String);
          database.AddInParameter(comm2, "Attivo", DbType.String);
          database.AddInParameter(comm2, "Conto", DbType.String);
          database.AddInParameter(comm2, "CodPag", DbType.String);
          database.SetParameterValue(comm2, "CodPag", Opag.CodPag);
          // Deleting before inserting makes the account rows an exact replacement. With Conti
          // null, the method is left with no account rows at all.
          database.ExecuteNonQuery(comm2, trans);
          comm2.CommandText = Sql3;
          if (Opag.Conti != null)
          {
            for (int i = 0; i < Opag.Conti.Count; i++)
            {
              ContiModPagamento riga = Opag.Conti[i];
              database.SetParameterValue(comm2, "WhsCode", riga.WhsCode);
              database.SetParameterValue(comm2, "Attivo", riga.Attivo);
              database.SetParameterValue(comm2, "Conto", riga.Conto);
              database.SetParameterValue(comm2, "CodPag", riga.CodPag);
              database.ExecuteNonQuery(comm2, trans);
            }
          }
        }
        // Returns true even when the UPDATE matched no row, because row counts are not checked.
        retVal = true;
      }
      catch (Exception ex)
      {
        // Any failure is recorded as MPAG01, the same code used by the insert path, and false
        // makes UpdateModPagamento roll back.
        ValidationErrors.Add(new ValidationError("MPAG01", "Errore durante l'aggiornamento della modalità di pagamento. " + ex.Message));

        retVal = false;
      }
      return retVal;
    }

    /// <summary>
    /// Metodo per la lettura del conto
    /// </summary>
    /// <param name="codmag"></param>
    /// <param name="codpag"></param>
    /// <returns></returns>
    public string GetContoModPag(string codmag, string codpag)
    {
      // Returns the account for one method and warehouse. It returns "" when no row matches or
      // Conto is NULL, and reads only the first row if several match.
      string retVal = "";
      string Sql = " Select Conto " +
                     " from pelbevo_owhs_condpag  " +
                     " where CODPAG = @codpag and WhsCode=@mag ";
      using (DbCommand commd = database.GetSqlStringCommand(Sql))
      {
        database.AddInParameter(commd, "codpag", DbType.String, codpag);
        database.AddInParameter(commd, "mag", DbType.String, codmag);

        using (IDataReader dr = database.ExecuteReader(commd))
        {
          if (dr.Read())
          {
            if (dr["Conto"] != DBNull.Value)
            {
              retVal = (string)dr["Conto"];
            }
          }
        }
      }
      return retVal;
    }


    public List<ModPagamento> GetListaModPagamento()
    {
      // Returns only active methods, ordered by Ordine. The query names every column that
      // PopolaModPag reads by name, and its ISNULL defaults match the ones PopolaModPag applies.
      List<ModPagamento> mp = new List<ModPagamento>();
      string Sql = "SELECT Codpag, DescPag, ExtCode, TipPag, Ordine, Attivo, \r\n                           Standard, PayMethCod, ISNULL(CodDiv, 'EUR') AS CodDiv, \r\n                           ISNULL(Fidelity, 'N') AS Fidelity, ISNULL(NumRate, 1) AS NumRate, \r\n                           ISNULL(CAMDIV, 1) AS CAMDIV, ISNULL(SCONTOATTIVO, 'N') AS ScontoAttivo, \r\n                           ISNULL(SCONTO, 0) AS Sconto, ISNULL(ListSOAID, '') AS ListSOAID, TotFis, FisNaz, GroupNum,\r\n                           AttivoPPU, CCCircuito, TFCodPag\r\n                         FROM PELBEVO_CONDPAG\r\n                         WHERE(Attivo = 'Y')\r\n                         ORDER BY Ordine";

      using (IDataReader dr = database.ExecuteReader(CommandType.Text, Sql))
      {
        while (dr.Read())
        {
          mp.Add(PopolaModPag(dr));
        }
      }
      return mp;
    }

    /// <summary>
    /// Metodo per il ritorno della lista delle modalità di pagamento
    /// </summary>
    /// <returns></returns>
    public List<ModPagamento> GetListaModPagamentoByDivisa(string divisa)
    {
      // Treats a NULL CodDiv as 'EUR', so a divisa of "EUR" also returns methods with no currency
      // set. Active filter and ordering are the same as GetListaModPagamento.
      List<ModPagamento> mp = new List<ModPagamento>();
      string Sql = "SELECT Attivo, ISNULL(CAMDIV, 1) AS CAMDIV, ISNULL(CodDiv, 'EUR') AS CodDiv, Codpag, \r\n                         DescPag, ExtCode, ISNULL(Fidelity, 'N') AS Fidelity, FisNaz, ISNULL(NumRate, 1) \r\n                         AS NumRate, Ordine, PayMethCod, ISNULL(ListSOAID, '') AS ListSOAID, ISNULL(SCONTO, 0) AS Sconto, \r\n                         ISNULL(SCONTOATTIVO, 'N') AS ScontoAttivo, Standard, TipPag, TotFis, FisNaz, GroupNum,\r\n                         AttivoPPU, CCCircuito, TFCodPag\r\n                         FROM PELBEVO_CONDPAG\r\n                         WHERE(Attivo = 'Y') AND(ISNULL(CodDiv, N'EUR') = @divisa)\r\n                         ORDER BY Ordine";

      using (DbCommand comm = database.GetSqlStringCommand(Sql))
      {
        database.AddInParameter(comm, "divisa", DbType.String, divisa);
        using (IDataReader dr = database.ExecuteReader(comm))
        {
          while (dr.Read())
          {
            mp.Add(PopolaModPag(dr));
          }
        }
      }
      return mp;
    }

    /// <summary>
    /// Metodo per la lettura di una modalità di pagamento con popolamento dei conti
    /// </summary>
    /// <param name="codPag"></param>
    /// <returns></returns>
    public ModPagamento GetModPag(string codPag)
    {
      // Returns null when codPag matches no row. Otherwise it reads the method, then its account
      // rows ordered by WhsCode.
      ModPagamento mpag = null;
      string sql = "Select * from pelbevo_condpag  where codpag=@codpag ";

      using (DbCommand comm = database.GetSqlStringCommand(sql))
      {
        database.AddInParameter(comm, "codpag", DbType.String, codPag);
        using (IDataReader dr = database.ExecuteReader(comm))
        {
          if (dr.Read())
          {
            mpag = PopolaModPag(dr);
          }
        }
      }

      if (mpag != null)
      {
        // Popolo i conti associati a questa modalità di pagamento
        sql = "Select * from PELBEVO_OWHS_CONDPAG Where CodPag = @codpag Order By WhsCode";
        // Conti is set to an empty list before reading, so a method that is found never has a null
        // Conti, even when it has no accounts.
        mpag.Conti = new List<ContiModPagamento>();
        // Exceptions while reading accounts are swallowed. The method is still returned, with
        // Conti holding whatever rows were read before the error.
        try
        {
          using (DbCommand comm = database.GetSqlStringCommand(sql))
          {
            database.AddInParameter(comm, "codpag", DbType.String, codPag);
            using (IDataReader dr = database.ExecuteReader(comm))
            {
              while (dr.Read())
              {
                ContiModPagamento c = new ContiModPagamento();
                PopolaRigaPag(dr, ref c);
                mpag.Conti.Add(c);
              }
            }
          }
        }
        catch (Exception)
        {
        }

      }
      return mpag;

    }


    /// <summary>
    /// Metodo per la lettura di una modalità di pagamento senza popolamento dei conti
    /// </summary>
    /// <param name="codPag"></param>
    /// <returns></returns>
    public ModPagamento GetModPagNoConti(string codPag)
    {
      // Same lookup as GetModPag without the second query, so Conti is not filled here.
      ModPagamento mpag = null;
      string Sql = "Select * from pelbevo_condpag  where codpag=@codpag ";

      using (DbCommand comm = database.GetSqlStringCommand(Sql))
      {
        database.AddInParameter(comm, "codpag", DbType.String, codPag);
        using (IDataReader dr = database.ExecuteReader(comm))
        {
          if (dr.Read())
          {
            mpag = PopolaModPag(dr);
          }
        }
      }
      return mpag;

    }

    /// <summary>
    /// Metodo per il ritorno della condizione pagamento
    /// </summary>
    /// <returns></returns>
    public ModPagamento GetModPagamentoDefault(int postazione, string divisa)
    {
      // Returns the first active standard method for the currency whose ListSOAID is empty or
      // contains postazione as a whole item, or null if there is none. For postazione 7, the
      // values "7", "7,12", "3,7" and "3,7,12" match through the four patterns, while "17", "3,70"
      // and "3, 7" do not. CodDiv is compared directly, so rows with a NULL CodDiv never match,
      // and with no ORDER BY the database decides which matching row comes first.
      ModPagamento mpag = null;
      string Sql = "Select * from pelbevo_condpag  where Attivo = 'Y' and [Standard]='Y' and CodDiv = @divisa and\r\n                            (isnull(ListSOAID, '') = '' or ListSOAID = @postazione or ListSOAID like @postazione + ',%' \r\n                                or ListSOAID like '%,' + @postazione or ListSOAID like '%,' + @postazione + ',%')";

      using (DbCommand comm = database.GetSqlStringCommand(Sql))
      {
        // Bound as a string so that '%,' + @postazione concatenates text.
        database.AddInParameter(comm, "postazione", DbType.String, postazione);
        database.AddInParameter(comm, "divisa", DbType.String, divisa);
        using (IDataReader dr = database.ExecuteReader(comm))
        {
          if (dr.Read())
          {
            mpag = PopolaModPag(dr);
          }
        }
      }
      return mpag;
    }

    /// <summary>
    /// Metodo per la lettura dello stato PPU negli id SOA passati
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    public virtual ModPagamento[] IsPPUActive(int n, string[] posclientconfig)
    {
      // Always returns null in this class; being virtual, it can be overridden.
      return null;

    }

    public virtual ModPagamento getModPag4AcqId(int sid, int Aid, string tipCard)
    {
      // Always returns null in this class.
      return null;
    }
    public virtual string getCondPagPPU(string condPag)
    {
      // Always returns null in this class.
      return null;
    }

    public virtual string ConvertPosTipag(string h)
    {
      // Returns the input unchanged in this class.
      string tipo = h;
      return tipo;
    }

    public virtual ModPagamento getPPUConsolidationCodPag(int sid, string[] posclientconfig)
    {
      // Always returns null in this class.
      return null;
    }


    public bool IsCodPagActiveForFidelity(string codPag)
    {
      // A missing or inactive codPag leaves StatoFidelity at "N" and so returns false; the query
      // itself turns a NULL Fidelity into 'N'.
      bool retVal = false;
      string StatoFidelity = "N";

      string Sql = "Select isnull(Fidelity, 'N') as Fidelity FROM pelbevo_condpag WHERE codpag = @codpag and attivo = 'Y'";

      using (DbCommand comm = database.GetSqlStringCommand(Sql))
      {
        database.AddInParameter(comm, "codpag", DbType.String, codPag);
        using (IDataReader dr = database.ExecuteReader(comm))
        {
          if (dr.Read())
          {
            StatoFidelity = DataUtils.ReadString(dr["Fidelity"], true);
          }
        }
      }
      // Only "N" counts as off. Any other value returned by DataUtils.ReadString, such as "Y",
      // gives true.
      if (StatoFidelity == "N")
      {
        retVal = false;
      }
      else
      {
        retVal = true;
      }

      return retVal;
    }

    /// <summary>
    /// Popola la riga
    /// </summary>
    /// <param name="dr"></param>
    /// <param name="riga"></param>
    private void PopolaRigaPag(IDataReader dr, ref ContiModPagamento riga)
    {
      // Fills the four account fields from the current reader row, read by column name.
      riga.Attivo = DataUtils.ReadString(dr["Attivo"], true);
      riga.CodPag = DataUtils.ReadString(dr["CodPag"], true);
      riga.Conto = DataUtils.ReadString(dr["Conto"], true);
      riga.WhsCode = DataUtils.ReadString(dr["WhsCode"], true);
    }

    /// <summary>
    /// Popola la modalità di pagamento
    /// </summary>
    /// <param name="dr"></param>
    /// <returns></returns>
    protected virtual ModPagamento PopolaModPag(IDataReader dr)
    {
      // Maps the current reader row to a new ModPagamento. Every column named here must be present
      // in the caller's query, or the indexer throws.
      ModPagamento mp = new ModPagamento();
      mp.CodPag = DataUtils.ReadString(dr["CodPag"], true);
      mp.Attivo = DataUtils.ReadString(dr["Attivo"], true);
      mp.DescPag = DataUtils.ReadString(dr["DescPag"], true);
      mp.ExtCode = DataUtils.ReadString(dr["ExtCode"], true);
      mp.Ordine = DataUtils.ReadInt(dr["Ordine"]);
      mp.PayMethCod = DataUtils.ReadString(dr["PayMethCod"], true);
      mp.Standard = DataUtils.ReadString(dr["Standard"], true);
      mp.TipPag = DataUtils.ReadString(dr["TipPag"], true);
      // Cast directly, so a non-NULL value must already be a string; NULL becomes "N".
      mp.Fidelity = dr["Fidelity"] != DBNull.Value ? (string)dr["Fidelity"] : "N";
      mp.Divisa = dr["CODDIV"] != DBNull.Value ? DataUtils.ReadString(dr["CODDIV"], true) : "EUR";
      mp.Cambio = dr["CAMDIV"] != DBNull.Value ? DataUtils.ReadDecimal(dr["CAMDIV"]) : 1;
      mp.NumRate = dr["NumRate"] != DBNull.Value ? DataUtils.ReadInt(dr["NumRate"]) : 1;
      // True only for the exact string "Y"; NULL or any other value gives false.
      mp.ScontoAttivo = dr["ScontoAttivo"] != DBNull.Value && ((string)dr["ScontoAttivo"] == "Y");
      mp.Sconto = dr["Sconto"] != DBNull.Value ? DataUtils.ReadDecimal(dr["Sconto"]) : 0;
      // A NULL GroupNum becomes -2, the same value that Clear assigns.
      mp.GroupNum = dr["GroupNum"] != DBNull.Value ? DataUtils.ReadInt16(dr["GroupNum"]) : short.Parse("-2");
      // A non-blank value is split on commas, e.g. "3,7,12" gives ["3","7","12"]. NULL or
      // whitespace gives an empty list, never null.
      mp.ElencoSoaID = (dr["ListSOAID"] != DBNull.Value && dr["ListSOAID"].ToString().Trim() != "") ? DataUtils.ReadString(dr["ListSOAID"], true).Split(',').ToList() : new List<string>();
      mp.AttivoPPU = dr["AttivoPPU"] != DBNull.Value ? (string)dr["AttivoPPU"] : "X";
      // NULL becomes "-1", which both write methods turn back into NULL.
      mp.CCCircuito = dr["CCCircuito"] != DBNull.Value ? (string)dr["CCCircuito"] : "-1";
      mp.TotFis = DataUtils.ReadString(dr["TotFis"], true);
      mp.FisNaz = DataUtils.ReadString(dr["FisNaz"], true);
      mp.TaxFreeCod = DataUtils.ReadString(dr["TFCodPag"], true);

      return mp;
    }


    public void Clear(ModPagamento opag)
    {
      // Resets the fields to the defaults PopolaModPag uses for NULL columns. Conti and
      // ElencoSoaID get new empty lists, so the object can be written without ElencoSoaID being
      // null.
      opag.CodPag = "";
      opag.Attivo = "N";
      opag.DescPag = "";
      opag.ExtCode = "";
      opag.PayMethCod = "";
      opag.GroupNum = -2;
      opag.Standard = "N";
      opag.TipPag = "";
      opag.Fidelity = "N";
      opag.Cambio = 1;
      opag.NumRate = 1;
      opag.Divisa = "EUR";
      opag.Conti = new List<ContiModPagamento>();
      opag.ScontoAttivo = false;
      opag.Sconto = 0;
      opag.ElencoSoaID = new List<string>();
      opag.AttivoPPU = "X";
      opag.CCCircuito = "-1";
      opag.TotFis = string.Empty;
      opag.FisNaz = string.Empty;
      opag.TaxFreeCod = string.Empty;
    }

  }
}
