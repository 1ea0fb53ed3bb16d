/*
 * Holds the plugin's version number as a compile-time string constant.
 */
using System;

internal static class PluginVersion
{
    public const string Version = "6.9.86.0";
}
