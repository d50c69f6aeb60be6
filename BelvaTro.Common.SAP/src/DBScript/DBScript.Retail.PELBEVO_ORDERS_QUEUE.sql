-- Order queue of the IOrders service: one row per record sent by a client (UniqueRecordID unique, so a record
-- sent twice is queued once); NumSAP stays -1 until the order is written to SAP.
CREATE TABLE [dbo].[PELBEVO_ORDERS_QUEUE] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [UniqueRecordID] nvarchar(36) NOT NULL,
    [SOA_ID] int NULL,
    [Dati] varbinary(max) NULL,
    [DataInserimento] datetime NULL,
    [Stato] nvarchar(1) NULL,
    [NumSAP] int NULL,
    [Messaggio] nvarchar(254) NULL,
    CONSTRAINT [PK_PELBEVO_ORDERS_QUEUE] PRIMARY KEY CLUSTERED ([ID] ASC),
    CONSTRAINT [UK_PELBEVO_ORDERS_QUEUE] UNIQUE ([UniqueRecordID])
)
