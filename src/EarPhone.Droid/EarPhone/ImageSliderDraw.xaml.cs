/*
 * Draws the slider thumb with SkiaSharp instead of a layout child. The value is kept as a pixel X
 * on the canvas, and Position converts it to and from a fraction of the canvas pixel width and
 * requests a repaint. OnPaint keeps the thumb 24 dp from either edge and draws the bitmap centered
 * on that X, 16 dp from the top. Position uses canvasViewEnvirSlider, assigned only in OnPaint, so
 * it needs one paint first.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EarPhone
{
	public partial class ImageSliderDraw : AbsoluteLayout
	{
		SKCanvasView canvasViewEnvirSlider;
		float curEnvirSliderPositionX;
		SKBitmap EnvirSliderBitmap;
		private int time;

		public event EventHandler<bool> ScrollStatusChanged;
		public event EventHandler<float> ValueChanged;

		public float Position 
		{
			get
			{
				return curEnvirSliderPositionX / canvasViewEnvirSlider.CanvasSize.Width;
			}
			set
			{
				curEnvirSliderPositionX = canvasViewEnvirSlider.CanvasSize.Width * value;
				canvasViewEnvirSlider.InvalidateSurface();
			}
		}

		public ImageSliderDraw()
		{
			InitializeComponent();
			LoadBitmaps();
		}

		/// <summary>
		/// Runs asynchronously from the constructor; until it finishes, OnPaint clamps the position
		/// but draws nothing.
		/// </summary>
		async void LoadBitmaps()
		{
			EnvirSliderBitmap = await Net.Galvonix.UI.ImageUtils.BitmapFromNativeFile("main_anc_btn_slider.png");
		}

		void OnPaint(object sender, SKPaintSurfaceEventArgs args)
		{
			canvasViewEnvirSlider = sender as SKCanvasView;

			SKImageInfo info = args.Info;
			SKSurface surface = args.Surface;
			SKCanvas canvas = surface.Canvas;

			int width = info.Width;
			int height = info.Height;

			// Clear the canvas
			canvas.Clear();

			using SKPaint paint = new SKPaint
			{
				Style = SKPaintStyle.Stroke,
				IsAntialias = true,
				Color = SKColor.Parse("#FFFFFF"),
				StrokeWidth = 2,
				StrokeCap = SKStrokeCap.Round
			};

			Console.WriteLine("Draw At: " + curEnvirSliderPositionX);

			// The clamp writes back to the field, so a later Position read returns the clamped
			// value; with a 1000-pixel canvas and 24 dp as 72 px, X stays between 72 and 928.
			if (curEnvirSliderPositionX < Net.Galvonix.UI.DensityUtils.dp2px(24)) {
				curEnvirSliderPositionX = Net.Galvonix.UI.DensityUtils.dp2px(24);
			} else if (curEnvirSliderPositionX > width - Net.Galvonix.UI.DensityUtils.dp2px(24)) {
				curEnvirSliderPositionX = width - Net.Galvonix.UI.DensityUtils.dp2px(24);
			}

			if (EnvirSliderBitmap != null)
			{
				canvas.DrawBitmap(
					EnvirSliderBitmap,
					new SKRect(
						curEnvirSliderPositionX - EnvirSliderBitmap.Width / 2,
						Net.Galvonix.UI.DensityUtils.dp2px(16),
						curEnvirSliderPositionX + EnvirSliderBitmap.Width / 2,
						Net.Galvonix.UI.DensityUtils.dp2px(16) + EnvirSliderBitmap.Height),
					paint);
			}
		}

		void OnTouchEffect(object sender, TouchActionEventArgs args)
		{
			ScrollStatusChanged?.Invoke(this, true);

			Point p = args.Location;
			Console.WriteLine("Touch At: " + p.X);
			if(canvasViewEnvirSlider != null)
            {
				Console.WriteLine("Touch At Y :" + ((float)(p.Y / this.canvasViewEnvirSlider.Height) * canvasViewEnvirSlider.CanvasSize.Height));
				// The touch X is in view units, so it is divided by the view width, and the
				// Position setter then scales it to canvas pixels.
				Position = (float)(p.X / this.canvasViewEnvirSlider.Width);
			}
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
	}
}
