// Stand-in for SAP Business One DI API (SAPbobsCOM): the company connection, opened on the company database
// with System.Data.SqlClient. No licence key is made or checked.
using System;
using System.Data;
using System.Data.SqlClient;

namespace SAPbobsCOM
{
    public class Company
    {
        private SqlConnection connection;
        private SqlTransaction transaction;
        private int lastErrorCode;
        private string lastErrorMessage = "";

        public string Server { get; set; }
        public string CompanyDB { get; set; }
        public BoDataServerTypes DbServerType { get; set; }
        public string DbUserName { get; set; }
        public string DbPassword { get; set; }
        public bool UseTrusted { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public BoSuppLangs language { get; set; } = BoSuppLangs.ln_English;
        public string LicenseServer { get; set; }
        public string SLDServer { get; set; }
        public string CompanyName { get; private set; } = "";

        public bool Connected
        {
            get { return connection != null && connection.State == ConnectionState.Open; }
        }

        public bool InTransaction
        {
            get { return transaction != null; }
        }

        internal string NewObjectKey { get; set; } = "";

        /// <summary>
        /// Connect opens SQL Server directly, with DbUserName/DbPassword or with Windows login when
        /// UseTrusted is set. UserName, Password, LicenseServer, SLDServer and language are never
        /// read here. SAP Business One's DI API also signs in the SAP user with UserName and
        /// Password, and fails when they are wrong.
        /// </summary>
        public int Connect()
        {
            ClearError();
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = Server ?? "",
                InitialCatalog = CompanyDB ?? ""
            };
            if (UseTrusted)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = DbUserName ?? "";
                builder.Password = DbPassword ?? "";
            }
            var conn = new SqlConnection(builder.ConnectionString);
            try
            {
                conn.Open();
            }
            catch (SqlException ex)
            {
                conn.Dispose();
                return SetError(ex.Number != 0 ? -ex.Number : -1, ex.Message);
            }
            catch (Exception ex)
            {
                conn.Dispose();
                return SetError(-1, ex.Message);
            }
            if (connection != null)
            {
                Disconnect();
            }
            connection = conn;
            CompanyName = ReadCompanyName();
            return 0;
        }

        public void Disconnect()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                transaction = null;
            }
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        public void StartTransaction()
        {
            if (transaction != null)
            {
                throw new InvalidOperationException("A transaction is already active");
            }
            transaction = OpenConnection().BeginTransaction();
        }

        public void EndTransaction(BoWfTransOpt endType)
        {
            if (transaction == null)
            {
                throw new InvalidOperationException("No active transaction found");
            }
            SqlTransaction tx = transaction;
            transaction = null;
            if (endType == BoWfTransOpt.wf_Commit)
            {
                tx.Commit();
            }
            else
            {
                tx.Rollback();
            }
            tx.Dispose();
        }

        public string GetNewObjectKey()
        {
            return NewObjectKey;
        }

        /// <summary>
        /// Only the object types listed below are built. Any other type throws
        /// NotSupportedException in this stub, whereas the DI API returns the matching business
        /// object.
        /// </summary>
        public object GetBusinessObject(BoObjectTypes Object)
        {
            switch (Object)
            {
                case BoObjectTypes.BoRecordset:
                    return new Recordset(this);
                case BoObjectTypes.BoBridge:
                    return new SBObob(this);
                case BoObjectTypes.oUserTables:
                    return new UserTablesMD(this);
                case BoObjectTypes.oUserFields:
                    return new UserFieldsMD(this);
                case BoObjectTypes.oUserKeys:
                    return new UserKeysMD(this);
                case BoObjectTypes.oUserObjectsMD:
                    return new UserObjectsMD(this);
                case BoObjectTypes.oBusinessPartners:
                    return new BusinessPartners(this);
                case BoObjectTypes.oStockTransfer:
                    return new StockTransfer(this);
                case BoObjectTypes.oInventoryTransferRequest:
                    return new StockTransfer(this, Object);
                case BoObjectTypes.oIncomingPayments:
                    return new Payments(this, Object);
                case BoObjectTypes.oInvoices:
                case BoObjectTypes.oCreditNotes:
                case BoObjectTypes.oDeliveryNotes:
                case BoObjectTypes.oReturns:
                case BoObjectTypes.oOrders:
                case BoObjectTypes.oPurchaseInvoices:
                case BoObjectTypes.oPurchaseCreditNotes:
                case BoObjectTypes.oPurchaseDeliveryNotes:
                case BoObjectTypes.oPurchaseReturns:
                case BoObjectTypes.oPurchaseOrders:
                case BoObjectTypes.oQuotations:
                case BoObjectTypes.oInventoryGenEntry:
                case BoObjectTypes.oInventoryGenExit:
                    return new Documents(this, Object);
                default:
                    throw new NotSupportedException("Business object " + Object + " is not available in this stand-in");
            }
        }

        public CompanyService GetCompanyService()
        {
            return new CompanyService(this);
        }

        public void GetLastError(out int errCode, out string errMsg)
        {
            errCode = lastErrorCode;
            errMsg = lastErrorMessage;
        }

        public int GetLastErrorCode()
        {
            return lastErrorCode;
        }

        public string GetLastErrorDescription()
        {
            return lastErrorMessage;
        }

        internal void ClearError()
        {
            lastErrorCode = 0;
            lastErrorMessage = "";
        }

        internal int SetError(int code, string message)
        {
            lastErrorCode = code;
            lastErrorMessage = message;
            return code;
        }

        internal int SetError(Exception ex)
        {
            var sql = ex as SqlException;
            return SetError(sql != null && sql.Number != 0 ? -sql.Number : -1, ex.Message);
        }

        internal int NotAvailable(string what)
        {
            return SetError(-1, what + " is not available in this stand-in yet");
        }

        private SqlConnection OpenConnection()
        {
            if (!Connected)
            {
                throw new InvalidOperationException("You are not connected to a company");
            }
            return connection;
        }

        internal SqlCommand CreateCommand(string sql, params object[] nameValues)
        {
            var cmd = new SqlCommand(sql, OpenConnection(), transaction) { CommandTimeout = 0 };
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        internal int Execute(string sql, params object[] nameValues)
        {
            using (SqlCommand cmd = CreateCommand(sql, nameValues))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        internal object Scalar(string sql, params object[] nameValues)
        {
            using (SqlCommand cmd = CreateCommand(sql, nameValues))
            {
                object value = cmd.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        private string ReadCompanyName()
        {
            try
            {
                return Convert.ToString(Scalar("SELECT TOP 1 CompnyName FROM OADM"));
            }
            catch (SqlException)
            {
                // A database without the administration table (OADM) still connects; the name stays empty.
                return "";
            }
        }
    }

    public class CompanyClass : Company
    {
    }
}
