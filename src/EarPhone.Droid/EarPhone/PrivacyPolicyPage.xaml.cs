/*
 * Code-behind for a modal page that is its own binding context; the back handler closes it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace EarPhone
{
    public partial class PrivacyPolicyPage : ContentPage
    {
        public PrivacyPolicyPage()
        {
            InitializeComponent();
            BindingContext = this;
        }

        private void OnClickBack(object sender, EventArgs e)
        {
            // Pops this page from the modal stack without awaiting.
            Navigation.PopModalAsync();
        }
    }
}
