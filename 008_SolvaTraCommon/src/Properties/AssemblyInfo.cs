using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SolvaTra.Tests")]
