CREATE TABLE [dbo].[CLUSTER_CUSTOM] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ID_Promo] int NOT NULL,
    [Codice] nvarchar(50) NULL,
    [Valore] nvarchar(254) NULL,
    CONSTRAINT [PK_CLUSTER_CUSTOM] PRIMARY KEY CLUSTERED ([ID] ASC)
)
