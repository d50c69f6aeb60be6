// Stand-in for SAP Business One DI API (SAPbobsCOM): business partners written to and read from the SAP tables
// OCRD (master data) and CRD1 (addresses, one row per address line with a name). Add() refuses a code that is
// empty or already there; Update() and GetByKey() work on an existing code. Contact persons are kept in memory only.
using System;
using System.Data.SqlClient;

namespace SAPbobsCOM
{
    public partial class BusinessPartners
    {

        public new int Add()
        {
            Company.ClearError();
            try
            {
                if (CardCode.Trim() == "")
                    return Company.SetError(-5002, "Business partner code is missing");
                if (Exists(CardCode))
                    return Company.SetError(-10, "Business partner code '" + CardCode + "' already exists");
                // Only these OCRD columns and the addresses are stored. CompanyPrivate,
                // EDocPECAddress, IPACodeForPA and the user fields are not written, while the DI
                // API saves them with the business partner.
                Company.Execute(@"INSERT INTO OCRD (CardCode, CardName, CardType, LicTradNum, AddID, Phone1, Cellular, E_Mail, Currency, CreateDate, UpdateDate)
                                  VALUES (@CardCode, @CardName, @CardType, @LicTradNum, @AddID, @Phone1, @Cellular, @E_Mail, @Currency, GETDATE(), GETDATE())",
                    Values("@CardType", TipoCard()));
                WriteAddresses();
                Company.NewObjectKey = CardCode;
                return 0;
            }
            catch (Exception ex)
            {
                return Company.SetError(ex);
            }
        }

        public new int Update()
        {
            Company.ClearError();
            try
            {
                if (!Exists(CardCode))
                    return Company.SetError(-2028, "Business partner '" + CardCode + "' not found");
                Company.Execute(@"UPDATE OCRD SET CardName = @CardName, CardType = @CardType, LicTradNum = @LicTradNum, AddID = @AddID, Phone1 = @Phone1,
                                  Cellular = @Cellular, E_Mail = @E_Mail, Currency = @Currency, UpdateDate = GETDATE() WHERE CardCode = @CardCode",
                    Values("@CardType", TipoCard()));
                Company.Execute("DELETE FROM CRD1 WHERE CardCode = @CardCode", "@CardCode", CardCode);
                WriteAddresses();
                return 0;
            }
            catch (Exception ex)
            {
                return Company.SetError(ex);
            }
        }

        public bool GetByKey(string CardCode)
        {
            Company.ClearError();
            using (SqlCommand cmd = Company.CreateCommand("SELECT * FROM OCRD WHERE CardCode = @CardCode", "@CardCode", CardCode))
            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                if (!dr.Read())
                {
                    Company.SetError(-2028, "Business partner '" + CardCode + "' not found");
                    return false;
                }
                // Only these columns and the CRD1 addresses are read back. CompanyPrivate,
                // EDocPECAddress, IPACodeForPA, the user fields and the contact employees keep
                // whatever the object held before, while the DI API loads them all.
                this.CardCode = (string)dr["CardCode"];
                CardName = Text(dr["CardName"]);
                string tipo = Text(dr["CardType"]);
                CardType = tipo == "S" ? BoCardTypes.cSupplier : tipo == "L" ? BoCardTypes.cLid : BoCardTypes.cCustomer;
                FederalTaxID = Text(dr["LicTradNum"]);
                AdditionalID = Text(dr["AddID"]);
                Phone1 = Text(dr["Phone1"]);
                Cellular = Text(dr["Cellular"]);
                EmailAddress = Text(dr["E_Mail"]);
                Currency = Text(dr["Currency"]);
            }
            Addresses.Reset();
            using (SqlCommand cmd = Company.CreateCommand("SELECT * FROM CRD1 WHERE CardCode = @CardCode ORDER BY LineNum", "@CardCode", CardCode))
            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                bool prima = true;
                while (dr.Read())
                {
                    if (!prima)
                        Addresses.Add();
                    prima = false;
                    Addresses.AddressName = Text(dr["Address"]);
                    Addresses.AddressType = Text(dr["AdresType"]) == "B" ? BoAddressType.bo_BillTo : BoAddressType.bo_ShipTo;
                    Addresses.Street = Text(dr["Street"]);
                    Addresses.StreetNo = Text(dr["StreetNo"]);
                    Addresses.ZipCode = Text(dr["ZipCode"]);
                    Addresses.City = Text(dr["City"]);
                    Addresses.Country = Text(dr["Country"]);
                    Addresses.State = Text(dr["State"]);
                }
                Addresses.SetCurrentLine(0);
            }
            return true;
        }

        private bool Exists(string code)
        {
            return Company.Scalar("SELECT CardCode FROM OCRD WHERE CardCode = @CardCode", "@CardCode", code) != null;
        }

        private string TipoCard()
        {
            return CardType == BoCardTypes.cSupplier ? "S" : CardType == BoCardTypes.cLid ? "L" : "C";
        }

        private object[] Values(string extraName, object extraValue)
        {
            return new object[] { "@CardCode", CardCode, "@CardName", CardName, "@LicTradNum", FederalTaxID, "@AddID", AdditionalID,
                "@Phone1", Phone1, "@Cellular", Cellular, "@E_Mail", EmailAddress, "@Currency", Currency, extraName, extraValue };
        }

        // One CRD1 row per address line that has a name, numbered per address type as SAP does.
        private void WriteAddresses()
        {
            int bill = 0, ship = 0;
            for (int i = 0; i < Addresses.Count; i++)
            {
                Addresses.SetCurrentLine(i);
                if (Addresses.AddressName.Trim() == "")
                    continue;
                bool billTo = Addresses.AddressType == BoAddressType.bo_BillTo;
                Company.Execute(@"INSERT INTO CRD1 (CardCode, Address, AdresType, LineNum, Street, StreetNo, ZipCode, City, Country, State)
                                  VALUES (@CardCode, @Address, @AdresType, @LineNum, @Street, @StreetNo, @ZipCode, @City, @Country, @State)",
                    "@CardCode", CardCode, "@Address", Addresses.AddressName, "@AdresType", billTo ? "B" : "S", "@LineNum", billTo ? bill++ : ship++,
                    "@Street", Addresses.Street, "@StreetNo", Addresses.StreetNo, "@ZipCode", Addresses.ZipCode, "@City", Addresses.City,
                    "@Country", Addresses.Country, "@State", Addresses.State);
                if (billTo && bill == 1)
                    Company.Execute("UPDATE OCRD SET BillToDef = @Address WHERE CardCode = @CardCode", "@Address", Addresses.AddressName, "@CardCode", CardCode);
                if (!billTo && ship == 1)
                    Company.Execute("UPDATE OCRD SET ShipToDef = @Address WHERE CardCode = @CardCode", "@Address", Addresses.AddressName, "@CardCode", CardCode);
            }
            if (Addresses.Count > 0)
                Addresses.SetCurrentLine(0);
        }

        private static string Text(object value)
        {
            return value == DBNull.Value ? "" : Convert.ToString(value);
        }
    }
}
