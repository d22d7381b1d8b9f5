// Stand-in for Silverlight for Windows Phone: System.Windows.Controls.Panel, Canvas, StackPanel, Grid and Border, with their layout.
using System;
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    /// <summary>
    /// Direction of a stack.
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// Only Vertical is defined in this stub, while Silverlight's Orientation also has
        /// Horizontal.
        /// </summary>
        Vertical,
    }

    /// <summary>
    /// The children of a panel; adding or removing one changes the visual tree.
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            base.InsertItem(index, item);
            this.owner.AddVisualChild(item, index);
        }

        protected override void RemoveItem(int index)
        {
            UIElement item = this[index];
            base.RemoveItem(index);
            this.owner.RemoveVisualChild(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            this.RemoveItem(index);
            this.InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            while (this.Count > 0)
            {
                this.RemoveItem(this.Count - 1);
            }
        }
    }

    /// <summary>
    /// Base of elements that lay out several children. Its own measure and arrange do nothing.
    /// </summary>
    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        private readonly UIElementCollection children;

        public Panel()
        {
            this.children = new UIElementCollection(this);
        }

        public UIElementCollection Children
        {
            get { return this.children; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }
    }

    /// <summary>
    /// Places each child at its Left and Top, at its desired size.
    /// </summary>
    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));

        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static double GetTop(UIElement element)
        {
            return (double)element.GetValue(TopProperty);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }

        public static int GetZIndex(UIElement element)
        {
            return (int)element.GetValue(ZIndexProperty);
        }

        public static void SetZIndex(UIElement element, int value)
        {
            element.SetValue(ZIndexProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in this.Children)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in this.Children)
            {
                child.Arrange(new Rect(GetLeft(child), GetTop(child), child.DesiredSize.Width, child.DesiredSize.Height));
            }
            return finalSize;
        }
    }

    /// <summary>
    /// Stacks its children vertically.
    /// </summary>
    public class StackPanel : Panel
    {
        /// <summary>
        /// StackPanel always stacks top to bottom here, with no Orientation property. Silverlight's
        /// StackPanel can also stack left to right.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double along = 0;
            double across = 0;
            foreach (UIElement child in this.Children)
            {
                child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
                along += child.DesiredSize.Height;
                across = Math.Max(across, child.DesiredSize.Width);
            }
            return new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double offset = 0;
            foreach (UIElement child in this.Children)
            {
                child.Arrange(new Rect(0, offset, Math.Max(finalSize.Width, child.DesiredSize.Width), child.DesiredSize.Height));
                offset += child.DesiredSize.Height;
            }
            return finalSize;
        }
    }

    /// <summary>
    /// Lays its children over each other, each filling the grid (rows and columns are not modelled).
    /// </summary>
    public class Grid : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            return MeasureOverlaid(this.Children, availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return ArrangeOverlaid(this.Children, finalSize);
        }
    }

    /// <summary>
    /// Holds one child.
    /// </summary>
    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        /// <summary>
        /// Only Child is modelled in this stub. Silverlight's Border also has BorderThickness and
        /// Padding, which shrink the space given to the child. Here the child gets the whole box
        /// through FrameworkElement's default overlaid layout.
        /// </summary>
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null, UIElement.Child_Changed));

        public UIElement Child
        {
            get { return (UIElement)this.GetValue(ChildProperty); }
            set { this.SetValue(ChildProperty, value); }
        }
    }
}
