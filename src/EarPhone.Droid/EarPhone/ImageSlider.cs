/*
 * A horizontal slider in an AbsoluteLayout whose thumb image imageBtn is placed with a
 * proportional X, so that X is the slider value from 0 to 1. Touch events turn the touch X into
 * that value, report it through ValueChanged and signal dragging through ScrollStatusChanged. The
 * image and margin setters push values onto XAML-named children, so they work only after
 * InitializeComponent has run.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EarPhone
{
	public partial class ImageSlider : AbsoluteLayout
	{
		private float curEnvirSliderPositionX;
		private string imageSource;
		private string imageBtnSource;
		private const double imageWidth = 13.0;
		private const double imageHeight = 13.0;
		private int time;
		private Rectangle imageRect = new Rectangle(0, 0, imageWidth, imageHeight);
		private Thickness imageBgMargin = new Thickness(0, 0, 0, 0);
		private Thickness imageBtnLayoutMargin = new Thickness(0, 0, 0, 0);

		public Thickness ImageBtnLayoutMargin
		{
			get { return imageBtnLayoutMargin; }
			set
			{
				imageBtnLayoutMargin = value;
				imageBtnLayout.Margin = imageBtnLayoutMargin;
			}
		}

		public Thickness ImageBgMargin
		{
			get { return imageBgMargin; }
			set
			{
				imageBgMargin = value;
				imageBg.Margin = imageBgMargin;
			}
		}

		public Rectangle ImageRect
		{
			get { return imageRect; }
			set
			{
				imageRect = value;
				AbsoluteLayout.SetLayoutBounds(imageBtn, imageRect);
				AbsoluteLayout.SetLayoutFlags(imageBtn, AbsoluteLayoutFlags.XProportional);
			}
		}

		public string ImageSource
		{
			get { return imageSource; }
			set { 
				imageSource = value;
				imageBg.Source = imageSource;
			}
		}

		public string ImageBtnSource
		{
			get { return imageBtnSource; }
			set
			{
				imageBtnSource = value;
				imageBtn.Source = imageBtnSource;
			}
		}

		public event EventHandler<bool> ScrollStatusChanged;
		public event EventHandler<float> ValueChanged;

		public ImageSlider()
		{
			InitializeComponent();
		}

		private void OnTouchEffect(object sender, TouchActionEventArgs args)
		{
			// Raised with true on every touch event, releases included, before the false sent for
			// Released or Cancelled.
			ScrollStatusChanged?.Invoke(this, true);

			Point p = args.Location;
			// Offset by 24, then divided by the thumb layout width: with width 200 a touch at 124
			// gives 0.5, while one at 10 goes negative and the setter clamps it to 0.
			Position = (float)((p.X - 24) / imageBtnLayout.Width);
			ValueChanged?.Invoke(this, Position);

			switch (args.Type)
			{
				case TouchActionType.Pressed:
					this.time = 0;
					break;
				case TouchActionType.Moved:
					this.time++;
					break;
				case TouchActionType.Released:
					Console.WriteLine("time=" + this.time);
					ScrollStatusChanged?.Invoke(this, false);
					break;
				case TouchActionType.Cancelled:
					ScrollStatusChanged?.Invoke(this, false);
					break;
				case TouchActionType.Exited:
					break;
			}
		}

		public float Position
		{
			get { return (float)ImageRect.X; }
			set
			{
				float real_x = Math.Max(Math.Min(value, 1.0f), 0.0f);
				ImageRect = new Rectangle(real_x, 0, imageWidth, imageHeight);
			}
		}
	}
}
