// Stand-in for Silverlight for Windows Phone: System.Windows.Controls.ItemsControl, ItemCollection and ItemContainerGenerator.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace System.Windows.Controls
{
    /// <summary>
    /// The items of an ItemsControl: its own list, or a mirror of ItemsSource (then read-only).
    /// </summary>
    public class ItemCollection : Collection<object>
    {
        private readonly ItemsControl owner;
        private bool fromSource;
        private bool internalChange;

        internal ItemCollection(ItemsControl owner)
        {
            this.owner = owner;
        }

        internal void Reload(IEnumerable source)
        {
            this.fromSource = source != null;
            this.internalChange = true;
            try
            {
                this.Items.Clear();
                if (source != null)
                {
                    foreach (object item in source)
                    {
                        this.Items.Add(item);
                    }
                }
            }
            finally
            {
                this.internalChange = false;
            }
        }

        internal void InsertFromSource(int index, object item)
        {
            this.Items.Insert(index, item);
        }

        internal void RemoveFromSource(int index)
        {
            this.Items.RemoveAt(index);
        }

        private void CheckWritable()
        {
            if (this.fromSource && !this.internalChange)
            {
                throw new InvalidOperationException("Operation not supported while ItemsSource is in use.");
            }
        }

        protected override void InsertItem(int index, object item)
        {
            this.CheckWritable();
            base.InsertItem(index, item);
            this.owner.ItemsChangedCore(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            this.CheckWritable();
            object item = this[index];
            base.RemoveItem(index);
            this.owner.ItemsChangedCore(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void SetItem(int index, object item)
        {
            this.CheckWritable();
            object old = this[index];
            base.SetItem(index, item);
            this.owner.ItemsChangedCore(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index));
        }

        protected override void ClearItems()
        {
            this.CheckWritable();
            base.ClearItems();
            this.owner.ItemsChangedCore(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    /// <summary>
    /// Shows a list of items, each in a container made at once and hosted in the items panel.
    /// </summary>
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, ItemsSource_Changed));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(null, ItemTemplate_Changed));
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), new PropertyMetadata(null, ItemsPanel_Changed));

        private readonly ItemCollection items;
        private readonly List<DependencyObject> containers = new List<DependencyObject>();
        private readonly List<object> containerItems = new List<object>();
        private Panel itemsHost;
        private ItemContainerGenerator generator;

        public ItemsControl()
        {
            this.items = new ItemCollection(this);
        }

        public ItemCollection Items
        {
            get { return this.items; }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)this.GetValue(ItemTemplateProperty); }
            set { this.SetValue(ItemTemplateProperty, value); }
        }

        public ItemsPanelTemplate ItemsPanel
        {
            get { return (ItemsPanelTemplate)this.GetValue(ItemsPanelProperty); }
            set { this.SetValue(ItemsPanelProperty, value); }
        }

        public ItemContainerGenerator ItemContainerGenerator
        {
            get
            {
                if (this.generator == null)
                {
                    this.generator = new ItemContainerGenerator(this);
                }
                return this.generator;
            }
        }

        internal List<DependencyObject> Containers
        {
            get { return this.containers; }
        }

        internal Panel ItemsHost
        {
            get
            {
                if (this.itemsHost == null)
                {
                    Panel panel = null;
                    if (this.ItemsPanel != null)
                    {
                        panel = this.ItemsPanel.LoadContent() as Panel;
                    }
                    this.itemsHost = panel != null ? panel : new StackPanel();
                }
                return this.itemsHost;
            }
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenter();
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element == item)
            {
                return;
            }
            ContentControl contentControl = element as ContentControl;
            if (contentControl != null)
            {
                contentControl.Content = item;
                contentControl.ContentTemplate = this.ItemTemplate;
                contentControl.DataContext = item;
                return;
            }
            ContentPresenter presenter = element as ContentPresenter;
            if (presenter != null)
            {
                presenter.Content = item;
                presenter.ContentTemplate = this.ItemTemplate;
                presenter.DataContext = item;
            }
        }

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item)
        {
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        internal override UIElement CreateDefaultVisual()
        {
            return this.ItemsHost;
        }

        internal override void OnInheritedValueChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnInheritedValueChanged(e);
            if (this.itemsHost != null && this.itemsHost.VisualParent == null)
            {
                this.itemsHost.InheritedChanged(e.Property, e.OldValue);
            }
        }

        internal void ItemsChangedCore(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        this.AddContainer(e.NewStartingIndex + i, e.NewItems[i]);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        this.RemoveContainer(e.OldStartingIndex);
                    }
                    break;
                default:
                    while (this.containers.Count > 0)
                    {
                        this.RemoveContainer(this.containers.Count - 1);
                    }
                    for (int i = 0; i < this.items.Count; i++)
                    {
                        this.AddContainer(i, this.items[i]);
                    }
                    break;
            }
            this.OnItemsChanged(e);
        }

        private void AddContainer(int index, object item)
        {
            DependencyObject container = this.IsItemItsOwnContainerOverride(item) ? item as DependencyObject : null;
            if (container == null)
            {
                container = this.GetContainerForItemOverride();
            }
            this.containers.Insert(index, container);
            this.containerItems.Insert(index, item);
            UIElement element = container as UIElement;
            if (element != null)
            {
                this.ItemsHost.Children.Insert(Math.Min(index, this.ItemsHost.Children.Count), element);
            }
            this.PrepareContainerForItemOverride(container, item);
        }

        private void RemoveContainer(int index)
        {
            DependencyObject container = this.containers[index];
            object item = this.containerItems[index];
            UIElement element = container as UIElement;
            this.containers.RemoveAt(index);
            this.containerItems.RemoveAt(index);
            if (element != null)
            {
                this.ItemsHost.Children.Remove(element);
            }
            this.ClearContainerForItemOverride(container, item);
        }

        private INotifyCollectionChanged observed;

        private static void ItemsSource_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemsControl control = (ItemsControl)d;
            if (control.observed != null)
            {
                control.observed.CollectionChanged -= control.Source_CollectionChanged;
                control.observed = null;
            }
            control.items.Reload((IEnumerable)e.NewValue);
            control.observed = e.NewValue as INotifyCollectionChanged;
            if (control.observed != null)
            {
                control.observed.CollectionChanged += control.Source_CollectionChanged;
            }
            control.ItemsChangedCore(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        this.items.InsertFromSource(e.NewStartingIndex + i, e.NewItems[i]);
                    }
                    this.ItemsChangedCore(e);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        this.items.RemoveFromSource(e.OldStartingIndex);
                    }
                    this.ItemsChangedCore(e);
                    break;
                default:
                    this.items.Reload(this.ItemsSource);
                    this.ItemsChangedCore(e);
                    break;
            }
        }

        private static void ItemTemplate_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemsControl control = (ItemsControl)d;
            if (control.containers.Count > 0)
            {
                control.ItemsChangedCore(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private static void ItemsPanel_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemsControl control = (ItemsControl)d;
            Panel old = control.itemsHost;
            if (old == null)
            {
                return;
            }
            control.itemsHost = null;
            Panel panel = control.ItemsHost;
            UIElement[] children = new UIElement[old.Children.Count];
            old.Children.CopyTo(children, 0);
            old.Children.Clear();
            foreach (UIElement child in children)
            {
                panel.Children.Add(child);
            }
            UIElement host = old.VisualParent;
            if (host != null)
            {
                host.RemoveVisualChild(old);
                host.AddVisualChild(panel, 0);
            }
        }
    }

    /// <summary>
    /// Finds the container of an item by its index.
    /// </summary>
    public class ItemContainerGenerator
    {
        private readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Only lookup by index is offered. Silverlight's ItemContainerGenerator also maps the
        /// other ways through ContainerFromItem, ItemFromContainer and IndexFromContainer.
        /// </summary>
        public DependencyObject ContainerFromIndex(int index)
        {
            return index >= 0 && index < this.owner.Containers.Count ? this.owner.Containers[index] : null;
        }
    }
}
