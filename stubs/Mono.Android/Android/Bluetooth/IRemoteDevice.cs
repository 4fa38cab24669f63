using System.IO;

namespace Android.Bluetooth
{
    /// <summary>
    /// Stand-in hook, not Android API: a device within reach of the stand-in phone's adapter
    /// (stubs/Headset implements it; stubs/Phone hands it to BluetoothAdapter.AddRemoteDevice).
    /// </summary>
    public interface IRemoteDevice
    {
        string Name { get; }
        string Address { get; }
        /// <summary>Switched on: reachable, bonded and A2DP-connected.</summary>
        bool IsOn { get; }
        /// <summary>
        /// Opens an RFCOMM link and returns the phone's end of it: what the phone writes reaches
        /// the device, and the device's replies are read from it. Throws IOException when the
        /// device is off. A read on the returned stream throws IOException once the device drops
        /// the link; the device stops serving it once the phone closes it.
        /// </summary>
        Stream Connect();
    }
}
