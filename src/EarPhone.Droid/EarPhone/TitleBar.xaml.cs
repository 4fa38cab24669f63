/*
 * Title bar control with a bindable Title, a row of pager dots and a settings button. The Title
 * property forwards each new value into the label through its change callback. PageCount and
 * ActivePageIndex rebuild the dots only once both are usable: the index must not be -1 and the
 * count must not be 0. The settings button stays disabled while the settings page is being pushed.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EarPhone
{
    public partial class TitleBar : AbsoluteLayout
    {
        /// <summary>
        /// Binds two-way by default, and every change is copied into titleLabel by
        /// TitlePropertyChanged.
        /// </summary>
        public static BindableProperty TitleProperty = BindableProperty.Create(
            "Title",
            typeof(string),
            typeof(TitleBar),
            null,
            BindingMode.TwoWay,
            propertyChanged: TitlePropertyChanged);

        public static void TitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var titleBar = (TitleBar)bindable;
            titleBar.titleLabel.Text = (string)newValue;
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public int PageCount
        {
            get => this.pageCount;
            set
            {
                if (value != this.pageCount)
                {
                    this.pageCount = value;
                    // The active index starts at -1, so changing only the count draws nothing
                    // until an index has been assigned.
                    if (this.ActivePageIndex != -1)
                    {
                        this.InitPagers();
                    }
                }
            }
        }

        public int ActivePageIndex
        {
            get => this.activePageIndex;
            set
            {
                if (value != this.activePageIndex)
                {
                    this.activePageIndex = value;
                    // A count of 0 skips the rebuild. Setting the index back to -1 with a nonzero
                    // count redraws the dots with none selected.
                    if (this.pageCount != 0)
                    {
                        this.InitPagers();
                    }
                }
            }
        }

        private int pageCount = 3;

        private int activePageIndex = -1;

        public TitleBar()
        {
            this.InitializeComponent();
        }

        private void InitPagers()
        {
            this.pagers.Children.Clear();
            // Rebuilds all dots from scratch. For example, a count of 3 with index 1 gives
            // unselected, selected and unselected dots, with left margins of 0, 6 and 6.
            for (var i = 0; i < this.PageCount; i++)
            {
                this.pagers.Children.Add(new Image()
                {
                    Source = ImageSource.FromFile(i == this.ActivePageIndex ? "pager_selected" : "pager_unselected"),
                    Margin = new Thickness(i == 0 ? 0 : 6, 0, 0, 0),
                });
            }
        }

        private async void OnClickSettings(object sender, EventArgs e)
        {
            ((View)sender).IsEnabled = false;
            // The button is re-enabled only after the push finishes, so a quick second tap cannot
            // open a second settings page.
            await this.Navigation.PushModalAsync(new SettingPage());
            ((View)sender).IsEnabled = true;
        }
    }
}
