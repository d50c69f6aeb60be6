/*
 * Logs SAP-related entries to a category of its own, in saprolling.log directly inside the logging
 * folder beside the application. The static constructor runs once before first use. When the
 * config file has no loggingConfiguration section, it builds a private rolling-file writer;
 * otherwise it falls back to the shared Enterprise Library writer. In both cases it wraps that
 * writer in a Tracer for the category.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using EntLibLogger = Microsoft.Practices.EnterpriseLibrary.Logging.Logger;

namespace BelvaTro.Common.Logging
{
	/// <summary>
	/// Static front end for the "BelvaTroSAPLog" category; every method writes through the category's
	/// Enterprise Library LogWriter.
	/// </summary>
	public static class SAPLogger
	{
		private const string CATEGORY = "BelvaTroSAPLog";

		private static readonly Tracer _Tracer;
		private static readonly LogWriter _Writer;
		private static readonly string LOGDIR;

		static SAPLogger()
		{
			LOGDIR = Path.Combine(SysUtils.GetRunningAppPath(), "logging");
			if (!Directory.Exists(LOGDIR))
				Directory.CreateDirectory(LOGDIR);

			object section = ConfigurationManager.GetSection("loggingConfiguration");
			if (section == null)
			{
				ConfigurationSourceBuilder builder = new ConfigurationSourceBuilder();
				// Keeps up to 20 archived files of 4096 KB each, four times as many as the other
				// two loggers.
				builder.ConfigureLogging()
					.WithOptions.DoNotRevertImpersonation()
					.LogToCategoryNamed(CATEGORY)
						.SendTo.RollingFile("BaseLog")
							.RollAfterSize(4096)
							.UseTimeStampPattern("yyyy-MM-dd_hhmmss")
							.CleanUpArchivedFilesWhenMoreThan(20)
							.WithFooter("")
							.WithHeader("")
							.FormatWith(new FormatterBuilder()
								.TextFormatterNamed("Text Formatter")
								.UsingTemplate("[Timestamp: {timestamp}][Severity: {severity}] Message: {message}"))
							.ToFile(Path.Combine(LOGDIR, "saprolling.log"));

				DictionaryConfigurationSource configSource = new DictionaryConfigurationSource();
				builder.UpdateConfigurationWithReplace(configSource);
				// A writer of its own: replacing the process-wide container would take the
				// categories of the other loggers away from it.
				_Writer = EnterpriseLibraryContainer.CreateDefaultContainer(configSource).GetInstance<LogWriter>();
			}
			else
				_Writer = EntLibLogger.Writer;

			_Tracer = new Tracer(CATEGORY, _Writer);
		}

		/// <summary>
		/// Resets the shared static Logger, not _Writer, which is what this class writes through.
		/// </summary>
		public static void Reset()
		{
			EntLibLogger.Reset();
		}

		public static void Log(string message)
		{
			// Like Debug, this writes at Verbose severity.
			_Writer.Write(message, CATEGORY, 1, -1, TraceEventType.Verbose);
		}

		public static void Error(string message)
		{
			_Writer.Write(message, CATEGORY, 1, -1, TraceEventType.Error);
		}

		public static void Error(Exception error)
		{
			// Splits the text on 'in ' exactly as the main logger's Error(Exception) does.
			string text = error.Message + " " + error.StackTrace;
			text = text.Replace("in ", "\n\t\tin ");
			_Writer.Write(text, CATEGORY, 1, -1, TraceEventType.Error);
		}

		public static void Warning(string message)
		{
			_Writer.Write(message, CATEGORY, 1, -1, TraceEventType.Warning);
		}

		public static void Debug(string message)
		{
			_Writer.Write(message, CATEGORY, 1, -1, TraceEventType.Verbose);
		}

		public static void Dispose()
		{
			// The tracer is readonly and never recreated after this call.
			_Tracer.Dispose();
		}
	}
}
