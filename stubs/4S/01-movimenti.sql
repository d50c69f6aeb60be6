-- 4S stand-in (not the product): the movements exchange database of the external 4S stock system
-- (connection MINEZOMOV<company db>). The store back office writes here what 4S has to take in: the stock movements
-- of the stores (MovimentiRetail, one row per document line with the pieces by size Tg1..Tg30, Trattato = 'Y' once
-- 4S has posted it through sp4s_MovMagCF_Retail), the restocking lists (RiassortimentiRetail), the customers and
-- their addresses (RfClienti, RfClientiDest) and the customer orders (RfOrdini). Only the objects and columns the
-- customer layer 004 uses. Run on master by the demo setup with -v db=<company db>; runs again without harm.
IF DB_ID('MINEZOMOV_$(db)') IS NULL CREATE DATABASE MINEZOMOV_$(db)
GO
USE MINEZOMOV_$(db)
GO
IF OBJECT_ID('MovimentiRetail') IS NULL
CREATE TABLE MovimentiRetail (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Cd_MovR nvarchar(10) NOT NULL, Cd_MagNeg nvarchar(20) NOT NULL, Cd_MagDest nvarchar(20) NULL,
    ObjType nvarchar(20) NOT NULL, NumDoc nvarchar(50) NOT NULL, NumRiga nvarchar(20) NULL, DataDoc datetime NOT NULL,
    Id_BarCode int NOT NULL, Cd_TipoDoc nvarchar(20) NULL, Valuta nvarchar(3) NULL, Cambio decimal(19,6) NULL,
    Tick bigint NULL, NumOA int NULL, NRigaOA int NULL, FrazOA int NULL, Collo int NULL,
    Tg1 int NOT NULL DEFAULT 0, Tg2 int NOT NULL DEFAULT 0, Tg3 int NOT NULL DEFAULT 0, Tg4 int NOT NULL DEFAULT 0,
        Tg5 int NOT NULL DEFAULT 0, Tg6 int NOT NULL DEFAULT 0, Tg7 int NOT NULL DEFAULT 0, Tg8 int NOT NULL DEFAULT
        0, Tg9 int NOT NULL DEFAULT 0, Tg10 int NOT NULL DEFAULT 0, Tg11 int NOT NULL DEFAULT 0, Tg12 int NOT NULL
        DEFAULT 0, Tg13 int NOT NULL DEFAULT 0, Tg14 int NOT NULL DEFAULT 0, Tg15 int NOT NULL DEFAULT 0, Tg16 int NOT
        NULL DEFAULT 0, Tg17 int NOT NULL DEFAULT 0, Tg18 int NOT NULL DEFAULT 0, Tg19 int NOT NULL DEFAULT 0, Tg20
        int NOT NULL DEFAULT 0, Tg21 int NOT NULL DEFAULT 0, Tg22 int NOT NULL DEFAULT 0, Tg23 int NOT NULL DEFAULT 0,
        Tg24 int NOT NULL DEFAULT 0, Tg25 int NOT NULL DEFAULT 0, Tg26 int NOT NULL DEFAULT 0, Tg27 int NOT NULL
        DEFAULT 0, Tg28 int NOT NULL DEFAULT 0, Tg29 int NOT NULL DEFAULT 0, Tg30 int NOT NULL DEFAULT 0,
    ValTg1 decimal(19,6) NULL, ValTg2 decimal(19,6) NULL, ValTg3 decimal(19,6) NULL, ValTg4 decimal(19,6) NULL, ValTg5
        decimal(19,6) NULL, ValTg6 decimal(19,6) NULL, ValTg7 decimal(19,6) NULL, ValTg8 decimal(19,6) NULL, ValTg9
        decimal(19,6) NULL, ValTg10 decimal(19,6) NULL, ValTg11 decimal(19,6) NULL, ValTg12 decimal(19,6) NULL,
        ValTg13 decimal(19,6) NULL, ValTg14 decimal(19,6) NULL, ValTg15 decimal(19,6) NULL, ValTg16 decimal(19,6)
        NULL, ValTg17 decimal(19,6) NULL, ValTg18 decimal(19,6) NULL, ValTg19 decimal(19,6) NULL, ValTg20
        decimal(19,6) NULL, ValTg21 decimal(19,6) NULL, ValTg22 decimal(19,6) NULL, ValTg23 decimal(19,6) NULL,
        ValTg24 decimal(19,6) NULL, ValTg25 decimal(19,6) NULL, ValTg26 decimal(19,6) NULL, ValTg27 decimal(19,6)
        NULL, ValTg28 decimal(19,6) NULL, ValTg29 decimal(19,6) NULL, ValTg30 decimal(19,6) NULL,
    Trattato nvarchar(1) NULL)
GO
IF OBJECT_ID('RiassortimentiRetail') IS NULL
CREATE TABLE RiassortimentiRetail (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Cd_Lista int NOT NULL, DataLista datetime NULL, Cd_MagCap nvarchar(20) NOT NULL, Cd_MagNeg nvarchar(20) NOT NULL,
    Cd_Stagione nvarchar(20) NULL, Id_BarCode int NOT NULL,
    Tg1 int NOT NULL DEFAULT 0, Tg2 int NOT NULL DEFAULT 0, Tg3 int NOT NULL DEFAULT 0, Tg4 int NOT NULL DEFAULT 0,
        Tg5 int NOT NULL DEFAULT 0, Tg6 int NOT NULL DEFAULT 0, Tg7 int NOT NULL DEFAULT 0, Tg8 int NOT NULL DEFAULT
        0, Tg9 int NOT NULL DEFAULT 0, Tg10 int NOT NULL DEFAULT 0, Tg11 int NOT NULL DEFAULT 0, Tg12 int NOT NULL
        DEFAULT 0, Tg13 int NOT NULL DEFAULT 0, Tg14 int NOT NULL DEFAULT 0, Tg15 int NOT NULL DEFAULT 0, Tg16 int NOT
        NULL DEFAULT 0, Tg17 int NOT NULL DEFAULT 0, Tg18 int NOT NULL DEFAULT 0, Tg19 int NOT NULL DEFAULT 0, Tg20
        int NOT NULL DEFAULT 0, Tg21 int NOT NULL DEFAULT 0, Tg22 int NOT NULL DEFAULT 0, Tg23 int NOT NULL DEFAULT 0,
        Tg24 int NOT NULL DEFAULT 0, Tg25 int NOT NULL DEFAULT 0, Tg26 int NOT NULL DEFAULT 0, Tg27 int NOT NULL
        DEFAULT 0, Tg28 int NOT NULL DEFAULT 0, Tg29 int NOT NULL DEFAULT 0, Tg30 int NOT NULL DEFAULT 0,
    DataWrite datetime NULL, Trattato nvarchar(1) NULL)
GO
-- Pieces of the restocking lists 4S has not taken in yet, by item, store they restock (Cd_MagNeg) and size.
CREATE VIEW VS_RiassortimentiRetail AS
SELECT r.Id_BarCode AS ItemCode, r.Cd_MagNeg AS Magazzino, n.number AS Indtag, CASE n.number WHEN 1 THEN Tg1 WHEN 2
    THEN Tg2 WHEN 3 THEN Tg3 WHEN 4 THEN Tg4 WHEN 5 THEN Tg5 WHEN 6 THEN Tg6 WHEN 7 THEN Tg7 WHEN 8 THEN Tg8 WHEN 9
    THEN Tg9 WHEN 10 THEN Tg10 WHEN 11 THEN Tg11 WHEN 12 THEN Tg12 WHEN 13 THEN Tg13 WHEN 14 THEN Tg14 WHEN 15 THEN
    Tg15 WHEN 16 THEN Tg16 WHEN 17 THEN Tg17 WHEN 18 THEN Tg18 WHEN 19 THEN Tg19 WHEN 20 THEN Tg20 WHEN 21 THEN Tg21
    WHEN 22 THEN Tg22 WHEN 23 THEN Tg23 WHEN 24 THEN Tg24 WHEN 25 THEN Tg25 WHEN 26 THEN Tg26 WHEN 27 THEN Tg27 WHEN
    28 THEN Tg28 WHEN 29 THEN Tg29 WHEN 30 THEN Tg30 END AS qta
FROM RiassortimentiRetail r CROSS JOIN master..spt_values n
WHERE n.type = 'P' AND n.number BETWEEN 1 AND 30 AND ISNULL(r.Trattato, '') = ''
GO
IF OBJECT_ID('RfClienti') IS NULL
CREATE TABLE RfClienti (
    Cd_Ana nvarchar(20) NOT NULL PRIMARY KEY, RagSoc nvarchar(100) NULL, Ragsoc2 nvarchar(100) NULL,
    Indirizzo nvarchar(254) NULL, Indirizzo2 nvarchar(254) NULL, Cd_Cap nvarchar(20) NULL, Localita nvarchar(100)
        NULL,
    Cd_Prov nvarchar(10) NULL, Cd_nazione nvarchar(3) NULL, CodIso nvarchar(3) NULL, Estero nvarchar(1) NULL,
    Cee nvarchar(1) NULL, Piva nvarchar(32) NULL, CFisc nvarchar(32) NULL, Telefono nvarchar(50) NULL,
    fax nvarchar(50) NULL, Email nvarchar(100) NULL, Cd_Iva nvarchar(10) NULL, Cd_Pag nvarchar(20) NULL,
    Cd_Valuta nvarchar(3) NULL, Cd_Lingua nvarchar(10) NULL, Cd_AbiCab nvarchar(20) NULL, Sconto1 nvarchar(20) NULL,
    Sconto2 nvarchar(20) NULL, Sconto3 nvarchar(20) NULL, DataWrite datetime NULL, Trattato nvarchar(1) NULL)
GO
IF OBJECT_ID('RfClientiDest') IS NULL
CREATE TABLE RfClientiDest (
    Cd_Ana nvarchar(20) NOT NULL, Cd_AnaDest nvarchar(50) NOT NULL, RagSoc nvarchar(100) NULL,
    Ragsoc2 nvarchar(100) NULL, Indirizzo nvarchar(254) NULL, Indirizzo2 nvarchar(254) NULL, Cd_Cap nvarchar(20) NULL,
    Localita nvarchar(100) NULL, Cd_Prov nvarchar(10) NULL, Cd_nazione nvarchar(3) NULL, CodIso nvarchar(3) NULL,
    Estero nvarchar(1) NULL, Cee nvarchar(1) NULL, Piva nvarchar(32) NULL, CFisc nvarchar(32) NULL,
    Telefono nvarchar(50) NULL, Email nvarchar(100) NULL, Cd_Iva nvarchar(10) NULL, Cd_Pag nvarchar(20) NULL,
    Cd_Valuta nvarchar(3) NULL, Cd_Lingua nvarchar(10) NULL, Cd_AbiCab nvarchar(20) NULL, Sconto1 nvarchar(20) NULL,
    Sconto2 nvarchar(20) NULL, Sconto3 nvarchar(20) NULL, DataWrite datetime NULL, Trattato nvarchar(1) NULL,
    PRIMARY KEY (Cd_Ana, Cd_AnaDest))
GO
IF OBJECT_ID('RfOrdini') IS NULL
CREATE TABLE RfOrdini (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    NOrdine int NOT NULL, NumRiga int NOT NULL, DataOrd datetime NULL, Cd_Ana nvarchar(20) NULL,
    Cd_AnaSped nvarchar(50) NULL, Cd_MagCap nvarchar(20) NULL, Cd_MagNeg nvarchar(20) NULL, Id_BarCode int NOT NULL,
    Cd_Stagione nvarchar(20) NULL, cd_stagioV nvarchar(20) NULL, cd_iva nvarchar(10) NULL, cd_porto nvarchar(20) NULL,
    cd_Valuta nvarchar(3) NULL, Cambio decimal(19,6) NULL, Dcons1 datetime NULL, Dcons2 datetime NULL,
    Note nvarchar(254) NULL,
    Tg1 int NOT NULL DEFAULT 0, Tg2 int NOT NULL DEFAULT 0, Tg3 int NOT NULL DEFAULT 0, Tg4 int NOT NULL DEFAULT 0,
        Tg5 int NOT NULL DEFAULT 0, Tg6 int NOT NULL DEFAULT 0, Tg7 int NOT NULL DEFAULT 0, Tg8 int NOT NULL DEFAULT
        0, Tg9 int NOT NULL DEFAULT 0, Tg10 int NOT NULL DEFAULT 0, Tg11 int NOT NULL DEFAULT 0, Tg12 int NOT NULL
        DEFAULT 0, Tg13 int NOT NULL DEFAULT 0, Tg14 int NOT NULL DEFAULT 0, Tg15 int NOT NULL DEFAULT 0, Tg16 int NOT
        NULL DEFAULT 0, Tg17 int NOT NULL DEFAULT 0, Tg18 int NOT NULL DEFAULT 0, Tg19 int NOT NULL DEFAULT 0, Tg20
        int NOT NULL DEFAULT 0, Tg21 int NOT NULL DEFAULT 0, Tg22 int NOT NULL DEFAULT 0, Tg23 int NOT NULL DEFAULT 0,
        Tg24 int NOT NULL DEFAULT 0, Tg25 int NOT NULL DEFAULT 0, Tg26 int NOT NULL DEFAULT 0, Tg27 int NOT NULL
        DEFAULT 0, Tg28 int NOT NULL DEFAULT 0, Tg29 int NOT NULL DEFAULT 0, Tg30 int NOT NULL DEFAULT 0,
    prz1 decimal(19,6) NULL, prz2 decimal(19,6) NULL, prz3 decimal(19,6) NULL, prz4 decimal(19,6) NULL, prz5
        decimal(19,6) NULL, prz6 decimal(19,6) NULL, prz7 decimal(19,6) NULL, prz8 decimal(19,6) NULL, prz9
        decimal(19,6) NULL, prz10 decimal(19,6) NULL, prz11 decimal(19,6) NULL, prz12 decimal(19,6) NULL, prz13
        decimal(19,6) NULL, prz14 decimal(19,6) NULL, prz15 decimal(19,6) NULL, prz16 decimal(19,6) NULL, prz17
        decimal(19,6) NULL, prz18 decimal(19,6) NULL, prz19 decimal(19,6) NULL, prz20 decimal(19,6) NULL, prz21
        decimal(19,6) NULL, prz22 decimal(19,6) NULL, prz23 decimal(19,6) NULL, prz24 decimal(19,6) NULL, prz25
        decimal(19,6) NULL, prz26 decimal(19,6) NULL, prz27 decimal(19,6) NULL, prz28 decimal(19,6) NULL, prz29
        decimal(19,6) NULL, prz30 decimal(19,6) NULL,
    DataWrite datetime NULL, Trattato nvarchar(1) NULL)
GO
