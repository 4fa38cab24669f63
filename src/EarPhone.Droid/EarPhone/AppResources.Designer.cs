using System.Reflection;

namespace EarPhone {


	// auto-generated

	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class AppResources {
	
		private static global::System.Resources.ResourceManager resourceMan;
	
		private static global::System.Globalization.CultureInfo resourceCulture;
	
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal AppResources() { }

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(

						"EarPhone.Droid.Resx.AppResources"

					, typeof(AppResources).GetTypeInfo().Assembly

					);

					resourceMan = temp;

				}

				return resourceMan;

			}

		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}

		internal static string GetString(string key) {

			return ResourceManager.GetString(key, resourceCulture);

		}


		internal static string PageOneTitle

		{

			get {

				return ResourceManager.GetString("PageOneTitle", resourceCulture);

			}

		}


		internal static string AncOff

		{

			get {

				return ResourceManager.GetString("AncOff", resourceCulture);

			}

		}


		internal static string AncIndoor

		{

			get {

				return ResourceManager.GetString("AncIndoor", resourceCulture);

			}

		}


		internal static string AncOutdoor

		{

			get {

				return ResourceManager.GetString("AncOutdoor", resourceCulture);

			}

		}


		internal static string AncComm

		{

			get {

				return ResourceManager.GetString("AncComm", resourceCulture);

			}

		}


		internal static string AncAirplane

		{

			get {

				return ResourceManager.GetString("AncAirplane", resourceCulture);

			}

		}


		internal static string PageTwoTitle

		{

			get {

				return ResourceManager.GetString("PageTwoTitle", resourceCulture);

			}

		}


		internal static string PageThreeTitle

		{

			get {

				return ResourceManager.GetString("PageThreeTitle", resourceCulture);

			}

		}


		internal static string EqModeMonitor

		{

			get {

				return ResourceManager.GetString("EqModeMonitor", resourceCulture);

			}

		}


		internal static string EqModePop

		{

			get {

				return ResourceManager.GetString("EqModePop", resourceCulture);

			}

		}


		internal static string EqModeHiFi

		{

			get {

				return ResourceManager.GetString("EqModeHiFi", resourceCulture);

			}

		}


		internal static string EqModeRock

		{

			get {

				return ResourceManager.GetString("EqModeRock", resourceCulture);

			}

		}


		internal static string EqModeJazz

		{

			get {

				return ResourceManager.GetString("EqModeJazz", resourceCulture);

			}

		}


		internal static string EqModeCustom

		{

			get {

				return ResourceManager.GetString("EqModeCustom", resourceCulture);

			}

		}


		internal static string EqReset

		{

			get {

				return ResourceManager.GetString("EqReset", resourceCulture);

			}

		}


		internal static string MusicList

		{

			get {

				return ResourceManager.GetString("MusicList", resourceCulture);

			}

		}


		internal static string MusicListClose

		{

			get {

				return ResourceManager.GetString("MusicListClose", resourceCulture);

			}

		}


		internal static string ConnectEarPhone

		{

			get {

				return ResourceManager.GetString("ConnectEarPhone", resourceCulture);

			}

		}


		internal static string ConnectSearching

		{

			get {

				return ResourceManager.GetString("ConnectSearching", resourceCulture);

			}

		}


		internal static string Connecting

		{

			get {

				return ResourceManager.GetString("Connecting", resourceCulture);

			}

		}


		internal static string ConnectBeforeTip

		{

			get {

				return ResourceManager.GetString("ConnectBeforeTip", resourceCulture);

			}

		}


		internal static string ConnectDoneTip

		{

			get {

				return ResourceManager.GetString("ConnectDoneTip", resourceCulture);

			}

		}


		internal static string BtNotEnable

		{

			get {

				return ResourceManager.GetString("BtNotEnable", resourceCulture);

			}

		}


		internal static string Setting

		{

			get {

				return ResourceManager.GetString("Setting", resourceCulture);

			}

		}


		internal static string Cancel

		{

			get {

				return ResourceManager.GetString("Cancel", resourceCulture);

			}

		}


		internal static string NeedPermissionTip

		{

			get {

				return ResourceManager.GetString("NeedPermissionTip", resourceCulture);

			}

		}


		internal static string ConnectingControlChannel

		{

			get {

				return ResourceManager.GetString("ConnectingControlChannel", resourceCulture);

			}

		}


		internal static string OpenSettings

		{

			get {

				return ResourceManager.GetString("OpenSettings", resourceCulture);

			}

		}


		internal static string ConnectHeadset_Prefix

		{

			get {

				return ResourceManager.GetString("ConnectHeadset_Prefix", resourceCulture);

			}

		}


		internal static string ConnectHeadset_Suffix

		{

			get {

				return ResourceManager.GetString("ConnectHeadset_Suffix", resourceCulture);

			}

		}


		internal static string BluetoothNotEnabledTitle

		{

			get {

				return ResourceManager.GetString("BluetoothNotEnabledTitle", resourceCulture);

			}

		}


		internal static string BluetoothNotEnabledTip

		{

			get {

				return ResourceManager.GetString("BluetoothNotEnabledTip", resourceCulture);

			}

		}


		internal static string OK

		{

			get {

				return ResourceManager.GetString("OK", resourceCulture);

			}

		}


		internal static string SmartPlayPause

		{

			get {

				return ResourceManager.GetString("SmartPlayPause", resourceCulture);

			}

		}


		internal static string SmartPlayPauseTip

		{

			get {

				return ResourceManager.GetString("SmartPlayPauseTip", resourceCulture);

			}

		}


		internal static string TransparencyMode

		{

			get {

				return ResourceManager.GetString("TransparencyMode", resourceCulture);

			}

		}


		internal static string TransparencyModeTip

		{

			get {

				return ResourceManager.GetString("TransparencyModeTip", resourceCulture);

			}

		}


		internal static string AirplaneMode

		{

			get {

				return ResourceManager.GetString("AirplaneMode", resourceCulture);

			}

		}


		internal static string AirplaneModeTip

		{

			get {

				return ResourceManager.GetString("AirplaneModeTip", resourceCulture);

			}

		}


		internal static string SysSetting

		{

			get {

				return ResourceManager.GetString("SysSetting", resourceCulture);

			}

		}


		internal static string DeviceModel

		{

			get {

				return ResourceManager.GetString("DeviceModel", resourceCulture);

			}

		}


		internal static string SwitchLanguage

		{

			get {

				return ResourceManager.GetString("SwitchLanguage", resourceCulture);

			}

		}


		internal static string SwitchLanguageTip

		{

			get {

				return ResourceManager.GetString("SwitchLanguageTip", resourceCulture);

			}

		}


		internal static string Language

		{

			get {

				return ResourceManager.GetString("Language", resourceCulture);

			}

		}


		internal static string DeviceReset

		{

			get {

				return ResourceManager.GetString("DeviceReset", resourceCulture);

			}

		}


		internal static string DeviceResetTip

		{

			get {

				return ResourceManager.GetString("DeviceResetTip", resourceCulture);

			}

		}


		internal static string IsResetTip

		{

			get {

				return ResourceManager.GetString("IsResetTip", resourceCulture);

			}

		}


		internal static string ResetConfirm

		{

			get {

				return ResourceManager.GetString("ResetConfirm", resourceCulture);

			}

		}


		internal static string ResetCancel

		{

			get {

				return ResourceManager.GetString("ResetCancel", resourceCulture);

			}

		}


		internal static string UpdateAlertBatteryLowTips

		{

			get {

				return ResourceManager.GetString("UpdateAlertBatteryLowTips", resourceCulture);

			}

		}


		internal static string updateAlertBatteryLowTitle

		{

			get {

				return ResourceManager.GetString("updateAlertBatteryLowTitle", resourceCulture);

			}

		}


		internal static string EarPhone83

		{

			get {

				return ResourceManager.GetString("EarPhone83", resourceCulture);

			}

		}


		internal static string EarPhone85

		{

			get {

				return ResourceManager.GetString("EarPhone85", resourceCulture);

			}

		}


		internal static string DontFindDevice

		{

			get {

				return ResourceManager.GetString("DontFindDevice", resourceCulture);

			}

		}


		internal static string StepOneText

		{

			get {

				return ResourceManager.GetString("StepOneText", resourceCulture);

			}

		}


		internal static string StepOneTip

		{

			get {

				return ResourceManager.GetString("StepOneTip", resourceCulture);

			}

		}


		internal static string StepTwoText

		{

			get {

				return ResourceManager.GetString("StepTwoText", resourceCulture);

			}

		}


		internal static string StepThreeText

		{

			get {

				return ResourceManager.GetString("StepThreeText", resourceCulture);

			}

		}


		internal static string AncModeSelected

		{

			get {

				return ResourceManager.GetString("AncModeSelected", resourceCulture);

			}

		}


		internal static string SmartMode

		{

			get {

				return ResourceManager.GetString("SmartMode", resourceCulture);

			}

		}


		internal static string SmartModeTip

		{

			get {

				return ResourceManager.GetString("SmartModeTip", resourceCulture);

			}

		}


		internal static string BusMode

		{

			get {

				return ResourceManager.GetString("BusMode", resourceCulture);

			}

		}


		internal static string BusModeTip

		{

			get {

				return ResourceManager.GetString("BusModeTip", resourceCulture);

			}

		}


		internal static string FuncSetting

		{

			get {

				return ResourceManager.GetString("FuncSetting", resourceCulture);

			}

		}


		internal static string AutoOff

		{

			get {

				return ResourceManager.GetString("AutoOff", resourceCulture);

			}

		}


		internal static string AutoOffTip

		{

			get {

				return ResourceManager.GetString("AutoOffTip", resourceCulture);

			}

		}


		internal static string AutoStart

		{

			get {

				return ResourceManager.GetString("AutoStart", resourceCulture);

			}

		}


		internal static string AutoStartTip

		{

			get {

				return ResourceManager.GetString("AutoStartTip", resourceCulture);

			}

		}


		internal static string SystemSetting

		{

			get {

				return ResourceManager.GetString("SystemSetting", resourceCulture);

			}

		}


		internal static string FirmwareUpadte

		{

			get {

				return ResourceManager.GetString("FirmwareUpadte", resourceCulture);

			}

		}


		internal static string CurVersion

		{

			get {

				return ResourceManager.GetString("CurVersion", resourceCulture);

			}

		}


		internal static string CheckUpdate

		{

			get {

				return ResourceManager.GetString("CheckUpdate", resourceCulture);

			}

		}


		internal static string FirmwareUpgrade

		{

			get {

				return ResourceManager.GetString("FirmwareUpgrade", resourceCulture);

			}

		}


		internal static string FirmwareUpgradeTips

		{

			get {

				return ResourceManager.GetString("FirmwareUpgradeTips", resourceCulture);

			}

		}


		internal static string UpdateSuccess

		{

			get {

				return ResourceManager.GetString("UpdateSuccess", resourceCulture);

			}

		}


		internal static string UpdateFailureTip

		{

			get {

				return ResourceManager.GetString("UpdateFailureTip", resourceCulture);

			}

		}


		internal static string DataTransferComplete

		{

			get {

				return ResourceManager.GetString("DataTransferComplete", resourceCulture);

			}

		}


		internal static string DataTransferCompleteTip

		{

			get {

				return ResourceManager.GetString("DataTransferCompleteTip", resourceCulture);

			}

		}


		internal static string Yes

		{

			get {

				return ResourceManager.GetString("Yes", resourceCulture);

			}

		}


		internal static string No

		{

			get {

				return ResourceManager.GetString("No", resourceCulture);

			}

		}


		internal static string DataCommit

		{

			get {

				return ResourceManager.GetString("DataCommit", resourceCulture);

			}

		}


		internal static string DataCommitTip

		{

			get {

				return ResourceManager.GetString("DataCommitTip", resourceCulture);

			}

		}


		internal static string CurFirmwareVersion

		{

			get {

				return ResourceManager.GetString("CurFirmwareVersion", resourceCulture);

			}

		}


		internal static string NewFirmwareVersion

		{

			get {

				return ResourceManager.GetString("NewFirmwareVersion", resourceCulture);

			}

		}


		internal static string ConnectionDropped

		{

			get {

				return ResourceManager.GetString("ConnectionDropped", resourceCulture);

			}

		}

	}

}
