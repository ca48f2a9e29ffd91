/*
 * Callback signature for the event an IPostWebClient raises when a POST finishes or fails.
 */
namespace Yandex.Money.API.Net.Interfaces
{
	public delegate void UploadDataCompletedHandler(object sender, UploadDataCompletedEventArgs e);
}
