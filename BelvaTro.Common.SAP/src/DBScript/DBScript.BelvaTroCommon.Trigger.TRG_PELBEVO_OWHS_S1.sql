CREATE TRIGGER [dbo].[TRG_PELBEVO_OWHS_S1] ON [dbo].[PELBEVO_SYNC_T] AFTER INSERT
AS
BEGIN
    -- A newly registered store's warehouse is listed among the intercompany warehouses.
    INSERT INTO [dbo].[SYS_WHSINTERCOMP] ([DBSAP], [WhsCode], [Descrizione])
    SELECT i.[Azienda], i.[Magazzino], i.[Descrizione]
    FROM inserted i
    WHERE i.[Azienda] IS NOT NULL AND i.[Magazzino] IS NOT NULL
      AND NOT EXISTS (SELECT 1 FROM [dbo].[SYS_WHSINTERCOMP] w WHERE w.[DBSAP] = i.[Azienda] AND w.[WhsCode] = i.[Magazzino])
END
