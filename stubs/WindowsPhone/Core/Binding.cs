// Stand-in for Silverlight for Windows Phone: System.Windows.Data (Binding, BindingExpression, IValueConverter).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;

namespace System.Windows.Data
{
    /// <summary>
    /// Direction of a binding.
    /// </summary>
    public enum BindingMode
    {
        OneWay = 1,
        OneTime = 2,
        TwoWay = 3,
    }

    /// <summary>
    /// Converts a bound value on its way to the target and back.
    /// </summary>
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// Describes a binding: a dotted path from Source (or the target's DataContext), its mode and converter.
    /// </summary>
    public class Binding
    {
        /// <summary>
        /// Only Path, Source, Mode, Converter and ConverterParameter exist here. Silverlight's
        /// Binding also has ElementName, RelativeSource and ConverterCulture, among others.
        /// </summary>
        public Binding()
        {
            this.Mode = BindingMode.OneWay;
        }

        public Binding(string path)
            : this()
        {
            this.Path = new PropertyPath(path);
        }

        public PropertyPath Path { get; set; }

        public object Source { get; set; }

        public BindingMode Mode { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

    }

    /// <summary>
    /// A binding applied to one property of one object: follows INotifyPropertyChanged (and dependency
    /// property changes) on each step of the path and the target's DataContext.
    /// </summary>
    public class BindingExpression
    {
        private readonly DependencyObject target;
        private readonly DependencyProperty property;
        private readonly Binding binding;
        private readonly string[] steps;
        private readonly List<object> observed = new List<object>();
        private object leaf;
        private string leafName;
        private bool updatingTarget;
        private bool updatingSource;
        private bool attached;

        internal BindingExpression(DependencyObject target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
            string path = binding.Path == null ? string.Empty : binding.Path.Path;
            if (path == null || path.Trim() == "." || path.Trim().Length == 0)
            {
                this.steps = new string[0];
            }
            else
            {
                // Paths are split on dots only, and each step must name a public property without
                // index parameters. A path such as Items[0] or (Grid.Row) therefore resolves to
                // nothing, and the target gets the property's default value. Silverlight's
                // PropertyPath accepts indexers and attached properties.
                this.steps = path.Trim().Split('.');
            }
        }

        public Binding ParentBinding
        {
            get { return this.binding; }
        }

        internal void Attach()
        {
            this.attached = true;
            if (this.binding.Source == null)
            {
                this.target.InternalPropertyChanged += this.Target_PropertyChanged;
            }
            this.Refresh();
        }

        internal void Detach()
        {
            this.attached = false;
            this.target.InternalPropertyChanged -= this.Target_PropertyChanged;
            this.Unobserve();
        }

        public void UpdateSource()
        {
            if (this.leaf == null || this.leafName == null || this.updatingTarget)
            {
                return;
            }
            PropertyInfo info = FindProperty(this.leaf.GetType(), this.leafName);
            if (info == null || !info.CanWrite)
            {
                return;
            }
            object value = this.target.GetValue(this.property);
            if (this.binding.Converter != null)
            {
                value = this.binding.Converter.ConvertBack(value, info.PropertyType, this.binding.ConverterParameter, CultureInfo.CurrentCulture);
            }
            value = ConvertTo(value, info.PropertyType);
            this.updatingSource = true;
            try
            {
                info.SetValue(this.leaf, value, null);
            }
            finally
            {
                this.updatingSource = false;
            }
        }

        internal void TargetChanged()
        {
            if (this.updatingTarget || this.binding.Mode != BindingMode.TwoWay)
            {
                return;
            }
            if (this.target is TextBox && this.property == TextBox.TextProperty)
            {
                return;
            }
            this.UpdateSource();
        }

        internal void InheritanceParentChanged()
        {
            if (this.binding.Source == null)
            {
                this.Refresh();
            }
        }

        private object ResolveSource()
        {
            if (this.binding.Source != null)
            {
                return this.binding.Source;
            }
            if (this.property == FrameworkElement.DataContextProperty)
            {
                DependencyObject parent = this.target.InheritanceParent;
                return parent == null ? null : parent.GetValue(FrameworkElement.DataContextProperty);
            }
            return this.target.GetValue(FrameworkElement.DataContextProperty);
        }

        private void Refresh()
        {
            if (!this.attached)
            {
                return;
            }
            this.Unobserve();
            object current = this.ResolveSource();
            bool found = current != null || this.steps.Length == 0;
            this.leaf = null;
            this.leafName = null;
            for (int i = 0; i < this.steps.Length && current != null; i++)
            {
                if (this.binding.Mode != BindingMode.OneTime)
                {
                    this.Observe(current);
                }
                if (i == this.steps.Length - 1)
                {
                    this.leaf = current;
                    this.leafName = this.steps[i];
                }
                PropertyInfo info = FindProperty(current.GetType(), this.steps[i]);
                if (info == null)
                {
                    found = false;
                    current = null;
                    break;
                }
                current = info.GetValue(current, null);
                found = i < this.steps.Length - 1 ? current != null : true;
            }
            object value = this.property.DefaultValue;
            if (found)
            {
                value = current;
                if (this.binding.Converter != null)
                {
                    // Converters get CultureInfo.CurrentCulture, here and in UpdateSource.
                    // Silverlight passes ConverterCulture when it is set, and otherwise the
                    // culture of the element's Language, which defaults to en-US.
                    value = this.binding.Converter.Convert(value, this.property.PropertyType, this.binding.ConverterParameter, CultureInfo.CurrentCulture);
                }
                value = ConvertTo(value, this.property.PropertyType);
            }
            this.updatingTarget = true;
            try
            {
                this.target.SetValue(this.property, value);
            }
            finally
            {
                this.updatingTarget = false;
            }
        }

        private void Observe(object source)
        {
            INotifyPropertyChanged notifying = source as INotifyPropertyChanged;
            if (notifying != null)
            {
                notifying.PropertyChanged += this.Source_PropertyChanged;
            }
            DependencyObject dependencyObject = source as DependencyObject;
            if (dependencyObject != null)
            {
                dependencyObject.InternalPropertyChanged += this.SourceDependency_PropertyChanged;
            }
            this.observed.Add(source);
        }

        private void Unobserve()
        {
            foreach (object source in this.observed)
            {
                INotifyPropertyChanged notifying = source as INotifyPropertyChanged;
                if (notifying != null)
                {
                    notifying.PropertyChanged -= this.Source_PropertyChanged;
                }
                DependencyObject dependencyObject = source as DependencyObject;
                if (dependencyObject != null)
                {
                    dependencyObject.InternalPropertyChanged -= this.SourceDependency_PropertyChanged;
                }
            }
            this.observed.Clear();
        }

        private bool IsOnPath(object sender, string name)
        {
            int index = this.observed.IndexOf(sender);
            return index >= 0 && (string.IsNullOrEmpty(name) || this.steps[index] == name);
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.updatingSource && this.IsOnPath(sender, e.PropertyName))
            {
                this.Refresh();
            }
        }

        private void SourceDependency_PropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.updatingSource && this.IsOnPath(sender, e.Property.Name))
            {
                this.Refresh();
            }
        }

        private void Target_PropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == FrameworkElement.DataContextProperty && this.property != FrameworkElement.DataContextProperty)
            {
                this.Refresh();
            }
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type current = type; current != null; current = current.BaseType)
            {
                PropertyInfo info = current.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (info != null && info.GetIndexParameters().Length == 0)
                {
                    return info;
                }
            }
            return null;
        }

        internal static object ConvertTo(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                type = underlying;
            }
            if (type == typeof(string))
            {
                return value.ToString();
            }
            if (type.IsEnum)
            {
                return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            return value;
        }
    }
}
