/*
 * Labelled text input for a shop form field, exposed through IShopInputField. Callers set the
 * label, bind the text two-way and the hint one-way to properties of a source object, cap the
 * length and can switch the keyboard to numeric.
 */
namespace Yandex.Money.WP.View.Controls
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Input;
  using Behaviors;
  using Interfaces;

  public partial class ShopInputControl : IShopInputField
  {
    public ShopInputControl()
    {
      InitializeComponent();
    }

    public static readonly DependencyProperty HintProperty = DependencyProperty.Register(
                                                                                 "Hint",
                                                                                 typeof(string),
                                                                                 typeof(ShopInputControl),
                                                                                 new PropertyMetadata(string.Empty,
                                                                                                      ShowHintCallback));

    /// <summary>
    /// Copies the new Hint into the HintText element, and skips the assignment when the text
    /// already matches.
    /// </summary>
    private static void ShowHintCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var inputControl = d as ShopInputControl;
      if (inputControl == null || inputControl.HintText.Text == (string)e.NewValue)
        return;
      inputControl.HintText.Text = (string)e.NewValue;
    }


    public string Hint
    {
      get { return (string)GetValue(HintProperty); }
      set { SetValue(HintProperty, value); }
    }

    private bool _isNumeric;

    /// <summary>
    /// Only a change to true has an effect: it installs a Number input scope on InputBox. Setting
    /// false afterwards stores the flag but leaves any installed input scope in place.
    /// </summary>
    public bool IsNumeric
    {
      get
      {
        return _isNumeric;
      }
      set
      {
        if (value == _isNumeric)
          return;
        _isNumeric = value;
        if (!_isNumeric)
          return;
        InputBox.InputScope = new InputScope();
        InputBox.InputScope.Names.Add(new InputScopeName{NameValue = InputScopeNameValue.Number} );
      }
    }

    public void SetLabel(string value)
    {
      Label.Text = value;
    }

    /// <summary>
    /// Binds InputBox text two-way to propertyName on source, then attaches an
    /// UpdateTextBindingOnPropertyChangedBehavior to InputBox. Each call attaches a new behavior
    /// instance.
    /// </summary>
    public void BindValue(object source, string propertyName)
    {
      InputBox.SetBinding(TextBox.TextProperty, new Binding
                                                  {
                                                    Source = source,
                                                    Path = new PropertyPath(propertyName),
                                                    Mode = BindingMode.TwoWay
                                                  });

      new UpdateTextBindingOnPropertyChangedBehavior().Attach(InputBox);
    }

    /// <summary>
    /// Binds the Hint dependency property one-way, so changes in the source reach HintText through
    /// ShowHintCallback.
    /// </summary>
    public void BindHint(object source, string propertyName)
    {
      SetBinding(HintProperty, new Binding
                               {
                                 Source = source,
                                 Path = new PropertyPath(propertyName),
                                 Mode = BindingMode.OneWay
                               });
    }

    /// <summary>
    /// A zero or negative maxLength is ignored, and InputBox keeps its current MaxLength.
    /// </summary>
    public void MaxLength(int maxLength)
    {
      if (maxLength > 0)
        InputBox.MaxLength = maxLength;
    }
  }
}
