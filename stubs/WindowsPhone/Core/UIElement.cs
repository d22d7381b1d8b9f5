// Stand-in for Silverlight for Windows Phone: System.Windows.UIElement and FrameworkElement (tree, layout, events).
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using StandIn;

namespace System.Windows
{
    /// <summary>
    /// An element of the visual tree: parent, children, measure and arrange, input events.
    /// </summary>
    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));

        internal UIElement VisualParent;
        internal DependencyObject LogicalParent;
        internal readonly List<UIElement> VisualChildren = new List<UIElement>();
        internal bool IsLoadedFlag;

        private bool measureDirty = true;
        private bool arrangeDirty = true;
        private bool measured;
        private Size previousAvailableSize;
        internal Rect previousFinalRect;

        static UIElement()
        {
            VisibilityProperty.AffectsMeasure = true;
        }

        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;

        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        public event RoutedEventHandler GotFocus;

        public event RoutedEventHandler LostFocus;

        public Visibility Visibility
        {
            get { return (Visibility)this.GetValue(VisibilityProperty); }
            set { this.SetValue(VisibilityProperty, value); }
        }

        public bool IsHitTestVisible { get; set; } = true;

        public Transform RenderTransform { get; set; }

        public Point RenderTransformOrigin { get; set; }

        public Projection Projection { get; set; }

        public Geometry Clip { get; set; }

        public Size DesiredSize { get; private set; }

        public Size RenderSize { get; private set; }

        internal Point VisualOffset { get; set; }

        internal override DependencyObject InheritanceParent
        {
            get
            {
                if (this.VisualParent != null)
                {
                    return this.VisualParent;
                }
                return this.LogicalParent;
            }
        }

        public void Measure(Size availableSize)
        {
            if (!this.measureDirty && this.measured && this.previousAvailableSize.Equals(availableSize))
            {
                return;
            }
            this.measureDirty = false;
            this.arrangeDirty = true;
            this.measured = true;
            this.previousAvailableSize = availableSize;
            if (this.Visibility == Visibility.Collapsed)
            {
                this.DesiredSize = new Size(0, 0);
                return;
            }
            this.DesiredSize = this.MeasureCore(availableSize);
        }

        public void Arrange(Rect finalRect)
        {
            if (!this.measured)
            {
                this.Measure(new Size(finalRect.Width, finalRect.Height));
            }
            if (!this.arrangeDirty && this.previousFinalRect.Equals(finalRect))
            {
                return;
            }
            this.arrangeDirty = false;
            this.previousFinalRect = finalRect;
            Size old = this.RenderSize;
            if (this.Visibility == Visibility.Collapsed)
            {
                this.RenderSize = new Size(0, 0);
            }
            else
            {
                this.RenderSize = this.ArrangeCore(finalRect);
            }
            if (!old.Equals(this.RenderSize))
            {
                LayoutManager.SizeChangedLater(this, this.RenderSize);
            }
        }

        internal virtual Size MeasureCore(Size availableSize)
        {
            return new Size(0, 0);
        }

        internal virtual Size ArrangeCore(Rect finalRect)
        {
            this.VisualOffset = new Point(finalRect.X, finalRect.Y);
            return new Size(finalRect.Width, finalRect.Height);
        }

        public void InvalidateMeasure()
        {
            for (UIElement element = this; element != null; element = element.VisualParent)
            {
                element.measureDirty = true;
                element.arrangeDirty = true;
            }
            LayoutManager.Pending = true;
        }

        public void InvalidateArrange()
        {
            for (UIElement element = this; element != null; element = element.VisualParent)
            {
                element.arrangeDirty = true;
            }
            LayoutManager.Pending = true;
        }

        internal void AddVisualChild(UIElement child, int index)
        {
            if (child.VisualParent != null && child.VisualParent != this)
            {
                child.VisualParent.RemoveVisualChild(child);
            }
            object oldContext = child.GetValue(FrameworkElement.DataContextProperty);
            this.VisualChildren.Insert(Math.Min(index, this.VisualChildren.Count), child);
            child.VisualParent = this;
            child.InheritedChanged(FrameworkElement.DataContextProperty, oldContext);
            child.InvalidateMeasure();
            LayoutManager.TreeChanged = true;
        }

        internal void RemoveVisualChild(UIElement child)
        {
            if (!this.VisualChildren.Remove(child))
            {
                return;
            }
            object oldContext = child.GetValue(FrameworkElement.DataContextProperty);
            child.VisualParent = null;
            child.InheritedChanged(FrameworkElement.DataContextProperty, oldContext);
            child.MarkUnloaded();
            this.InvalidateMeasure();
        }

        /// <summary>
        /// The change callback of a single child property (Border.Child, UserControl.Content): the old child leaves, the new one joins.
        /// </summary>
        internal static void Child_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement parent = (UIElement)d;
            if (e.OldValue != null)
            {
                parent.RemoveVisualChild((UIElement)e.OldValue);
            }
            if (e.NewValue != null)
            {
                parent.AddVisualChild((UIElement)e.NewValue, parent.VisualChildren.Count);
            }
        }

        internal void MarkUnloaded()
        {
            bool wasLoaded = this.IsLoadedFlag;
            this.IsLoadedFlag = false;
            foreach (UIElement child in this.VisualChildren)
            {
                child.MarkUnloaded();
            }
            FrameworkElement frameworkElement = this as FrameworkElement;
            if (wasLoaded && frameworkElement != null)
            {
                frameworkElement.RaiseUnloaded();
            }
        }

        internal override void OnInheritedValueChanged(DependencyPropertyChangedEventArgs e)
        {
            foreach (UIElement child in this.VisualChildren.ToArray())
            {
                child.InheritedChanged(e.Property, e.OldValue);
            }
        }

        internal override void OnPropertyChangedInternal(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.AffectsMeasure)
            {
                this.InvalidateMeasure();
            }
            else if (e.Property.IsAttached && this.VisualParent != null)
            {
                this.VisualParent.InvalidateArrange();
            }
        }

        /// <summary>
        /// This stub raises the event only on this element and then stops. In Silverlight,
        /// manipulation events are routed and bubble up to the ancestors.
        /// </summary>
        internal void RaiseManipulation(RoutedEventArgs e)
        {
            Control control = this as Control;
            if (e is ManipulationStartedEventArgs)
            {
                if (control != null)
                {
                    control.OnManipulationStarted((ManipulationStartedEventArgs)e);
                }
                if (this.ManipulationStarted != null)
                {
                    this.ManipulationStarted(this, (ManipulationStartedEventArgs)e);
                }
            }
            else if (e is ManipulationDeltaEventArgs)
            {
                if (control != null)
                {
                    control.OnManipulationDelta((ManipulationDeltaEventArgs)e);
                }
                if (this.ManipulationDelta != null)
                {
                    this.ManipulationDelta(this, (ManipulationDeltaEventArgs)e);
                }
            }
            else
            {
                if (control != null)
                {
                    control.OnManipulationCompleted((ManipulationCompletedEventArgs)e);
                }
                if (this.ManipulationCompleted != null)
                {
                    this.ManipulationCompleted(this, (ManipulationCompletedEventArgs)e);
                }
            }
        }

        /// <summary>
        /// GotFocus and LostFocus are raised only on this element in this stub. Silverlight routes
        /// them up through the ancestors.
        /// </summary>
        internal void RaiseGotFocus()
        {
            if (this.GotFocus != null)
            {
                this.GotFocus(this, new RoutedEventArgs());
            }
        }

        internal virtual void RaiseLostFocus()
        {
            if (this.LostFocus != null)
            {
                this.LostFocus(this, new RoutedEventArgs());
            }
        }
    }

    /// <summary>
    /// An element with size properties, data context, names, resources and Loaded/Unloaded/SizeChanged.
    /// </summary>
    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0));

        private ResourceDictionary resources;
        private Size unclippedDesiredSize;

        internal DependencyObject TemplatedParent;

        static FrameworkElement()
        {
            DataContextProperty.Inherits = true;
            WidthProperty.AffectsMeasure = true;
            HeightProperty.AffectsMeasure = true;
            MinHeightProperty.AffectsMeasure = true;
        }

        public event RoutedEventHandler Loaded;

        public event RoutedEventHandler Unloaded;

        public event SizeChangedEventHandler SizeChanged;

        public string Name { get; set; }

        public object DataContext
        {
            get { return this.GetValue(DataContextProperty); }
            set { this.SetValue(DataContextProperty, value); }
        }

        public double Width
        {
            get { return (double)this.GetValue(WidthProperty); }
            set { this.SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)this.GetValue(HeightProperty); }
            set { this.SetValue(HeightProperty, value); }
        }

        public double MinHeight
        {
            get { return (double)this.GetValue(MinHeightProperty); }
            set { this.SetValue(MinHeightProperty, value); }
        }

        public double ActualWidth
        {
            get { return this.RenderSize.Width; }
        }

        public double ActualHeight
        {
            get { return this.RenderSize.Height; }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (this.resources == null)
                {
                    this.resources = new ResourceDictionary();
                }
                return this.resources;
            }
            set
            {
                this.resources = value;
            }
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            return this.SetBindingCore(dp, binding);
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            return this.GetBinding(dp);
        }

        public object FindName(string name)
        {
            return FindNameIn(this, name);
        }

        /// <summary>
        /// This stub looks up a name by walking the visual tree, including content and items hosts
        /// that are not yet attached. It returns the first element whose Name matches. Silverlight
        /// uses XAML namescopes instead, so it does not find parts inside a control template this
        /// way.
        /// </summary>
        internal static object FindNameIn(UIElement element, string name)
        {
            FrameworkElement frameworkElement = element as FrameworkElement;
            if (frameworkElement != null && frameworkElement.Name == name)
            {
                return frameworkElement;
            }
            List<UIElement> children = new List<UIElement>(element.VisualChildren);
            ContentControl contentControl = element as ContentControl;
            if (contentControl != null && contentControl.Content is UIElement && ((UIElement)contentControl.Content).VisualParent == null)
            {
                children.Add((UIElement)contentControl.Content);
            }
            ItemsControl itemsControl = element as ItemsControl;
            if (itemsControl != null && itemsControl.ItemsHost.VisualParent == null)
            {
                children.Add(itemsControl.ItemsHost);
            }
            foreach (UIElement child in children)
            {
                object found = FindNameIn(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            return MeasureOverlaid(this.VisualChildren, availableSize);
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            return ArrangeOverlaid(this.VisualChildren, finalSize);
        }

        /// <summary>
        /// Children laid over each other (the plain default, and Grid's): each measured with all the space, the largest is the size.
        /// </summary>
        internal static Size MeasureOverlaid(IEnumerable<UIElement> children, Size availableSize)
        {
            double width = 0;
            double height = 0;
            foreach (UIElement child in children)
            {
                child.Measure(availableSize);
                width = Math.Max(width, child.DesiredSize.Width);
                height = Math.Max(height, child.DesiredSize.Height);
            }
            return new Size(width, height);
        }

        internal static Size ArrangeOverlaid(IEnumerable<UIElement> children, Size finalSize)
        {
            foreach (UIElement child in children)
            {
                child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            }
            return finalSize;
        }

        internal virtual void BeforeMeasure()
        {
        }

        internal override Size MeasureCore(Size availableSize)
        {
            this.BeforeMeasure();
            double minWidth;
            double maxWidth;
            double minHeight;
            double maxHeight;
            this.MinMax(out minWidth, out maxWidth, out minHeight, out maxHeight);
            double width = Math.Max(minWidth, Math.Min(Math.Max(0, availableSize.Width), maxWidth));
            double height = Math.Max(minHeight, Math.Min(Math.Max(0, availableSize.Height), maxHeight));
            Size desired = this.MeasureOverride(new Size(width, height));
            width = Math.Min(Math.Max(desired.Width, minWidth), maxWidth);
            height = Math.Min(Math.Max(desired.Height, minHeight), maxHeight);
            this.unclippedDesiredSize = new Size(width, height);
            width = Math.Max(0, Math.Min(width, availableSize.Width));
            height = Math.Max(0, Math.Min(height, availableSize.Height));
            return new Size(width, height);
        }

        /// <summary>
        /// This stub has no HorizontalAlignment or VerticalAlignment. An element smaller than its
        /// slot is therefore always centred in it. Silverlight does this only for Center alignment,
        /// and for Stretch when an explicit size keeps the element smaller than its slot.
        /// </summary>
        internal override Size ArrangeCore(Rect finalRect)
        {
            double slotWidth = Math.Max(0, finalRect.Width);
            double slotHeight = Math.Max(0, finalRect.Height);
            double width = slotWidth;
            double height = slotHeight;
            if (double.IsInfinity(width))
            {
                width = this.unclippedDesiredSize.Width;
            }
            if (double.IsInfinity(height))
            {
                height = this.unclippedDesiredSize.Height;
            }
            double minWidth;
            double maxWidth;
            double minHeight;
            double maxHeight;
            this.MinMax(out minWidth, out maxWidth, out minHeight, out maxHeight);
            width = Math.Min(Math.Max(Math.Max(width, this.unclippedDesiredSize.Width), minWidth), maxWidth);
            height = Math.Min(Math.Max(Math.Max(height, this.unclippedDesiredSize.Height), minHeight), maxHeight);
            Size arranged = this.ArrangeOverride(new Size(width, height));
            width = Math.Min(arranged.Width, maxWidth);
            height = Math.Min(arranged.Height, maxHeight);
            double x = finalRect.X;
            double y = finalRect.Y;
            if (width < slotWidth)
            {
                x += (slotWidth - width) / 2;
            }
            if (height < slotHeight)
            {
                y += (slotHeight - height) / 2;
            }
            this.VisualOffset = new Point(x, y);
            return new Size(width, height);
        }

        /// <summary>
        /// Only Width, Height and MinHeight take part in sizing here. Silverlight's
        /// FrameworkElement also applies MinWidth, MaxWidth, MaxHeight and Margin, which this stub
        /// lacks entirely.
        /// </summary>
        private void MinMax(out double minWidth, out double maxWidth, out double minHeight, out double maxHeight)
        {
            double width = this.Width;
            double height = this.Height;
            maxWidth = double.IsNaN(width) ? double.PositiveInfinity : width;
            minWidth = double.IsNaN(width) ? 0 : width;
            maxHeight = Math.Max(double.IsNaN(height) ? double.PositiveInfinity : height, this.MinHeight);
            minHeight = Math.Max(double.IsNaN(height) ? 0 : height, this.MinHeight);
        }

        internal void RaiseLoaded()
        {
            if (this.Loaded != null)
            {
                this.Loaded(this, new RoutedEventArgs());
            }
        }

        internal void RaiseUnloaded()
        {
            if (this.Unloaded != null)
            {
                this.Unloaded(this, new RoutedEventArgs());
            }
        }

        internal void RaiseSizeChanged(Size newSize)
        {
            if (this.SizeChanged != null)
            {
                this.SizeChanged(this, new SizeChangedEventArgs(newSize));
            }
        }
    }

    /// <summary>
    /// Lays out the root visual when anything asked for it, raises SizeChanged and Loaded.
    /// </summary>
    internal static class LayoutManager
    {
        internal static bool Pending;
        internal static bool TreeChanged;
        private static readonly List<KeyValuePair<UIElement, Size>> sizeChanges = new List<KeyValuePair<UIElement, Size>>();

        internal static void SizeChangedLater(UIElement element, Size newSize)
        {
            sizeChanges.Add(new KeyValuePair<UIElement, Size>(element, newSize));
            Pending = true;
        }

        private static UIElement lastRoot;
        private static Size lastSize;

        internal static bool NeedsLayout
        {
            get
            {
                return Pending || TreeChanged || lastRoot != VisualRoot.Element || !lastSize.Equals(new Size(VisualRoot.Width, VisualRoot.Height));
            }
        }

        internal static void UpdateLayout()
        {
            if (lastRoot != VisualRoot.Element)
            {
                if (lastRoot != null)
                {
                    lastRoot.MarkUnloaded();
                }
                lastRoot = VisualRoot.Element;
                TreeChanged = true;
            }
            lastSize = new Size(VisualRoot.Width, VisualRoot.Height);
            for (int round = 0; round < 20 && (Pending || TreeChanged); round++)
            {
                Pending = false;
                UIElement root = VisualRoot.Element;
                if (root != null)
                {
                    root.Measure(new Size(VisualRoot.Width, VisualRoot.Height));
                    root.Arrange(new Rect(0, 0, VisualRoot.Width, VisualRoot.Height));
                }
                KeyValuePair<UIElement, Size>[] changes = sizeChanges.ToArray();
                sizeChanges.Clear();
                foreach (KeyValuePair<UIElement, Size> change in changes)
                {
                    FrameworkElement element = change.Key as FrameworkElement;
                    if (element != null)
                    {
                        element.RaiseSizeChanged(change.Value);
                    }
                }
                if (TreeChanged)
                {
                    TreeChanged = false;
                    if (root != null)
                    {
                        RaiseLoaded(root);
                    }
                }
            }
        }

        private static void RaiseLoaded(UIElement element)
        {
            if (!element.IsLoadedFlag)
            {
                element.IsLoadedFlag = true;
                FrameworkElement frameworkElement = element as FrameworkElement;
                if (frameworkElement != null)
                {
                    frameworkElement.RaiseLoaded();
                }
            }
            foreach (UIElement child in element.VisualChildren.ToArray())
            {
                RaiseLoaded(child);
            }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// Where layout placed an element.
    /// </summary>
    public static class LayoutInformation
    {
        public static Rect GetLayoutSlot(FrameworkElement element)
        {
            return element.previousFinalRect;
        }
    }
}

namespace System.Windows.Media
{
    /// <summary>
    /// Walks the visual tree.
    /// </summary>
    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            UIElement element = reference as UIElement;
            return element == null ? null : element.VisualParent;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            UIElement element = reference as UIElement;
            return element == null ? 0 : element.VisualChildren.Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).VisualChildren[childIndex];
        }
    }
}
