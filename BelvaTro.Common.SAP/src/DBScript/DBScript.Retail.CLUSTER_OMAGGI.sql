CREATE TABLE [dbo].[CLUSTER_OMAGGI] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ID_Promo] int NOT NULL,
    [ItemCodeOmaggio] nvarchar(50) NULL,
    [QtaMinima] numeric(19, 6) NULL,
    [QtaOmaggio] numeric(19, 6) NULL,
    CONSTRAINT [PK_CLUSTER_OMAGGI] PRIMARY KEY CLUSTERED ([ID] ASC)
)
