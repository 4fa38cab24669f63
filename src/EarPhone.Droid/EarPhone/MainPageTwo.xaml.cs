/*
 * Shows an amplitude level as a stack of up to 28 circle bitmaps drawn with SkiaSharp, next to a
 * slider. The level changes either from the slider or from vertical drags on a separate canvas,
 * and both paths update the visible circles through UpdateCircles and push the value to the device
 * through SyncDeviceStatus. EnvirSliderScrollStatusChanged forwards the slider's own scroll status
 * and also reports true during a vertical drag and false when it ends or turns horizontal. Bitmaps
 * load asynchronously after construction, and painting does nothing until the first one has
 * loaded.
 */
using System;
using System.Collections.Generic;
using Net.Galvonix.UI;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EarPhone
{
    public partial class MainPageTwo : Grid
    {
        /// <summary>
        /// Read through binding; the LanguageChanged subscription raises a change for it so the
        /// title picks up the text of the new language.
        /// </summary>
        public string PageTwoTitle => AppResources.PageTwoTitle;

        public event EventHandler<Boolean> EnvirSliderScrollStatusChanged;

        /// <summary>
        /// One flag per circle, indexed like imagePathList and bitmapList; true means that circle
        /// is drawn.
        /// </summary>
        private List<bool> myList;
        private List<string> imagePathList;
        private List<SKBitmap> bitmapList;
        private double lastPointX;
        private double lastPointY;
        /// <summary>
        /// Set while SyncDeviceStatus is in its write loop, so further calls only store the value
        /// and return.
        /// </summary>
        private bool isDeviceBusy;

        public List<bool> MyList => myList;

        /// <summary>
        /// Always stores the new value on the device object, but starts a write only when none is
        /// pending. A value set during a pending write is sent by that write once it is done, so
        /// the last level of a drag reaches the device.
        /// </summary>
        async void SyncDeviceStatus(float ampValue)
        {
            App.device.AmpValue = ampValue;
            if (isDeviceBusy)
            {
                return;
            }
            isDeviceBusy = true;
            try
            {
                float sentValue;
                do
                {
                    sentValue = App.device.AmpValue;
                    await App.deviceController.WriteStatus();
                } while (sentValue != App.device.AmpValue);
            }
            finally
            {
                // Cleared in finally so that a failed write does not leave every later call
                // returning early.
                isDeviceBusy = false;
            }
        }

        private const int MaxCircleCount = 28;
        private int showCount;

        void UpdateCircles(float ampValue)
        {
            // The cast truncates: 0.5 gives 14 circles, 0.99 gives 27, and only 1.0 gives all 28;
            // values at or below 0 hide every circle and values above 1 show all of them.
            int count = (int)(MaxCircleCount * ampValue);
            if (count != showCount)
            {
                showCount = count;
                for (int i = 0; i < MaxCircleCount; i++)
                {
                    myList[i] = i < showCount;
                }
                // The list is changed in place, so this explicit notification is what tells
                // bindings on MyList to read it again.
                OnPropertyChanged("MyList");
                canvasView.InvalidateSurface();
            }
        }

        public MainPageTwo()
        {
            // The initial 28 visible circles match showCount, so Update below redraws only if the
            // device level maps to fewer.
            showCount = MaxCircleCount;
            myList = new List<bool>() {
                true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true,true
            };
            imagePathList = new List<string>() {
                "circle01.png",
                "circle02.png",
                "circle03.png",
                "circle04.png",
                "circle05.png",
                "circle06.png",
                "circle07.png",
                "circle08.png",
                "circle09.png",
                "circle10.png",
                "circle11.png",
                "circle12.png",
                "circle13.png",
                "circle14.png",
                "circle15.png",
                "circle16.png",
                "circle17.png",
                "circle18.png",
                "circle19.png",
                "circle20.png",
                "circle21.png",
                "circle22.png",
                "circle23.png",
                "circle24.png",
                "circle25.png",
                "circle26.png",
                "circle27.png",
                "circle28.png"
            };
            // The lists exist before Update runs, since UpdateCircles writes into myList.
            bitmapList = new List<SKBitmap>();
            InitializeComponent();
            BindingContext = this;
            // When the slider drag ends (false), one more write of the stored level is made.
            slider.ScrollStatusChanged += (sender, e) =>
            {
                EnvirSliderScrollStatusChanged?.Invoke(this, e);
                if (!e)
                {
                    App.deviceController.WriteStatus();
                }
            };
            // Slider moves are stored and written through SyncDeviceStatus, then reflected in the
            // circles.
            slider.ValueChanged += (sender, v) =>
            {
                SyncDeviceStatus(v);
                UpdateCircles(v);
            };
            Update();
            loadBitmap();
            MessagingCenter.Subscribe<SettingPage>(this, SettingPage.LanguageChanged, (sender) =>
            {
                OnPropertyChanged("PageTwoTitle");
            });

            TouchEffect touchEffectVertical = new TouchEffect();
            touchEffectVertical.TouchAction += OnTouchEffectActionEnvirVertical;
            canvasViewEnvir.Effects.Add(touchEffectVertical);
        }

        /// <summary>
        /// Loads the images one at a time in list order, so bitmapList[i] belongs to circle i; the
        /// canvas is redrawn once the whole list has loaded.
        /// </summary>
        async void loadBitmap()
        {
            for (int i = 0; i < imagePathList.Count; i++)
            {
                SKBitmap bitmapInfo = await ImageUtils.BitmapFromNativeFile(imagePathList[i]);
                bitmapList.Add(bitmapInfo);
            }
            canvasView.InvalidateSurface();
        }

        /// <summary>
        /// Pulls the device's stored level into the slider and the circles; called by the
        /// constructor and callable from outside.
        /// </summary>
        public void Update()
        {
            slider.Position = App.device.AmpValue;
            UpdateCircles(App.device.AmpValue);
        }

        void OnCanvasViewPaintSurfaceEnvir(object sender, SKPaintSurfaceEventArgs args)
        {
            if (bitmapList.Count == 0)
            {
                return;
            }
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            int width = info.Width;
            int height = info.Height;

            canvas.Clear();

            SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
            };
            var last = bitmapList[bitmapList.Count - 1];
            // The stack height is the last bitmap's height plus dp2px(count - 1), and half the
            // leftover space centres it vertically: height 600, last height 400 and dp2px(27) = 81
            // give (600 - 481) / 2 = 59.5.
            var verticalCenterOffset = (height - (last.Height + DensityUtils.dp2px(bitmapList.Count - 1))) / 2f;
            for (int i = 0; i < bitmapList.Count; i++)
            {
                if (myList[i])
                {
                    var current = bitmapList[i];
                    // Each circle is centred horizontally, with the int division truncating, and
                    // its bottom edge rises by dp2px(i), so circle 0 sits lowest; in the example
                    // above its bottom lands at 540.5 if dp2px(0) is 0.
                    SKRect xRect = new SKRect((width - current.Width) / 2,
                                              height - current.Height - DensityUtils.dp2px(i) - verticalCenterOffset,
                                              (width + current.Width) / 2, height - DensityUtils.dp2px(i) - verticalCenterOffset);
                    canvas.DrawBitmap(current, xRect, paint);
                }
            }
        }

        /// <summary>
        /// Turns vertical drags on canvasViewEnvir into slider changes; lastPointX and lastPointY
        /// hold the point of the press or of the last applied move.
        /// </summary>
        private void OnTouchEffectActionEnvirVertical(object sender, TouchActionEventArgs args)
        {
            Point pointerLocation = args.Location;
            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    lastPointX = pointerLocation.X;
                    lastPointY = pointerLocation.Y;
                    break;
                case TouchActionType.Moved:
                    // Only a move that is more vertical than horizontal since the stored point
                    // changes the level; a mostly horizontal one reports false instead.
                    if ((Math.Abs(pointerLocation.Y - lastPointY) > Math.Abs(pointerLocation.X - lastPointX)))
                    {
                        var delta = pointerLocation.Y - lastPointY;
                        Console.WriteLine("up down slide in env page, delta = {0:F3}", delta);
                        // Upward moves under one unit are skipped without updating the stored
                        // point, so they add up until they pass the threshold; small downward
                        // moves are not filtered.
                        if (delta < 0 && delta > -1)
                        {
                            break;
                        }

                        EnvirSliderScrollStatusChanged?.Invoke(this, true);
                        if (canvasViewEnvir != null)
                        {
                            // The movement is scaled by the canvas height and subtracted, so
                            // dragging up raises the level: on a 400-unit canvas a 40-unit upward
                            // drag gives dy = -0.1 and adds 0.1 to the position.
                            var dy = (pointerLocation.Y - lastPointY) / canvasViewEnvir.Height;
                            slider.Position -= (float)dy;
                        }
                        lastPointX = pointerLocation.X;
                        lastPointY = pointerLocation.Y;
                        UpdateCircles(slider.Position);
                        SyncDeviceStatus(slider.Position);
                    }
                    else
                    {
                        EnvirSliderScrollStatusChanged?.Invoke(this, false);
                    }
                    break;
                // Lifting or cancelling the touch reports the drag as ended.
                case TouchActionType.Released:
                case TouchActionType.Cancelled:
                    EnvirSliderScrollStatusChanged?.Invoke(this, false);
                    break;
            }
        }
    }
}
