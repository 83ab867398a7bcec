/*
 * xUnit tests that drive ManagedFeatureSwitch through both built-in providers and through
 * caller-supplied IAvailabilityProvider implementations. xUnit builds a fresh class instance for
 * each test. Each instance points XDG_CONFIG_HOME at its own random temp folder and creates a
 * switch for the same app on the default provider. Dispose deletes the test feature's registry
 * value, because the registry is shared across tests and runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FeatureSwitchManaged;
using ManagedProviders;
using Microsoft.Win32;
using Xunit;
using static FeatureSwitchManaged.ManagedFeatureSwitch;

public sealed class ManagedFeatureSwitchTests : IDisposable
{
	private const string Feature = "FeatureSwitchTestsFeature";
	private const string RegistryProvider = "RegistryProvider";
	private const string Key = @"Software\snagit\FeatureSwitch";
	private readonly string _configHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	private readonly ManagedFeatureSwitch _json;

	public ManagedFeatureSwitchTests()
	{
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
		_json = new ManagedFeatureSwitch(AppName.snagit);
	}

	public void Dispose()
	{
		// OpenSubKey returns null when the key is absent, and passing false lets DeleteValue skip
		// a missing value instead of throwing.
		Registry.CurrentUser.OpenSubKey(Key, true)?.DeleteValue(Feature, false);
	}

	[Fact]
	public void JsonProviderKeepsSwitchesInTheAppsFile()
	{
		_json.RegisterFeature(Feature, true);
		Assert.Contains(Feature + "\":true", File.ReadAllText(Path.Combine(_configHome, "snagit", "FeatureSwitch.json")));
		// A second, new instance must read true, which shows the switch was stored in the file and
		// not just held in memory.
		Assert.True(new ManagedFeatureSwitch(AppName.snagit).IsFeatureEnabled(Feature));
		_json.RegisterFeature(Feature, false);
		Assert.False(_json.IsFeatureEnabled(Feature));
	}

	[Fact]
	public void RegistryProviderKeepsSwitchesApartFromJson()
	{
		var registry = new ManagedFeatureSwitch(AppName.snagit, FeatureSwitchProvider.RegistryProvider);
		registry.RegisterFeature(Feature, true);
		Assert.Equal(1, Registry.GetValue(@"HKEY_CURRENT_USER\" + Key, Feature, 0));
		Assert.True(registry.IsFeatureEnabled(Feature));
		// The same feature still reads false through the JSON-provider instance, so the two stores
		// stay apart.
		Assert.False(_json.IsFeatureEnabled(Feature));
	}

	[Fact]
	public void BuiltInProviderCanBeNamedPerCall()
	{
		_json.RegisterFeature(Feature, true, RegistryProvider);
		Assert.True(_json.IsFeatureEnabled(Feature, RegistryProvider));
		// Naming a provider for one call leaves the active provider unchanged, so the default
		// lookup still misses.
		Assert.False(_json.IsFeatureEnabled(Feature));
	}

	[Fact]
	public void CustomProvidersTakeCallsWithTheAppName()
	{
		var second = new TestProvider("second");
		_json.RegisterProvider(new TestProvider("first"));
		_json.RegisterProvider(second);
		// Registering a custom provider under a built-in's name is expected not to throw, unlike
		// the repeated "first" below.
		_json.RegisterProvider(new TestProvider(RegistryProvider));
		_json.RegisterFeature(Feature, true, "first");
		Assert.True(_json.IsFeatureEnabled(Feature, "first"));
		_json.RegisterFeature(Feature, true);
		// A call without a provider name is expected to reach the provider named "second", with
		// the app name prepended to the feature name.
		Assert.Contains("snagit" + Feature, second);
		Assert.Throws<ArgumentException>(() => _json.RegisterProvider(new TestProvider("first")));
	}

	[Fact]
	public void SetActiveProviderSwitchesBetweenBuiltInAndCustom()
	{
		_json.RegisterProvider(new TestProvider("custom"));
		_json.SetActiveProvider(FeatureSwitchProvider.RegistryProvider);
		_json.RegisterFeature(Feature, true);
		_json.SetActiveProvider("custom");
		// The custom provider holds nothing, so the value written through the registry is not
		// visible here.
		Assert.False(_json.IsFeatureEnabled(Feature));
		_json.SetActiveProvider(RegistryProvider);
		Assert.True(_json.IsFeatureEnabled(Feature));
		Assert.Throws<ArgumentException>(() => _json.SetActiveProvider("NoSuchProvider"));
	}

	[Fact]
	public void BuiltInUpdatesReachTheDelegate()
	{
		var updates = 0;
		_json.m_FeatureSwitchDelegate += () => updates++;
		_json.RegisterFeature(Feature, true);
		_json.SetActiveProvider(RegistryProvider);
		// One update comes from RegisterFeature and one from SetActiveProvider.
		Assert.Equal(2, updates);
	}

	private sealed class TestProvider : HashSet<string>, IAvailabilityProvider
	{
		private readonly string _name;

		public TestProvider(string name) => _name = name;
		public string Name() => _name;
		/// <summary>
		/// The discard lets the bool result of Add or Remove form an expression body; each entry is
		/// the app name joined directly to the feature name.
		/// </summary>
		public void RegisterFeature(string appName, string featureName, bool enabled) => _ = enabled ? Add(appName + featureName) : Remove(appName + featureName);
		public bool IsFeatureEnabled(string appName, string featureName) => Contains(appName + featureName);
	}
}
