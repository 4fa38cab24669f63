/*
 * First screen after the language choice, binding to itself. It shows a carousel of two device
 * cards with a two-image page indicator that follows the selected position. Picking a card records
 * the chosen product in App.device and pushes that model's connect page. It also opens the user
 * agreement and privacy policy modally.
 */
using System;
using CarouselView.FormsPlugin.Abstractions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using EarPhone.Bluetooth;
using ZalleNor.Permissions;
using Acr.UserDialogs;

namespace EarPhone
{
    public partial class SelectDevicePage : ContentPage
    {
        public string IndicatorOneImg
        {
            get => this.indicatorOneImg;
            set
            {
                if (this.indicatorOneImg != value)
                {
                    this.indicatorOneImg = value;
                    this.OnPropertyChanged(nameof(IndicatorOneImg));
                }
            }
        }

        public string IndicatorTwoImg
        {
            get => this.indicatorTwoImg;
            set
            {
                if (this.indicatorTwoImg != value)
                {
                    this.indicatorTwoImg = value;
                    this.OnPropertyChanged(nameof(IndicatorTwoImg));
                }
            }
        }

        public bool IsShowMainView
        {
            get => this.isShowMainView;
            set
            {
                if (this.isShowMainView != value)
                {
                    this.isShowMainView = value;
                    this.OnPropertyChanged(nameof(IsShowMainView));
                }
            }
        }

        /// <summary>
        /// Start state matches carousel position 0: the first indicator is selected and the second
        /// is not.
        /// </summary>
        private string indicatorOneImg = "icon_main_indicator_selected.png";
        private string indicatorTwoImg = "icon_main_indicator.png";

        /// <summary>
        /// Starts true. No code shown here changes it, so any binding to it sees true unless it is
        /// set elsewhere.
        /// </summary>
        private bool isShowMainView = true;

        public SelectDevicePage()
        {
            this.InitializeComponent();
            this.BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void Handle_PositionSelected(object sender, PositionSelectedEventArgs e)
        {
            // Only position 0 highlights the first indicator. Every other position, not just 1,
            // highlights the second.
            if (e.NewValue == 0)
            {
                IndicatorOneImg = "icon_main_indicator_selected.png";
                IndicatorTwoImg = "icon_main_indicator.png";
            }
            else
            {
                IndicatorOneImg = "icon_main_indicator.png";
                IndicatorTwoImg = "icon_main_indicator_selected.png";
            }
        }

        private void OnClickAddDevice_AW83(object sender, EventArgs e)
        {
            // The product is set before the connect page is created, so code that reads
            // App.device.curProduct during connection sees the right model.
            App.device.curProduct = Product.AW83;
            this.Navigation.PushModalAsync(new ConnectPage83());
        }

        private void OnClickAddDevice_AW85(object sender, EventArgs e)
        {
            // The AW85 model uses the general ConnectPage rather than ConnectPage83.
            App.device.curProduct = Product.AW85;
            this.Navigation.PushModalAsync(new ConnectPage());
        }

        private void OnStartUserAgreement(object sender, EventArgs e)
        {
            this.Navigation.PushModalAsync(new UserAgreementPage());
        }

        private void OnStartPrivacyPolicy(object sender, EventArgs e)
        {
            this.Navigation.PushModalAsync(new PrivacyPolicyPage());
        }
    }
}
