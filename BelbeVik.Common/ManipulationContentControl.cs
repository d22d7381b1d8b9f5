/*
 * A content control that a user selects with a tap and deselects with a double tap, using the
 * gesture listener attached to it, and whose position, stacking and transform are driven by
 * dependency properties. Each property callback pushes its new value into a Canvas attached
 * property (X, Y, ZIndex) or into the CompositeTransform created in the constructor (Rotation,
 * ScaleX, ScaleY). Selection changes go through IsSelected_Changed, which moves the template to
 * the IsSelected or NotSelected visual state and then raises IsSelectedChanged. An optional
 * DeleteButton template part raises Delete. The transform callbacks need RenderTransform to still
 * be a CompositeTransform; if it is replaced by another type, the cast yields null and the
 * assignment throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;

namespace BelbeVik.Common
{
    /// <summary>
    /// Content box selected by tap, deselected by double tap, positioned on a Canvas by X, Y,
    /// ZIndex, and rotated and scaled through its CompositeTransform.
    /// </summary>
    public class ManipulationContentControl : ContentControl
    {
        /// <summary>
        /// Defaults to false, so a new control shows NotSelected once its template is applied. The
        /// callback runs only when the value actually changes, so tapping an already selected
        /// control raises no second IsSelectedChanged.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
          DependencyProperty.Register("IsSelected", typeof(bool), typeof(ManipulationContentControl), new PropertyMetadata(false, IsSelected_Changed));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Visual state is updated before listeners are told, so handlers see the new look.
        /// </summary>
        private static void IsSelected_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var manipulationContentControl = obj as ManipulationContentControl;
            manipulationContentControl.UpdateVisualState();
            manipulationContentControl.RaiseIsSelectedChanged();
        }

        /// <summary>
        /// A callback runs only on change, so the default 0 is never written to Canvas.ZIndex; that
        /// matches the Canvas default. A higher value draws this control above lower-valued
        /// siblings on the same Canvas.
        /// </summary>
        public static readonly DependencyProperty ZIndexProperty =
            DependencyProperty.Register("ZIndex", typeof(int), typeof(ManipulationContentControl), new PropertyMetadata(0, ZIndex_Changed));
        public int ZIndex
        {
            get { return (int)GetValue(ZIndexProperty); }
            set { SetValue(ZIndexProperty, value); }
        }
        private static void ZIndex_Changed
            (DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var manipulationContentControl = obj as ManipulationContentControl;
            Canvas.SetZIndex(manipulationContentControl, (int)args.NewValue);
        }


        /// <summary>
        /// Degrees, applied to the CompositeTransform, so it changes only rendering, not layout.
        /// With the centred origin, 90 turns the control a quarter turn about its middle.
        /// </summary>
        public static readonly DependencyProperty RotationProperty =
            DependencyProperty.Register("Rotation", typeof(double), typeof(ManipulationContentControl), new PropertyMetadata(0.0, Rotation_Changed));
        public double Rotation
        {
            get { return (double)GetValue(RotationProperty); }
            set { SetValue(RotationProperty, value); }
        }
        private static void Rotation_Changed
            (DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var manipulationContentControl = obj as ManipulationContentControl;
            (manipulationContentControl.RenderTransform as CompositeTransform).Rotation = (double)args.NewValue;
        }


        /// <summary>
        /// The default 1.0 matches the CompositeTransform default, so an untouched control is
        /// unscaled. For example, at 2.0 a control 100 pixels wide renders 200 wide and grows 50
        /// pixels on each side, because the origin is centred.
        /// </summary>
        public static readonly DependencyProperty ScaleXProperty =
            DependencyProperty.Register("ScaleX", typeof(double), typeof(ManipulationContentControl), new PropertyMetadata(1.0, ScaleX_Changed));
        public double ScaleX
        {
            get { return (double)GetValue(ScaleXProperty); }
            set { SetValue(ScaleXProperty, value); }
        }
        private static void ScaleX_Changed
            (DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var manipulationContentControl = obj as ManipulationContentControl;
            (manipulationContentControl.RenderTransform as CompositeTransform).ScaleX = (double)args.NewValue;
        }


        /// <summary>
        /// Independent of ScaleX, so setting only this one stretches the control vertically and
        /// changes its aspect ratio.
        /// </summary>
        public static readonly DependencyProperty ScaleYProperty =
            DependencyProperty.Register("ScaleY", typeof(double), typeof(ManipulationContentControl), new PropertyMetadata(1.0, ScaleY_Changed));
        public double ScaleY
        {
            get { return (double)GetValue(ScaleYProperty); }
            set { SetValue(ScaleYProperty, value); }
        }
        private static void ScaleY_Changed
            (DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var manipulationContentControl = obj as ManipulationContentControl;
            (manipulationContentControl.RenderTransform as CompositeTransform).ScaleY = (double)args.NewValue;
        }


        /// <summary>
        /// Maps to Canvas.Left, the left edge of the layout box before the render transform is
        /// applied.
        /// </summary>
        public static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X", typeof(double), typeof(ManipulationContentControl), new PropertyMetadata(0.0, X_Changed));
        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }
        private static void X_Changed
            (DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var manipulationContentControl = obj as ManipulationContentControl;
            // X and Y only take effect when the parent is a Canvas.
            Canvas.SetLeft(manipulationContentControl, (double)args.NewValue);
        }


        /// <summary>
        /// With X 40 and Y 10, the untransformed box's top-left corner sits at (40, 10) on the
        /// Canvas; rotation and scale then act around the box's centre without moving that layout
        /// position.
        /// </summary>
        public static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y", typeof(double), typeof(ManipulationContentControl), new PropertyMetadata(0.0, Y_Changed));
        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }
        private static void Y_Changed
            (DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var manipulationContentControl = obj as ManipulationContentControl;
            Canvas.SetTop(manipulationContentControl, (double)args.NewValue);
        }


        public ManipulationContentControl()
        {
            // Looks up this type's default style, which is expected to supply the template with
            // the DeleteButton part and the two visual states.
            this.DefaultStyleKey = typeof(ManipulationContentControl);

            // Tap and DoubleTap come from the toolkit gesture listener tied to this element, not
            // from the control's own input events.
            var listener = GestureService.GetGestureListener(this);
            listener.Tap += new EventHandler<GestureEventArgs>(listener_Tap);
            listener.DoubleTap += new EventHandler<GestureEventArgs>(listener_DoubleTap);
            // Centre origin makes rotation and scaling pivot around the middle of the control.
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            this.RenderTransform = new CompositeTransform();
        }

        /// <summary>
        /// Only a double tap clears the selection; a single tap never deselects.
        /// </summary>
        void listener_DoubleTap(object sender, GestureEventArgs e)
        {
            this.IsSelected = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template need not have a DeleteButton; without one, Delete is never raised.
            var deleteButton = GetTemplateChild("DeleteButton") as Button;
            if (deleteButton != null)
            {
                deleteButton.Click += new RoutedEventHandler(deleteButton_Click);
            }
            // Applies the current selection once the template exists, since state changes before
            // that have no parts to act on.
            UpdateVisualState();
        }

        public event EventHandler Delete;
        /// <summary>
        /// Wired only when the template has a DeleteButton. Nothing here removes the control
        /// itself; that is left to the event's handlers.
        /// </summary>
        void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (Delete != null)
            {
                // The sender is the Content, not this control, so handlers can remove the data
                // item directly.
                Delete(this.Content, EventArgs.Empty);
            }
        }

        void listener_Tap(object sender, GestureEventArgs e)
        {
            this.IsSelected = true;
        }

        public event EventHandler IsSelectedChanged;
        /// <summary>
        /// Called after UpdateVisualState, and only from IsSelected_Changed, so it fires once per
        /// real change of IsSelected.
        /// </summary>
        private void RaiseIsSelectedChanged()
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The state names must match the template's visual states. If a state is missing,
        /// GoToState returns false and the look stays as it was. Passing true plays any transitions
        /// the template defines.
        /// </summary>
        private void UpdateVisualState()
        {
            if (IsSelected)
            {
                VisualStateManager.GoToState(this, "IsSelected", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "NotSelected", true);
            }
        }
    }
}
