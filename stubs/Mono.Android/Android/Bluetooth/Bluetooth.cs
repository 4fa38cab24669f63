// Stand-in for Android.Bluetooth (Mono.Android): the phone's adapter, bonded devices and A2DP
// state, bonding, and RFCOMM sockets whose streams reach the stand-in devices (IRemoteDevice).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;

namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12,
    }

    public enum ProfileType
    {
        A2dp = 2,
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
    }

    public interface IBluetoothProfile
    {
    }

    public interface IBluetoothProfileServiceListener
    {
        void OnServiceConnected(ProfileType profile, IBluetoothProfile proxy);
        void OnServiceDisconnected(ProfileType profile);
    }

    public sealed class BluetoothA2dp : Java.Lang.Object, IBluetoothProfile
    {
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionConnectionStateChanged = "android.bluetooth.adapter.action.CONNECTION_STATE_CHANGED";
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public const string ExtraConnectionState = "android.bluetooth.adapter.extra.CONNECTION_STATE";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";
        public const int StateDisconnected = 0;
        public const int StateConnecting = 1;
        public const int StateConnected = 2;
        public const int StateDisconnecting = 3;
        public const int StateOff = 10;
        public const int StateOn = 12;

        readonly Dictionary<string, BluetoothDevice> devices = new Dictionary<string, BluetoothDevice>();

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled { get; private set; } = true;
        public bool IsDiscovering => false;

        /// <summary>Stand-in hook: a device in reach, bonded with the phone.</summary>
        public void AddRemoteDevice(IRemoteDevice remote)
        {
            lock (devices)
            {
                devices[remote.Address] = new BluetoothDevice(remote.Address, remote) { BondState = Bond.Bonded };
            }
        }

        /// <summary>Stand-in hook: switches the adapter, telling the receivers as Android does.</summary>
        public void SetEnabled(Context context, bool enabled)
        {
            // The adapter switches at once with a single broadcast in this stub; Android first
            // passes through the turning-on or turning-off states, broadcasting each, and also
            // adds the previous state as an extra.
            IsEnabled = enabled;
            context?.SendBroadcast(new Intent(ActionStateChanged).PutExtra(ExtraState, enabled ? StateOn : StateOff));
        }

        /// <summary>
        /// Always false in this stub, where discovery never runs; Android returns true when the
        /// cancel request is accepted.
        /// </summary>
        public bool CancelDiscovery() => false;

        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                lock (devices)
                {
                    return IsEnabled ? devices.Values.Where(d => d.BondState == Bond.Bonded).ToList() : new List<BluetoothDevice>();
                }
            }
        }

        public BluetoothDevice GetRemoteDevice(string address)
        {
            lock (devices)
            {
                // No address check in this stub; Android throws IllegalArgumentException for an
                // address that is not six colon-separated hex bytes.
                if (!devices.TryGetValue(address, out var device))
                {
                    device = devices[address] = new BluetoothDevice(address, null);
                }
                return device;
            }
        }

        public ProfileState GetProfileConnectionState(ProfileType profile)
        {
            lock (devices)
            {
                // The profile argument is ignored in this stub: any bonded device that is switched
                // on makes the result Connected, while Android reports the state of the asked
                // profile only.
                return IsEnabled && devices.Values.Any(d => d.BondState == Bond.Bonded && d.Remote.IsOn) ? ProfileState.Connected : ProfileState.Disconnected;
            }
        }

        internal void OnLinkLost(BluetoothDevice device)
        {
            var intent = new Intent(ActionConnectionStateChanged).PutExtra(ExtraConnectionState, StateDisconnected).PutExtra(BluetoothDevice.ExtraDevice, device);
            Android.App.Activity.Current?.SendBroadcast(intent);
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        internal readonly IRemoteDevice Remote;

        internal BluetoothDevice(string address, IRemoteDevice remote)
        {
            Address = address;
            Remote = remote;
        }

        public string Address { get; }
        public string Name => Remote?.Name;
        public Bond BondState { get; internal set; } = Bond.None;

        public bool CreateBond()
        {
            if (Remote == null || !Remote.IsOn)
            {
                return false;
            }
            // Bonding completes at once in this stub, with one broadcast that carries only the
            // device; Android bonds asynchronously, and its broadcasts also carry the new and
            // previous bond states.
            BondState = Bond.Bonded;
            Android.App.Activity.Current?.SendBroadcast(new Intent(ActionBondStateChanged).PutExtra(ExtraDevice, this));
            return true;
        }

        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid)
        {
            return new BluetoothSocket(this, uuid);
        }
    }

    public sealed class BluetoothSocket : Java.Lang.Object
    {
        static readonly Java.Util.UUID SerialPort = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
        readonly BluetoothDevice device;
        readonly Java.Util.UUID uuid;
        Link link;

        internal BluetoothSocket(BluetoothDevice device, Java.Util.UUID uuid)
        {
            this.device = device;
            this.uuid = uuid;
        }

        public bool IsConnected => link != null && !link.Closed;
        public Stream InputStream => link;
        public Stream OutputStream => link;

        public void Connect()
        {
            if (device.Remote == null || !uuid.Equals(SerialPort) || !BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                throw new IOException("read failed, socket might closed or timeout");
            }
            link = new Link(device, device.Remote.Connect());
        }

        public void Close()
        {
            link?.Close();
        }

        /// <summary>The socket's streams: a read fails once either side closes; a drop by the device is broadcast.</summary>
        sealed class Link : Stream
        {
            readonly BluetoothDevice device;
            readonly Stream inner;
            internal bool Closed;

            public Link(BluetoothDevice device, Stream inner)
            {
                this.device = device;
                this.inner = inner;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int n;
                try
                {
                    n = Closed ? 0 : inner.Read(buffer, offset, count);
                }
                catch (IOException)
                {
                    if (!Closed)
                    {
                        Closed = true;
                        BluetoothAdapter.DefaultAdapter.OnLinkLost(device);
                    }
                    throw;
                }
                if (n <= 0)
                {
                    throw new IOException("bt socket closed, read return: -1");
                }
                return n;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (Closed)
                {
                    throw new IOException("socket closed");
                }
                inner.Write(buffer, offset, count);
            }

            public override void Close()
            {
                if (!Closed)
                {
                    Closed = true;
                    inner.Close();
                }
            }

            public override bool CanRead => !Closed;
            public override bool CanWrite => !Closed;
            public override bool CanSeek => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
