using System.Reflection;
using FeatureSwitch;

[assembly: AssemblyVersion(VersionConstants.CurrVersion)]
[assembly: AssemblyFileVersion(VersionConstants.CurrVersion)]
[assembly: AssemblyCopyright("Copyright " + VersionConstants.CurrYear)]
