namespace ManagedProviders
{
	/// <summary>A caller's own source of feature switches.</summary>
	public interface IAvailabilityProvider
	{
		string Name();
		void RegisterFeature(string appName, string featureName, bool enabled);
		bool IsFeatureEnabled(string appName, string featureName);
	}
}
