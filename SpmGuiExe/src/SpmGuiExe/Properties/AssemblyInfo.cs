using System.Runtime.CompilerServices;

// The GUI classes are internal; the test assembly drives them directly.
[assembly: InternalsVisibleTo("SpmGuiExe.Tests")]
[assembly: System.Reflection.AssemblyVersion("1.0.0.0")]
