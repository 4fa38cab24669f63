/*
 * Event arguments that pair a device key with a byte array; both values are set only by the
 * two-argument constructor.
 */
using System;
using Android.OS;

namespace EarPhone.Bluetooth
{
    public class BluetoothDeviceDataEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves DeviceKey and Data null.
        /// </summary>
        public BluetoothDeviceDataEventArgs()
        {
        }

        public BluetoothDeviceDataEventArgs(string deviceKey, byte[] data)
        {
            DeviceKey = deviceKey;
            Data = data;
        }

        public string DeviceKey { get; private set; }
        public byte[] Data { get; private set; }
    }
}
