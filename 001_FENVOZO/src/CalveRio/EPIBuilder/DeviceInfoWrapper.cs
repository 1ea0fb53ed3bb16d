/*
 * Holds one EPIDeviceInfo describing a capture device. It stays null until SetDeviceInfo builds a
 * new object from six strings and fills it, and each call replaces the previous object.
 */
using System;
using CalveRio.EPIBuilder;
using EPIBUILDER;

namespace CalveRio.EPIBuilder
{
    public class DeviceInfoWrapper
    {
        public EPIDeviceInfo DeviceInfo { get; private set; }

        public DeviceInfoWrapper()
        {
            this.DeviceInfo = null;
        }

        public void SetDeviceInfo(string stManufacturer, string stModel, string stSerialNumber, string stSoftwareVersion, string stFirmwareVersion, string stIPAddress)
        {
            try
            {
                this.DeviceInfo = new EPIDeviceInfoClass();
                this.DeviceInfo.Manufacturer = stManufacturer;
                this.DeviceInfo.Model = stModel;
                this.DeviceInfo.SerialNumber = stSerialNumber;
                this.DeviceInfo.SoftwareVersion = stSoftwareVersion;
                this.DeviceInfo.FirmwareVersion = stFirmwareVersion;
                this.DeviceInfo.IPAddress = stIPAddress;
            }
            catch (Exception)
            {
                // Any exception while creating or filling the object leaves DeviceInfo null rather
                // than half-filled, so callers test for null to detect failure.
                this.DeviceInfo = null;
            }
        }
    }
}
