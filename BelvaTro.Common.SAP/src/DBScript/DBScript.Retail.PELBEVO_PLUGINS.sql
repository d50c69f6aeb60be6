CREATE TABLE [dbo].[PELBEVO_PLUGINS](
	[PluginName] nvarchar(100) NOT NULL,
	[PluginVer] nvarchar(50) NULL,
	[PluginInfo] nvarchar(254) NULL,
	[PluginBlob] varbinary(max) NULL,
	[Attivo] nvarchar(1) NULL,
	[Cluster] varbinary(max) NULL,
	[DataUpd] datetime NULL,
	[GruppiMag] varbinary(max) NULL,
	[MagManuale] nvarchar(1) NULL,
	[PluginDLL] nvarchar(254) NULL,
	[SoaId] int NULL,
	[Tipo] nvarchar(10) NULL,
	[WhsCode] nvarchar(8) NULL,
	[WhsCodes] varbinary(max) NULL,
	CONSTRAINT [PK_PELBEVO_PLUGINS] PRIMARY KEY CLUSTERED ([PluginName] ASC)
)
