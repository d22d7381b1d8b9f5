// Stand-in for the Silverlight for Windows Phone Toolkit: Microsoft.Phone.Controls.GestureService, GestureListener
// and the gesture arguments. The device raises the gestures; they bubble up the visual tree as in the toolkit.
using System;
using System.Windows;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// The gestures a listener raises.
    /// </summary>
    internal enum Gesture
    {
        Begin,
        Tap,
        DoubleTap,
        DragDelta,
        DragCompleted,
        PinchStarted,
        PinchDelta,
        PinchCompleted,
    }

    /// <summary>
    /// Gives each element its one GestureListener, and delivers gestures to the listeners of an element and its parents.
    /// </summary>
    public static class GestureService
    {
        private static readonly DependencyProperty GestureListenerProperty = DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), null);

        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            GestureListener listener = (GestureListener)obj.GetValue(GestureListenerProperty);
            if (listener == null)
            {
                listener = new GestureListener();
                obj.SetValue(GestureListenerProperty, listener);
            }
            return listener;
        }

        /// <summary>
        /// Raises the gesture on the touched element's listener, then on its parents' listeners with the same
        /// arguments, until a handler marks them handled (as the toolkit does). The sender is the listener's element.
        /// </summary>
        internal static void Raise(UIElement element, Gesture gesture, GestureEventArgs e)
        {
            for (UIElement target = element; target != null && !e.Handled; target = target.VisualParent)
            {
                GestureListener listener = (GestureListener)target.GetValue(GestureListenerProperty);
                if (listener != null)
                {
                    listener.Raise(target, gesture, e);
                }
            }
        }
    }

    /// <summary>
    /// The toolkit's gesture events of one element.
    /// </summary>
    public class GestureListener
    {
        public event EventHandler<GestureEventArgs> GestureBegin;

        public event EventHandler<GestureEventArgs> Tap;

        public event EventHandler<GestureEventArgs> DoubleTap;

        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;

        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;

        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;

        public event EventHandler<PinchGestureEventArgs> PinchDelta;

        public event EventHandler<PinchGestureEventArgs> PinchCompleted;

        internal void Raise(object sender, Gesture gesture, GestureEventArgs e)
        {
            switch (gesture)
            {
                case Gesture.Begin:
                    GestureListener.Invoke(this.GestureBegin, sender, e);
                    break;
                case Gesture.Tap:
                    GestureListener.Invoke(this.Tap, sender, e);
                    break;
                case Gesture.DoubleTap:
                    GestureListener.Invoke(this.DoubleTap, sender, e);
                    break;
                case Gesture.DragDelta:
                    GestureListener.Invoke(this.DragDelta, sender, (DragDeltaGestureEventArgs)e);
                    break;
                case Gesture.DragCompleted:
                    GestureListener.Invoke(this.DragCompleted, sender, (DragCompletedGestureEventArgs)e);
                    break;
                case Gesture.PinchStarted:
                    GestureListener.Invoke(this.PinchStarted, sender, (PinchStartedGestureEventArgs)e);
                    break;
                case Gesture.PinchDelta:
                    GestureListener.Invoke(this.PinchDelta, sender, (PinchGestureEventArgs)e);
                    break;
                default:
                    GestureListener.Invoke(this.PinchCompleted, sender, (PinchGestureEventArgs)e);
                    break;
            }
        }

        private static void Invoke<T>(EventHandler<T> handler, object sender, T e)
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }

    /// <summary>
    /// Arguments of a gesture; one object travels up the tree, so Handled is seen by the parents.
    /// </summary>
    public class GestureEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Arguments of DragDelta: the move since the last delta.
    /// </summary>
    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        public double HorizontalChange { get; internal set; }

        public double VerticalChange { get; internal set; }
    }

    /// <summary>
    /// Arguments of DragCompleted.
    /// </summary>
    public class DragCompletedGestureEventArgs : GestureEventArgs
    {
    }

    /// <summary>
    /// Arguments of PinchStarted.
    /// </summary>
    public class PinchStartedGestureEventArgs : GestureEventArgs
    {
    }

    /// <summary>
    /// Arguments of PinchDelta and PinchCompleted: the fingers' distance over their starting distance and the angle turned.
    /// </summary>
    public class PinchGestureEventArgs : GestureEventArgs
    {
        public double DistanceRatio { get; internal set; }

        public double TotalAngleDelta { get; internal set; }
    }
}
