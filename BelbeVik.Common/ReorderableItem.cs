/*
 * A content container that switches its template between the ReorderEnabled and ReorderDisabled
 * visual states to match the ReorderEnabled property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BelbeVik.Common
{
    public class ReorderableItem : ContentControl
    {
        public ReorderableItem()
        {
            DefaultStyleKey = typeof(ReorderableItem);
        }

        public bool ReorderEnabled
        {
            get { return (bool)GetValue(ReorderEnabledProperty); }
            set { SetValue(ReorderEnabledProperty, value); }
        }

        /// <summary>
        /// Defaults to false. The callback runs only when the value changes, so an item left at
        /// false never has a state set by this class.
        /// </summary>
        public static readonly DependencyProperty ReorderEnabledProperty =
            DependencyProperty.Register("ReorderEnabled", typeof(bool), typeof(ReorderableItem), new PropertyMetadata(false, new PropertyChangedCallback(ReorderEnabled_Changed)));

        private static void ReorderEnabled_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var source = obj as ReorderableItem;
            source.UpdateState();
        }

        private void UpdateState()
        {
            if (ReorderEnabled == true)
            {
                // Transitions are requested, so the switch plays whatever transitions the template
                // defines between the two states.
                VisualStateManager.GoToState(this, "ReorderEnabled", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "ReorderDisabled", true);
            }
        }
    }
}
