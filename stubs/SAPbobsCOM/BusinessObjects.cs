// Stand-in for SAP Business One DI API (SAPbobsCOM): business partners, marketing and inventory documents,
// stock transfers and incoming payments. Every property and line given is kept in memory; Add writes documents,
// stock transfers, payments and business partners to the SAP tables (in their own files, BusinessPartnersSql.cs for
// business partners), Documents.GetByKey reads a document header; the rest reports that the stand-in does not do it yet.
using System;

namespace SAPbobsCOM
{
    /// <summary>
    /// Only the invoice and credit note kinds exist in this stub, while the DI API enum lists more
    /// document types that a payment can be applied to.
    /// </summary>
    public enum BoRcptInvTypes
    {
        it_Invoice = 13,
        it_CredItnote = 14
    }

    public abstract class BusinessObject : PropertyBag
    {
        private readonly Row row = new Row();
        internal readonly Company Company;
        private readonly string objectName;

        internal BusinessObject(Company company, string objectName)
        {
            Company = company;
            this.objectName = objectName;
        }

        internal override Row Row
        {
            get { return row; }
        }

        public UserFields UserFields
        {
            get { return row.UserFields; }
        }

        public int Add()
        {
            return AddObject();
        }

        // Writes the object into the SAP tables (in the object's own file); objects without a writer report that.
        internal virtual int AddObject()
        {
            return Company.NotAvailable("Adding a " + objectName);
        }

        public int Update()
        {
            // Update stores nothing in this stub and returns what Company.NotAvailable gives,
            // while the DI API writes the changed object; BusinessPartners hides it with its own
            // Update, but a call made through a BusinessObject reference still lands here.
            return Company.NotAvailable("Updating a " + objectName);
        }

        internal bool NotRead()
        {
            Company.NotAvailable("Reading a " + objectName);
            return false;
        }
    }

    public partial class BusinessPartners : BusinessObject
    {
        internal BusinessPartners(Company company) : base(company, "business partner")
        {
            Addresses = new BPAddresses();
            ContactEmployees = new ContactEmployees();
        }

        public string CardCode { get { return Get(""); } set { Set(value); } }
        public string CardName { get { return Get(""); } set { Set(value); } }
        public BoCardTypes CardType { get { return Get(BoCardTypes.cCustomer); } set { Set(value); } }
        public BoCardCompanyTypes CompanyPrivate { get { return Get(BoCardCompanyTypes.cCompany); } set { Set(value); } }
        public string FederalTaxID { get { return Get(""); } set { Set(value); } }
        public string AdditionalID { get { return Get(""); } set { Set(value); } }
        public string Phone1 { get { return Get(""); } set { Set(value); } }
        public string Cellular { get { return Get(""); } set { Set(value); } }
        public string EmailAddress { get { return Get(""); } set { Set(value); } }
        public string Currency { get { return Get(""); } set { Set(value); } }
        public string EDocPECAddress { get { return Get(""); } set { Set(value); } }
        public string IPACodeForPA { get { return Get(""); } set { Set(value); } }
        public BPAddresses Addresses { get; private set; }
        public ContactEmployees ContactEmployees { get; private set; }
    }

    public class BPAddresses : LineCollection
    {
        public string AddressName { get { return Get(""); } set { Set(value); } }
        public BoAddressType AddressType { get { return Get(BoAddressType.bo_ShipTo); } set { Set(value); } }
        public string Street { get { return Get(""); } set { Set(value); } }
        public string StreetNo { get { return Get(""); } set { Set(value); } }
        public string City { get { return Get(""); } set { Set(value); } }
        public string ZipCode { get { return Get(""); } set { Set(value); } }
        public string State { get { return Get(""); } set { Set(value); } }
        public string Country { get { return Get(""); } set { Set(value); } }
        public UserFields UserFields { get { return Row.UserFields; } }
    }

    public class ContactEmployees : LineCollection
    {
        public string Name { get { return Get(""); } set { Set(value); } }
        public string FirstName { get { return Get(""); } set { Set(value); } }
        public string MiddleName { get { return Get(""); } set { Set(value); } }
        public string LastName { get { return Get(""); } set { Set(value); } }
        public string Address { get { return Get(""); } set { Set(value); } }
        public string Phone1 { get { return Get(""); } set { Set(value); } }
        public string Phone2 { get { return Get(""); } set { Set(value); } }
        public string MobilePhone { get { return Get(""); } set { Set(value); } }
        public string E_Mail { get { return Get(""); } set { Set(value); } }
        public string PlaceOfBirth { get { return Get(""); } set { Set(value); } }
        public DateTime DateOfBirth { get { return Get<DateTime>(); } set { Set(value); } }
        public BoGenderTypes Gender { get { return Get(BoGenderTypes.gt_Undefined); } set { Set(value); } }
        public UserFields UserFields { get { return Row.UserFields; } }
    }

    public partial class Documents : BusinessObject
    {
        internal Documents(Company company, BoObjectTypes type) : base(company, "document of type " + type)
        {
            DocObjectCode = type;
            Lines = new Document_Lines();
        }

        public BoObjectTypes DocObjectCode { get; private set; }
        public int DocEntry { get { return Get<int>(); } set { Set(value); } }
        public int DocNum { get { return Get<int>(); } set { Set(value); } }
        public int Series { get { return Get<int>(); } set { Set(value); } }
        public string CardCode { get { return Get(""); } set { Set(value); } }
        public string CardName { get { return Get(""); } set { Set(value); } }
        public DateTime DocDate { get { return Get<DateTime>(); } set { Set(value); } }
        public DateTime DocDueDate { get { return Get<DateTime>(); } set { Set(value); } }
        public DateTime TaxDate { get { return Get<DateTime>(); } set { Set(value); } }
        public string NumAtCard { get { return Get(""); } set { Set(value); } }
        public string Comments { get { return Get(""); } set { Set(value); } }
        public string JournalMemo { get { return Get(""); } set { Set(value); } }
        public string DocCurrency { get { return Get(""); } set { Set(value); } }
        public double DiscountPercent { get { return Get<double>(); } set { Set(value); } }
        public int SalesPersonCode { get { return Get<int>(); } set { Set(value); } }
        public string ShipToCode { get { return Get(""); } set { Set(value); } }
        public string PayToCode { get { return Get(""); } set { Set(value); } }
        public BoYesNoEnum Borrowed { get { return Get(BoYesNoEnum.tNO); } set { Set(value); } }
        public Document_Lines Lines { get; private set; }

        public bool GetByKey(int DocEntry)
        {
            return LoadByKey(DocEntry);
        }
    }

    public class Document_Lines : LineCollection
    {
        public string ItemCode { get { return Get(""); } set { Set(value); } }
        public string ItemDescription { get { return Get(""); } set { Set(value); } }
        public double Quantity { get { return Get<double>(); } set { Set(value); } }
        public double Price { get { return Get<double>(); } set { Set(value); } }
        public double UnitPrice { get { return Get<double>(); } set { Set(value); } }
        public double PriceAfterVAT { get { return Get<double>(); } set { Set(value); } }
        public double DiscountPercent { get { return Get<double>(); } set { Set(value); } }
        public double LineTotal { get { return Get<double>(); } set { Set(value); } }
        public string Currency { get { return Get(""); } set { Set(value); } }
        public string WarehouseCode { get { return Get(""); } set { Set(value); } }
        public string VatGroup { get { return Get(""); } set { Set(value); } }
        public string TaxCode { get { return Get(""); } set { Set(value); } }
        public string AccountCode { get { return Get(""); } set { Set(value); } }
        public int BaseType { get { return Get(-1); } set { Set(value); } }
        public int BaseEntry { get { return Get<int>(); } set { Set(value); } }
        public int BaseLine { get { return Get<int>(); } set { Set(value); } }
        public string FreeText { get { return Get(""); } set { Set(value); } }
        public UserFields UserFields { get { return Row.UserFields; } }
    }

    public partial class StockTransfer : BusinessObject
    {
        internal StockTransfer(Company company) : base(company, "stock transfer")
        {
            Lines = new StockTransfer_Lines();
        }

        public int DocEntry { get { return Get<int>(); } set { Set(value); } }
        public int DocNum { get { return Get<int>(); } set { Set(value); } }
        public int Series { get { return Get<int>(); } set { Set(value); } }
        public string CardCode { get { return Get(""); } set { Set(value); } }
        public string CardName { get { return Get(""); } set { Set(value); } }
        public DateTime DocDate { get { return Get<DateTime>(); } set { Set(value); } }
        public DateTime TaxDate { get { return Get<DateTime>(); } set { Set(value); } }
        public string FromWarehouse { get { return Get(""); } set { Set(value); } }
        public string ToWarehouse { get { return Get(""); } set { Set(value); } }
        public string Comments { get { return Get(""); } set { Set(value); } }
        public string JournalMemo { get { return Get(""); } set { Set(value); } }
        public StockTransfer_Lines Lines { get; private set; }

        public bool GetByKey(int DocEntry)
        {
            // This stub never loads a stock transfer: it reports through Company.NotAvailable and
            // returns false, while the DI API fills the object with the transfer of that DocEntry
            // and returns true when it exists.
            return NotRead();
        }
    }

    public class StockTransfer_Lines : LineCollection
    {
        public string ItemCode { get { return Get(""); } set { Set(value); } }
        public string ItemDescription { get { return Get(""); } set { Set(value); } }
        public double Quantity { get { return Get<double>(); } set { Set(value); } }
        public double Price { get { return Get<double>(); } set { Set(value); } }
        public string FromWarehouseCode { get { return Get(""); } set { Set(value); } }
        public string WarehouseCode { get { return Get(""); } set { Set(value); } }
        public int BaseType { get { return Get(-1); } set { Set(value); } }
        public int BaseEntry { get { return Get<int>(); } set { Set(value); } }
        public int BaseLine { get { return Get<int>(); } set { Set(value); } }
        public UserFields UserFields { get { return Row.UserFields; } }
    }

    public partial class Payments : BusinessObject
    {
        internal Payments(Company company, BoObjectTypes type) : base(company, "payment of type " + type)
        {
            Invoices = new Payments_Invoices();
        }

        public int DocEntry { get { return Get<int>(); } set { Set(value); } }
        public int DocNum { get { return Get<int>(); } set { Set(value); } }
        public int Series { get { return Get<int>(); } set { Set(value); } }
        public string CardCode { get { return Get(""); } set { Set(value); } }
        public DateTime DocDate { get { return Get<DateTime>(); } set { Set(value); } }
        public string DocCurrency { get { return Get(""); } set { Set(value); } }
        public double CashSum { get { return Get<double>(); } set { Set(value); } }
        public string CashAccount { get { return Get(""); } set { Set(value); } }
        public double TransferSum { get { return Get<double>(); } set { Set(value); } }
        public string TransferAccount { get { return Get(""); } set { Set(value); } }
        public DateTime TransferDate { get { return Get<DateTime>(); } set { Set(value); } }
        public string TransferReference { get { return Get(""); } set { Set(value); } }
        public string Remarks { get { return Get(""); } set { Set(value); } }
        public string JournalRemarks { get { return Get(""); } set { Set(value); } }
        public Payments_Invoices Invoices { get; private set; }

        public bool GetByKey(int DocEntry)
        {
            // This stub never loads a payment: it reports through Company.NotAvailable and returns
            // false, while the DI API fills the object with the payment of that DocEntry and
            // returns true when it exists.
            return NotRead();
        }
    }

    public class Payments_Invoices : LineCollection
    {
        public int DocEntry { get { return Get<int>(); } set { Set(value); } }
        public BoRcptInvTypes InvoiceType { get { return Get(BoRcptInvTypes.it_Invoice); } set { Set(value); } }
        public double SumApplied { get { return Get<double>(); } set { Set(value); } }
        public UserFields UserFields { get { return Row.UserFields; } }
    }
}
