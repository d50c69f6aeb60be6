CREATE TABLE [dbo].[CLUSTER_SCONTI_RIGA] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ID_ClusterSconti] int NOT NULL,
    [ItemCode] nvarchar(50) NOT NULL,
    [Sconto] numeric(19, 6) NULL,
    CONSTRAINT [PK_CLUSTER_SCONTI_RIGA] PRIMARY KEY CLUSTERED ([ID] ASC)
)
