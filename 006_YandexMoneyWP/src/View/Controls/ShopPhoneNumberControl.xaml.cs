/*
 * Pairs two text boxes, country code and number, into a phone-number field whose texts are bound
 * at run time to properties named by the caller. The constructor sets telephone input scopes so
 * the phone shows a keyboard suited to each box. Callers then bind each box with BindCode and
 * BindNumber and may cap their lengths.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Yandex.Money.WP.View.Behaviors;
using Yandex.Money.WP.View.Controls.Interfaces;

namespace Yandex.Money.WP.View.Controls
{
    public partial class ShopPhoneNumberControl : UserControl, IShopPhoneNumberField
    {
        public ShopPhoneNumberControl()
        {
            InitializeComponent();

            Code.InputScope = new InputScope();
            Code.InputScope.Names.Add(new InputScopeName { NameValue = InputScopeNameValue.TelephoneCountryCode });

            PhoneNumber.InputScope = new InputScope();
            PhoneNumber.InputScope.Names.Add(new InputScopeName { NameValue = InputScopeNameValue.TelephoneNumber });
        }


        #region IShopPhoneNumberField

        public void BindCode(object source, string propertyName)
        {
            // TwoWay lets edits in the box flow back into the source property, which is resolved
            // by the name passed in.
            Code.SetBinding(
                    TextBox.TextProperty,
                    new System.Windows.Data.Binding
                    {
                        Source = source,
                        Path = new System.Windows.PropertyPath(propertyName),
                        Mode = System.Windows.Data.BindingMode.TwoWay
                    });
            // A new behavior instance is attached to the code box on each call.
            new UpdateTextBindingOnPropertyChangedBehavior().Attach(Code);
        }


        public void BindNumber(object source, string propertyName)
        {
            PhoneNumber.SetBinding(
                    TextBox.TextProperty,
                    new System.Windows.Data.Binding
                    {
                        Source = source,
                        Path = new System.Windows.PropertyPath(propertyName),
                        Mode = System.Windows.Data.BindingMode.TwoWay
                    });
            new UpdateTextBindingOnPropertyChangedBehavior().Attach(PhoneNumber);
        }


        public void MaxCodeLength(int maxLength)
        {
            // Zero or negative lengths are ignored and the current limit stays in place. For
            // example, MaxCodeLength(3) limits the code to three characters, while
            // MaxCodeLength(0) changes nothing.
            if (maxLength > 0)
            {
                Code.MaxLength = maxLength;
            }
        }


        public void MaxNumberLength(int maxLength)
        {
            // Same rule as for the code box: only a positive value replaces the limit.
            if (maxLength > 0)
            {
                PhoneNumber.MaxLength = maxLength;
            }
        }


        #endregion
    }
}
