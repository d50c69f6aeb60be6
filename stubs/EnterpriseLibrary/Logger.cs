// Stand-in for Enterprise Library Logging (Logger, LogWriter, Tracer): entries go to the rolling flat files of the current
// container's logging settings, formatted with the text template ({timestamp[(local:format)]}, {severity},
// {message}), rolled to "<name>.<timestamp><ext>" past the size limit, keeping at most N archives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
	public static class Logger
	{
		private static readonly object sync = new object();
		private static volatile LogWriter writer;

		// As in Enterprise Library, the writer is taken from the container current at the first write and kept
		// until Reset(), even when Current is replaced afterwards.
		public static LogWriter Writer
		{
			get
			{
				if (writer == null)
					lock (sync)
						if (writer == null) writer = EnterpriseLibraryContainer.Current.GetInstance<LogWriter>(null);
				return writer;
			}
		}

		public static void Write(object message, string category, int priority, int eventId, TraceEventType severity) =>
			Writer.Write(new LogEntry(message?.ToString(), category, priority, eventId, severity));

		public static void Reset()
		{
			lock (sync) writer = null;
		}
	}

	public class Tracer : IDisposable
	{
		private readonly LogWriter writer;
		private readonly string operation, methodName;
		private readonly Guid activityId;
		private readonly long startTicks;
		private bool disposed;

		// Writes "Start Trace"/"End Trace" entries to the operation's category and keeps the operation on the
		// logical operation stack meanwhile, so entries written on this thread also go to that category.
		public Tracer(string operation) : this(operation, EnterpriseLibraryContainer.Current.GetInstance<LogWriter>(null)) { }

		public Tracer(string operation, LogWriter writer)
		{
			this.writer = writer;
			if (!writer.TracingEnabled) { disposed = true; return; }
			this.operation = operation;
			if (Trace.CorrelationManager.ActivityId == Guid.Empty) Trace.CorrelationManager.ActivityId = Guid.NewGuid();
			activityId = Trace.CorrelationManager.ActivityId;
			Trace.CorrelationManager.StartLogicalOperation(operation);
			var caller = new StackTrace(1).GetFrames()?.Select(f => f.GetMethod()).FirstOrDefault(m => m != null && m.DeclaringType != typeof(Tracer));
			methodName = caller == null ? "" : caller.DeclaringType?.FullName + "." + caller.Name;
			startTicks = Stopwatch.GetTimestamp();
			writer.Write(new LogEntry(string.Format(CultureInfo.CurrentCulture, "Start Trace: Activity '{0}' in method '{1}' at {2} ticks",
				activityId, methodName, startTicks), operation, 5, 1, TraceEventType.Start));
		}

		public void Dispose()
		{
			if (disposed) return;
			disposed = true;
			try
			{
				long endTicks = Stopwatch.GetTimestamp();
				decimal seconds = (decimal)(endTicks - startTicks) / Stopwatch.Frequency;
				writer.Write(new LogEntry(string.Format(CultureInfo.CurrentCulture, "End Trace: Activity '{0}' in method '{1}' at {2} ticks (elapsed time: {3} seconds)",
					activityId, methodName, endTicks, seconds), operation, 5, 1, TraceEventType.Stop));
			}
			finally
			{
				try { Trace.CorrelationManager.StopLogicalOperation(); }
				catch (InvalidOperationException) { }
			}
		}
	}

	internal sealed class LogEntry
	{
		public readonly string Message;
		public readonly List<string> Categories;
		public readonly int Priority, EventId;
		public readonly TraceEventType Severity;
		public readonly DateTime TimeStamp = DateTime.UtcNow;

		public LogEntry(string message, string category, int priority, int eventId, TraceEventType severity)
		{
			Message = message;
			Categories = new List<string> { category };
			Priority = priority;
			EventId = eventId;
			Severity = severity;
		}
	}

	public sealed class LogWriter
	{
		private readonly Dictionary<string, List<RollingFileListener>> categories = new Dictionary<string, List<RollingFileListener>>();
		public readonly bool TracingEnabled;

		internal LogWriter(LoggingSettings settings)
		{
			TracingEnabled = settings.TracingEnabled;
			foreach (var category in settings.Categories)
				categories[category.Key] = category.Value.Select(s => new RollingFileListener(s)).ToList();
		}

		/// <summary>
		/// Priority and event id are stored but nothing here reads them. Enterprise Library can
		/// drop entries through the priority, category and enabled filters of its logging settings,
		/// and this stub applies no filter.
		/// </summary>
		public void Write(object message, string category, int priority, int eventId, TraceEventType severity) =>
			Write(new LogEntry(message?.ToString(), category, priority, eventId, severity));

		// An entry whose categories are all unknown is dropped (no errors source is configured).
		internal void Write(LogEntry entry)
		{
			if (TracingEnabled)
				foreach (object operation in Trace.CorrelationManager.LogicalOperationStack)
					if (operation is string name && !entry.Categories.Contains(name)) entry.Categories.Add(name);
			var listeners = entry.Categories.Where(categories.ContainsKey).SelectMany(c => categories[c]).Distinct();
			foreach (RollingFileListener listener in listeners)
				listener.Write(entry);
		}
	}

	internal sealed class RollingFileListener
	{
		private static readonly object fileLock = new object();
		private static readonly Encoding utf8 = new UTF8Encoding(false);
		/// <summary>
		/// Only these three tokens are replaced. Others that Enterprise Library's text formatter
		/// fills, such as {newline}, {tab}, {category} or {title}, stay in the output as literal
		/// text.
		/// </summary>
		private static readonly Regex token = new Regex(@"\{(timestamp(?:\(([^)]*)\))?|severity|message)\}");
		private readonly RollingFileSettings settings;
		private readonly string path;

		public RollingFileListener(RollingFileSettings settings)
		{
			this.settings = settings;
			path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings.FileName);
		}

		public void Write(LogEntry entry)
		{
			var text = new StringBuilder();
			if (settings.Header.Length > 0) text.AppendLine(settings.Header);
			text.AppendLine(settings.Template == null ? entry.Message : Format(entry));
			if (settings.Footer.Length > 0) text.AppendLine(settings.Footer);
			lock (fileLock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				// Only the size limit starts a roll here. The roll interval of Enterprise
				// Library's rolling flat file listener has no counterpart, so a small log is never
				// rolled by age.
				if (settings.RollSizeKB > 0 && File.Exists(path) && new FileInfo(path).Length >= settings.RollSizeKB * 1024L)
					Roll();
				File.AppendAllText(path, text.ToString(), utf8);
			}
		}

		private string Format(LogEntry entry) => token.Replace(settings.Template, m =>
		{
			switch (m.Groups[1].Value)
			{
				case "severity": return entry.Severity.ToString();
				case "message": return entry.Message;
			}
			string format = m.Groups[2].Value;
			DateTime time = entry.TimeStamp;
			if (format.StartsWith("local", StringComparison.OrdinalIgnoreCase))
			{
				time = time.ToLocalTime();
				format = format.Substring(5).TrimStart(':');
			}
			return format.Length == 0 ? time.ToString(CultureInfo.CurrentCulture) : time.ToString(format, CultureInfo.CurrentCulture);
		});

		// The archive of the same name is overwritten; the oldest archives beyond the maximum are deleted.
		private void Roll()
		{
			string directory = Path.GetDirectoryName(path), baseName = Path.GetFileNameWithoutExtension(path), extension = Path.GetExtension(path);
			string stamp = string.IsNullOrEmpty(settings.TimeStampPattern) ? "" : "." + DateTime.Now.ToString(settings.TimeStampPattern, CultureInfo.InvariantCulture);
			string archive = Path.Combine(directory, baseName + stamp + extension);
			if (archive == path) { File.Delete(path); return; }
			if (File.Exists(archive)) File.Delete(archive);
			File.Move(path, archive);
			if (settings.MaxArchivedFiles <= 0) return;
			var old = new DirectoryInfo(directory).GetFiles(baseName + "*" + extension)
				.Where(f => f.FullName != path)
				.OrderByDescending(f => f.LastWriteTimeUtc).ThenByDescending(f => f.Name)
				.Skip(settings.MaxArchivedFiles);
			foreach (FileInfo file in old)
			{
				try { file.Delete(); }
				catch (IOException) { }
			}
		}
	}
}
