// Stand-in for the capture host's configuration object (EPIBUILDER): values are kept in the
// registry under HKEY_CURRENT_USER\Software\CalveRio Systems\EPIBUILDER\6\ + BaseKey + section.
using Microsoft.Win32;

namespace EPIBUILDER
{
    public interface IEPIConfig
    {
        string BaseKey { get; set; }
        string GetStringValue(string stSection, string stName, string stDefault);
        void SetStringValue(string stSection, string stName, string stValue);
        int GetIntValue(string stSection, string stName, int nDefault);
        void SetIntValue(string stSection, string stName, int nValue);
    }

    public class EPIConfigClass : IEPIConfig
    {
        private const string stRoot = @"HKEY_CURRENT_USER\Software\CalveRio Systems\EPIBUILDER\6\";

        public string BaseKey { get; set; }

        private string Key(string stSection)
        { return stRoot + BaseKey + stSection; }

        public string GetStringValue(string stSection, string stName, string stDefault)
        { return (string)(Registry.GetValue(Key(stSection), stName, stDefault) ?? stDefault); }

        public void SetStringValue(string stSection, string stName, string stValue)
        { Registry.SetValue(Key(stSection), stName, stValue ?? "", RegistryValueKind.String); }

        public int GetIntValue(string stSection, string stName, int nDefault)
        { return (int)(Registry.GetValue(Key(stSection), stName, nDefault) ?? nDefault); }

        public void SetIntValue(string stSection, string stName, int nValue)
        { Registry.SetValue(Key(stSection), stName, nValue, RegistryValueKind.DWord); }
    }
}
