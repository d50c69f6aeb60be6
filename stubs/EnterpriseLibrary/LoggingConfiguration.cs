// Stand-in for Enterprise Library Logging fluent configuration: the chain the project's loggers build (category
// sent to a rolling flat file with a text formatter), recorded as LoggingSettings.
using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
	internal sealed class LoggingSettings
	{
		public const string SectionName = "loggingConfiguration";
		public bool TracingEnabled = true;
		public bool RevertImpersonation = true;
		public readonly Dictionary<string, List<RollingFileSettings>> Categories = new Dictionary<string, List<RollingFileSettings>>();
	}

	// Defaults of Enterprise Library's rolling flat file listener.
	internal sealed class RollingFileSettings
	{
		public string Name;
		public string FileName = "rolling.log";
		public string Header = "----------------------------------------";
		public string Footer = "----------------------------------------";
		public int RollSizeKB;
		public string TimeStampPattern = "yyyy-MM-dd";
		public int MaxArchivedFiles;
		public string Template;
	}
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
	public class LoggingConfigurationBuilder
	{
		private readonly LoggingSettings settings;

		internal LoggingConfigurationBuilder(LoggingSettings settings) { this.settings = settings; }

		public LoggingConfigurationBuilder WithOptions => this;

		// Impersonation does not exist under Mono: the option is only recorded.
		public LoggingConfigurationBuilder DoNotRevertImpersonation()
		{
			settings.RevertImpersonation = false;
			return this;
		}

		public LoggingCategoryBuilder LogToCategoryNamed(string categoryName)
		{
			if (!settings.Categories.TryGetValue(categoryName, out List<RollingFileSettings> listeners))
				settings.Categories[categoryName] = listeners = new List<RollingFileSettings>();
			return new LoggingCategoryBuilder(listeners);
		}
	}

	public class LoggingCategoryBuilder
	{
		private readonly List<RollingFileSettings> listeners;

		internal LoggingCategoryBuilder(List<RollingFileSettings> listeners) { this.listeners = listeners; }

		public LoggingCategoryBuilder SendTo => this;

		public RollingFileBuilder RollingFile(string listenerName)
		{
			var listener = new RollingFileSettings { Name = listenerName };
			listeners.Add(listener);
			return new RollingFileBuilder(listener);
		}
	}

	public class RollingFileBuilder
	{
		private readonly RollingFileSettings listener;

		internal RollingFileBuilder(RollingFileSettings listener) { this.listener = listener; }

		public RollingFileBuilder RollAfterSize(int rollSizeInKB) { listener.RollSizeKB = rollSizeInKB; return this; }
		public RollingFileBuilder UseTimeStampPattern(string timeStampPattern) { listener.TimeStampPattern = timeStampPattern; return this; }
		public RollingFileBuilder CleanUpArchivedFilesWhenMoreThan(int maximumArchivedFiles) { listener.MaxArchivedFiles = maximumArchivedFiles; return this; }
		public RollingFileBuilder WithFooter(string footer) { listener.Footer = footer ?? ""; return this; }
		public RollingFileBuilder WithHeader(string header) { listener.Header = header ?? ""; return this; }
		public RollingFileBuilder FormatWith(TextFormatterBuilder formatBuilder) { listener.Template = formatBuilder.Template; return this; }
		public RollingFileBuilder ToFile(string filename) { listener.FileName = filename; return this; }
	}

	public class FormatterBuilder
	{
		public TextFormatterBuilder TextFormatterNamed(string formatterName) => new TextFormatterBuilder(formatterName);
	}

	public class TextFormatterBuilder
	{
		internal readonly string Name;
		/// <summary>
		/// Without UsingTemplate, each entry here is just its message. Enterprise Library's text
		/// formatter defaults to a multi-line template with the timestamp, message, category,
		/// priority and more.
		/// </summary>
		internal string Template = "{message}";

		internal TextFormatterBuilder(string name) { Name = name; }

		public TextFormatterBuilder UsingTemplate(string template) { Template = template; return this; }
	}
}
