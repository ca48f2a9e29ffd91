/*
 * Implements a shop-form currency field: SetLabel writes the caption text, and BindTo ties the
 * input box's sum to a named property of a form field.
 */
namespace Yandex.Money.WP.View.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using Yandex.Money.API;
    using Yandex.Money.WP.Converters;
    using Yandex.Money.WP.View.Controls.Interfaces;

    public partial class ShopInputCurrencyControl : IShopInputCurrencyField
    {
        public ShopInputCurrencyControl()
        {
            InitializeComponent();
        }

        public void SetLabel(string value)
        {
            Label.Text = value;
        }

        public void BindTo(XformInputField source, string propertyName)
        {
            // TwoWay pushes each edited sum back into the source property, with TextToSumConverter
            // translating between the source value and the box's sum in both directions.
            var myBinding = new Binding
                {
                    Source = source,
                    Path = new PropertyPath(propertyName),
                    Converter = new TextToSumConverter(),
                    Mode = BindingMode.TwoWay
                };
            InputBox.SetBinding(SumBox.SumProperty, myBinding);
        }
    }
}
