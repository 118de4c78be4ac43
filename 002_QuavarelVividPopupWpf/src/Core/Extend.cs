/*
 * Extension helpers for popup windows: a Win32 style tweak that keeps a window off the taskbar,
 * thickness parsing, a timestamped logger, URL launching, and builders for endlessly repeating
 * rotate and blink storyboards. Failures in parsing and URL launching go to Log instead of being
 * thrown, and Log both buffers the text in LoggerBuilder and writes it to debug output.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Quavarel.VividPopup.Wpf.Core
{
    public static class Extend
    {
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);
        public static void RemoveTaskWindow(this Window wnd)
        {
            // The handle is zero until the window's source exists, so this only works once the
            // window has been shown or has raised SourceInitialized.
            var hwnd = new WindowInteropHelper(wnd).Handle;
            // Index -20 reads the extended style; OR-ing in 0x80, the tool-window flag, keeps the
            // other bits and hides the window from the taskbar and Alt+Tab.
            var exStyle = GetWindowLong(hwnd, (-20));
            SetWindowLong(hwnd, (-20), exStyle | 0x00000080);
        }
        public static Thickness GetThicknessFromString(this string str)
        {
            if (str == null)
                return default(Thickness);
            try
            {
                // Accepts the same forms as XAML, e.g. "5" for all sides or "1,2,3,4" for left,
                // top, right, bottom; text that won't parse is logged and yields a zero thickness.
                var val = new ThicknessConverter().ConvertFrom(str);
                if (val == null)
                    return default(Thickness);
                return (Thickness)val;
            }
            catch (Exception e)
            {
                Log(e.Message);
                return default(Thickness);
            }
        }
        public static StringBuilder LoggerBuilder { get; set; } = new StringBuilder();
        public static void Log(params object[] messages)
        {
            // Each message gets a trailing space, so ("a", 1) becomes "a 1 ".
            var text = messages.Aggregate(string.Empty, (current, message) => current + $"{message} ");
            var log = $"▶{DateTime.Now:yyMMdd-HHmmss-ff}▶ {text}";
            LoggerBuilder.AppendLine(log);
            Debug.WriteLine(log);
        }
        public static void GoUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception e)
            {
                Log(e);
            }
        }
        public static Storyboard RotateStoryboard(this FrameworkElement element, double durationSeconds, bool clockWise)
        {
            var sb = new Storyboard { RepeatBehavior = RepeatBehavior.Forever };
            var animation = new DoubleAnimationUsingKeyFrames
            {
                KeyFrames =
                {
                    new EasingDoubleKeyFrame {KeyTime = TimeSpan.FromSeconds(0), Value = 0},
                    new EasingDoubleKeyFrame {KeyTime = TimeSpan.FromSeconds(durationSeconds), Value = clockWise ? 360 : -360}
                }
            };
            // Overwrites any existing RenderTransform so the path below finds a RotateTransform,
            // turning about the element's centre.
            element.RenderTransform=new RotateTransform();
            element.RenderTransformOrigin=new Point(0.5,0.5);
            // "(0).(1)" points through RenderTransform to the RotateTransform's Angle.
            Storyboard.SetTargetProperty(animation, new PropertyPath("(0).(1)", UIElement.RenderTransformProperty,RotateTransform.AngleProperty));
            Storyboard.SetTarget(animation, element);
            sb.Children.Add(animation);
            return sb;
        }
        public static Storyboard SparkStoryboard(this FrameworkElement element, TimeSpan invisibleTime, TimeSpan sparkTime)
        {
            var sb = new Storyboard { RepeatBehavior = RepeatBehavior.Forever };
            var ts = TimeSpan.FromSeconds(0);
            // AddTime advances ts in place, so key times add up: with sparkTime 0.5s and
            // invisibleTime 2s, keys fall at 0, 0.5 (opacity 1), 1.0 (0) and 3.0 (0), a 3s cycle.
            var animation = new DoubleAnimationUsingKeyFrames
            {
                KeyFrames =
                {
                    new EasingDoubleKeyFrame {KeyTime = ts, Value = 0},
                    new EasingDoubleKeyFrame {KeyTime = AddTime(ref ts,sparkTime), Value =1,EasingFunction = new ExponentialEase{EasingMode=EasingMode.EaseOut}},
                    new EasingDoubleKeyFrame {KeyTime =AddTime(ref ts,sparkTime), Value = 0,EasingFunction = new ExponentialEase{EasingMode=EasingMode.EaseIn}},
                    new EasingDoubleKeyFrame {KeyTime = AddTime(ref ts,invisibleTime), Value =0},
                }
            };
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            Storyboard.SetTarget(animation, element);
            sb.Children.Add(animation);
            return sb;
        }
        /// <summary>
        /// Adds to the caller's variable by reference and returns the new total, letting successive
        /// keyframes chain their times.
        /// </summary>
        static TimeSpan AddTime(ref TimeSpan org, TimeSpan add)
        {
            org += add;
            return org;
        }
    }
}
