CREATE TABLE [dbo].[PELBEVO_COUNTRYISOCODE] (
    [Alpha2] nvarchar(2) NOT NULL,
    [Alpha3] nvarchar(3) NULL,
    [NumericCode] nvarchar(3) NULL,
    [Name] nvarchar(100) NULL,
    CONSTRAINT [PK_PELBEVO_COUNTRYISOCODE] PRIMARY KEY CLUSTERED ([Alpha2] ASC)
)
