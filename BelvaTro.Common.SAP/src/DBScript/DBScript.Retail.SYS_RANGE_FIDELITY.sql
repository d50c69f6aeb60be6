CREATE TABLE [dbo].[SYS_RANGE_FIDELITY] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Prefisso] nvarchar(20) NULL,
    [suffisso] nvarchar(20) NULL,
    [RangeDa] bigint NULL,
    [RangeA] bigint NULL,
    [LunghezzaCodice] int NULL,
    [ID_Cluster] int NULL,
    CONSTRAINT [PK_SYS_RANGE_FIDELITY] PRIMARY KEY CLUSTERED ([ID] ASC)
)
