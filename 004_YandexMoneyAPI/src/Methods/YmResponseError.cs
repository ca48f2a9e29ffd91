namespace Yandex.Money.API.Methods
{
    /// <summary>
    /// Error code and message pair with no behaviour of its own.
    /// </summary>
    public class YmResponseError
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
