/*
 * Plays timed lock animations on a SkiaSharp canvas when the page's view model raises animation
 * requests. OnAnimationRequested handles "Charging", "Open" and "Stop" messages, hides the button
 * rows and starts a timer from RunChargingAnimation or RunOpenAnimation. Each timer tick turns
 * stopwatch time into a progress value t and redraws the canvas until cycleTime has passed.
 * canvas_PaintSurface reads t and the two Running flags to draw either a bottom-up fill or a
 * clockwise pie sweep over a tinted lock image. StopAnimation shortens cycleTime and sets a
 * one-shot flag so that the next paint clears the canvas and shows the buttons again.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using bLockManager.Data;
using bLockManager.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    public partial class LockAccessPage : ContentPage
    {
        /// <summary>
        /// Set only in the constructor, to canvas on phones and canvas2 otherwise; every redraw
        /// request goes to this view.
        /// </summary>
        SKCanvasView canvasView;
        bool pageIsActive;
        /// <summary>
        /// Animation progress from 0 to 1 within a cycle, written by the timer ticks and read by
        /// the paint handler.
        /// </summary>
        float t;
        SKBitmap bitmap;
        SKBitmap bitmapOpen;
        bool RunningChargingAnimation = false;
        bool RunningOpenAnimation = false;

        /// <summary>
        /// One-shot flag: the next paint clears the canvas, shows the buttons and resets it.
        /// </summary>
        bool stop = false;
        /// <summary>
        /// Cycle length in milliseconds; the timers stop once elapsed time reaches it.
        /// </summary>
        Double cycleTime = 7000;
        readonly Stopwatch stopwatch = new Stopwatch();

        public LockAccessPage()
        {
            InitializeComponent();

            // The event subscription and the canvas choice happen only when the binding context is
            // a LockAccessPageViewModel.
            var vm = BindingContext as LockAccessPageViewModel;
            if (vm == null) return;
            vm.AnimationRequested += OnAnimationRequested;

            if (Device.Idiom == TargetIdiom.Phone)
            {
                canvasView = canvas;
            }
            else
            {
                canvasView = canvas2;
            }
        }

        void OnAnimationRequested(object sender, AnimationEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (e.message.Equals("Charging"))
                {
                    cycleTime = 5000;
                    // The duration is scaled by 1000, so a duration of 3 gives a cycleTime of 3000
                    // ms; without one, Charging uses 5000.
                    if (e.duration.HasValue)
                        cycleTime = (e.duration * 1000) ?? default(int);

                    ButtonLayout.IsVisible = false;
                    ButtonLayout2.IsVisible = false;
                    RunChargingAnimation();
                }
                if (e.message.Equals("Open"))
                {
                    // Without a duration, Open keeps whatever cycleTime was last set.
                    if (e.duration.HasValue)
                        cycleTime = (e.duration * 1000) ?? default(int);

                    ButtonLayout.IsVisible = false;
                    ButtonLayout2.IsVisible = false;
                    RunOpenAnimation();
                }
                if (e.message.Equals("Stop"))
                {
                    StopAnimation();
                }
            });
        }

        public void StopAnimation()
        {
            // A 1 ms cycle makes the elapsed-time check in any running timer end the animation on
            // its next tick.
            cycleTime = 1;
            stop = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                canvasView.InvalidateSurface();
            });
        }

        void canvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;

            // This paint clears the canvas and brings the buttons back, so the page is left blank
            // until another animation starts.
            if (stop)
            {
                ButtonLayout.IsVisible = true;
                ButtonLayout2.IsVisible = true;
                canvas.Clear();
                stop = false;
                return;
            }

            canvas.Clear();

            // Load two bitmaps from different resources

            string resourceImage = "bLockManager.Data.open.png";
            string resourceImage2 = "bLockManager.Data.lockClosed.png";
            Assembly assembly = GetType().GetTypeInfo().Assembly;

            using (var stream = assembly.GetManifestResourceStream(resourceImage2))
            {
                // Both bitmaps are decoded again on every paint, and the previous instances are
                // disposed first.
                bitmap?.Dispose();
                bitmap = SKBitmap.Decode(stream);
            }

            using (var stream = assembly.GetManifestResourceStream(resourceImage))
            {
                bitmapOpen?.Dispose();
                bitmapOpen = SKBitmap.Decode(stream);
            }

            if (bitmap != null)
            {
                if (RunningOpenAnimation)
                {
                    var center = new SKPoint(info.Rect.Width / 2, info.Rect.Height / 2);

                    var w = info.Width / 2.0;
                    var h = info.Height / 2.0;

                    // Half the diagonal less one, so the arc's circle covers the whole canvas: on
                    // 400x300, w=200, h=150 and radius=249.
                    float radius = (float)Math.Sqrt(w * w + h * h) - 1;

                    var bounds = new SKRect(center.X - radius, center.Y - radius, center.X + radius, center.Y + radius);

                    using var paint3 = new SKPaint();
                    paint3.ColorFilter = SKColorFilter.CreateBlendMode(SKColors.DarkGreen, SKBlendMode.SrcIn);
                    // Draws the whole open image in dark green; the wedge drawn next covers the
                    // part already swept.
                    canvas.DrawBitmap(bitmapOpen, info.Rect, paint3);

                    // Define "clipping" path for second bitmap.
                    float startAngle = -90;
                    // The wedge starts at -90 degrees (the top) and turns clockwise: t=0.25 sweeps
                    // 90 degrees, a quarter of the circle.
                    float sweepAngle = 360 * t;
                    using SKPath path = new SKPath();
                    path.MoveTo(center);
                    path.ArcTo(bounds, startAngle, sweepAngle, false);
                    path.Close();

                    // Clip to the path.
                    canvas.ClipPath(path, SKClipOperation.Intersect, antialias: false);

                    // Draw into the canvas.
                    using var paint4 = new SKPaint();
                    paint4.ColorFilter = SKColorFilter.CreateBlendMode(SKColors.LightGray, SKBlendMode.SrcIn);
                    canvas.DrawBitmap(bitmapOpen, info.Rect, paint4);
                }

                if (RunningChargingAnimation)
                {
                    // Draw into the canvas.
                    using var paint5 = new SKPaint();
                    paint5.ColorFilter = SKColorFilter.CreateBlendMode(SKColors.LightGray, SKBlendMode.SrcIn);
                    canvas.DrawBitmap(bitmap, info.Rect, paint5);

                    // Define "clipping" rectangle for second bitmap.
                    SKRect rect = new SKRect(info.Rect.Left, (1 - t) * info.Rect.Height, info.Rect.Right, info.Rect.Bottom);

                    // Clip to the rectangle.
                    canvas.ClipRect(rect, SKClipOperation.Intersect, antialias: false);

                    // Draw into the canvas.
                    using var paint2 = new SKPaint();
                    paint2.ColorFilter = SKColorFilter.CreateBlendMode(SKColor.Parse("333333"), SKBlendMode.SrcIn);
                    canvas.DrawBitmap(bitmap, info.Rect, paint2);
                }
            }
        }

        /// <summary>
        /// Animation for Open, refreshes CanvasView until cycleTime is met
        /// </summary>
        public void RunOpenAnimation()
        {
            RunningOpenAnimation = true;
            RunningChargingAnimation = false;
            pageIsActive = true;
            t = 0;
            // The stopwatch, t and pageIsActive are shared with RunChargingAnimation.
            stopwatch.Restart();

            Device.StartTimer(TimeSpan.FromMilliseconds(1f / 60), () =>
            {
                // Stop 
                if (stopwatch.Elapsed.TotalMilliseconds == cycleTime || stopwatch.Elapsed.TotalMilliseconds > cycleTime)
                {
                    pageIsActive = false;
                }

                // Calculate "t" as the stopwatch progresses from 0 to 1 with each "cycle time".
                t = (float)((stopwatch.Elapsed.TotalMilliseconds % cycleTime) / cycleTime);

                if (pageIsActive)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        canvasView.InvalidateSurface();
                    });
                }
                // When the cycle is over, stop
                if (!pageIsActive)
                {
                    stopwatch.Stop();
                }

                // Returning false ends the StartTimer repetition.
                return pageIsActive;
            });
        }

        /// <summary>
        /// Animation for Charging, refreshes CanvasView until cycleTime is met
        /// </summary>
        public void RunChargingAnimation()
        {
            RunningOpenAnimation = false;
            RunningChargingAnimation = true;
            pageIsActive = true;
            t = 0;
            stopwatch.Restart();

            Device.StartTimer(TimeSpan.FromMilliseconds(1f / 60), () =>
            {
                // Stop 
                if (stopwatch.Elapsed.TotalMilliseconds == cycleTime || stopwatch.Elapsed.TotalMilliseconds > cycleTime)
                {
                    pageIsActive = false;
                }

                // Calculate "t" as the stopwatch progresses from 0 to 1 with each "cycle time".
                t = (float)((stopwatch.Elapsed.TotalMilliseconds % cycleTime) / cycleTime);

                if (pageIsActive)
                {
                    // The buttons stay hidden on every active tick, and they are shown again on
                    // the tick that ends the cycle.
                    ButtonLayout.IsVisible = false;
                    ButtonLayout2.IsVisible = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        canvasView.InvalidateSurface();
                    });

                }
                // When the cycle is over, stop
                if (!pageIsActive)
                {
                    stopwatch.Stop();
                    ButtonLayout.IsVisible = true;
                    ButtonLayout2.IsVisible = true;
                }

                return pageIsActive;
            });
        }
    }
}
