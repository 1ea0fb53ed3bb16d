/*
 * Implements the EPIBUILDER capture driver interface as a COM class, linking the host to a scanner
 * Device object and a capture dialog. InitDevice must run first: it checks the license and creates
 * the Device, the scan settings and the scanned document that the dialog, the device and GetImage
 * share. Scanner events from the Device are relayed to the host through its callback, and a
 * completed document calls the host's Capture unless the modal CaptureUI dialog is open. The host
 * then pulls each image, and finally the document data, by index through GetImage. COM
 * registration writes the driver's short name under a capture-device registry key named by the
 * class GUID.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Globalization;
using EPIBUILDER;
using CalveRio.EPIBuilder.EPIDocumentInfo;
using System.Threading;
using System.Windows.Forms;
using EPIUtils;
using System.IO;
using System.Reflection;

namespace FENVOZO.EPICap3MPageReaderFENVOZO
{
    /// <summary>
    /// ClassInterfaceType.None means COM clients reach this class only through the interfaces it
    /// implements, under this ProgId and fixed GUID.
    /// </summary>
    [ProgId("EPIBUILDER." + Plugin.ShortName)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("960CC36E-27CA-4183-9D69-D3678DE3D3E8")]
    public class Plugin : IEPICaptureDriver
    {
        public const string ShortName = "EPICAPUI_3MPageReader";

        private EPIDebugLog Log;
        private IEPILicense License;
        /// <summary>
        /// Replaced by InitDevice and by DriverExtraData; the same object is passed to the Device
        /// and to the capture form.
        /// </summary>
        private CalveRio.EPIBuilder.EPIDocumentInfo.DocumentScanSettings
            Settings;
        private string DeviceName;
        private Device Device;
        private IEPICaptureCallback CaptureCallback;
        /// <summary>
        /// Created in InitDevice and cleared at the start of each CaptureUI; GetImage reads images
        /// and data from it.
        /// </summary>
        private CalveRio.EPIBuilder.EPIDocumentInfo.ScannedDoc Document;
        /// <summary>
        /// True only while CaptureUI's dialog is showing; while it is set, OnScannerEvent does not
        /// call the host's Capture for a completed document.
        /// </summary>
        private bool InCaptureDialog;

        /// <summary>
        /// Sets the current thread's UI culture from the Language value. The current user's key is
        /// read first, and the machine key is read when that value is missing or empty. FR in any
        /// letter case selects fr-CA, and anything else selects en-US. Any failure is logged and
        /// rethrown, so object creation fails.
        /// </summary>
        public Plugin()
		{
            Log = new EPIDebugLog("EPICaptureTraceLog");
            Log.Write("3MAT9000: Creating...");

            try
            {
                string sLanguage = (string)Registry.GetValue(
                    @"HKEY_CURRENT_USER\SOFTWARE\CalveRio Systems\EPIBUILDER\6",
                    "Language", null);
                if (sLanguage == null || sLanguage == "")
                {
                    sLanguage = (string)Registry.GetValue(
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\CalveRio Systems\EPIBUILDER\6",
                        "Language", null);
                }

                if (sLanguage != null && sLanguage.ToUpper() == "FR")
                {
                    Thread.CurrentThread.CurrentUICulture =
                        new CultureInfo("fr-CA");
                }
                else
                {
                    Thread.CurrentThread.CurrentUICulture =
                        new CultureInfo("en-US");
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Creates the license object once and points it at a .lic file in the EPIBUILDER install
        /// folder read from the machine registry. If the Location value is missing, GetValue
        /// returns null and Path.Combine throws ArgumentNullException, which fails InitDevice.
        /// </summary>
        private void CheckLicense()
        {
            if (License == null)
            {
                License = new EPIBUILDER.EPILicenseClass();
            }

            string sEPIBuilderPath = (string)Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\CalveRio Systems\EPIBUILDER\6\Installed",
                    "Location", null);

            string sLicenseFile = Path.Combine(sEPIBuilderPath, "EPICap3MPageReaderFENVOZO.lic");
            License.SetLicenseFileSecondary(
                99, sLicenseFile,
                "LICENSE_KEY_1_PLACEHOLDER", "LICENSE_KEY_2_PLACEHOLDER");
        }

        /// <summary>
        /// Handles events raised by the Device and subscribed in InitDevice. Disconnections and
        /// captured images are reported to the host through CaptureEventUtils, with the image event
        /// carrying args.Data; other event types are ignored.
        /// </summary>
        private void OnScannerEvent(
            object /*ScanManager*/ sender,
            ScannerEventArgs args)
        {
            switch (args.Event)
            {
                case ScannerEventType.Disconnected:
                    CaptureEventUtils.LogEPIEvent(
                        EPIEventType.EPIEVENT_DEVICE_CONNECTION_LOST,
                        this,
                        null,
                        this.CaptureCallback,
                        this.Log
                        );
                    break;

                case ScannerEventType.DocComplete:
                    // A document completed outside the capture dialog asks the host to start its
                    // own capture; if no callback is registered, nothing happens.
                    if (!this.InCaptureDialog)
                    {
                        if (this.CaptureCallback != null)
                            this.CaptureCallback.Capture();
                    }
                    break;

                case ScannerEventType.GotImage:
                    CaptureEventUtils.LogEPIEvent(
                        EPIEventType.EPIEVENT_DEVICE_IMAGE_CAPTURED,
                        this,
                        args.Data,
                        this.CaptureCallback,
                        this.Log
                        );
                    break;

                default:
                    break;
            }
        }

        #region From 3MPageReader

        public void Capture(int lDeviceInfo)
        {
            Log.Write("3MAT9000: Capture");
        }

        /// <summary>
        /// Clears the shared document and shows FormCapture modally over the shared device,
        /// settings and document, whose contents GetImage reads afterwards. Needs InitDevice first,
        /// since Document is otherwise null. OK returns normally, Cancel throws a COMException, and
        /// any other result throws an error wrapping form.Error.
        /// </summary>
        public void CaptureUI(int lDeviceInfo, int hwndParent, string stCaption,
            bool fCropImage)
        {
            Log.Write("3MAT9000: CaptureUI");
            this.Document.Clear();

            FormCapture form = null;

            try
            {
                DialogResult result = DialogResult.Abort;
                form = new FormCapture(
                    this.DeviceName,
                    this.Settings,
                    this.Document,
                    this.Device,
                    Log
                    );

                if (!string.IsNullOrEmpty(stCaption))
                {
                    form.Text = stCaption;
                }

                this.InCaptureDialog = true;
                result = form.ShowDialog();
                if (result != DialogResult.OK)
                {
                    if (result == DialogResult.Cancel)
                    {
                        Log.Write("3MAT9000: CaptureUI: Cancelled");
                        // The cancellation is caught below, logged as an error and rethrown like
                        // any other failure.
                        throw new COMException("", 1);
                    }
                    else
                    {
                        ErrorUtils.ThrowWrapMessage(Strings.ErrCaptureGeneral,
                            form.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log.Write("3MAT9000: CaptureUI: ERROR: {0}", ex.Message);
                throw;
            }
            finally
            {
                // Cleared in finally so scanner events resume calling the host's Capture even
                // after the dialog fails or is cancelled.
                this.InCaptureDialog = false;
                if (form != null)
                {
                    form.Dispose();
                }
            }

            Log.Write("3MAT9000: CaptureUI: Done");
        }

        public void CloseDevice(int lDeviceInfo)
        {
            // Requires InitDevice to have created Device.
            this.Device.CloseDevice();
        }

        public int DeviceCount
        {
            get { return 1; }
        }

        public object DriverExtraData
        {
            set
            {
                // A string is passed to the current settings and is dropped if no settings exist
                // yet.
                if (value is string)
                {
                    if (this.Settings != null)
                        this.Settings.SetImageString(value);
                }
                else if (
                    value is CalveRio.EPIBuilder.EPIDocumentInfo
                        .IEPIDocumentScanSettings)
                {
                    // The cast needs the concrete DocumentScanSettings class, so any other
                    // implementation of the interface throws InvalidCastException; values of any
                    // other type are ignored.
                    this.Settings = (
                        CalveRio.EPIBuilder.EPIDocumentInfo
                        .DocumentScanSettings)value;
                    // An opened device keeps the settings it was opened with; point it at these.
                    if (this.Device != null)
                        this.Device.Settings = this.Settings;
                }
            }
        }

        public string DriverName
        {
            get { return Strings.PluginLongName; }
        }

        public string DriverNameShort
        {
            get { return ShortName; }
        }

        /// <summary>
        /// Indexes below the number of configured image types return the image of that type, the
        /// index equal to the count returns the document's data, and anything higher throws a
        /// COMException. Example with three image types: indexes 0 to 2 are images, 3 is the data,
        /// and 4 throws.
        /// </summary>
        public object GetImage(int lDeviceInfo, int index)
        {
            Log.Write("3MAT9000: GetImage: {0}", index);
            int count = this.Settings.ImageTypes.Count;

            if (index < count)
            {
                object image = this.Document.GetImage(
                    this.Settings.ImageTypes[index]);
                if (image == null)
                {
                    // A missing image is returned as an empty GAField rather than null.
                    image = new GAField();
                }
                return image;
            }
            else if (index == count)
            {
                return this.Document.Data;
            }
            else
            {
                throw new COMException("", 1);
            }
        }

        public void Hide(int lDeviceInfo)
        {
        }

        /// <summary>
        /// Checks the license, then builds a new Device, fresh settings and an empty document,
        /// hooks scanner events and stores the host callback. The device is opened only when hWnd
        /// is nonzero, using those settings and that document. The return value is 0 whenever no
        /// exception is thrown.
        /// </summary>
        public int InitDevice(string bstrDeviceName, int hWnd,
            IEPICaptureCallback pCallback)
        {
            this.Log.Write("3MAT9000: InitDevice");
            this.CheckLicense();

            this.Device = new Device();
            this.Device.Log = this.Log;
            this.Device.ScannerEvent += OnScannerEvent;

            this.Settings =
                new CalveRio.EPIBuilder.EPIDocumentInfo.DocumentScanSettings();
            this.Document =
                new CalveRio.EPIBuilder.EPIDocumentInfo.ScannedDoc();

            this.DeviceName = bstrDeviceName;
            this.CaptureCallback = pCallback;

            if (hWnd != 0)
            {
                this.Device.InitDevice(this.DeviceName, this.Settings,
                    this.Document);
            }

            return 0;
        }

        public void Show(int lDeviceInfo)
        {
        }

        #endregion

        #region From 3MPageReader (form code)

        /// <summary>
        /// Returns the assembly file name, its version, or the vendor string from resources; any
        /// other request gives null.
        /// </summary>
        public string get_About(EPICapAbout aboutWhat)
        {
            string about = null;

            switch (aboutWhat)
            {
                case EPICapAbout.EPICAP_ABOUT_ASSEMBLY:
                {
                    about = Assembly.GetExecutingAssembly().Location;
                    about = Path.GetFileName(about);
                    break;
                }
                case EPICapAbout.EPICAP_ABOUT_VERSION:
                {
                    about = Assembly.GetExecutingAssembly().GetName().Version
                        .ToString();
                    break;
                }
                case EPICapAbout.EPICAP_ABOUT_VENDORINFO:
                {
                    about = Strings.CompanyName;
                    break;
                }
            }

            return about;
        }

        /// <summary>
        /// Five capabilities are claimed: a settings dialog, settings reset, clear, show/hide and
        /// autofocus. Every other value, listed or not, returns false.
        /// </summary>
        public bool get_IsDriverCapable(int lDeviceInfo,
            EPIDriverCapabilities devCap)
        {
            switch (devCap)
            {
                case EPIDriverCapabilities.EPIDRIVER_ABOUT:
                case EPIDriverCapabilities.EPIDRIVER_ASPECT:
                case EPIDriverCapabilities.EPIDRIVER_CONFIGURE:
                case EPIDriverCapabilities.EPIDRIVER_CROP:
                case EPIDriverCapabilities.EPIDRIVER_GETDIB:
                case EPIDriverCapabilities.EPIDRIVER_INITDEVICE:
                case EPIDriverCapabilities.EPIDRIVER_LIVEVIDEO:
                case EPIDriverCapabilities.EPIDRIVER_PANLEFT:
                case EPIDriverCapabilities.EPIDRIVER_PANRIGHT:
                case EPIDriverCapabilities.EPIDRIVER_TILTUP:
                case EPIDriverCapabilities.EPIDRIVER_TILTDOWN:
                case EPIDriverCapabilities.EPIDRIVER_ZOOMIN:
                case EPIDriverCapabilities.EPIDRIVER_ZOOMOUT:
                case EPIDriverCapabilities.EPIDRIVER_FOCUSIN:
                case EPIDriverCapabilities.EPIDRIVER_FOCUSOUT:
                case EPIDriverCapabilities.EPIDRIVER_APP_WINDOW_HANDLE:
                case EPIDriverCapabilities.EPIDRIVER_CONTRAST:
                case EPIDriverCapabilities.EPIDRIVER_BRIGHTNESS:
                case EPIDriverCapabilities.EPIDRIVER_HUE:
                case EPIDriverCapabilities.EPIDRIVER_SATURATION:
                    return false;

                case EPIDriverCapabilities.EPIDRIVER_HAS_SETTINGS_DLG:
                case EPIDriverCapabilities.EPIDRIVER_CAN_RESET_SETTINGS:
                case EPIDriverCapabilities.EPIDRIVER_CLEAR:
                case EPIDriverCapabilities.EPIDRIVER_SHOW_HIDE:
                case EPIDriverCapabilities.EPIDRIVER_AUTOFOCUS:
                    return true;

                default:
                    return false;
            }
        }

        #endregion

        public EPIDeviceInfo DeviceInfo
        {
            get {
                // Null when the device has no device information; Device must already exist, so
                // this needs InitDevice first.
                return (this.Device.DeviceInfo == null) ?
                    null : this.Device.DeviceInfo.DeviceInfo;
            }
        }

        private static string GetRegistryKey(Type t)
        {
            const string cKeyMain
                = "SOFTWARE\\CalveRio Systems\\EPIBUILDER\\6\\CaptureDevices";
            // Gives "SOFTWARE\CalveRio Systems\EPIBUILDER\6\CaptureDevices\{guid}", with the Guid
            // in lowercase hyphenated form inside braces.
            return string.Format(
                    @"{0}\{{{1}}}", cKeyMain,
                    t.GUID.ToString());
        }

        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
            // Runs during COM registration; Registry.SetValue creates the key under
            // HKEY_LOCAL_MACHINE if needed and stores ShortName as its Name value.
            string key = @"HKEY_LOCAL_MACHINE\" + GetRegistryKey( t );
			Registry.SetValue(key, "Name", ShortName);
        }

        [ComUnregisterFunction]
        public static void UnregisterFunction(Type t)
        {
            try
            {
                // Removes the whole key; any exception, such as the key already being gone, is
                // swallowed so unregistering still completes.
                Registry.LocalMachine.DeleteSubKeyTree(Plugin.GetRegistryKey(t));
            }
            catch (Exception)
            {

            }
        }
    }
}
