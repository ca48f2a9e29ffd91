using System.Reflection;
using C1.Phone;

[assembly: AssemblyVersion(Version.FullVersion)]
[assembly: AssemblyFileVersion(Version.FullVersion)]
[assembly: AssemblyInformationalVersion(Version.ProductVersion)]
[assembly: AssemblyCompany("GrapeCity, inc.")]
[assembly: AssemblyProduct("C1.Phone")]
[assembly: AssemblyCopyright("Copyright © GrapeCity, inc. All rights reserved.")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: C1.Util.Licensing.C1ProductInfo]
