// Stand-in for Silverlight for Windows Phone: System.Windows.Controls.Control, ContentControl, ContentPresenter, UserControl and the plain controls.
using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    /// <summary>
    /// A templated element: its look comes from Template, or from the default style found by DefaultStyleKey.
    /// </summary>
    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), new PropertyMetadata(null, Template_Changed));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);

        private bool styleApplied;
        private bool templateApplied;

        public ControlTemplate Template
        {
            get { return (ControlTemplate)this.GetValue(TemplateProperty); }
            set { this.SetValue(TemplateProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)this.GetValue(BackgroundProperty); }
            set { this.SetValue(BackgroundProperty, value); }
        }

        protected object DefaultStyleKey { get; set; }

        internal UIElement TemplateRoot { get; private set; }

        public bool ApplyTemplate()
        {
            if (!this.styleApplied)
            {
                this.styleApplied = true;
                Type key = this.DefaultStyleKey as Type;
                if (key != null)
                {
                    Style style = DefaultStyles.Find(key);
                    if (style != null)
                    {
                        style.ApplyTo(this);
                    }
                }
            }
            if (this.templateApplied)
            {
                return false;
            }
            this.templateApplied = true;
            UIElement root;
            ControlTemplate template = this.Template;
            if (template != null)
            {
                root = template.Factory(this) as UIElement;
            }
            else
            {
                root = this.CreateDefaultVisual();
            }
            if (root != null)
            {
                this.TemplateRoot = root;
                MarkTemplatedParent(root, this);
                this.AddVisualChild(root, 0);
            }
            this.OnApplyTemplate();
            return root != null;
        }

        private static void MarkTemplatedParent(UIElement element, Control parent)
        {
            FrameworkElement frameworkElement = element as FrameworkElement;
            if (frameworkElement != null && frameworkElement.TemplatedParent == null)
            {
                frameworkElement.TemplatedParent = parent;
            }
            ContentPresenter presenter = element as ContentPresenter;
            if (presenter != null)
            {
                presenter.LinkToTemplatedParent();
                return;
            }
            foreach (UIElement child in element.VisualChildren)
            {
                MarkTemplatedParent(child, parent);
            }
        }

        internal virtual UIElement CreateDefaultVisual()
        {
            return null;
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return this.TemplateRoot == null ? null : (DependencyObject)FindNameIn(this.TemplateRoot, childName);
        }

        internal override void BeforeMeasure()
        {
            this.ApplyTemplate();
        }

        private static void Template_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Control control = (Control)d;
            if (control.templateApplied)
            {
                control.templateApplied = false;
                if (control.TemplateRoot != null)
                {
                    control.RemoveVisualChild(control.TemplateRoot);
                    control.TemplateRoot = null;
                }
                control.InvalidateMeasure();
            }
        }

        protected internal virtual void OnManipulationStarted(ManipulationStartedEventArgs e)
        {
        }

        protected internal virtual void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
        }

        protected internal virtual void OnManipulationCompleted(ManipulationCompletedEventArgs e)
        {
        }
    }

    /// <summary>
    /// A control showing one piece of content, through ContentTemplate when it is not an element.
    /// </summary>
    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null, Content_Changed));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), null);

        public object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)this.GetValue(ContentTemplateProperty); }
            set { this.SetValue(ContentTemplateProperty, value); }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }

        internal override UIElement CreateDefaultVisual()
        {
            return new ContentPresenter();
        }

        internal override void OnInheritedValueChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnInheritedValueChanged(e);
            UIElement content = this.Content as UIElement;
            if (content != null && content.VisualParent == null)
            {
                content.InheritedChanged(e.Property, e.OldValue);
            }
        }

        private static void Content_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentControl control = (ContentControl)d;
            UIElement oldElement = e.OldValue as UIElement;
            if (oldElement != null && oldElement.LogicalParent == control)
            {
                oldElement.LogicalParent = null;
            }
            UIElement newElement = e.NewValue as UIElement;
            if (newElement != null)
            {
                object oldContext = newElement.GetValue(FrameworkElement.DataContextProperty);
                newElement.LogicalParent = control;
                newElement.InheritedChanged(FrameworkElement.DataContextProperty, oldContext);
            }
            control.InvalidateMeasure();
            control.OnContentChanged(e.OldValue, e.NewValue);
        }
    }

    /// <summary>
    /// Shows content: an element as it is, anything else through ContentTemplate (or as text).
    /// Inside a template it shows the templated ContentControl's Content unless told otherwise.
    /// </summary>
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(null, Presenter_Changed));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(null, Presenter_Changed));

        private UIElement child;
        private DataTemplate usedTemplate;

        public object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)this.GetValue(ContentTemplateProperty); }
            set { this.SetValue(ContentTemplateProperty, value); }
        }

        internal void LinkToTemplatedParent()
        {
            ContentControl parent = this.TemplatedParent as ContentControl;
            if (parent == null)
            {
                return;
            }
            if (!this.HasLocalValue(ContentTemplateProperty))
            {
                this.SetBinding(ContentTemplateProperty, new Binding("ContentTemplate") { Source = parent });
            }
            if (!this.HasLocalValue(ContentProperty))
            {
                this.SetBinding(ContentProperty, new Binding("Content") { Source = parent });
            }
        }

        private static void Presenter_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContentPresenter)d).Refresh();
        }

        private void Refresh()
        {
            object content = this.Content;
            DataTemplate template = this.ContentTemplate;
            UIElement newChild = null;
            if (content is UIElement)
            {
                newChild = (UIElement)content;
                this.usedTemplate = null;
            }
            else if (template != null)
            {
                this.DataContext = content;
                if (this.child != null && this.usedTemplate == template)
                {
                    return;
                }
                newChild = template.LoadContent() as UIElement;
                this.usedTemplate = template;
            }
            else if (content != null)
            {
                this.DataContext = content;
                newChild = new TextBlock() { Text = content.ToString() };
                this.usedTemplate = null;
            }
            if (this.child != newChild)
            {
                if (this.child != null)
                {
                    this.RemoveVisualChild(this.child);
                }
                this.child = newChild;
                if (newChild != null)
                {
                    this.AddVisualChild(newChild, 0);
                }
            }
            this.InvalidateMeasure();
        }
    }

    /// <summary>
    /// A control whose content is its one child; base of pages.
    /// </summary>
    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null, UIElement.Child_Changed));

        public UIElement Content
        {
            get { return (UIElement)this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }
    }

    /// <summary>
    /// Moves a control between named visual states; no states are played here.
    /// </summary>
    public class VisualStateManager : DependencyObject
    {
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // Nothing is looked up or played, and true is returned for any name. Silverlight's
            // GoToState searches the template's VisualStateGroups and returns false when no state
            // has that name.
            return true;
        }
    }

    /// <summary>
    /// A button: raises Click.
    /// </summary>
    public class Button : ButtonBase
    {
    }

    /// <summary>
    /// Text the user can type; changes reach a TwoWay binding when the box loses focus.
    /// </summary>
    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty, Text_Changed));

        static TextBox()
        {
            TextProperty.AffectsMeasure = true;
        }

        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        private static void Text_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox textBox = (TextBox)d;
            if (textBox.TextChanged != null)
            {
                textBox.TextChanged(textBox, new TextChangedEventArgs());
            }
        }

        internal void TypeText(string text)
        {
            this.RaiseGotFocus();
            this.Text = text;
            this.RaiseLostFocus();
        }

        internal override void RaiseLostFocus()
        {
            base.RaiseLostFocus();
            BindingExpression expression = this.GetBindingExpression(TextProperty);
            if (expression != null && expression.ParentBinding.Mode == BindingMode.TwoWay)
            {
                expression.UpdateSource();
            }
        }

        /// <summary>
        /// The box is its nominal text size plus a fixed 24 by 18 pixels. Silverlight measures a
        /// TextBox through its template and font.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size text = TextBlock.MeasureText(this.Text);
            return new Size(text.Width + 24, text.Height + 18);
        }
    }

    /// <summary>
    /// Arguments of TextChanged.
    /// </summary>
    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>
    /// Handler of TextChanged.
    /// </summary>
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    /// <summary>
    /// Shows text. Its size is a nominal 12 x 30 pixels a character (there is no font renderer).
    /// </summary>
    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty));

        static TextBlock()
        {
            TextProperty.AffectsMeasure = true;
        }

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        internal static Size MeasureText(string text)
        {
            string[] lines = (text ?? string.Empty).Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.TrimEnd('\r').Length);
            }
            return new Size(longest * 12, lines.Length * 30);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return MeasureText(this.Text);
        }
    }

    /// <summary>
    /// Shows an image source, sized by its pixels scaled uniformly to fit.
    /// </summary>
    public class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);

        static Image()
        {
            SourceProperty.AffectsMeasure = true;
        }

        public ImageSource Source
        {
            get { return (ImageSource)this.GetValue(SourceProperty); }
            set { this.SetValue(SourceProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return this.Fit(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return this.Fit(finalSize);
        }

        /// <summary>
        /// There is no Stretch property here, so the image always scales as Silverlight's default
        /// Uniform does, and no other stretch can be chosen.
        /// </summary>
        private Size Fit(Size constraint)
        {
            BitmapSource bitmap = this.Source as BitmapSource;
            if (bitmap == null || bitmap.PixelWidth == 0 || bitmap.PixelHeight == 0)
            {
                return new Size(0, 0);
            }
            double width = bitmap.PixelWidth;
            double height = bitmap.PixelHeight;
            if (double.IsInfinity(constraint.Width) && double.IsInfinity(constraint.Height))
            {
                return new Size(width, height);
            }
            double scale = Math.Min(constraint.Width / width, constraint.Height / height);
            return new Size(width * scale, height * scale);
        }
    }

    /// <summary>
    /// A list whose items can be selected; its containers are ListBoxItems.
    /// </summary>
    public class ListBox : ItemsControl
    {
        /// <summary>
        /// Selection is only this property. There is no SelectedIndex and no SelectionChanged
        /// event, though Silverlight's ListBox has both.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(ListBox), null);

        public object SelectedItem
        {
            get { return this.GetValue(SelectedItemProperty); }
            set { this.SetValue(SelectedItemProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBoxItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ListBoxItem container = element as ListBoxItem;
            if (container != null)
            {
                container.Owner = this;
                container.Item = item;
            }
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (this.SelectedItem != null && !this.Items.Contains(this.SelectedItem))
            {
                this.SelectedItem = null;
            }
        }
    }

    /// <summary>
    /// The container of a ListBox item.
    /// </summary>
    public class ListBoxItem : ContentControl
    {
        internal ListBox Owner;
        internal object Item;

        /// <summary>
        /// Selection lives only in the owner's SelectedItem. Unlike Silverlight's ListBoxItem,
        /// there is no IsSelected property on the container.
        /// </summary>
        internal void Select()
        {
            if (this.Owner != null)
            {
                this.Owner.SelectedItem = this.Item;
            }
        }
    }

    /// <summary>
    /// A check box.
    /// </summary>
    public class CheckBox : ButtonBase
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// Base of buttons: raises Click.
    /// </summary>
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>
        /// Click is raised directly. Silverlight's ButtonBase also has ClickMode and IsPressed,
        /// which this stub lacks.
        /// </summary>
        internal void PerformClick()
        {
            if (this.Click != null)
            {
                this.Click(this, new RoutedEventArgs());
            }
        }
    }
}
