/*
 * Holds the year and version strings as compile-time constants.
 */
namespace FeatureSwitch
{
	internal static class VersionConstants
	{
		public const string CurrYear = "2016";
		public const string CurrVersion = "3.0.2.0";
	}
}
