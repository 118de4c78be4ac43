/*
 * Builds Storyboards that animate an element's Height, Width, Opacity or rotation angle with
 * easing key frames; the caller must begin them. The size animations run once and then release the
 * property, while Rotate and Spark loop until stopped.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Quavarel.VividPopup.Wpf.Core
{
	public class Animes
	{
		public static Storyboard EasyHeightAnime(FrameworkElement element, double toValue)
		{
			var sb = new Storyboard();

			// Height always starts from 0, not from the current height, and eases to toValue over
			// 0.2 seconds with a cubic ease-out curve.
			var animation = new DoubleAnimationUsingKeyFrames()
			{
				KeyFrames =
				{
					new EasingDoubleKeyFrame(){KeyTime = TimeSpan.FromSeconds(0), Value = 0},
					new EasingDoubleKeyFrame(){KeyTime = TimeSpan.FromSeconds(0.2),Value = toValue,EasingFunction = new CubicEase()}
				}
			};
			Storyboard.SetTargetProperty(animation, new PropertyPath(FrameworkElement.HeightProperty));

			// With Stop, Height returns to its own value once the 0.2 seconds end, so a caller
			// that wants to keep toValue must set it directly.
			sb.FillBehavior = FillBehavior.Stop;
			Storyboard.SetTarget(animation, element);
			sb.Children.Add(animation);

			return sb;
		}

		public static Storyboard Rotate(FrameworkElement element, TimeSpan duration, bool clockWise)
		{
			var storyboard = new Storyboard { RepeatBehavior = RepeatBehavior.Forever };

			var animation = new DoubleAnimationUsingKeyFrames()
			{
				KeyFrames =
				{
					new EasingDoubleKeyFrame(){KeyTime = TimeSpan.FromSeconds(0), Value = 0},
					new EasingDoubleKeyFrame(){KeyTime = duration, Value = clockWise ? 360 : -360}
				}
			};
			// Replaces any existing render transform with a new RotateTransform so the property
			// path below resolves; the centre origin keeps the element spinning in place.
			element.RenderTransform = new RotateTransform();
			element.RenderTransformOrigin = new Point(0.5, 0.5);

			// (0) and (1) refer to the two properties passed in order: the element's
			// RenderTransform, then that transform's Angle.
			Storyboard.SetTargetProperty(animation, new PropertyPath("(0).(1)", UIElement.RenderTransformProperty, RotateTransform.AngleProperty));
			Storyboard.SetTarget(animation, element);

			storyboard.Children.Add(animation);
			return storyboard;
		}

		public static Storyboard Spark(FrameworkElement element, TimeSpan invisibleTime, TimeSpan sparkTime)
		{
			var sb = new Storyboard { RepeatBehavior = RepeatBehavior.Forever };

			// Each AddTime call advances startTime, so key times add up: with sparkTime 0.5 s and
			// invisibleTime 2 s the frames sit at 0, 0.5, 1 and 3 s, fading in, fading out, then
			// staying hidden until the 3 s cycle repeats.
			var startTime = TimeSpan.FromSeconds(0);
			var animation = new DoubleAnimationUsingKeyFrames()
			{
				KeyFrames =
				{
					new EasingDoubleKeyFrame(){ KeyTime = startTime, Value = 0},
					new EasingDoubleKeyFrame(){ KeyTime = AddTime(ref startTime,sparkTime), Value = 1, EasingFunction = new ExponentialEase(){EasingMode = EasingMode.EaseOut } },
					new EasingDoubleKeyFrame(){ KeyTime = AddTime(ref startTime,sparkTime), Value = 0, EasingFunction = new ExponentialEase(){EasingMode = EasingMode.EaseIn } },
					new EasingDoubleKeyFrame(){ KeyTime = AddTime(ref startTime,invisibleTime), Value = 0}
				}
			};

			Storyboard.SetTargetProperty(animation, new PropertyPath(FrameworkElement.OpacityProperty));
			Storyboard.SetTarget(animation, element);
			sb.Children.Add(animation);
			return sb;
		}

		private static TimeSpan AddTime(ref TimeSpan org, TimeSpan add) => org += add;

		public static Storyboard EasySizeAnime(FrameworkElement element, double toWidth, double toHeight)
		{
			var storyboard = new Storyboard()
			{
				FillBehavior = FillBehavior.Stop
			};

			// Both animations start from the element's current Width and Height values and reach
			// their targets together after 0.3 seconds, then release them because of Stop.
			var widthAnimation = new DoubleAnimationUsingKeyFrames()
			{
				KeyFrames =
				{
					new EasingDoubleKeyFrame(){KeyTime = TimeSpan.FromSeconds(0), Value = element.Width},
					new EasingDoubleKeyFrame(){KeyTime = TimeSpan.FromSeconds(0.3),Value = toWidth,EasingFunction = new CubicEase()}
				}
			};
			Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(FrameworkElement.WidthProperty));
			Storyboard.SetTarget(widthAnimation, element);
			storyboard.Children.Add(widthAnimation);

			var heightAnimation = new DoubleAnimationUsingKeyFrames()
			{
				KeyFrames =
				{
					new EasingDoubleKeyFrame(){KeyTime = TimeSpan.FromSeconds(0), Value = element.Height},
					new EasingDoubleKeyFrame(){KeyTime = TimeSpan.FromSeconds(0.3),Value = toHeight,EasingFunction = new CubicEase()}
				}
			};
			Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(FrameworkElement.HeightProperty));
			Storyboard.SetTarget(heightAnimation, element);
			storyboard.Children.Add(heightAnimation);

			return storyboard;
		}
	}
}
