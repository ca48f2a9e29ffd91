// Stands in for Silverlight's System.Windows.Data.BindingExpression: keeps a target property in step with its source path.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    public class BindingExpression
    {
        readonly DependencyObject _target;
        readonly DependencyProperty _property;
        readonly PropertyInfo _clrProperty;
        readonly FrameworkElement _mentor;
        readonly List<Action> _unsubscribe = new List<Action>();
        object _leaf;
        PropertyInfo _leafProperty;

        internal BindingExpression(Binding binding, DependencyObject target, DependencyProperty property, PropertyInfo clrProperty, FrameworkElement mentor)
        {
            ParentBinding = binding;
            _target = target;
            _property = property;
            _clrProperty = clrProperty;
            _mentor = target as FrameworkElement ?? mentor;
        }

        public Binding ParentBinding { get; private set; }

        internal bool Updating { get; private set; }

        internal bool UsesDataContext
        {
            get { return ParentBinding.Source == null; }
        }

        Type TargetType
        {
            get { return _property != null ? _property.PropertyType : _clrProperty.PropertyType; }
        }

        internal void Attach()
        {
            BindingExpression old;
            object key = (object)_property ?? _clrProperty;
            if (_target.Bindings.TryGetValue(key, out old))
                old.Detach();
            _target.Bindings[key] = this;
            if (_mentor != null)
                _mentor.MentoredBindings.Add(this);
            Refresh();
        }

        internal void Detach()
        {
            Unsubscribe();
            _target.Bindings.Remove((object)_property ?? _clrProperty);
            if (_mentor != null)
                _mentor.MentoredBindings.Remove(this);
        }

        void Unsubscribe()
        {
            foreach (var action in _unsubscribe)
                action();
            _unsubscribe.Clear();
        }

        /// <summary>Reads the source path again and writes the result to the target.</summary>
        internal void Refresh()
        {
            Unsubscribe();
            object source = ParentBinding.Source;
            if (source == null && _mentor != null)
                // A bound DataContext reads its path from the parent's DataContext.
                source = _property == FrameworkElement.DataContextProperty && _mentor.Parent is FrameworkElement ? ((FrameworkElement)_mentor.Parent).DataContext : _mentor.DataContext;
            _leaf = null;
            _leafProperty = null;

            object value = source;
            bool resolved = source != null;
            string path = ParentBinding.Path == null ? "" : ParentBinding.Path.Path;
            if (resolved && path.Length > 0 && path != ".")
            {
                string[] parts = path.Split('.');
                for (int i = 0; i < parts.Length && resolved; i++)
                {
                    Listen(value, parts[i]);
                    var property = XamlLoader.FindProperty(value.GetType(), parts[i]);
                    if (property == null)
                    {
                        resolved = false;
                        break;
                    }
                    _leaf = value;
                    _leafProperty = property;
                    value = property.GetValue(value, null);
                    if (value == null && i < parts.Length - 1)
                        resolved = false;
                }
            }
            if (!resolved)
            {
                SetTarget(_property != null ? _property.DefaultValue : null);
                return;
            }
            if (ParentBinding.Converter != null)
                value = ParentBinding.Converter.Convert(value, TargetType, ParentBinding.ConverterParameter, CultureInfo.CurrentCulture);
            SetTarget(XamlValues.ConvertTo(value, TargetType));
        }

        void SetTarget(object value)
        {
            Updating = true;
            try
            {
                if (_property != null)
                    _target.SetValueCore(_property, value ?? (_property.PropertyType.IsValueType ? _property.DefaultValue : null));
                else if (value != null || !_clrProperty.PropertyType.IsValueType)
                    _clrProperty.SetValue(_target, value, null);
            }
            finally
            {
                Updating = false;
            }
        }

        void Listen(object item, string name)
        {
            var notifying = item as INotifyPropertyChanged;
            if (notifying != null)
            {
                PropertyChangedEventHandler handler = (s, e) =>
                {
                    if (!Updating && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name))
                        Refresh();
                };
                notifying.PropertyChanged += handler;
                _unsubscribe.Add(() => notifying.PropertyChanged -= handler);
            }
            var dependencyObject = item as DependencyObject;
            if (dependencyObject != null)
            {
                Action<DependencyObject, DependencyPropertyChangedEventArgs> handler = (s, e) =>
                {
                    if (!Updating && e.Property.Name == name)
                        Refresh();
                };
                dependencyObject.ValueChangedListeners += handler;
                _unsubscribe.Add(() => dependencyObject.ValueChangedListeners -= handler);
            }
        }

        /// <summary>Writes the target's value back to the source (two-way bindings).</summary>
        public void UpdateSource()
        {
            if (_leafProperty == null || !_leafProperty.CanWrite || Updating)
                return;
            object value = _property != null ? _target.GetValue(_property) : _clrProperty.GetValue(_target, null);
            if (ParentBinding.Converter != null)
                value = ParentBinding.Converter.ConvertBack(value, _leafProperty.PropertyType, ParentBinding.ConverterParameter, CultureInfo.CurrentCulture);
            try
            {
                value = XamlValues.ConvertTo(value, _leafProperty.PropertyType);
            }
            catch (Exception)
            {
                return;
            }
            Updating = true;
            try
            {
                _leafProperty.SetValue(_leaf, value, null);
            }
            finally
            {
                Updating = false;
            }
        }
    }
}
