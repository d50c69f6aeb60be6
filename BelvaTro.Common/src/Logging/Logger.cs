/*
 * Writes application log entries for the BelvaTroLog category through the Enterprise Library
 * static Logger, and some Error overloads also add a row to the SYS_LOG table. The static
 * constructor runs before any member is used. It creates a logging folder beside the running
 * application. When the config file has no loggingConfiguration section, it builds a rolling-file
 * setup in code and installs it as the process-wide container. With a section present, that file's
 * settings are used and must define the category. Every write uses priority 1 and event id -1;
 * only the severity differs.
 */
using System;
using System.Diagnostics;
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.IO;
using System.Data.Common;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using EntLibLogger = Microsoft.Practices.EnterpriseLibrary.Logging.Logger;



namespace  BelvaTro.Common.Logging
{
	public static class Logger
	{
		private const string CATEGORY = "BelvaTroLog";

		private const string INSERT_SYS_LOG = @"INSERT INTO [SYS_LOG]
                                           ([DataOra],[HostName],[ErrorLvL],[Message],[StackTrace],[InfoAggiuntive])
                                     VALUES
                                           (GetDate(), @HostName, @ErrorLvL, @Message, @StackTrace, @InfoAggiuntive)";

		private static readonly Tracer _Tracer;
		private static readonly string LOGDIR;

		static Logger()
		{
			LOGDIR = Path.Combine(SysUtils.GetRunningAppPath(), "logging");
			if (!Directory.Exists(LOGDIR))
				Directory.CreateDirectory(LOGDIR);

			object section = ConfigurationManager.GetSection("loggingConfiguration");
			if (section == null)
			{
				ConfigurationSourceBuilder builder = new ConfigurationSourceBuilder();
				// Rolls rolling.log after 4096 KB, names archives by timestamp and keeps at most
				// five of them.
				builder.ConfigureLogging()
					.WithOptions.DoNotRevertImpersonation()
					.LogToCategoryNamed(CATEGORY)
						.SendTo.RollingFile("BaseLog")
							.RollAfterSize(4096)
							.UseTimeStampPattern("yyyy-MM-dd_hhmmss")
							.CleanUpArchivedFilesWhenMoreThan(5)
							.WithFooter("")
							.WithHeader("")
							.FormatWith(new FormatterBuilder()
								.TextFormatterNamed("Text Formatter")
								.UsingTemplate("[Timestamp: {timestamp(local:MM/dd/yyyy HH:mm:ss.fffffff)}][Severity: {severity}] Message: {message}"))
							.ToFile(Path.Combine(LOGDIR, "rolling.log"));

				DictionaryConfigurationSource configSource = new DictionaryConfigurationSource();
				builder.UpdateConfigurationWithReplace(configSource);
				// Replacing the process-wide container is what lets the EntLibLogger.Write calls
				// below reach this category.
				EnterpriseLibraryContainer.Current = EnterpriseLibraryContainer.CreateDefaultContainer(configSource);
			}

			_Tracer = new Tracer(CATEGORY);
		}

		public static void Reset()
		{
			EntLibLogger.Reset();
		}

		public static void Log(string message)
		{
			// Plain messages go out as Information, whereas the printer and SAP loggers write Log
			// at Verbose.
			EntLibLogger.Write(message, CATEGORY, 1, -1, TraceEventType.Information);
		}

		public static void Error(string message)
		{
			EntLibLogger.Write(message, CATEGORY, 1, -1, TraceEventType.Error);
		}

		public static void Error(string message, Database database)
		{
			EntLibLogger.Write(message, CATEGORY, 1, -1, TraceEventType.Error);
			// The file entry is written before the insert, and any database failure is swallowed,
			// so a broken connection never reaches the caller; DataOra comes from the server's
			// GetDate().
			try
			{
				using (DbCommand cmd = database.GetSqlStringCommand(INSERT_SYS_LOG))
				{
					database.AddInParameter(cmd, "HostName", DbType.String, Environment.MachineName);
					database.AddInParameter(cmd, "ErrorLvL", DbType.String, TraceEventType.Error.ToString());
					database.AddInParameter(cmd, "Message", DbType.String, message);
					database.AddInParameter(cmd, "StackTrace", DbType.String, "");
					database.AddInParameter(cmd, "InfoAggiuntive", DbType.String, "");
					database.ExecuteNonQuery(cmd);
				}
			}
			catch (Exception)
			{
			}
		}

		public static void Error(Exception error)
		{
			string text = error.Message + " " + error.StackTrace;
			text = text.Replace("in ", "\n\t\tin ");
			EntLibLogger.Write(text, CATEGORY, 1, -1, TraceEventType.Error);
		}

		public static void Error(Exception error, Database database, string InfoAggiuntive)
		{
			string text = error.Message + " " + error.StackTrace;
			text = text.Replace("in ", "\n\t\tin ");
			EntLibLogger.Write(text, CATEGORY, 1, -1, TraceEventType.Error);
			try
			{
				using (DbCommand cmd = database.GetSqlStringCommand(INSERT_SYS_LOG))
				{
					database.AddInParameter(cmd, "HostName", DbType.String, Environment.MachineName);
					database.AddInParameter(cmd, "ErrorLvL", DbType.String, TraceEventType.Error.ToString());
					// The table gets the raw message and stack trace in separate columns, not the
					// reformatted file text.
					database.AddInParameter(cmd, "Message", DbType.String, error.Message);
					database.AddInParameter(cmd, "StackTrace", DbType.String, error.StackTrace);
					database.AddInParameter(cmd, "InfoAggiuntive", DbType.String, InfoAggiuntive);
					database.ExecuteNonQuery(cmd);
				}
			}
			catch (Exception)
			{
			}
		}

		public static void Warning(string message)
		{
			EntLibLogger.Write(message, CATEGORY, 1, -1, TraceEventType.Warning);
		}

		public static void Debug(string message)
		{
			EntLibLogger.Write(message, CATEGORY, 1, -1, TraceEventType.Verbose);
		}

		public static void Dispose()
		{
			_Tracer.Dispose();
		}
	}
}
