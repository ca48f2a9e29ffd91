/*
 * Public callback signature whose YmRequestCompletedEventArgs carry a Result or an Error.
 */
namespace Yandex.Money.API.Methods
{
	public delegate void YmRequestCompletedHandler(object sender, YmRequestCompletedEventArgs args);
}
