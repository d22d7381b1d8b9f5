/*
 * An ItemsControl subclass with no behaviour of its own; because it sets no DefaultStyleKey, it
 * keeps ItemsControl's style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BelbeVik.Common
{
    public class TimelineSlider : ItemsControl
    {
        public TimelineSlider()
        {
        }
    }
}
