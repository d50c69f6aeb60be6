-- Counter of PELBEVO_SVEDETT_T_V: each new row whose [ID] is empty gets the highest [ID] + 1.
-- The highest ID is taken over PELBEVO_SVEDETT_T and its pending variations PELBEVO_SVEDETT_T_V, because a confirmed
-- variation replaces the PELBEVO_SVEDETT_T row with the same ID. Rows are numbered one at a time,
-- so an insert of several rows gets distinct values; rows inserted with their own ID keep it.
CREATE TRIGGER [dbo].[Contatore_SVEDETT_T_V] ON [dbo].[PELBEVO_SVEDETT_T_V] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    WHILE EXISTS (SELECT 1 FROM [dbo].[PELBEVO_SVEDETT_T_V] WHERE ISNULL([ID], 0) = 0)
        UPDATE TOP (1) [dbo].[PELBEVO_SVEDETT_T_V]
        SET [ID] = (SELECT ISNULL(MAX(m.[ID]), 0) + 1
                    FROM (SELECT [ID] FROM [dbo].[PELBEVO_SVEDETT_T] UNION ALL SELECT [ID] FROM [dbo].[PELBEVO_SVEDETT_T_V]) m)
        WHERE ISNULL([ID], 0) = 0
END
