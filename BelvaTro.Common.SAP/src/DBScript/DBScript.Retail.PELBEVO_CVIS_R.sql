CREATE TABLE [dbo].[PELBEVO_CVIS_R] (
    [Id_Locale] int NOT NULL,
    [Riga] int NOT NULL,
    [CODMAG] nvarchar(8) NOT NULL,
    [ItemCode] nvarchar(50) NOT NULL,
    [INDTAG] int NULL,
    [Qta] numeric(19, 6) NULL,
    [UNITPRICE] numeric(19, 6) NULL,
    [AGGMAG] int NULL,
    [STATO] nvarchar(1) NULL,
    CONSTRAINT [PK_PELBEVO_CVIS_R] PRIMARY KEY CLUSTERED ([Id_Locale] ASC, [Riga] ASC)
)
