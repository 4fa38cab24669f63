/*
 * Entry gate before device selection, binding to itself. The agreement overlay is shown from the
 * start, and the language buttons do nothing beyond re-showing it until the user has agreed. After
 * agreement, the tapped button's text sets App.IsZH, and this page is replaced by
 * SelectDevicePage. Agree and disagree both hide the overlay, but only agree lets a later language
 * tap through.
 */
using System;
using System.Drawing;

using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZalleNor.Permissions;
using EarPhone.Bluetooth;

namespace EarPhone
{
    public partial class SelectLanguagePage : ContentPage
    {
        public bool IsCheckedAgreement
        {
            get => this.isCheckedAgreement;
            set
            {
                if (this.isCheckedAgreement != value)
                {
                    this.isCheckedAgreement = value;
                    this.OnPropertyChanged(nameof(IsCheckedAgreement));
                }
            }
        }

        public bool IsShowAgreement
        {
            get => this.isShowAgreement;
            set
            {
                if (this.isShowAgreement != value)
                {
                    this.isShowAgreement = value;
                    this.OnPropertyChanged(nameof(IsShowAgreement));
                }
            }
        }

        private bool isCheckedAgreement;
        /// <summary>
        /// True at start, so the agreement overlay appears as soon as the page opens.
        /// </summary>
        private bool isShowAgreement = true;

        public SelectLanguagePage()
        {
            this.InitializeComponent();
            this.BindingContext = this;
            this.bgImage.Source = "loading.png";
        }

        private void OnStartMain(object sender, EventArgs e)
        {
            // Without agreement, the tap only brings the overlay back and does not navigate.
            if (!this.IsCheckedAgreement)
            {
                this.IsShowAgreement = true;
                return;
            }

            var btn = sender as Button;
            // The language comes from the button label: only an exact match with the Chinese label
            // sets App.IsZH true, and any other label selects the other language.
            App.IsZH = "中文".Equals(btn.Text);
            // Pops this page before pushing the device page, so going back does not return to
            // language selection.
            this.Navigation.PopModalAsync();

            this.Navigation.PushModalAsync(new SelectDevicePage());
        }

        private void OnStartUserAgreement(object sender, EventArgs e)
        {
            this.Navigation.PushModalAsync(new UserAgreementPage());
        }

        private void OnStartPrivacyPolicy(object sender, EventArgs e)
        {
            this.Navigation.PushModalAsync(new PrivacyPolicyPage());
        }

        private void OnClickAgree(object sender, EventArgs e)
        {
            this.IsCheckedAgreement = true;
            this.IsShowAgreement = false;
        }

        private void OnClickDisagree(object sender, EventArgs e)
        {
            // Disagreeing closes the overlay but leaves the page blocked; the next language tap
            // reopens it.
            this.IsCheckedAgreement = false;
            this.IsShowAgreement = false;
        }

        private void ShowToast(string text)
        {
            // The text is padded with two leading spaces and shown for 3000 ms with fixed text and
            // background colours.
            var toastConfig = new ToastConfig("  " + text);
            toastConfig.SetDuration(3000);
            toastConfig.SetMessageTextColor(System.Drawing.Color.FromArgb(255, 255, 255));
            toastConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(0xEA, 0x55, 0x04));
            UserDialogs.Instance.Toast(toastConfig);
        }
    }
}
