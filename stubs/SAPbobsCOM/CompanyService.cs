// Stand-in for SAP Business One DI API (SAPbobsCOM): the company service's administration data (read from
// OADM) and the bridge's currency rate (read from ORTT).
using System;
using System.Data.SqlClient;

namespace SAPbobsCOM
{
    public interface IAdminInfo
    {
        string LocalCurrency { get; set; }
        string DecimalSeparator { get; set; }
    }

    public class AdminInfo : IAdminInfo
    {
        public string CompanyName { get; set; }
        public string LocalCurrency { get; set; }
        public string DecimalSeparator { get; set; }
    }

    public class CompanyService
    {
        private readonly Company company;

        internal CompanyService(Company company)
        {
            this.company = company;
        }

        /// <summary>
        /// Only the company name, local currency and decimal separator are read here. The DI API's
        /// AdminInfo carries many more administration settings.
        /// </summary>
        public AdminInfo GetAdminInfo()
        {
            using (SqlCommand cmd = company.CreateCommand("SELECT TOP 1 CompnyName, MainCurncy, DecSep FROM OADM"))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                if (!reader.Read())
                {
                    throw new InvalidOperationException("The company has no administration data (OADM is empty)");
                }
                return new AdminInfo
                {
                    CompanyName = reader.IsDBNull(0) ? "" : reader.GetString(0),
                    LocalCurrency = reader.IsDBNull(1) ? "" : reader.GetString(1),
                    DecimalSeparator = reader.IsDBNull(2) ? "" : reader.GetString(2)
                };
            }
        }
    }

    public class SBObob
    {
        private readonly Company company;

        internal SBObob(Company company)
        {
            this.company = company;
        }

        public Recordset GetCurrencyRate(string Currency, DateTime Date)
        {
            var rs = new Recordset(company);
            using (SqlCommand cmd = company.CreateCommand("SELECT Rate FROM ORTT WHERE Currency = @currency AND RateDate = @date",
                "@currency", Currency, "@date", Date.Date))
            {
                rs.Load(cmd);
            }
            if (rs.RecordCount == 0)
            {
                company.SetError(-2028, "No matching records found (ODBC -2028)");
                throw new InvalidOperationException("No exchange rate for " + Currency + " on " + Date.ToString("yyyy-MM-dd") + " (ODBC -2028)");
            }
            return rs;
        }
    }
}
