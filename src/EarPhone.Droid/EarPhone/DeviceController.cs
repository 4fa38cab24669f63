/*
 * Converts between the app's device model (EQ modes with float gain and Q, ANC and amplifier
 * levels from 0 to 1, boolean settings) and the byte commands built by CommandSerializer, sending
 * them through App.bluetooth. Sending is fire-and-forget: the async methods only wait a fixed 100
 * or 200 ms after a send to space commands out. Replies come back separately through
 * ParseReceivedData, which updates the same device object or raises ReceivedCheckConnectionData.
 * The device property must be set before any call, and custom EQ nodes are mirrored into
 * Preferences under NodePrefix keys.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace EarPhone
{
	public class DeviceController
	{
		public static readonly string NodePrefix = "node";

		public MyDevice device { get; set; }

		public event EventHandler ReceivedStatusData;
		public event EventHandler ReceivedCheckConnectionData;

		public DeviceController()
		{
		}

		public void SelectMode()
		{
			byte[] data = CommandSerializer.SelectMode(this.device.EqModeList[this.device.CurEqIndex].id);
			SendData(data);
		}

		/// <summary>
		/// Device mode numbers below FIRST_SYSTEM_EQ_MODE_ID map to list positions counted from
		/// FIRST_CUSTOM_EQ_MODE_INDEX; numbers at or above it map to positions counted from 0.
		/// </summary>
		static int ModeIndexFromDevice(int mode)
		{
			if (mode < MyDevice.FIRST_SYSTEM_EQ_MODE_ID)
				return mode + MyDevice.FIRST_CUSTOM_EQ_MODE_INDEX;
			else
				return mode - MyDevice.FIRST_SYSTEM_EQ_MODE_ID;
		}

		/// <summary>
		/// Device node IDs are one-based: node 1 is listNodes[0].
		/// </summary>
		static int NodeIndexFromDevice(int node)
		{
			return node - 1;
		}

		static float GainFromDevice(int gain)
		{
			return gain / 10.0f;
		}

		/// <summary>
		/// Tenths of a dB, truncated toward zero: -5.05 dB gives -50.5, stored as -50.
		/// </summary>
		static int GainToDevice(float gain)
		{
			return (int)(gain * 10);
		}

		static float QFromDevice(int q)
		{
			return q / 4096.0f;
		}

		/// <summary>
		/// Units of 1/4096, truncated: 1.0 becomes 4096 and 1.58 becomes 6471.
		/// </summary>
		static int QToDevice(float q)
		{
			return (int)(q * 4096);
		}

		public void WriteNode(int modeIndex, int nodeIndex)
		{
			EqMode mode = this.device.EqModeList[modeIndex];
			Node node = mode.listNodes[nodeIndex];

			byte[] data = CommandSerializer.WriteNode(mode.id, node.id, node.freq, GainToDevice(node.gain), QToDevice(node.q));
			SendData(data);

			// While connected, the node is also saved as "freq,gain,q" with invariant decimals
			// under NodePrefix plus the node index; the key leaves out the mode, so every mode
			// writes the same slots.
			if(App.bluetooth.IsDeviceConnected())
            {
				Preferences.Set(NodePrefix + nodeIndex, node.freq + "," + node.gain.ToString(CultureInfo.InvariantCulture) + "," + node.q.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Sends a ReadNode request for each of the first MAX_EQ_NODE_COUNT nodes, 100 ms apart;
		/// node values change only when the replies reach ParseReceivedData. listNodes must hold at
		/// least that many entries.
		/// </summary>
		public async Task ReadEqMode(int modeIndex)
		{
			EqMode mode = this.device.EqModeList[modeIndex];
			for (int i = 0; i < MyDevice.MAX_EQ_NODE_COUNT; ++i)
			{
				Node node = mode.listNodes[i];
				byte[] data = CommandSerializer.ReadNode(mode.id, node.id);
				SendData(data);
				await Task.Delay(100);
			}
		}

		public async Task WriteEqMode(int modeIndex)
		{
			EqMode mode = this.device.EqModeList[modeIndex];
			for (int i = 0; i < MyDevice.MAX_EQ_NODE_COUNT; ++i)
			{
				Node node = mode.listNodes[i];
				byte[] data = CommandSerializer.WriteNode(mode.id, node.id, node.freq, GainToDevice(node.gain), QToDevice(node.q));
				SendData(data);
				await Task.Delay(100);
			}
		}

		/// <summary>
		/// Values 0 to 4 map straight to EnvMode; any larger value maps to EnvMode.Amp.
		/// </summary>
		static EnvMode EnvFromDevice(int env)
		{
			if (env < 5)
				return (EnvMode)env;
			else
				return EnvMode.Amp;
		}

		/// <summary>
		/// Inverts a 0–1 level onto the device's 0–7 scale: 1.0 gives 0, 0.0 gives 7, and 0.5 gives
		/// 3.5, which Math.Round's default to-even rounding makes 4.
		/// </summary>
		static int AncToDevice(float anc)
		{
			return (int)Math.Round(7 *  (1 - anc));
		}

		/// <summary>
		/// Derives the ANC level from the env mode alone: 0 gives 1.0, 2 gives 0.5, and 4 or more
		/// gives 0.
		/// </summary>
		static float AncFromDeviceEnvMode(int env)
		{
			if (env >= 4)
				return 0.0f;
			return 1.0f - env / 4.0f;
		}

		static int AmpToDevice(float amp)
		{
			return (int)Math.Round(7 * (1 - amp));
		}

		static float AmpFromDevice(int amp)
		{
			return 1.0f - amp / 7.0f;
		}

		public async Task ReadStatus()
		{
			byte[] data = CommandSerializer.ReadStatus();
			SendData(data);
			await Task.Delay(100);
		}

		public async Task WriteStatus()
		{
			int devEnv = (int)this.device.CurEnvMode;
			int devAnc = AncToDevice(this.device.AncValue);
			int devAmp = AmpToDevice(this.device.AmpValue);

			// Left and right receive the same ANC and amplifier values.
			byte[] data = CommandSerializer.WriteStatus(devEnv, devAnc, devAnc, devAmp, devAmp);
			SendData(data);
			await Task.Delay(100);
		}

		public async Task CheckConnection()
		{
			byte[] data = CommandSerializer.CheckConnection();
			SendData(data);
			await Task.Delay(200);
		}

		public async Task SaveChanges()
		{
			byte[] data = CommandSerializer.SaveChanges();
			SendData(data);
			await Task.Delay(100);
		}

		public async Task ReadSettings()
		{
			byte[] data = CommandSerializer.ReadSettings();
			SendData(data);
			await Task.Delay(100);
		}

		public async Task ReadFirmwareVersion()
		{
			byte[] data = CommandSerializer.ReadFirmwareVersion();
			SendData(data);
			await Task.Delay(100);
		}

		static byte SettingToDevice(bool setting)
		{
			return setting ? (byte)1 : (byte)0 ;
		}

		public async Task WriteSettings()
		{
			byte[] data = CommandSerializer.WriteSettings(SettingToDevice(this.device.Settings.lightSensor),
			                                              SettingToDevice(this.device.Settings.touch),
			                                              SettingToDevice(this.device.Settings.autoShutdown),
			                                              SettingToDevice(this.device.Settings.alwaysOn));
			SendData(data);
			await Task.Delay(100);
		}

		/// <summary>
		/// For the AW83 product, the env mode is first set to AncMax and written, waiting out that
		/// write's delay, before the reset is sent; this path uses the app-wide App.device and
		/// App.deviceController rather than this instance's device.
		/// </summary>
		public async Task FactoryReset()
		{
		    if(App.device.curProduct == Product.AW83)
            {
				App.device.CurEnvMode = EnvMode.AncMax;
				await App.deviceController.WriteStatus();
			}

			byte[] data = CommandSerializer.FactoryReset();
			SendData(data);
			await Task.Delay(100);
		}

		void SendData(byte[] data)
		{
			App.bluetooth.SendDataToDevice(data);
		}

		public void ParseReceivedData(byte[] data)
		{
			// Every reply body starts at cpr.offset + 2, past the zero byte and the command ID, so
			// each minlength counts those two bytes plus the body.
			CommandParseResult cpr = CommandSerializer.GetReceivedCommand(data);
			switch ((Command)cpr.command)
			{
				case Command.WriteNode:
					Console.WriteLine("recevied msg: write node ok");
					break;
				case Command.ReadNode:
					{
						Console.WriteLine("recevied msg: node data");
						int minlength = 9;
						if (cpr.length >= minlength)
						{
							NodeData nodeData = CommandSerializer.ParseNodeData(data, cpr.offset + 2);
							int index = ModeIndexFromDevice(nodeData.modeId >> 4);
							// Replies for modes beyond this device's list are dropped.
							if (index >= this.device.EqModeList.Count)
								return;
							int nodeIndex = NodeIndexFromDevice(nodeData.nodeId);

							EqMode mode = this.device.EqModeList[index];
							Node node = mode.listNodes[nodeIndex];
							node.freq = nodeData.frequency;
							node.gain = GainFromDevice(nodeData.gain);
							node.q = QFromDevice(nodeData.q);

							Console.WriteLine("updated node: mode=" + index +
													  ", node=" + nodeIndex +
													  ", frequency=" + node.freq +
													  ", gain=" + node.gain +
													  ", q=" + node.q);
						}
					}
					break;
				case Command.SelectMode:
					Console.WriteLine("recevied msg: select mode ok");
					break;
				case Command.ReadStatus:
					{
						int minlength = 8;
						if (cpr.length >= minlength)
						{
							StatusData statusData = CommandSerializer.ParseStatusData(data, cpr.offset + 2);
							Console.WriteLine("received msg: status data, " + statusData.ToString());

							int mode = ModeIndexFromDevice(statusData.eqMode);
							// An unknown EQ mode leaves CurEqIndex as it was, but env, ANC and
							// amplifier values are still updated.
							if (mode >= device.EqModeList.Count)
							{
								Console.WriteLine("unsupported eq mode for this device.");
							}
							else
							{
								device.CurEqIndex = mode;
								Console.WriteLine("updated status: CurMode={0}", device.EqModeList[device.CurEqIndex].Name);
							}

							device.CurEnvMode = EnvFromDevice(statusData.envMode);
							device.AncValue = AncFromDeviceEnvMode(statusData.envMode);
							device.AmpValue = AmpFromDevice(statusData.ampLeft);

							Console.WriteLine("updated status: EnvMode={0}, AncValue={1:F2}, AmpValue={2:F2}", device.CurEnvMode, device.AncValue, device.AmpValue);
						}
					}
					break;
				case Command.WriteStatus:
					Console.WriteLine("recevied msg: write status ok");
					break;
				case Command.CheckConnection:
					Console.WriteLine("recevied msg: check connection ok");
					this.ReceivedCheckConnectionData?.Invoke(this, EventArgs.Empty);
					break;
				case Command.SaveChanges:
					Console.WriteLine("recevied msg: save changes ok");
					break;
				case Command.ReadSettings:
					{
						int minlength = 6;
						if (cpr.length >= minlength)
						{
							SettingsData settings = CommandSerializer.ParseSettingsData(data, cpr.offset + 2);
							this.device.Settings = settings;
							Console.WriteLine("updated settings: lightSensor={0}, touch={1}, autoShutdown={2}, alwaysOn={3}",
								settings.lightSensor, settings.touch,settings.autoShutdown, settings.alwaysOn);
						}
					}
					break;
				case Command.WriteSettings:
					Console.WriteLine("recevied msg: write settings ok");
					break;
				case Command.FactoryReset:
					Console.WriteLine("recevied msg: factory reset ok");
					break;
				case Command.ReadFirmwareVersion:
					{
						int minlength = 7;
						if (cpr.length >= minlength)
						{
							FirmwareVersionData firmwareVersion = CommandSerializer.ParseFirmwareVersionData(data, cpr.offset + 2);
							this.device.FirmwareVersion = firmwareVersion;
							Console.WriteLine("updated firmwareVersion: " + firmwareVersion.ToString());
						}
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Unless the current index is already the first custom slot, sends SelectMode with raw
		/// mode 0. It then picks the first mode whose node frequencies equal those of the last
		/// mode, ignoring gain and Q; since the last mode is itself in the loop, a non-empty list
		/// always matches. Each mode needs at least as many nodes as the last one.
		/// </summary>
		public void GetRealEqIndex()
		{
			if (device.CurEqIndex != MyDevice.FIRST_CUSTOM_EQ_MODE_INDEX)
			{
				byte[] data = CommandSerializer.SelectMode(0);
				SendData(data);
			}

			EqMode customEqMode = device.EqModeList[device.EqModeList.Count - 1];
			for (int i = 0; i < device.EqModeList.Count; i++)
			{
				bool matched = true;
				EqMode item = device.EqModeList[i];
				for (int j = 0; j < customEqMode.listNodes.Count; j++)
				{
					if (customEqMode.listNodes[j].freq != item.listNodes[j].freq)
					{
						matched = false;
						break;
					}
				}
				if (matched)
				{
					device.CurEqIndex = i;
					break;
				}
			}
		}

		/// <summary>
		/// When the last (custom) mode is not current, saved node entries are loaded into its
		/// nodes, skipping blank ones; when it is current, its node values are saved instead.
		/// Malformed numbers make int.Parse or float.Parse throw.
		/// </summary>
		public void ReadRealCustomizeEqData()
		{
			if (device.CurEqIndex != device.EqModeList.Count - 1)
			{
				for (int i = 0; i < MyDevice.MAX_EQ_NODE_COUNT; i++)
				{
					string nodePref = Preferences.Get(DeviceController.NodePrefix + i, "");
					if (!string.IsNullOrWhiteSpace(nodePref))
					{
						string[] nodeArray = nodePref.Split(new string[] { ",", }, StringSplitOptions.None);
						EqMode cusEqMode = device.EqModeList[device.EqModeList.Count - 1];
						Node node = cusEqMode.listNodes[i];
						// Entries are "freq,gain,q" with invariant decimals; any other field count
						// is ignored.
						if (nodeArray.Length == 3)
						{
							node.freq = int.Parse(nodeArray[0]);
							node.gain = float.Parse(nodeArray[1], CultureInfo.InvariantCulture);
							node.q = float.Parse(nodeArray[2], CultureInfo.InvariantCulture);
						}
					}
				}
			}
			else
			{
				EqMode currentMode = device.EqModeList[device.CurEqIndex];
				for (int i = 0; i < MyDevice.MAX_EQ_NODE_COUNT; i++)
				{
					Node curentNode = currentMode.listNodes[i];
					Preferences.Set(DeviceController.NodePrefix + i, curentNode.freq + "," +
						curentNode.gain.ToString(CultureInfo.InvariantCulture) + "," +
						curentNode.q.ToString(CultureInfo.InvariantCulture));
				}
			}
		}
	}
}
