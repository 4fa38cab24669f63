/*
 * A grid-based card for one earphone model that binds to itself. Each property setter raises a
 * change notification only when the value differs. ShowLeftImg and ShowRightImg keep each other
 * opposite, and PageTitle also picks the localized generation name. A language-change message from
 * MainPage83 refreshes the localized texts. A tap is forwarded to subscribers through
 * OnClickAddDevice.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EarPhone
{
    public partial class DeviceContentPage : Grid
    {
        /// <summary>
        /// Raised with this card as sender whenever its tap handler runs. Pages use it to start
        /// adding the device.
        /// </summary>
        public event EventHandler<EventArgs> OnClickAddDevice;

        public bool ShowLeftImg
        {
            get => this.showLeftImg;
            set
            {
                // The field is assigned before ShowRightImg is set, so the recursive call back
                // into this setter sees an equal value and stops. For example, with left false and
                // right true, setting left true also sets right to false and raises both
                // notifications. If both start false, setting left false does nothing, and both
                // stay false.
                if (value != this.showLeftImg)
                {
                    this.showLeftImg = value;
                    this.ShowRightImg = !value;
                    this.OnPropertyChanged(nameof(ShowLeftImg));
                }
            }
        }

        public bool ShowRightImg
        {
            get => this.showRightImg;
            set
            {
                // Mirrors ShowLeftImg. Keeping the assignment before the cross-set is what stops
                // the two setters from calling each other endlessly.
                if (value != this.showRightImg)
                {
                    this.showRightImg = value;
                    this.ShowLeftImg = !value;
                    this.OnPropertyChanged(nameof(ShowRightImg));
                }
            }
        }

        public string ImgSource
        {
            get => this.imgSource;
            set
            {
                if (value != this.imgSource)
                {
                    this.imgSource = value;
                    this.OnPropertyChanged(nameof(ImgSource));
                }
            }
        }

        public string GenerationName
        {
            get => this.generationName;
            set
            {
                if (value != this.generationName)
                {
                    this.generationName = value;
                    this.OnPropertyChanged(nameof(GenerationName));
                }
            }
        }

        public string GenerationTip
        {
            get => this.generationTip;
            set
            {
                if (value != this.generationTip)
                {
                    this.generationTip = value;
                    this.OnPropertyChanged(nameof(GenerationTip));
                }
            }
        }

        public string PageTitleIndex
        {
            get => this.pageTitleIndex;
            set
            {
                if (value != this.pageTitleIndex)
                {
                    this.pageTitleIndex = value;
                    this.OnPropertyChanged(nameof(PageTitleIndex));
                }
            }
        }

        public string PageTitle
        {
            get => this.pageTitle;
            set
            {
                // The generation name is updated on every assignment, even when the title is
                // unchanged. A title that matches neither model literal leaves GenerationName as
                // it was.
                if ("AW-83".Equals(value))
                {
                    this.GenerationName = AppResources.EarPhone83;
                }
                else if ("AW-85".Equals(value))
                {
                    this.GenerationName = AppResources.EarPhone85;
                }

                if (value != this.pageTitle)
                {
                    this.pageTitle = value;
                    this.OnPropertyChanged(nameof(PageTitle));
                }
            }
        }

        private bool showLeftImg;
        private bool showRightImg;

        private string imgSource;
        private string generationName;
        private string generationTip;
        private string pageTitleIndex;
        private string pageTitle;

        public DeviceContentPage()
        {
            this.InitializeComponent();
            this.BindingContext = this;

            // MainPage83 publishes LanguageChanged after the language switches. This card then
            // re-reads its localized texts.
            MessagingCenter.Subscribe<MainPage83>(this, MainPage83.LanguageChanged, this.OnLanguageChanged);
        }

        private void OnClick(object sender, EventArgs e)
        {
            this.OnClickAddDevice?.Invoke(this, e);
        }

        private void OnLanguageChanged(MainPage83 sender)
        {
            // Re-raising GenerationTip makes bindings fetch it again. GenerationName, by contrast,
            // is recomputed: any title other than the first model literal, including null, gets
            // the second model's name.
            this.OnPropertyChanged(nameof(GenerationTip));
            GenerationName = "AW-83".Equals(PageTitle) ? AppResources.EarPhone83 : AppResources.EarPhone85;
        }
    }
}
