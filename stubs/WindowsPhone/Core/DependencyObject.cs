// Stand-in for Silverlight for Windows Phone: the property system (System.Windows.DependencyObject and DependencyProperty).
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// Called when a dependency property's value changes.
    /// </summary>
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    /// <summary>
    /// Default value and change callback of a dependency property.
    /// </summary>
    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
            : this(defaultValue, null)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            this.DefaultValue = defaultValue;
            this.PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }

        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    /// <summary>
    /// The old and new value of a changed dependency property.
    /// </summary>
    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            this.Property = property;
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    /// <summary>
    /// A property whose value is stored per DependencyObject.
    /// </summary>
    public class DependencyProperty
    {
        private object defaultValue;
        private bool hasDefault;

        private DependencyProperty(string name, Type propertyType, PropertyMetadata metadata, bool attached)
        {
            this.Name = name;
            this.PropertyType = propertyType;
            this.Metadata = metadata;
            this.IsAttached = attached;
            if (metadata != null && metadata.DefaultValue != null)
            {
                this.defaultValue = metadata.DefaultValue;
                this.hasDefault = true;
            }
        }

        /// <summary>
        /// The ownerType argument is ignored and nothing is recorded, so the property exists only
        /// through the returned object. Silverlight registers each property with its owner type.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, typeMetadata, false);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, defaultMetadata, true);
        }

        internal string Name { get; private set; }

        internal Type PropertyType { get; private set; }

        internal PropertyMetadata Metadata { get; private set; }

        internal bool IsAttached { get; private set; }

        internal bool Inherits { get; set; }

        internal bool AffectsMeasure { get; set; }

        internal object DefaultValue
        {
            get
            {
                if (!this.hasDefault)
                {
                    this.defaultValue = this.PropertyType.IsValueType && Nullable.GetUnderlyingType(this.PropertyType) == null ? Activator.CreateInstance(this.PropertyType) : null;
                    this.hasDefault = true;
                }
                return this.defaultValue;
            }
        }
    }

    /// <summary>
    /// An object with dependency property values, change callbacks and bindings.
    /// </summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        internal Dictionary<DependencyProperty, BindingExpression> bindings;

        internal event EventHandler<DependencyPropertyChangedEventArgs> InternalPropertyChanged;

        public Dispatcher Dispatcher
        {
            get
            {
                return Dispatcher.Current;
            }
        }

        /// <summary>
        /// Neither GetValue nor SetValue checks the calling thread in this stub. Silverlight throws
        /// UnauthorizedAccessException (invalid cross-thread access) when they are called off the
        /// UI thread.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (this.values.TryGetValue(dp, out value))
            {
                return value;
            }
            if (dp.Inherits)
            {
                DependencyObject parent = this.InheritanceParent;
                if (parent != null)
                {
                    return parent.GetValue(dp);
                }
            }
            return dp.DefaultValue;
        }

        /// <summary>
        /// The value is stored without checking it against PropertyType, whereas Silverlight
        /// rejects a value of the wrong type with an ArgumentException.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            object old = this.GetValue(dp);
            this.values[dp] = value;
            this.Changed(dp, old, value, true);
        }

        internal bool HasLocalValue(DependencyProperty dp)
        {
            return this.values.ContainsKey(dp) || (this.bindings != null && this.bindings.ContainsKey(dp));
        }

        internal virtual DependencyObject InheritanceParent
        {
            get
            {
                return null;
            }
        }

        internal BindingExpression GetBinding(DependencyProperty dp)
        {
            BindingExpression expression = null;
            if (this.bindings != null)
            {
                this.bindings.TryGetValue(dp, out expression);
            }
            return expression;
        }

        internal BindingExpression SetBindingCore(DependencyProperty dp, Binding binding)
        {
            if (this.bindings == null)
            {
                this.bindings = new Dictionary<DependencyProperty, BindingExpression>();
            }
            BindingExpression old;
            if (this.bindings.TryGetValue(dp, out old))
            {
                old.Detach();
            }
            BindingExpression expression = new BindingExpression(this, dp, binding);
            this.bindings[dp] = expression;
            expression.Attach();
            return expression;
        }

        private void Changed(DependencyProperty dp, object old, object value, bool pushToSource)
        {
            if (object.Equals(old, value))
            {
                return;
            }
            DependencyPropertyChangedEventArgs args = new DependencyPropertyChangedEventArgs(dp, old, value);
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, args);
            }
            this.OnPropertyChangedInternal(args);
            if (this.InternalPropertyChanged != null)
            {
                this.InternalPropertyChanged(this, args);
            }
            if (pushToSource)
            {
                BindingExpression expression = this.GetBinding(dp);
                if (expression != null)
                {
                    expression.TargetChanged();
                }
            }
            if (dp.Inherits)
            {
                this.OnInheritedValueChanged(args);
            }
        }

        internal void InheritedChanged(DependencyProperty dp, object old)
        {
            if (!this.values.ContainsKey(dp))
            {
                this.Changed(dp, old, this.GetValue(dp), false);
            }
            else if (this.GetBinding(dp) != null)
            {
                this.GetBinding(dp).InheritanceParentChanged();
            }
        }

        internal virtual void OnPropertyChangedInternal(DependencyPropertyChangedEventArgs e)
        {
        }

        internal virtual void OnInheritedValueChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
