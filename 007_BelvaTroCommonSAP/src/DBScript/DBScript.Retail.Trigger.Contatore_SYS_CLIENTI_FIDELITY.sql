-- Counter of SYS_CLIENTI_FIDELITY: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- The new rows are found in inserted by its primary key [NumCard], [CodFidelity]. The highest [DocEntry] is read
-- once per INSERT statement, so rows without their own [DocEntry] are added one per statement;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_SYS_CLIENTI_FIDELITY] ON [dbo].[SYS_CLIENTI_FIDELITY] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[SYS_CLIENTI_FIDELITY]
    SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[SYS_CLIENTI_FIDELITY])
    FROM [dbo].[SYS_CLIENTI_FIDELITY] JOIN inserted ON [SYS_CLIENTI_FIDELITY].[NumCard] = inserted.[NumCard]
        AND [SYS_CLIENTI_FIDELITY].[CodFidelity] = inserted.[CodFidelity]
    WHERE ISNULL([SYS_CLIENTI_FIDELITY].[DocEntry], 0) = 0
END
