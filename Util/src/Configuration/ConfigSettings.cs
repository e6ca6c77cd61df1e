using System;
using System.Collections.Concurrent;
using System.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Util.Configuration.Configs;
using Util.Configuration.Configs.Abstract;
using Util.Configuration.Interface;

namespace Util.Configuration
{
	public class ConfigSettings : IConfigSettings
	{
		private static readonly Lazy<ConfigSettings> _instance = new Lazy<ConfigSettings>(() =>
		{
			var settings = new ConfigSettings();
			settings.ReadConfigurations();
			return settings;
		});

		private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();
		private AppConfigTransform _transform;

		public static ConfigSettings Instance { get { return _instance.Value; } }

		public void ReadConfigurations()
		{
#if QA
			_transform = new AppConfig_QA_Transform();
#elif SANDBOX
			_transform = new AppConfig_Sandbox_Transform();
#else
			_transform = new AppConfig_Release_Transform();
#endif
			_values.Clear();
			foreach (var property in _transform.Values.Properties())
			{
				_values[property.Name] = property.Value is JValue value ? value.Value : property.Value.ToString(Formatting.None);
			}
			foreach (string key in ConfigurationManager.AppSettings.AllKeys)
			{
				string text = ConfigurationManager.AppSettings[key];
				_values[key] = _values.TryGetValue(key, out object current) && current is IConvertible && !(current is string)
					? Convert.ChangeType(text, current.GetType())
					: text;
			}
		}

		public object GetValue(string key)
		{
			return _values.TryGetValue(key, out object value) ? value : null;
		}

		public object this[string key]
		{
			get { return GetValue(key); }
			set { _values[key] = value; }
		}

		public bool IsSandbox()
		{
			return _transform is AppConfig_Sandbox_Transform;
		}
	}
}
