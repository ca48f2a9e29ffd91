/*
 * Internal callback through which a request reports the earliest time for a next request.
 */
namespace Yandex.Money.API.Methods
{
	internal delegate void NextPossibleRequestTimeHandler(object sender, NextPossibleRequestTimeEventArgs args);
}
