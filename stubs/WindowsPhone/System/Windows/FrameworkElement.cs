// Stands in for Silverlight's System.Windows.FrameworkElement: names, the element tree (Parent, inherited DataContext, Loaded), resources, styles and bindings.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;

namespace System.Windows
{
    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), null);
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty FlowDirectionProperty = DependencyProperty.Register("FlowDirection", typeof(FlowDirection), typeof(FrameworkElement), null);
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));

        static FrameworkElement()
        {
            DataContextProperty.Inherits = true;
        }

        ResourceDictionary _resources;

        /// <summary>Bindings that read this element's DataContext (refreshed when it changes).</summary>
        internal readonly List<BindingExpression> MentoredBindings = new List<BindingExpression>();

        /// <summary>The x:Name table of a XAML root (the page, a user control, a template's content).</summary>
        internal Dictionary<string, object> NameScope;

        internal bool IsLoadedInTree;

        public DependencyObject Parent { get; private set; }

        internal override DependencyObject InheritanceParent
        {
            get { return Parent; }
        }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public double MaxHeight
        {
            get { return (double)GetValue(MaxHeightProperty); }
            set { SetValue(MaxHeightProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public FlowDirection FlowDirection
        {
            get { return (FlowDirection)GetValue(FlowDirectionProperty); }
            set { SetValue(FlowDirectionProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        /// <summary>No layout here: the size asked for, else 0.</summary>
        public double ActualWidth
        {
            get { return double.IsNaN(Width) ? 0 : Width; }
        }

        public double ActualHeight
        {
            get { return double.IsNaN(Height) ? 0 : Height; }
        }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        public event RoutedEventHandler Loaded;

        public event SizeChangedEventHandler SizeChanged;


        /// <summary>No layout here: nothing to update.</summary>
        public void UpdateLayout()
        {
        }

        public object FindName(string name)
        {
            for (DependencyObject scope = this; scope != null; scope = (scope as FrameworkElement)?.Parent)
            {
                var element = scope as FrameworkElement;
                object found;
                if (element != null && element.NameScope != null && element.NameScope.TryGetValue(name, out found))
                    return found;
            }
            return Descendants(this).FirstOrDefault(e => e.Name == name);
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            var expression = new BindingExpression(binding, this, dp, null, this);
            expression.Attach();
            return expression;
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            BindingExpression expression;
            return Bindings.TryGetValue(dp, out expression) ? expression : null;
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            return new Size();
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        internal override Size MeasureCore(Size availableSize)
        {
            return MeasureOverride(availableSize);
        }

        internal override void ArrangeCore(Size finalSize)
        {
            ArrangeOverride(finalSize);
        }

        /// <summary>The property that holds this element's one child (Child, Content), if it has one.</summary>
        internal virtual DependencyProperty ChildElementProperty
        {
            get { return null; }
        }

        /// <summary>The elements this one holds (children, content, child, template root).</summary>
        internal virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                var child = ChildElementProperty == null ? null : GetValue(ChildElementProperty) as FrameworkElement;
                if (child != null)
                    yield return child;
            }
        }

        internal static IEnumerable<FrameworkElement> Descendants(FrameworkElement root)
        {
            foreach (var child in root.LogicalChildren)
            {
                if (child == null)
                    continue;
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }

        /// <summary>Hooks an element under a new parent (or none): its inherited DataContext and Loaded follow.</summary>
        internal static void SetParent(object child, DependencyObject parent)
        {
            var element = child as FrameworkElement;
            if (element == null || element.Parent == parent)
                return;
            if (element.IsLoadedInTree && parent == null)
                RaiseUnloaded(element);
            element.Parent = parent;
            InheritedDataContextChanged(element);
            var parentElement = parent as FrameworkElement;
            if (parentElement != null && parentElement.IsLoadedInTree)
                RaiseLoaded(element);
        }

        internal static void DataContextChanged(FrameworkElement element)
        {
            foreach (var binding in element.MentoredBindings.ToArray())
            {
                if (binding.UsesDataContext)
                    binding.Refresh();
            }
            foreach (var child in element.LogicalChildren.ToArray())
            {
                if (child != null)
                    InheritedDataContextChanged(child);
            }
        }

        /// <summary>The parent's DataContext changed: an unset DataContext follows it, a bound one reads its path from it again.</summary>
        static void InheritedDataContextChanged(FrameworkElement element)
        {
            BindingExpression binding;
            if (element.ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue)
                DataContextChanged(element);
            else if (element.Bindings.TryGetValue(DataContextProperty, out binding))
                binding.Refresh();
        }

        /// <summary>Raises Loaded on the element and its tree (parents first); controls get their templates first.</summary>
        internal static void RaiseLoaded(FrameworkElement element)
        {
            if (element.IsLoadedInTree)
                return;
            element.IsLoadedInTree = true;
            var control = element as Control;
            if (control != null)
                control.ApplyTemplate();
            var handler = element.Loaded;
            if (handler != null)
                handler(element, new RoutedEventArgs { OriginalSource = element });
            foreach (var child in element.LogicalChildren.ToArray())
            {
                if (child != null)
                    RaiseLoaded(child);
            }
        }

        internal static void RaiseUnloaded(FrameworkElement element)
        {
            if (!element.IsLoadedInTree)
                return;
            element.IsLoadedInTree = false;
            foreach (var child in element.LogicalChildren.ToArray())
            {
                if (child != null)
                    RaiseUnloaded(child);
            }
        }

        internal override void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == DataContextProperty)
                DataContextChanged(this);
            else if (e.Property == StyleProperty)
            {
                Style.Apply(this, e.OldValue as Style, false);
                Style.Apply(this, e.NewValue as Style, true);
            }
            else if (e.Property == ChildElementProperty)
            {
                SetParent(e.OldValue, null);
                SetParent(e.NewValue, this);
            }
        }
    }
}
