// Stand-in for the capture host's COM library (EPIBUILDER): the driver interface the host calls,
// the callbacks it hands to a driver, its events and the device information object. Only the
// members this project uses.
using System;

namespace EPIBUILDER
{
    public enum EPICapAbout
    {
        EPICAP_ABOUT_ASSEMBLY,
        EPICAP_ABOUT_VERSION,
        EPICAP_ABOUT_VENDORINFO
    }

    public enum EPIDriverCapabilities
    {
        EPIDRIVER_ABOUT,
        EPIDRIVER_ASPECT,
        EPIDRIVER_CONFIGURE,
        EPIDRIVER_CROP,
        EPIDRIVER_GETDIB,
        EPIDRIVER_INITDEVICE,
        EPIDRIVER_LIVEVIDEO,
        EPIDRIVER_PANLEFT,
        EPIDRIVER_PANRIGHT,
        EPIDRIVER_TILTUP,
        EPIDRIVER_TILTDOWN,
        EPIDRIVER_ZOOMIN,
        EPIDRIVER_ZOOMOUT,
        EPIDRIVER_FOCUSIN,
        EPIDRIVER_FOCUSOUT,
        EPIDRIVER_APP_WINDOW_HANDLE,
        EPIDRIVER_CONTRAST,
        EPIDRIVER_BRIGHTNESS,
        EPIDRIVER_HUE,
        EPIDRIVER_SATURATION,
        EPIDRIVER_HAS_SETTINGS_DLG,
        EPIDRIVER_CAN_RESET_SETTINGS,
        EPIDRIVER_CLEAR,
        EPIDRIVER_SHOW_HIDE,
        EPIDRIVER_AUTOFOCUS
    }

    public enum EPIEventType
    {
        EPIEVENT_DEVICE_CONNECTION_LOST,
        EPIEVENT_DEVICE_IMAGE_CAPTURED
    }

    public interface EPIEvent
    {
        EPIEventType Event { get; set; }
        Guid Source { get; set; }
        object Info { get; set; }
    }

    public class EPIEventClass : EPIEvent
    {
        public EPIEventType Event { get; set; }
        public Guid Source { get; set; }
        public object Info { get; set; }
    }

    public interface EPIDeviceInfo
    {
        string Manufacturer { get; set; }
        string Model { get; set; }
        string SerialNumber { get; set; }
        string SoftwareVersion { get; set; }
        string FirmwareVersion { get; set; }
        string IPAddress { get; set; }
    }

    public class EPIDeviceInfoClass : EPIDeviceInfo
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string SoftwareVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string IPAddress { get; set; }
    }

    // Handed to a driver by the host in InitDevice.
    public interface IEPICaptureCallback
    {
        void Capture();
    }

    public interface IEPICaptureCallback2 : IEPICaptureCallback
    {
        void CaptureEvent(EPIEvent e);
    }

    // What the host calls on a capture driver.
    public interface IEPICaptureDriver
    {
        void Capture(int lDeviceInfo);
        void CaptureUI(int lDeviceInfo, int hwndParent, string stCaption, bool fCropImage);
        void CloseDevice(int lDeviceInfo);
        int DeviceCount { get; }
        object DriverExtraData { set; }
        string DriverName { get; }
        string DriverNameShort { get; }
        object GetImage(int lDeviceInfo, int index);
        void Hide(int lDeviceInfo);
        int InitDevice(string bstrDeviceName, int hWnd, IEPICaptureCallback pCallback);
        void Show(int lDeviceInfo);
        string get_About(EPICapAbout aboutWhat);
        bool get_IsDriverCapable(int lDeviceInfo, EPIDriverCapabilities devCap);
        EPIDeviceInfo DeviceInfo { get; }
    }
}
