// Does what the capture host does with a driver: Host.exe "device name" [image list]
using System;
using System.Windows.Forms;
using CalveRio.EPIBuilder.EPIDocumentInfo;
using EPIBUILDER;
using FENVOZO.EPICap3MPageReaderFENVOZO;
using Microsoft.Win32;

namespace Host
{
    /// <summary>
    /// Prints each notification the driver makes; implementing IEPICaptureCallback2 rather than
    /// IEPICaptureCallback also gives the driver CaptureEvent, which prints the event kind and its
    /// Info object.
    /// </summary>
    internal class Callback : IEPICaptureCallback2
    {
        public void Capture()
        { Console.WriteLine("Callback: Capture"); }

        public void CaptureEvent(EPIEvent e)
        { Console.WriteLine("Callback: CaptureEvent {0} {1}", e.Event, e.Info); }
    }

    internal static class Program
    {
        /// <summary>
        /// Windows Forms, used below for a window handle, needs a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // The device name is both the key the scan settings are loaded and saved under and the
            // name passed to InitDevice.
            string stDeviceName = (args.Length > 0) ? args[0] : "Page Reader";

            // The host's installer records where the host is installed.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CalveRio Systems\EPIBUILDER\6\Installed",
                "Location", AppDomain.CurrentDomain.BaseDirectory);

            DocumentScanSettings settings = new DocumentScanSettings();
            settings.Load(stDeviceName);
            // A second argument replaces the image list and saves it under the same device name
            // before the driver is created.
            if (args.Length > 1)
            {
                settings.SetImageString(args[1]);
                settings.Save(stDeviceName);
            }

            Plugin plugin = new Plugin();
            Console.WriteLine("DriverName: {0}", plugin.DriverName);
            Console.WriteLine("DriverNameShort: {0}", plugin.DriverNameShort);
            Console.WriteLine("DeviceCount: {0}", plugin.DeviceCount);
            foreach (EPICapAbout about in Enum.GetValues(typeof(EPICapAbout)))
                Console.WriteLine("{0}: {1}", about, plugin.get_About(about));
            foreach (EPIDriverCapabilities cap in Enum.GetValues(typeof(EPIDriverCapabilities)))
                if (plugin.get_IsDriverCapable(0, cap))
                    Console.WriteLine("Capable: {0}", cap);

            // The form is never shown; it exists only so that its handle can be passed, as an int,
            // to InitDevice and CaptureUI.
            Form window = new Form();
            int hWnd = window.Handle.ToInt32();
            try
            {
                plugin.InitDevice(stDeviceName, hWnd, new Callback());
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitDevice failed: {0}", ex.Message);
                return 1;
            }

            // The settings reach the driver only after InitDevice has succeeded and before
            // CaptureUI is called.
            plugin.DriverExtraData = settings;
            plugin.CaptureUI(0, hWnd, "Scan the document", false);
            // Asks for indices 0 to ImageTypes.Count inclusive, so two image types give three
            // GetImage calls. Anything that is neither an image nor a field set, null included, is
            // reported as an empty field.
            for (int i = 0; i <= settings.ImageTypes.Count; i++)
            {
                object o = plugin.GetImage(0, i);
                if (o is IGAImage)
                    Console.WriteLine("GetImage {0}: image", i);
                else if (o is IGAFieldSet)
                {
                    IGAFieldSet data = (IGAFieldSet)o;
                    Console.WriteLine("GetImage {0}: data, {1} fields", i, data.Count);
                    for (int j = 0; j < data.Count; j++)
                        Console.WriteLine("  {0} = {1}", data.Item(j).Name, data.Item(j).Value);
                }
                else
                    Console.WriteLine("GetImage {0}: empty field", i);
            }
            plugin.CloseDevice(0);
            return 0;
        }
    }
}
