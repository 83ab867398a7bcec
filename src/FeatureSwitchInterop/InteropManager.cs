/*
 * Stores boolean feature switches per app in one of two backends: a JSON dictionary file under the
 * user's application-data folder, or integer values under a per-app current-user registry key.
 * Each public call resolves a provider name first. A null or empty name falls back to the active
 * provider, and a name other than the two built-ins throws. Writes and provider changes then raise
 * the update delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace FeatureSwitchInterop
{
	public delegate void FeatureSwitchUpdatedDelegate();

	/// <summary>
	/// The built-in providers, a JSON file and the registry; an empty name means the active one.
	/// </summary>
	public sealed class InteropManager
	{
		private const string JsonProvider = "JSONProvider";

		public FeatureSwitchUpdatedDelegate m_FeatureSwitchUpdatedDelegate;
		private readonly string _jsonPath;
		private readonly string _registryKey;
		private string _activeProvider;

		public InteropManager(string appName, string providerName)
		{
			_jsonPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName, "FeatureSwitch.json");
			_registryKey = @"HKEY_CURRENT_USER\Software\" + appName + @"\FeatureSwitch";
			// An empty name here returns the still-null field, so the instance starts with no
			// active provider and later calls take the registry branch.
			_activeProvider = Resolve(providerName);
		}

		public void SetActiveProvider(string providerName)
		{
			_activeProvider = Resolve(providerName);
			m_FeatureSwitchUpdatedDelegate?.Invoke();
		}

		public void RegisterFeature(string featureName, bool enabled, string providerName)
		{
			if (Resolve(providerName) == JsonProvider)
			{
				// Read-modify-write of the whole file: the other stored switches are kept and only
				// this key is replaced.
				var switches = ReadJson();
				switches[featureName] = enabled;
				// The per-app folder may not exist yet, and File.WriteAllText would throw without
				// it.
				Directory.CreateDirectory(Path.GetDirectoryName(_jsonPath));
				File.WriteAllText(_jsonPath, JsonConvert.SerializeObject(switches));
			}
			else
			{
				Registry.SetValue(_registryKey, featureName, enabled ? 1 : 0);
			}
			m_FeatureSwitchUpdatedDelegate?.Invoke();
		}

		public bool IsFeatureEnabled(string featureName, string providerName)
		{
			return Resolve(providerName) == JsonProvider
				? ReadJson().TryGetValue(featureName, out var enabled) && enabled
				: Equals(Registry.GetValue(_registryKey, featureName, 0), 1);
		}

		private string Resolve(string providerName)
		{
			if (String.IsNullOrEmpty(providerName))
			{
				return _activeProvider;
			}
			if (providerName != JsonProvider && providerName != "RegistryProvider")
			{
				throw new ArgumentException("Unknown provider " + providerName, "providerName");
			}
			return providerName;
		}

		private Dictionary<string, bool> ReadJson()
		{
			// A missing file gives an empty dictionary, so any feature reads as disabled until one
			// is written.
			return File.Exists(_jsonPath)
				? JsonConvert.DeserializeObject<Dictionary<string, bool>>(File.ReadAllText(_jsonPath))
				: new Dictionary<string, bool>();
		}
	}
}
