/*
 * Command-line demo that reads an app and a provider from the first two arguments, optionally
 * stores the fourth argument as the switch for the feature named third, and then prints whether
 * that feature is enabled.
 */
using System;
using FeatureSwitchManaged;
using static FeatureSwitchManaged.ManagedFeatureSwitch;

namespace Example
{
	internal static class Program
	{
		private static void Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.WriteLine("usage: example.exe APP PROVIDER FEATURE [true|false]");
				return;
			}
			// Enum.Parse throws ArgumentException for a name that is not an enum member, so a
			// mistyped app or provider stops here.
			var featureSwitch = new ManagedFeatureSwitch(
				(AppName)Enum.Parse(typeof(AppName), args[0]),
				(FeatureSwitchProvider)Enum.Parse(typeof(FeatureSwitchProvider), args[1]));
			featureSwitch.m_FeatureSwitchDelegate += () => Console.WriteLine("switches updated");
			if (args.Length > 3)
			{
				featureSwitch.RegisterFeature(args[2], bool.Parse(args[3]));
			}
			Console.WriteLine(args[2] + ": " + featureSwitch.IsFeatureEnabled(args[2]));
		}
	}
}
