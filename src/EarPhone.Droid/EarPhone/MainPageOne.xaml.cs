/*
 * Code-behind of the first page, which shows the active noise-cancelling mode. It shows five
 * selectable mode icons, a ring of 90 dotted radial lines drawn with SkiaSharp whose lengths
 * follow live microphone levels, and two sets of 30 images that turn in opposite directions at a
 * speed set by the mode. A mode index i is stored as App.device.AncValue = i * 0.25 and passed on
 * through App.deviceController.WriteStatus. Update reads the value back after ConnectPage reports
 * received data. The audio callback fills a ring buffer of levels, and a repeating timer repaints
 * the line canvas from that buffer and starts the image rotations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using Net.Galvonix.AudioVisualizer;
using Net.Galvonix.UI;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EarPhone
{
    public partial class MainPageOne : StackLayout
    {
        /// <summary>
        /// When this is false, the timer skips drawing and animation and resets refreshCount to 0,
        /// so the first tick after resuming starts a rotation at once.
        /// </summary>
        public bool IsRefresh {get;set;} = true;
        public event EventHandler<bool> SliderScrollStatusChanged;

        /// <summary>
        /// Number of radial lines and of stored levels; 90 lines spaced 4 degrees apart fill the
        /// full 360 degrees.
        /// </summary>
        private const int LevelArrayLength = 90;
        private float[] levels = new float[LevelArrayLength];
        /// <summary>
        /// Next slot to write in levels. It wraps to 0 after 89, so line i always shows slot i, and
        /// the ring holds the latest 90 frames in buffer order, not time order.
        /// </summary>
        private int levelArrayPosition;
        private float levelUpdateInterval = 0.05f;
        private int levelFrameSize;
        private IRecordAudioService audioRecorder;

        /// <summary>
        /// Radii in dp: the dots and the inner end of every line sit at 90, and a line can reach at
        /// most 120.
        /// </summary>
        private int OuterCircleDottedRadius = 90;
        private int OuterDashedLineMax = 120;

        private double lastPointX;
        private double lastPointY;

        /// <summary>
        /// Set to 1 - AncValue, so it is 1 for mode 0 and 0 for mode 4. It scales both the line
        /// length cap and the rotation speed.
        /// </summary>
        private float lineRate = 1f;
        private const float speedFactor = 7f;
        private Image[] images;
        private Image[] imagesr;
        private float refreshTime = 0.05f;
        private int refreshCount;
        private const int refreshStep = 10;

        private bool isDeviceBusy = false;

        List<StateMode> ancModes;
        List<StateImageLayout> ancModeLayouts = new List<StateImageLayout>();
        /// <summary>
        /// Index into both ancModes and ancModeLayouts. CurAncModeName returns empty text when the
        /// index is outside 0 to 4, for example after Update reads an AncValue above 1.
        /// </summary>
        int curAncModePosition;

        public string CurAncModeName {
            get {
                if (ancModes == null)
                    return "";
                if (curAncModePosition < 0 || curAncModePosition >= ancModes.Count) {
                    return "";
                }
                return ancModes[curAncModePosition].DisplayName;
            }
        }

        public string PageOneTitle => AppResources.PageOneTitle;

        DateTime lastAnimateTime = DateTime.Now;

        double lastImage0Angle = 0;

        async void SyncDeviceStatus(float ancValue) {
            App.device.AncValue = ancValue;
            App.device.ResetAncMode();
            // While a write is awaiting, further changes only update App.device. The pending
            // write sends the stored value again when it changed meanwhile, so the newest mode
            // reaches the headset.
            if (isDeviceBusy) {
                return;
            }
            
            // The flag is set and cleared on the UI thread around the await, and cleared even
            // if WriteStatus throws.
            isDeviceBusy = true;
            try {
                float sentValue;
                // Example: while a write of 0.25 is pending, a tap on mode 3 sets AncValue to
                // 0.75. After the await, the loop sees 0.25 != 0.75 and writes again. The values
                // are multiples of 0.25, so exact float comparison holds.
                do {
                    sentValue = App.device.AncValue;
                    await App.deviceController.WriteStatus ();
                } while (sentValue != App.device.AncValue);
            } finally {
                isDeviceBusy = false;
            }
        }

        void UpdateAnimationParams (float ancValue)
        {
            // Mode 2 gives 1 - 0.5 = 0.5.
            lineRate = 1f - ancValue;
        }

        public MainPageOne()
        {
            InitializeComponent();
            // XAML bindings to CurAncModeName and PageOneTitle resolve on the page itself, which
            // is why OnPropertyChanged with those names refreshes them.
            this.BindingContext = this;

            audioRecorder = DependencyService.Get<IRecordAudioService>();
            // 系统会根据当前的采样率来回调OnAudioDataCaptured方法
            audioRecorder.AudioDataCaptured += OnAudioDataCaptured;

            // Both arrays need 30 entries, because AnimateCircles indexes 0 to 29 in each.
            images = new Image[]{anc01, anc02, anc03, anc04, anc05, anc06, anc07, anc08, anc09, anc10, anc11, anc12, anc13, anc14, anc15, anc16, anc17, anc18, anc19, anc20, anc21, anc22, anc23, anc24, anc25, anc26, anc27, anc28, anc29, anc30};
            imagesr = new Image[]{anc01r, anc02r, anc03r, anc04r, anc05r, anc06r, anc07r, anc08r, anc09r, anc10r, anc11r, anc12r, anc13r, anc14r, anc15r, anc16r, anc17r, anc18r, anc19r, anc20r, anc21r, anc22r, anc23r, anc24r, anc25r, anc26r, anc27r, anc28r, anc29r, anc30r};

            // List order fixes the value each mode sends: position i maps to i * 0.25, so AncOff
            // is 0 and AncAirplane is 1.0. Reordering the list changes what is written for a given
            // icon.
            this.ancModes = new List<StateMode>{new StateMode("anc_off.png", "anc_off_selected.png", "AncOff"),
               new StateMode("anc_indoor.png", "anc_indoor_selected.png", "AncIndoor"),
               new StateMode("anc_outdoor.png", "anc_outdoor_selected.png", "AncOutdoor"),
               new StateMode("anc_comm.png", "anc_comm_selected.png", "AncComm"),
                new StateMode("anc_airplane.png", "anc_airplane_selected.png", "AncAirplane")
            };
            InitAncModeLayouts();

            // 注册循定时器
            Device.StartTimer (TimeSpan.FromSeconds (refreshTime), ()=>{
                if (IsRefresh) {
                    // 刷新滚动
                    canvasViewAnc.InvalidateSurface();
                    // 刷新指针动画
                    if (refreshCount++ % refreshStep == 0) {
                        AnimateCircles();                        
                    }
                } else {
                     refreshCount = 0;
                }
                // Returning true keeps the timer repeating; nothing shown here stops it.
                return true;
            });

            // A language change only re-raises the two text properties; the selected mode is kept.
            MessagingCenter.Subscribe<SettingPage>(this, SettingPage.LanguageChanged, (sender) =>{
                OnPropertyChanged ("CurAncModeName");
                OnPropertyChanged ("PageOneTitle");
            });

            MessagingCenter.Subscribe<ConnectPage>(this, ConnectPage.ReceiveDataCompleted, (sender) =>{
                // Pulls the mode from App.device once ConnectPage reports that data has been
                // received.
                Update ();
            });
                
                            
        }

        void InitAncModeLayouts() {
            for (var i = 0; i < ancModes.Count; i++) {
                var stateImageLayout = new StateImageLayout{
                    SelectedImagePath = ancModes[i].SelectedImagePath,
                    UnSelectedImagePath = ancModes[i].UnSelectedImagePath,
                    Position = i,
                    IsSelected = false
                };
                // All icons share AncModeChange, which tells them apart by their Position.
                stateImageLayout.SelectedStatusChanged += AncModeChange;
                // With a proportional X of 0.25 * i, the five icons sit at 0, 0.25, 0.5, 0.75 and
                // 1 of the free width, each 34 by 34 units and centred vertically.
                AbsoluteLayout.SetLayoutBounds(stateImageLayout, new Rectangle(0.25*i, 0.5, 34, 34));
                AbsoluteLayout.SetLayoutFlags (stateImageLayout, AbsoluteLayoutFlags.PositionProportional);
                layout.Children.Add(stateImageLayout);
                ancModeLayouts.Add(stateImageLayout);
            }
        }


        public void Update () {
            UpdateAnimationParams (App.device.AncValue);
            // The inverse of i * 0.25: AncValue 0.75 gives 3. The cast truncates, so a value
            // between steps, such as 0.6, selects 2.
            curAncModePosition = (int)((App.device.AncValue) / 0.25f);
            UpdateModeUI();
        }

        public void StartRecording () 
        {
            if (audioRecorder != null) {
                audioRecorder.Start();
            }
        }

        #region 回调方法

        /// <summary>
        /// 声音数据捕获的回调方法
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="audioData">采样率匹配的声音数据</param>
        private void OnAudioDataCaptured(object sender, short[] audioData)
        {
            // 计算音频数据长度（short类型数组的长度）
            int count = audioData.Length;

            if (levelFrameSize == 0)
            {
                // 计算一帧数据的长度（帧情绪变化波形曲线的速度，值越小变化越快）
                levelFrameSize = (int)(levelUpdateInterval / LevelArrayLength * audioRecorder.SampleRate);
            }

            int pos = 0;
            // With 1024 samples and a frame of 24, the loop stores 43 levels, and the last call
            // starts at pos 1008 with only 16 samples left.
            while (pos < count)
            {
                // 每帧数据计算当前波形曲线极值
                var soundPower = AudioVisualizerUtils.CalcSoundPower(audioData, pos, levelFrameSize);
                pos += levelFrameSize;

                // 一共只有90个点，超过90就从头开始保存
                if (levelArrayPosition >= LevelArrayLength)
                {
                    levelArrayPosition = 0;
                }

                // 保存数据到 levels 数组
                levels[levelArrayPosition++] = (float)soundPower;
            }
        }

        private void AnimateCircles()
        {
            // 记录刷新时间
            var currentTime = DateTime.Now;
            var diffTime = currentTime - lastAnimateTime;
            lastAnimateTime = currentTime;
            // 记录第一张图片的角度
            lastImage0Angle = images[0].Rotation;

            for (int i = 0; i < 30; i++)
            {
                // Image i turns by (i + 1) * (7 * lineRate + 1) degrees per call. In mode 0, image
                // 0 turns 8 and image 29 turns 240; in mode 4 they turn 1 and 30. The mirrored set
                // turns by the same amounts the other way.
                float amplifier = (i + 1) * ((lineRate) * speedFactor + 1);
                images[i].RelRotateTo(amplifier, 1000);
                imagesr[i].RelRotateTo(-amplifier, 1000);
            }
        }

        /// <summary>
        /// 画布绘制回调方方法
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        protected void OnCanvasViewPaintAnc(object sender, SKPaintSurfaceEventArgs args)
        {
            // 初始化画布相关对象
            canvasViewAnc = sender as SKCanvasView;
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            // 获得画布的宽高
            int width = info.Width;
            int height = info.Height;

            // 先把画布清空（方便动态刷新）
            canvas.Clear();

            using SKPaint staticLinePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                Color = SKColor.Parse("#FFFFFF"),
                StrokeWidth = 1,
                StrokeCap = SKStrokeCap.Round
            };

            using SKPathEffect dashEffect = SKPathEffect.CreateDash(new float[] { 0, 10 }, 10);
            using SKPaint liveLinePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                Color = SKColor.Parse("#FFFFFF"),
                StrokeWidth = DensityUtils.dp2px(1),
                StrokeCap = SKStrokeCap.Round,
                PathEffect = dashEffect
            };

            // 外圆虚线
            float max = DensityUtils.dp2px(this.OuterDashedLineMax);
            // 内圆点（最小半径）
            float min = DensityUtils.dp2px(this.OuterCircleDottedRadius);
            // 外圆和内圆之间，实线长度的随机参数
            var random = new Random();

            var centerX = width / 2;
            var centerY = height / 2;

            // 绘制90个辐射线
            for (int i = 0; i < LevelArrayLength; i++)
            {
                int start = (int)min;
                // At density 1, end = 90 + 6 + 24 * lineRate, so lines may reach 120 in mode 0 but
                // only 96 in mode 4.
                int end = (int)(min + (max - min) * 0.2 + (max - min) * 0.8 * (lineRate)); // 外圆虚线 半径

                // A level of 40 in mode 0 gives 90 + 30 * 40 / 80 = 105. Levels of 80 or more are
                // capped at end, and a level of 0 gives a zero-length line at start.
                float dottedEnd = Math.Min(end, start + (end - start) * levels[i] / 80);
                // 声音 通过levels波形数据 实时更改改变虚线的长度
                // 声音 通过levels波形数据 实时更改改变虚线的颜色大小和淡
                // 参考VU虚拟Google播放界面

                float outerX = (float)(centerX + dottedEnd * Math.Sin((4 * i * Math.PI / 180)));
                float outerY = (float)(centerY - dottedEnd * Math.Cos((4 * i * Math.PI / 180)));

                float innerX = (float)(centerX + min * Math.Sin((4 * i * Math.PI / 180)));
                float innerY = (float)(centerY - min * Math.Cos((4 * i * Math.PI / 180)));
                canvas.DrawLine(outerX, outerY, innerX, innerY, liveLinePaint);
            }
        }

        protected void OnCanvasViewPaintAncCircle(object sender, SKPaintSurfaceEventArgs args)
        {
            // 初始化画布相关对象
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            // 获得画布的宽高
            int width = info.Width;
            int height = info.Height;

            // 先把画布清空（方便动态刷新）
            canvas.Clear();

            SKPaint lightPaintCircle = new SKPaint
            {
                Color = SKColor.Parse("#FFFFFF"),
                IsAntialias = true, // 开启抗锯齿（避免线条出现锯齿）
                StrokeWidth = 1,
                StrokeCap = SKStrokeCap.Round
            };

            float min = DensityUtils.dp2px(OuterCircleDottedRadius);
            // 圆心
            for (float i = 0; i < LevelArrayLength; i++)
            {
                // Uses the same angles and radius as the inner end of each line, so every dot
                // marks where a line begins.
                double angle = (4 * i * Math.PI / 180);// 此处为4度
                float dotX = (float)(width / 2 + min * Math.Sin(angle));
                float dotY = (float)(height / 2 - min * Math.Cos(angle));
                canvas.DrawCircle(dotX, dotY, DensityUtils.dp2px(2), lightPaintCircle);
            }
        }

        void AncModeChange (object sender, bool b) {
            StateImageLayout layout = sender as StateImageLayout;
            // A tap on the mode that is already active sends nothing to the device.
            if (curAncModePosition == layout.Position) {
                return;
            }
            curAncModePosition = layout.Position;
            SyncDeviceStatus ( curAncModePosition * 0.25f);
            UpdateModeUI();
        }

        void UpdateModeUI () {
            for (var i = 0; i < ancModeLayouts.Count; i++) {
                // Exactly one icon is selected, or none when the index is out of range.
                ancModeLayouts[i].IsSelected = (curAncModePosition == i);
            }
            OnPropertyChanged ("CurAncModeName");
            // Uses the index rather than App.device.AncValue, so the animation follows the tapped
            // mode even while a write is pending.
            UpdateAnimationParams(curAncModePosition * 0.25f); 
        }
        #endregion
    }
}
