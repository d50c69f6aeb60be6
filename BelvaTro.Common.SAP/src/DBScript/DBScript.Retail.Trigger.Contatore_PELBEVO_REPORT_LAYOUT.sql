-- PELBEVO_REPORT_LAYOUT is created by LabelManager with [id] IDENTITY, so the number itself comes
-- from the identity: a layout saved without a report code gets its id as code. The new rows are
-- found in inserted by the table's primary key [id].
CREATE TRIGGER [dbo].[Contatore_PELBEVO_REPORT_LAYOUT] ON [dbo].[PELBEVO_REPORT_LAYOUT] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_REPORT_LAYOUT]
    SET [CodeReport] = CAST([PELBEVO_REPORT_LAYOUT].[id] AS nvarchar(80))
    FROM [dbo].[PELBEVO_REPORT_LAYOUT] JOIN inserted ON [PELBEVO_REPORT_LAYOUT].[id] = inserted.[id]
    WHERE ISNULL([PELBEVO_REPORT_LAYOUT].[CodeReport], '') = ''
END
