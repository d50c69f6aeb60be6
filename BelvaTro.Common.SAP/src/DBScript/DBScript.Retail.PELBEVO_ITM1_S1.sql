CREATE TABLE [dbo].[PELBEVO_ITM1_S1] (
    [ItemCode] nvarchar(50) NOT NULL,
    [PriceList] int NOT NULL,
    [PrzImposto] nvarchar(1) NULL,
    CONSTRAINT [PK_PELBEVO_ITM1_S1] PRIMARY KEY CLUSTERED ([ItemCode] ASC, [PriceList] ASC)
)
