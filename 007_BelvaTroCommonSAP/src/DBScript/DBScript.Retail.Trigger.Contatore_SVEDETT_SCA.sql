-- Counter of PELBEVO_SVEDETT_SCA: each new row whose [ID] is empty gets the highest [ID] + 1.
-- The new rows are found in inserted (the table has no primary key) by [ID]. The highest [ID] is read
-- once per INSERT statement, so rows without their own [ID] are added one per statement;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_SVEDETT_SCA] ON [dbo].[PELBEVO_SVEDETT_SCA] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_SVEDETT_SCA]
    SET [ID] = (SELECT ISNULL(MAX([ID]), 0) + 1 FROM [dbo].[PELBEVO_SVEDETT_SCA])
    FROM [dbo].[PELBEVO_SVEDETT_SCA] JOIN inserted ON [PELBEVO_SVEDETT_SCA].[ID] = inserted.[ID]
    WHERE ISNULL([PELBEVO_SVEDETT_SCA].[ID], 0) = 0
END
