/*
 * Checks the plug-in as a host first meets it: its name, short name, device count, about strings
 * and capabilities. Other tests set host registry values, create a Plugin and see the effect: the
 * Language value sets the creating thread's UI culture, and a debug flag sends log lines to the
 * console. An install location without a licence makes InitDevice fail before any reader opens.
 * Registration writes and removes the driver's key under its GUID. Each test restores the registry
 * values it changed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using EPIBUILDER;
using FENVOZO.EPICap3MPageReaderFENVOZO;
using MMM.Readers.FullPage;
using Microsoft.Win32;
using Xunit;

// The plug-in as the host first meets it: identity, language, licence, registration, debug log.
public class StartTests
{
    private const string stHostKey = @"SOFTWARE\CalveRio Systems\EPIBUILDER\6";

    [Fact]
    public void TheDriverTellsItsIdentityAndCapabilities()
    {
        Plugin plugin = new Plugin();
        Assert.Equal("CalveRio Page Reader", plugin.DriverName);
        Assert.Equal(Plugin.ShortName, plugin.DriverNameShort);
        Assert.Equal(1, plugin.DeviceCount);
        Assert.Equal("EPICap3MPageReaderFENVOZO.dll", plugin.get_About(EPICapAbout.EPICAP_ABOUT_ASSEMBLY));
        Assert.Equal("6.9.86.0", plugin.get_About(EPICapAbout.EPICAP_ABOUT_VERSION));
        Assert.Equal("CalveRio Systems", plugin.get_About(EPICapAbout.EPICAP_ABOUT_VENDORINFO));
        // Every capability value is asked for, so the list also shows that no other capability is
        // reported.
        Assert.Equal(new[] { EPIDriverCapabilities.EPIDRIVER_HAS_SETTINGS_DLG, EPIDriverCapabilities.EPIDRIVER_CAN_RESET_SETTINGS,
                EPIDriverCapabilities.EPIDRIVER_CLEAR, EPIDriverCapabilities.EPIDRIVER_SHOW_HIDE, EPIDriverCapabilities.EPIDRIVER_AUTOFOCUS },
            Enum.GetValues(typeof(EPIDriverCapabilities)).Cast<EPIDriverCapabilities>().Where(c => plugin.get_IsDriverCapable(0, c)).ToArray());
    }

    private static string CultureOfANewDriversThread()
    {
        string stCulture = null;
        // The plug-in is created on a fresh thread so a changed culture does not leak into the
        // test thread.
        Thread t = new Thread(() => { new Plugin(); stCulture = Thread.CurrentThread.CurrentUICulture.Name; });
        t.Start();
        t.Join();
        return stCulture;
    }

    [Fact]
    public void TheLanguageSettingChoosesTheCreatingThreadsCulture()
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(stHostKey))
        {
            try
            {
                key.SetValue("Language", "fr");
                Assert.Equal("fr-CA", CultureOfANewDriversThread());
                // The value is read ignoring case, and each language maps to one full culture.
                key.SetValue("Language", "EN");
                Assert.Equal("en-US", CultureOfANewDriversThread());
            }
            finally
            {
                key.DeleteValue("Language", false);
            }
        }
    }

    [Fact]
    public void InitDeviceIsRefusedByTheLicenceCheckBeforeAnyDeviceOpens()
    {
        using (ReaderWindow window = new ReaderWindow())
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(stHostKey + @"\Installed"))
        {
            object oldLocation = key.GetValue("Location");
            try
            {
                // An install location with no licence in it makes the licence check refuse.
                key.SetValue("Location", Path.GetTempPath());
                COMException ex = Assert.Throws<COMException>(() =>
                    new Plugin().InitDevice("Page Reader", 1, new RecordingCallback()));
                Assert.Contains("licence is not valid", ex.Message);
                // The refusal comes before any device opens, so the reader is not started.
                Assert.False(Reader.IsInitialised());
            }
            finally
            {
                // The previous location is put back, or removed if there was none.
                if (oldLocation == null)
                    key.DeleteValue("Location", false);
                else
                    key.SetValue("Location", oldLocation);
            }
        }
    }

    [Fact]
    public void RegistrationFilesTheDriverUnderItsGuid()
    {
        string stKey = stHostKey + @"\CaptureDevices\{" + typeof(Plugin).GUID + "}";
        Plugin.RegisterFunction(typeof(Plugin));
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(stKey))
            Assert.Equal(Plugin.ShortName, key.GetValue("Name"));
        Plugin.UnregisterFunction(typeof(Plugin));
        Assert.Null(Registry.LocalMachine.OpenSubKey(stKey));
        // A second unregister with nothing left to remove does not throw.
        Plugin.UnregisterFunction(typeof(Plugin));
    }

    private static string ConsoleOfANewDriver()
    {
        TextWriter old = Console.Out;
        StringWriter output = new StringWriter();
        // Console output is captured while the plug-in is built and restored even if construction
        // throws.
        Console.SetOut(output);
        try { new Plugin(); }
        finally { Console.SetOut(old); }
        return output.ToString();
    }

    [Fact]
    public void TheDebugFlagSendsTheLogToTheConsole()
    {
        Assert.Equal("", ConsoleOfANewDriver());
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\CalveRio Systems\EPIBUILDER\6\Debug"))
        {
            try
            {
                // With the flag at 1 the plug-in logs one line to the console while it is created.
                key.SetValue("EPICaptureTraceLog", 1, RegistryValueKind.DWord);
                Assert.Equal("3MAT9000: Creating..." + Environment.NewLine, ConsoleOfANewDriver());
            }
            finally
            {
                key.DeleteValue("EPICaptureTraceLog", false);
            }
        }
    }
}
