CREATE TABLE [dbo].[PELBEVO_RFID_BARCODE](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_RFID_BARCODE_ID] DEFAULT (0),
	[EPC] nvarchar(254) NULL,
	[ItemCode] nvarchar(50) NULL,
	[Barcode] nvarchar(254) NULL,
	[WhsCode] nvarchar(8) NULL,
	[DataIns] datetime NULL
)
