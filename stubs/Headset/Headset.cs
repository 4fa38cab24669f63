// Headset stand-in (a device that cannot be had here): the headphones, models 83 and 85, that the app drives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Bluetooth;

namespace Headset
{
    /// <summary>
    /// A headset within reach of the stand-in phone. It answers the app's commands and the GAIA
    /// upgrade from its own state, and logs what it hears, says and stores.
    /// </summary>
    public class Headset : IRemoteDevice
    {
        /* GAIA framing: SOF, version, flags, payload length, vendor BE16, command BE16, payload,
           then a checksum byte when bit 0 of the flags is set. */
        private const int OFFS_PAYLOAD = 8;
        private const int FLAG_CHECK = 0x01;
        private const int VENDOR = 0x000A;
        private const int ACK_FLAG = 0x8000;

        /* The app's own commands travel as this GAIA command; the reply is its ack. */
        private const int COMMAND_APP = 0x021A;
        private const int COMMAND_VM_UPGRADE_CONNECT = 1600;
        private const int COMMAND_VM_UPGRADE_DISCONNECT = 1601;
        private const int COMMAND_VM_UPGRADE_CONTROL = 1602;
        private const int COMMAND_REGISTER_NOTIFICATION = 0x4001;
        private const int COMMAND_CANCEL_NOTIFICATION = 0x4002;
        private const int COMMAND_EVENT_NOTIFICATION = 0x4003;
        private const byte EVENT_VMU_PACKET = 0x12;

        /* App commands (first payload byte). */
        private const byte WRITE_NODE = 0x01;
        private const byte READ_NODE = 0x02;
        private const byte SELECT_MODE = 0x03;
        private const byte READ_STATUS = 0x04;
        private const byte WRITE_STATUS = 0x05;
        private const byte CHECK_CONNECTION = 0x06;
        private const byte SAVE_CHANGES = 0x07;
        private const byte READ_SETTINGS = 0x08;
        private const byte WRITE_SETTINGS = 0x09;
        private const byte FACTORY_RESET = 0x0A;
        private const byte READ_FIRMWARE_VERSION = 0x0B;

        /* Upgrade opcodes (VMU packets: opcode, BE16 length, data). */
        private const byte UPDATE_START_REQ = 1;
        private const byte UPDATE_START_CFM = 2;
        private const byte UPDATE_DATA_BYTES_REQ = 3;
        private const byte UPDATE_DATA = 4;
        private const byte UPDATE_ABORT_REQ = 7;
        private const byte UPDATE_ABORT_CFM = 8;
        private const byte UPDATE_TRANSFER_COMPLETE_IND = 11;
        private const byte UPDATE_TRANSFER_COMPLETE_RES = 12;
        private const byte UPDATE_COMMIT_CFM = 16;
        private const byte UPDATE_COMPLETE_IND = 18;
        private const byte UPDATE_SYNC_REQ = 19;
        private const byte UPDATE_SYNC_CFM = 20;
        private const byte UPDATE_START_DATA_REQ = 21;
        private const byte UPDATE_IS_VALIDATION_DONE_REQ = 22;
        private const byte UPDATE_IS_VALIDATION_DONE_CFM = 23;
        private const byte UPDATE_ERROR_WARN_RES = 31;

        /* Resume points. */
        private const byte RESUME_DATA_TRANSFER = 0;
        private const byte RESUME_VALIDATION = 1;
        private const byte RESUME_TRANSFER_COMPLETE = 2;
        private const byte RESUME_COMMIT = 4;

        private const byte UPGRADE_PROTOCOL_VERSION = 1;
        /// <summary>
        /// The start confirmation always reports this fixed battery level. A real headset would
        /// report its own battery, which changes as it drains.
        /// </summary>
        private static readonly int BATTERY_MILLIVOLTS = 4000;
        private const int DATA_BYTES_PER_REQUEST = 240;
        private const int REBOOT_DROP_DELAY_MS = 300;
        private const int DATA_CHUNK_WRITE_MS = 60;
        private const int REBOOT_OFF_MS = 3000;

        private static readonly int[] DefaultFrequencies = { 31, 125, 500, 2000, 8000 };
        private static readonly int DefaultQ = 6144; // 1.5 * 4096

        private readonly object mLock = new object();
        private readonly List<Link> mLinks = new List<Link>();
        private bool mIsOn = true;
        private bool mRebooting;

        /* What the app can set. */
        private readonly Dictionary<byte, byte[]> mNodes = new Dictionary<byte, byte[]>();
        private int mEqMode;
        private int mEnvMode;
        private int mAmpLeft;
        private int mAmpRight;
        private int mAncLeft;
        private int mAncRight;
        private byte[] mSettings = new byte[4];
        private int mSaveCount;

        /* Firmware and upgrade. */
        private readonly int mModel;
        private int mFirmwareVersion;
        private byte mResumePoint = RESUME_DATA_TRANSFER;
        private byte[] mFileId = new byte[4];
        private List<byte> mImage = new List<byte>();
        private bool mValidationAnswered;

        public Headset(string name, string address)
        {
            Name = name;
            Address = address;
            mModel = ModelFromName(name);
            SetDefaults();
        }

        public string Name { get; private set; }

        public string Address { get; private set; }

        public bool IsOn
        {
            get
            {
                lock (mLock)
                {
                    return mIsOn;
                }
            }
        }

        public Stream Connect()
        {
            Link link = new Link();
            lock (mLock)
            {
                if (!mIsOn)
                    throw new IOException("headset " + Name + " is off");
                mLinks.Add(link);
            }
            Log("link opened");
            Thread thread = new Thread(() => Serve(link));
            thread.IsBackground = true;
            thread.Name = "headset " + Name;
            thread.Start();
            return link.PhoneEnd;
        }

        public void SwitchOff()
        {
            List<Link> dropped;
            lock (mLock)
            {
                mIsOn = false;
                mRebooting = false;
                dropped = DropLinks();
            }
            Log("switched off");
            LogDroppedLinks(dropped);
        }

        public void SwitchOn()
        {
            lock (mLock)
            {
                mIsOn = true;
                mRebooting = false;
            }
            Log("switched on");
        }

        private void SetDefaults()
        {
            mNodes.Clear();
            for (int i = 0; i < DefaultFrequencies.Length; i++)
            {
                byte key = (byte)(i + 1);
                mNodes[key] = new byte[]
                {
                    key,
                    (byte)(DefaultFrequencies[i] >> 8), (byte)DefaultFrequencies[i],
                    0x00, 0x00,
                    (byte)(DefaultQ >> 8), (byte)DefaultQ,
                };
            }
            mEqMode = 2;
            mEnvMode = 4;
            mAmpLeft = 7;
            mAmpRight = 7;
            mAncLeft = 0;
            mAncRight = 0;
            mSettings = new byte[] { 1, 1, 1, 1 };
        }

        /// <summary>
        /// The model number is the digits of the name, e.g. 83 for a name ending in "-83".
        /// </summary>
        private static int ModelFromName(string name)
        {
            int model = 0;
            foreach (char c in name ?? "")
            {
                if (c >= '0' && c <= '9')
                {
                    model = (model * 10 + (c - '0')) & 0xFFFF;
                }
            }
            return model;
        }

        /// <summary>
        /// Serves one link: gathers what the phone writes and answers each whole frame.
        /// </summary>
        private void Serve(Link link)
        {
            List<byte> pending = new List<byte>();
            while (true)
            {
                byte[] chunk = link.ReadFromPhone();
                if (chunk == null)
                    break;
                pending.AddRange(chunk);

                byte[] frame;
                while ((frame = NextFrame(pending)) != null)
                {
                    lock (mLock)
                    {
                        HandleFrame(link, frame);
                    }
                }
            }
            bool closedByPhone;
            lock (mLock)
            {
                closedByPhone = mLinks.Remove(link);
            }
            if (closedByPhone)
            {
                Log("link closed by the phone");
            }
        }

        /// <summary>
        /// Takes the first whole frame off the buffer, or null when none is complete yet. Bytes
        /// before a frame start (FF 01) are skipped.
        /// </summary>
        private static byte[] NextFrame(List<byte> pending)
        {
            while (pending.Count > 0 && (pending[0] != 0xFF || (pending.Count > 1 && pending[1] != 0x01)))
            {
                pending.RemoveAt(0);
            }
            if (pending.Count < 4)
                return null;
            int length = OFFS_PAYLOAD + pending[3] + ((pending[2] & FLAG_CHECK) != 0 ? 1 : 0);
            if (pending.Count < length)
                return null;
            byte[] frame = pending.GetRange(0, length).ToArray();
            pending.RemoveRange(0, length);
            return frame;
        }

        private void HandleFrame(Link link, byte[] frame)
        {
            Log("request " + Hex(frame));

            int vendor = (frame[4] << 8) | frame[5];
            int command = (frame[6] << 8) | frame[7];
            byte[] payload = new byte[frame[3]];
            Array.Copy(frame, OFFS_PAYLOAD, payload, 0, payload.Length);

            // Only the app's vendor is spoken here, and acks from the phone need no answer.
            if (vendor != VENDOR || (command & ACK_FLAG) != 0)
                return;

            switch (command)
            {
                case COMMAND_APP:
                    Send(link, Frame(command | ACK_FLAG, HandleAppCommand(payload)));
                    break;
                case COMMAND_VM_UPGRADE_CONTROL:
                    Send(link, Frame(command | ACK_FLAG, new byte[] { 0x00 }));
                    HandleVmuPacket(link, payload);
                    break;
                case COMMAND_VM_UPGRADE_CONNECT:
                case COMMAND_VM_UPGRADE_DISCONNECT:
                case COMMAND_REGISTER_NOTIFICATION:
                case COMMAND_CANCEL_NOTIFICATION:
                default:
                    Send(link, Frame(command | ACK_FLAG, new byte[] { 0x00 }));
                    break;
            }
        }

        /// <summary>
        /// Carries out one of the app's commands (Commands.cs) and returns the reply payload:
        /// status 00, the command, then any data.
        /// </summary>
        private byte[] HandleAppCommand(byte[] payload)
        {
            byte[] p = new byte[8];
            Array.Copy(payload, p, Math.Min(payload.Length, p.Length));
            byte command = p[0];
            List<byte> reply = new List<byte> { 0x00, command };

            switch (command)
            {
                case WRITE_NODE:
                    {
                        byte[] node = new byte[7];
                        Array.Copy(p, 1, node, 0, node.Length);
                        mNodes[node[0]] = node;
                        Log("stored node " + node[0].ToString("X2") + ": frequency " + ((node[1] << 8) | node[2]) +
                            ", gain " + (short)((node[3] << 8) | node[4]) + ", q " + ((node[5] << 8) | node[6]));
                    }
                    break;
                case READ_NODE:
                    {
                        // A node never stored has no data to read back.
                        byte[] node;
                        if (mNodes.TryGetValue(p[1], out node))
                        {
                            reply.AddRange(node);
                        }
                    }
                    break;
                case SELECT_MODE:
                    mEqMode = p[1];
                    Log("stored eq mode " + mEqMode);
                    break;
                case READ_STATUS:
                    reply.AddRange(new byte[]
                    {
                        (byte)mEqMode, (byte)mEnvMode, (byte)mAmpLeft, (byte)mAmpRight, (byte)mAncLeft, (byte)mAncRight
                    });
                    break;
                case WRITE_STATUS:
                    mEnvMode = p[3];
                    mAmpLeft = p[4];
                    mAmpRight = p[5];
                    mAncLeft = p[6];
                    mAncRight = p[7];
                    Log("stored status: env " + mEnvMode + ", amp " + mAmpLeft + "/" + mAmpRight +
                        ", anc " + mAncLeft + "/" + mAncRight);
                    break;
                case CHECK_CONNECTION:
                    break;
                case SAVE_CHANGES:
                    mSaveCount++;
                    Log("saved changes (save " + mSaveCount + ")");
                    break;
                case READ_SETTINGS:
                    reply.AddRange(mSettings);
                    break;
                case WRITE_SETTINGS:
                    mSettings = new byte[] { p[1], p[2], p[3], p[4] };
                    Log("stored settings: light sensor " + p[1] + ", touch " + p[2] +
                        ", auto shutdown " + p[3] + ", always on " + p[4]);
                    break;
                case FACTORY_RESET:
                    SetDefaults();
                    Log("factory reset: nodes, eq mode, status and settings back to defaults");
                    break;
                case READ_FIRMWARE_VERSION:
                    reply.AddRange(new byte[]
                    {
                        (byte)(mModel >> 8), (byte)mModel,
                        (byte)(mFirmwareVersion >> 8), (byte)mFirmwareVersion,
                        20, 1, 1, // built 2020-01-01
                    });
                    break;
            }
            return reply.ToArray();
        }

        /// <summary>
        /// Carries out one upgrade control packet; answers go out as VMU event notifications,
        /// after the ack the caller has sent.
        /// </summary>
        private void HandleVmuPacket(Link link, byte[] packet)
        {
            if (packet.Length < 3)
                return;
            byte opCode = packet[0];
            int length = Math.Min((packet[1] << 8) | packet[2], packet.Length - 3);
            byte[] data = new byte[length];
            Array.Copy(packet, 3, data, 0, length);

            switch (opCode)
            {
                case UPDATE_SYNC_REQ:
                    if (data.Length >= 4)
                    {
                        Array.Copy(data, mFileId, 4);
                    }
                    SendVmu(link, UPDATE_SYNC_CFM, new byte[]
                    {
                        mResumePoint, mFileId[0], mFileId[1], mFileId[2], mFileId[3], UPGRADE_PROTOCOL_VERSION
                    });
                    break;
                case UPDATE_START_REQ:
                    SendVmu(link, UPDATE_START_CFM, new byte[]
                    {
                        0x00, (byte)(BATTERY_MILLIVOLTS >> 8), (byte)BATTERY_MILLIVOLTS
                    });
                    break;
                case UPDATE_START_DATA_REQ:
                    mImage = new List<byte>();
                    mResumePoint = RESUME_DATA_TRANSFER;
                    SendDataBytesReq(link);
                    break;
                case UPDATE_DATA:
                    if (data.Length == 0)
                        break;
                    for (int i = 1; i < data.Length; i++)
                    {
                        mImage.Add(data[i]);
                    }
                    // A first data byte of 01 ends the transfer. The stub checks nothing in the
                    // image: it only sums the bytes for the log, and validation passes on the
                    // second request after one wait.
                    if (data[0] == 0x01)
                    {
                        long sum = 0;
                        foreach (byte b in mImage)
                        {
                            sum += b;
                        }
                        mResumePoint = RESUME_VALIDATION;
                        mValidationAnswered = false;
                        Log("stored image: " + mImage.Count + " bytes, byte sum " + sum);
                    }
                    else
                    {
                        SendDataBytesReq(link);
                    }
                    break;
                case UPDATE_IS_VALIDATION_DONE_REQ:
                    if (!mValidationAnswered)
                    {
                        // Not done yet: ask again after the given delay (BE16 milliseconds).
                        mValidationAnswered = true;
                        SendVmu(link, UPDATE_IS_VALIDATION_DONE_CFM, new byte[] { 0x00, 0x01 });
                    }
                    else
                    {
                        mResumePoint = RESUME_TRANSFER_COMPLETE;
                        SendVmu(link, UPDATE_TRANSFER_COMPLETE_IND, new byte[0]);
                    }
                    break;
                case UPDATE_TRANSFER_COMPLETE_RES:
                    if (data.Length > 0 && data[0] == 0x00)
                    {
                        Reboot();
                    }
                    else
                    {
                        DiscardImage("transfer declined");
                    }
                    break;
                case UPDATE_COMMIT_CFM:
                    if (data.Length > 0 && data[0] == 0x00)
                    {
                        // Committing only raises the stored version by one. The received bytes are
                        // never written anywhere or run, so their content has no effect on how the
                        // headset behaves.
                        mFirmwareVersion = (mFirmwareVersion + 1) & 0xFFFF;
                        mResumePoint = RESUME_DATA_TRANSFER;
                        mImage = new List<byte>();
                        Log("committed image: firmware version " + mFirmwareVersion);
                        SendVmu(link, UPDATE_COMPLETE_IND, new byte[0]);
                    }
                    else
                    {
                        DiscardImage("commit declined");
                    }
                    break;
                case UPDATE_ABORT_REQ:
                    DiscardImage("upgrade aborted");
                    SendVmu(link, UPDATE_ABORT_CFM, new byte[0]);
                    break;
                case UPDATE_ERROR_WARN_RES:
                default:
                    break;
            }
        }

        private void SendDataBytesReq(Link link)
        {
            // Writing a chunk to flash takes the device a moment before it asks for the next.
            Thread.Sleep(DATA_CHUNK_WRITE_MS);
            SendVmu(link, UPDATE_DATA_BYTES_REQ, new byte[]
            {
                0x00, 0x00, 0x00, DATA_BYTES_PER_REQUEST, // bytes wanted, BE32
                0x00, 0x00, 0x00, 0x00,                   // skip, BE32
            });
        }

        private void DiscardImage(string reason)
        {
            mImage = new List<byte>();
            mResumePoint = RESUME_DATA_TRANSFER;
            mValidationAnswered = false;
            Log(reason + ": image discarded");
        }

        /// <summary>
        /// Restarts on the new image: drops the link shortly after the ack went out, stays off a
        /// few seconds, then comes back ready to commit.
        /// </summary>
        private void Reboot()
        {
            Thread thread = new Thread(() =>
            {
                Thread.Sleep(REBOOT_DROP_DELAY_MS);
                List<Link> dropped;
                lock (mLock)
                {
                    mIsOn = false;
                    mRebooting = true;
                    mResumePoint = RESUME_COMMIT;
                    dropped = DropLinks();
                }
                Log("rebooting");
                LogDroppedLinks(dropped);

                Thread.Sleep(REBOOT_OFF_MS);
                bool back = false;
                lock (mLock)
                {
                    if (mRebooting)
                    {
                        mRebooting = false;
                        mIsOn = true;
                        back = true;
                    }
                }
                if (back)
                {
                    Log("back on after reboot");
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Drops every live link; call under mLock, then log the result.
        /// </summary>
        private List<Link> DropLinks()
        {
            List<Link> dropped = new List<Link>();
            foreach (Link link in mLinks)
            {
                if (link.IsLive)
                {
                    dropped.Add(link);
                }
                link.Drop();
            }
            mLinks.Clear();
            return dropped;
        }

        private void LogDroppedLinks(List<Link> dropped)
        {
            foreach (Link link in dropped)
            {
                Log("link dropped");
            }
        }

        private void SendVmu(Link link, byte opCode, byte[] data)
        {
            byte[] payload = new byte[4 + data.Length];
            payload[0] = EVENT_VMU_PACKET;
            payload[1] = opCode;
            payload[2] = (byte)(data.Length >> 8);
            payload[3] = (byte)data.Length;
            Array.Copy(data, 0, payload, 4, data.Length);
            Send(link, Frame(COMMAND_EVENT_NOTIFICATION, payload));
        }

        private void Send(Link link, byte[] frame)
        {
            Log("reply " + Hex(frame));
            link.WriteToPhone(frame);
        }

        private static byte[] Frame(int command, byte[] payload)
        {
            byte[] frame = new byte[OFFS_PAYLOAD + payload.Length];
            frame[0] = 0xFF;
            frame[1] = 0x01;
            frame[2] = 0x00;
            frame[3] = (byte)payload.Length;
            frame[4] = (byte)(VENDOR >> 8);
            frame[5] = (byte)VENDOR;
            frame[6] = (byte)(command >> 8);
            frame[7] = (byte)command;
            Array.Copy(payload, 0, frame, OFFS_PAYLOAD, payload.Length);
            return frame;
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", " ");
        }

        private void Log(string text)
        {
            Console.WriteLine("headset " + Name + ": " + text);
        }
    }
}
