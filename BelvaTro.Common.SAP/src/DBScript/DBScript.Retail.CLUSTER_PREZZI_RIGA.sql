CREATE TABLE [dbo].[CLUSTER_PREZZI_RIGA] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ID_ClusterPrezzi] int NOT NULL,
    [ItemCode] nvarchar(50) NOT NULL,
    [Prezzo] numeric(19, 6) NULL,
    CONSTRAINT [PK_CLUSTER_PREZZI_RIGA] PRIMARY KEY CLUSTERED ([ID] ASC)
)
