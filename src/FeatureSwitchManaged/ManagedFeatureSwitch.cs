/*
 * Routes feature registration and lookups for one application either to managed providers
 * registered at runtime or to an interop manager. A call with an empty provider name uses the
 * active custom provider when one is set. Otherwise a name that matches a registered provider goes
 * to that provider, and any other name goes to the interop manager unchanged. Update notifications
 * from the interop manager are passed on to the public delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeatureSwitchInterop;
using ManagedProviders;

namespace FeatureSwitchManaged
{
	public delegate void FeatureSwitchDelegate();

	public sealed class ManagedFeatureSwitch
	{
		public FeatureSwitchDelegate m_FeatureSwitchDelegate;
		private readonly string _appName;
		private readonly InteropManager _featureSwitchInteropMgr;
		private readonly IList<IAvailabilityProvider> _customManagedProviders = new List<IAvailabilityProvider>();
		private IAvailabilityProvider _activeCustomProvider;

		public enum FeatureSwitchProvider
		{
			JSONProvider = 1,
			RegistryProvider = 2,
		};

		public ManagedFeatureSwitch(AppName appName) : this(appName, FeatureSwitchProvider.JSONProvider.ToString())
		{
		}

		public ManagedFeatureSwitch(AppName appName, FeatureSwitchProvider provider) : 
			this(appName, provider.ToString())
		{
		}

		public enum AppName
		{
			camtasia = 1,
			snagit = 2
		};

		/// <summary>
		/// The update handler is subscribed before SetActiveProvider runs. The custom provider list
		/// is still empty here, so the provider name always goes to the interop manager.
		/// </summary>
		private ManagedFeatureSwitch(AppName appName, string providerName)
		{
			_appName = appName.ToString();
			_featureSwitchInteropMgr = new InteropManager(_appName, providerName);
			_featureSwitchInteropMgr.m_FeatureSwitchUpdatedDelegate += FeatureSwitchesUpdated;
			SetActiveProvider(providerName);
		}

		public void RegisterProvider(IAvailabilityProvider provider)
		{
			// Providers named after the built-in providers are ignored without error, so
			// "JSONProvider" and "RegistryProvider" stay with the interop manager.
			if (provider.Name() == FeatureSwitchProvider.JSONProvider.ToString()
				|| provider.Name() == FeatureSwitchProvider.RegistryProvider.ToString())
			{
				return;
			}
			if (Find(provider.Name()) != null)
			{
				throw new ArgumentException("Already registered", "provider");
			}

			_customManagedProviders.Add(provider);
			// The newest registration becomes active, so later calls with an empty provider name
			// go to it.
			_activeCustomProvider = provider;
		}

		public void RegisterFeature(string featureName, bool enabled, string providerName = "")
		{
			if (String.IsNullOrEmpty(providerName) && _activeCustomProvider != null)
			{
				_activeCustomProvider.RegisterFeature(_appName, featureName, enabled);
				return;
			}

			// A name that no registered provider matches falls through to the interop manager,
			// which receives the name unchanged.
			var provider = Find(providerName);
			if (provider == null)
			{
				_featureSwitchInteropMgr.RegisterFeature(featureName, enabled, providerName);
				return;
			}

			provider.RegisterFeature(_appName, featureName, enabled);
		}

		public bool IsFeatureEnabled(string featureName, string providerName = "")
		{
			if (String.IsNullOrEmpty(providerName) && _activeCustomProvider != null)
			{
				return _activeCustomProvider.IsFeatureEnabled(_appName, featureName);
			}

			var provider = Find(providerName);
			if (provider != null)
			{
				return provider.IsFeatureEnabled(_appName, featureName);
			}

			return _featureSwitchInteropMgr.IsFeatureEnabled(featureName, providerName);
		}

		public void SetActiveProvider(FeatureSwitchProvider provider)
		{
			SetActiveProvider(provider.ToString());
		}

		public void SetActiveProvider(string providerName)
		{
			var managedProvider = Find(providerName);
			if (managedProvider == null)
			{
				// The custom provider has to be cleared here, or calls with an empty name would
				// keep skipping the interop provider that was just selected.
				_activeCustomProvider = null;
				_featureSwitchInteropMgr.SetActiveProvider(providerName);
				return;
			}

			_activeCustomProvider = managedProvider;
		}

		public void FeatureSwitchesUpdated()
		{
			if (m_FeatureSwitchDelegate != null)
			{
				m_FeatureSwitchDelegate();
			}
		}


		private IAvailabilityProvider Find(string providerName)
		{
			return _customManagedProviders.FirstOrDefault(provider => provider.Name() == providerName);
		}
	}
}
