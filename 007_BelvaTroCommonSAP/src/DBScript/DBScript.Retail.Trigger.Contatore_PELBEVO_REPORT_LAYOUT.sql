-- PELBEVO_REPORT_LAYOUT is created by LabelManager with [id] IDENTITY, so the number itself comes
-- from the identity: a layout saved without a report code gets its id as code.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_REPORT_LAYOUT] ON [dbo].[PELBEVO_REPORT_LAYOUT] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_REPORT_LAYOUT]
    SET [CodeReport] = CAST([id] AS nvarchar(80))
    WHERE ISNULL([CodeReport], '') = ''
END
