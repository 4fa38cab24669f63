/*
 * Event arguments carrying a device's key and name, set only by the two-argument constructor; the
 * parameterless constructor leaves both null.
 */
using System;
using Android.Widget;
using Android.Content;

namespace EarPhone.Bluetooth
{
    public class BluetoothScanEventArgs : EventArgs
    {
        public BluetoothScanEventArgs()
        {
        }

        public string DeviceKey { get; private set; }
        public string DeviceName { get; private set; }

        public BluetoothScanEventArgs(string deviceKey, string deviceName)
        {
            DeviceKey = deviceKey;
            DeviceName = deviceName;
        }
    }
}
