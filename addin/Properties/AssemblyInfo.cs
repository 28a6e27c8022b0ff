using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Sigma.Integrations.Revit.Tests")]
