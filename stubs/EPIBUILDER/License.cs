// Stand-in for the capture host's licence object (EPIBUILDER). The licence server can't be had
// here, so this stand-in always refuses: no key, file or setting makes it pass.
using System.Runtime.InteropServices;

namespace EPIBUILDER
{
    public interface IEPILicense
    {
        void SetLicenseFileSecondary(int nProduct, string stLicenseFile, string stKey1, string stKey2);
    }

    public class EPILicenseClass : IEPILicense
    {
        public void SetLicenseFileSecondary(int nProduct, string stLicenseFile, string stKey1, string stKey2)
        {
            throw new COMException("The licence is not valid: " + stLicenseFile);
        }
    }
}
