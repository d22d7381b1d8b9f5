// Stand-in for the phone itself: the touch part of the device API (gestures, manipulations, typing).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;

namespace StandIn
{
    /// <summary>
    /// The device's touch screen and keyboard: each call runs on the caller's thread and ends when the app is idle.
    /// A touch reaches nothing when the element or a parent is collapsed or not hit-test visible.
    /// </summary>
    public static partial class Device
    {
        /// <summary>
        /// Taps twice: the first as Tap does (gesture tap, click or select), the second raises GestureBegin and DoubleTap.
        /// </summary>
        public static void DoubleTap(UIElement element)
        {
            Device.Tap(element);
            if (!Device.CanTouch(element))
            {
                return;
            }
            Device.Run(delegate
            {
                Device.Gestures(element, Gesture.Begin, new GestureEventArgs(), Gesture.DoubleTap, new GestureEventArgs());
            });
        }

        /// <summary>
        /// Drags the element by (dx, dy) from its centre: the manipulation events and the toolkit's GestureBegin,
        /// DragDelta and DragCompleted, finger down, move and up each run in turn.
        /// </summary>
        public static void Drag(UIElement element, double dx, double dy)
        {
            if (!Device.CanTouch(element))
            {
                return;
            }
            FrameworkElement frameworkElement = element as FrameworkElement;
            Point origin = frameworkElement == null ? new Point(0, 0) : new Point(frameworkElement.ActualWidth / 2, frameworkElement.ActualHeight / 2);
            Point translation = new Point(dx, dy);
            Device.Run(delegate
            {
                Device.Manipulations(element, Device.Started(origin));
                Device.Gestures(element, Gesture.Begin, new GestureEventArgs());
            });
            Device.Run(delegate
            {
                Device.Manipulations(element, Device.Delta(origin, translation));
                Device.Gestures(element, Gesture.DragDelta, new DragDeltaGestureEventArgs() { HorizontalChange = dx, VerticalChange = dy });
            });
            Device.Run(delegate
            {
                Device.Manipulations(element, Device.Completed(origin, translation, new Point(0, 0), false));
                Device.Gestures(element, Gesture.DragCompleted, new DragCompletedGestureEventArgs());
            });
        }

        /// <summary>
        /// Touches the element at origin (its own coordinates) and moves by translation in one step, then lets go with
        /// the final velocity (px/s), a flick when isInertial: the manipulation events only.
        /// </summary>
        public static void Manipulate(UIElement element, Point origin, Point translation, Point finalVelocity, bool isInertial)
        {
            if (!Device.CanTouch(element))
            {
                return;
            }
            Device.Run(delegate { Device.Manipulations(element, Device.Started(origin)); });
            Device.Run(delegate { Device.Manipulations(element, Device.Delta(origin, translation)); });
            Device.Run(delegate { Device.Manipulations(element, Device.Completed(origin, translation, finalVelocity, isInertial)); });
        }

        /// <summary>
        /// Pinches the element: the fingers end at ratio times their starting distance, turned by angle degrees.
        /// </summary>
        public static void Pinch(UIElement element, double ratio, double angle)
        {
            if (!Device.CanTouch(element))
            {
                return;
            }
            Device.Run(delegate
            {
                Device.Gestures(element, Gesture.Begin, new GestureEventArgs());
            });
            Device.Run(delegate
            {
                Device.Gestures(element, Gesture.PinchStarted, new PinchStartedGestureEventArgs(), Gesture.PinchDelta, new PinchGestureEventArgs() { DistanceRatio = ratio, TotalAngleDelta = angle });
            });
            Device.Run(delegate
            {
                Device.Gestures(element, Gesture.PinchCompleted, new PinchGestureEventArgs() { DistanceRatio = ratio, TotalAngleDelta = angle });
            });
        }

        /// <summary>
        /// Types into the box: it gets the focus, its text becomes the text (TextChanged), and it loses the focus.
        /// </summary>
        public static void Type(TextBox box, string text)
        {
            Device.Run(delegate { box.TypeText(text); });
        }

        static partial void TapGesture(UIElement element)
        {
            if (!Device.CanTouch(element))
            {
                return;
            }
            Device.Gestures(element, Gesture.Begin, new GestureEventArgs(), Gesture.Tap, new GestureEventArgs());
        }

        /// <summary>
        /// Raises each (gesture, arguments) pair in turn from the element up.
        /// </summary>
        private static void Gestures(UIElement element, params object[] gestures)
        {
            for (int i = 0; i < gestures.Length; i += 2)
            {
                GestureService.Raise(element, (Gesture)gestures[i], (GestureEventArgs)gestures[i + 1]);
            }
        }

        /// <summary>
        /// Raises the manipulation event on the element and on each parent, with one arguments object.
        /// </summary>
        private static void Manipulations(UIElement element, RoutedEventArgs e)
        {
            for (UIElement target = element; target != null; target = target.VisualParent)
            {
                target.RaiseManipulation(e);
            }
        }

        private static bool CanTouch(UIElement element)
        {
            for (UIElement target = element; target != null; target = target.VisualParent)
            {
                if (!target.IsHitTestVisible || target.Visibility == Visibility.Collapsed)
                {
                    Console.WriteLine(string.Format("Device: {0} cannot be touched (collapsed or not hit-test visible).", element.GetType().Name));
                    return false;
                }
            }
            return true;
        }

        private static ManipulationStartedEventArgs Started(Point origin)
        {
            return new ManipulationStartedEventArgs() { ManipulationOrigin = origin };
        }

        private static ManipulationDeltaEventArgs Delta(Point origin, Point translation)
        {
            ManipulationDeltaEventArgs e = new ManipulationDeltaEventArgs();
            e.ManipulationOrigin = new Point(origin.X + translation.X, origin.Y + translation.Y);
            e.DeltaManipulation = new ManipulationDelta(translation);
            e.CumulativeManipulation = new ManipulationDelta(translation);
            return e;
        }

        private static ManipulationCompletedEventArgs Completed(Point origin, Point translation, Point finalVelocity, bool isInertial)
        {
            ManipulationCompletedEventArgs e = new ManipulationCompletedEventArgs();
            e.ManipulationOrigin = new Point(origin.X + translation.X, origin.Y + translation.Y);
            e.TotalManipulation = new ManipulationDelta(translation);
            e.FinalVelocities = new ManipulationVelocities(finalVelocity);
            e.IsInertial = isInertial;
            return e;
        }
    }
}
