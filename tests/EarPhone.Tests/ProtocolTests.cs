/*
 * Exercises the headset protocol layer without a device. It covers Gaia frame building and its
 * checksum flag, the byte-order field helpers and VMU packet parsing. It also checks request
 * serialization and reply validation in CommandSerializer, and how DeviceController applies parsed
 * replies to its MyDevice and stores custom EQ nodes. The last test sets the static
 * StandIn.Phone.DataDir and the thread's current culture, and restores the culture in a finally
 * block.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace EarPhone.Tests
{
    /// <summary>The framing and parsing rules the headset link rests on; no phone needed.</summary>
    public class ProtocolTests
    {
        /// <summary>
        /// Builds a reply as the tests expect one from the headset: a fixed 8-byte header whose
        /// fourth byte holds the payload length, then the payload; Reply(0x00, 0x06) gives 10 bytes
        /// with byte 3 equal to 2.
        /// </summary>
        static byte[] Reply(params byte[] payload)
        {
            var frame = new byte[8 + payload.Length];
            new byte[] { 0xFF, 0x01, 0x00, (byte)payload.Length, 0x00, 0x0A, 0x82, 0x1A }.CopyTo(frame, 0);
            payload.CopyTo(frame, 8);
            return frame;
        }

        [Fact]
        public void GaiaFrameAddsChecksumOnlyWithFlagAndRefusesOversizedPayload()
        {
            // Without a flag the frame is just the 8-byte header; with FLAG_CHECK one trailing
            // checksum byte is appended, 0xC2 here.
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x00, 0x00, 0x00, 0x0A, 0x06, 0x31 }, Gaia.Frame(0x0A, Gaia.COMMAND_DFU_BEGIN));
            var checkedFrame = Gaia.Frame(0x0A, Gaia.COMMAND_DFU_BEGIN, new byte[0], (byte)Gaia.FLAG_CHECK);
            Assert.Equal(9, checkedFrame.Length);
            Assert.Equal(0xC2, checkedFrame[8]);
            // 254 is the largest payload accepted: 255 yields null instead of a frame, while 254
            // yields 254 + 8 = 262 bytes.
            Assert.Null(Gaia.Frame(0x0A, 1, new byte[255]));
            Assert.Equal(254 + 8, Gaia.Frame(0x0A, 1, new byte[254]).Length);
        }

        [Fact]
        public void UtilsReadAndCopyFieldsInBothByteOrders()
        {
            var bytes = new byte[] { 0x12, 0x34, 0x56 };
            // With the last argument false the field reads big-endian (0x12,0x34 gives 0x1234),
            // with true little-endian (0x34,0x56 gives 0x5634).
            Assert.Equal(0x1234, Utils.ExtractIntField(bytes, 0, 2, false));
            Assert.Equal(0x5634, Utils.ExtractIntField(bytes, 1, 2, true));
            // A field running past the array end yields 0 instead of throwing.
            Assert.Equal(0, Utils.ExtractIntField(bytes, 0, 5, false));
            var target = new byte[4];
            // With reversal the three source bytes are written backwards from target index 1, and
            // index 0 stays 0.
            Utils.PutArrayField(bytes, 0, target, 1, 3, true);
            Assert.Equal(new byte[] { 0, 0x56, 0x34, 0x12 }, target);
        }

        [Fact]
        public void VmuPacketRejectsShortOrOverlongInput()
        {
            // The layout is an opcode byte, a 16-bit big-endian data length, then the data; length
            // 2 takes 0xAA,0xBB and drops the trailing 0xCC.
            var packet = VMUPacket.BuildPacketFromBytes(new byte[] { 0x03, 0x00, 0x02, 0xAA, 0xBB, 0xCC });
            Assert.Equal(3, packet.GetOpCode());
            Assert.Equal(new byte[] { 0xAA, 0xBB }, packet.GetData());
            // Fewer than three bytes, or a declared length (5) above the bytes present, gives a
            // packet with opcode -1.
            Assert.Equal(-1, VMUPacket.BuildPacketFromBytes(new byte[] { 0x03, 0x00 }).GetOpCode());
            Assert.Equal(-1, VMUPacket.BuildPacketFromBytes(new byte[] { 0x03, 0x00, 0x05, 0xAA }).GetOpCode());
            Assert.Equal(0xAA, VMUPacket.BuildPacketFromBytes(new byte[] { 0x03, 0x00, 0x01, 0xAA }).GetFirstData());
            // Null data serializes as a zero length with no data bytes.
            Assert.Equal(new byte[] { 0x07, 0x00, 0x00 }, new VMUPacket(OpCodes.UPDATE_ABORT_REQ, 0, null).getBytes());
        }

        [Fact]
        public void CommandSerializerBuildsRequestsBigEndian()
        {
            // After the 8-byte header come 0x01, node id 3, then 500, -50 (two's complement
            // 0xFFCE) and 6471 as 16-bit big-endian values.
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x00, 0x08, 0x00, 0x0A, 0x02, 0x1A, 0x01, 0x03, 0x01, 0xF4, 0xFF, 0xCE, 0x19, 0x47 },
                CommandSerializer.WriteNode(0, 3, 500, -50, 6471));
            // Only the payload after the header is compared; the arguments do not land in call
            // order: 2 goes to the fourth byte, and the two 7s come before the two 3s.
            Assert.Equal(new byte[] { 0x05, 0x00, 0x00, 0x02, 0x07, 0x07, 0x03, 0x03 }, CommandSerializer.WriteStatus(2, 3, 3, 7, 7)[8..]);
            var node = CommandSerializer.ParseNodeData(new byte[] { 0x03, 0x01, 0xF4, 0xFF, 0xCE, 0x19, 0x47 }, 0);
            Assert.Equal((0, 3, 500, -50, 6471), (node.modeId, node.nodeId, node.frequency, node.gain, node.q));
        }

        [Fact]
        public void GetReceivedCommandRejectsMalformedReplies()
        {
            // Each reply breaks one rule: too short for a header, first byte not 0xFF, declared
            // length 5 with only 2 payload bytes, and 0x02 where a reply has 0x82.
            Assert.Equal(-1, CommandSerializer.GetReceivedCommand(new byte[] { 0xFF, 0x01 }).command);
            Assert.Equal(-1, CommandSerializer.GetReceivedCommand(new byte[] { 0xFE, 0x01, 0x00, 0x02, 0x00, 0x0A, 0x82, 0x1A, 0x00, 0x06 }).command);
            Assert.Equal(-1, CommandSerializer.GetReceivedCommand(new byte[] { 0xFF, 0x01, 0x00, 0x05, 0x00, 0x0A, 0x82, 0x1A, 0x00, 0x06 }).command);
            Assert.Equal(-1, CommandSerializer.GetReceivedCommand(new byte[] { 0xFF, 0x01, 0x00, 0x02, 0x00, 0x0A, 0x02, 0x1A, 0x00, 0x06 }).command);
            // A valid reply gives command 6 from the payload bytes 0x00,0x06, with the payload's
            // offset 8 and length 2.
            var ok = CommandSerializer.GetReceivedCommand(Reply(0x00, 0x06));
            Assert.Equal((6, 8, 2), (ok.command, ok.offset, ok.length));
        }

        [Fact]
        public void ParseReceivedDataUpdatesTheDevice()
        {
            var controller = new DeviceController { device = new MyDevice() };
            // Command 2 carries one node: id 3 lands in listNodes[2] of the first custom mode,
            // 0x03E8 is 1000, gain 30 reads as 3.0 and q 4096 as 1.0.
            controller.ParseReceivedData(Reply(0x00, 0x02, 0x03, 0x03, 0xE8, 0x00, 0x1E, 0x10, 0x00));
            var node = controller.device.EqModeList[MyDevice.FIRST_CUSTOM_EQ_MODE_INDEX].listNodes[2];
            Assert.Equal((1000, 3.0f, 1.0f), (node.freq, node.gain, node.q));

            // Command 4 with 0x04,0x01 and four zero bytes is expected to give EQ index 2,
            // AncSubway, ANC 0.75 and AmpValue 1.0.
            controller.ParseReceivedData(Reply(0x00, 0x04, 0x04, 0x01, 0x00, 0x00, 0x00, 0x00));
            Assert.Equal((2, EnvMode.AncSubway, 0.75f, 1.0f), (controller.device.CurEqIndex, controller.device.CurEnvMode, controller.device.AncValue, controller.device.AmpValue));

            // Command 8 maps its four bytes onto the four switches in order, and 0x02 is expected
            // to read as false.
            controller.ParseReceivedData(Reply(0x00, 0x08, 0x01, 0x00, 0x02, 0x01));
            Assert.Equal((true, false, false, true), (controller.device.Settings.lightSensor, controller.device.Settings.touch, controller.device.Settings.autoShutdown, controller.device.Settings.alwaysOn));

            // A command-4 reply with a single byte after the command is ignored, so the mode from
            // the previous reply stays.
            controller.ParseReceivedData(Reply(0x00, 0x04, 0x04));
            Assert.Equal(EnvMode.AncSubway, controller.device.CurEnvMode);
        }
    
        [Fact]
        public void CustomNodesSavedUnderACommaDecimalCultureLoadBack()
        {
            // A new directory for each run keeps EQ data saved by earlier runs from being loaded
            // back.
            StandIn.Phone.DataDir = Path.Combine(Path.GetTempPath(), "earphone-test-" + Guid.NewGuid().ToString("N"));
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes 8.9 as 8,9, so saving and loading must use the same number format for
            // the values to come back.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var controller = new DeviceController { device = new MyDevice() };
                var node = controller.device.EqModeList[controller.device.EqModeList.Count - 1].listNodes[2];
                // The last mode is current for the first call and mode 0 for the second; the
                // assertion expects the values set before the first call to replace the later
                // overwrite.
                controller.device.CurEqIndex = controller.device.EqModeList.Count - 1;
                (node.gain, node.q) = (8.9f, 1.25f);
                controller.ReadRealCustomizeEqData();
                (node.gain, node.q) = (0f, 1.5f);
                controller.device.CurEqIndex = 0;
                controller.ReadRealCustomizeEqData();
                Assert.Equal((8.9f, 1.25f), (node.gain, node.q));
            }
            finally
            {
                // CurrentCulture belongs to the thread, so it is put back even when an assertion
                // throws.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
