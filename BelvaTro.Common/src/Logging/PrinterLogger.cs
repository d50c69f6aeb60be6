/*
 * Writes printer-related entries to a category of its own, in prolling.log inside a printer
 * subfolder of the logging folder. The static constructor runs once, before any member is used.
 * When the config file has no loggingConfiguration section, it builds a private writer. Otherwise
 * it falls back to the shared Enterprise Library writer, and every method writes through whichever
 * writer was chosen.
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
	/// Same as the SAP logger, but for category "BelvaTroPrinterLog" in the "printer" subfolder.
	/// </summary>
	public static class PrinterLogger
	{
		private const string CATEGORY = "BelvaTroPrinterLog";

		private static readonly Tracer _Tracer;
		private static readonly LogWriter _Writer;
		private static readonly string LOGDIR;

		static PrinterLogger()
		{
			LOGDIR = Path.Combine(SysUtils.GetRunningAppPath(), "logging");
			if (!Directory.Exists(LOGDIR))
				Directory.CreateDirectory(LOGDIR);

			// The rolling listener writes prolling.log inside this folder, so it has to exist
			// before the writer is built.
			string printerDir = Path.Combine(LOGDIR, "printer");
			if (!Directory.Exists(printerDir))
				Directory.CreateDirectory(printerDir);

			// With a loggingConfiguration section present, the shared writer is used and the
			// category must be defined in that file.
			object section = ConfigurationManager.GetSection("loggingConfiguration");
			if (section == null)
			{
				ConfigurationSourceBuilder builder = new ConfigurationSourceBuilder();
				// Same rolling rules as the main logger, five archives of 4096 KB, but the
				// timestamp token carries no local format.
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
								.UsingTemplate("[Timestamp: {timestamp}][Severity: {severity}] Message: {message}"))
							.ToFile(Path.Combine(printerDir, "prolling.log"));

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

		public static void Reset()
		{
			// Resets the shared Logger; this category writes through its own writer.
			EntLibLogger.Reset();
		}

		public static void Log(string message)
		{
			// Log and Debug both write at Verbose, so their entries look alike in this log.
			_Writer.Write(message, CATEGORY, 1, -1, TraceEventType.Verbose);
		}

		public static void Error(string message)
		{
			_Writer.Write(message, CATEGORY, 1, -1, TraceEventType.Error);
		}

		public static void Error(Exception error)
		{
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

		/// <summary>
		/// Ends the tracer made in the static constructor; the readonly field is never set again
		/// afterwards.
		/// </summary>
		public static void Dispose()
		{
			_Tracer.Dispose();
		}
	}
}
