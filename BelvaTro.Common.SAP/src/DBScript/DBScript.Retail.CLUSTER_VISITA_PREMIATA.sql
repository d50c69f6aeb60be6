CREATE TABLE [dbo].[CLUSTER_VISITA_PREMIATA] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ID_Promo] int NOT NULL,
    [NumeroVisite] int NULL,
    [Punti] numeric(19, 6) NULL,
    [Importo] numeric(19, 6) NULL,
    CONSTRAINT [PK_CLUSTER_VISITA_PREMIATA] PRIMARY KEY CLUSTERED ([ID] ASC)
)
