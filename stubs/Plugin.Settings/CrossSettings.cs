// Stand-in for Plugin.Settings (not the real library): the settings kept in memory.
using System.Collections.Generic;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
	public static class CrossSettings
	{
		public static ISettings Current { get; } = new SettingsImplementation();
	}

	class SettingsImplementation : ISettings
	{
		/// <summary>
		/// Kept in memory only, so values are lost on restart, unlike the library, which persists
		/// them.
		/// </summary>
		readonly Dictionary<string, object> valori = new Dictionary<string, object>();

		public bool AddOrUpdateValue<T>(string key, T value)
		{
			valori[key] = value;
			return true;
		}
	}
}

namespace Plugin.Settings.Abstractions
{
	public interface ISettings
	{
		bool AddOrUpdateValue<T>(string key, T value);
	}
}
