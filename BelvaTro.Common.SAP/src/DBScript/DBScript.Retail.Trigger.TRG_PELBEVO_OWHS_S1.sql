-- Every warehouse added in SAP gets its retail settings row in PELBEVO_OWHS_S1.
CREATE TRIGGER [dbo].[TRG_PELBEVO_OWHS_S1] ON [dbo].[OWHS] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO [dbo].[PELBEVO_OWHS_S1] ([WhsCode])
    SELECT i.[WhsCode]
    FROM inserted i
    WHERE NOT EXISTS (SELECT 1 FROM [dbo].[PELBEVO_OWHS_S1] s WHERE s.[WhsCode] = i.[WhsCode])
END
