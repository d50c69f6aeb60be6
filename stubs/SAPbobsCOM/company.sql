-- Stand-in for SAP Business One DI API (SAPbobsCOM): the SAP tables of a company database that this
-- stand-in and the project read. So far: administration data, exchange rates and the metadata of user
-- tables, fields, keys and objects (written by UserTablesMD/UserFieldsMD/UserKeysMD/UserObjectsMD).
CREATE TABLE OADM (
    CompnyName nvarchar(100) NULL,
    MainCurncy nvarchar(3) NULL,
    DecSep nvarchar(1) NULL,
    ThousSep nvarchar(1) NULL
)
CREATE TABLE ORTT (
    RateDate datetime NOT NULL,
    Currency nvarchar(3) NOT NULL,
    Rate numeric(19,6) NULL,
    PRIMARY KEY (RateDate, Currency)
)
CREATE TABLE OUTB (
    TableName nvarchar(20) NOT NULL PRIMARY KEY,
    Descr nvarchar(30) NULL,
    ObjectType int NULL
)
CREATE TABLE CUFD (
    TableID nvarchar(20) NOT NULL,
    FieldID int NOT NULL,
    AliasID nvarchar(50) NULL,
    Descr nvarchar(80) NULL,
    TypeID nvarchar(1) NULL,
    EditType nvarchar(1) NULL,
    EditSize int NULL,
    Dflt nvarchar(254) NULL,
    RTable nvarchar(20) NULL,
    PRIMARY KEY (TableID, FieldID)
)
CREATE TABLE UFD1 (
    TableID nvarchar(20) NOT NULL,
    FieldID int NOT NULL,
    IndexID int NOT NULL,
    FldValue nvarchar(254) NULL,
    Descr nvarchar(254) NULL,
    PRIMARY KEY (TableID, FieldID, IndexID)
)
CREATE TABLE OUKD (
    TableName nvarchar(20) NOT NULL,
    KeyId int NOT NULL,
    KeyName nvarchar(50) NULL,
    UniqueKey nvarchar(1) NULL,
    PRIMARY KEY (TableName, KeyId)
)
CREATE TABLE UKD1 (
    TableName nvarchar(20) NOT NULL,
    KeyId int NOT NULL,
    ElmntIndex int NOT NULL,
    ColAlias nvarchar(50) NULL,
    PRIMARY KEY (TableName, KeyId, ElmntIndex)
)
CREATE TABLE OUDO (
    Code nvarchar(20) NOT NULL PRIMARY KEY,
    Name nvarchar(100) NULL,
    TableName nvarchar(20) NULL,
    TYPE int NULL,
    CanFind nvarchar(1) NULL,
    CanDelete nvarchar(1) NULL,
    CanCancel nvarchar(1) NULL,
    CanClose nvarchar(1) NULL,
    CanYrTrnsf nvarchar(1) NULL,
    CanLog nvarchar(1) NULL,
    MngSeries nvarchar(1) NULL,
    CanDefForm nvarchar(1) NULL,
    MenuItem nvarchar(1) NULL,
    MenuCapt nvarchar(100) NULL,
    MenuUID nvarchar(50) NULL
)
