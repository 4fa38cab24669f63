/*
 * Builds fixed-size command packets for the headphone link and parses the device's replies. Every
 * outgoing command is an eight-byte payload (a command ID plus seven argument or padding bytes)
 * that PackPayload prefixes with an eight-byte header, so each sent packet is sixteen bytes.
 * Incoming data goes through GetReceivedCommand first, which checks the prefixes and returns the
 * command ID with an offset. The Parse methods are then called with that offset plus two to read
 * the reply body at fixed byte positions.
 */
using System;
using Net.Galvonix.CSL;

namespace EarPhone
{
	/// <summary>
	/// ParseStatusData fills these in wire order eq, env, ampLeft, ampRight, ancLeft, ancRight,
	/// which differs from the declaration order here.
	/// </summary>
	struct StatusData {
		public int eqMode;
		public int envMode;
		public int ancLeft;
		public int ancRight;
		public int ampLeft;
		public int ampRight;

		public override string ToString()
		{
			return string.Format("eqMode = {0}, envMode = {1}, ancValue = ({2}, {3}), ampValue = ({4}, {5})",
							 this.eqMode, this.envMode, this.ancLeft, this.ancRight, this.ampLeft, this.ampRight);
		}
	}

	public struct FirmwareVersionData
	{
		public int headPhoneModel; //headPhone type
		public int version;        //firmware version no
		public int year;
		public int month;
		public int day;

		public override string ToString()
		{
			return string.Format("headPhoneModel = {0}, version = {1}, year = {2}, month = {3}, day = {4}",
			                     this.headPhoneModel, this.version, this.year, this.month, this.day);
		}
	}

	class CommandSerializer
    {
		/// <summary>
		/// Header byte 3 carries the payload length, so a payload must fit in 255 bytes; every
		/// caller here passes 8. The first three header bytes equal the prefix GetReceivedCommand
		/// expects on replies, but at index 6 the outgoing header has 0x02 where replies carry
		/// 0x82.
		/// </summary>
		private static byte[] PackPayload(byte[] payload)
		{
			byte[] header = { 0xff, 0x01, 0x00, (byte)payload.Length, 0x00, 0x0a, 0x02, 0x1a };

			byte[] pkg = new byte[header.Length + payload.Length];
			Array.Copy(header, pkg, header.Length);
			Array.Copy(payload, 0, pkg, header.Length, payload.Length);

			return pkg;
		}

		public static byte[] WriteNode(int mode, int node, int frequency, int gain, int q)
		{
			// The second byte is mode plus node, not a bit-or. ParseNodeData splits a reply's byte
			// back into high nibble (mode) and low nibble (node), so they only round-trip when
			// mode uses just the high nibble and node the low one.
			byte[] data = new byte[]{
				(byte)Command.WriteNode,
				(byte)(mode + node),
				0x00, 0x00, //hi, lo
				0x00, 0x00, //gain, 10 * dB, for example: -50 means -5 dB
				0x00, 0x00, //Q, 1 / 4096, for exmaple 6502 means 1.58
			};

			CSLUtility.WriteIntBE(frequency, data, 2, 2);
			CSLUtility.WriteIntBE(gain, data, 4, 2);
			CSLUtility.WriteIntBE(q, data, 6, 2);

			return PackPayload(data);
		}

		public static byte[] ReadNode(int mode, int node)
		{
			byte[] data = new byte[] {
				(byte)Command.ReadNode,
				(byte)(mode + node), //a byte
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00
			};

			return PackPayload(data);
		}

		public static NodeData ParseNodeData(byte[] data, int offset)
		{
			NodeData nodeData;
			// Reads seven bytes from offset. modeId keeps the high nibble in place (0x23 gives
			// modeId 0x20 and nodeId 3), so callers shift it right by four.
			int first = data[offset];
			nodeData.modeId = (first & 0xf0);
			nodeData.nodeId = (first & 0x0f);
			nodeData.frequency = CSLUtility.ToIntBE(data, offset + 1, 2);
			int gain = CSLUtility.ToIntBE(data, offset + 3, 2);
			// Gain is a signed 16-bit value: 0xFFCE reads as 65486 and becomes 65486 - 65536 =
			// -50, which is -5 dB once divided by ten; values below 0x8000 stay positive.
			if (gain >= 0x8000)
			{
				gain -= 0x10000;
			}
			nodeData.gain = gain;
			nodeData.q = CSLUtility.ToIntBE(data, offset + 5, 2);
			return nodeData;
		}

		public static byte[] SelectMode(int mode)
		{
			byte[] data = new byte[]{
				(byte)Command.SelectMode,
				(byte)mode, //a byte, mode
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00
			};
			return PackPayload(data);
		}

		public static byte[] ReadStatus()
		{
			byte[] data = new byte[]
            {
				(byte)Command.ReadStatus,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
			};
			return PackPayload(data);
		}

		public static StatusData ParseStatusData(byte[] data, int offset)
		{
			StatusData statusData;
			statusData.eqMode = data[offset++];
			statusData.envMode = data[offset++];
			statusData.ampLeft = data[offset++];
			statusData.ampRight = data[offset++];
			statusData.ancLeft = data[offset++];
			statusData.ancRight = data[offset++];
			return statusData;
		}

		public static byte[] WriteStatus(int envMode, int ancLeft, int ancRight, int ampLeft, int ampRight)
		{
			// Unlike the reply layout ParseStatusData reads, this payload has two zero bytes after
			// the command ID, so env sits at index 3, followed by amplifier left and right, then
			// ANC left and right.
			byte[] data = new byte[]{
				(byte)Command.WriteStatus,
				0x00,     		       //no eq setting
				0x00,
				(byte)envMode, //env mode
				(byte)ampLeft, //amplifier volume
				(byte)ampRight, //amplifier volume
				(byte)ancLeft,  //anc volume
				(byte)ancRight,  //anc volume
			};
			return PackPayload(data);
		}

		public static byte[] CheckConnection()
		{
			byte[] data = new byte[] {
				(byte)Command.CheckConnection,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
			};
			return PackPayload(data);
		}

		public static byte[] SaveChanges()
		{
			byte[] data = new byte[] {
				(byte)Command.SaveChanges,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
			};
			return PackPayload(data);
		}

		public static byte[] ReadSettings()
		{
			byte[] data = new byte[] {
				(byte)Command.ReadSettings,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
			};
			return PackPayload(data);
		}

		public static byte[] ReadFirmwareVersion()
		{
			byte[] data = new byte[] {
				(byte)Command.ReadFirmwareVersion,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
			};
			return PackPayload(data);
		}

		public static FirmwareVersionData ParseFirmwareVersionData(byte[] data, int offset)
		{
			FirmwareVersionData firmwareVersion;
			firmwareVersion.headPhoneModel = CSLUtility.ToIntBE(data, offset, 2);
			firmwareVersion.version = CSLUtility.ToIntBE(data, offset + 2, 2);
			firmwareVersion.year = data[offset + 4];
			firmwareVersion.month = data[offset + 5];
			firmwareVersion.day = data[offset + 6];
			return firmwareVersion;
		}

		public static SettingsData ParseSettingsData(byte[] data, int offset)
		{
			SettingsData settingsData;
			// Only a byte equal to 1 counts as on; 0, 2 or 0xff all read as off.
			settingsData.lightSensor = data[offset++] == 1;
			settingsData.touch = data[offset++] == 1;
			settingsData.autoShutdown = data[offset++] == 1;
			settingsData.alwaysOn = data[offset] == 1;
			return settingsData;
		}

		public static byte[] WriteSettings(byte lightSensor, byte touch, byte autoShutdown, byte alwaysOn)
		{
			byte[] data = new byte[]{
				(byte)Command.WriteSettings, //command ID
			    lightSensor,   //a byte
			    touch,   //a byte
			    autoShutdown,   //a byte
			    alwaysOn,   //a byte
				0x00, 0x00, 0x00 //reserved
			};
			return PackPayload(data);
		}

		public static byte[] FactoryReset()
		{
			byte[] data = new byte[]{
				(byte)Command.FactoryReset, //command ID
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
			};
			return PackPayload(data);
		}

		private static bool ArrayEqual(byte[] a, int offset_a, byte[] b, int offset_b, int length)
		{
			// There are no bounds checks; an index past either array throws, and
			// GetReceivedCommand's catch turns that into a failed parse.
			for (int i = 0; i < length; i++)
			{
				if (a[offset_a + i] != b[offset_b + i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// Any failure, including an out-of-range read on a short buffer, is caught and reported as
		/// command -1, which no Command case handles. On success command is data[9], offset is 8
		/// and length is data.Length - 8.
		/// </summary>
		public static CommandParseResult GetReceivedCommand(byte[] data)
		{
			int offset = 0;
			int length = data.Length;
			try
			{
				//spp prefix
				if (length < 4)
					throw new Exception("data too short for spp prefix");

				byte[] SppPrefix = new byte[] { 0xff, 0x01, 0x00 };
				if (!ArrayEqual(data, offset, SppPrefix, 0, 3))
					throw new Exception("spp prefix mismatch");

				// With payloadLength 8, at least 12 bytes must follow the first four, so the whole
				// buffer needs 16.
				int payloadLength = data[offset + 3];
				offset += 4;
				length -= 4;

				//payload
				if (length < 4 + payloadLength)
					throw new Exception("data too short for payload");

				byte[] BlePrefix = new byte[] { 0x00, 0x0a, 0x82, 0x1a, 0x00 };
				if (!ArrayEqual(data, offset, BlePrefix, 0, 5))
					throw new Exception("ble prefix mismatch");

				// Advances by four, not five, so offset stops on the trailing 0x00 of the checked
				// prefix; the command ID is the byte after it, and reply arguments begin at offset
				// + 2.
				offset += 4;
				length -= 4;
				//ignore the rest
			}
			catch (Exception e)
			{
				Console.WriteLine("Parse received data failed: " + e.Message);
				return new CommandParseResult { command = -1 };
			}

			return new CommandParseResult
			{
				command = data[offset + 1],
				offset = offset,
				length = length,
			};
		}
	}
}
