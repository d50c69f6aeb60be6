-- 4S stand-in (not the product): the stock database of the external 4S stock system (connection MINEZO<company db>).
-- MagCap holds the pieces in stock per item (Id_BarCode, the item's numeric code), warehouse and size (Tg1..Tg30, the
-- position of the size in the item's size grid); MagCapMov holds the stock movements, one row per warehouse moved
-- (segno '+' in, '-' out). sp4s_MovMagCF_Retail posts one store movement of MovimentiRetail (its type Cd_MovR in
-- TipiMovRetail gives the direction; a type with a counter-movement moves the pieces from the store Cd_MagNeg to
-- Cd_MagDest) and answers 0, or the negative code of its refusal (-104 when a warehouse would go below zero);
-- sp4s_LogRetailFaschionDetail logs the outcome in Log_RetailFashion. OrdAfo holds the supplier orders; VS_OrdAfoB1
-- shows what is still to receive of them (per size through fn4s_DaRicevere: ordered less what the movements carrying
-- the order row took in). The views are what the customer layer 004 reads. Only the objects and columns 004 uses.
-- Run on master by the demo setup with -v db=<company db>, after the movements database; runs again without harm.
IF DB_ID('MINEZO_$(db)') IS NULL CREATE DATABASE MINEZO_$(db)
GO
USE MINEZO_$(db)
GO
IF OBJECT_ID('MagCap') IS NULL
CREATE TABLE MagCap (
    Id_BarCode int NOT NULL, Cd_MagCap nvarchar(20) NOT NULL,
    Tg1 int NOT NULL DEFAULT 0, Tg2 int NOT NULL DEFAULT 0, Tg3 int NOT NULL DEFAULT 0, Tg4 int NOT NULL DEFAULT 0,
        Tg5 int NOT NULL DEFAULT 0, Tg6 int NOT NULL DEFAULT 0, Tg7 int NOT NULL DEFAULT 0, Tg8 int NOT NULL DEFAULT
        0, Tg9 int NOT NULL DEFAULT 0, Tg10 int NOT NULL DEFAULT 0, Tg11 int NOT NULL DEFAULT 0, Tg12 int NOT NULL
        DEFAULT 0, Tg13 int NOT NULL DEFAULT 0, Tg14 int NOT NULL DEFAULT 0, Tg15 int NOT NULL DEFAULT 0, Tg16 int NOT
        NULL DEFAULT 0, Tg17 int NOT NULL DEFAULT 0, Tg18 int NOT NULL DEFAULT 0, Tg19 int NOT NULL DEFAULT 0, Tg20
        int NOT NULL DEFAULT 0, Tg21 int NOT NULL DEFAULT 0, Tg22 int NOT NULL DEFAULT 0, Tg23 int NOT NULL DEFAULT 0,
        Tg24 int NOT NULL DEFAULT 0, Tg25 int NOT NULL DEFAULT 0, Tg26 int NOT NULL DEFAULT 0, Tg27 int NOT NULL
        DEFAULT 0, Tg28 int NOT NULL DEFAULT 0, Tg29 int NOT NULL DEFAULT 0, Tg30 int NOT NULL DEFAULT 0,
    TotaleCapi int NOT NULL DEFAULT 0,
    PRIMARY KEY (Id_BarCode, Cd_MagCap))
GO
IF OBJECT_ID('MagCapMov') IS NULL
CREATE TABLE MagCapMov (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Cd_MagCap nvarchar(20) NOT NULL, Cd_MagNeg nvarchar(20) NULL, Id_BarCode int NOT NULL, segno nvarchar(1) NOT NULL,
    Cd_TipDoc nvarchar(20) NULL, DesCau nvarchar(100) NULL, NumDoc nvarchar(50) NULL, RifRiga nvarchar(20) NULL,
    DataDoc datetime NULL, DataMov datetime NULL, NumOA int NULL, NRigaOA int NULL, FrazOA int NULL, Collo int NULL,
    abTrasfNeg int NOT NULL DEFAULT 0, NoteRetail nvarchar(100) NULL,
    Tg1 int NOT NULL DEFAULT 0, Tg2 int NOT NULL DEFAULT 0, Tg3 int NOT NULL DEFAULT 0, Tg4 int NOT NULL DEFAULT 0,
        Tg5 int NOT NULL DEFAULT 0, Tg6 int NOT NULL DEFAULT 0, Tg7 int NOT NULL DEFAULT 0, Tg8 int NOT NULL DEFAULT
        0, Tg9 int NOT NULL DEFAULT 0, Tg10 int NOT NULL DEFAULT 0, Tg11 int NOT NULL DEFAULT 0, Tg12 int NOT NULL
        DEFAULT 0, Tg13 int NOT NULL DEFAULT 0, Tg14 int NOT NULL DEFAULT 0, Tg15 int NOT NULL DEFAULT 0, Tg16 int NOT
        NULL DEFAULT 0, Tg17 int NOT NULL DEFAULT 0, Tg18 int NOT NULL DEFAULT 0, Tg19 int NOT NULL DEFAULT 0, Tg20
        int NOT NULL DEFAULT 0, Tg21 int NOT NULL DEFAULT 0, Tg22 int NOT NULL DEFAULT 0, Tg23 int NOT NULL DEFAULT 0,
        Tg24 int NOT NULL DEFAULT 0, Tg25 int NOT NULL DEFAULT 0, Tg26 int NOT NULL DEFAULT 0, Tg27 int NOT NULL
        DEFAULT 0, Tg28 int NOT NULL DEFAULT 0, Tg29 int NOT NULL DEFAULT 0, Tg30 int NOT NULL DEFAULT 0,
    TotaleCapi int NOT NULL DEFAULT 0)
GO
-- Types of the store movements: the direction for the store (Segno) and whether the pieces go on to a destination
-- warehouse (ConDestinazione: the destination gets the opposite direction).
IF OBJECT_ID('TipiMovRetail') IS NULL
CREATE TABLE TipiMovRetail (
    Cd_MovR nvarchar(10) NOT NULL PRIMARY KEY, DesCau nvarchar(100) NOT NULL, Segno nvarchar(1) NOT NULL,
    ConDestinazione int NOT NULL DEFAULT 0)
GO
IF NOT EXISTS (SELECT 1 FROM TipiMovRetail WHERE Cd_MovR = 'VE')
    INSERT INTO TipiMovRetail (Cd_MovR, DesCau, Segno, ConDestinazione) VALUES
        ('VE', 'Vendita', '-', 0), ('RN', 'Reso da cliente', '+', 0),
        ('CV', 'Uscita in conto visione', '-', 1), ('RCV', 'Rientro da conto visione', '-', 1),
        ('TF', 'Trasferimento', '-', 1), ('SV', 'Spedizione al negozio', '-', 1),
        ('CI', 'Consumo interno', '-', 0), ('EI', 'Entrata interna', '+', 0),
        ('EN', 'Entrata merce', '+', 0), ('OC', 'Ordine cliente', '-', 0),
        ('RP', 'Rettifica positiva', '+', 0), ('RM', 'Rettifica negativa', '-', 0)
GO
IF OBJECT_ID('OrdAfo') IS NULL
CREATE TABLE OrdAfo (
    NumOrd int NOT NULL, NRiga smallint NOT NULL, Frazio smallint NOT NULL DEFAULT 0, DataOrd datetime NOT NULL,
    Cd_ana nvarchar(20) NOT NULL, RagSoc nvarchar(100) NULL, Cd_MagCap nvarchar(20) NOT NULL, Id_Barcode int NOT NULL,
    Tg1 int NOT NULL DEFAULT 0, Tg2 int NOT NULL DEFAULT 0, Tg3 int NOT NULL DEFAULT 0, Tg4 int NOT NULL DEFAULT 0,
        Tg5 int NOT NULL DEFAULT 0, Tg6 int NOT NULL DEFAULT 0, Tg7 int NOT NULL DEFAULT 0, Tg8 int NOT NULL DEFAULT
        0, Tg9 int NOT NULL DEFAULT 0, Tg10 int NOT NULL DEFAULT 0, Tg11 int NOT NULL DEFAULT 0, Tg12 int NOT NULL
        DEFAULT 0, Tg13 int NOT NULL DEFAULT 0, Tg14 int NOT NULL DEFAULT 0, Tg15 int NOT NULL DEFAULT 0, Tg16 int NOT
        NULL DEFAULT 0, Tg17 int NOT NULL DEFAULT 0, Tg18 int NOT NULL DEFAULT 0, Tg19 int NOT NULL DEFAULT 0, Tg20
        int NOT NULL DEFAULT 0, Tg21 int NOT NULL DEFAULT 0, Tg22 int NOT NULL DEFAULT 0, Tg23 int NOT NULL DEFAULT 0,
        Tg24 int NOT NULL DEFAULT 0, Tg25 int NOT NULL DEFAULT 0, Tg26 int NOT NULL DEFAULT 0, Tg27 int NOT NULL
        DEFAULT 0, Tg28 int NOT NULL DEFAULT 0, Tg29 int NOT NULL DEFAULT 0, Tg30 int NOT NULL DEFAULT 0,
    TotaleCapi int NOT NULL DEFAULT 0,
    PRIMARY KEY (NumOrd, NRiga, Frazio))
GO
IF OBJECT_ID('Log_RetailFashion') IS NULL
CREATE TABLE Log_RetailFashion (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    cd_TipDoc nvarchar(20) NULL, NumDoc nvarchar(50) NULL, RifRiga nvarchar(20) NULL, DataDoc datetime NULL,
    ReturnValue nvarchar(20) NULL, ErrorMessage nvarchar(254) NULL, Note nvarchar(254) NULL, Id_BarCode int NULL,
    Tg1 int NULL, Tg2 int NULL, Tg3 int NULL, Tg4 int NULL, Tg5 int NULL, Tg6 int NULL, Tg7 int NULL, Tg8 int NULL,
        Tg9 int NULL, Tg10 int NULL, Tg11 int NULL, Tg12 int NULL, Tg13 int NULL, Tg14 int NULL, Tg15 int NULL, Tg16
        int NULL, Tg17 int NULL, Tg18 int NULL, Tg19 int NULL, Tg20 int NULL, Tg21 int NULL, Tg22 int NULL, Tg23 int
        NULL, Tg24 int NULL, Tg25 int NULL, Tg26 int NULL, Tg27 int NULL, Tg28 int NULL, Tg29 int NULL, Tg30 int NULL,
    Cd_MagNeg nvarchar(20) NULL, Cd_MagDest nvarchar(20) NULL, DataLog datetime NOT NULL DEFAULT (GETDATE()))
GO
-- Stock by item and warehouse.
CREATE VIEW VS_MagCapB1 AS
SELECT Id_BarCode, Cd_MagCap, Tg1, Tg2, Tg3, Tg4, Tg5, Tg6, Tg7, Tg8, Tg9, Tg10, Tg11, Tg12, Tg13, Tg14, Tg15, Tg16,
    Tg17, Tg18, Tg19, Tg20, Tg21, Tg22, Tg23, Tg24, Tg25, Tg26, Tg27, Tg28, Tg29, Tg30, TotaleCapi
FROM MagCap
GO
-- Stock movements by warehouse.
CREATE VIEW VS_MagCapMovB1 AS
SELECT ID, Id_BarCode, Cd_MagCap, Cd_MagNeg, Cd_TipDoc, DesCau, NumDoc, DataDoc, segno, Tg1, Tg2, Tg3, Tg4, Tg5, Tg6,
    Tg7, Tg8, Tg9, Tg10, Tg11, Tg12, Tg13, Tg14, Tg15, Tg16, Tg17, Tg18, Tg19, Tg20, Tg21, Tg22, Tg23, Tg24, Tg25,
    Tg26, Tg27, Tg28, Tg29, Tg30, TotaleCapi
FROM MagCapMov
GO
-- Stock movements with their package (Collo), the warehouse they come from (NoteRetail) and whether they are a
-- transfer to a store (abTrasfNeg = 1).
CREATE VIEW VS_MagCapMovB1Collo AS
SELECT ID, Id_Barcode, Cd_MagCap, Cd_TipDoc, NumDoc, DataDoc, Collo, NoteRetail, segno, abTrasfNeg, Tg1, Tg2, Tg3,
    Tg4, Tg5, Tg6, Tg7, Tg8, Tg9, Tg10, Tg11, Tg12, Tg13, Tg14, Tg15, Tg16, Tg17, Tg18, Tg19, Tg20, Tg21, Tg22, Tg23,
    Tg24, Tg25, Tg26, Tg27, Tg28, Tg29, Tg30, TotaleCapi
FROM MagCapMov
GO
-- Pieces of a size still to receive: ordered less received, not below 0.
CREATE FUNCTION fn4s_DaRicevere (@Ordinati int, @Ricevuti int)
RETURNS int
AS
BEGIN
    RETURN CASE WHEN @Ordinati > ISNULL(@Ricevuti, 0) THEN @Ordinati - ISNULL(@Ricevuti, 0) ELSE 0 END
END
GO
-- Supplier orders by delivery warehouse, with what is still to receive: per size (Tg1..Tg30) the pieces ordered less
-- those the 4S movements of the order row have received (MagCapMov rows into the order's warehouse, segno '+', with
-- the row's NumOA/NRigaOA/FrazOA, as sp4s_MovMagCF_Retail writes the check of the order), not below 0; TotaleCapi is
-- their sum. A row with nothing left to receive is not listed.
CREATE VIEW VS_OrdAfoB1 AS
SELECT NumOrd, NRiga, Frazio, DataOrd, Cd_ana, RagSoc, Cd_MagCap, Id_Barcode, Tg1, Tg2, Tg3, Tg4, Tg5, Tg6, Tg7, Tg8,
    Tg9, Tg10, Tg11, Tg12, Tg13, Tg14, Tg15, Tg16, Tg17, Tg18, Tg19, Tg20, Tg21, Tg22, Tg23, Tg24, Tg25, Tg26, Tg27,
    Tg28, Tg29, Tg30,
    Tg1 + Tg2 + Tg3 + Tg4 + Tg5 + Tg6 + Tg7 + Tg8 + Tg9 + Tg10 + Tg11 + Tg12 + Tg13 + Tg14 + Tg15 + Tg16 + Tg17 + Tg18
    + Tg19 + Tg20 + Tg21 + Tg22 + Tg23 + Tg24 + Tg25 + Tg26 + Tg27 + Tg28 + Tg29 + Tg30 AS TotaleCapi
FROM (SELECT o.NumOrd, o.NRiga, o.Frazio, o.DataOrd, o.Cd_ana, o.RagSoc, o.Cd_MagCap, o.Id_Barcode,
        dbo.fn4s_DaRicevere(o.Tg1, r.Tg1) AS Tg1, dbo.fn4s_DaRicevere(o.Tg2, r.Tg2) AS Tg2, dbo.fn4s_DaRicevere(o.Tg3,
        r.Tg3) AS Tg3, dbo.fn4s_DaRicevere(o.Tg4, r.Tg4) AS Tg4, dbo.fn4s_DaRicevere(o.Tg5, r.Tg5) AS Tg5,
        dbo.fn4s_DaRicevere(o.Tg6, r.Tg6) AS Tg6, dbo.fn4s_DaRicevere(o.Tg7, r.Tg7) AS Tg7, dbo.fn4s_DaRicevere(o.Tg8,
        r.Tg8) AS Tg8, dbo.fn4s_DaRicevere(o.Tg9, r.Tg9) AS Tg9, dbo.fn4s_DaRicevere(o.Tg10, r.Tg10) AS Tg10,
        dbo.fn4s_DaRicevere(o.Tg11, r.Tg11) AS Tg11, dbo.fn4s_DaRicevere(o.Tg12, r.Tg12) AS Tg12,
        dbo.fn4s_DaRicevere(o.Tg13, r.Tg13) AS Tg13, dbo.fn4s_DaRicevere(o.Tg14, r.Tg14) AS Tg14,
        dbo.fn4s_DaRicevere(o.Tg15, r.Tg15) AS Tg15, dbo.fn4s_DaRicevere(o.Tg16, r.Tg16) AS Tg16,
        dbo.fn4s_DaRicevere(o.Tg17, r.Tg17) AS Tg17, dbo.fn4s_DaRicevere(o.Tg18, r.Tg18) AS Tg18,
        dbo.fn4s_DaRicevere(o.Tg19, r.Tg19) AS Tg19, dbo.fn4s_DaRicevere(o.Tg20, r.Tg20) AS Tg20,
        dbo.fn4s_DaRicevere(o.Tg21, r.Tg21) AS Tg21, dbo.fn4s_DaRicevere(o.Tg22, r.Tg22) AS Tg22,
        dbo.fn4s_DaRicevere(o.Tg23, r.Tg23) AS Tg23, dbo.fn4s_DaRicevere(o.Tg24, r.Tg24) AS Tg24,
        dbo.fn4s_DaRicevere(o.Tg25, r.Tg25) AS Tg25, dbo.fn4s_DaRicevere(o.Tg26, r.Tg26) AS Tg26,
        dbo.fn4s_DaRicevere(o.Tg27, r.Tg27) AS Tg27, dbo.fn4s_DaRicevere(o.Tg28, r.Tg28) AS Tg28,
        dbo.fn4s_DaRicevere(o.Tg29, r.Tg29) AS Tg29, dbo.fn4s_DaRicevere(o.Tg30, r.Tg30) AS Tg30
    FROM OrdAfo o LEFT JOIN (SELECT NumOA, NRigaOA, ISNULL(FrazOA, 0) AS FrazOA, Cd_MagCap, Id_BarCode,
            SUM(Tg1) AS Tg1, SUM(Tg2) AS Tg2, SUM(Tg3) AS Tg3, SUM(Tg4) AS Tg4, SUM(Tg5) AS Tg5, SUM(Tg6) AS Tg6,
            SUM(Tg7) AS Tg7, SUM(Tg8) AS Tg8, SUM(Tg9) AS Tg9, SUM(Tg10) AS Tg10, SUM(Tg11) AS Tg11, SUM(Tg12) AS
            Tg12, SUM(Tg13) AS Tg13, SUM(Tg14) AS Tg14, SUM(Tg15) AS Tg15, SUM(Tg16) AS Tg16, SUM(Tg17) AS Tg17,
            SUM(Tg18) AS Tg18, SUM(Tg19) AS Tg19, SUM(Tg20) AS Tg20, SUM(Tg21) AS Tg21, SUM(Tg22) AS Tg22, SUM(Tg23)
            AS Tg23, SUM(Tg24) AS Tg24, SUM(Tg25) AS Tg25, SUM(Tg26) AS Tg26, SUM(Tg27) AS Tg27, SUM(Tg28) AS Tg28,
            SUM(Tg29) AS Tg29, SUM(Tg30) AS Tg30
        FROM MagCapMov WHERE segno = '+' AND NumOA IS NOT NULL
        GROUP BY NumOA, NRigaOA, ISNULL(FrazOA, 0), Cd_MagCap, Id_BarCode) r
        ON r.NumOA = o.NumOrd AND r.NRigaOA = o.NRiga AND r.FrazOA = o.Frazio AND r.Cd_MagCap = o.Cd_MagCap
        AND r.Id_BarCode = o.Id_Barcode) a
WHERE Tg1 + Tg2 + Tg3 + Tg4 + Tg5 + Tg6 + Tg7 + Tg8 + Tg9 + Tg10 + Tg11 + Tg12 + Tg13 + Tg14 + Tg15 + Tg16 + Tg17 +
    Tg18 + Tg19 + Tg20 + Tg21 + Tg22 + Tg23 + Tg24 + Tg25 + Tg26 + Tg27 + Tg28 + Tg29 + Tg30 > 0
GO
-- Pieces the stores have ordered for their customers and 4S has not taken in yet, by item, store and size.
CREATE VIEW VS_RetailInOrdine AS
SELECT o.Id_BarCode AS ItemCode, o.Cd_MagNeg AS cd_negozio, n.number AS IndTag, CASE n.number WHEN 1 THEN Tg1 WHEN 2
    THEN Tg2 WHEN 3 THEN Tg3 WHEN 4 THEN Tg4 WHEN 5 THEN Tg5 WHEN 6 THEN Tg6 WHEN 7 THEN Tg7 WHEN 8 THEN Tg8 WHEN 9
    THEN Tg9 WHEN 10 THEN Tg10 WHEN 11 THEN Tg11 WHEN 12 THEN Tg12 WHEN 13 THEN Tg13 WHEN 14 THEN Tg14 WHEN 15 THEN
    Tg15 WHEN 16 THEN Tg16 WHEN 17 THEN Tg17 WHEN 18 THEN Tg18 WHEN 19 THEN Tg19 WHEN 20 THEN Tg20 WHEN 21 THEN Tg21
    WHEN 22 THEN Tg22 WHEN 23 THEN Tg23 WHEN 24 THEN Tg24 WHEN 25 THEN Tg25 WHEN 26 THEN Tg26 WHEN 27 THEN Tg27 WHEN
    28 THEN Tg28 WHEN 29 THEN Tg29 WHEN 30 THEN Tg30 END AS Qta
FROM MINEZOMOV_$(db)..RfOrdini o CROSS JOIN master..spt_values n
WHERE n.type = 'P' AND n.number BETWEEN 1 AND 30 AND ISNULL(o.Trattato, 'N') = 'N'
GO
-- Pieces assigned to the stores by the restocking lists 4S has not taken in yet, by item, store and size.
CREATE VIEW VS_RetailAssegnato AS
SELECT r.Id_BarCode AS ItemCode, r.Cd_MagNeg AS cd_negozio, n.number AS IndTag, CASE n.number WHEN 1 THEN Tg1 WHEN 2
    THEN Tg2 WHEN 3 THEN Tg3 WHEN 4 THEN Tg4 WHEN 5 THEN Tg5 WHEN 6 THEN Tg6 WHEN 7 THEN Tg7 WHEN 8 THEN Tg8 WHEN 9
    THEN Tg9 WHEN 10 THEN Tg10 WHEN 11 THEN Tg11 WHEN 12 THEN Tg12 WHEN 13 THEN Tg13 WHEN 14 THEN Tg14 WHEN 15 THEN
    Tg15 WHEN 16 THEN Tg16 WHEN 17 THEN Tg17 WHEN 18 THEN Tg18 WHEN 19 THEN Tg19 WHEN 20 THEN Tg20 WHEN 21 THEN Tg21
    WHEN 22 THEN Tg22 WHEN 23 THEN Tg23 WHEN 24 THEN Tg24 WHEN 25 THEN Tg25 WHEN 26 THEN Tg26 WHEN 27 THEN Tg27 WHEN
    28 THEN Tg28 WHEN 29 THEN Tg29 WHEN 30 THEN Tg30 END AS Qta
FROM MINEZOMOV_$(db)..RiassortimentiRetail r CROSS JOIN master..spt_values n
WHERE n.type = 'P' AND n.number BETWEEN 1 AND 30 AND ISNULL(r.Trattato, '') = ''
GO
-- Posts one store movement: checks it, moves the stock of the store (and of the destination for a type with a
-- counter-movement) and writes the movement rows. Answers 0, or the negative code of the refusal.
CREATE PROCEDURE sp4s_MovMagCF_Retail
    @Simula int, @Forza int, @Cd_MovR nvarchar(10), @Cd_MagNeg nvarchar(20), @Cd_MagDest nvarchar(20), @Id_BarCode
        int,
    @Tg1 int, @Tg2 int, @Tg3 int, @Tg4 int, @Tg5 int, @Tg6 int, @Tg7 int, @Tg8 int, @Tg9 int, @Tg10 int, @Tg11 int,
        @Tg12 int, @Tg13 int, @Tg14 int, @Tg15 int, @Tg16 int, @Tg17 int, @Tg18 int, @Tg19 int, @Tg20 int, @Tg21 int,
        @Tg22 int, @Tg23 int, @Tg24 int, @Tg25 int, @Tg26 int, @Tg27 int, @Tg28 int, @Tg29 int, @Tg30 int,
    @Cd_Valuta nvarchar(3), @Cambio decimal(19,6),
    @ValTg1 decimal(19,6), @ValTg2 decimal(19,6), @ValTg3 decimal(19,6), @ValTg4 decimal(19,6), @ValTg5 decimal(19,6),
        @ValTg6 decimal(19,6), @ValTg7 decimal(19,6), @ValTg8 decimal(19,6), @ValTg9 decimal(19,6), @ValTg10
        decimal(19,6), @ValTg11 decimal(19,6), @ValTg12 decimal(19,6), @ValTg13 decimal(19,6), @ValTg14 decimal(19,6),
        @ValTg15 decimal(19,6), @ValTg16 decimal(19,6), @ValTg17 decimal(19,6), @ValTg18 decimal(19,6), @ValTg19
        decimal(19,6), @ValTg20 decimal(19,6), @ValTg21 decimal(19,6), @ValTg22 decimal(19,6), @ValTg23 decimal(19,6),
        @ValTg24 decimal(19,6), @ValTg25 decimal(19,6), @ValTg26 decimal(19,6), @ValTg27 decimal(19,6), @ValTg28
        decimal(19,6), @ValTg29 decimal(19,6), @ValTg30 decimal(19,6),
    @Nota nvarchar(100), @Cd_TipDoc nvarchar(20), @NumDoc nvarchar(50), @RifRiga nvarchar(20), @DataDoc datetime,
    @DataMov datetime, @NumOA int, @NRigaOA int, @FrazOA int, @Collo int
AS
BEGIN
    DECLARE @Segno nvarchar(1), @ConDest int, @DesCau nvarchar(100), @Verso int, @Pezzi int
    SELECT @Segno = Segno, @ConDest = ConDestinazione, @DesCau = DesCau FROM TipiMovRetail WHERE Cd_MovR = @Cd_MovR
    IF @Segno IS NULL RETURN -1
    IF ISNULL(@Cd_MagNeg, '') = '' RETURN -2
    IF @ConDest = 1 AND ISNULL(@Cd_MagDest, '') = '' RETURN -3
    IF ISNULL(@Id_BarCode, 0) <= 0 RETURN -5
    IF ISNULL(@Cd_Valuta, '') = '' OR @Cambio IS NULL RETURN -7
    IF ISNULL(@Cd_TipDoc, '') = '' OR ISNULL(@NumDoc, '') = '' RETURN -10
    IF @DataDoc IS NULL RETURN -11
    IF @DataMov IS NULL RETURN -12
    IF ISNULL(@Tg1, 0) < 0 OR ISNULL(@Tg2, 0) < 0 OR ISNULL(@Tg3, 0) < 0 OR ISNULL(@Tg4, 0) < 0 OR ISNULL(@Tg5, 0) < 0
        OR ISNULL(@Tg6, 0) < 0 OR ISNULL(@Tg7, 0) < 0 OR ISNULL(@Tg8, 0) < 0 OR ISNULL(@Tg9, 0) < 0 OR ISNULL(@Tg10,
        0) < 0 OR ISNULL(@Tg11, 0) < 0 OR ISNULL(@Tg12, 0) < 0 OR ISNULL(@Tg13, 0) < 0 OR ISNULL(@Tg14, 0) < 0 OR
        ISNULL(@Tg15, 0) < 0 OR ISNULL(@Tg16, 0) < 0 OR ISNULL(@Tg17, 0) < 0 OR ISNULL(@Tg18, 0) < 0 OR ISNULL(@Tg19,
        0) < 0 OR ISNULL(@Tg20, 0) < 0 OR ISNULL(@Tg21, 0) < 0 OR ISNULL(@Tg22, 0) < 0 OR ISNULL(@Tg23, 0) < 0 OR
        ISNULL(@Tg24, 0) < 0 OR ISNULL(@Tg25, 0) < 0 OR ISNULL(@Tg26, 0) < 0 OR ISNULL(@Tg27, 0) < 0 OR ISNULL(@Tg28,
        0) < 0 OR ISNULL(@Tg29, 0) < 0 OR ISNULL(@Tg30, 0) < 0 RETURN -6
    SET @Pezzi = ISNULL(@Tg1, 0) + ISNULL(@Tg2, 0) + ISNULL(@Tg3, 0) + ISNULL(@Tg4, 0) + ISNULL(@Tg5, 0) +
        ISNULL(@Tg6, 0) + ISNULL(@Tg7, 0) + ISNULL(@Tg8, 0) + ISNULL(@Tg9, 0) + ISNULL(@Tg10, 0) + ISNULL(@Tg11, 0) +
        ISNULL(@Tg12, 0) + ISNULL(@Tg13, 0) + ISNULL(@Tg14, 0) + ISNULL(@Tg15, 0) + ISNULL(@Tg16, 0) + ISNULL(@Tg17,
        0) + ISNULL(@Tg18, 0) + ISNULL(@Tg19, 0) + ISNULL(@Tg20, 0) + ISNULL(@Tg21, 0) + ISNULL(@Tg22, 0) +
        ISNULL(@Tg23, 0) + ISNULL(@Tg24, 0) + ISNULL(@Tg25, 0) + ISNULL(@Tg26, 0) + ISNULL(@Tg27, 0) + ISNULL(@Tg28,
        0) + ISNULL(@Tg29, 0) + ISNULL(@Tg30, 0)
    SET @Verso = 1
    IF @Segno = '-' SET @Verso = -1
    IF NOT EXISTS (SELECT 1 FROM MagCap WHERE Id_BarCode = @Id_BarCode AND Cd_MagCap = @Cd_MagNeg)
        INSERT INTO MagCap (Id_BarCode, Cd_MagCap) VALUES (@Id_BarCode, @Cd_MagNeg)
    IF @Verso = -1 AND EXISTS (SELECT 1 FROM MagCap WHERE Id_BarCode = @Id_BarCode AND Cd_MagCap = @Cd_MagNeg
            AND (Tg1 < ISNULL(@Tg1, 0) OR Tg2 < ISNULL(@Tg2, 0) OR Tg3 < ISNULL(@Tg3, 0) OR Tg4 < ISNULL(@Tg4, 0) OR
                Tg5 < ISNULL(@Tg5, 0) OR Tg6 < ISNULL(@Tg6, 0) OR Tg7 < ISNULL(@Tg7, 0) OR Tg8 < ISNULL(@Tg8, 0) OR
                Tg9 < ISNULL(@Tg9, 0) OR Tg10 < ISNULL(@Tg10, 0) OR Tg11 < ISNULL(@Tg11, 0) OR Tg12 < ISNULL(@Tg12, 0)
                OR Tg13 < ISNULL(@Tg13, 0) OR Tg14 < ISNULL(@Tg14, 0) OR Tg15 < ISNULL(@Tg15, 0) OR Tg16 <
                ISNULL(@Tg16, 0) OR Tg17 < ISNULL(@Tg17, 0) OR Tg18 < ISNULL(@Tg18, 0) OR Tg19 < ISNULL(@Tg19, 0) OR
                Tg20 < ISNULL(@Tg20, 0) OR Tg21 < ISNULL(@Tg21, 0) OR Tg22 < ISNULL(@Tg22, 0) OR Tg23 < ISNULL(@Tg23,
                0) OR Tg24 < ISNULL(@Tg24, 0) OR Tg25 < ISNULL(@Tg25, 0) OR Tg26 < ISNULL(@Tg26, 0) OR Tg27 <
                ISNULL(@Tg27, 0) OR Tg28 < ISNULL(@Tg28, 0) OR Tg29 < ISNULL(@Tg29, 0) OR Tg30 < ISNULL(@Tg30, 0)))
        RETURN -104
    UPDATE MagCap SET Tg1 = Tg1 + @Verso * ISNULL(@Tg1, 0), Tg2 = Tg2 + @Verso * ISNULL(@Tg2, 0), Tg3 = Tg3 + @Verso *
        ISNULL(@Tg3, 0), Tg4 = Tg4 + @Verso * ISNULL(@Tg4, 0), Tg5 = Tg5 + @Verso * ISNULL(@Tg5, 0), Tg6 = Tg6 +
        @Verso * ISNULL(@Tg6, 0), Tg7 = Tg7 + @Verso * ISNULL(@Tg7, 0), Tg8 = Tg8 + @Verso * ISNULL(@Tg8, 0), Tg9 =
        Tg9 + @Verso * ISNULL(@Tg9, 0), Tg10 = Tg10 + @Verso * ISNULL(@Tg10, 0), Tg11 = Tg11 + @Verso * ISNULL(@Tg11,
        0), Tg12 = Tg12 + @Verso * ISNULL(@Tg12, 0), Tg13 = Tg13 + @Verso * ISNULL(@Tg13, 0), Tg14 = Tg14 + @Verso *
        ISNULL(@Tg14, 0), Tg15 = Tg15 + @Verso * ISNULL(@Tg15, 0), Tg16 = Tg16 + @Verso * ISNULL(@Tg16, 0), Tg17 =
        Tg17 + @Verso * ISNULL(@Tg17, 0), Tg18 = Tg18 + @Verso * ISNULL(@Tg18, 0), Tg19 = Tg19 + @Verso *
        ISNULL(@Tg19, 0), Tg20 = Tg20 + @Verso * ISNULL(@Tg20, 0), Tg21 = Tg21 + @Verso * ISNULL(@Tg21, 0), Tg22 =
        Tg22 + @Verso * ISNULL(@Tg22, 0), Tg23 = Tg23 + @Verso * ISNULL(@Tg23, 0), Tg24 = Tg24 + @Verso *
        ISNULL(@Tg24, 0), Tg25 = Tg25 + @Verso * ISNULL(@Tg25, 0), Tg26 = Tg26 + @Verso * ISNULL(@Tg26, 0), Tg27 =
        Tg27 + @Verso * ISNULL(@Tg27, 0), Tg28 = Tg28 + @Verso * ISNULL(@Tg28, 0), Tg29 = Tg29 + @Verso *
        ISNULL(@Tg29, 0), Tg30 = Tg30 + @Verso * ISNULL(@Tg30, 0),
        TotaleCapi = TotaleCapi + @Verso * @Pezzi
    WHERE Id_BarCode = @Id_BarCode AND Cd_MagCap = @Cd_MagNeg
    INSERT INTO MagCapMov (Cd_MagCap, Cd_MagNeg, Id_BarCode, segno, Cd_TipDoc, DesCau, NumDoc, RifRiga, DataDoc,
        DataMov,
        NumOA, NRigaOA, FrazOA, Collo, abTrasfNeg, NoteRetail, TotaleCapi, Tg1, Tg2, Tg3, Tg4, Tg5, Tg6, Tg7, Tg8,
            Tg9, Tg10, Tg11, Tg12, Tg13, Tg14, Tg15, Tg16, Tg17, Tg18, Tg19, Tg20, Tg21, Tg22, Tg23, Tg24, Tg25, Tg26,
            Tg27, Tg28, Tg29, Tg30)
    VALUES (@Cd_MagNeg, @Cd_MagNeg, @Id_BarCode, @Segno, @Cd_TipDoc, @DesCau, @NumDoc, @RifRiga, @DataDoc, @DataMov,
        @NumOA, @NRigaOA, @FrazOA, @Collo, 0, @Nota, @Pezzi, ISNULL(@Tg1, 0), ISNULL(@Tg2, 0), ISNULL(@Tg3, 0),
            ISNULL(@Tg4, 0), ISNULL(@Tg5, 0), ISNULL(@Tg6, 0), ISNULL(@Tg7, 0), ISNULL(@Tg8, 0), ISNULL(@Tg9, 0),
            ISNULL(@Tg10, 0), ISNULL(@Tg11, 0), ISNULL(@Tg12, 0), ISNULL(@Tg13, 0), ISNULL(@Tg14, 0), ISNULL(@Tg15,
            0), ISNULL(@Tg16, 0), ISNULL(@Tg17, 0), ISNULL(@Tg18, 0), ISNULL(@Tg19, 0), ISNULL(@Tg20, 0),
            ISNULL(@Tg21, 0), ISNULL(@Tg22, 0), ISNULL(@Tg23, 0), ISNULL(@Tg24, 0), ISNULL(@Tg25, 0), ISNULL(@Tg26,
            0), ISNULL(@Tg27, 0), ISNULL(@Tg28, 0), ISNULL(@Tg29, 0), ISNULL(@Tg30, 0))
    IF @ConDest = 1
    BEGIN
        IF NOT EXISTS (SELECT 1 FROM MagCap WHERE Id_BarCode = @Id_BarCode AND Cd_MagCap = @Cd_MagDest)
            INSERT INTO MagCap (Id_BarCode, Cd_MagCap) VALUES (@Id_BarCode, @Cd_MagDest)
        IF @Verso = 1 AND EXISTS (SELECT 1 FROM MagCap WHERE Id_BarCode = @Id_BarCode AND Cd_MagCap = @Cd_MagDest
                AND (Tg1 < ISNULL(@Tg1, 0) OR Tg2 < ISNULL(@Tg2, 0) OR Tg3 < ISNULL(@Tg3, 0) OR Tg4 < ISNULL(@Tg4, 0)
                    OR Tg5 < ISNULL(@Tg5, 0) OR Tg6 < ISNULL(@Tg6, 0) OR Tg7 < ISNULL(@Tg7, 0) OR Tg8 < ISNULL(@Tg8,
                    0) OR Tg9 < ISNULL(@Tg9, 0) OR Tg10 < ISNULL(@Tg10, 0) OR Tg11 < ISNULL(@Tg11, 0) OR Tg12 <
                    ISNULL(@Tg12, 0) OR Tg13 < ISNULL(@Tg13, 0) OR Tg14 < ISNULL(@Tg14, 0) OR Tg15 < ISNULL(@Tg15, 0)
                    OR Tg16 < ISNULL(@Tg16, 0) OR Tg17 < ISNULL(@Tg17, 0) OR Tg18 < ISNULL(@Tg18, 0) OR Tg19 <
                    ISNULL(@Tg19, 0) OR Tg20 < ISNULL(@Tg20, 0) OR Tg21 < ISNULL(@Tg21, 0) OR Tg22 < ISNULL(@Tg22, 0)
                    OR Tg23 < ISNULL(@Tg23, 0) OR Tg24 < ISNULL(@Tg24, 0) OR Tg25 < ISNULL(@Tg25, 0) OR Tg26 <
                    ISNULL(@Tg26, 0) OR Tg27 < ISNULL(@Tg27, 0) OR Tg28 < ISNULL(@Tg28, 0) OR Tg29 < ISNULL(@Tg29, 0)
                    OR Tg30 < ISNULL(@Tg30, 0)))
            RETURN -104
        UPDATE MagCap SET Tg1 = Tg1 - @Verso * ISNULL(@Tg1, 0), Tg2 = Tg2 - @Verso * ISNULL(@Tg2, 0), Tg3 = Tg3 -
            @Verso * ISNULL(@Tg3, 0), Tg4 = Tg4 - @Verso * ISNULL(@Tg4, 0), Tg5 = Tg5 - @Verso * ISNULL(@Tg5, 0), Tg6
            = Tg6 - @Verso * ISNULL(@Tg6, 0), Tg7 = Tg7 - @Verso * ISNULL(@Tg7, 0), Tg8 = Tg8 - @Verso * ISNULL(@Tg8,
            0), Tg9 = Tg9 - @Verso * ISNULL(@Tg9, 0), Tg10 = Tg10 - @Verso * ISNULL(@Tg10, 0), Tg11 = Tg11 - @Verso *
            ISNULL(@Tg11, 0), Tg12 = Tg12 - @Verso * ISNULL(@Tg12, 0), Tg13 = Tg13 - @Verso * ISNULL(@Tg13, 0), Tg14 =
            Tg14 - @Verso * ISNULL(@Tg14, 0), Tg15 = Tg15 - @Verso * ISNULL(@Tg15, 0), Tg16 = Tg16 - @Verso *
            ISNULL(@Tg16, 0), Tg17 = Tg17 - @Verso * ISNULL(@Tg17, 0), Tg18 = Tg18 - @Verso * ISNULL(@Tg18, 0), Tg19 =
            Tg19 - @Verso * ISNULL(@Tg19, 0), Tg20 = Tg20 - @Verso * ISNULL(@Tg20, 0), Tg21 = Tg21 - @Verso *
            ISNULL(@Tg21, 0), Tg22 = Tg22 - @Verso * ISNULL(@Tg22, 0), Tg23 = Tg23 - @Verso * ISNULL(@Tg23, 0), Tg24 =
            Tg24 - @Verso * ISNULL(@Tg24, 0), Tg25 = Tg25 - @Verso * ISNULL(@Tg25, 0), Tg26 = Tg26 - @Verso *
            ISNULL(@Tg26, 0), Tg27 = Tg27 - @Verso * ISNULL(@Tg27, 0), Tg28 = Tg28 - @Verso * ISNULL(@Tg28, 0), Tg29 =
            Tg29 - @Verso * ISNULL(@Tg29, 0), Tg30 = Tg30 - @Verso * ISNULL(@Tg30, 0),
            TotaleCapi = TotaleCapi - @Verso * @Pezzi
        WHERE Id_BarCode = @Id_BarCode AND Cd_MagCap = @Cd_MagDest
        INSERT INTO MagCapMov (Cd_MagCap, Cd_MagNeg, Id_BarCode, segno, Cd_TipDoc, DesCau, NumDoc, RifRiga, DataDoc,
            DataMov, NumOA, NRigaOA, FrazOA, Collo, abTrasfNeg, NoteRetail, TotaleCapi, Tg1, Tg2, Tg3, Tg4, Tg5, Tg6,
                Tg7, Tg8, Tg9, Tg10, Tg11, Tg12, Tg13, Tg14, Tg15, Tg16, Tg17, Tg18, Tg19, Tg20, Tg21, Tg22, Tg23,
                Tg24, Tg25, Tg26, Tg27, Tg28, Tg29, Tg30)
        VALUES (@Cd_MagDest, @Cd_MagNeg, @Id_BarCode, CASE WHEN @Verso = 1 THEN '-' ELSE '+' END, @Cd_TipDoc, @DesCau,
            @NumDoc, @RifRiga, @DataDoc, @DataMov, @NumOA, @NRigaOA, @FrazOA, @Collo, CASE WHEN @Verso = 1 THEN 0 ELSE
                1 END,
            @Cd_MagNeg, @Pezzi, ISNULL(@Tg1, 0), ISNULL(@Tg2, 0), ISNULL(@Tg3, 0), ISNULL(@Tg4, 0), ISNULL(@Tg5, 0),
                ISNULL(@Tg6, 0), ISNULL(@Tg7, 0), ISNULL(@Tg8, 0), ISNULL(@Tg9, 0), ISNULL(@Tg10, 0), ISNULL(@Tg11,
                0), ISNULL(@Tg12, 0), ISNULL(@Tg13, 0), ISNULL(@Tg14, 0), ISNULL(@Tg15, 0), ISNULL(@Tg16, 0),
                ISNULL(@Tg17, 0), ISNULL(@Tg18, 0), ISNULL(@Tg19, 0), ISNULL(@Tg20, 0), ISNULL(@Tg21, 0),
                ISNULL(@Tg22, 0), ISNULL(@Tg23, 0), ISNULL(@Tg24, 0), ISNULL(@Tg25, 0), ISNULL(@Tg26, 0),
                ISNULL(@Tg27, 0), ISNULL(@Tg28, 0), ISNULL(@Tg29, 0), ISNULL(@Tg30, 0))
    END
    RETURN 0
END
GO
-- Logs the outcome of a store movement.
CREATE PROCEDURE sp4s_LogRetailFaschionDetail
    @cd_TipDoc nvarchar(20), @NumDoc nvarchar(50), @RifRiga nvarchar(20), @DataDoc datetime, @ReturnValue
        nvarchar(20),
    @ErrorMessage nvarchar(254), @Note nvarchar(254), @Id_BarCode int,
    @Tg1 int, @Tg2 int, @Tg3 int, @Tg4 int, @Tg5 int, @Tg6 int, @Tg7 int, @Tg8 int, @Tg9 int, @Tg10 int, @Tg11 int,
        @Tg12 int, @Tg13 int, @Tg14 int, @Tg15 int, @Tg16 int, @Tg17 int, @Tg18 int, @Tg19 int, @Tg20 int, @Tg21 int,
        @Tg22 int, @Tg23 int, @Tg24 int, @Tg25 int, @Tg26 int, @Tg27 int, @Tg28 int, @Tg29 int, @Tg30 int,
    @Cd_MagNeg nvarchar(20), @Cd_MagDest nvarchar(20)
AS
BEGIN
    INSERT INTO Log_RetailFashion (cd_TipDoc, NumDoc, RifRiga, DataDoc, ReturnValue, ErrorMessage, Note, Id_BarCode,
        Tg1, Tg2, Tg3, Tg4, Tg5, Tg6, Tg7, Tg8, Tg9, Tg10, Tg11, Tg12, Tg13, Tg14, Tg15, Tg16, Tg17, Tg18, Tg19, Tg20,
            Tg21, Tg22, Tg23, Tg24, Tg25, Tg26, Tg27, Tg28, Tg29, Tg30, Cd_MagNeg, Cd_MagDest)
    VALUES (@cd_TipDoc, @NumDoc, @RifRiga, @DataDoc, @ReturnValue, @ErrorMessage, @Note, @Id_BarCode,
        @Tg1, @Tg2, @Tg3, @Tg4, @Tg5, @Tg6, @Tg7, @Tg8, @Tg9, @Tg10, @Tg11, @Tg12, @Tg13, @Tg14, @Tg15, @Tg16, @Tg17,
            @Tg18, @Tg19, @Tg20, @Tg21, @Tg22, @Tg23, @Tg24, @Tg25, @Tg26, @Tg27, @Tg28, @Tg29, @Tg30, @Cd_MagNeg,
            @Cd_MagDest)
END
GO
