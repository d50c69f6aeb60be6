-- Database target of NLog: writes one log event into PELBEVO_NLOG.
CREATE PROCEDURE [dbo].[TmSp_PELBEVO_NLOG]
    @machineName nvarchar(200),
    @logged datetime,
    @level nvarchar(50),
    @message nvarchar(max),
    @logger nvarchar(250),
    @callsite nvarchar(max),
    @exception nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO [dbo].[PELBEVO_NLOG] ([MachineName], [Logged], [Level], [Message], [Logger], [Callsite], [Exception])
    VALUES (@machineName, ISNULL(@logged, GETDATE()), @level, @message, @logger, @callsite, @exception)
END
