/*
 * Sends Gaia commands to the connected device. Each SendCommand overload builds a frame with
 * Gaia.Frame, posts a readable trace of it through MessagingCenter with this instance as sender,
 * then hands the frame to SendCommandData, which writes it through App.bluetooth. A failure at
 * either step is broadcast as the ERROR message name instead of throwing. RegisterNotification
 * builds a one-byte payload for a fixed set of event ids and sends it as a register-notification
 * command.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;

namespace EarPhone
{
    public class GaiaLink
    {

        /// <summary>
        /// Message names that subscribers listen for, sent as their ToString() text; this class
        /// sends only ERROR by name, and its traces go out as free-text message names.
        /// </summary>
        public enum Message
        {
            PACKET,
            CONNECTED,
            ERROR,
            DEBUG,
            DISCONNECTED,
            STREAM,
        }

        /// <summary>
        /// Builds a Gaia frame and sends it to the device. A null frame is reported as an ERROR
        /// message and nothing is sent. Every built frame also posts a readable hex trace through
        /// MessagingCenter before it is sent, and a failed send is reported as an ERROR message.
        /// </summary>
        public void SendCommand(int vendorId, int commandId, byte[] payload, int payloadLength)
        {
            byte[] frame = Gaia.Frame(vendorId, commandId, payload, payloadLength);
            if (frame == null)
            {
                Console.WriteLine("sendCommand error:sending failed");
                MessagingCenter.Send<GaiaLink>(this, Message.ERROR.ToString());
                return;
            }
            // The trace is an arrow, the vendor and command formatted by Hexw, then each payload
            // byte formatted by Hexb; subscribers receive this whole string as the message name.
            String message = "→ " + Gaia.Hexw(vendorId) + " " + Gaia.Hexw(commandId);
            foreach (byte b in payload)
            {
                message += " " + Gaia.Hexb(b);
            }
            Console.WriteLine("SendCommand:" + message);
            MessagingCenter.Send<GaiaLink>(this, message);
            SendCommandData(frame, commandId);
        }

        /// <summary>
        /// Header-only command, with the same null check and trace as the payload overload but no
        /// byte list.
        /// </summary>
        public void SendCommand(int vendorId, int commandId)
        {
            byte[] frame = Gaia.Frame(vendorId, commandId);
            if (frame == null)
            {
                Console.WriteLine("sendCommand error:sending failed");
                MessagingCenter.Send<GaiaLink>(this, Message.ERROR.ToString());
                return;
            }
            String message = "→ " + Gaia.Hexw(vendorId) + " " + Gaia.Hexw(commandId);
            Console.WriteLine("sendCommand:" + message);
            MessagingCenter.Send<GaiaLink>(this, message);
            SendCommandData(frame, commandId);
        }

        /// <summary>
        /// Shared tail of every overload: commandId is used only for the log line, and a false
        /// return from SendDataToDevice becomes an ERROR message.
        /// </summary>
        private void SendCommandData(byte[] data, int commandId)
        {
            Console.WriteLine("send command 0x" + Gaia.Hexw(commandId));
            if (!App.bluetooth.SendDataToDevice(data))
            {
                Console.WriteLine("sendCommand error:sending failed");
                MessagingCenter.Send<GaiaLink>(this, Message.ERROR.ToString());
            }
        }

        /// <summary>
        /// Accepts a null payload: null goes to the header-only frame, otherwise the whole array
        /// length becomes payloadLength.
        /// </summary>
        public void SendCommand(int vendorId, int commandId, byte[] payload)
        {
            if (payload == null)
            {
                SendCommand(vendorId, commandId);
            }
            else
            {
                SendCommand(vendorId, commandId, payload, payload.Length);
            }
        }

        public void RegisterNotification(Gaia.EventId eventId)
        {
            byte[] payload;

            // Events in the first group get a one-byte payload holding the event id; the
            // threshold, PIO, key, DFU and UART events, and any other value, return without
            // sending anything.
            switch (eventId)
            {
                case Gaia.EventId.START:
                case Gaia.EventId.DEVICE_STATE_CHANGED:
                case Gaia.EventId.DEBUG_MESSAGE:
                case Gaia.EventId.BATTERY_CHARGED:
                case Gaia.EventId.CHARGER_CONNECTION:
                case Gaia.EventId.CAPSENSE_UPDATE:
                case Gaia.EventId.USER_ACTION:
                case Gaia.EventId.SPEECH_RECOGNITION:
                case Gaia.EventId.AV_COMMAND:
                case Gaia.EventId.REMOTE_BATTERY_LEVEL:
                case Gaia.EventId.VMU_PACKET:
                    payload = new byte[1];
                    break;

                case Gaia.EventId.RSSI_LOW_THRESHOLD:
                case Gaia.EventId.RSSI_HIGH_THRESHOLD:
                case Gaia.EventId.BATTERY_LOW_THRESHOLD:
                case Gaia.EventId.BATTERY_HIGH_THRESHOLD:
                case Gaia.EventId.PIO_CHANGED:
                case Gaia.EventId.KEY:
                case Gaia.EventId.DFU_STATE:
                case Gaia.EventId.UART_RECEIVED_DATA:
                    return;
                default:
                    return;
            }
            // The cast keeps the low byte of the enum value, so the payload is the event id alone.
            payload[0] = (byte)eventId;
            SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_REGISTER_NOTIFICATION, payload);
        }
    }
}
