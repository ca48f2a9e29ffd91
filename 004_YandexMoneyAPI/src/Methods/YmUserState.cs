/*
 * Six user states numbered implicitly from Unknown (0) to NoAccount (5).
 */
namespace Yandex.Money.API.Methods
{
    public enum YmUserState
    {
        Unknown,
        Ok,
        NoAuth,
        NoSauth,
        NoHttps,
        NoAccount
    }
}
