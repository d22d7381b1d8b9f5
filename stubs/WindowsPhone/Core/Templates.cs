// Stand-in for Silverlight for Windows Phone: templates, styles and resource dictionaries of System.Windows.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows
{
    /// <summary>
    /// Makes a tree of elements on demand; the XAML loader supplies Factory.
    /// </summary>
    public abstract class FrameworkTemplate : DependencyObject
    {
        internal Func<DependencyObject, DependencyObject> Factory;

        public DependencyObject LoadContent()
        {
            return this.Factory == null ? null : this.Factory(null);
        }
    }

    /// <summary>
    /// The look of a data item.
    /// </summary>
    public class DataTemplate : FrameworkTemplate
    {
    }

    /// <summary>
    /// A style: property values applied to an element.
    /// </summary>
    [ContentProperty("Setters")]
    public class Style : DependencyObject
    {
        private readonly SetterBaseCollection setters = new SetterBaseCollection();

        public Style()
        {
        }

        public Style(Type targetType)
        {
            this.TargetType = targetType;
        }

        public Type TargetType { get; set; }

        public SetterBaseCollection Setters
        {
            get { return this.setters; }
        }

        internal void ApplyTo(DependencyObject element)
        {
            foreach (SetterBase setterBase in this.setters)
            {
                Setter setter = setterBase as Setter;
                if (setter != null && setter.Property != null && !element.HasLocalValue(setter.Property))
                {
                    element.SetValue(setter.Property, setter.Value);
                }
            }
        }
    }

    /// <summary>
    /// Base of setters.
    /// </summary>
    public abstract class SetterBase : DependencyObject
    {
    }

    /// <summary>
    /// A property and the value a style gives it.
    /// </summary>
    public class Setter : SetterBase
    {
        public DependencyProperty Property { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// The setters of a style.
    /// </summary>
    public class SetterBaseCollection : Collection<SetterBase>
    {
    }

    /// <summary>
    /// Keyed resources of an element or the application.
    /// </summary>
    public class ResourceDictionary : DependencyObject
    {
        private readonly Dictionary<object, object> entries = new Dictionary<object, object>();

        public object this[object key]
        {
            get
            {
                object value;
                return this.entries.TryGetValue(key, out value) ? value : null;
            }
        }

        public void Add(object key, object value)
        {
            this.entries.Add(key, value);
        }

        public bool Contains(object key)
        {
            return this.entries.ContainsKey(key);
        }
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// The look of a control; made by Control.ApplyTemplate with the control as templated parent.
    /// </summary>
    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    /// <summary>
    /// The panel an ItemsControl hosts its containers in.
    /// </summary>
    public class ItemsPanelTemplate : FrameworkTemplate
    {
    }
}
