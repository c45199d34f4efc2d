/*
 * Plays entrance and exit animations on a WPF window. Opening shows the window fully transparent,
 * then queues work on the dispatcher that picks one of four corners just outside the primary work
 * area. From there it animates the window back to its current Left/Top with an eased offset, a
 * spin and a fade-in. Closing fades the window out while shrinking it about its center over 0.3 s,
 * then runs an optional callback. Both paths replace window.RenderTransform with their own
 * transform, so any transform already set there is lost.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace SwatLauncher.Helpers
{
    public static class WindowAnimationHelper
    {
        private enum Corner { TopLeft, TopRight, BottomLeft, BottomRight }
        public static void AnimateWindowOpen(Window window)
        {
            // Opacity is zeroed before the window becomes visible, so it never appears at full
            // opacity before the fade-in starts.
            window.Opacity = 0;
            window.Visibility = Visibility.Visible;

            Action animateAction = () =>
            {
                // Next(0, 4) yields 0 to 3, one value per enum member in declaration order.
                Corner corner = (Corner)new Random().Next(0, 4);
                Rect screenBounds = GetPrimaryScreenWorkingArea();
                Point startPoint = GetStartPoint(corner, screenBounds);
                // The end point is where the window already is; the animation only moves a render
                // transform and never changes Left or Top.
                Point endPoint = new Point(window.Left, window.Top);

                AnimateWindowArc(window, startPoint, endPoint);
            };

            // Queued at Render priority, so Left and Top are read when the action runs, not when
            // AnimateWindowOpen is called.
            window.Dispatcher.BeginInvoke(DispatcherPriority.Render, animateAction);
        }

        public static void AnimateWindowClose(Window window, Action onCompleted = null)
        {
            var duration = TimeSpan.FromSeconds(0.3);
            var fadeAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = duration,
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };

            // Add transform for scale effect
            var transform = new ScaleTransform(1, 1);
            // The new ScaleTransform takes the place of any earlier RenderTransform, including the
            // group set by AnimateWindowArc.
            window.RenderTransform = transform;
            window.RenderTransformOrigin = new Point(0.5, 0.5);

            var scaleAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0.8,
                Duration = duration,
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
            };

            // Handle completion
            fadeAnimation.Completed += (s, e) =>
            {
                // Only the fade signals completion; the scale animations share its 0.3 s duration.
                onCompleted?.Invoke();
            };

            // Start animations
            window.BeginAnimation(Window.OpacityProperty, fadeAnimation);
            // One animation instance drives both axes, so the window shrinks uniformly from 1 to
            // 0.8.
            transform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnimation);
            transform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnimation);
        }

        private static void AnimateWindowArc(Window window, Point startPoint, Point endPoint)
        {
            var translateTransform = new TranslateTransform();
            var rotateTransform = new RotateTransform();
            // Children apply in order: rotation about the window center first, then the
            // translation offset.
            var transformGroup = new TransformGroup();
            transformGroup.Children.Add(rotateTransform);
            transformGroup.Children.Add(translateTransform);
            window.RenderTransform = transformGroup;
            window.RenderTransformOrigin = new Point(0.5, 0.5);

            var duration = TimeSpan.FromSeconds(1.2);

            // Animate position
            var startAnimationX = new DoubleAnimation
            {
                From = startPoint.X - window.Left,
                To = 0,
                Duration = duration,
                EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 }
            };

            var startAnimationY = new DoubleAnimation
            {
                From = startPoint.Y - window.Top,
                To = 0,
                Duration = duration,
                EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 }
            };

            // Add rotation
            var rotateAnimation = new DoubleAnimation
            {
                From = GetStartRotation(startPoint, endPoint),
                To = 0,
                Duration = duration,
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };

            // Fade in
            var fadeAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = duration,
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };

            // Start animations
            translateTransform.BeginAnimation(TranslateTransform.XProperty, startAnimationX);
            translateTransform.BeginAnimation(TranslateTransform.YProperty, startAnimationY);
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation);
            window.BeginAnimation(Window.OpacityProperty, fadeAnimation);
        }

        private static Rect GetPrimaryScreenWorkingArea()
        {
            // WorkArea is the primary screen's usable area excluding the taskbar, in
            // device-independent units like Left and Top.
            return SystemParameters.WorkArea;
        }

        private static Point GetStartPoint(Corner corner, Rect screenBounds)
        {
            // The start point lies 200 units beyond the chosen corner on both axes, so the window
            // begins off screen.
            double padding = 200;

            switch (corner)
            {
                case Corner.TopLeft:
                    return new Point(screenBounds.Left - padding, screenBounds.Top - padding);
                case Corner.TopRight:
                    return new Point(screenBounds.Right + padding, screenBounds.Top - padding);
                case Corner.BottomLeft:
                    return new Point(screenBounds.Left - padding, screenBounds.Bottom + padding);
                case Corner.BottomRight:
                    return new Point(screenBounds.Right + padding, screenBounds.Bottom + padding);
                default:
                    // Reached only when a value outside the four named corners is cast to Corner.
                    throw new ArgumentOutOfRangeException(nameof(corner));
            }
        }

        private static double GetStartRotation(Point startPoint, Point endPoint)
        {
            // Atan2 gives the direction from start to end in degrees within (-180, 180], with Y
            // growing downward. Example: start (-200, -200), end (800, 300) gives atan2(500, 1000)
            // ≈ 26.57°.
            var angle = Math.Atan2(endPoint.Y - startPoint.Y, endPoint.X - startPoint.X) * 180 / Math.PI;
            // Positive angles drop by 360, e.g. 26.57 becomes -333.43, so every start rotation
            // lies in (-360, 0] and the spin toward 0 always turns the same way.
            return angle > 0 ? angle - 360 : angle; // Normalize angle
        }
    }
}
