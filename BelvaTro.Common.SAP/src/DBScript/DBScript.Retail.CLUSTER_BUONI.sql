CREATE TABLE [dbo].[CLUSTER_BUONI] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ID_Promo] int NOT NULL,
    [Importo] numeric(19, 6) NULL,
    [Percentuale] numeric(19, 6) NULL,
    [SogliaMinima] numeric(19, 6) NULL,
    [GiorniValidita] int NULL,
    CONSTRAINT [PK_CLUSTER_BUONI] PRIMARY KEY CLUSTERED ([ID] ASC)
)
