/*
 * Event arguments carrying only a device key, fixed at construction; the parameterless constructor
 * leaves it null.
 */
using System;

namespace EarPhone.Bluetooth
{
    public class BluetoothDeviceEventArgs : EventArgs
    {
        public BluetoothDeviceEventArgs()
        {
        }

        public BluetoothDeviceEventArgs(string deviceKey)
        {
            DeviceKey = deviceKey;
        }

        public string DeviceKey
        {
            get;
            private set;
        }
    }
}
