using System;
using System.ComponentModel.Design;
using System.Linq;
using Android.Media;
using Android.Net;
using System.Timers;
using Acr.UserDialogs;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Util;
using Android.Widget;
using EarPhone.Bluetooth;
using Net.Galvonix.UI;
using Xamarin.Forms;

namespace EarPhone
{
    /// <summary>
    /// GAIA framing: builds packets laid out as SOF, version, flags, payload length, vendor ID,
    /// command ID, payload, then an optional checksum byte.
    /// </summary>
    public class Gaia
    {
        /* Start of frame */
        public const byte SOF = 0xFF;

        /* Library version */
        public static readonly int LIBRARY_VERSION = 1000022;

        /* Maximum packet size supported */
        public const int MAX_PACKET = 270;


        /* Mask to determine command */
        public const int COMMAND_MASK = 0x7FFF;

        /* Mask to remove the command flag */
        public const int ACK_MASK = 0x8000;



        /* DFU Commands */
        public const int COMMAND_DFU_BEGIN = 1585;
        public const int COMMAND_DFU_WRITE = 1586;
        public const int COMMAND_DFU_COMMIT = 1587;

        /* Vendor ID that represents Qualcomm */
        public static readonly int VENDOR_CSR = 0x0A;




        /* Offset of SOF in packet */
        public static readonly int OFFS_SOF = 0;

        /* Offset of Version in packet */
        public static readonly int OFFS_VERSION = 1;

        /* Offset of Flags in packet */
        public static readonly int OFFS_FLAGS = 2;

        /* Offset of payload length in packet */
        public static readonly int OFFS_PAYLOAD_LENGTH = 3;

        /* Offset of vendor ID in packet */
        public static readonly int OFFS_VENDOR_ID = 4;

        /* Offset of high byte of vendor ID in packet */
        public static readonly int OFFS_VENDOR_ID_H = OFFS_VENDOR_ID;

        /* Offset of low byte of vendor ID in packet */
        public static readonly int OFFS_VENDOR_ID_L = OFFS_VENDOR_ID + 1;

        /* Offset of command ID in packet */
        public static readonly int OFFS_COMMAND_ID = 6;

        /* Offset of high byte of command ID in packet */
        public static readonly int OFFS_COMMAND_ID_H = OFFS_COMMAND_ID;

        /* Offset of low byte of command ID in packet */
        public static readonly int OFFS_COMMAND_ID_L = OFFS_COMMAND_ID + 1;

        /* Offset of payload in packet */
        public static readonly int OFFS_PAYLOAD = 8;

        /* Maximum length of GAIA packet payload */
        public static readonly int MAX_PAYLOAD = 254;





        /* Version used in the communication. */
        private static readonly int PROTOCOL_VERSION = 1;

        /* Flags used in the communication. */
        private static readonly byte DEFAULT_FLAGS = 0;

        /* Flags to check in the last character is the checksum */
        public static readonly int FLAG_CHECK = 1 << 0;


        /* Opt-codes of events */
        public enum EventId
        {
            /// <summary>
            /// Values follow declaration order from START = 0, so inserting or reordering names
            /// changes the numeric value of every name after it.
            /// </summary>
            START, RSSI_LOW_THRESHOLD, RSSI_HIGH_THRESHOLD,
            BATTERY_LOW_THRESHOLD, BATTERY_HIGH_THRESHOLD, DEVICE_STATE_CHANGED,
            PIO_CHANGED, DEBUG_MESSAGE, BATTERY_CHARGED, CHARGER_CONNECTION,
            CAPSENSE_UPDATE, USER_ACTION, SPEECH_RECOGNITION, AV_COMMAND,
            REMOTE_BATTERY_LEVEL, KEY, DFU_STATE, UART_RECEIVED_DATA, VMU_PACKET
        }

        /* Command to register notifications */
        public const int COMMAND_REGISTER_NOTIFICATION = 0X4001;

        /* Command to notify that an event has been received */
        public const int COMMAND_EVENT_NOTIFICATION = 0X4003;

        /* Command to get notifications */
        public const int COMMAND_GET_NOTIFICATION = 0X4081;

        /* Command to cancel a notification */
        public const int COMMAND_CANCEL_NOTIFICATION = 0X4002;


        /* Command VM Upgrade Commands */
        public const int COMMAND_VM_UPGRADE_CONNECT = 1600;
        public const int COMMAND_VM_UPGRADE_DISCONNECT = 1601;
        public const int COMMAND_VM_UPGRADE_CONTROL = 1602;
        public const int COMMAND_VM_UPGRADE_DATA = 1603;


        /*
         * Formats the data to send it using UART but in the right format if GAIA with the command
         * requested.
         */
        public static byte[] Frame(int vendor_id, int command_id, byte[] payload, int payload_length, byte flags)
        {
            // Payloads over 254 bytes return null instead of a frame, so callers must check. This
            // also keeps the length byte within one byte.
            if (payload_length > MAX_PAYLOAD)
                return null;

            bool check = ((flags & FLAG_CHECK) != 0);

            // The header is 8 bytes, plus one checksum byte only when FLAG_CHECK is set. Example:
            // a 3-byte payload with checksum gives a 12-byte frame.
            int length = payload_length + OFFS_PAYLOAD + (check ? 1 : 0);
            byte[] bytes = new byte[length];

            bytes[OFFS_SOF] = SOF;
            bytes[OFFS_VERSION] = (byte)PROTOCOL_VERSION;
            bytes[OFFS_FLAGS] = flags;
            bytes[OFFS_PAYLOAD_LENGTH] = (byte)payload_length;

            // Vendor and command IDs go high byte first, and only their low 16 bits are kept.
            // Vendor 0x0A becomes 00 0A, and COMMAND_DFU_BEGIN (1585) becomes 06 31.
            bytes[OFFS_VENDOR_ID_H] = (byte)(vendor_id >> 8);
            bytes[OFFS_VENDOR_ID_L] = (byte)(vendor_id);

            bytes[OFFS_COMMAND_ID_H] = (byte)(command_id >> 8);
            bytes[OFFS_COMMAND_ID_L] = (byte)(command_id);

            // A null payload with payload_length above zero throws NullReferenceException. A
            // payload shorter than payload_length throws IndexOutOfRangeException.
            for (int i = 0; i < payload_length; i++)
            {
                bytes[i + OFFS_PAYLOAD] = payload[i];
            }

            if (check)
            {
                byte cks = 0;

                // The checksum is the XOR of every byte before the checksum slot, SOF included.
                // Example: FF 01 01 00 00 0A 06 31 gives C2.
                for (int i = 0; i < length - 1; i++)
                {
                    cks ^= bytes[i];
                }

                bytes[length - 1] = cks;
            }

            return bytes;
        }

        /// <summary>
        /// Default flags are 0, so frames from this overload never carry a checksum.
        /// </summary>
        public static byte[] Frame(int vendor_id, int command_id, byte[] payload, int payload_length)
        {
            return Frame(vendor_id, command_id, payload, payload_length, DEFAULT_FLAGS);
        }

        /// <summary>
        /// Length is taken from the whole array, and a null payload is sent as an empty one.
        /// </summary>
        public static byte[] Frame(int vendor_id, int command_id, byte[] payload, byte flags)
        {
            return Frame(vendor_id, command_id, payload, (payload == null ? 0 : payload.Length), flags);
        }

        public static byte[] Frame(int vendor_id, int command_id, byte[] payload)
        {
            return Frame(vendor_id, command_id, payload, DEFAULT_FLAGS);
        }

        /// <summary>
        /// Header only, always an 8-byte frame. Example: vendor 0x0A, command 1585 gives FF 01 00
        /// 00 00 0A 06 31.
        /// </summary>
        public static byte[] Frame(int vendor_id, int command_id)
        {
            return Frame(vendor_id, command_id, null);
        }

        public static string Hexb(byte b)
        {
            return (b & 0xffff).ToString("X2");
        }

        /// <summary>
        /// Only the low 16 bits are shown, as four uppercase hex digits; 0x12345 gives "2345".
        /// </summary>
        public static string Hexw(int i)
        {
            return (i & 0xffff).ToString("X4");
        }
    }

    /// <summary>
    /// Class with some utils methods in the context of GAIA
    /// </summary>
    public class Utils
    {

        /* Number of bytes in an int. */
        public static readonly int BYTES_IN_INT = 4;

        /* Number of bits in one byte. */
        private static readonly int BITS_IN_BYTE = 8;


        /// <summary>
        /// Extracts the int value from the byte array giving the offset and the length.
        /// </summary>
        /// <param name="source">Source of the Information as a byte array.</param>
        /// <param name="offset">Start offset of the data in reverse order</param>
        /// <param name="length">Length of the field.</param>
        /// <param name="reverse">Boolean to know if must reverse the order or not.</param>
        /// <returns>The int value.</returns>
        public static int ExtractIntField(byte[] source, int offset, int length, bool reverse)
        {
            // A length outside 0..4 returns 0, which cannot be told apart from a real zero field.
            // Length 0 also yields 0.
            if (length < 0 || length > BYTES_IN_INT)
                return 0;

            int result = 0;
            // With length 4 and a top byte of 0x80 or more, the result is negative.
            int shif = (length - 1) * BITS_IN_BYTE;

            // The shift starts at the field's most significant byte. Non-reversed reads are
            // therefore big-endian and reversed reads little-endian. Example: bytes 12 34 give
            // 0x1234 normally and 0x3412 reversed.
            if (reverse)
            { 
                for (int i = (offset + length - 1); i >= offset; i--)
                {
                    result |= (source[i] & 0xFF) << shif;
                    shif -= BITS_IN_BYTE;
                }
            }
            else
            {
                for (int i = offset; i < offset + length; i++)
                {
                    result |= (source[i] & 0xFF) << shif;
                    shif -= BITS_IN_BYTE;
                }
            }

            return result;
        }

        /// <summary>
        /// Puts the value from source array to position in the target array without modifying byte array.
        /// </summary>
        /// <param name="source">Source array.</param>
        /// <param name="sourceOffset">Start offset in source array.</param>
        /// <param name="target">Target array.</param>
        /// <param name="targetOffset">Start offset in target array.</param>
        /// <param name="length">Length of the source array.</param>
        /// <param name="reverse">Boolean to know if must reverse the order or not.</param>
        public static void PutArrayField(byte[] source, int sourceOffset, byte[] target, int targetOffset, int length, bool reverse)
        {

            // In a reversed copy, source[sourceOffset] lands at target[targetOffset + length - 1].
            // Example: 01 02 03 becomes 03 02 01.
            if (reverse)
            {
                int j = sourceOffset + length - 1;

                for (int i = targetOffset; i < targetOffset + length; i++)
                {
                    target[i] = source[j];
                    j--;
                }
            }
            else
            {
                Array.Copy(source, sourceOffset, target, targetOffset, length);
            }

        }


        /// <summary>
        /// Convert array of byte to a hexadecimal string
        /// </summary>
        /// <param name="value"> array of byte to convert </param>
        /// <returns>The formatted String</returns>
        public static string GetStringFromBytes(byte[] value)
        {
            // Null gives the literal text "null", and an empty array gives an empty string.
            if (value == null)
            {
                return "null";
            }

            string formattedString = "";

            // Each byte becomes two uppercase hex digits with no separator, so {0x0A, 0xFF} gives
            // "0AFF".
            foreach (byte b in value)
            {
                // add a 0 if needed
                formattedString += (b.ToString("X2"));
            }

            return formattedString;
        }

        /// <summary>
        /// Same masking as Gaia.Hexw: the low 16 bits as four hex digits.
        /// </summary>
        public static string GetIntToHexadecimal(int i)
        {
            return (i & 0xFFFF).ToString("X4");
        }
    }

    /// <summary>
    /// Update opcodes. Only the const members can be used as switch case labels; the static
    /// readonly ones can only be compared at run time.
    /// </summary>
    public static class OpCodes
    {

        public static readonly int UPDATE_START_REQ = 1;
        public static readonly int UPDATE_DATA = 4;
        public static readonly int UPDATE_ABORT_REQ = 7;
        public static readonly int UPDATE_TRANSFER_COMPLETE_RES = 12;
        public static readonly int UPDATE_IN_PROGRESS_RES = 14;
        public static readonly int UPDATE_COMMIT_CFM = 16;
        public static readonly int UPDATE_SYNC_REQ = 19;
        public static readonly int UPDATE_START_DATA_REQ = 21;
        public static readonly int UPDATE_IS_VALIDATION_DONE_REQ = 22;

        public const int UPDATE_START_CFM = 2;
        public const int UPDATE_DATA_BYTES_REQ = 3;
        public const int UPDATE_ABORT_CFM = 8;
        public const int UPDATE_TRANSFER_COMPLETE_IND = 11;
        public static readonly int UPDATE_SUSPEND_IND = 5;
        public static readonly int UPDATE_RESUME_IND = 6;
        public const int UPDATE_COMMIT_REQ = 15;
        public static readonly int UPDATE_PROGRESS_REQ = 9;
        public static readonly int UPDATE_PROGRESS_CFM = 10;
        public static readonly int UPDATE_IN_PROGRESS_IND = 13;
        public const int UPDATE_ERROR_WARN_IND = 17;
        public const int UPDATE_COMPLETE_IND = 18;
        public const int UPDATE_SYNC_CFM = 20;
        public const int UPDATE_IS_VALIDATION_DONE_CFM = 23;
        public static readonly int UPDATE_SYNC_AFTER_REBOOT_REQ = 24;

        public const int UPDATE_TRANSFER_COMPLETE_CONTINUE = 0;
        public const int UPDATE_TRANSFER_COMPLETE_ABORT = 1;

        public static readonly int UPDATE_SYNC_REQ_LENGTH = 4;

        public const int UPDATE_IN_PROGRESS_CONTINUE = 0;

        public const int UPDATE_VERSION_REQ = 25;

        public const int UPDATE_VERSION_CFM = 26;

        public static readonly byte UPDATE_DATA_LAST_PACKET = 0x01;
        public static readonly byte UPDATE_DATA_NOT_LAST_PACKET = 0x00;
        public static readonly int UPDATE_START_CFM_SUCCESS = 0;
        public static readonly int UPDATE_START_ERROR_APP_NOT_READY = 9;
        public static readonly int UPDATE_DATA_BYTES_REQ_LENGTH = 8;
        public static readonly int UPDATE_ERROR_WARN_RES_LENGTH = 2;
        public static readonly int UPDATE_COMMIT_CONTINUE = 0x00;
        public static readonly int UPDATE_COMMIT_ABORT = 0x01;

        public const int UPDATE_ERROR_WARN_RES = 31;

        public const int UPDATE_VARIANT_REQ = 27;

        public const int UPDATE_VARIANT_CFM = 28;

        public const int UPDATE_ERASE_SQIF_REQ = 29;
        public const int UPDATE_ERASE_SQIF_CFM = 30;
    }

    /// <summary>
    /// Update packet layout: opcode in byte 0, big-endian data length in bytes 1-2, data from byte
    /// 3.
    /// </summary>
    public class VMUPacket
    {
        public VMUPacket(int opCode, int length, byte[] data)
        {
            mOpCode = opCode;
            mLength = length;
            mData = data;
        }

        /// <summary>
        /// Returns opcode -1, length 0 and null data if the input is null, is shorter than 3 bytes,
        /// or declares more data than it holds. Bytes past the declared length are dropped.
        /// Example: 03 00 02 AA BB gives opcode 3 with data AA BB.
        /// </summary>
        public static VMUPacket BuildPacketFromBytes(byte[] data)
        {
            if (data != null && data.Length >= LENGTH_REQUIRED_INFORMATION)
            {
                int opCode = data[OFFSET_OPCODE];
                // Bytes are unsigned, so the length ranges 0..65535 with no sign extension.
                int length = ((data[OFFSET_LENGTH] << 8) | (data[OFFSET_LENGTH + 1]));
                if (length > data.Length - OFFSET_DATA)
                {
                    return new VMUPacket(-1, 0, null);
                }
                byte[] infoData = new byte[length];
                Array.Copy(data, OFFSET_DATA, infoData, 0, length);
                return new VMUPacket(opCode, length, infoData);
            }
            return new VMUPacket(-1, 0, null);
        }

        public byte[] getBytes()
        {
            // Size comes from mLength, not mData. Null or empty data leaves the data bytes zero,
            // and data shorter than mLength makes the copy throw ArgumentException.
            byte[] result = new byte[mLength + OFFSET_DATA];
            result[OFFSET_OPCODE] = ((byte)mOpCode);
            result[OFFSET_LENGTH] = (byte)(mLength >> 8);
            result[OFFSET_LENGTH + 1] = (byte)(mLength);
            if (mData != null && mData.Length > 0)
            {
                Utils.PutArrayField(mData, 0, result, OFFSET_DATA, mLength, false);
            }
            return result;
        }

        public int GetOpCode()
        {
            return mOpCode;
        }

        public int GetLength()
        {
            return mLength;
        }

        public byte[] GetData()
        {
            return mData;
        }

        public byte GetFirstData()
        {
            if (mData.Length > 0)
            {
                return mData[0];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Static readonly fields initialize in textual order. These must stay declared before the
        /// offsets derived from them, or those offsets read as 0.
        /// </summary>
        private static readonly int NB_BYTES_LENGTH = 2;
        private static readonly int NB_BYTES_OPCODE = 1;
        private static readonly int OFFSET_OPCODE = 0;
        private static readonly int OFFSET_LENGTH = OFFSET_OPCODE + NB_BYTES_OPCODE;
        private static readonly int OFFSET_DATA = OFFSET_LENGTH + NB_BYTES_LENGTH;

        /// <summary>
        /// 3 bytes, the smallest input BuildPacketFromBytes accepts.
        /// </summary>
        public static readonly int LENGTH_REQUIRED_INFORMATION = NB_BYTES_LENGTH + NB_BYTES_OPCODE;

        private readonly int mLength;
        private readonly int mOpCode;
        private readonly byte[] mData;
    }
}
