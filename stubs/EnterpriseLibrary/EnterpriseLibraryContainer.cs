// Stand-in for Enterprise Library Common.Configuration: the container that resolves named databases from the
// application's connectionStrings and holds the logging settings of a configuration source.
using System;
using System.Collections.Generic;
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
	public interface IServiceLocator
	{
		T GetInstance<T>();
		T GetInstance<T>(string key);
	}

	public static class EnterpriseLibraryContainer
	{
		private static volatile IServiceLocator current;
		private static readonly object sync = new object();

		// The default container has no logging settings: the project reads no loggingConfiguration section
		// when it builds one in code.
		public static IServiceLocator Current
		{
			get
			{
				if (current == null)
					lock (sync)
						if (current == null) current = new Container(null);
				return current;
			}
			set { current = value; }
		}

		public static IServiceLocator CreateDefaultContainer(DictionaryConfigurationSource configurationSource) =>
			new Container(configurationSource.GetSection(LoggingSettings.SectionName) as LoggingSettings);

		internal sealed class Container : IServiceLocator
		{
			private readonly LoggingSettings logging;
			private LogWriter writer;

			public Container(LoggingSettings logging) { this.logging = logging; }

			public T GetInstance<T>() => GetInstance<T>(null);

			// Databases always come from the application's connectionStrings, also in a container made from a
			// DictionaryConfigurationSource, so replacing Current for logging keeps them resolvable.
			public T GetInstance<T>(string key)
			{
				if (typeof(T) == typeof(Database) || typeof(T) == typeof(SqlDatabase))
				{
					// This stub has no default database. A null key throws, whereas Enterprise
					// Library resolves the configured default database when no name is given.
					ConnectionStringSettings settings = key == null ? null : ConfigurationManager.ConnectionStrings[key];
					if (settings == null)
						throw new InvalidOperationException($"Activation error occurred while trying to get instance of type {typeof(T).Name}, key \"{key}\": no connection string of that name.");
					// Every connection string becomes a SqlDatabase here, whatever its
					// providerName. Enterprise Library picks the database type from the provider
					// instead.
					return (T)(object)new SqlDatabase(settings.ConnectionString);
				}
				if (typeof(T) == typeof(LogWriter))
				{
					if (logging == null)
						throw new InvalidOperationException("Activation error occurred while trying to get instance of type LogWriter: logging is not configured.");
					lock (this)
						return (T)(object)(writer ?? (writer = new LogWriter(logging)));
				}
				throw new InvalidOperationException($"Activation error occurred while trying to get instance of type {typeof(T).Name}, key \"{key}\".");
			}
		}
	}

	public class DictionaryConfigurationSource
	{
		private readonly Dictionary<string, object> sections = new Dictionary<string, object>();

		public void Add(string sectionName, object section) { lock (sections) sections[sectionName] = section; }

		public object GetSection(string sectionName)
		{
			lock (sections) return sections.TryGetValue(sectionName, out object section) ? section : null;
		}
	}

	public class ConfigurationSourceBuilder
	{
		private readonly Dictionary<string, object> sections = new Dictionary<string, object>();

		public LoggingConfigurationBuilder ConfigureLogging()
		{
			var settings = new LoggingSettings();
			sections[LoggingSettings.SectionName] = settings;
			return new LoggingConfigurationBuilder(settings);
		}

		public void UpdateConfigurationWithReplace(DictionaryConfigurationSource configurationSource)
		{
			foreach (KeyValuePair<string, object> section in sections)
				configurationSource.Add(section.Key, section.Value);
		}
	}
}
