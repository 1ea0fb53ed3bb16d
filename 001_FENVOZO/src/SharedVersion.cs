using System;

internal static class SharedVersion
{
    public const string Version = "1.0.7.0";
    public const string ProductName = "FENVOZO Shared Components";
    public const string ProductNameEPIBuilder = "EPI Builder";
    public const string CompanyName = "CalveRio Systems, Inc.";
    public const string Copyright = "Copyright © 2008-2012 CalveRio Systems, Inc.";
    public const string Trademark = "";
    public const string TrademarkEPIBuilder = "EPI Builder is a trademark of CalveRio Systems, Inc.";
#if DEBUG
    public const string BuildConfiguration = "Debug";
#else
    public const string BuildConfiguration = "Release";
#endif
}
