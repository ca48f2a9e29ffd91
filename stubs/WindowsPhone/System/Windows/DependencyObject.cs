// Stands in for Silverlight's System.Windows.DependencyObject: the property value store (local, style, inherited, default values).
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();
        readonly Dictionary<DependencyProperty, object> _styleValues = new Dictionary<DependencyProperty, object>();

        /// <summary>Bindings on this object, keyed by DependencyProperty or, for plain properties, by PropertyInfo.</summary>
        internal readonly Dictionary<object, BindingExpression> Bindings = new Dictionary<object, BindingExpression>();

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Current; }
        }

        /// <summary>The object whose values this one inherits (the element tree's parent).</summary>
        internal virtual DependencyObject InheritanceParent
        {
            get { return null; }
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (_values.TryGetValue(dp, out value) || _styleValues.TryGetValue(dp, out value))
                return value;
            if (dp.Inherits)
            {
                for (var parent = InheritanceParent; parent != null; parent = parent.InheritanceParent)
                {
                    if (parent._values.TryGetValue(dp, out value) || parent._styleValues.TryGetValue(dp, out value))
                        return value;
                }
            }
            return dp.DefaultValue;
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            BindingExpression binding;
            if (Bindings.TryGetValue(dp, out binding) && !binding.Updating)
            {
                if (binding.ParentBinding.Mode == BindingMode.TwoWay)
                {
                    SetValueCore(dp, value);
                    binding.UpdateSource();
                    return;
                }
                binding.Detach();
            }
            SetValueCore(dp, value);
        }

        public void ClearValue(DependencyProperty dp)
        {
            BindingExpression binding;
            if (Bindings.TryGetValue(dp, out binding))
                binding.Detach();
            object old = GetValue(dp);
            _values.Remove(dp);
            Changed(dp, old, GetValue(dp));
        }

        internal void SetValueCore(DependencyProperty dp, object value)
        {
            if (value == DependencyProperty.UnsetValue)
            {
                ClearValue(dp);
                return;
            }
            object old = GetValue(dp);
            _values[dp] = value;
            Changed(dp, old, value);
        }

        internal void SetStyleValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            if (value == DependencyProperty.UnsetValue)
                _styleValues.Remove(dp);
            else
                _styleValues[dp] = value;
            Changed(dp, old, GetValue(dp));
        }

        void Changed(DependencyProperty dp, object oldValue, object newValue)
        {
            if (Equals(oldValue, newValue))
                return;
            var args = new DependencyPropertyChangedEventArgs(dp, oldValue, newValue);
            if (dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, args);
            OnValueChanged(args);
            var listeners = ValueChangedListeners;
            if (listeners != null)
                listeners(this, args);
        }

        /// <summary>Bindings whose source is this object listen here.</summary>
        internal event Action<DependencyObject, DependencyPropertyChangedEventArgs> ValueChangedListeners;

        /// <summary>Lets stand-in elements react to their own properties (events, tree changes).</summary>
        internal virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
