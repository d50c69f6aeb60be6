CREATE TABLE [dbo].[PELBEVO_CVIS_T] (
    [Id_locale] int NOT NULL,
    [CodMag] nvarchar(8) NOT NULL,
    [NUMSCO] int NULL,
    [DatSco] datetime NULL,
    [NumCard] bigint NULL,
    [Cognome] nvarchar(100) NULL,
    [Nome] nvarchar(100) NULL,
    [NumCassa] int NULL,
    CONSTRAINT [PK_PELBEVO_CVIS_T] PRIMARY KEY CLUSTERED ([Id_locale] ASC)
)
