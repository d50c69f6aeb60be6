CREATE TABLE [dbo].[CONTRIBUTO_OMAGGI] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ID_Promo] int NOT NULL,
    [CardCode] nvarchar(15) NULL,
    [Percentuale] numeric(19, 6) NULL,
    [Importo] numeric(19, 6) NULL,
    CONSTRAINT [PK_CONTRIBUTO_OMAGGI] PRIMARY KEY CLUSTERED ([ID] ASC)
)
