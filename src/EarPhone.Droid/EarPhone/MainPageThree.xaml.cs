/*
 * Shows an equalizer page with a row of selectable mode icons built from App.device.EqModeList and
 * two SkiaSharp canvases that draw one bell-shaped curve per EQ node. Each node is paired by index
 * with a CustomStyleBall, which holds its on-screen geometry. A paint rebuilds a ball from its
 * node whenever isInited is false, and mode changes and reset clear that flag. Touches on the
 * custom canvas focus the ball nearest the press, drag it to change frequency and gain, or drag
 * the side handles of its focus circle to change Q. Each move writes the values back into the
 * node, and release sends the node to the device. Touch math relies on marker positions and canvas
 * size recorded during painting, so the custom canvas must have painted before touches are
 * handled.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using Net.Galvonix.UI;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace EarPhone
{
    public partial class MainPageThree : StackLayout
    {
        /// <summary>
        /// Raised with true while a ball holds focus and with false when focus is cleared, after
        /// every touch event and on reset or mode change.
        /// </summary>
        private event EventHandler<bool> mCustomModeCanvasFocusChange;

        // modifier that can apply globally by developer instead of user
        public static float minQ = 0.066f;
        /// <summary>
        /// A ball's q runs from minQ at ratioQ 0 to maxQ at ratioQ 1. CalcCurvePath uses minQ +
        /// maxQ - q as the curve width, so a higher q draws a narrower bell.
        /// </summary>
        public static float maxQ = 2.2f;
        public static float zoomRateQ = 3.6363635f;
        /// <summary>
        /// Node Q that OnClickReset gives every node.
        /// </summary>
        public static float defaultQ = 1.5f;

        private int curFocusBallIndex = -1;     //-1 mean no focus |0 - 4 mean ball index in list

        /// <summary>
        /// Default control-circle radius for the default Q: its ratioQ (1.5 - 1) / 7 * 0.5 + 0.5 ≈
        /// 0.536, taken from 1 as touchMove does (≈ 0.464), times the span between the minimum
        /// radius and controlLineLength, plus the minimum radius. Reset and first focus use it
        /// whenever a ball has no radius yet.
        /// </summary>
        public float defaultBigCircleRadius = (0.5f - (MainPageThree.defaultQ - 1) / 7 * 0.5f) * (CustomStyleBall.controlLineLength - CustomStyleBall.bigCircleMinRadius) + CustomStyleBall.bigCircleMinRadius;

        /// <summary>
        /// Forwards subscriptions to the private event field, which this class raises itself.
        /// </summary>
        public event EventHandler<bool> CustomModeCanvasFocusChange
        {
            add
            {
                mCustomModeCanvasFocusChange += value;
            }
            remove
            {
                mCustomModeCanvasFocusChange -= value;
            }
        }

        /// <summary>
        /// Bound as BindingContext. Its ModeTitle and visibility flags are set by ShowMode.
        /// </summary>
        private MainPageThreeContext context = new MainPageThreeContext();
        /// <summary>
        /// Loaded asynchronously by LoadBitmaps. They stay null until the loads finish.
        /// </summary>
        private SKBitmap resourceBitmapArrow;
        private SKBitmap resourceBitmapArrowReverse;
        private SKBitmap resourceBitmapPoint;

        /// <summary>
        /// Reference X for handle drags. touchMove moves it to each event's X, and
        /// OnTouchEffectAction also moves it when the touch is more than 3 px away from it.
        /// </summary>
        private float lastTouchPointX = 0;

        /// <summary>
        /// Size of the last custom-canvas paint, used by touchMove for clamping and for converting
        /// positions to node values.
        /// </summary>
        private int canvasWidthCustom = 0;
        private int canvasHeightCustom = 0;

        /// <summary>
        /// One ball per EQ node, filled in the constructor. The index matches the node index in the
        /// current mode's listNodes.
        /// </summary>
        private List<CustomStyleBall> controlBallList = new List<CustomStyleBall>();

        ///effect mode
        private int lastMode = 0;
        /// <summary>
        /// Maps a mode name to its icon pair. InitEqModeLayouts looks entries up by EqMode.Name, so
        /// a device mode whose name is not a key makes the indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, StateMode> eqModes = new Dictionary<string, StateMode>();
        /// <summary>
        /// Same order as App.device.EqModeList, so a mode index selects its layout directly.
        /// </summary>
        private List<StateImageLayout> eqModeLayouts = new List<StateImageLayout>();

        /// <summary>
        /// Touch position and ball value from the previous drag event. touchMove applies only the
        /// change since then and then advances these.
        /// </summary>
        private float lastPressY = 0f;
        private float lastPressBallTopY = 0f;

        private float lastPressX = 0f;
        private float lastPressBallTopX = 0f;

        private bool pageInited;

        /// <summary>
        /// The balls are created before any paint can use them. eqModes is filled before
        /// InitEqModeLayouts, which reads it.
        /// </summary>
        public MainPageThree()
        {
            InitializeComponent();
            for (int i = 0; i < MyDevice.MAX_EQ_NODE_COUNT; i++)
            {
                this.controlBallList.Add(new CustomStyleBall());
            }

            BindingContext = context;

            // Not awaited: the constructor returns while the bitmaps are still loading.
            LoadBitmaps();

            eqModes.Add("EqModeMonitor", new StateMode("eq_mode_monitor.png", "eq_mode_monitor_selected.png", "EqModeMonitor"));
            eqModes.Add("EqModePop", new StateMode("eq_mode_pop.png", "eq_mode_pop_selected.png", "EqModePop"));
            eqModes.Add("EqModeHiFi", new StateMode("eq_mode_hifi.png", "eq_mode_hifi_selected.png", "EqModeHiFi"));
            eqModes.Add("EqModeRock", new StateMode("eq_mode_rock.png", "eq_mode_rock_selected.png", "EqModeRock"));
            eqModes.Add("EqModeJazz", new StateMode("eq_mode_jazz.png", "eq_mode_jazz_selected.png", "EqModeJazz"));
            eqModes.Add("EqModeCustom", new StateMode("eq_mode_custom.png", "eq_mode_custom_selected.png", "EqModeCustom"));

            InitEqModeLayouts();
        }

        public bool IsPageInited 
        {
            get => pageInited;
        }

        /// <summary>
        /// Shows the device's current mode and marks the page ready for IsPageInited.
        /// </summary>
        public void InitPage()
        {
            ShowMode(App.device.CurEqIndex);
            pageInited = true;
        }

        /// <summary>
        /// Builds one icon per device mode. Position carries the mode index back to
        /// Handle_SelectedStatusChanged, and the current mode starts selected.
        /// </summary>
        private void InitEqModeLayouts()
        {
            eqModeLayouts.Clear();
            for (int i = 0; i < App.device.EqModeList.Count; i++)
            {
                var eqMode = App.device.EqModeList[i];
                StateMode mode = eqModes[eqMode.Name];
                var layout = new StateImageLayout
                {
                    SelectedImagePath = mode.SelectedImagePath,
                    UnSelectedImagePath = mode.UnSelectedImagePath,
                    NameText = mode.Name,
                    IsShowName = true,
                    Position = i,
                    IsSelected = App.device.CurEqIndex == i
                };
                layout.SelectedStatusChanged += Handle_SelectedStatusChanged;
                layout.HorizontalOptions = LayoutOptions.CenterAndExpand;

                ModeLayouts.Children.Add(layout);
                eqModeLayouts.Add(layout);
            }
        }

        private async void LoadBitmaps()
        {
            resourceBitmapPoint = await ImageUtils.BitmapFromNativeFile("eq_point.png");
            resourceBitmapArrow = await ImageUtils.BitmapFromNativeFile("eq_up.png");
            // The reversed arrow is derived from the up arrow, so it is only set after that load
            // completes. The custom canvas skips painting until then, so it is repainted now.
            resourceBitmapArrowReverse = ImageUtils.RotateBitmapUpsideDown(resourceBitmapArrow);
            canvasViewCustom.InvalidateSurface();
        }

        /// <summary>
        /// Restores every node of the current mode to 0 dB and the default Q, resyncs the balls,
        /// clears focus and sends the mode to the device.
        /// </summary>
        void OnClickReset(object sender, EventArgs e)
        {
            App.device.resetCurCustomizeMode();

            for (int i = 0; i < MyDevice.MAX_EQ_NODE_COUNT; i++)
            {
                CustomStyleBall ball = this.controlBallList[i];
                // Cleared so the next paint recomputes height and position from the reset node.
                ball.isInited = false;

                Node node = App.device.CurEqMode.listNodes[i];
                node.gain = 0;
                // The default Q, which the radius assigned below matches.
                node.q = defaultQ;

                // Maps node Q onto 0..1 piecewise: Q 0.25..1 gives 0..0.5 and Q 1..8 gives 0.5..1.
                // For Q 1.5, ratioQ is 0.5/7*0.5+0.5 ≈ 0.536, and ball.q is 0.066 + 2.134*0.536 ≈
                // 1.21.
                ball.ratioQ = node.q >= 1.0f ? (node.q - 1) / 7 * 0.5f + 0.5f : (node.q - 0.25f) / 0.75f * 0.5f;

                ball.q = MainPageThree.minQ + (MainPageThree.maxQ - MainPageThree.minQ) * ball.ratioQ;
                // InitControlBall does not touch the radius, so it is set here to match the
                // default Q.
                ball.bigCircleRadius = defaultBigCircleRadius;
            }

            curFocusBallIndex = -1;
            mCustomModeCanvasFocusChange?.Invoke(this, false);
            ShowParameters(false);
            canvasViewCustom.InvalidateSurface();

            // Sends the whole current mode, with all its nodes, to the device.
            App.deviceController.WriteEqMode(App.device.CurEqIndex);
        }

        void ShowParameters(bool visible){
            freq.IsVisible = visible;
            gain.IsVisible = visible;
            q.IsVisible = visible;
        }

        void OnClickSave(object sender, EventArgs e)
        {
            App.deviceController.SaveChanges();
        }

        /// <summary>
        /// Switches the displayed mode. Out-of-range indexes are ignored, and the icon selection
        /// moves only when the index differs from lastMode.
        /// </summary>
        private void ShowMode(int i)
        {
            if (i < 0 || i >= App.device.EqModeList.Count)
            {
                return;
            }

            if (i != lastMode)
            {
                eqModeLayouts[lastMode].IsSelected = false;
                eqModeLayouts[i].IsSelected = true;
            }

            // Forces every ball to be rebuilt from the new mode's nodes on the next paint.
            foreach (CustomStyleBall ball in controlBallList)
            {
                ball.isInited = false;
            }

            var curNodeMode = App.device.EqModeList[i];
            context.ModeTitle = App.device.EqModeList[i].Name;

            // System modes use the fixed canvas. Every other type uses the custom canvas, which
            // itself delegates to the fixed drawing for Auditory modes.
            if (curNodeMode.Type != EqType.System)
            {
                context.IsShowSystemMode = false;
                context.IsShowCustomizeMode = true;

                canvasViewCustom.InvalidateSurface();
            }
            else
            {
                context.IsShowSystemMode = true;
                context.IsShowCustomizeMode = false;

                canvasViewFixMode.InvalidateSurface();
                ShowParameters(false);
            }

            // The auditory test entry is shown only for Auditory modes.
            context.ShowAuditoryTestEntry = curNodeMode.Type == EqType.Auditory;
            
            lastMode = i;
        }

        /// <summary>
        /// Reacts only when the tapped icon differs from the shown mode; the bool argument is not
        /// read. Focus is dropped before switching because the ball index would otherwise refer to
        /// the old mode's nodes.
        /// </summary>
        private void Handle_SelectedStatusChanged(object sender, bool e)
        {
            StateImageLayout layout = sender as StateImageLayout;
            int position = layout.Position;

            if (position != lastMode)
            {
                curFocusBallIndex = -1;
                mCustomModeCanvasFocusChange?.Invoke(this, false);
                ShowParameters(false);

                ShowMode(position);

                App.device.CurEqIndex = position;

                App.deviceController.WriteEqMode(App.device.CurEqIndex);
            }
        }

        /// <summary>
        /// Draws the curves without handles or markers. A ball is rebuilt with a zero boundary when
        /// it is uninitialized or the mode has fresh test results, so a 12 dB gain reaches the
        /// canvas edge.
        /// </summary>
        void OnCanvasViewPaintSurfaceFixed(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            int surfaceWidth = info.Width;
            int surfaceHeight = info.Height;

            canvas.Clear();
            drawBg(canvas, surfaceWidth, surfaceHeight);

            //draw curve path
            SKPaint paintCurve = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Color = SKColor.Parse("#88cccccc"),
                StrokeWidth = DensityUtils.dp2px(1),
                StrokeCap = SKStrokeCap.Round
            };

            SKPaint paintLine = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                Color = SKColor.Parse("#77FFFFFF"),
                StrokeWidth = DensityUtils.dp2px(1),
                PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 5),
                StrokeCap = SKStrokeCap.Round,
            };

            SKPath pathCurve = new SKPath();

            EqMode curMode = App.device.CurEqMode;
            for (int i = 0; i < curMode.listNodes.Count; i++)
            {
                CustomStyleBall ball = controlBallList[i];

                // Either condition reloads the ball from its node.
                if (curMode.HasRefreshTestResults || !ball.isInited)
                {
                    Node node = App.device.EqModeList[App.device.CurEqIndex].listNodes[i];
                    InitControlBall(ball, node, surfaceWidth, surfaceHeight);
                }

                CalcCurvePath(pathCurve, surfaceWidth, surfaceHeight, ball, false);

                canvas.DrawPath(pathCurve, paintCurve);
                canvas.DrawPath(pathCurve, paintLine);
            }
            
            // Cleared after the loop, so new test results are applied to all balls exactly once.
            curMode.HasRefreshTestResults = false;
        }

        /// <summary>
        /// Draws five dashed verticals at sixths of the width and a solid midline at 0 dB. On the
        /// log axis used by InitControlBall, the verticals fall at 20·10^(i/2) Hz: i = 2 is 200 Hz
        /// and i = 4 is 2000 Hz.
        /// </summary>
        void drawBg(SKCanvas canvas, int canvasWidth, int canvasHeight)
        {
            SKPaint paintLine = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                Color = SKColor.Parse("#33FFFFFF"),
                StrokeWidth = 1,
                PathEffect = SKPathEffect.CreateDash(new float[] { 4, 2 }, 6),
                StrokeCap = SKStrokeCap.Round,
            };

            for (int i = 1; i < 6; i++)
            {
                //draw vertical line
                canvas.DrawLine(canvasWidth / 6.0f * i, 0, canvasWidth / 6.0f * i, canvasHeight, paintLine);
            }

            SKPaint paintCurve = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                Color = SKColor.Parse("#FFFFFF"),
                StrokeWidth = DensityUtils.dp2px(1),
                StrokeCap = SKStrokeCap.Round
            };
            SKPath pathCurve = new SKPath();
            pathCurve.MoveTo(0, canvasHeight / 2);
            pathCurve.LineTo(canvasWidth, canvasHeight / 2);
            canvas.DrawPath(pathCurve, paintCurve);
        }

        /// <summary>
        /// Builds one closed bell curve for a ball by stepping one pixel at a time. Heights are a
        /// Gaussian of x/100 centred at translationX/100, with width minQ + maxQ - q, scaled by
        /// topY above the midline.
        /// </summary>
        private void CalcCurvePath(SKPath pathCurve, int canvasWidth, int canvasHeight, CustomStyleBall curControlBall, bool needOffset = false)
        {
            pathCurve.Reset();
            pathCurve.MoveTo(0, canvasHeight / 2);

            for (float x = 0; x < canvasWidth; x++)
            {
                double zoomX = x / 100;
                // The width is in units of 100 px regardless of canvas size. For q ≈ 1.21 the
                // width is about 1.06, so the bell has a standard deviation of roughly 106 px.
                double pathY = Math.Exp(-Math.Pow(zoomX - (double)curControlBall.translationX / 100, 2) / (2 * Math.Pow(MainPageThree.minQ + MainPageThree.maxQ - curControlBall.q, 2)));

                float newFixedPointX = x;
                float newScaleY = canvasHeight / 2 - (float)(curControlBall.topY * pathY);

                //record focus ball reference to X,topY
                if (x >= curControlBall.translationX && x < curControlBall.translationX + 1)
                {
                    curControlBall.BitmapPointX = newFixedPointX;
                    curControlBall.BitmapPointY = newScaleY;

                    curControlBall.startMaxY = newScaleY;
                }

                if (needOffset)
                {
                    float offsetGain = 2; //after test measure result
                    // Lifts the curve by 2 of the 12 dB half-range, which is canvasHeight / 12
                    // pixels.
                    float offset = canvasHeight / 2.0f * (offsetGain / 12.0f);
                    newScaleY -= offset;
                }

                pathCurve.LineTo(newFixedPointX, newScaleY);
            }

            // Returning to the midline closes the shape, so the fill covers only the area between
            // the curve and 0 dB.
            pathCurve.LineTo(canvasWidth, canvasHeight / 2);
        }

        /// <summary>
        /// Converts node values to ball geometry. Gain ±12 dB spans the half-height minus boundary,
        /// and frequency is placed on a log axis from 20 Hz at x = 0 to 20 kHz at the right edge.
        /// </summary>
        private void InitControlBall(CustomStyleBall curBall, Node curNode, int canvasWidth, int canvasHeight, float boundary = 0)
        {
            // For height 800, boundary 100 and gain 6: ballY = 400 - 0.5*300 = 250, so topY = 150.
            float ballY = canvasHeight / 2 - (curNode.gain / 12.0f) * (canvasHeight / 2.0f - boundary);
            curBall.topY = (canvasHeight / 2) - ballY;

            // For a width of 600, 200 Hz gives log10(10)/3*600 = 200 px.
            curBall.translationX = (float)(Math.Log10(curNode.freq / 20.0f) / 3.0f * canvasWidth);

            curBall.ratioQ = curNode.q >= 1.0f ? (curNode.q - 1) / 7 * 0.5f + 0.5f : (curNode.q - 0.25f) / 0.75f * 0.5f;
            curBall.q = MainPageThree.minQ + (MainPageThree.maxQ - MainPageThree.minQ) * curBall.ratioQ;

            curBall.isInited = true;
        }

        /// <summary>
        /// Paints the editable curves. Drawing is skipped while the canvas is tiny or bitmaps are
        /// missing; the canvas size is recorded for touch math; and the focused ball is drawn last
        /// with its handles.
        /// </summary>
        void OnCanvasViewPaintSurfaceCustom(object sender, SKPaintSurfaceEventArgs args)
        {
            // Auditory modes are display only, so the fixed drawing is reused.
            if (App.device.EqModeList[App.device.CurEqIndex].Type == EqType.Auditory)
            {
                OnCanvasViewPaintSurfaceFixed(sender, args);
                return;
            }

            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            int canvasWidth = info.Width;
            int canvasHeight = info.Height;

            if (canvasWidth <= 3)
            {
                return;
            }

            // The bitmaps load without being awaited; the last one set is the reversed arrow.
            if (resourceBitmapArrowReverse == null)
            {
                return;
            }

            // Stored before drawing so touchMove clamps against the size actually painted.
            canvasHeightCustom = canvasHeight;
            canvasWidthCustom = canvasWidth;
            canvas.Clear();

            drawBg(canvas, canvasWidth, canvasHeight);

            //draw curve path
            SKPaint paintCurve = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Color = SKColor.Parse("#88cccccc"),
                StrokeWidth = DensityUtils.dp2px(1),
                StrokeCap = SKStrokeCap.Round
            };

            SKPaint paintLine = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                Color = SKColor.Parse("#77FFFFFF"),
                StrokeWidth = DensityUtils.dp2px(1),
                PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 5),
                StrokeCap = SKStrokeCap.Round,
            };

            SKPath pathCurve = new SKPath();
            // Draw order puts every unfocused ball first and the focused one last, so its curve
            // and handles sit on top.
            List<int> ballRefreshInitIndex = new List<int>();
            for (int i = 0; i < MyDevice.MAX_EQ_NODE_COUNT; i++)
            {
                if (i != curFocusBallIndex)
                {
                    ballRefreshInitIndex.Add(i);
                }
            }

            if (curFocusBallIndex != -1)
            {
                ballRefreshInitIndex.Add(curFocusBallIndex);
            }

            //get focus ball last
            EqMode curMode = App.device.CurEqMode;
            // Keeps extreme gains far enough from the edges to leave room for the focus handles.
            float boundary = CustomStyleBall.controlLineLength + CustomStyleBall.connectingLineLength;
            for (int j = 0; j < MyDevice.MAX_EQ_NODE_COUNT; j++)
            {
                int k = ballRefreshInitIndex[j];

                CustomStyleBall ball = controlBallList[k];

                if (!ball.isInited)
                {
                    Node node = curMode.listNodes[k];
                    InitControlBall(ball, node, canvasWidth, canvasHeight, boundary);
                }

                CalcCurvePath(pathCurve, canvasWidth, canvasHeight, ball, false);

                canvas.DrawPath(pathCurve, paintCurve);

                if (curFocusBallIndex == k)
                {
                    paintLine.Color = SKColor.Parse("#ea5504");
                }
                else
                {
                    paintLine.Color = SKColor.Parse("#88cccccc");
                }
                canvas.DrawPath(pathCurve, paintLine);

                // The bitmap size is recorded per ball; touchMove uses BitmapWidth as the
                // horizontal drag margin.
                ball.BitmapWidth = resourceBitmapPoint.Width;
                ball.BitmapHeight = resourceBitmapPoint.Height;

                ball.leftUpXBitmap = ball.BitmapPointX - resourceBitmapPoint.Width / 2f;

                if (curFocusBallIndex != k)
                {
                    // update point draw shader
                    ball.leftUpYBitmap = ball.BitmapPointY - ball.BitmapHeight / 2f;
                    ball.rightDownXBitmap = ball.leftUpXBitmap + ball.BitmapWidth;
                    ball.rightDownYBitmap = ball.leftUpYBitmap + ball.BitmapHeight;

                    canvas.DrawBitmap(resourceBitmapPoint, new SKRect(ball.leftUpXBitmap, ball.leftUpYBitmap, ball.rightDownXBitmap, ball.rightDownYBitmap), paintLine);
                }
                else
                {
                    ball.bigCircleX = ball.BitmapPointX;
                    // A ball with no radius yet starts with the default Q's radius.
                    if (ball.bigCircleRadius <= 0)
                    {
                        ball.bigCircleRadius = defaultBigCircleRadius;
                    }

                    // Replacing paintLine affects only this ball because the focused ball is drawn
                    // last.
                    paintLine = new SKPaint()
                    {
                        Style = SKPaintStyle.Stroke,
                        IsAntialias = true,
                        Color = SKColor.Parse("#ea5504"),
                        StrokeWidth = DensityUtils.dp2px(1),
                        PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 5),
                        StrokeCap = SKStrokeCap.Round
                    };                    

                    SKPaint paintCircle = new SKPaint()
                    {
                        Style = SKPaintStyle.Stroke,
                        IsAntialias = true,
                        Color = SKColor.Parse("#ea5504"),
                        StrokeWidth = DensityUtils.dp2px(1),
                        StrokeCap = SKStrokeCap.Round
                    };

                    // For a peak above the midline the handle sits above it; otherwise it sits
                    // below, pointing away from 0 dB.
                    if (ball.BitmapPointY < canvasHeight / 2)
                    {
                        ball.bigCircleY = ball.BitmapPointY - CustomStyleBall.connectingLineLength - ball.bigCircleRadius;
                        canvas.DrawLine(ball.BitmapPointX, ball.BitmapPointY, ball.bigCircleX, ball.BitmapPointY - CustomStyleBall.connectingLineLength, paintCircle);
                    }
                    else
                    {
                        ball.bigCircleY = ball.BitmapPointY + CustomStyleBall.connectingLineLength + ball.bigCircleRadius;
                        canvas.DrawLine(ball.BitmapPointX, ball.BitmapPointY, ball.bigCircleX, ball.BitmapPointY + CustomStyleBall.connectingLineLength, paintCircle);
                    }

                    canvas.DrawCircle(ball.bigCircleX, ball.bigCircleY, ball.bigCircleRadius, paintCircle);
                    canvas.DrawLine(ball.bigCircleX - ball.bigCircleRadius - CustomStyleBall.controlLineLength, ball.bigCircleY, 
                        ball.bigCircleX + ball.bigCircleRadius + CustomStyleBall.controlLineLength, ball.bigCircleY, paintLine);

                    // The up arrow is drawn just above the circle centre and the reversed arrow
                    // just below it, each 4 dp from the centre.
                    float gapArrowDown = DensityUtils.dp2px(4);
                    float leftArrowX = ball.bigCircleX - resourceBitmapArrow.Width / 2f;
                    float topArrowY = ball.bigCircleY - resourceBitmapArrow.Height - gapArrowDown;
                    float rightArrowX = ball.bigCircleX + resourceBitmapArrow.Width / 2f;
                    float bottomArrowY = ball.bigCircleY - gapArrowDown;
                    canvas.DrawBitmap(resourceBitmapArrow, new SKRect(leftArrowX, topArrowY, rightArrowX, bottomArrowY), paintLine);

                    float topArrowReverseY = ball.bigCircleY + gapArrowDown;
                    float bottomArrowReverseY = ball.bigCircleY + resourceBitmapArrow.Height + gapArrowDown;
                    canvas.DrawBitmap(resourceBitmapArrowReverse, new SKRect(leftArrowX, topArrowReverseY, rightArrowX, bottomArrowReverseY), paintLine);

                    paintCircle.Style = SKPaintStyle.Fill;
                    canvas.DrawCircle(ball.BitmapPointX, ball.BitmapPointY, CustomStyleBall.connectPointRadius, paintCircle);

                    // The small circles at both ends of the dashed line are the drag targets for
                    // resizing. Their centres are stored for hit testing on press.
                    ball.rightSmallCircleX = ball.bigCircleX + ball.bigCircleRadius + CustomStyleBall.controlLineLength + CustomStyleBall.controlSmallCircleRadius;
                    ball.rightSmallCircleY = ball.bigCircleY;
                    canvas.DrawCircle(ball.rightSmallCircleX, ball.rightSmallCircleY, CustomStyleBall.controlSmallCircleRadius, paintCircle);

                    ball.leftSmallCircleX = ball.bigCircleX - ball.bigCircleRadius - CustomStyleBall.controlLineLength - CustomStyleBall.controlSmallCircleRadius;
                    ball.leftSmallCircleY = ball.bigCircleY;
                    canvas.DrawCircle(ball.leftSmallCircleX, ball.bigCircleY, CustomStyleBall.controlSmallCircleRadius, paintCircle);
                }
            }
        }

        /// <summary>
        /// Euclidean distance between two points.
        /// </summary>
        private float DistanceOf(float x1, float y1, float x2, float y2)
        {
            return (float)Math.Sqrt((float)Math.Pow(x1 - x2, 2) + (float)Math.Pow(y1 - y2, 2));
        }

        /// <summary>
        /// Clamps v to min..max. When min exceeds max the result is max; for example, InRangeOf(5,
        /// 10, 8) returns 8.
        /// </summary>
        private float InRangeOf(float v, float min, float max)
        {
            return Math.Min(Math.Max(v, min), max);
        }

        /// <summary>
        /// Routes custom-canvas touches. A press picks a ball or a handle, moves drag or resize it,
        /// and release applies the last position and writes the node to the device.
        /// </summary>
        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            EqMode curMode = App.device.CurEqMode;

            // Auditory modes are not editable.
            if (curMode.Type == EqType.Auditory)
            {
                return;
            }

            Point currentPoint = args.Location;

            // Touch coordinates arrive in view units and are scaled to canvas pixels to match the
            // drawn geometry.
            float touchPointX = ConvertToPixel((float)currentPoint.X);
            float touchPointY = ConvertToPixel((float)currentPoint.Y);

            CustomStyleBall curFocusBall = null;
            float boundary = 0f;
            // boundary is nonzero only while a ball has focus, which is the only time touchMove
            // runs.
            if (curFocusBallIndex != -1)
            {
                curFocusBall = controlBallList[curFocusBallIndex];
                boundary = CustomStyleBall.controlLineLength + CustomStyleBall.connectingLineLength + DensityUtils.dp2px(2);
            }

            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    {
                        //refresh distance
                        int closestIndex = 0;
                        // Finds the marker nearest to the press, starting from index 0. A tie
                        // keeps the lower index.
                        for (int i = 0; i < MyDevice.MAX_EQ_NODE_COUNT; i++)
                        {
                            CustomStyleBall ball = controlBallList[i];
                            ball.distanceFromTouch = DistanceOf(touchPointX, touchPointY, ball.BitmapPointX, ball.BitmapPointY);

                            if (i != 0 && ball.distanceFromTouch < controlBallList[closestIndex].distanceFromTouch)
                            {
                                closestIndex = i;
                            }
                        }

                        float distanceBallCenterFromTouch = 0;
                        if (curFocusBallIndex != -1)
                        {
                            distanceBallCenterFromTouch = DistanceOf(touchPointX, touchPointY, curFocusBall.bigCircleX, curFocusBall.bigCircleY);
                        }

                        // Focuses when the press is within bigCircleMinRadius of a marker or
                        // inside the focused ball's circle. In either case focus goes to the ball
                        // whose marker is nearest.
                        if (controlBallList[closestIndex].distanceFromTouch <= CustomStyleBall.bigCircleMinRadius 
                            || (curFocusBallIndex != -1 && distanceBallCenterFromTouch <= curFocusBall.bigCircleRadius))
                        {
                            curFocusBallIndex = closestIndex;
                            curFocusBall = controlBallList[closestIndex];
                            curFocusBall.isCanMove = true;

                            lastPressY = touchPointY;
                            lastPressBallTopY = curFocusBall.topY;

                            lastPressX = touchPointX;
                            lastPressBallTopX = curFocusBall.translationX;

                            canvasViewCustom.InvalidateSurface();
                        }
                        else if (curFocusBallIndex != -1)
                        {
                            //detect left or right circle
                            float distanceLeftCircleCenterFromTouch = DistanceOf(touchPointX, touchPointY, curFocusBall.leftSmallCircleX, curFocusBall.leftSmallCircleY);
                            float distanceRightCircleCenterFromTouch = DistanceOf(touchPointX, touchPointY, curFocusBall.rightSmallCircleX, curFocusBall.rightSmallCircleY);

                            // A press within 24 dp of a small circle arms resizing for that side.
                            curFocusBall.isCanExpandLeft = distanceLeftCircleCenterFromTouch < DensityUtils.dp2px(24);
                            curFocusBall.isCanExpandRight = distanceRightCircleCenterFromTouch < DensityUtils.dp2px(24);

                            // A press on empty space drops focus; the change is reported after the
                            // switch.
                            if (!curFocusBall.isCanExpandLeft && !curFocusBall.isCanExpandRight)
                            {
                                curFocusBallIndex = -1;

                                ShowParameters(false);
                                canvasViewCustom.InvalidateSurface();
                            }
                        }
                    }
                    break;

                case TouchActionType.Moved:
                    {
                        if (curFocusBallIndex != -1)
                        {
                            touchMove(curFocusBall, touchPointX, touchPointY, boundary);
                        }
                    }
                    break;

                // Release and cancel both apply the final position and then disarm every drag
                // mode.
                case TouchActionType.Released:
                case TouchActionType.Cancelled:
                    if (curFocusBallIndex != -1)
                    {
                        touchMove(curFocusBall, touchPointX, touchPointY, boundary);
                        curFocusBall.isCanMove = false;
                        curFocusBall.isCanExpandLeft = false;
                        curFocusBall.isCanExpandRight = false;

                        // Sends only the edited node to the device.
                        App.deviceController.WriteNode(App.device.CurEqIndex, curFocusBallIndex);
                    }
                    break;
            }

            // Reported after every touch type, so listeners always see the current focus state.
            mCustomModeCanvasFocusChange?.Invoke(this, curFocusBallIndex != -1);

            // Moves the resize reference to the press point, so the first resize move measures
            // from there. For example, with a reference of 100 and a press at 300, a move to 308
            // adds 2 to the radius.
            if (Math.Abs(touchPointX - lastTouchPointX) > 3)
            {
                lastTouchPointX = touchPointX;
            }
        }

        /// <summary>
        /// Applies one drag step to the focused ball and then derives the node's frequency, Q and
        /// gain from the ball.
        /// </summary>
        private void touchMove(CustomStyleBall curFocusBall, float curX, float curY, float boundary)
        {
            if (curFocusBall.isCanMove)
            {
                // Dragging down lowers topY. For height 800, boundary 102 and a previous topY of
                // 100, a 50 px downward move gives topY 50; a 400 px upward move is clamped at y =
                // 102, giving topY 298.
                float wantY = lastPressBallTopY - (curY - lastPressY);
                float wantY2 = canvasHeightCustom / 2 - wantY;
                float boundedY = InRangeOf(wantY2, boundary, canvasHeightCustom - boundary);
                curFocusBall.topY = canvasHeightCustom / 2 - boundedY;

                // Keeps the ball at least one bitmap width away from either side edge.
                float boundedX = InRangeOf(lastPressBallTopX - (lastPressX - curX), curFocusBall.BitmapWidth, canvasWidthCustom - curFocusBall.BitmapWidth);
                curFocusBall.translationX = boundedX;

                lastPressY = curY;
                lastPressBallTopY = curFocusBall.topY;

                lastPressX = curX;
                lastPressBallTopX = curFocusBall.translationX;

            }
            else if(curFocusBall.isCanExpandLeft || curFocusBall.isCanExpandRight)
            {
                if (lastTouchPointX != curX)
                {
                    // Four pixels of horizontal drag change the radius by one. The reference
                    // advances to each event's X, so every move adds only its own offset.
                    var radiusChange = (curX - lastTouchPointX) / 4;
                    lastTouchPointX = curX;

                    // The left handle's change is negated, so dragging either handle outward
                    // enlarges the circle.
                    if (curFocusBall.isCanExpandLeft)
                    {
                        radiusChange = 0 - radiusChange;
                    }

                    // The radius stays between bigCircleMinRadius and controlLineLength.
                    curFocusBall.bigCircleRadius = InRangeOf(curFocusBall.bigCircleRadius + radiusChange, CustomStyleBall.bigCircleMinRadius,
                        CustomStyleBall.controlLineLength);

                    // A bigger circle gives a lower ratioQ: the minimum radius gives ratioQ 1
                    // (narrowest curve) and the maximum gives ratioQ 0.
                    var ratio = (curFocusBall.bigCircleRadius - CustomStyleBall.bigCircleMinRadius) / (CustomStyleBall.controlLineLength - CustomStyleBall.bigCircleMinRadius);
                    curFocusBall.q = MainPageThree.minQ + (MainPageThree.maxQ - MainPageThree.minQ) * (1 - ratio);
                    curFocusBall.ratioQ = 1 - ratio;
                }
            }

            canvasViewCustom.InvalidateSurface();

            // Node values are read from the marker position that CalcCurvePath records while
            // painting.
            Node node = App.device.EqModeList[App.device.CurEqIndex].listNodes[curFocusBallIndex];
            // Inverts the log axis. With a width of 600, x = 300 gives 20·10^1.5 ≈ 632 Hz,
            // truncated to an int.
            node.freq = (int)(20 * Math.Pow(10, 3 * (curFocusBall.BitmapPointX / canvasWidthCustom)));
            // Inverts the ratioQ mapping: ratioQ 0.75 gives 1 + 7*0.5 = 4.5, and ratioQ 0.25 gives
            // 0.25 + 0.75*0.5 = 0.625.
            node.q = curFocusBall.ratioQ > 0.5 ? (1 + 7 * (curFocusBall.ratioQ - 0.5f) / 0.5f) : (0.25f + 0.75f * (curFocusBall.ratioQ / 0.5f));
            // For height 800, boundary 102 and a marker at y = 251: (400 - 251) / 298 * 12 = 6 dB.
            node.gain = (canvasHeightCustom / 2 - curFocusBall.BitmapPointY) / ((float)canvasHeightCustom / 2 - boundary) * 12;

            showValueText(node);
        }

        /// <summary>
        /// Shows the three labels. For example, frequency 632, gain 6 and Q 4.5 read "632 HZ",
        /// "+6.0dB" and "Q:4.50", and a Q below 0.25 is shown as 0.25.
        /// </summary>
        private void showValueText(Node node)
        {
            ShowParameters(true);
            string sF = node.freq.ToString() + " HZ";
            string sG = (node.gain > 0 ? "+" : "");
            sG = sG + string.Format("{0:0.0}", node.gain) + "dB";
            string sQ = "Q:" + string.Format("{0:0.00}", node.q < 0.25 ? 0.25 : node.q);
            freq.Text = sF;
            gain.Text = sG;
            q.Text = sQ;
        }

        /// <summary>
        /// Scales by canvas pixels per view unit, and the same factor is applied to Y. A 1080 px
        /// canvas in a 360-unit-wide view turns 100 into 300.
        /// </summary>
        private float ConvertToPixel(float fl)
        {
            return (float)(canvasViewCustom.CanvasSize.Width * fl / canvasViewCustom.Width);
        }
    }
}
