/*
 * A panel that stacks its children vertically at full width, ordered by an attached Index property
 * rather than by their place in Children. Measuring sums the children's desired heights, and
 * arranging sorts them by Index and places each one directly below the previous one. Changing a
 * child's Index asks its parent panel to re-arrange but not to re-measure, because reordering
 * leaves the total height unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;

namespace BelbeVik.Common
{
    public class IndexedStackPanel : Panel
    {
        public static readonly DependencyProperty IndexProperty =
            DependencyProperty.RegisterAttached("Index", typeof(Int32), typeof(IndexedStackPanel),
            new PropertyMetadata(0, Index_Changed));

        public static int GetIndex(DependencyObject obj)
        {
            return (int)obj.GetValue(IndexProperty);
        }

        public static void SetIndex(DependencyObject obj, int value)
        {
            obj.SetValue(IndexProperty, value);
        }

        private static void Index_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var element = obj as FrameworkElement;
            // Only a FrameworkElement whose visual parent is an IndexedStackPanel triggers a
            // re-arrange. Setting Index on any other element just stores the value.
            if (element != null && VisualTreeHelper.GetParent(element) is IndexedStackPanel)
            {
                ((IndexedStackPanel)VisualTreeHelper.GetParent(element)).InvalidateArrange();
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var height = 0d;
            var width = 0d;
            foreach (var child in Children)
            {
                child.Measure(new Size(availableSize.Width, Double.PositiveInfinity));
                height += child.DesiredSize.Height;
                width = Math.Max(width, child.DesiredSize.Width);
            }
            // An unbounded width, as in a horizontal scroller, takes the widest child's.
            return new Size(Double.IsInfinity(availableSize.Width) ? width : availableSize.Width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // OrderBy is a stable sort, so children with equal Index (0 by default) keep their
            // order from Children. For example, Indexes 2, 0, 0 place the second child first, then
            // the third, then the first.
            var children = Children.OrderBy(element => GetIndex(element)).ToArray();
            var y = 0d;
            foreach (var child in children)
            {
                child.Arrange(new Rect(0, y, finalSize.Width, child.DesiredSize.Height));
                y += child.DesiredSize.Height;
            }
            return new Size(finalSize.Width, y);
        }
    }
}
