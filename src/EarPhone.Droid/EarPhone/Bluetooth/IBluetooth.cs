/*
 * Platform-neutral contract for finding one Bluetooth device, connecting to it by a string key and
 * exchanging raw bytes with it. Results such as readiness, failure, received data and
 * disconnection come back through the events rather than return values, so callers subscribe
 * before searching or connecting.
 */
using System;

namespace EarPhone.Bluetooth
{
    public interface IBluetooth
    {
        event EventHandler SearchingStarted;
        event EventHandler SearchTimeOut;
        event EventHandler<BluetoothScanEventArgs> DeviceFound;
        event EventHandler<BluetoothDeviceEventArgs> DeviceConnectFailed;
        event EventHandler<BluetoothDeviceEventArgs> DeviceReady;
        event EventHandler<BluetoothDeviceEventArgs> DeviceDisconnected;
        event EventHandler<BluetoothDeviceDataEventArgs> DeviceDataReceived;

        BluetoothLESimpleDevice DeviceClass { get; set; }
        string CurrentDeviceKey { get; }
        bool IsBluetoothOn { get; }
        bool IsSearching { get; }
        string BluetoothDeviceNameFilter { get; set; }

        void SearchForDevices();
        void StopSearching();
        bool IsDeviceConnected();
        void ConnectDevice(string deviceKey);
        void DisconnectDevice();
        bool SendDataToDevice(Byte[] data);
        void StartReceiveData();

    }
}
