using System;

/// <summary>
/// Shared by several assemblies, so changing these strings affects all of them.
/// </summary>
internal static class SharedVersion
{
    // Version number of shared components
    public const string Version = "1.0.7.0";

    // Name of FENVOZO Shared Components product
    public const string ProductName = "FENVOZO Shared Components";

    // Name of EPI Builder product
    public const string ProductNameEPIBuilder = "EPI Builder";

    // Product company name
    public const string CompanyName = "CalveRio Systems, Inc.";

    // Product copyright
    public const string Copyright = "Copyright © 2008-2012 CalveRio Systems, Inc.";

    // Product trademark, if not EPI Builder
    public const string Trademark = "";

    // Product trademark, if EPI Builder
    public const string TrademarkEPIBuilder = "EPI Builder is a trademark of CalveRio Systems, Inc.";

    // Build configuration
    public const string BuildConfiguration = "Release";
}
