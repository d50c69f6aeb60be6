CREATE TABLE [dbo].[PELBEVO_SYNC_AZIENDA] (
    [Azienda] nvarchar(100) NOT NULL,
    [Card2BP] nvarchar(1) NULL,
    [CtgImg1] int NULL,
    [CtgImg2] int NULL,
    [SuitAddOnType] int NULL,
    [Gruppo] nvarchar(20) NULL,
    CONSTRAINT [PK_PELBEVO_SYNC_AZIENDA] PRIMARY KEY CLUSTERED ([Azienda] ASC)
)
