// Stand-in for SAP Business One DI API (SAPbobsCOM): the enumerations the project uses, with the host's numbers.
namespace SAPbobsCOM
{
    /// <summary>
    /// Only the members the project uses are listed. The DI API enumeration has many more, so
    /// casting any other host number gives an unnamed value here.
    /// </summary>
    public enum BoObjectTypes
    {
        oBusinessPartners = 2,
        oItems = 4,
        oInvoices = 13,
        oCreditNotes = 14,
        oDeliveryNotes = 15,
        oReturns = 16,
        oOrders = 17,
        oPurchaseInvoices = 18,
        oPurchaseCreditNotes = 19,
        oPurchaseDeliveryNotes = 20,
        oPurchaseReturns = 21,
        oPurchaseOrders = 22,
        oQuotations = 23,
        oIncomingPayments = 24,
        oInventoryGenEntry = 59,
        oInventoryGenExit = 60,
        oStockTransfer = 67,
        oUserFields = 152,
        oInventoryTransferRequest = 1250000001,
        oUserTables = 153,
        oUserKeys = 155,
        oUserObjectsMD = 206,
        BoRecordset = 300,
        BoBridge = 305
    }

    public enum BoDataServerTypes
    {
        dst_MSSQL = 1,
        dst_MSSQL2005 = 4,
        dst_MSSQL2008 = 6,
        dst_MSSQL2012 = 7,
        dst_MSSQL2014 = 8,
        dst_HANADB = 9,
        dst_MSSQL2016 = 10,
        dst_MSSQL2017 = 11,
        dst_MSSQL2019 = 15
    }

    public enum BoSuppLangs
    {
        ln_English = 3,
        ln_Italian = 13
    }

    public enum BoYesNoEnum
    {
        tNO = 0,
        tYES = 1
    }

    public enum BoWfTransOpt
    {
        wf_RollBack = 0,
        wf_Commit = 1
    }

    public enum BoAddressType
    {
        bo_ShipTo = 0,
        bo_BillTo = 1
    }

    public enum BoCardTypes
    {
        cCustomer = 0,
        cSupplier = 1,
        cLid = 2
    }

    public enum BoCardCompanyTypes
    {
        cCompany = 0,
        cPrivate = 1,
        cGovernment = 2,
        cEmployee = 3
    }

    public enum BoGenderTypes
    {
        gt_Female = 0,
        gt_Male = 1,
        gt_Undefined = 2
    }

    public enum BoFieldTypes
    {
        db_Alpha = 0,
        db_Memo = 1,
        db_Numeric = 2,
        db_Date = 3,
        db_Float = 4
    }

    // The values are the characters SAP keeps in CUFD.EditType.
    public enum BoFldSubTypes
    {
        st_None = 0,
        st_Phone = 35,
        st_Percentage = 37,
        st_Address = 63,
        st_Link = 66,
        st_Image = 73,
        st_Measurement = 77,
        st_Price = 80,
        st_Quantity = 81,
        st_Rate = 82,
        st_Sum = 83,
        st_Time = 84
    }

    public enum BoUTBTableType
    {
        bott_NoObject = 0,
        bott_Document = 1,
        bott_DocumentLines = 2,
        bott_MasterData = 3,
        bott_MasterDataLines = 4,
        bott_NoObjectAutoIncrement = 5
    }

    public enum BoUDOObjType
    {
        boud_Master = 1,
        boud_Document = 3
    }
}
