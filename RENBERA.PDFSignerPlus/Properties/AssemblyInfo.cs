using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RENBERA.Tests")]
