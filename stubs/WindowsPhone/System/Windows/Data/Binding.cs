// Stands in for Silverlight's System.Windows.Data.Binding: what a target property is bound to.
namespace System.Windows.Data
{
    public class Binding
    {
        public Binding()
        {
            Mode = BindingMode.OneWay;
        }

        public Binding(string path) : this()
        {
            Path = new PropertyPath(path);
        }

        public PropertyPath Path { get; set; }

        public BindingMode Mode { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public object Source { get; set; }
    }
}
