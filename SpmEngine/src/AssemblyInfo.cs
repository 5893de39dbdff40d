using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SpmEngine.Tests")]
