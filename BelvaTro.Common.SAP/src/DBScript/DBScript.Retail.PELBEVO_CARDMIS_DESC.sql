CREATE TABLE [dbo].[PELBEVO_CARDMIS_DESC] (
    [MisCode] nvarchar(20) NOT NULL,
    [MisName] nvarchar(100) NULL,
    [Ordine] int NULL,
    [Active] nvarchar(1) NULL,
    CONSTRAINT [PK_PELBEVO_CARDMIS_DESC] PRIMARY KEY CLUSTERED ([MisCode] ASC)
)
