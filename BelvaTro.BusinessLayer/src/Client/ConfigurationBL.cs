/*
 * Reads and writes the point-of-sale configuration kept in two tables: one row per host in
 * PELBEVO_HOSTCONFIG and the client-wide settings in PELBEVO_DBCONFIG. Readers map each column
 * onto HostConfig or ClientDBConfig. Most optional columns sit in their own try/catch, so a
 * missing column or an unexpected type gives a fallback value and a log line instead of failing
 * the whole load. GetDBConfig also resolves the country through GetNazione and can replace the
 * price list with the one GetListinoValido finds for today. The setters that validate their input
 * share one ValidationErrors list, cleared at the start of each call and read back through
 * GetLastValidationErrors.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;

using BelvaTro.BusinessObjects;
using System.Data;
using System.Data.Common;
using BelvaTro.Common.Logging;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;

namespace BelvaTro.BusinessLayer.Client {

    #region Class ConfigurationBL

    /// <summary>
    /// Holds no state but the injected Database and the validation list, so one instance can serve
    /// several calls in a row as long as a database has been supplied first.
    /// </summary>
    public class ConfigurationBL {

        /// <summary>
        /// Every query goes through this Enterprise Library Database; with the parameterless
        /// constructor it stays null until SetDatabase runs, and any query before that throws
        /// NullReferenceException.
        /// </summary>
        private Database database;
        /// <summary>
        /// Filled only by SetNumeroCassa and SetDBConfig, each of which clears it first, so it
        /// describes the most recent of those two calls only.
        /// </summary>
        private readonly List<ValidationError> ValidationErrors = new List<ValidationError>();

        /// <summary>
        /// Injects the database used by every query in the class.
        /// </summary>
        public ConfigurationBL(Database database) {
            this.database = database;
        }

        /// <summary>
        /// Leaves the database unset; SetDatabase must be called before any other method.
        /// </summary>
        public ConfigurationBL() { }

        /// <summary>
        /// Replaces the database for all later calls on this instance.
        /// </summary>
        public void SetDatabase(Database database) {
            this.database = database;
        }

        /// <summary>
        /// Hands back the field itself, not a copy, so a later SetNumeroCassa or SetDBConfig call
        /// clears and refills the list the caller is holding.
        /// </summary>
        public List<ValidationError> GetLastValidationErrors() {
            return ValidationErrors;
        }

        /// <summary>
        /// Looks up the row whose hostname matches and returns null when there is none. Only the
        /// first matching row is read. The required columns are cast directly, so a DBNull or a
        /// missing column there throws out of the method.
        /// </summary>
        public virtual HostConfig GetHostConfig(string hostName) {
            HostConfig Item = null;
            string sqlCommand = "Select * from PELBEVO_HOSTCONFIG where hostname = @hostname";

            using (DbCommand dbCommand = database.GetSqlStringCommand(sqlCommand)) {
                database.AddInParameter(dbCommand, "hostname", DbType.String, hostName);
                using (IDataReader dr = database.ExecuteReader(dbCommand)) {
                    if (dr.Read()) {
                        Item = new HostConfig();
                        Item.HostName = dr["HostName"].ToString();
                        Item.NumCassa = (short)dr["NumCassa"];
                        // SlpCode is the one required-looking column that tolerates DBNull,
                        // mapping it to 0.
                        Item.SlpCode = (dr["SlpCode"] != DBNull.Value ? (short)dr["SlpCode"] : (short)0);
                        Item.SOA_ID = (int)dr["SOA_ID"];
                        // A DBNull UserID makes this string cast throw an InvalidCastException
                        // that nothing here catches.
                        Item.UserID = (string)dr["UserID"];
                        // Both warehouse fields share one try, so a DBNull or missing column in
                        // either one resets both to empty strings.
                        try { Item.Magazzino = (string)dr["Magazzino"]; Item.MagazzinoVis = (string)dr["MagazzinoVis"]; } catch (Exception) { Item.Magazzino = ""; Item.MagazzinoVis = ""; Logger.Error("Dati magazzino non inizializzati"); }
                        // Each optional column follows this pattern: DBNull maps to a default,
                        // while an exception (column absent or not a string) takes the catch
                        // branch. Here the two defaults differ, "N" for DBNull and an empty string
                        // on exception.
                        try { Item.GestApriChiudi = ((dr["GestApriChiudi"] == DBNull.Value) ? "N" : (string)dr["GestApriChiudi"]); } catch (Exception) { Item.GestApriChiudi = ""; Logger.Error("Colonna gestaprichiudi non inizializzata"); }
                        try { Item.TipoArrotondamento = ((dr["TipoArrotondamento"] == DBNull.Value) ? "" : (string)dr["TipoArrotondamento"]); } catch (Exception) { Item.TipoArrotondamento = ""; Logger.Error("Colonna TipoArrotondamento non inizializzata"); }
                        try { Item.RfidDefault = ((dr["RfidDefault"] == DBNull.Value) ? "N" : (string)dr["RfidDefault"]); } catch (Exception) { Item.RfidDefault = "N"; Logger.Error("Colonna RfidDefault non inizializzata"); }
                        try { Item.BOFF_ConsInt = ((dr["BOFF_ConsInt"] == DBNull.Value) ? "N" : (string)dr["BOFF_ConsInt"]); } catch (Exception) { Item.BOFF_ConsInt = "N"; Logger.Error("Colonna BOFF_ConsInt non inizializzata"); }
                        try { Item.BOFF_CambioMagazz = ((dr["BOFF_CambioMagazz"] == DBNull.Value) ? "N" : (string)dr["BOFF_CambioMagazz"]); } catch (Exception) { Item.BOFF_CambioMagazz = "N"; Logger.Error("Colonna BOFF_CambioMagazz non inizializzata"); }
                        try { Item.BOFF_OrdTrasf = ((dr["BOFF_OrdTrasf"] == DBNull.Value) ? "N" : (string)dr["BOFF_OrdTrasf"]); } catch (Exception) { Item.BOFF_OrdTrasf = "N"; Logger.Error("Colonna BOFF_OrdTrasf non inizializzata"); }
                        try { Item.BOFF_RipSostituz = ((dr["BOFF_RipSostituz"] == DBNull.Value) ? "N" : (string)dr["BOFF_RipSostituz"]); } catch (Exception) { Item.BOFF_RipSostituz = "N"; Logger.Error("Colonna BOFF_RipSostituz non inizializzata"); }
                        try { Item.BOFF_RiscMerce = ((dr["BOFF_RiscMerce"] == DBNull.Value) ? "N" : (string)dr["BOFF_RiscMerce"]); } catch (Exception) { Item.BOFF_RiscMerce = "N"; Logger.Error("Colonna BOFF_RiscMerce non inizializzata"); }
                        try { Item.BOFF_TrasfStock = ((dr["BOFF_TrasfStock"] == DBNull.Value) ? "N" : (string)dr["BOFF_TrasfStock"]); } catch (Exception) { Item.BOFF_TrasfStock = "N"; Logger.Error("Colonna BOFF_TrasfStock non inizializzata"); }
                        try { Item.DirectRate = ((dr["DirectRate"] == DBNull.Value) ? "N" : (string)dr["DirectRate"]); } catch (Exception) { Item.DirectRate = "N"; Logger.Error("Colonna DirectRate non inizializzata"); }
                        try { Item.PagInDivisa = ((dr["PagInDivisa"] == DBNull.Value) ? "N" : (string)dr["PagInDivisa"]); } catch (Exception) { Item.PagInDivisa = "N"; Logger.Error("Colonna PagInDivisa non inizializzata"); }
                        try { Item.ControlloGiacenza = ((dr["CtrlGiacenza"] == DBNull.Value) ? "N" : (string)dr["CtrlGiacenza"]); } catch (Exception) { Item.ControlloGiacenza = "N"; Logger.Error("Colonna CtrlGiacenza non inizializzata"); }
                        try { Item.ControlloAlertGiacenza = ((dr["CtrlAlertGiacenza"] == DBNull.Value) ? "N" : (string)dr["CtrlAlertGiacenza"]); } catch (Exception) { Item.ControlloAlertGiacenza = "N"; Logger.Error("Colonna CtrlAlertGiacenza non inizializzata"); }
                        // Unlike its neighbours, this catch appends the exception message to the
                        // log line.
                        try { Item.TipoControlloGiac = ((dr["TipoCtrlGiac"] == DBNull.Value) ? string.Empty : (string)dr["TipoCtrlGiac"]); } catch (Exception e) { Item.TipoControlloGiac = string.Empty; Logger.Error("Colonna TipoCtrlGiac non inizializzata: " + e.Message); }
                        // The gift card payment method defaults to the text "-1" rather than "N",
                        // both for DBNull and on exception.
                        try { Item.ModPag_GiftCard = ((dr["ModPag_GiftCard"] == DBNull.Value) ? "-1" : (string)dr["ModPag_GiftCard"]); } catch (Exception) { Item.ModPag_GiftCard = "-1"; Logger.Error("Colonna ModPag_GiftCard non inizializzata"); }
                        try { Item.BOFF_CaricoInt = ((dr["BOFF_CaricoInt"] == DBNull.Value) ? "N" : (string)dr["BOFF_CaricoInt"]); } catch (Exception) { Item.BOFF_CaricoInt = "N"; Logger.Error("Colonna BOFF_CaricoInt non inizializzata"); }
                        try { Item.BOFF_Consegna = ((dr["BOFF_Consegna"] == DBNull.Value) ? "N" : (string)dr["BOFF_Consegna"]); } catch (Exception) { Item.BOFF_Consegna = "N"; Logger.Error("Colonna BOFF_Consegna non inizializzata"); }
                        try { Item.BOFF_ResoF = ((dr["BOFF_ResoF"] == DBNull.Value) ? "N" : (string)dr["BOFF_ResoF"]); } catch (Exception) { Item.BOFF_ResoF = "N"; Logger.Error("Colonna BOFF_ResoF non inizializzata"); }
                        try { Item.UsoVoucherEsclusivo = ((dr["UsoVoucherEsclusivo"] == DBNull.Value) ? "N" : (string)dr["UsoVoucherEsclusivo"]); } catch (Exception) { Item.UsoVoucherEsclusivo = "N"; Logger.Error("Colonna UsoVoucherEsclusivo non inizializzata"); }
                        try { Item.DatiEstesiDDT = ((dr["DatiEstesiDDT"] == DBNull.Value) ? "N" : (string)dr["DatiEstesiDDT"]); } catch (Exception) { Item.DatiEstesiDDT = "N"; Logger.Error("Colonna DatiEstesiDDT non inizializzata"); }
                        // Same split as GestApriChiudi: "N" when the value is DBNull, empty string
                        // when reading throws.
                        try { Item.GestChiusuraEstesa = ((dr["GestChiusuraEstesa"] == DBNull.Value) ? "N" : (string)dr["GestChiusuraEstesa"]); } catch (Exception) { Item.GestChiusuraEstesa = ""; Logger.Error("Colonna GestChiusuraEstesa non inizializzata"); }
                        try { Item.BOFF_CambioTg = ((dr["BOFF_CambioTg"] == DBNull.Value) ? "N" : (string)dr["BOFF_CambioTg"]); } catch (Exception) { Item.BOFF_CambioTg = "N"; Logger.Error("Colonna BOFF_CambioTg non inizializzata"); }
                        try { Item.BOFF_DdtF = ((dr["BOFF_DdtF"] == DBNull.Value) ? "N" : (string)dr["BOFF_DdtF"]); } catch (Exception) { Item.BOFF_DdtF = "N"; Logger.Error("Colonna BOFF_CaricoInt non inizializzata"); }
                        try { Item.BOFF_OrdrB2C = ((dr["BOFF_OrdrB2C"] == DBNull.Value) ? "N" : (string)dr["BOFF_OrdrB2C"]); } catch (Exception) { Item.BOFF_OrdrB2C = "N"; Logger.Error("Colonna BOFF_OrdrB2C non inizializzata"); }
                        try { Item.BOFF_ResB2C = ((dr["BOFF_ResB2C"] == DBNull.Value) ? "N" : (string)dr["BOFF_ResB2C"]); } catch (Exception) { Item.BOFF_ResB2C = "N"; Logger.Error("Colonna BOFF_ResB2C non inizializzata"); }
                        try { Item.Intercompany = ((dr["Intercompany"] == DBNull.Value) ? "N" : (string)dr["Intercompany"]); } catch (Exception) { Item.Intercompany = "N"; Logger.Error("Colonna Itercompany non inizializzata"); }
                        try { Item.Inventario = ((dr["Inventario"] == DBNull.Value) ? "N" : (string)dr["Inventario"]); } catch (Exception) { Item.Inventario = "N"; Logger.Error("Colonna Inventario non inizializzata"); }
                        // AccettaDati is the one flag that defaults to "Y"; UpdateHostConfig
                        // writes it back from a bool as "Y" or "N".
                        try { Item.AccettaDati = dr["AccettaDati"] == DBNull.Value ? "Y" : (string)dr["AccettaDati"]; } catch (Exception) { Item.AccettaDati = "Y"; Logger.Error("Colonna AccettaDati non inizializzata"); }
                        // These three print flags use ToString, so a non-string column type still
                        // reads; only a missing column reaches the catch, which stores an empty
                        // string, not "N".
                        try { Item.PrintGiftOnFP = dr["PrintGiftOnFP"] == DBNull.Value ? "N" : dr["PrintGiftOnFP"].ToString(); } catch (Exception) { Item.PrintGiftOnFP = string.Empty; Logger.Error("Colonna PrintGiftOnFP non configurato"); }
                        try { Item.PrintAFOnFP = dr["PrintAFOnFP"] == DBNull.Value ? "N" : dr["PrintAFOnFP"].ToString(); } catch (Exception) { Item.PrintAFOnFP = string.Empty; Logger.Error("Colonna PrintAFOnFP non configurato"); }
                        try { Item.PrintFidelityOnFP = dr["PrintFidelityOnFP"] == DBNull.Value ? "N" : dr["PrintFidelityOnFP"].ToString(); } catch (Exception) { Item.PrintFidelityOnFP = string.Empty; Logger.Error("Colonna PrintFidelityOnFP non configurato"); }
                        try { Item.Cassaforte = dr["Cassaforte"] == DBNull.Value ? "N" : dr["Cassaforte"].ToString(); } catch (Exception) { Item.Cassaforte = "N"; Logger.Error("Colonna Cassaforte non configurata"); }
                        try { Item.RiportoSaldoFondoCassa = dr["RiportoSaldo"] == DBNull.Value ? "N" : dr["RiportoSaldo"].ToString(); } catch (Exception) { Item.RiportoSaldoFondoCassa = "N"; Logger.Error("Colonna RiportoSaldo non configurata"); }
                        try { Item.ModPag_AccontoFinanziario = ((dr["ModPag_AF"] == DBNull.Value) ? "-1" : (string)dr["ModPag_AF"]); } catch (Exception) { Item.ModPag_AccontoFinanziario = "-1"; Logger.Error("Colonna ModPag_AF non inizializzata"); }
                        try { Item.MatricolaStampante = ((dr["MatricolaStampante"] == DBNull.Value) ? "" : (string)dr["MatricolaStampante"]); } catch (Exception) { Item.MatricolaStampante = ""; Logger.Error("Colonna MatricolaStampante non inizializzata"); }
                        // A null DataRT becomes DataUtils.MinimumSqlDate, the same floor
                        // UpdateHostConfig clamps to when it writes.
                        try { Item.DataRT = ((dr["DataRT"] == DBNull.Value) ? DataUtils.MinimumSqlDate : (DateTime)dr["DataRT"]); } catch (Exception) { Item.DataRT = DataUtils.MinimumSqlDate; Logger.Error("Colonna MatricolaStampante non inizializzata"); }
                        // The catch here assigns nothing, so on exception MCE_Enabled keeps
                        // whatever value a new HostConfig gives it.
                        try { Item.MCE_Enabled = ((dr["MCE_Enabled"] == DBNull.Value) ? "N" : (string)dr["MCE_Enabled"]); } catch (Exception) { Logger.Error("Campo MCE_Enabled non configurato"); }
                        // The unboxing cast needs a smallint column; a null or failed read gives
                        // 1.
                        try { Item.TipoChiusuraEstesa = ((dr["TipoChiusuraEstesa"] == DBNull.Value) ? (short)1 : (short)dr["TipoChiusuraEstesa"]); } catch (Exception) { Item.TipoChiusuraEstesa = 1; Logger.Error("Campo TipoChiusuraEstesa non configurato"); }

                        try { Item.CassaMaster = ((dr["CassaMaster"] == DBNull.Value) ? "N" : (string)dr["CassaMaster"]); } catch (Exception) { Item.CassaMaster = "N"; Logger.Error("Campo CassaMaster non configurato"); }
                        try { Item.IdCassaMaster = ((dr["IdCassaMaster"] == DBNull.Value) ? "" : (string)dr["IdCassaMaster"]); } catch (Exception) { Item.IdCassaMaster = ""; Logger.Error("Campo IdCassaMaster non configurato"); }
                    }
                }
            }
            // Null tells the caller the host has no configuration row yet.
            return Item;
        }

        /// <summary>
        /// Adds a host row whose register number is one past the highest in the table, across all
        /// warehouses. Example: existing NumCassa values 1, 2 and 5 give 6; an empty table gives 1
        /// through the ISNULL.
        /// </summary>
        public virtual void CreateHostConfig(int soaid, string hostName, string userid, string magazzino, string magazzinovis) {
            string sqlFindCassa = "Select ISNULL(max(NumCassa), 0) from PELBEVO_HOSTCONFIG";
            // ExecuteScalar returns a boxed value, and unboxing to short only works if NumCassa is
            // a smallint column.
            short numcassa = (short)database.ExecuteScalar(CommandType.Text, sqlFindCassa);
            numcassa++;
            // Only these seven columns are written; every other column keeps its database default
            // until UpdateHostConfig runs.
            string sqlInsert = "Insert into PELBEVO_HOSTCONFIG(SOA_ID, HostName, SlpCode, NumCassa, UserID, Magazzino, MagazzinoVis) Values(@soaid, @hostname, @slpcode, @numcassa, @userid, @magazzino, @magazzinovis)";

            using (DbCommand dbCommand = database.GetSqlStringCommand(sqlInsert)) {
                database.AddInParameter(dbCommand, "soaid", DbType.Int32, soaid);
                database.AddInParameter(dbCommand, "hostname", DbType.String, hostName);
                // The salesperson code is always written as 1, as UpdateHostConfig also does.
                database.AddInParameter(dbCommand, "slpcode", DbType.Int16, 1);
                database.AddInParameter(dbCommand, "numcassa", DbType.Int16, numcassa);
                database.AddInParameter(dbCommand, "userid", DbType.String, userid);
                database.AddInParameter(dbCommand, "magazzino", DbType.String, magazzino);
                database.AddInParameter(dbCommand, "magazzinovis", DbType.String, magazzinovis);
                database.ExecuteNonQuery(dbCommand);
            }
        }

        /// <summary>
        /// Rewrites every editable setting of the host row matching soaid in one statement. Each
        /// string argument goes straight into its column, so callers must pass the full current
        /// value of every field, not just the ones that changed.
        /// </summary>
        public virtual void UpdateHostConfig(int soaid, string magazzino, string magazzinovis, string gestaprichiudi, string tipoArrotondamento,
                                             string Rfid_Default, string BOFF_ConsInt, string Directrate, string OrdTrasf, string RiscMerce, string TrasfStock, string CambioMagaz, string Ripsost, string ModPagInDivisa,
                                             string ControlloGiacenza, string ControlloAlertGiacenza, string TipoControlloGiac, string ModPag_GiftCard, string BOFF_CaricoInt, string BOFF_Consegna, string BOFF_ResoF, string UsoVoucherEsclusivo, string DatiEstesiDDT, string BOFF_CambioTg, string GestChiusuraEstesa, string BOFF_DdtF,
                                             string BOFF_OrdrB2C, string BOFF_ResB2C, string Intercompany, string Inventario, bool AccettaDati, string PrintGiftOnFP, string PrintAFOnFP, string PrintFidelityOnFP, string Cassaforte, string RiportoSaldoFondoCassa, string ModPag_AccontoFinanziario, string MatricolaStampante, DateTime DataRT, string MCE_Enabled, short TipoChiusuraEstesa, string CassaMaster, string IdCassaMaster) {

            // The WHERE value is soaid converted with ToString and appended to the text, while
            // every SET value goes in as a named parameter.
            string sqlUpdate = @"Update PELBEVO_HOSTCONFIG set SlpCode=@slpcode, Magazzino = @magazzino, 
                            TipoArrotondamento = @TipoArrotondamento, MagazzinoVis = @magazzinovis, 
                            GestApriChiudi=@gestaprichiudi, RfidDefault = @rfid, BOFF_ConsInt = @consint,
                            DirectRate=@directrate, [BOFF_OrdTrasf] = @ordtrasf, [BOFF_RiscMerce] = @riscmerce,
                            [BOFF_TrasfStock] = @trasfst, [BOFF_CambioMagazz] = @cambiomag, [BOFF_RipSostituz] = @ripsost, 
                            [PagInDivisa] = @pagindivisa, [CtrlGiacenza] = @ctrlGiacenza, [CtrlAlertGiacenza] = @ctrlAlertGiacenza,  [TipoCtrlGiac] = @TipoCtrlGiac, [ModPag_GiftCard] = @ModPag_GiftCard, 
                            BOFF_CaricoInt = @caricoint, BOFF_Consegna = @consegna, BOFF_ResoF = @ResoF, UsoVoucherEsclusivo = @UsoVoucherEsclusivo, 
                            DatiEstesiDDT = @DatiEstesiDDT, BOFF_CambioTg = @BOFF_CambioTg, GestChiusuraEstesa=@GestChiusuraEstesa,
                            BOFF_DdtF = @BOFF_DdtF, BOFF_OrdrB2C = @BOFF_OrdrB2C , BOFF_ResB2C = @BOFF_ResB2C, Intercompany = @Intercompany, 
                            Inventario = @Inventario , AccettaDati = @AccettaDati, PrintGiftOnFP = @PrintGiftOnFP, PrintAFOnFP = @PrintAFOnFP, 
                            PrintFidelityOnFP = @PrintFidelityOnFP,  Cassaforte = @Cassaforte, 
                            RiportoSaldo = @RiportoSaldo, MatricolaStampante = @matricola, DataRT = @datart,
                            [ModPag_AF] = @ModPag_AF, [MCE_Enabled] = @MCE_Enabled, TipoChiusuraEstesa = @TipoChiusuraEstesa,
                            [CassaMaster] = @CassaMaster, [IdCassaMaster] = @IdCassaMaster
                        Where SOA_ID = " + soaid.ToString();
            using (DbCommand dbCommand = database.GetSqlStringCommand(sqlUpdate)) {
                // The parameter names bound below must match the @ names in the statement exactly;
                // several differ from the column names (rfid, consint, trasfst, matricola,
                // datart).
                database.AddInParameter(dbCommand, "slpcode", DbType.Int16, 1);
                database.AddInParameter(dbCommand, "magazzino", DbType.String, magazzino);
                database.AddInParameter(dbCommand, "magazzinovis", DbType.String, magazzinovis);
                database.AddInParameter(dbCommand, "gestaprichiudi", DbType.String, gestaprichiudi);
                database.AddInParameter(dbCommand, "TipoArrotondamento", DbType.String, tipoArrotondamento);
                database.AddInParameter(dbCommand, "rfid", DbType.String, Rfid_Default);
                database.AddInParameter(dbCommand, "consint", DbType.String, BOFF_ConsInt);
                database.AddInParameter(dbCommand, "directrate", DbType.String, Directrate);
                database.AddInParameter(dbCommand, "ordtrasf", DbType.String, OrdTrasf);
                database.AddInParameter(dbCommand, "riscmerce", DbType.String, RiscMerce);
                database.AddInParameter(dbCommand, "trasfst", DbType.String, TrasfStock);
                database.AddInParameter(dbCommand, "cambiomag", DbType.String, CambioMagaz);
                database.AddInParameter(dbCommand, "ripsost", DbType.String, Ripsost);
                database.AddInParameter(dbCommand, "pagindivisa", DbType.String, ModPagInDivisa);
                database.AddInParameter(dbCommand, "ctrlGiacenza", DbType.String, ControlloGiacenza);
                database.AddInParameter(dbCommand, "ctrlAlertGiacenza", DbType.String, ControlloAlertGiacenza);
                database.AddInParameter(dbCommand, "TipoCtrlGiac", DbType.String, TipoControlloGiac);
                database.AddInParameter(dbCommand, "ModPag_GiftCard", DbType.String, ModPag_GiftCard);
                database.AddInParameter(dbCommand, "caricoint", DbType.String, BOFF_CaricoInt);
                database.AddInParameter(dbCommand, "consegna", DbType.String, BOFF_Consegna);
                database.AddInParameter(dbCommand, "ResoF", DbType.String, BOFF_ResoF);
                database.AddInParameter(dbCommand, "UsoVoucherEsclusivo", DbType.String, UsoVoucherEsclusivo);
                database.AddInParameter(dbCommand, "DatiEstesiDDT", DbType.String, DatiEstesiDDT);
                database.AddInParameter(dbCommand, "BOFF_CambioTg", DbType.String, BOFF_CambioTg);
                database.AddInParameter(dbCommand, "GestChiusuraEstesa", DbType.String, GestChiusuraEstesa);
                database.AddInParameter(dbCommand, "BOFF_DdtF", DbType.String, BOFF_DdtF);
                database.AddInParameter(dbCommand, "BOFF_OrdrB2C", DbType.String, BOFF_OrdrB2C);
                database.AddInParameter(dbCommand, "BOFF_ResB2C", DbType.String, BOFF_ResB2C);
                database.AddInParameter(dbCommand, "Intercompany", DbType.String, Intercompany);
                database.AddInParameter(dbCommand, "Inventario", DbType.String, Inventario);
                // The bool is stored as the same "Y"/"N" text that GetHostConfig reads back.
                database.AddInParameter(dbCommand, "AccettaDati", DbType.String, (AccettaDati ? "Y" : "N"));
                database.AddInParameter(dbCommand, "PrintGiftOnFP", DbType.String, PrintGiftOnFP);
                database.AddInParameter(dbCommand, "PrintAFOnFP", DbType.String, PrintAFOnFP);
                database.AddInParameter(dbCommand, "PrintFidelityOnFP", DbType.String, PrintFidelityOnFP);
                database.AddInParameter(dbCommand, "Cassaforte", DbType.String, Cassaforte);
                database.AddInParameter(dbCommand, "RiportoSaldo", DbType.String, RiportoSaldoFondoCassa);
                database.AddInParameter(dbCommand, "ModPag_AF", DbType.String, ModPag_AccontoFinanziario);
                database.AddInParameter(dbCommand, "matricola", DbType.String, MatricolaStampante);
                // Dates before DataUtils.MinimumSqlDate, DateTime.MinValue for example, are raised
                // to that floor so the DateTime parameter stays in a range the column accepts.
                database.AddInParameter(dbCommand, "datart", DbType.DateTime, (DataRT > DataUtils.MinimumSqlDate ? DataRT : DataUtils.MinimumSqlDate));
                database.AddInParameter(dbCommand, "MCE_Enabled", DbType.String, MCE_Enabled);
                // Sent as Int16, matching the short that GetHostConfig unboxes.
                database.AddInParameter(dbCommand, "TipoChiusuraEstesa", DbType.Int16, TipoChiusuraEstesa);
                database.AddInParameter(dbCommand, "CassaMaster", DbType.String, CassaMaster);
                database.AddInParameter(dbCommand, "IdCassaMaster", DbType.String, IdCassaMaster);
                database.ExecuteNonQuery(dbCommand);
            }
        }

        /// <summary>
        /// Only the first row of PELBEVO_DBCONFIG is read. Item stays null when the table is empty.
        /// </summary>
        public virtual ClientDBConfig GetDBConfig() {
            // Item stays null when no row comes back, which makes the method return null before
            // any price list work.
            ClientDBConfig Item = null;
            string sqlCommand = "Select * from PELBEVO_DBCONFIG";

            using (IDataReader dr = database.ExecuteReader(CommandType.Text, sqlCommand)) {
                if (dr.Read()) {
                    Item = new ClientDBConfig();
                    // These first columns are cast without a DBNull check, so a null in any of
                    // them throws out of the method.
                    Item.Azienda = (string)dr["Azienda"];
                    Item.CodCliente = (string)dr["CodCliente"];
                    Item.DescrizioneCliente = (string)dr["DescCliente"];
                    Item.DescrizioneBreveCliente = (string)dr["DescBreveCliente"];
                    // A null DimParti falls back to 150 rather than 0.
                    Item.DimParti = (dr["DimParti"] == DBNull.Value ? 150 : (int)dr["DimParti"]);
                    // A null sync window edge reads back as DateTime.MinValue.
                    Item.FromSyncTime = ((dr["FromSyncTime"] == DBNull.Value) ? DateTime.MinValue : (DateTime)dr["FromSyncTime"]);
                    Item.Listino = (int)dr["Listino"];
                    // MaxChoose and TimeOut are unboxed as long, so their columns must be bigint.
                    Item.MaxChoose = (dr["MaxChoose"] == DBNull.Value) ? 0 : (long)dr["MaxChoose"];
                    Item.ToSyncTime = ((dr["ToSyncTime"] == DBNull.Value) ? DateTime.MinValue : (DateTime)dr["ToSyncTime"]);
                    Item.MaxSyncTime = (dr["MaxSyncTime"] == DBNull.Value) ? 0 : (int)dr["MaxSyncTime"];
                    Item.Porta_SyncSoa = (dr["Porta_SyncSoa"] == DBNull.Value) ? 0 : (int)dr["Porta_SyncSoa"];
                    Item.Porta_SyncSoa2 = (dr["Porta_SyncSoa2"] == DBNull.Value) ? 0 : (int)dr["Porta_SyncSoa2"];
                    Item.Porta_SyncSoa3 = (dr["Porta_SyncSoa3"] == DBNull.Value) ? 0 : (int)dr["Porta_SyncSoa3"];
                    Item.PriceDec = (int)dr["PriceDec"];
                    Item.SyncSoa = (string)dr["SyncSoa"];
                    Item.SyncSoa2 = (dr["SyncSoa2"] == DBNull.Value) ? "" : (string)dr["SyncSoa2"];
                    Item.SyncSoa3 = (dr["SyncSoa3"] == DBNull.Value) ? "" : (string)dr["SyncSoa3"];
                    Item.TimeOut = (dr["TimeOut"] == DBNull.Value) ? 0 : (long)dr["TimeOut"];
                    Item.CtgImg1 = (int)dr["CtgImg1"];
                    Item.CtgImg2 = (int)dr["CtgImg2"];
                    Item.Version = (dr["Version"] == DBNull.Value) ? "" : (string)dr["Version"];
                    // The catch logs only and leaves IsRtFiscal at whatever a new ClientDBConfig
                    // holds.
                    try {
                        Item.IsRtFiscal = (dr["IsRtFiscal"] == DBNull.Value ? "N" : (string)dr["IsRtFiscal"]);
                    } catch (Exception) { Logger.Error("Campo IsRtFiscal non configurato"); }

                    try {
                        //verifica la tipologia di addon (Retail o restaurant)
                        Item.ServerCode = (string)dr["ServerCode"];
                        // The first character of ServerCode picks the add-on type: "1" gives
                        // Retail and anything else Restaurant. An empty ServerCode makes Substring
                        // throw, so the catch resets ServerCode to an empty string and AddOnType
                        // keeps its initial value.
                        string sAddonType = Item.ServerCode.Substring(0, 1);
                        Item.AddOnType = sAddonType.Equals("1") ? AddOnType.Retail : AddOnType.Restaurant;

                    } catch (Exception) { Item.ServerCode = ""; Logger.Error("Campo ServerCode non configurato"); }


                    try {
                        // These five columns are cast without DBNull checks, so a null in any of
                        // them throws and the catch sets all seven flags to true. Any value other
                        // than "N" counts as enabled.
                        Item.SyncCard = (string)dr["SyncCard"] != "N";
                        Item.SyncDocument = (string)dr["SyncDocument"] != "N";
                        Item.SyncContovisione = (string)dr["SyncContovisione"] != "N";
                        Item.SyncMovimenticassa = (string)dr["SyncMovimenticassa"] != "N";
                        Item.SyncVendite = (string)dr["SyncVendite"] != "N";
                        // The last two flags check for DBNull first, so a null there means
                        // disabled, not the all-true fallback.
                        Item.SyncFatture = (dr["SyncFatture"] != DBNull.Value && (string)dr["SyncFatture"] != "N");
                        Item.SyncGiornate = (dr["SyncGiornate"] != DBNull.Value && (string)dr["SyncGiornate"] != "N");
                    } catch (Exception) {
                        Item.SyncCard = true;
                        Item.SyncDocument = true;
                        Item.SyncContovisione = true;
                        Item.SyncMovimenticassa = true;
                        Item.SyncVendite = true;
                        Item.SyncFatture = true;
                        Item.SyncGiornate = true;
                        Logger.Error("Campi Send non configurati");
                    }
                    // No DBNull check, so a null SyncSOAID also ends in the -1 fallback.
                    try { Item.SyncSOAID = (int)dr["SyncSOAID"]; } catch (Exception) { Item.SyncSOAID = -1; Logger.Error("Campo SyncSOAID non configurato"); }

                    try { Item.ControlloFido = ((dr["ControlloFido"] == DBNull.Value) ? "N" : (string)dr["ControlloFido"]); } catch (Exception) { Item.ControlloFido = "N"; Logger.Error("Campo ControlloFido non configurato"); }

                    // A null or failed read gives SuitAddOnType 1.
                    try { Item.SuitAddOnType = dr["SuitAddOnType"] == DBNull.Value ? (short)1 : (short)dr["SuitAddOnType"]; }
                    catch (Exception) { Item.SuitAddOnType = 1; Logger.Error("Campo SuitAddOnType non configurato"); }

                    try { Item.ModificaCard = dr["ModificaCard"] == DBNull.Value ? "Y" : dr["ModificaCard"].ToString(); }
                    catch (Exception) { Item.ModificaCard = "Y"; Logger.Error("Campo ModificaCard non configurato"); }

                    // -1 is the value for both a null and a failed read of IDIntercompany.
                    try { Item.IDIntercompany = dr["IDIntercompany"] == DBNull.Value ? -1 : (int)dr["IDIntercompany"]; }
                    catch (Exception) { Item.IDIntercompany = -1; Logger.Error("Campo IDIntercompany non configurato"); }

                    // Unboxing the column straight to the enum only succeeds when its stored type
                    // matches the enum's underlying type; otherwise the catch picks
                    // GestioneNormale.
                    try { Item.ScontrinoSospeso = dr["ScontrinoSospeso"] == DBNull.Value ? GestioneScontrinoSospeso.GestioneNormale : (GestioneScontrinoSospeso)dr["ScontrinoSospeso"]; }
                    catch (Exception) { Item.ScontrinoSospeso = GestioneScontrinoSospeso.GestioneNormale; Logger.Error("Campo ScontrinoSospeso non configurato"); }

                    // The country code defaults to "IT", and that value feeds the GetNazione
                    // lookup below.
                    try { Item.CodeNazione = dr["CodeNazione"] == DBNull.Value ? "IT" : dr["CodeNazione"].ToString(); }
                    catch (Exception) { Item.CodeNazione = "IT"; Logger.Error("Campo CodeNazione non configurato"); }

                    try { Item.TaxFree = dr["GestioneTaxFree"] == DBNull.Value ? GestioneTaxFree.Standard : (GestioneTaxFree)dr["GestioneTaxFree"]; }
                    catch (Exception) { Item.TaxFree = GestioneTaxFree.Standard; Logger.Error("Campo GestioneTaxFree non configurato"); }

                    // No DBNull check, so a null Listino2 also ends up as -1 through the catch.
                    try { Item.Listino2 = (int)dr["Listino2"]; }
                    catch (Exception) { Item.Listino2 = -1; Logger.Error("Campo listino2 non configurato"); }

                    // Set before the try because the catch is empty; DBNull.ToString() gives an
                    // empty string, so a null column also yields false.
                    Item.Replica = false;
                    try { Item.Replica = (dr["Replica"].ToString().Equals("Y")); }
                    catch (Exception) { }

                    // The empty catch leaves SyncTrasfTimer at its initial value when the column
                    // is missing.
                    try { Item.SyncTrasfTimer = dr["SyncTrasfTimer"] == DBNull.Value ? 0 : (int)dr["SyncTrasfTimer"]; } catch (Exception) { }

                    // Assigning "N" first keeps that value if reading the column throws, since the
                    // catch is empty.
                    try { Item.NumerSede = "N"; Item.NumerSede = dr["NumerSede"] == DBNull.Value ? "N" : dr["NumerSede"].ToString(); }
                    catch (Exception) { }
                    // A missing column leaves ListinoMaster at its initial value, which is then
                    // passed to GetListinoValido.
                    try { Item.ListinoMaster = dr["ListinoMaster"] == DBNull.Value ? "" : (string)dr["ListinoMaster"]; }
                    catch (Exception) { }
                    // GetNazione returns null when OCRY has no row for the code, so Item.Nazione
                    // can be null.
                    Item.Nazione = GetNazione(Item.CodeNazione);
                }
            }

            if (Item == null)
                return null;

            // impostazione del listino valido
            if (DBProperties.GetInstance().GetStringValue("*", "OPLN_Calendario", "RetailOne", "").ToUpper().Equals("YES")) {

                // Runs only when the RetailOne property OPLN_Calendario reads "YES" in any case. A
                // positive result replaces Listino; -1 or 0 keeps the value from PELBEVO_DBCONFIG.
                int listinoValido = GetListinoValido(Item.ListinoMaster);
                if (listinoValido > 0)
                    Item.Listino = listinoValido;
            }

            // Logged whether or not the calendar lookup changed the price list.
            Logger.Log("Listino Valido = " + Item.Listino.ToString());
            return Item;
        }


        /// <summary>
        /// Returns the number of the price list under the given master whose validity window covers
        /// today, or -1 when none does.
        /// </summary>
        public int GetListinoValido(string ListinoMaster) {
            // Stays -1 when the query returns no row, which GetDBConfig treats as keep the
            // configured list.
            int listinoValido = -1;
            // A calendar row, when present, overrides the list's own ValidFrom/ValidTo. Both ends
            // are inclusive and compared as dates only. When several lists qualify, the latest own
            // ValidFrom wins, then the highest calendar ID.
            string sqlcommand = @"select top 1 b.ListName, b.ListNum, coalesce(c.ValidFrom, b.ValidFrom) as ValidFrom , coalesce(c.ValidTo,  b.ValidTo ) as ValidTo
                                from opln b with(nolock) 
                                    left join SYS_CALENDARIO_LISTINI c with(nolock) on b.ListNum = c.ListNum --and c.WhsCode = a.WhsCode 	
                                where b.U_SYS_LisMas = @ListinoMaster 
	                                and coalesce(c.ValidFrom, b.ValidFrom) <= cast(GETDATE() as date) and coalesce(c.ValidTo,  b.ValidTo ) >= cast(GETDATE() as date)
                                order by b.ValidFrom desc, c.ID desc ";

            using (DbCommand dbCommand = database.GetSqlStringCommand(sqlcommand)) {
                database.AddInParameter(dbCommand, "ListinoMaster", DbType.String, ListinoMaster);

                using (IDataReader dr = database.ExecuteReader(dbCommand)) {
                    if (dr.Read()) {
                        // Only ListNum of the single top row is used.
                        listinoValido = DataUtils.ReadInt16(dr["ListNum"]);
                    }
                }
            }
            return listinoValido;
        }

        /// <summary>
        /// Maps a country code to its name and tax-id digit count from OCRY, or returns null when
        /// the code is unknown.
        /// </summary>
        Nazione GetNazione(string codeNazione) {
            Nazione nazione = null;
            // ISNULL turns a missing digit count into 0, so the short.Parse below gets "0" instead
            // of an empty string.
            string sqlCommand = "Select Name, isnull(TaxIdDigts, 0) as TaxIdDigts From OCRY where code = @code";

            using (DbCommand dbCommand = database.GetSqlStringCommand(sqlCommand)) {
                database.AddInParameter(dbCommand, "code", DbType.String, codeNazione);
                using (IDataReader dr = database.ExecuteReader(dbCommand)) {
                    if (dr.Read()) {
                        nazione = new Nazione();
                        nazione.Code = codeNazione;
                        nazione.Name = dr[0].ToString();
                        // short.Parse throws if the stored count is outside the short range.
                        nazione.TaxIdDigits = short.Parse(dr[1].ToString());
                    }
                }
            }
            return nazione;
        }

        /// <summary>
        /// Assigns register number cassa to hostName unless another host in the same warehouse
        /// already uses it. Returns false with error CONFBL01 on conflict, true after the update.
        /// </summary>
        public virtual bool SetNumeroCassa(string hostName, string magazzino, short cassa) {
            bool Exec = true;
            ValidationErrors.Clear();

            // The check skips the host's own row, so reassigning a host its current number passes.
            // A clash counts only inside the given warehouse.
            string sqlCommand = "Select hostname as quanti From pelbevo_hostconfig where numcassa = @cassa and hostname <> @hostname and magazzino = @magazzino";

            using (DbCommand dbCommand = database.GetSqlStringCommand(sqlCommand)) {
                database.AddInParameter(dbCommand, "cassa", DbType.Int16, cassa);
                database.AddInParameter(dbCommand, "hostname", DbType.String, hostName);
                database.AddInParameter(dbCommand, "magazzino", DbType.String, magazzino);
                using (IDataReader dr = database.ExecuteReader(dbCommand)) {
                    if (dr.Read()) {
                        // Only the first conflicting host is named, even if several share the
                        // number.
                        ValidationErrors.Add(new ValidationError("CONFBL01", "Il codice cassa è assegnato alla postazione " + dr[0]?.ToString()));
                        Exec = false;
                    }
                }
            }
            if (Exec) {
                // The update filters on hostname alone; the magazzino argument is used only in the
                // conflict check.
                string sqlUpdate = "UPDATE PELBEVO_HOSTCONFIG set numcassa = @cassa Where HOSTNAME = @hostname";
                using (DbCommand dbCommand = database.GetSqlStringCommand(sqlUpdate)) {
                    database.AddInParameter(dbCommand, "cassa", DbType.Int16, cassa);
                    database.AddInParameter(dbCommand, "hostname", DbType.String, hostName);
                    database.ExecuteNonQuery(dbCommand);
                }
            }
            return Exec;
        }

        /// <summary>
        /// Inserts or updates the PELBEVO_DBCONFIG row for dbConfig.CodCliente. Returns true only
        /// when the write completes; otherwise the reason is in ValidationErrors.
        /// </summary>
        public virtual bool SetDBConfig(ClientDBConfig dbConfig) {
            bool Exec = false;
            ValidationErrors.Clear();

            // Equal times pass. A ToSyncTime earlier than FromSyncTime records CNF01BL and skips
            // all database work.
            if (dbConfig.ToSyncTime < dbConfig.FromSyncTime) {
                ValidationErrors.Add(new ValidationError("CNF01BL", "Data fine aggiornamento superiore a quella di partenza", "ToSyncTime"));
            }

            if (ValidationErrors.Count == 0) {
                try {
                    // Verify if dbconfig exists
                    string sqlVerify = "Select count(*) from PELBEVO_DBCONFIG where CodCliente = @codcliente";
                    string sqlCommand = "";
                    using (DbCommand dbCommand = database.GetSqlStringCommand(sqlVerify)) {
                        database.AddInParameter(dbCommand, "codcliente", DbType.String, dbConfig.CodCliente);
                        // SQL Server returns count(*) as int, so the unboxing cast matches.
                        int dbCnt = (int)database.ExecuteScalar(dbCommand);
                        // No row for this client code means insert; one or more means update every
                        // row with that code.
                        if (dbCnt == 0) {
                            sqlCommand = "INSERT INTO PELBEVO_DBCONFIG([SyncSoa],[Porta_SyncSoa],[SyncSoa2],[Porta_SyncSoa2],[SyncSoa3],[Porta_SyncSoa3],[TimeOut],[DimParti],[MaxChoose],[MaxSyncTime],[FromSyncTime],[ToSyncTime],[CodCliente],[DescCliente],[DescBreveCliente],[PriceDec],[Azienda],[Listino],[CtgImg1],[CtgImg2],[ServerCode],[ControlloFido],[SuitAddOnType],[ModificaCard],[IDIntercompany],[ScontrinoSospeso],[CodeNazione],[GestioneTaxFree],[Listino2],[SyncTrasfTimer],[NumerSede],[IsRtFiscal],[ListinoMaster]) VALUES(@syncsoa,@portasyncsoa,@syncsoa2,@portasyncsoa2,@syncsoa3,@portasyncsoa3,@timeout,@dimparti,@maxchoose,@maxsynctime,@fromsynctime,@tosynctime,@codcliente,@desccliente,@descbrevecliente,@pricedec,@azienda,@listino,@ctgimg1,@ctgimg2,@servercode, @controlloFido, @SuitAddOnType,@ModificaCard,@IDIntercompany,@ScontrinoSospeso,@CodeNazione,@GestioneTaxFree, @Listino2,@SyncTrasfTimer,@NumerSede,@IsRtFiscal,@ListinoMaster)";
                        } else {
                            sqlCommand = @"Update PELBEVO_DBCONFIG set Listino=@listino, SyncSoa = @syncsoa, Porta_SyncSoa = @portasyncsoa, 
                                          SyncSoa2 = @syncsoa2, Porta_SyncSoa2 = @portasyncsoa2, SyncSoa3 = @syncsoa3, Porta_SyncSoa3 = @portasyncsoa3, 
                                          MaxSyncTime = @maxsynctime, FromSyncTime = @fromsynctime, ToSyncTime = @tosynctime, TimeOut = @timeout, 
                                          DimParti = @dimparti, MaxChoose = @maxchoose, PriceDec = @pricedec, Azienda = @azienda, DescCliente = @desccliente, 
                                          DescBreveCliente = @descbrevecliente, CtgImg1 = @ctgimg1, CtgImg2 = @ctgimg2, ServerCode = @servercode, 
                                          ControlloFido = @controlloFido, SuitAddOnType = @SuitAddOnType, ModificaCard = @ModificaCard, 
                                          IDIntercompany = @IDIntercompany, ScontrinoSospeso = @ScontrinoSospeso, CodeNazione = @CodeNazione,
                                          GestioneTaxFree = @GestioneTaxFree, Listino2=@listino2, SyncTrasfTimer=@SyncTrasfTimer, NumerSede=@NumerSede, IsRtFiscal=@IsRtFiscal, ListinoMaster=@ListinoMaster
                                where CodCliente=@codcliente";
                        }
                    }

                    // Both statements use these same named parameters, so a new column has to be
                    // added to the INSERT list, the UPDATE list and the bindings below.
                    using (DbCommand dbCommand = database.GetSqlStringCommand(sqlCommand)) {
                        database.AddInParameter(dbCommand, "listino", DbType.Int32, dbConfig.Listino);
                        database.AddInParameter(dbCommand, "syncsoa", DbType.String, dbConfig.SyncSoa);
                        // The port values are bound as strings, not as Int32.
                        database.AddInParameter(dbCommand, "portasyncsoa", DbType.String, dbConfig.Porta_SyncSoa);
                        database.AddInParameter(dbCommand, "syncsoa2", DbType.String, dbConfig.SyncSoa2);
                        database.AddInParameter(dbCommand, "portasyncsoa2", DbType.String, dbConfig.Porta_SyncSoa2);
                        database.AddInParameter(dbCommand, "syncsoa3", DbType.String, dbConfig.SyncSoa3);
                        database.AddInParameter(dbCommand, "portasyncsoa3", DbType.String, dbConfig.Porta_SyncSoa3);
                        database.AddInParameter(dbCommand, "timeout", DbType.Int64, dbConfig.TimeOut);
                        database.AddInParameter(dbCommand, "dimparti", DbType.Int32, dbConfig.DimParti);
                        database.AddInParameter(dbCommand, "maxchoose", DbType.Int64, dbConfig.MaxChoose);
                        database.AddInParameter(dbCommand, "maxsynctime", DbType.Int32, dbConfig.MaxSyncTime);
                        database.AddInParameter(dbCommand, "fromsynctime", DbType.DateTime, dbConfig.FromSyncTime);
                        database.AddInParameter(dbCommand, "tosynctime", DbType.DateTime, dbConfig.ToSyncTime);
                        database.AddInParameter(dbCommand, "codcliente", DbType.String, dbConfig.CodCliente);
                        database.AddInParameter(dbCommand, "pricedec", DbType.Int32, dbConfig.PriceDec);
                        database.AddInParameter(dbCommand, "azienda", DbType.String, dbConfig.Azienda);
                        database.AddInParameter(dbCommand, "desccliente", DbType.String, dbConfig.DescrizioneCliente);
                        database.AddInParameter(dbCommand, "descbrevecliente", DbType.String, dbConfig.DescrizioneBreveCliente);
                        database.AddInParameter(dbCommand, "ctgimg1", DbType.Int32, dbConfig.CtgImg1);
                        database.AddInParameter(dbCommand, "ctgimg2", DbType.Int32, dbConfig.CtgImg2);
                        database.AddInParameter(dbCommand, "servercode", DbType.String, dbConfig.ServerCode);
                        database.AddInParameter(dbCommand, "controlloFido", DbType.String, dbConfig.ControlloFido);
                        database.AddInParameter(dbCommand, "SuitAddOnType", DbType.Int16, dbConfig.SuitAddOnType);
                        database.AddInParameter(dbCommand, "ModificaCard", DbType.String, dbConfig.ModificaCard);
                        database.AddInParameter(dbCommand, "IDIntercompany", DbType.Int32, dbConfig.IDIntercompany);
                        // Both enums are sent as their int values, the form GetDBConfig unboxes
                        // back into the enum types.
                        database.AddInParameter(dbCommand, "ScontrinoSospeso", DbType.Int32, (int)dbConfig.ScontrinoSospeso);
                        database.AddInParameter(dbCommand, "CodeNazione", DbType.String, dbConfig.CodeNazione);
                        database.AddInParameter(dbCommand, "GestioneTaxFree", DbType.Int32, (int)dbConfig.TaxFree);
                        database.AddInParameter(dbCommand, "listino2", DbType.Int32, dbConfig.Listino2);
                        database.AddInParameter(dbCommand, "SyncTrasfTimer", DbType.Int32, dbConfig.SyncTrasfTimer);
                        database.AddInParameter(dbCommand, "NumerSede", DbType.String, dbConfig.NumerSede);
                        database.AddInParameter(dbCommand, "IsRtFiscal", DbType.String, dbConfig.IsRtFiscal);
                        database.AddInParameter(dbCommand, "ListinoMaster", DbType.String, dbConfig.ListinoMaster);
                        database.ExecuteNonQuery(dbCommand);
                    }
                    // Reached only after ExecuteNonQuery returns; the affected row count is not
                    // checked.
                    Exec = true;
                } catch (Exception ex) {
                    // Any database or conversion exception becomes CNF02BL carrying the exception
                    // message, and the method returns false instead of throwing.
                    ValidationErrors.Add(new ValidationError("CNF02BL", ex.Message));
                }
            }
            return Exec;
        }

        /// <summary>
        /// Has no WHERE clause, so it writes the version to every row of PELBEVO_DBCONFIG. It always
        /// returns true, and database exceptions propagate to the caller.
        /// </summary>
        public virtual bool SetVersione(string version) {
            bool Exec;
            // Writes only the Version column; every other setting in the table is left unchanged.
            string sqlCommand = "Update PELBEVO_DBCONFIG set Version=@version ";
            using (DbCommand dbCommand = database.GetSqlStringCommand(sqlCommand)) {
                database.AddInParameter(dbCommand, "version", DbType.String, version);
                database.ExecuteNonQuery(dbCommand);
            }
            // The value of ExecuteNonQuery is discarded, so updating zero rows still gives true.
            Exec = true;
            return Exec;
        }
    }

    #endregion
}
