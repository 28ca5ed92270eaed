using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SolvaTra.Tests")]
[assembly: InternalsVisibleTo("SolvaTra.Stubs.Outlook")]
