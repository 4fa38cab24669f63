/*
 * Connects an Android phone to a paired headset over a classic Bluetooth RFCOMM socket and moves
 * raw bytes both ways, implementing IBluetooth for the Xamarin.Forms DependencyService. Init must
 * supply an activity before construction, because the constructor registers this object for
 * device-found and bond-state broadcasts. A search checks bonded devices and raises DeviceFound.
 * ConnectDevice then bonds if needed, and a bonded device is connected on a worker thread that
 * raises DeviceReady or DeviceConnectFailed. StartReceiveData then reads on another thread and
 * raises DeviceDataReceived, reassembling frames while App.IsUpdate is set. The socket, streams,
 * CurDevice and isConnected are shared by these threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Bluetooth;
using Android.Content;
using Android.Runtime;
using EarPhone.Bluetooth;
using Java.Util;
using Debug = System.Diagnostics.Debug;
using Xamarin.Forms;
using Net.Galvonix.Utility;
using Android.Media;

[assembly: Dependency(typeof(EarPhone.Droid.Bluetooth))]

namespace EarPhone.Droid
{
    public class Bluetooth : BroadcastReceiver, IBluetooth
    {
        public event EventHandler SearchingStarted;
        private int searchTimeOut = 20;
        public event EventHandler SearchTimeOut;
        private int curSearchTime = 0;
        public event EventHandler<BluetoothScanEventArgs> DeviceFound;
        public event EventHandler<BluetoothDeviceEventArgs> DeviceConnectFailed;
        public event EventHandler<BluetoothDeviceEventArgs> DeviceReady;
        public event EventHandler<BluetoothDeviceEventArgs> DeviceDisconnected;
        public event EventHandler<BluetoothDeviceDataEventArgs> DeviceDataReceived;
        public String CurrentDeviceKey
        {
            get
            {
                // Null until ConnectDevice has set CurDevice.
                return CurDevice?.Address;
            }
        }

        public BluetoothLESimpleDevice DeviceClass { get; set; }
        public bool IsBluetoothOn
        {
            get
            {
                return mBluetoothAdapter.IsEnabled;
            }
        }

        public bool IsSearching
        {
            get
            {
                if (mBluetoothAdapter != null)
                {
                    return mBluetoothAdapter.IsDiscovering;
                }
                return false;
            }
        }

        public string BluetoothDeviceNameFilter { get; set; }
        public BluetoothDevice CurDevice { get; set; }

        protected BluetoothAdapter mBluetoothAdapter = null;
        protected BroadcastReceiver bluetoothScanResultReceiver = null;


        /// <summary>
        /// Request code passed to StartActivityForResult when asking the user to turn Bluetooth on.
        /// </summary>
        public const int EnableBluetoothRequest = 235;
        /// <summary>
        /// MessagingCenter message name that triggers OnBluetoothEnabled; the sender must be an
        /// Android.App.Activity to match the subscription.
        /// </summary>
        public const string EnableBluetoothSuccess = "BluetoothEnabled";

        public BluetoothSocket socket;

        public System.IO.Stream inputStream;
        public System.IO.Stream outputStream;

        Thread receiveThread;

        /// <summary>
        /// Set true by connect only once both streams exist. It is cleared on a connect, read or
        /// write exception and by DisconnectDevice. SendDataToDevice, StartReceiveData and
        /// OnDeviceBonded all check it first.
        /// </summary>
        bool isConnected = false;
        /// <summary>
        /// Static and shared by all instances; used to register this receiver and to start the
        /// enable-Bluetooth request.
        /// </summary>
        static Android.App.Activity _activity;

        private AudioManager audioManager;
		

        /// <summary>
        /// Must be called before the first instance is created, otherwise the constructor throws.
        /// </summary>
        public static void Init(Android.App.Activity activity)
        {          
            _activity = activity;
        }

        public Bluetooth()
        {
            mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (_activity == null)
            {
                throw new Exception("Bluetooth not initialized!");
            }
          

            IntentFilter scanResultFilter = new IntentFilter();
            scanResultFilter.AddAction(BluetoothDevice.ActionFound);
            scanResultFilter.AddAction(BluetoothDevice.ActionBondStateChanged);

            // From here on OnReceive gets ActionFound and ActionBondStateChanged, and
            // ConnectDevice relies on the bond-state broadcast to continue after CreateBond.
            _activity.RegisterReceiver(this, scanResultFilter);

            // Lets the search resume after SearchForDevices had to ask the user to enable
            // Bluetooth.
            MessagingCenter.Subscribe<Android.App.Activity>(this, EnableBluetoothSuccess, OnBluetoothEnabled);

        }
		

        /// <summary>
        /// Runs on its own thread from OnDeviceBonded, and socket.Connect blocks until it succeeds
        /// or fails. Any earlier socket and streams are closed first so that stale handles are not
        /// reused.
        /// </summary>
        public void connect()
        {  
            if (socket != null)
            {
                socket.Close();
            }

            if (inputStream != null)
            {
                inputStream.Close();
                inputStream = null;
            }

            if (outputStream != null)
            {
                outputStream.Close();
                outputStream = null;
            }     

            // Needs CurDevice set by ConnectDevice; the insecure RFCOMM socket is addressed by a
            // fixed service UUID and is not connected until socket.Connect below.
            socket = CurDevice.CreateInsecureRfcommSocketToServiceRecord(UUID.FromString("00001101-0000-1000-8000-00805F9B34FB"));

            try
            {
                // On failure the socket just created is closed and DeviceConnectFailed is raised;
                // there is no retry.
                socket.Connect(); 
            }
            catch
            {
                System.Console.WriteLine("bluetooth socket connect fail");
                socket.Close();

                DeviceConnectFailed?.Invoke(this, new BluetoothDeviceEventArgs(CurDevice.Address));
                isConnected = false;
                return;
            }

            inputStream = socket.InputStream;
            outputStream = socket.OutputStream;

            if (inputStream != null && outputStream != null)
            {
                System.Console.WriteLine("bluetooth socket ready");

                isConnected = true;

                // Raised on the connect worker thread, so handlers run there and not on the UI
                // thread.
                DeviceReady?.Invoke(this, new BluetoothDeviceEventArgs(CurDevice.Address));

                // When the A2DP audio profile is not connected this only logs; the socket stays
                // open either way.
                if (mBluetoothAdapter.GetProfileConnectionState(ProfileType.A2dp) != ProfileState.Connected)
                {
                    System.Console.WriteLine("mBluetoothAdapter.GetProfileProxy");
                }
            }
            else
            {
                System.Console.WriteLine("bluetooth socket i/o stream not created");

                isConnected = false;
            }
        }

        /// <summary>
        /// Capacity of packet; scanStream stops appending once a frame reaches this length.
        /// </summary>
        const int MAX_PACKET_LENGTH = Gaia.MAX_PACKET;

        /// <summary>
        /// Reassembly state lives in fields, so a frame split across reads continues where the
        /// previous scanStream call stopped; packet_length 0 means no frame is in progress.
        /// </summary>
        byte[] packet = new byte[MAX_PACKET_LENGTH];
        private int packet_length = 0;
        /// <summary>
        /// Holds Gaia.MAX_PAYLOAD until the payload-length byte of the current frame sets the real
        /// total.
        /// </summary>
        private int expected = Gaia.MAX_PAYLOAD;
        /// <summary>
        /// Flags byte of the frame being built; its FLAG_CHECK bit adds one trailing byte to
        /// expected.
        /// </summary>
        private int flags = 0;
        private int lastPacketIndex = 0;
        /// <summary>
        /// Read loop for the thread started by StartReceiveData. It runs until the socket or stream
        /// is gone, a read throws, or a read returns zero or less.
        /// </summary>
        void receive()
        {
            byte[] buffer = new byte[1024];

            int bytes = 0;

          
            while ( socket != null && socket.IsConnected && inputStream != null && inputStream.CanRead)
            {
                try
                {
                    bytes =inputStream.Read(buffer, 0, 1024);
                }
                catch
                {                 
                    // A read exception counts as a lost link: the flag is cleared and
                    // DeviceDisconnected is raised using CurDevice's address.
                    isConnected = false;
                    System.Console.WriteLine("socket被断开");
                    DeviceDisconnected?.Invoke(this, new BluetoothDeviceEventArgs(CurDevice.Address));
                    return;
                }
                if (bytes > 0)
                {
                    // App.IsUpdate chooses the framing. While it is true, bytes go to scanStream,
                    // which raises one event per complete frame. Otherwise each read is raised as
                    // it arrived and may hold part of a message or several messages.
                    if (App.IsUpdate)
                    {
                        scanStream(buffer, bytes);
                    }
                    
                    else
                    {
                        LogUtility.WriteLineWithTime("bluetooth recv data: length=" + bytes.ToString() + ", content=" + Net.Galvonix.CSL.CSLUtility.ToHexString(buffer, 0, bytes, " "));

                        var data = new byte[bytes];
                        Array.Copy(buffer, data, bytes);

                        DeviceDataReceived?.Invoke(this, new BluetoothDeviceDataEventArgs(CurDevice.Address, data));
                    }


                }
                else
                {
                    // A zero-length read ends the thread without raising DeviceDisconnected or
                    // clearing isConnected.
                    System.Console.Write("bluetooth receiving error, bytes=" + bytes.ToString());
                    return;
                }
            }
            // Reached when the loop condition fails, for example after the socket is closed; only
            // a log line is written.
            System.Console.WriteLine("连接被断开");


        }
        /// <summary>
        /// Bytes before a Gaia.SOF byte are dropped, then bytes are appended to packet until its
        /// length equals expected, when a copy is raised and the state is reset. Example: a
        /// payload-length byte of 4 with FLAG_CHECK set in flags gives expected = 4 +
        /// Gaia.OFFS_PAYLOAD + 1, so the frame is raised once that many bytes, SOF included, are
        /// stored.
        /// </summary>
        void scanStream(byte[] buffer, int length)
        {

            




            LogUtility.WriteLineWithTime("bluetooth recv data: length=" + length.ToString() + ", content=" + Net.Galvonix.CSL.CSLUtility.ToHexString(buffer, 0, length, " "));
                // Counts, for the log, the frame bytes completed in this buffer, so it restarts at
                // each call.
                lastPacketIndex = 0;
                for (int i = 0; i < length; i++)
                {

                    // Construct the packet if it's begun already
                    if (packet_length > 0 && packet_length < MAX_PACKET_LENGTH)
                    {

                        // An SOF byte inside a frame is stored as data because this branch is
                        // tried first. If packet_length reaches MAX_PACKET_LENGTH without matching
                        // expected, this branch is skipped and bytes are dropped until another
                        // Gaia.SOF starts a new frame.
                        packet[packet_length] = buffer[i];

                        if (packet_length == Gaia.OFFS_FLAGS)
                        {
                            flags = buffer[i];
                        }
                        else if (packet_length == Gaia.OFFS_PAYLOAD_LENGTH)
                        {
                            // Calculate the length the packet *should* be
                            expected = buffer[i] + Gaia.OFFS_PAYLOAD + ((flags & Gaia.FLAG_CHECK) != 0 ? 1 : 0);
                        }

                        packet_length += 1;

                        if (packet_length == expected)
                        {
                            LogUtility.WriteLineWithTime("bluetooth recv data: length=" + this.packet_length.ToString() + ", content=" + Net.Galvonix.CSL.CSLUtility.ToHexString(packet, 0, this.packet_length, " "));

                            var data = new byte[packet_length];
                            // The frame is copied from packet, where it was built, so a frame split
                            // across reads or preceded by other bytes comes out whole.
                            Array.Copy(packet, 0, data, 0, packet_length);

                            lastPacketIndex += packet_length;
                            Console.WriteLine("lastPacketIndex " + lastPacketIndex);
                            // Send it off for processing and reset
                            DeviceDataReceived?.Invoke(this, new BluetoothDeviceDataEventArgs(CurDevice.Address, data));
                            // Resetting here lets the next byte be matched against Gaia.SOF again,
                            // so several frames in one read are each raised.
                            packet_length = 0;
                            expected = Gaia.MAX_PAYLOAD;
                        }
                    }

                    // If we're scanning and just saw the start of a packet, store it as the first
                    // byte and build the rest from the next tick
                    else if (buffer[i] == Gaia.SOF)
                    {
                        packet[0] = buffer[i];
                        packet_length = 1;
                    }
                    
                }
        }

        /// <summary>
        /// Same loop and exit paths as receive, but with 20-byte reads and no frame reassembly;
        /// every read is raised as it arrived.
        /// </summary>
        void ReadBytesNormal()
        {
            byte[] buffer = new byte[20];

            int bytes = 0;


            while (socket != null && socket.IsConnected && inputStream != null && inputStream.CanRead)
            {
                try
                {
                    bytes = inputStream.Read(buffer, 0, 20);

                }
                catch
                {
                    isConnected = false;
                    System.Console.WriteLine("socket被断开");
                    DeviceDisconnected?.Invoke(this, new BluetoothDeviceEventArgs(CurDevice.Address));
                    return;
                }
                if (bytes > 0)
                {
                    LogUtility.WriteLineWithTime("bluetooth recv data: length=" + bytes.ToString() + ", content=" + Net.Galvonix.CSL.CSLUtility.ToHexString(buffer, 0, bytes, " "));

                    var data = new byte[bytes];
                    Array.Copy(buffer, data, bytes);

                    DeviceDataReceived?.Invoke(this, new BluetoothDeviceDataEventArgs(CurDevice.Address, data));

                }
                else
                {
                    System.Console.Write("bluetooth receiving error, bytes=" + bytes.ToString());
                    return;
                }
            }

            System.Console.WriteLine("连接被断开");
        }

        //搜索蓝牙设备
        public void SearchForDevices()
        {
            // When Bluetooth is off, the system enable request is started and the search resumes
            // only through the EnableBluetoothSuccess message.
            if (!mBluetoothAdapter.IsEnabled)
            {
                System.Console.WriteLine("bluetooth not enabled");

                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                _activity.StartActivityForResult(enableBtIntent, EnableBluetoothRequest);
                return;
            }
            StartSearch();
            
        }

        void OnBluetoothEnabled(Android.App.Activity sender)
        {
            System.Console.WriteLine("bluetooth enabled");

            StartSearch();
        }

        /// <summary>
        /// Starts no discovery and looks only at bonded devices. It raises DeviceFound for the
        /// first device whose name equals BluetoothDeviceNameFilter, but only while the
        /// adapter-wide A2DP state is connected. Otherwise it raises SearchTimeOut at once. A null
        /// filter matches nothing, so that case also ends in SearchTimeOut.
        /// </summary>
        void StartSearch()
        {
            SearchingStarted?.Invoke(this, EventArgs.Empty);
          

            ICollection<BluetoothDevice> list = mBluetoothAdapter.BondedDevices;

            System.Console.WriteLine("list = " + list.Count);

            if (list.Count > 0)
            {
                foreach (BluetoothDevice device in list)
                {
                    if (BluetoothDeviceNameFilter != null && BluetoothDeviceNameFilter.Equals(device.Name) && device.BondState == Bond.Bonded && mBluetoothAdapter.GetProfileConnectionState(ProfileType.A2dp) == ProfileState.Connected)
                    {
                        System.Console.WriteLine("bonded device name " + device.Name + ", addr=" + device.Address);

                        DeviceFound?.Invoke(this, new BluetoothScanEventArgs(device.Address, device.Name));
                        return;
                    }
                }
            }

            System.Console.WriteLine("time out,not found bonded device.");
            SearchTimeOut?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// deviceKey is a hardware address as reported by DeviceFound. A bonded device connects at
        /// once. An unbonded one starts pairing, and OnReceive continues when the bond completes. A
        /// device still bonding matches neither case and waits for that broadcast.
        /// </summary>
        public void ConnectDevice(string deviceKey)
        {
            CurDevice = mBluetoothAdapter.GetRemoteDevice(deviceKey);

            switch (CurDevice.BondState)
            {
                case Bond.None:
                    {
                        System.Console.WriteLine("bluetooth not bonded with device: " + deviceKey);

                        CurDevice.CreateBond();
                    }
                    break;
                case Bond.Bonded:
                    {
                        System.Console.WriteLine("bluetooth device already bonded: " + deviceKey);

                        OnDeviceBonded();
                    }
                    break;
            }
        }

        public bool IsDeviceConnected()
        {
            return isConnected;
        }

        /// <summary>
        /// Uses CurDevice's address for the event, so ConnectDevice must have run first; the socket
        /// reference is kept and closed again by the next connect.
        /// </summary>
        public void DisconnectDevice()
        {
            if (socket != null)
                socket.Close();
            if (outputStream != null)
                outputStream.Close();
            if (inputStream != null)
                inputStream.Close();

            outputStream = null;
            inputStream = null;
            isConnected = false;

            DeviceDisconnected?.Invoke(this, new BluetoothDeviceEventArgs(CurDevice.Address));
        }

        /// <summary>
        /// Does nothing while connected, so a repeated bond broadcast or ConnectDevice does not
        /// replace a live socket; otherwise connect runs on a new thread because socket.Connect
        /// blocks.
        /// </summary>
        private void OnDeviceBonded()
        {
            if (isConnected)
            {
                return;
            }
            new Thread(new ThreadStart (connect)).Start() ;
        }

      

        /// <summary>
        /// When the A2DP profile proxy connects, calls the proxy's connect(BluetoothDevice) method
        /// through Java reflection for the device given at construction; disconnection only logs.
        /// </summary>
        class MyBluetoothProfileServiceListener : Java.Lang.Object, IBluetoothProfileServiceListener
        {
            BluetoothDevice curDevice;
            public MyBluetoothProfileServiceListener(BluetoothDevice device)
            {
                curDevice = device;
            }

            public void OnServiceConnected([GeneratedEnum]ProfileType profile, IBluetoothProfile proxy)
            {
                System.Console.WriteLine("==================================OnServiceConnected");

                var classType = Java.Lang.Class.FromType(typeof(BluetoothA2dp));
                var methodPair = classType.GetDeclaredMethod("connect", Java.Lang.Class.FromType(typeof(BluetoothDevice)));
                methodPair.Invoke((Java.Lang.Object)proxy,curDevice);
            }

            public void OnServiceDisconnected([GeneratedEnum]ProfileType profile)
            {
                System.Console.WriteLine("===================OnServiceDisconnected");

            }
        }

        /// <summary>
        /// Writes the whole array synchronously on the caller's thread. It returns false without
        /// writing when not connected or when there is no output stream. A write exception marks
        /// the link lost, raises DeviceDisconnected and returns false.
        /// </summary>
        public bool SendDataToDevice(byte[] data)
        {
            if (!isConnected)
            {
                System.Console.WriteLine("bluetooth data not sent, not connected");

                return false;
            }

            if (outputStream == null)
            {
                System.Console.WriteLine("bluetooth data not sent, output stream is null");

                return false;
            }


            LogUtility.WriteLineWithTime("bluetooth send data: length=" + data.Length.ToString() + ", content=" + Net.Galvonix.CSL.CSLUtility.ToHexString(data, 0, data.Length, " "));

                       
                try
            {
                outputStream.Write(data, 0, data.Length);
            }
            catch
            {

                System.Console.WriteLine("连接已断开.发送数据失败");
                isConnected = false;
                DeviceDisconnected?.Invoke(this, new BluetoothDeviceEventArgs(CurDevice.Address));

                return false;

            }

            return true;
        }

        /// <summary>
        /// Call after DeviceReady, since it only logs unless isConnected is set; a new receive
        /// thread starts when none exists or the previous one is not in the Running state.
        /// </summary>
        public void StartReceiveData()
        {
            if (isConnected)
            {
                if (receiveThread == null || receiveThread.ThreadState != ThreadState.Running)
                {
                    receiveThread = new Thread(new ThreadStart(receive));
                    receiveThread.Start();
                }
                else
                {
                    System.Console.WriteLine("bluetooth start receiving failed, thread already running");
                }
            }
            else
            {
                System.Console.WriteLine("bluetooth start receiving failed, not connected");
            }
        }

        /// <summary>
        /// Cancels adapter discovery only if it is running, and logs the outcome.
        /// </summary>
        public void StopSearching()
        {
            if (mBluetoothAdapter.IsDiscovering)
            {
                bool stopped = mBluetoothAdapter.CancelDiscovery();

                if(stopped)
                {
                    System.Console.WriteLine("bluetooth stopped searching");
                }
                else
                {
                    System.Console.WriteLine("bluetooth stop searching failed");
                }
            }
            else
            {
                System.Console.WriteLine("bluetooth stop searching failed, not searching");
            }
        }

        /// <summary>
        /// Device-found broadcasts pass when the filter is null or equals the device name, the
        /// reverse of StartSearch, where a null filter matches nothing. Bond-state broadcasts count
        /// only for CurDevice's address, and reaching Bonded continues ConnectDevice through
        /// OnDeviceBonded.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            String action = intent.Action;

            if (BluetoothDevice.ActionFound.Equals(action))
            {
                BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

                System.Console.WriteLine("bluetooth found device: addr=" + device.Address + ", name=" + device.Name);

                if (BluetoothDeviceNameFilter != null && !BluetoothDeviceNameFilter.Equals(device.Name))
                {
                    return;
                }

                DeviceFound?.Invoke(this, new BluetoothScanEventArgs(device.Address, device.Name));
            }
            else if (BluetoothDevice.ActionBondStateChanged.Equals(action))
            {
                BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

                if (CurDevice != null)
                {
                    if (device.Address == CurDevice.Address)
                    {
                        System.Console.WriteLine("bluetooth device bond state changed: " + device.BondState.ToString());

                        if (device.BondState == Bond.Bonded)
                        {
                            OnDeviceBonded();
                        }
                    }
                }
                else
                {
                    System.Console.WriteLine("bluetooth device bond state change while CurDevice is null");
                }
            }
        }
    }
}
