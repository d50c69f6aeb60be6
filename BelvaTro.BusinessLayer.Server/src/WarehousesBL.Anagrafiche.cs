using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Anagrafiche di magazzino: causali, fornitori e liste dei magazzini.
    /// </summary>
    public partial class WarehousesBL
    {
        /// <summary>
        /// Causali dei documenti del negozio (CausaleCod, CausaleDes); le causali riservate alle consegne, ai
        /// sospesi e al conto visione del negozio sono escluse, perché il programma le usa da sé.
        /// </summary>
        public DataTable GetCausali(string whsCode)
        {
            string query = @"SELECT c.CAUSALECOD AS CausaleCod, c.CAUSALEDES AS CausaleDes
                             FROM PELBEVO_CAUSALI_DOC c
                             WHERE NOT EXISTS (SELECT 1 FROM PELBEVO_OWHS_S1 w WHERE w.WhsCode = @whscode
                                    AND c.CAUSALECOD IN (ISNULL(w.CauConsegna, ''), ISNULL(w.CauSospesi, ''), ISNULL(w.CauRientroSospesi, ''),
                                                         ISNULL(w.CauCVisione, ''), ISNULL(w.CauRientroCVisione, '')))
                             ORDER BY c.CAUSALECOD";
            return LeggiTabella(query, "CAUSALI", "whscode", whsCode);
        }

        /// <summary>
        /// Causali attive dei trasferimenti (Code, Descrizione) verso un magazzino diverso dal proprio.
        /// </summary>
        public DataTable GetCausaliTrasferimento(string whsCode, string magazzinoDestinazione)
        {
            string query = @"SELECT c.Code, c.Descrizione
                             FROM PELBEVO_CAUSALI_TRASF c
                             WHERE ISNULL(c.Attivo, 'Y') = 'Y' AND @whscode <> @whsdest
                                   AND EXISTS (SELECT 1 FROM OWHS WHERE WhsCode = @whsdest)
                             ORDER BY c.Code";
            return LeggiTabella(query, "CAUSALI", "whscode", whsCode, "whsdest", magazzinoDestinazione ?? "");
        }

        /// <summary>
        /// Fornitori attivi (CardCode, CardName); con il listino del negozio del client (SOAID) quando c'è.
        /// </summary>
        public byte[] GetFornitori()
        {
            string query = @"SELECT CardCode, CardName, ISNULL(LicTradNum, '') AS LicTradNum, ISNULL(Currency, '') AS Currency
                             FROM OCRD WHERE CardType = 'S' AND ISNULL(frozenFor, 'N') = 'N'
                             ORDER BY CardName";
            if (SOAID > 0 && string.IsNullOrEmpty(GetMagazzino(SOAID)))
            {
                throw new Exception("Nessun magazzino associato al client SOAID " + SOAID);
            }
            return DataUtils.GetZipFromTable(LeggiTabella(query, "FORNITORI"));
        }

        /// <summary>
        /// Magazzini di destinazione dei trasferimenti: tutti i negozi tranne il proprio.
        /// </summary>
        public byte[] GetListWhsDestinazione(int soaid)
        {
            string query = @"SELECT a.WhsCode, b.WhsName, ISNULL(a.BpAssociato, '') AS BpAssociato, ISNULL(a.TipoMagazzino, 0) AS TipoMagazzino
                             FROM PELBEVO_OWHS_S1 a JOIN OWHS b ON a.WhsCode = b.WhsCode
                             WHERE a.WhsCode <> @whscode ORDER BY a.WhsCode";
            return DataUtils.GetZipFromTable(LeggiTabella(query, "MAGAZZINI", "whscode", GetMagazzino(soaid) ?? ""));
        }

        /// <summary>
        /// Magazzini di destinazione abilitati all'utente (PELBEVO_RETAIL_WHS), tranne il proprio.
        /// </summary>
        public byte[] GetListWhsDestinazione(int soaid, string userCode)
        {
            string query = @"SELECT DISTINCT a.WhsCode, b.WhsName, ISNULL(a.BpAssociato, '') AS BpAssociato, ISNULL(a.TipoMagazzino, 0) AS TipoMagazzino
                             FROM PELBEVO_OWHS_S1 a JOIN OWHS b ON a.WhsCode = b.WhsCode
                             JOIN PELBEVO_RETAIL_WHS u ON u.WhsCode = a.WhsCode
                             WHERE a.WhsCode <> @whscode AND u.UserCode = @usercode ORDER BY a.WhsCode";
            return DataUtils.GetZipFromTable(LeggiTabella(query, "MAGAZZINI", "whscode", GetMagazzino(soaid) ?? "", "usercode", userCode ?? ""));
        }

        /// <summary>
        /// Magazzini della stessa partita IVA (OWHS.FedTaxID) del proprio, tranne il proprio.
        /// </summary>
        public byte[] GetListWhsStessaPIVA(int soaid)
        {
            string query = @"SELECT a.WhsCode, b.WhsName, ISNULL(a.BpAssociato, '') AS BpAssociato, ISNULL(a.TipoMagazzino, 0) AS TipoMagazzino
                             FROM PELBEVO_OWHS_S1 a JOIN OWHS b ON a.WhsCode = b.WhsCode
                             JOIN OWHS p ON p.WhsCode = @whscode
                             WHERE a.WhsCode <> @whscode AND ISNULL(b.FedTaxID, '') = ISNULL(p.FedTaxID, '') ORDER BY a.WhsCode";
            return DataUtils.GetZipFromTable(LeggiTabella(query, "MAGAZZINI", "whscode", GetMagazzino(soaid) ?? ""));
        }

        /// <summary>
        /// Magazzini delle altre aziende del gruppo (BELVATRO_COMMON..SYS_WHSINTERCOMP), con il cliente
        /// intercompany dell'azienda (SYS_AZIEINTERCOMP).
        /// </summary>
        public byte[] GetWhsDestinazioneIntercompany(int soaid)
        {
            string azienda = new SqlConnectionStringBuilder(database.ConnectionString).InitialCatalog;
            string query = @"SELECT w.WhsCode, ISNULL(w.Descrizione, '') AS WhsName, w.DBSAP, ISNULL(a.CardCode, '') AS CardCode
                             FROM SYS_WHSINTERCOMP w
                             LEFT JOIN SYS_AZIEINTERCOMP a ON a.DBSAP = w.DBSAP
                             WHERE w.DBSAP <> @azienda AND ISNULL(a.Attivo, 'Y') = 'Y'
                             ORDER BY w.DBSAP, w.WhsCode";
            Database common = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
            DataTable dt = new DataTable("MAGAZZINI");
            using (DbCommand cmd = common.GetSqlStringCommand(query))
            {
                common.AddInParameter(cmd, "azienda", DbType.String, azienda);
                using (IDataReader dr = common.ExecuteReader(cmd))
                {
                    dt.Load(dr);
                }
            }
            dt.TableName = "MAGAZZINI";
            return DataUtils.GetZipFromTable(dt);
        }

        /// <summary>
        /// Magazzini abilitati all'utente (PELBEVO_RETAIL_WHS).
        /// </summary>
        public byte[] GetListAvailableWhs(string userCode)
        {
            string query = @"SELECT DISTINCT u.WhsCode, b.WhsName
                             FROM PELBEVO_RETAIL_WHS u JOIN OWHS b ON b.WhsCode = u.WhsCode
                             WHERE u.UserCode = @usercode ORDER BY u.WhsCode";
            return DataUtils.GetZipFromTable(LeggiTabella(query, "MAGAZZINI", "usercode", userCode ?? ""));
        }

        /// <summary>
        /// Magazzini di cui l'utente vede la giacenza: quelli collegati (PELBEVO_RETAIL_WHSGIAC) ai suoi magazzini.
        /// </summary>
        public byte[] GetListGiacWhs(string userCode)
        {
            string query = @"SELECT DISTINCT g.WhsGiac AS WhsCode, b.WhsName
                             FROM PELBEVO_RETAIL_WHS u
                             JOIN PELBEVO_RETAIL_WHSGIAC g ON g.WhsCode = u.WhsCode
                             JOIN OWHS b ON b.WhsCode = g.WhsGiac
                             WHERE u.UserCode = @usercode ORDER BY g.WhsGiac";
            return DataUtils.GetZipFromTable(LeggiTabella(query, "MAGAZZINI", "usercode", userCode ?? ""));
        }

        /// <summary>
        /// Tutti i magazzini del retail.
        /// </summary>
        public byte[] GetListWhs()
        {
            string query = @"SELECT a.WhsCode, b.WhsName, ISNULL(a.BpAssociato, '') AS BpAssociato, ISNULL(a.TipoMagazzino, 0) AS TipoMagazzino
                             FROM PELBEVO_OWHS_S1 a JOIN OWHS b ON a.WhsCode = b.WhsCode ORDER BY a.WhsCode";
            return DataUtils.GetZipFromTable(LeggiTabella(query, "MAGAZZINI"));
        }

        /// <summary>
        /// Magazzini a cui il negozio può rendere la merce: i depositi e i magazzini propri, tranne il proprio.
        /// </summary>
        public DataTable GetMagazziniReso(int soaid)
        {
            string query = @"SELECT a.WhsCode, b.WhsName, ISNULL(a.BpAssociato, '') AS BpAssociato
                             FROM PELBEVO_OWHS_S1 a JOIN OWHS b ON a.WhsCode = b.WhsCode
                             WHERE a.WhsCode <> @whscode AND a.TipoMagazzino IN (@deposito, @proprio)
                             ORDER BY CASE WHEN a.TipoMagazzino = @deposito THEN 0 ELSE 1 END, a.WhsCode";
            return LeggiTabella(query, "MAGAZZINI", "whscode", GetMagazzino(soaid) ?? "",
                "deposito", (int)TipoMagazzino.Deposito, "proprio", (int)TipoMagazzino.Proprio);
        }

        /// <summary>
        /// Magazzino di deposito (TipoMagazzino Deposito) con la priorità più alta; null se non c'è.
        /// </summary>
        public WarehouseExt GetMagazzinoDeposito()
        {
            string query = @"SELECT TOP 1 WhsCode FROM PELBEVO_OWHS_S1 WHERE TipoMagazzino = @tipo ORDER BY ISNULL(Priority, 0), WhsCode";
            string whsCode = null;
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(cmd, "tipo", DbType.Int32, (int)TipoMagazzino.Deposito);
                whsCode = database.ExecuteScalar(cmd) as string;
            }
            if (whsCode == null)
            {
                return null;
            }
            WareHouseExtBL whExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            whExtBL.SetDatabase(database);
            return whExtBL.GetWarehouseExt(whsCode);
        }
    }
}
