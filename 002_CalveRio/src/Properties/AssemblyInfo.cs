using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyCompany(SharedVersion.CompanyName)]
[assembly: AssemblyProduct(SharedVersion.ProductNameEPIBuilder)]
[assembly: AssemblyCopyright(SharedVersion.Copyright)]
[assembly: AssemblyTrademark(SharedVersion.TrademarkEPIBuilder)]
[assembly: AssemblyConfiguration(SharedVersion.BuildConfiguration)]
[assembly: AssemblyVersion(DocumentInfoVersion.Version)]
[assembly: AssemblyFileVersion(DocumentInfoVersion.Version)]
[assembly: InternalsVisibleTo("Tests")]
