/*
 * Exception type carrying no message or data beyond its own type.
 */
using System;

namespace AlviRia.Sigma.Integrations.Revit2025;

public class InvalidDataSourceException : Exception
{
    public InvalidDataSourceException() { }
}
