CREATE TABLE [dbo].[PELBEVO_AgioConc] (
    [ItemCode] nvarchar(50) NOT NULL,
    [CardCode] nvarchar(15) NULL,
    [Percentuale] numeric(19, 6) NULL,
    CONSTRAINT [PK_PELBEVO_AgioConc] PRIMARY KEY CLUSTERED ([ItemCode] ASC)
)
