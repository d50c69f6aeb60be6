CREATE PROCEDURE [dbo].[PELBEVO_BeforeSyncUpdate]
    @SOAID int
AS
BEGIN
    -- Hook run before a client's sync update; the standard version has nothing to prepare.
    SELECT 0 AS Result
END
