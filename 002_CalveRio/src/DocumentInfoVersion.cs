using System;

/// <summary>
/// The assembly's own version, kept apart from the shared components version.
/// </summary>
internal static class DocumentInfoVersion
{
    // Version number of assembly
    public const string Version = "6.9.76.0";
}
