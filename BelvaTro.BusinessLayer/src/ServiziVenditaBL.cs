/*
 * Keeps two link tables in step with the objects passed in: PELBEVO_SERV_BP ties a service item to
 * its providers, and PELBEVO_SERV_ITB ties an item group to its service items. It also keeps the
 * transport flag in PELBEVO_OITM_S1. Each update method first checks the submitted codes against
 * OITB, OITM or OCRD, recording every problem in ValidationErrors instead of throwing. It then
 * inserts the missing links in one batched INSERT … SELECT … UNION and deletes the links that are
 * no longer in the list. The read methods nest: PopolaServiziGruppo calls GetArticoloServizio for
 * each row, which in turn calls GetFornitoriServizio. Update methods clear ValidationErrors on
 * entry, so after a call it holds only that call's errors.
 */
namespace BelvaTro.BusinessLayer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using BelvaTro.BusinessObjects;
    using BelvaTro.Common.Business;

    public class ServiziVenditaBL : BaseBL
    {
        /// <summary>
        /// Makes the provider rows of servizio match svcProviders exactly, keeping existing rows
        /// and adding the missing ones. Returns true when both statements ran; a SqlException is
        /// stored in ValidationErrors and false is returned, while any other exception propagates
        /// to the caller.
        /// </summary>
        public virtual bool UpdateProvidersToService(string servizio, List<FornitoreServizio> svcProviders)
        {
            bool flag = false;
            base.ValidationErrors.Clear();
            // Always true here, because the list was cleared on the line above.
            if (base.ValidationErrors.Count == 0)
            {
                try
                {
                    string sqlQueryStringServiziBP = string.Empty;
                    // The text given here is a placeholder; CommandText is replaced before
                    // execution, and the delcode parameters are added to this command inside the
                    // loop.
                    using (DbCommand deleteCmd = base.database.GetSqlStringCommand("DELETE FROM PELBEVO_SERV_BP WHERE ServItemCode=@servitemcode"))
                    {
                        base.database.AddInParameter(deleteCmd, "servitemcode", DbType.String, servizio);
                        if (svcProviders.Count > 0)
                        {
                            var sqlInsertServiziBP = @"Insert into PELBEVO_SERV_BP(ServItemCode, ProvCardCode, ProvCardName) 
";
                            // The NOT IN list names every submitted provider, so existing rows for
                            // those providers survive and rows for all other providers of this
                            // item are removed.
                            sqlQueryStringServiziBP = "DELETE FROM PELBEVO_SERV_BP WHERE ServItemCode=@servitemcode AND ProvCardCode NOT IN (";
                            int numProvInserite = 0;
                            int numProv = 0;
                            using (DbCommand insertCmd = base.database.GetSqlStringCommand(sqlInsertServiziBP))
                            {
                                base.database.AddInParameter(insertCmd, "servitemcode", DbType.String, servizio);
                                foreach (FornitoreServizio provs in svcProviders)
                                {
                                    // One existence query per provider; only providers without a
                                    // row for this item go into the insert.
                                    using (DbCommand findCmd = base.database.GetSqlStringCommand("SELECT * FROM PELBEVO_SERV_BP WHERE ServItemCode=@servitemcode AND ProvCardCode=@provcardcode "))
                                    {
                                        base.database.AddInParameter(findCmd, "servitemcode", DbType.String, servizio);
                                        base.database.AddInParameter(findCmd, "provcardcode", DbType.String, provs.Codice);
                                        using (IDataReader dr = base.database.ExecuteReader(findCmd))
                                        {
                                            if (!dr.Read())
                                            {
                                                // Example: providers A (already linked), B and C
                                                // (new) give inscode0/insname0 for B and
                                                // inscode1/insname1 for C, joined by UNION, while
                                                // delcode0..2 cover all three. Two identical entries
                                                // in the list collapse into one row through UNION.
                                                if (numProvInserite > 0)
                                                    sqlInsertServiziBP += " UNION \n";
                                                sqlInsertServiziBP += "(SELECT @servitemcode, @inscode" + numProvInserite + ", @insname" + numProvInserite + ") \n";
                                                base.database.AddInParameter(insertCmd, "inscode" + numProvInserite, DbType.String, provs.Codice);
                                                base.database.AddInParameter(insertCmd, "insname" + numProvInserite, DbType.String, provs.Descrizione);
                                                numProvInserite++;
                                            }
                                        }
                                    }
                                    sqlQueryStringServiziBP += "@delcode" + numProv + ",";
                                    base.database.AddInParameter(deleteCmd, "delcode" + numProv, DbType.String, provs.Codice);
                                    numProv++;
                                }
                                // The loop ran at least once because Count > 0, so the text always
                                // ends with a comma to drop here.
                                sqlQueryStringServiziBP = sqlQueryStringServiziBP.Remove(sqlQueryStringServiziBP.Length - 1, 1);
                                sqlQueryStringServiziBP += ")";
                                // The insert runs before the delete; the delete keeps every listed
                                // code, so the rows just added are not removed.
                                if (numProvInserite > 0)
                                {
                                    insertCmd.CommandText = sqlInsertServiziBP;
                                    base.database.ExecuteNonQuery(insertCmd);
                                }
                            }
                        }
                        else
                        {
                            // An empty list removes every provider link of the item.
                            sqlQueryStringServiziBP = "DELETE FROM PELBEVO_SERV_BP WHERE ServItemCode=@servitemcode";
                        }
                        deleteCmd.CommandText = sqlQueryStringServiziBP;
                        base.database.ExecuteNonQuery(deleteCmd);
                    }
                    flag = true;
                }
                catch (SqlException exceptionSql)
                {
                    base.ValidationErrors.Add(new ValidationError(exceptionSql.ErrorCode.ToString(), exceptionSql.Message));
                }
            }
            return flag;
        }

        /// <summary>
        /// Runs in three phases, each only while ValidationErrors is empty: check the codes, sync
        /// PELBEVO_SERV_ITB, then set ShowServ on the group's rows. Returns true only when the sync
        /// succeeded and the final update threw no SqlException; a failed check leaves it false.
        /// </summary>
        public virtual bool UpdateServicesToGroup(ServiziGruppo svcServices)
        {
            bool flag = false;
            base.ValidationErrors.Clear();
            try
            {
                var sql = @"Select ItmsGrpCod from oitb where ItmsGrpCod = @itmsgrpcod";
                using(var cmd = base.database.GetSqlStringCommand(sql))
                {
                    base.database.AddInParameter(cmd, "itmsgrpcod", DbType.String, svcServices.ItmsGrpCod);
                    using ( var dr = base.database.ExecuteReader(cmd))
                    {
                        if (!dr.Read())
                        {
                            base.ValidationErrors.Add(new ValidationError("", "Il codice gruppo articoli specificato non esiste"));
                        }
                    }
                }
                
                // Item codes are checked only when the group exists and at least one service was
                // submitted.
                if (base.ValidationErrors.Count == 0 && svcServices.Servizi.Count > 0)
                {
                    // Builds a derived table from the submitted codes and keeps those missing from
                    // OITM. With two items: SELECT * FROM( Select @itemcode0 As ItemCode UNION
                    // Select @itemcode1 As ItemCode )AS A WHERE A.ItemCode NOT IN (SELECT ItemCode
                    // FROM OITM). Each returned code becomes one error that carries the code.
                    string sqlFindService = @"SELECT * FROM(
";
                    for (int validator = 0; validator < svcServices.Servizi.Count; validator++)
                    {
                        if (validator > 0)
                            sqlFindService += "UNION \n";
                        sqlFindService += "Select @itemcode" + validator + " As ItemCode \n";
                    }
                    sqlFindService += ")AS A \nWHERE A.ItemCode NOT IN (SELECT ItemCode FROM OITM)";
                    using (DbCommand findCmd = base.database.GetSqlStringCommand(sqlFindService))
                    {
                        for (int validator = 0; validator < svcServices.Servizi.Count; validator++)
                            base.database.AddInParameter(findCmd, "itemcode" + validator, DbType.String, svcServices.Servizi[validator].ItemCode);
                        using (IDataReader dr = base.database.ExecuteReader(findCmd))
                        {
                            while (dr.Read())
                            {
                                base.ValidationErrors.Add(new ValidationError("", "Il codice articolo specificato è inesatto", (string)dr[0]));
                            }
                        }
                    }
                }
            }
            catch (SqlException exceptionSql)
            {
                flag = false;
                base.ValidationErrors.Add(new ValidationError(exceptionSql.ErrorCode.ToString(), exceptionSql.Message));
            }
            if (base.ValidationErrors.Count == 0)
            {
                try
                {                    
                    string sqlQueryStringServiziITB = string.Empty;
                    // Group code rows are selected by the literal text of ItmsGrpCod; the
                    // CommandText is replaced before execution.
                    using (DbCommand deleteCmd = base.database.GetSqlStringCommand("DELETE FROM PELBEVO_SERV_ITB WHERE ItmsGrpCod='" + svcServices.ItmsGrpCod.ToString() + "'"))
                    {
                        if (svcServices.Servizi.Count > 0)
                        {
                            var sqlInsertServiziITB = @"Insert into PELBEVO_SERV_ITB (ItmsGrpCod, ServItemCode, ShowServ) 
";
                            sqlQueryStringServiziITB = "DELETE FROM PELBEVO_SERV_ITB WHERE ItmsGrpCod='" + svcServices.ItmsGrpCod.ToString() + "' AND ServItemCode NOT IN (";
                            string mycstrShowServ = "";
                            // New rows receive the group's ShowServ as 'Y' or 'N' at insert time.
                            mycstrShowServ = (svcServices.ShowServ ? "Y" : "N");
                            int numServInserite = 0;
                            int numServ = 0;
                            using (DbCommand insertCmd = base.database.GetSqlStringCommand(sqlInsertServiziITB))
                            {
                                foreach (ArticoloServizio services in svcServices.Servizi)
                                {
                                    using (DbCommand findCmd = base.database.GetSqlStringCommand(
                                        "SELECT * FROM PELBEVO_SERV_ITB WHERE ItmsGrpCod='" + svcServices.ItmsGrpCod.ToString() + "' AND ServItemCode=@servitemcode "))
                                    {
                                        base.database.AddInParameter(findCmd, "servitemcode", DbType.String, services.ItemCode);
                                        using (IDataReader dr = base.database.ExecuteReader(findCmd))
                                        {
                                            if (!dr.Read())
                                            {
                                                if (numServInserite > 0)
                                                    sqlInsertServiziITB +=" UNION \n";
                                                // The group code is written unquoted, as a number
                                                // literal, inside each SELECT row.
                                                sqlInsertServiziITB += "(SELECT " + svcServices.ItmsGrpCod.ToString() + ",@insitem" + numServInserite + ", '" + mycstrShowServ + "') \n";
                                                base.database.AddInParameter(insertCmd, "insitem" + numServInserite, DbType.String, services.ItemCode);
                                                numServInserite++;
                                            }
                                        }
                                    }
                                    sqlQueryStringServiziITB += "@delitem" + numServ + ",";
                                    base.database.AddInParameter(deleteCmd, "delitem" + numServ, DbType.String, services.ItemCode);
                                    numServ++;
                                }
                                // Count > 0 guarantees a trailing comma to remove.
                                sqlQueryStringServiziITB = sqlQueryStringServiziITB.Remove(sqlQueryStringServiziITB.Length - 1, 1);
                                sqlQueryStringServiziITB +=")";
                                // The insert comes before the delete, which keeps every submitted
                                // item, so the new rows survive.
                                if (numServInserite > 0)
                                {
                                    insertCmd.CommandText = sqlInsertServiziITB;
                                    base.database.ExecuteNonQuery(insertCmd);
                                }
                            }
                        }
                        else
                        {
                            // An empty service list removes every row of the group.
                            sqlQueryStringServiziITB = "DELETE FROM PELBEVO_SERV_ITB WHERE ItmsGrpCod='" + svcServices.ItmsGrpCod.ToString() + "'";
                        }
                        deleteCmd.CommandText = sqlQueryStringServiziITB;
                        base.database.ExecuteNonQuery(deleteCmd);
                    }
                    flag = true;
                }
                catch (SqlException exceptionSql)
                {
                    flag = false;
                    base.ValidationErrors.Add(new ValidationError(exceptionSql.ErrorCode.ToString(), exceptionSql.Message));
                }
            }
            if (base.ValidationErrors.Count == 0)
            {
                try
                {   
                    // Rows that already existed keep their old flag after the sync, so this update
                    // sets ShowServ on every row of the group.
                    string myvalueShowServ = (svcServices.ShowServ ? "Y" : "N");
                    string sqlQueryStringUpdateShowServ = "UPDATE PELBEVO_SERV_ITB SET ShowServ='" + myvalueShowServ + "' WHERE ItmsGrpCod=" + svcServices.ItmsGrpCod.ToString() + " ";
                    this.database.ExecuteNonQuery(CommandType.Text, sqlQueryStringUpdateShowServ);
                }
                catch (SqlException exceptionSql)
                {
                    flag = false;
                    base.ValidationErrors.Add(new ValidationError(exceptionSql.ErrorCode.ToString(), exceptionSql.Message));
                }
            }
            return flag;
        }

        /// <summary>
        /// Lists the providers linked to a service item, taking each name from OCRD; the inner join
        /// leaves out links whose code is not in OCRD. Returns an empty list when there are none.
        /// </summary>
        public virtual List<FornitoreServizio> GetFornitoriServizio(string ItemCode)
        {
            List<FornitoreServizio> list = new List<FornitoreServizio>();
            string sqlQueryStringSERV_BP = @"SELECT A.*, OCRD.CardName As ProvCardName FROM 
";
            sqlQueryStringSERV_BP += "PELBEVO_SERV_BP AS A \n";
            sqlQueryStringSERV_BP += "JOIN OCRD ON A.ProvCardCode=OCRD.CardCode \n";
            sqlQueryStringSERV_BP += "WHERE A.ServItemCode=@itemcode";
            using (DbCommand cmd = base.database.GetSqlStringCommand(sqlQueryStringSERV_BP))
            {
                base.database.AddInParameter(cmd, "itemcode", DbType.String, ItemCode);
                using (IDataReader dr = base.database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                        list.Add(PopolaFornitoreServizio(dr));
                }
            }
            return list;
        }

        public virtual ServiziGruppo GetServiziGruppo(int ItmsGrpCod)
        {
            ServiziGruppo svcService = null;
            string sqlQueryStringGetItemService = "SELECT * FROM PELBEVO_SERV_ITB \nWHERE ItmsGrpCod=@itmgrpcode";
            using (DbCommand cmd = base.database.GetSqlStringCommand(sqlQueryStringGetItemService))
            {
                // The int group code is sent as a string parameter.
                base.database.AddInParameter(cmd, "itmgrpcode", DbType.String, ItmsGrpCod);
                using (IDataReader dr = base.database.ExecuteReader(cmd))
                {
                    // Only the first row is read here; PopolaServiziGruppo reads all the remaining
                    // rows itself.
                    if (dr.Read())
                        svcService = this.PopolaServiziGruppo(dr);
                }
            }
            return svcService;
        }

        /// <summary>
        /// Finds the group of itemCode through OITM and returns that group's service links, or null
        /// when the item's group has none.
        /// </summary>
        public virtual ServiziGruppo GetServiziGruppoByItemCode(string itemCode)
        {
            ServiziGruppo svcService =null;
            var sqlQueryStringGetItemService = @"SELECT * FROM PELBEVO_SERV_ITB s 
JOIN OITM o on o.ItmsGrpCod=s.ItmsGrpCod WHERE ItemCode=@itemcode";

            using (DbCommand cmd = base.database.GetSqlStringCommand(sqlQueryStringGetItemService))
            {
                base.database.AddInParameter(cmd, "itemcode", DbType.String, itemCode);
                using (IDataReader dr = base.database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                        svcService = this.PopolaServiziGruppo(dr);
                }
            }
            return svcService;
        }

        /// <summary>
        /// Expects the reader on its first row and consumes all the rest, so the caller must not
        /// read further. ShowServ ends up true if any row has 'Y'. Every row calls
        /// GetArticoloServizio, which can return null, and that null is then added to Servizi.
        /// </summary>
        protected virtual ServiziGruppo PopolaServiziGruppo(IDataReader dr)
        {
            ServiziGruppo svcGroup = new ServiziGruppo();
            // The cast needs the column to arrive as a 16-bit integer; any other type throws
            // InvalidCastException.
            svcGroup.ItmsGrpCod = (short)dr["ItmsGrpCod"];
            svcGroup.Servizi.Add(GetArticoloServizio((string)dr["ServItemCode"]));
            if ((string)dr["ShowServ"] == "Y")
                svcGroup.ShowServ = true;
            while (dr.Read())
            {
                svcGroup.Servizi.Add(GetArticoloServizio((string)dr["ServItemCode"]));
                if ((string)dr["ShowServ"] == "Y")
                    svcGroup.ShowServ = true;
            }
            return svcGroup;
        }

        /// <summary>
        /// The inner joins return null unless the item has a PELBEVO_OITM_S1 row and appears in at
        /// least one group. When it appears in several groups, only the first row is used.
        /// </summary>
        public virtual ArticoloServizio GetArticoloServizio(string itemCode)
        {
            ArticoloServizio svcService = null;
            string sqlQueryStringGetServiceItem = "Select o.ItemCode as Itemcode, ItemName, Trasporto \nFrom OITM o \nJOIN PELBEVO_OITM_S1 s1 on o.ItemCode = s1.ItemCode \nJOIN PELBEVO_SERV_ITB itb on itb.ServItemCode = o.ItemCode \nWhere o.ItemCode = @itemcode";
            using (DbCommand cmd = base.database.GetSqlStringCommand(sqlQueryStringGetServiceItem))
            {
                base.database.AddInParameter(cmd, "itemcode", DbType.String, itemCode);
                using (IDataReader dr = base.database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        svcService = PopolaArticoloServizio(dr);
                        svcService.Fornitori = GetFornitoriServizio(itemCode);
                        // Sets the same value PopolaArticoloServizio already assigned from the
                        // same column.
                        svcService.IsTransport = (dr["Trasporto"].ToString() == "Y" ? 1 : 0) == 1;
                    }
                }
            }
            return svcService;
        }

        /// <summary>
        /// Same as GetArticoloServizio, except that the LEFT JOIN also finds items that belong to
        /// no group yet.
        /// </summary>
        public virtual ArticoloServizio GetNewArticoloServizio(string itemCode)
        {
            ArticoloServizio svcService = null;
            string sqlQueryStringGetServiceItem = @"Select o.ItemCode as Itemcode, ItemName, Trasporto 
From OITM o 
JOIN PELBEVO_OITM_S1 s1 on o.ItemCode = s1.ItemCode 
LEFT JOIN PELBEVO_SERV_ITB itb on itb.ServItemCode = o.ItemCode 
Where o.ItemCode = @itemcode";
            using (DbCommand cmd = base.database.GetSqlStringCommand(sqlQueryStringGetServiceItem))
            {
                base.database.AddInParameter(cmd, "itemcode", DbType.String, itemCode);
                using (IDataReader dr = base.database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        svcService = PopolaArticoloServizio(dr);
                        svcService.Fornitori = GetFornitoriServizio(itemCode);
                        svcService.IsTransport = (dr["Trasporto"].ToString() == "Y" ? 1 : 0) == 1;
                    }
                }
            }
            return svcService;
        }

        /// <summary>
        /// Checks that the item exists and that every provider is an OCRD record with CardType 'S'.
        /// If both pass, it syncs the providers, then writes the transport flag. Returns true only
        /// if ValidationErrors is empty at the end.
        /// </summary>
        public virtual bool UpdateArticoloServizio(ArticoloServizio servizio)
        {
            Boolean blnResult = false;
            
            base.ValidationErrors.Clear();
            string sqlQueryString = @"Select itemcode from oitm where itemcode = @itemcode";
            using (DbCommand cmd = base.database.GetSqlStringCommand(sqlQueryString))
            {
                base.database.AddInParameter(cmd, "itemcode", DbType.String, servizio.ItemCode);
                using (IDataReader dr = base.database.ExecuteReader(cmd))
                {
                    if (!dr.Read())
                    {
                        base.ValidationErrors.Add(new ValidationError("", "Il codice articolo specificato non esiste"));
                    }
                }
            }
            if (base.ValidationErrors.Count == 0 && servizio.Fornitori.Count > 0)
            {
                string sqlFindFornitori = @"SELECT * FROM(
";
                for (int validator = 0; validator < servizio.Fornitori.Count; validator++)
                {
                    if (validator > 0)
                        sqlFindFornitori += "UNION \n";
                    sqlFindFornitori += "Select @cardcode" + validator + " As CardCode \n";
                }
                // Any code returned is either absent from OCRD or not of type 'S', and each one
                // becomes one error that carries the code.
                sqlFindFornitori += ")AS A \nWHERE A.CardCode NOT IN (SELECT CardCode FROM OCRD WHERE CardType = 'S')";
                using (DbCommand findCmd = base.database.GetSqlStringCommand(sqlFindFornitori))
                {
                    for (int validator = 0; validator < servizio.Fornitori.Count; validator++)
                        base.database.AddInParameter(findCmd, "cardcode" + validator, DbType.String, servizio.Fornitori[validator].Codice);
                    using (IDataReader dr = base.database.ExecuteReader(findCmd))
                    {
                        while (dr.Read())
                        {
                            base.ValidationErrors.Add(new ValidationError("", "Il codice fornitore specificato è inesatto", (string)dr[0]));
                        }
                    }
                }

            }
            // The boolean result is ignored; a failure shows up as the SqlException entry that
            // UpdateProvidersToService adds to ValidationErrors.
            if (base.ValidationErrors.Count == 0)
                UpdateProvidersToService(servizio.ItemCode, servizio.Fornitori);
           
            // The transport update runs even after a failed check; for an item that does not exist
            // it updates zero rows.
            try
            {
              // Gestione transporto
                var strSql = "";
                if (servizio.IsTransport)
                {   
                    strSql = "UPDATE PELBEVO_OITM_S1 SET Trasporto='Y' WHERE ItemCode=@itemcode ";
                }
                else
                {
                    strSql = "UPDATE PELBEVO_OITM_S1 SET Trasporto='N' WHERE ItemCode=@itemcode ";
                }
                using (DbCommand updateCmd = base.database.GetSqlStringCommand(strSql))
                {
                    base.database.AddInParameter(updateCmd, "itemcode", DbType.String, servizio.ItemCode);
                    base.database.ExecuteNonQuery(updateCmd);
                }
            }
            catch(SqlException exceptionSql)
            {
                base.ValidationErrors.Add(new ValidationError(exceptionSql.ErrorCode.ToString(), exceptionSql.Message));
            }
            if (base.ValidationErrors.Count == 0)
               blnResult = true;
            
            return blnResult;
        }

        /// <summary>
        /// Reads only the columns that the two GetArticoloServizio queries select; Fornitori is
        /// left for the caller to fill.
        /// </summary>
        protected virtual ArticoloServizio PopolaArticoloServizio(IDataReader dr)
        {
            ArticoloServizio service = new ArticoloServizio();
            service.ItemName = dr["ItemName"].ToString();
            service.ItemCode = dr["ItemCode"].ToString();
            service.IsTransport = dr["Trasporto"].ToString() == "Y";
            
            return service;
        }

        /// <summary>
        /// Returns the first link row for cardCode across all service items, or null when there is
        /// none.
        /// </summary>
        public virtual FornitoreServizio GetFornitoreServizio(string cardCode)
        {
            FornitoreServizio provider = null;
            string sqlQueryStringSERV_BP = @"SELECT A.*, OCRD.CardName As ProvCardName FROM 
";
            sqlQueryStringSERV_BP += "PELBEVO_SERV_BP AS A \n";
            sqlQueryStringSERV_BP += "JOIN OCRD ON A.ProvCardCode=OCRD.CardCode \n";
            sqlQueryStringSERV_BP += "WHERE A.ProvCardCode=@cardcode";
            using (DbCommand cmd = base.database.GetSqlStringCommand(sqlQueryStringSERV_BP))
            {
                base.database.AddInParameter(cmd, "cardcode", DbType.String, cardCode);
                using (IDataReader dr = base.database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                        provider = PopolaFornitoreServizio(dr);
                }
            }
            return provider;
        }

        /// <summary>
        /// ToString turns a DBNull value into an empty string instead of throwing.
        /// </summary>
        protected virtual FornitoreServizio PopolaFornitoreServizio(IDataReader dr)
        {
            FornitoreServizio provider = new FornitoreServizio();
            provider.Codice = dr["ProvCardCode"].ToString();
            provider.Descrizione = dr["ProvCardName"].ToString();
            return provider;
        }
    }
}
