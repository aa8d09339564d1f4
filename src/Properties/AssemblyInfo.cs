using System.Reflection;

[assembly: AssemblyTitle("K2S")]
[assembly: AssemblyProduct("K2S")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
