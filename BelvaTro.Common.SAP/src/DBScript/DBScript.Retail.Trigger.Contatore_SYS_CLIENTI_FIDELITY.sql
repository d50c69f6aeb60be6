-- Counter of SYS_CLIENTI_FIDELITY: each new row whose [DocEntry] is empty gets the next number after the highest [DocEntry].
-- The new rows are found in inserted by its primary key [NumCard], [CodFidelity]. The highest [DocEntry] is read
-- once per INSERT statement and counted on row by row (SET @DocEntry = [DocEntry] = @DocEntry + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_SYS_CLIENTI_FIDELITY] ON [dbo].[SYS_CLIENTI_FIDELITY] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @DocEntry int
    SELECT @DocEntry = ISNULL(MAX([DocEntry]), 0) FROM [dbo].[SYS_CLIENTI_FIDELITY]
    UPDATE [dbo].[SYS_CLIENTI_FIDELITY]
    SET @DocEntry = [DocEntry] = @DocEntry + 1
    FROM [dbo].[SYS_CLIENTI_FIDELITY] JOIN inserted ON [SYS_CLIENTI_FIDELITY].[NumCard] = inserted.[NumCard]
        AND [SYS_CLIENTI_FIDELITY].[CodFidelity] = inserted.[CodFidelity]
    WHERE ISNULL([SYS_CLIENTI_FIDELITY].[DocEntry], 0) = 0
END
