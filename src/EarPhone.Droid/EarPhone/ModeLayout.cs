/*
 * A tappable mode tile: setting IsSelected recolors the name label and its background, black on
 * white when selected and grey on transparent otherwise. A tap only ever selects and raises
 * SelectedStatusChanged; clearing other tiles is left to the subscriber.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EarPhone
{
	public partial class ModeLayout : StackLayout
	{
		bool isSelected;
		public event EventHandler<bool> SelectedStatusChanged;
		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				isSelected = value;
				if (isSelected == true)
				{
					this.nameLabel.TextColor = Color.FromHex("#000000");
					this.nameLayout.BackgroundColor = Color.FromHex("#FFFFFF");
				}
				else
				{
					this.nameLabel.TextColor = Color.FromHex("#a9a9a9");
					this.nameLayout.BackgroundColor = Color.FromHex("#00000000");
				}
			}
		}

		public int Position
		{
			get;
			set;
		}

		public ModeLayout()
		{
			InitializeComponent();
		}

		void OnClick(object sender, EventArgs e)
		{
			IsSelected = true;
			SelectedStatusChanged?.Invoke(this, IsSelected);
		}
	}
}
