/*
 * A button that tilts in 3D toward the touch point. When a manipulation starts and on each delta,
 * it maps the touch position to X and Y rotation angles and sets a new PlaneProjection. When the
 * manipulation completes, it sets the projection back to flat. Strength scales the 30-degree tilt
 * limit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BelbeVik.Common
{
    public class TiltButton : Button
    {
        public static readonly DependencyProperty StrengthProperty =
                DependencyProperty.Register("Strength", typeof(double), typeof(TiltButton), new PropertyMetadata((double)1));

        public double Strength
        {
            get { return (double)GetValue(StrengthProperty); }
            set { SetValue(StrengthProperty, value); }
        }

        public TiltButton()
        {
            this.DefaultStyleKey = typeof(TiltButton);
        }

        protected override void OnManipulationStarted(ManipulationStartedEventArgs e)
        {
            base.OnManipulationStarted(e);

            // Strength defaults to 1, giving a limit of 30 degrees. Strength 2 gives 60.
            double maxDegrees = 30 * this.Strength;

            // The touch Y is clamped to the button's height, mapped to the range -0.5 to 0.5, then
            // scaled. With height 100 and Strength 1, a touch at Y = 75 gives (0.75 - 0.5) * 30 =
            // 7.5 degrees. X is inverted, so a touch at the left edge gives +15 and one at the
            // right edge gives -15.
            double degreesX = Math.Max(Math.Min(((Math.Max(Math.Min(e.ManipulationOrigin.Y, base.ActualHeight), 0) / base.ActualHeight) - 0.5) * maxDegrees, maxDegrees), -maxDegrees);
            double degreesY = Math.Max(Math.Min(((1 - (Math.Max(Math.Min(e.ManipulationOrigin.X, base.ActualWidth), 0) / base.ActualWidth)) - 0.5) * maxDegrees, maxDegrees), -maxDegrees);

            this.Projection = new PlaneProjection { CenterOfRotationZ = .5, GlobalOffsetZ = -20, RotationX = degreesX, RotationY = degreesY };
        }

        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            base.OnManipulationDelta(e);

            double maxDegrees = 30 * this.Strength;

            double degreesX = Math.Max(Math.Min(((Math.Max(Math.Min(e.ManipulationOrigin.Y, base.ActualHeight), 0) / base.ActualHeight) - 0.5) * maxDegrees, maxDegrees), -maxDegrees);
            double degreesY = Math.Max(Math.Min(((1 - (Math.Max(Math.Min(e.ManipulationOrigin.X, base.ActualWidth), 0) / base.ActualWidth)) - 0.5) * maxDegrees, maxDegrees), -maxDegrees);

            this.Projection = new PlaneProjection { CenterOfRotationZ = .5, GlobalOffsetZ = -20, RotationX = degreesX, RotationY = degreesY };
        }

        protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            base.OnManipulationCompleted(e);
            // A fresh projection with zero rotation and zero offset returns the button to its flat
            // resting position.
            this.Projection = new PlaneProjection { GlobalOffsetZ = 0, RotationX = 0, RotationY = 0 };
        }
    }
}
