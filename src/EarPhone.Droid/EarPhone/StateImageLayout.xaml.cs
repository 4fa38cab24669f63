/*
 * Selectable image-and-label control bound to itself. IsSelected picks which of two image paths
 * shows and which colour the label uses. NameText holds a resource key, translated on each read,
 * and is refreshed when SettingPage broadcasts a language change. A tap always selects and reports
 * true; nothing here deselects, so the owner must clear the other items.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EarPhone
{
    public partial class StateImageLayout : StackLayout
    {
        Color SelectedNameTextColor = Color.FromHex("#ea5504");
        Color UnSelectedNameTextColor = Color.FromHex("#a9a9a9");
        public event EventHandler<bool> SelectedStatusChanged;

        /// <summary>
        /// Computed with no backing field, so bound views update only when PropertyChanged is
        /// raised for it.
        /// </summary>
        public Color NameColor
        {
            get
            {
                if (IsSelected)
                {
                    return SelectedNameTextColor;
                }
                else
                {
                    return UnSelectedNameTextColor;
                }
            }
        }

        bool isSelected;
        /// <summary>
        /// Setting this always refreshes both image properties. NameColor is refreshed here only
        /// when the name is shown; showing the name refreshes it too.
        /// </summary>
        public bool IsSelected//自身是否为选中状态
        {
            set
            {
                // There is no equality check, so setting the same value still raises both
                // notifications.
                isSelected = value;
                OnPropertyChanged(nameof(IsShowAncImage));
                OnPropertyChanged(nameof(IsShowAncSelectedImage));
                if (isShowName)
                {
                    OnPropertyChanged(nameof(NameColor));
                }
            }
            get
            {
                return isSelected;
            }
        }
        /// <summary>
        /// This and IsShowAncSelectedImage are always opposites, so exactly one image is visible.
        /// </summary>
        public bool IsShowAncImage
        {
            get
            {
                return !isSelected;
            }

        }
        public bool IsShowAncSelectedImage
        {
            get
            {
                return isSelected;
            }
        }

        /// <summary>
        /// A plain auto-property that raises no change notification, so bindings to it will not
        /// refresh.
        /// </summary>
        public int Position
        {
            set;get;
        }
        string selectedImagePath;
        public string SelectedImagePath
        {
            get { return selectedImagePath; }
            set
            {
                if (value != selectedImagePath)
                {
                    selectedImagePath = value;
                    OnPropertyChanged(nameof(SelectedImagePath));
                }

            }
        }
        string unSelectedImagePath;
        public string UnSelectedImagePath
        {
            get { return unSelectedImagePath; }
            set
            {
                if (value != unSelectedImagePath)
                {
                    unSelectedImagePath = value;
                    OnPropertyChanged(nameof(UnSelectedImagePath));
                }
            }
        }

        //是否显示文字
        bool isShowName;
        public bool IsShowName
        {
            get { return isShowName; }
            set
            {
                if (value != isShowName)
                {
                    isShowName = value;
                    OnPropertyChanged(nameof(IsShowName));
                    OnPropertyChanged(nameof(NameColor));
                }
            }
        }

        //文字
        string nameText;
        public string NameText
        {
            get
            {
                // A null key yields an empty label. A key missing from the resources makes
                // GetString return null.
                if (nameText != null)
                {
                    return AppResources.GetString(nameText);
                }
                else
                {
                    return ""; 
                }
            }
            set
            {

                if (value != nameText)
                {
                    nameText = value;
                    OnPropertyChanged(nameof(NameText));
                }
            }
        }


        
        public StateImageLayout()
        {
            InitializeComponent();
            this.BindingContext = this;
            // Any SettingPage sending LanguageChanged forces NameText to be reread in the new
            // language.
            MessagingCenter.Subscribe<SettingPage>(this, SettingPage.LanguageChanged, (sender) =>
            {
                OnPropertyChanged(nameof(NameText));
            });

        }

        void  OnClick(object sender, EventArgs e)
        {
            // Setting true even when already selected still refreshes the bindings, and the event
            // fires on every tap.
            IsSelected = true;
            SelectedStatusChanged?.Invoke(this, IsSelected);
        }
    }
}
