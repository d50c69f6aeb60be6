CREATE TABLE [dbo].[CLUSTER_BUONI_SCONTO_DATE] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ID_ClusterBuoni] int NOT NULL,
    [DataDa] datetime NULL,
    [DataA] datetime NULL,
    [Sconto] numeric(19, 6) NULL,
    CONSTRAINT [PK_CLUSTER_BUONI_SCONTO_DATE] PRIMARY KEY CLUSTERED ([ID] ASC)
)
