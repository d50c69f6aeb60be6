-- DocEntry is the counter filled by the Contatore_SYS_CLIENTI_FIDELITY trigger (max + 1), joined on NumCard, CodFidelity.
CREATE TABLE [dbo].[SYS_CLIENTI_FIDELITY] (
    [NumCard] bigint NOT NULL,
    [CodFidelity] nvarchar(50) NOT NULL,
    [Attivo] nvarchar(1) NULL,
    [DataAssociazioneCliente] datetime NULL,
    [ID_Cluster] int NULL,
    [DataInserimento] datetime NULL,
    [DataAggiornamento] datetime NULL,
    [Predefinita] nvarchar(1) NULL,
    [Canale] nvarchar(50) NULL,
    [DataBlocco] datetime NULL,
    [NegozioBlocco] nvarchar(8) NULL,
    [OnServer] int NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_SYS_CLIENTI_FIDELITY] PRIMARY KEY CLUSTERED ([NumCard] ASC, [CodFidelity] ASC)
)
