/*
 * Wraps content in a templated control that replays a random zoom through visual states. Applying
 * the template, replacing the content or setting a new Tick value each call Animate. Animate first
 * goes to Reset, then picks a fresh ScaleOrigin and either ScaleUp or ScaleDown. SizeChanged keeps
 * ControlWidth and ControlHeight equal to the rendered size, so styles can read the current size
 * as dependency properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace BelbeVik.Common
{
    public class AnimatingContentControl : ContentControl
    {
        public AnimatingContentControl()
        {
            // Ties the control to its own default style; Animate only has a visible effect if that
            // style defines the Reset, ScaleUp and ScaleDown states.
            DefaultStyleKey = typeof(AnimatingContentControl);
            this.SizeChanged += new SizeChangedEventHandler(AnimatingContentControl_SizeChanged);
        }

        /// <summary>
        /// A relative point with each coordinate in 0 to 1, set at random by Animate; the default
        /// 0.5, 0.5 is the centre.
        /// </summary>
        public Point ScaleOrigin
        {
            get { return (Point)GetValue(ScaleOriginProperty); }
            set { SetValue(ScaleOriginProperty, value); }
        }

        public static readonly DependencyProperty ScaleOriginProperty =
            DependencyProperty.Register("ScaleOrigin", typeof(Point), typeof(AnimatingContentControl), new PropertyMetadata(new Point(0.5, 0.5)));

        /// <summary>
        /// Its value is never read. Any change to a different value runs Animate, so raising it by
        /// one replays the zoom. Setting the same value again does nothing, because dependency
        /// properties raise change callbacks only when the value differs.
        /// </summary>
        public int Tick
        {
            get { return (int)GetValue(TickProperty); }
            set { SetValue(TickProperty, value); }
        }


        public static readonly DependencyProperty TickProperty =
            DependencyProperty.Register(
            "Tick",
            typeof(int),
            typeof(AnimatingContentControl),
            new PropertyMetadata(0, new PropertyChangedCallback(Tick_Changed)));

        public double ControlWidth
        {
            get { return (double)GetValue(ControlWidthProperty); }
            set { SetValue(ControlWidthProperty, value); }
        }

        public static readonly DependencyProperty ControlWidthProperty =
            DependencyProperty.Register("ControlWidth", typeof(double), typeof(AnimatingContentControl), new PropertyMetadata(0.0));

        public double ControlHeight
        {
            get { return (double)GetValue(ControlHeightProperty); }
            set { SetValue(ControlHeightProperty, value); }
        }

        public static readonly DependencyProperty ControlHeightProperty =
            DependencyProperty.Register("ControlHeight", typeof(double), typeof(AnimatingContentControl), new PropertyMetadata(0.0));

        private void AnimatingContentControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ControlWidth = e.NewSize.Width;
            ControlHeight = e.NewSize.Height;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Animate();
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            Animate();
        }

        /// <summary>
        /// One generator for every control, so controls animated at the same moment still get
        /// different origins and zoom directions.
        /// </summary>
        private static Random rnd = new Random();

        private void Animate()
        {
            // Going to Reset first makes the following ScaleUp or ScaleDown a real state change
            // even when the same one was chosen last time, so the zoom starts over.
            VisualStateManager.GoToState(this, "Reset", true);

            // NextDouble gives values from 0 up to but not including 1, so the origin can land
            // anywhere in the unit square; 0.2, 0.9 zooms about a point near the lower left.
            ScaleOrigin = new Point(rnd.NextDouble(), rnd.NextDouble());

            // Values above 0.5 pick ScaleUp; the rest, including exactly 0.5, pick ScaleDown.
            if (rnd.NextDouble() > 0.5)
            {
                VisualStateManager.GoToState(this, "ScaleUp", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "ScaleDown", true);
            }
        }

        private static void Tick_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // This callback is registered only for this type's Tick, so obj is this control or a
            // subclass of it.
            var source = obj as AnimatingContentControl;
            source.Animate();
        }
    }
}
