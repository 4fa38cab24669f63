/*
 * Help screen opened when a device search times out. It binds to itself so the XAML reads its
 * localized texts from the read-only properties. The back button closes the modal, and the tip
 * section expands or collapses in place.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using EarPhone.Bluetooth;

namespace EarPhone
{
    public partial class ConnectHelpPage83 : ContentPage
    {
        public string DontFindDevice { get => AppResources.DontFindDevice; }
        public string StepOneText { get => AppResources.StepOneText; }
        public string StepOneTip { get => AppResources.StepOneTip; }
        public string StepTwoText { get => AppResources.StepTwoText; }
        public string StepThreeText { get => AppResources.StepThreeText; }

        public ConnectHelpPage83()
        {
            this.InitializeComponent();

            this.BindingContext = this;
        }

        private void OnClickBack(object sender, EventArgs e)
        {
            this.Navigation.PopModalAsync();
        }

        private void OnClickShowTip(object sender, EventArgs e)
        {
            // Whether the tip is visible is the only state here. The arrow image follows it, down
            // while collapsed and up while expanded, so both must change together.
            if (this.tipName.IsVisible)
            {
                this.tipName.IsVisible = false;
                this.tipImg.Source = "icon_down.png";
            }
            else
            {
                this.tipName.IsVisible = true;
                this.tipImg.Source = "icon_up.png";
            }
        }
    }
}
