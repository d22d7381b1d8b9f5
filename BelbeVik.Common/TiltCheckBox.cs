/*
 * A CheckBox whose three manipulation overrides only call the base CheckBox handlers. It therefore
 * behaves like a plain CheckBox and, unlike TiltButton, applies no tilt or projection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace BelbeVik.Common
{
    public class TiltCheckBox : System.Windows.Controls.CheckBox
    {
        protected override void OnManipulationStarted(System.Windows.Input.ManipulationStartedEventArgs e)
        {
            base.OnManipulationStarted(e);
        }

        protected override void OnManipulationDelta(System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            base.OnManipulationDelta(e);
        }

        protected override void OnManipulationCompleted(System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            base.OnManipulationCompleted(e);
        }
    }
}
