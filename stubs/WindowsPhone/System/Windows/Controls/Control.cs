// Stands in for Silverlight's System.Windows.Controls.Control: look properties, IsEnabled, focus and the control template.
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);

        FrameworkElement _templateRoot;

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public ControlTemplate Template
        {
            get { return (ControlTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        protected object DefaultStyleKey { get; set; }

        /// <summary>Builds the template's tree once (no layout here, so Loaded does it) and calls OnApplyTemplate.</summary>
        public bool ApplyTemplate()
        {
            if (Template == null && Style == null)
                ThemeStyles.Apply(this, DefaultStyleKey as Type);
            if (_templateRoot != null || Template == null)
                return false;
            _templateRoot = Template.LoadContent(this) as FrameworkElement;
            if (_templateRoot == null)
                return false;
            SetParent(_templateRoot, this);
            OnApplyTemplate();
            return true;
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected virtual void OnTap(GestureEventArgs e)
        {
        }

        internal override void OnTapInternal(GestureEventArgs e)
        {
            OnTap(e);
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return _templateRoot == null ? null : _templateRoot.FindName(childName) as DependencyObject;
        }

        public bool Focus()
        {
            return FocusManager.SetFocusedElement(this);
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                if (_templateRoot != null)
                    yield return _templateRoot;
                foreach (var child in base.LogicalChildren)
                    yield return child;
            }
        }
    }
}
