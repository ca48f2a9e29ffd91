// Stands in for Silverlight's System.Windows.Input.InputScopeNameValue (the scopes the code names).
namespace System.Windows.Input
{
    public enum InputScopeNameValue
    {
        Default = 0,
        Number = 29,
        TelephoneNumber = 32,
        TelephoneCountryCode = 33,
        Search = 51
    }
}
