/*
 * A tappable entry like ModeLayout, but IsSelected only stores the flag with no visual change; a
 * tap sets it true and raises SelectedStatusChanged.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EarPhone
{
	public partial class MusicLayout : StackLayout
	{
		public int position;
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
			}
		}

		public MusicLayout()
		{
			InitializeComponent();
		}

		void OnClickMusic(object sender, EventArgs e)
		{
			IsSelected = true;
			SelectedStatusChanged?.Invoke(this, IsSelected);
		}
	}
}
