CREATE TABLE [dbo].[PELBEVO_DOC_S1] (
    [DocEntry] int NOT NULL,
    [ObjType] int NOT NULL,
    [CAMPACQU] nvarchar(20) NULL,
    [SOA_PROVENIENZA] int NULL,
    CONSTRAINT [PK_PELBEVO_DOC_S1] PRIMARY KEY CLUSTERED ([DocEntry] ASC, [ObjType] ASC)
)
