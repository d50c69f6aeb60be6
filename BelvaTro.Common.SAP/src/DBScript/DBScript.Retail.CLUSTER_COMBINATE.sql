CREATE TABLE [dbo].[CLUSTER_COMBINATE] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ID_Promo] int NOT NULL,
    [QtaMinima] numeric(19, 6) NULL,
    [Sconto] numeric(19, 6) NULL,
    [Prezzo] numeric(19, 6) NULL,
    CONSTRAINT [PK_CLUSTER_COMBINATE] PRIMARY KEY CLUSTERED ([ID] ASC)
)
