/*
 * Drives a firmware upgrade of the connected earphone over Gaia VM-upgrade commands. Tapping
 * update, or the device becoming ready again, sends a VM connect; each reply comes into
 * ParseReceivedUpdateData, which handles VM connect, control and disconnect replies and unwraps
 * VMU packets from event notifications into HandleVMUPacket. The VMU exchange runs sync, start,
 * data chunks served from an embedded firmware image on each data-bytes request, then validation,
 * transfer complete and commit, with user dialogs at transfer complete and commit. Flags such as
 * wasLastPacket, hasToDisconnect, isOnlyAborting and hasReceivedFatalError carry state from one
 * reply to the handler of the next, and mResumePoint, reported at sync, decides where a restarted
 * session continues. Most UI changes from reply handlers are posted to the main thread.
 */
using System;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Colors = Xamarin.Forms.Color;
using System.IO;
using System.Reflection;

namespace EarPhone
{
    public partial class UpdatePage83 : ContentPage
    {
        /// <summary>
        /// Where the upgrade stands; starts as the enum's zero value, is set from the sync
        /// confirmation and moved forward locally as stages pass, and is read only by
        /// ReceiveStartCFM.
        /// </summary>
        private ResumePoints mResumePoint = default;

        private GaiaLink mGaiaLink;

        /// <summary>
        /// Set when the user declines at transfer complete or commit; the next successful VM
        /// control reply then ends the session through DisconnectUpdate, and a failed one clears
        /// it.
        /// </summary>
        private bool hasToDisconnect = false;

        /// <summary>
        /// Set by handleVMUpdateErrors for any error code other than the two it handles; makes
        /// AbortUpdate echo mReceivedErrorCode back instead of sending an abort request, and is
        /// cleared on VM disconnect.
        /// </summary>
        private bool hasReceivedFatalError = false;

        private byte[] mReceivedErrorCode;

        /// <summary>
        /// True from StartUpdate, or from a restart after an abort confirmation, until completion
        /// or AbortUpdate; AbortUpdate does nothing while it is false, so a second abort is
        /// ignored.
        /// </summary>
        private bool isUpdating = false;

        /// <summary>
        /// Counts retries of the start request while the device reports it is not ready; reset on
        /// success or on final failure.
        /// </summary>
        private int mStartAttempts = 0;

        /// <summary>
        /// Byte offset in the firmware image of the next chunk to send; returns to 0 after the last
        /// chunk and on VM disconnect.
        /// </summary>
        private int startOffset;

        private const int START_ATTEMPTS_MAX = 5;

        /// <summary>
        /// Largest data field one VMU packet can carry inside a Gaia payload; ReceiveDataBytesReq
        /// caps chunks at one less so the flag byte that sendData puts in front still fits.
        /// </summary>
        private static int MAX_DATA = Gaia.MAX_PAYLOAD - VMUPacket.LENGTH_REQUIRED_INFORMATION;


        public string EarPhone83 { get { return AppResources.EarPhone83; } }
        public string CheckUpdate { get { return AppResources.CheckUpdate; } }
        public string FirmwareUpgrade { get { return AppResources.FirmwareUpgrade; } }
        public string FirmwareUpgradeTips { get { return AppResources.FirmwareUpgradeTips; } }
        /// <summary>
        /// The target version shown here matches the check in OnClickUpdate, which allows an update
        /// only while the shown current version is below V2.
        /// </summary>
        public string NewFirmwareVersion { get { return AppResources.NewFirmwareVersion + ": V2.0"; } }

        /// <summary>
        /// Replaced by the localized text in the constructor.
        /// </summary>
        private string version = "Headphone firmware version: " + 0;
        public string Version
        {
            get { return version; }
            set
            {
                if (version != value)
                {
                    version = value;
                    OnPropertyChanged("Version");
                }
            }
        }

        public string Cancel { get { return AppResources.Cancel; } }

        /// <summary>
        /// Set after the final data chunk is sent; the next successful VM control reply then moves
        /// on to validation.
        /// </summary>
        bool wasLastPacket = false;

        bool isOnlyAborting = false;

        /// <summary>
        /// Firmware image, loaded lazily on the first data request and dropped after the last
        /// chunk, so a later transfer reads it again.
        /// </summary>
        byte[] file;

        private bool isAborting;

        public UpdatePage83()
        {
            InitializeComponent();
            BindingContext = this;
            mGaiaLink = new GaiaLink();
            // The shown version is the stored value plus one, so a stored 0 reads V1.0 and a
            // stored 1 reads V2.0.
            Version = AppResources.CurFirmwareVersion + ": V" + (App.device.FirmwareVersion.version + 1) + ".0";
        }

        /// <summary>
        /// Handlers are attached while the page is shown and removed in OnDisappearing; the two
        /// must stay paired or a hidden page would keep reacting to device data and reconnects.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.IsUpdate = true;
            App.DeviceUpdateDataReceived += ParseReceivedUpdateData;
            App.bluetooth.DeviceReady += OnDeviceReady;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Releases the keep-awake request made in StartUpdate and clears the app-wide update
            // flags, even if an upgrade is still running.
            ScreenLock.RequestRelease();
            App.IsUpdate = false;
            App.IsStartUpdating = false;
            App.DeviceUpdateDataReceived -= ParseReceivedUpdateData;
            App.bluetooth.DeviceReady -= OnDeviceReady;
        }

        /// <summary>
        /// Runs when the Bluetooth layer reports the device ready, including after the reconnect
        /// scheduled by ReConnect; reception starts and the connection is checked before a new VM
        /// connect, so a reconnected device continues from its resume point.
        /// </summary>
        private async void OnDeviceReady(object sender, Bluetooth.BluetoothDeviceEventArgs e)
        {
            App.bluetooth.StartReceiveData();
            await App.deviceController.CheckConnection();
            Device.BeginInvokeOnMainThread(StartUpdate);
        }

        public void ParseReceivedUpdateData(object sender, byte[] data)
        {
            if (data == null)
            {
                return;
            }

            byte[] payload = null;
            int flags = data[Gaia.OFFS_FLAGS];
            // The payload runs from OFFS_PAYLOAD to the end, less one trailing byte when
            // FLAG_CHECK is set; with a payload offset of 4, a 12-byte frame with the flag yields
            // 7 payload bytes.
            int length = data.Length - Gaia.OFFS_PAYLOAD;
            if ((flags & Gaia.FLAG_CHECK) != 0)
            {
                length--;
            }
            // Two bytes read big-endian at OFFS_COMMAND_ID, then masked down to the command bits
            // before the switch.
            int commandId = GetIntFromByteArray(data, Gaia.OFFS_COMMAND_ID);
            int com = commandId & Gaia.COMMAND_MASK;
            if (length > 0)
            {
                payload = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    payload[i] = data[i + Gaia.OFFS_PAYLOAD];
                }
            }
            // Every handled reply needs at least one payload byte, a status or an event id, so
            // frames without a payload are dropped here.
            if (payload == null || payload.Length == 0)
            {
                return;
            }
            bool status = false;
            switch (com)
            {
                case Gaia.COMMAND_VM_UPGRADE_CONNECT:
                    // A status byte of 0 accepts the VM connection and starts notification
                    // registration and sync; any other value goes to AbortUpdate.
                    status = (payload[0] == 0x00);
                    if (status)
                    {
                        DoUpdate();
                    }
                    else
                    {
                        AbortUpdate();
                    }
                    Console.WriteLine("Received \"VM connection\" packet with a " + status + " status.");
                    break;
                case Gaia.COMMAND_VM_UPGRADE_DISCONNECT:
                    status = (payload[0] == 0x00);
                    Console.WriteLine("Received \"VM disconnection\" packet with a " + status + " status.");
                    onVMDisconnected();
                    break;
                // VM control replies acknowledge each packet sent with COMMAND_VM_UPGRADE_CONTROL,
                // and their status decides whether the pending wasLastPacket or hasToDisconnect
                // action runs.
                case Gaia.COMMAND_VM_UPGRADE_CONTROL:
                    status = (payload[0] == 0x00);
                    if (status)
                    {
                        onVMControlSucceed();
                    }
                    else
                    {
                        onVMControlFailed();
                    }
                    Console.WriteLine("Received \"VM Control\" packet with a " + status + " status.");
                    break;
                // The notification command's payload carries an event id followed by the event data.
                case Gaia.COMMAND_EVENT_NOTIFICATION:
                    Console.WriteLine("Received \"Notification\" packet.");
                    HandleEvent(payload);
                    break;
                default:
                    if ((com & Gaia.ACK_MASK) != 0)
                    {
                        Console.WriteLine("ACK - command: " + com.ToString());
                    }
                    break;
            }
        }

        /// <summary>
        /// Resets per-transfer state when the device confirms the VM disconnect, so the next
        /// session starts from offset 0.
        /// </summary>
        public void onVMDisconnected()
        {
            if (hasReceivedFatalError)
            {
                hasReceivedFatalError = false;
            }
            startOffset = 0;
        }

        /// <summary>
        /// wasLastPacket is checked before hasToDisconnect, so an acknowledged final chunk leads to
        /// the validation request even if a disconnect is pending.
        /// </summary>
        public void onVMControlSucceed()
        {
            if (wasLastPacket)
            {
                wasLastPacket = false;
                setResumePoint(ResumePoints.VALIDATION);
                SendValidationDoneReq();
            }
            else if (hasToDisconnect)
            {
                hasToDisconnect = false;
                DisconnectUpdate();
            }
        }

        /// <summary>
        /// A failed reply cancels both pending follow-ups rather than retrying them.
        /// </summary>
        public void onVMControlFailed()
        {
            wasLastPacket = false;
            hasToDisconnect = false;
        }

        /**
     * Handle an event notification received from the remote device.
     */
        private void HandleEvent(byte[] payload)
        {
            // The first byte is the event id and the rest is the VMU packet itself; notifications
            // for other events are ignored.
            var eventId = payload[0];
            if (eventId == (byte)Gaia.EventId.VMU_PACKET)
            {
                byte[] userPayload = new byte[payload.Length - 1];
                Array.Copy(payload, 1, userPayload, 0, payload.Length - 1);

                VMUPacket packet = VMUPacket.BuildPacketFromBytes(userPayload);
                HandleVMUPacket(packet);
            }
        }

        private void HandleVMUPacket(VMUPacket packet)
        {
            switch (packet.GetOpCode())
            {
                case OpCodes.UPDATE_SYNC_CFM:
                    {
                        ReceiveSyncCFM(packet);
                        break;
                    }
                case OpCodes.UPDATE_START_CFM:
                    {
                        ReceiveStartCFM(packet);
                        break;
                    }
                case OpCodes.UPDATE_DATA_BYTES_REQ:
                    {
                        ReceiveDataBytesReq(packet);
                        break;
                    }
                case OpCodes.UPDATE_ABORT_CFM:
                    // Error 0x0081 sets isOnlyAborting. In that case the abort confirmation starts
                    // a fresh sync instead of closing the session, and the session counts as
                    // running again.
                    if (isOnlyAborting)
                    {
                        Console.WriteLine("received UPDATE_ABORT_CFM");
                        isUpdating = true;
                        App.IsStartUpdating = true;
                        DoUpdate();
                        isOnlyAborting = false;
                    }
                    else
                    {
                        Console.WriteLine("received UPDATE_ABORT_CFM");
                        DisconnectUpdate();
                    }
                    break;

                case OpCodes.UPDATE_ERROR_WARN_IND:
                    Console.WriteLine("received UPDATE_ERROR_WARN_IND");
                    handleVMUpdateErrors(packet);
                    break;

                // Each validation-done confirmation is answered with another validation request,
                // so the page keeps asking until the device moves on to transfer complete.
                case OpCodes.UPDATE_IS_VALIDATION_DONE_CFM:
                    Console.WriteLine("received UPDATE_IS_VALIDATION_DONE_CFM");
                    SendValidationDoneReq();
                    break;

                case OpCodes.UPDATE_TRANSFER_COMPLETE_IND:
                    Console.WriteLine("received UPDATE_TRANSFER_COMPLETE_IND");
                    setResumePoint(ResumePoints.TRANSFER_COMPLETE);
                    ReceiveTransferCompleteInd();
                    break;

                case OpCodes.UPDATE_COMMIT_REQ:
                    Console.WriteLine("received UPDATE_COMMIT_RES");
                    ReceiveCommitReq();
                    break;

                // Only records the commit resume point; nothing is sent back here.
                case OpCodes.UPDATE_ERASE_SQIF_REQ:
                    Console.WriteLine("received UPDATE_ERASE_SQIF_REQ");
                    setResumePoint(ResumePoints.COMMIT);
                    break;

                case OpCodes.UPDATE_COMPLETE_IND:
                    UpdateComplete();
                    Console.WriteLine("The update is complete.");
                    break;

                default:
                    Console.WriteLine("Received VM packet: " + Utils.GetStringFromBytes(packet.getBytes()));
                    break;
            }
        }

        private void OnClickBack(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        private void OnClickUpdate(object sender, EventArgs e)
        {
            // Same plus-one rule as the displayed version: a stored 0 starts the update, a stored
            // 1 or more shows the up-to-date toast.
            if (App.device.FirmwareVersion.version + 1 < 2)
            {
                StartUpdate();
            }
            else
            {
                ShowToast("Firmware version is up to date.", false);
            }
        }

        private void OnClickCancelUpdate(object sender, EventArgs e)
        {
            // Hides the progress and then calls AbortUpdate, which sends something only while an
            // update is running.
            isAborting = true;
            progressLayout.IsVisible = false;
            progressBar.Progress = 0;
            AbortUpdate();
        }

        private void ShowProgressDialog()
        {
            progressLabel.Text = "0%";
            progressBar.Progress = 0;
            progressLayout.IsVisible = true;
        }

        /// <summary>
        /// Called from reply handlers, so the change is posted to the main thread; the whole
        /// percent is scaled to the bar's 0 to 1 range, and 100 or more hides the layout. Nothing
        /// changes once the layout is hidden, such as after a cancel.
        /// </summary>
        private void UpdateProgress(int progress)
        {
            if (progressLayout.IsVisible)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    progressLabel.Text = progress + "%";
                    progressBar.Progress = progress / 100.0f;
                    if (progress >= 100)
                    {
                        progressLayout.IsVisible = false;
                    }
                });
            }
        }

        /// <summary>
        /// Keeps the screen on until the page disappears, marks the session running and opens the
        /// VM connection; the device's connect reply continues in ParseReceivedUpdateData.
        /// </summary>
        private void StartUpdate()
        {
            ScreenLock.RequestActive();
            isUpdating = true;
            App.IsStartUpdating = true;
            ShowProgressDialog();
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_VM_UPGRADE_CONNECT);
        }

        /// <summary>
        /// The dialog has an empty cancel text, and its callback disconnects Bluetooth whatever the
        /// result.
        /// </summary>
        private void UpdateComplete()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                isUpdating = false;
                progressLayout.IsVisible = false;
                UserDialogs.Instance.HideLoading();
                App.IsStartUpdating = false;
                var config = new Acr.UserDialogs.ConfirmConfig();
                config.SetMessage(AppResources.UpdateSuccess)
                .SetOkText(AppResources.OK)
                .SetCancelText("")
                .SetAction(UpdateCompleteAction);
                UserDialogs.Instance.Confirm(config);
            });
        }

        private void UpdateCompleteAction(bool b)
        {
            App.bluetooth.DisconnectDevice();
        }

        private void ShowToast(string text, bool isError)
        {
            var config = new Acr.UserDialogs.ToastConfig(text);
            config.SetDuration(3000);
            config.SetBackgroundColor(System.Drawing.Color.FromArgb(255, 255, 255));
            if (isError)
            {
                config.SetMessageTextColor(System.Drawing.Color.FromArgb(255, 0, 0));
            }
            else
            {
                config.SetMessageTextColor(System.Drawing.Color.FromArgb(0, 170, 236));
            }
            UserDialogs.Instance.Toast(config);
        }

        private void DoUpdate()
        {
            // Registers for the VMU packet event before syncing, so the VMU replies arrive as
            // notifications that HandleEvent can parse. DisconnectUpdate cancels it again.
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_REGISTER_NOTIFICATION, new byte[] { (byte)Gaia.EventId.VMU_PACKET });
            SendSyncReq();
        }

        /// <summary>
        /// Asks the user whether to continue once the whole image has been sent; the answer goes to
        /// TransferCompleteAction.
        /// </summary>
        private void ReceiveTransferCompleteInd()
        {
            setResumePoint(ResumePoints.TRANSFER_COMPLETE);
            Device.BeginInvokeOnMainThread(() =>
            {
                progressLayout.IsVisible = false;
                var config = new Acr.UserDialogs.ConfirmConfig();
                config.UseYesNo()
                .SetMessage(AppResources.DataTransferCompleteTip)
                .SetTitle(AppResources.DataTransferComplete)
                .SetOkText(AppResources.Yes)
                .SetCancelText(AppResources.No)
                .SetAction(TransferCompleteAction);
                UserDialogs.Instance.Confirm(config);
            });
        }

        /// <summary>
        /// Yes sends continue and shows a loading indicator that the commit dialog or completion
        /// hides; no sends the abort choice and flags the session for disconnection on the next
        /// successful control reply.
        /// </summary>
        private void TransferCompleteAction(bool b)
        {
            if (b)
            {
                UserDialogs.Instance.ShowLoading("Updating");
                SendTransferCompleteReq(true);
            }
            else
            {
                SendTransferCompleteReq(false);
                hasToDisconnect = true;
            }
        }

        private void ReceiveCommitReq()
        {
            Console.WriteLine("received UPDATE_COMMIT_RES");
            setResumePoint(ResumePoints.COMMIT);
            AskForCommitCFM();
        }

        /// <summary>
        /// Hides the loading indicator and progress, then asks whether to commit; the answer goes
        /// to AskForCommitCFMAction.
        /// </summary>
        private void AskForCommitCFM()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.HideLoading();
                progressLayout.IsVisible = false;
                var config = new Acr.UserDialogs.ConfirmConfig();
                config.UseYesNo()
                .SetMessage(AppResources.DataCommitTip)
                .SetTitle(AppResources.DataCommit)
                .SetOkText(AppResources.Yes)
                .SetCancelText("")
                .SetAction(AskForCommitCFMAction);
                UserDialogs.Instance.Confirm(config);
            });
        }

        private void AskForCommitCFMAction(bool b)
        {
            if (b)
            {
                UserDialogs.Instance.ShowLoading("Updating");
                SendCommitCFM(true);
            }
            else
            {
                SendCommitCFM(false);
                hasToDisconnect = true;
            }
        }

        /// <summary>
        /// Wraps the chosen result opcode in a one-byte VMU packet and schedules a reconnect in
        /// either branch.
        /// </summary>
        private void SendTransferCompleteReq(bool process)
        {
            byte[] result = new byte[1];
            if (process)
            {
                result[0] = (byte)OpCodes.UPDATE_TRANSFER_COMPLETE_CONTINUE;
            }
            else
            {
                result[0] = (byte)OpCodes.UPDATE_TRANSFER_COMPLETE_ABORT;
            }

            VMUPacket packet = new VMUPacket(OpCodes.UPDATE_TRANSFER_COMPLETE_RES, 1, result);
            byte[] payload = packet.getBytes();
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_VM_UPGRADE_CONTROL, payload);
            Console.WriteLine("send UPDATE_TRANSFER_COMPLETE_RES: " + Utils.GetStringFromBytes(payload));
            ReConnect();

        }

        /// <summary>
        /// Waits 20 seconds before connecting to App.device.DeviceKey; the ready event from that
        /// connection re-enters OnDeviceReady and starts the session again.
        /// </summary>
        private void ReConnect()
        {
            Console.WriteLine("尝试重连..");
            Device.StartTimer(TimeSpan.FromSeconds(20), OnTimer);
        }
        private bool OnTimer()
        {
            App.bluetooth.ConnectDevice(App.device.DeviceKey);
            return false; // False = one time only, true = repeat
        }

        /// <summary>
        /// Same pattern as SendTransferCompleteReq, without the reconnect.
        /// </summary>
        private void SendCommitCFM(bool process)
        {
            byte[] result = new byte[1];
            if (process)
            {
                result[0] = (byte)OpCodes.UPDATE_COMMIT_CONTINUE;
            }
            else
            {
                result[0] = (byte)OpCodes.UPDATE_COMMIT_ABORT;
            }

            VMUPacket packet = new VMUPacket(OpCodes.UPDATE_COMMIT_CFM, 1, result);
            byte[] payload = packet.getBytes();
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_VM_UPGRADE_CONTROL, payload);
            Console.WriteLine("send UPDATE_COMMIT_CFM: " + Utils.GetStringFromBytes(payload));
        }

        private void handleVMUpdateErrors(VMUPacket packet)
        {
            byte[] code = packet.GetData();
            // The first two data bytes form the error code: 0x0081 restarts the session through an
            // abort, 0x0021 asks the user whether to sync again, and anything else is treated as
            // fatal, with its raw bytes kept for the echo in AbortUpdate.
            int errorCode = Utils.ExtractIntField(code, 0, 2, false);
            Console.WriteLine("Receive VM UPDATE ERRORS with code: " + Utils.GetStringFromBytes(code));

            switch (errorCode)
            {
                case 0x0081:
                    isOnlyAborting = true;
                    AbortUpdate();
                    break;
                case 0x0021:
                    displayBatteryLowAlert();
                    break;
                default:
                    hasReceivedFatalError = true;
                    mReceivedErrorCode = code;
                    AbortUpdate();
                    break;
            }
        }

        private void displayBatteryLowAlert()
        {
            var config = new Acr.UserDialogs.ConfirmConfig();
            config.UseYesNo()
            .SetTitle(AppResources.updateAlertBatteryLowTitle)
            .SetMessage(AppResources.UpdateAlertBatteryLowTips)
            .SetOkText(AppResources.OK)
            .SetCancelText(AppResources.ResetCancel)
            .SetAction(BatteryLowAction);
            UserDialogs.Instance.Confirm(config);
        }

        /// <summary>
        /// Yes sends a fresh sync request without aborting; no leaves the session as it is.
        /// </summary>
        private void BatteryLowAction(bool b)
        {
            if (b)
            {
                SendSyncReq();
            }
        }

        /// <summary>
        /// A fatal error is echoed back, followed by a VM disconnect and a failure toast; otherwise
        /// an abort request is sent and the rest happens on UPDATE_ABORT_CFM.
        /// </summary>
        public void AbortUpdate()
        {
            if (isUpdating)
            {
                isUpdating = false;
                App.IsStartUpdating = false;
                if (hasReceivedFatalError)
                {
                    sendErrorConfirmation(mReceivedErrorCode);
                    DisconnectUpdate();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShowToast(AppResources.UpdateFailureTip, true);
                    });
                }
                else
                {
                    sendAbortReq();
                }
            }
        }

        /// <summary>
        /// Sends the device's own error bytes back under the error-warn response opcode.
        /// </summary>
        private void sendErrorConfirmation(byte[] data)
        {
            VMUPacket packet = new VMUPacket(OpCodes.UPDATE_ERROR_WARN_RES, OpCodes.UPDATE_ERROR_WARN_RES_LENGTH, data);
            byte[] payload = packet.getBytes();
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_VM_UPGRADE_CONTROL, payload);
            Console.WriteLine("send UPDATE_ABORT_REQ: " + Utils.GetStringFromBytes(payload));
        }

        private void sendAbortReq()
        {
            VMUPacket packet = new VMUPacket(OpCodes.UPDATE_ABORT_REQ, 0, null);
            byte[] payload = packet.getBytes();
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_VM_UPGRADE_CONTROL, payload);
            Console.WriteLine("send UPDATE_ABORT_REQ: " + Utils.GetStringFromBytes(payload));
        }

        private void SendSyncReq()
        {
            // Built by hand as the opcode followed by fixed bytes, not through VMUPacket; the
            // device answers with UPDATE_SYNC_CFM carrying its resume point.
            byte[] payload = new byte[] { (byte)OpCodes.UPDATE_SYNC_REQ, 0x00, 0x04, 0x9C, 0x5E, 0xA0, 0x7A };
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_VM_UPGRADE_CONTROL, payload);
            Console.WriteLine("send UPDATE_SYNC_REQ: " + Utils.GetStringFromBytes(payload));
        }

        private void ReceiveDataBytesReq(VMUPacket packet)
        {
            byte[] data = packet.GetData();
            Console.WriteLine("received UPDATE_DATA_BYTES_REQ: " + Utils.GetStringFromBytes(data));
            // Only requests whose data has exactly the expected length are served; others are
            // logged and ignored.
            if (data.Length == OpCodes.UPDATE_DATA_BYTES_REQ_LENGTH)
            {
                if (file == null)
                {
                    // The firmware is an embedded resource of the Android assembly, read in
                    // 100-byte steps until stream.Length bytes arrive or Read returns 0.
                    string fileName = "EarPhone.Droid." + "qcc3008_upg_AW_83_V50.bin";
                    var assembly = typeof(UpdatePage83).GetTypeInfo().Assembly;
                    System.IO.Stream stream = assembly.GetManifestResourceStream(fileName);
                    Console.WriteLine("===stream=" + stream.Length);
                    byte[] fileBytes = new byte[stream.Length];
                    var tempLength = stream.Length;
                    var offset = 0;
                    while (tempLength > 0)
                    {
                        int copyCount = 100;
                        int readen = 0;
                        if (fileBytes.Length - offset >= copyCount)
                        {
                            readen = stream.Read(fileBytes, offset, copyCount);
                        }
                        else
                        {
                            readen = stream.Read(fileBytes, offset, fileBytes.Length - offset);
                        }
                        if (readen == 0)
                            break;
                        offset += readen;
                        tempLength -= readen;
                    }
                    stream.Close();
                    file = fileBytes;
                }
                // Taken before this chunk is added, as a whole percent; with a 1000-byte image and
                // startOffset 960 it reads 96.
                var percentage = startOffset * 100 / file.Length;
                UpdateProgress(percentage);
                Console.WriteLine("percentage=" + percentage);

                // The request holds two ints: the number of bytes the device wants, then an offset
                // to skip forward by.
                var attemptedLength = Utils.ExtractIntField(data, 0, Utils.BYTES_IN_INT, false);

                var updateOffset = Utils.ExtractIntField(data, Utils.BYTES_IN_INT, Utils.BYTES_IN_INT, false);

                // Negative or oversized lengths are capped at MAX_DATA - 1, the most that fits
                // beside the flag byte.
                if (attemptedLength < 0 || attemptedLength > MAX_DATA - 1)
                {
                    attemptedLength = (MAX_DATA - 1);
                }
                // A positive skip moves startOffset forward only if the result stays inside the
                // image.
                if (updateOffset > 0 && updateOffset + startOffset < file.Length)
                {
                    startOffset += updateOffset;
                }
                // The last chunk holds only the bytes left in the file, which may be fewer than
                // attemptedLength.
                var lastPacket = ((file.Length - startOffset) <= attemptedLength);
                // With a 1000-byte image and requests for 240 bytes, offsets 0, 240, 480 and 720
                // send full chunks; at 960, 40 is at most 240, so a last packet of 40 bytes is
                // sent.
                byte[] fileContent = new byte[lastPacket ? file.Length - startOffset : attemptedLength];
                Utils.PutArrayField(file, startOffset, fileContent, 0, fileContent.Length, false);
                sendData(lastPacket, fileContent);
                // After the final chunk the offset and cached image are reset and wasLastPacket
                // waits for the control reply; otherwise the offset advances by the requested
                // length.
                if (lastPacket)
                {
                    wasLastPacket = true;
                    startOffset = 0;
                    file = null;
                }
                else
                {
                    startOffset += attemptedLength;
                }
            }
            else
            {
                Console.WriteLine("UPDATE_DATA_BYTES_REQ with wrong arguments.");
            }
        }

        /// <summary>
        /// Puts the last or not-last flag byte in front of the chunk and wraps both in an
        /// UPDATE_DATA VMU packet, so the packet data is one byte longer than the chunk.
        /// </summary>
        private void sendData(bool lastPacket, byte[] data)
        {
            byte[] packetData = new byte[data.Length + 1];
            packetData[0] = lastPacket ? OpCodes.UPDATE_DATA_LAST_PACKET : OpCodes.UPDATE_DATA_NOT_LAST_PACKET;
            Utils.PutArrayField(data, 0, packetData, 1, data.Length, false);
            VMUPacket packet = new VMUPacket(OpCodes.UPDATE_DATA, packetData.Length, packetData);
            byte[] payload = packet.getBytes();
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_VM_UPGRADE_CONTROL, payload);
            Console.WriteLine("send UPDATE_DATA, last packet: " + packetData[0] + " - data length: " + data.Length);
        }

        /// <summary>
        /// Success continues from mResumePoint: commit and transfer complete reopen their dialogs,
        /// in-progress and validation send their requests, and data transfer or any other value
        /// starts the data. A not-ready reply is retried up to START_ATTEMPTS_MAX times, so at most
        /// six start requests go out; any other reply, or an empty one, only logs.
        /// </summary>
        private void ReceiveStartCFM(VMUPacket packet)
        {
            byte[] data = packet.GetData();
            Console.WriteLine("received UPDATE_START_CFM: " + Utils.GetStringFromBytes(data));
            if (data.Length != 0)
            {
                if (data[0] == OpCodes.UPDATE_START_CFM_SUCCESS)
                {
                    mStartAttempts = 0;
                    switch (mResumePoint)
                    {
                        case ResumePoints.COMMIT:
                            Console.WriteLine("received ResumePoints.COMMIT");
                            AskForCommitCFM();
                            break;
                        case ResumePoints.TRANSFER_COMPLETE:
                            Console.WriteLine("received ResumePoints.TRANSFER_COMPLETE");
                            ReceiveTransferCompleteInd();
                            break;
                        case ResumePoints.IN_PROGRESS:
                            sendInProgressRes();
                            break;
                        case ResumePoints.VALIDATION:
                            SendValidationDoneReq();
                            break;
                        case ResumePoints.DATA_TRANSFER:
                        default:
                            sendStartDataReq();
                            break;
                    }
                }
                else if (data[0] == OpCodes.UPDATE_START_ERROR_APP_NOT_READY
                        && mStartAttempts < START_ATTEMPTS_MAX)
                {
                    mStartAttempts++;
                    SendStartReq();
                }
                else
                {
                    mStartAttempts = 0;
                    Console.WriteLine("UPDATE_START failed.");
                }
            }
            else
            {
                mStartAttempts = 0;
                Console.WriteLine("UPDATE_START failed.");
            }
        }

        private void SendValidationDoneReq()
        {

            VMUPacket packet = new VMUPacket(OpCodes.UPDATE_IS_VALIDATION_DONE_REQ, 0, null);
            byte[] payload = packet.getBytes();
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_VM_UPGRADE_CONTROL, payload);
            Console.WriteLine("send UPDATE_IS_VALIDATION_DONE_REQ: " + Utils.GetStringFromBytes(payload));
        }

        /// <summary>
        /// Cancels the VMU notification registered in DoUpdate before disconnecting the VM upgrade,
        /// then hides progress on the main thread.
        /// </summary>
        private void DisconnectUpdate()
        {
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_CANCEL_NOTIFICATION, new byte[] { (byte)Gaia.EventId.VMU_PACKET });
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_VM_UPGRADE_DISCONNECT);
            Device.BeginInvokeOnMainThread(() =>
            {
                progressLayout.IsVisible = false;
            });
        }

        /// <summary>
        /// The first data byte is the device's resume point, stored before the start request so
        /// ReceiveStartCFM can branch on it.
        /// </summary>
        private void ReceiveSyncCFM(VMUPacket packet)
        {
            Console.WriteLine("received UPDATE_SYNC_CFM: " + Utils.GetStringFromBytes(packet.GetData()));
            mResumePoint = (ResumePoints)packet.GetFirstData();
            SendStartReq();
        }

        private void SendStartReq()
        {
            VMUPacket packet = new VMUPacket(OpCodes.UPDATE_START_REQ, 0, null);
            byte[] payload = packet.getBytes();
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_VM_UPGRADE_CONTROL, payload);
            Console.WriteLine("send UPDATE_START_REQ: " + Utils.GetStringFromBytes(payload));
        }

        private void sendInProgressRes()
        {
            byte[] data = new byte[1];
            data[0] = (byte)OpCodes.UPDATE_IN_PROGRESS_CONTINUE;
            VMUPacket packet = new VMUPacket(OpCodes.UPDATE_IN_PROGRESS_RES, 1, data);
            byte[] payload = packet.getBytes();
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_VM_UPGRADE_CONTROL, payload);
            Console.WriteLine("send UPDATE_IN_PROGRESS_RES: " + Utils.GetStringFromBytes(payload));
        }

        /// <summary>
        /// Records the data-transfer stage before asking the device to start requesting bytes.
        /// </summary>
        private void sendStartDataReq()
        {
            setResumePoint(ResumePoints.DATA_TRANSFER);
            VMUPacket packet = new VMUPacket(OpCodes.UPDATE_START_DATA_REQ, 0, null);
            byte[] payload = packet.getBytes();
            mGaiaLink.SendCommand(Gaia.VENDOR_CSR, Gaia.COMMAND_VM_UPGRADE_CONTROL, payload);
            Console.WriteLine("send UPDATE_START_DATA_REQ: " + Utils.GetStringFromBytes(payload));
        }

        private void setResumePoint(ResumePoints point)
        {
            mResumePoint = point;
        }

        /// <summary>
        /// Reads two bytes big-endian, so 0x12 then 0x34 gives 0x1234; an out-of-range index or any
        /// other exception yields 0 instead of throwing.
        /// </summary>
        private int GetIntFromByteArray(byte[] array, int offset)
        {
            try
            {
                return ((array[offset] & 0xff) << 8) | (array[offset + 1] & 0xff);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }

}
