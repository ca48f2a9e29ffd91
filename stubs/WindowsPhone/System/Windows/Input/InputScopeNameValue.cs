// Stands in for Silverlight's System.Windows.Input.InputScopeNameValue.
namespace System.Windows.Input
{
    public enum InputScopeNameValue
    {
        Default = 0, Url = 1, FullFilePath = 2, FileName = 3, EmailUserName = 4, EmailSmtpAddress = 5, LogOnName = 6,
        PersonalFullName = 7, AlphanumericHalfWidth = 40, Number = 29, TelephoneNumber = 32, TelephoneCountryCode = 33,
        TelephoneAreaCode = 34, TelephoneLocalNumber = 35, Digits = 28, CurrencyAmount = 20, Password = 31, Text = 49,
        Chat = 50, Search = 51, NameOrPhoneNumber = 52, EmailNameOrAddress = 53, Maps = 55, NumericPassword = 56
    }
}
