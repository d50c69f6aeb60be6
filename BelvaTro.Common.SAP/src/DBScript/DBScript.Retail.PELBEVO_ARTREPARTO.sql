CREATE TABLE [dbo].[PELBEVO_ARTREPARTO] (
    [Reparto] nvarchar(20) NOT NULL,
    [item1] nvarchar(50) NULL,
    [item2] nvarchar(50) NULL,
    [item3] nvarchar(50) NULL,
    [item4] nvarchar(50) NULL,
    [item5] nvarchar(50) NULL,
    [item6] nvarchar(50) NULL,
    CONSTRAINT [PK_PELBEVO_ARTREPARTO] PRIMARY KEY CLUSTERED ([Reparto] ASC)
)
