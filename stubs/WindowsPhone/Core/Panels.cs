// Stand-in for Silverlight for Windows Phone: System.Windows.Controls.Panel, Canvas, StackPanel, Grid and Border, with their layout.
using System;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Direction of a stack.
    /// </summary>
    public enum Orientation
    {
        Vertical,
        Horizontal,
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
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);

        private readonly UIElementCollection children;

        public Panel()
        {
            this.children = new UIElementCollection(this);
        }

        public UIElementCollection Children
        {
            get { return this.children; }
        }

        public Brush Background
        {
            get { return (Brush)this.GetValue(BackgroundProperty); }
            set { this.SetValue(BackgroundProperty, value); }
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
    /// Stacks its children vertically or horizontally.
    /// </summary>
    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), new PropertyMetadata(Orientation.Vertical));

        static StackPanel()
        {
            OrientationProperty.AffectsMeasure = true;
        }

        public Orientation Orientation
        {
            get { return (Orientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool vertical = this.Orientation == Orientation.Vertical;
            Size childAvailable = vertical ? new Size(availableSize.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, availableSize.Height);
            double along = 0;
            double across = 0;
            foreach (UIElement child in this.Children)
            {
                child.Measure(childAvailable);
                along += vertical ? child.DesiredSize.Height : child.DesiredSize.Width;
                across = Math.Max(across, vertical ? child.DesiredSize.Width : child.DesiredSize.Height);
            }
            return vertical ? new Size(across, along) : new Size(along, across);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool vertical = this.Orientation == Orientation.Vertical;
            double offset = 0;
            foreach (UIElement child in this.Children)
            {
                if (vertical)
                {
                    child.Arrange(new Rect(0, offset, Math.Max(finalSize.Width, child.DesiredSize.Width), child.DesiredSize.Height));
                    offset += child.DesiredSize.Height;
                }
                else
                {
                    child.Arrange(new Rect(offset, 0, child.DesiredSize.Width, Math.Max(finalSize.Height, child.DesiredSize.Height)));
                    offset += child.DesiredSize.Width;
                }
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
            double width = 0;
            double height = 0;
            foreach (UIElement child in this.Children)
            {
                child.Measure(availableSize);
                width = Math.Max(width, child.DesiredSize.Width);
                height = Math.Max(height, child.DesiredSize.Height);
            }
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in this.Children)
            {
                child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            }
            return finalSize;
        }
    }

    /// <summary>
    /// Draws a background behind one child.
    /// </summary>
    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null, Child_Changed));

        public Brush Background
        {
            get { return (Brush)this.GetValue(BackgroundProperty); }
            set { this.SetValue(BackgroundProperty, value); }
        }

        public UIElement Child
        {
            get { return (UIElement)this.GetValue(ChildProperty); }
            set { this.SetValue(ChildProperty, value); }
        }

        private static void Child_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Border border = (Border)d;
            if (e.OldValue != null)
            {
                border.RemoveVisualChild((UIElement)e.OldValue);
            }
            if (e.NewValue != null)
            {
                border.AddVisualChild((UIElement)e.NewValue, 0);
            }
        }
    }
}
