CREATE TABLE [dbo].[SYS_REP_SVEPROMO] (
    [Tick] bigint NOT NULL,
    [ID_Promo] int NULL,
    [WhsCode] nvarchar(8) NULL,
    [ItemCode] nvarchar(50) NULL,
    [Quantita] numeric(19, 6) NULL,
    [Importo] numeric(19, 6) NULL
)
