using System;
using System.Linq;
using System.Windows.Threading;
using Stubs.Servers;
using Yandex.Money.API;
using Yandex.Money.API.DTO;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Account;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.API.Methods.PaymentAuthorization;
using Yandex.Money.API.Methods.Payments;
using Yandex.Money.API.Net;

/// <summary>
/// The wallet API client (004) against the stand-in server: signs in as the demo account and runs each job once.
/// </summary>
public static class ApiExample
{
    private static YandexMoneyClient _client;

    public static int Run(string[] args)
    {
        using (var server = StandInServer.Start())
        {
            server.UseAsProxy();
            var hosts = new RealYandexMoneyHostsProvider();
            _client = new YandexMoneyClient(hosts, new HttpWebRequestPostWebClientFactory(), new HttpWebRequestPostWebClientFactory(), new PassportSessionManager(hosts));

            Console.WriteLine("login with a wrong password: " + Login("demo", "wrong").Status);
            Console.WriteLine("login: " + Login("demo", "demo-password").Status);
            var info = Call(new AccountInfoRequest<AccountInfoResponse>());
            Console.WriteLine("account: " + info.AccountId + ", " + info.Sum + " " + info.Currency + ", protected incoming: " + info.InProtectedNotifications);
            Console.WriteLine("phones: " + string.Join(", ", Call(new AccountPhonesRequest<AccountPhonesResponse>()).AccountPhones));
            Console.WriteLine("avatar url: '" + Call(new AvataUrlRequest<AvatarUrlResponse>()).Url + "'");
            var history = Call(new OperationsHistoryRequest<OperationsHistoryResponse>());
            Console.WriteLine("history (" + history.RecordsCount + "):");
            foreach (var op in history.History)
                Console.WriteLine("  " + op);
            var favourite = Call(new FavoritesRequest<OperationsHistoryResponse>()).History.First();
            Console.WriteLine("favourites: " + favourite.Description);
            Console.WriteLine("details:\n" + Call(new OperationDetailsRequest<OperationDetailsResponse>(favourite.PaymentId.ToString())).OperationDetails);
            Console.WriteLine("favourite off: " + Call(new FavoritePaymentRequest<FavoritePaymentResponse>(favourite.PaymentId.ToString(), false)).ResultCode);
            var incoming = Call(new IncomingsRequest<OperationsHistoryResponse>(OperationStatus.Incompleted)).History.First();
            Console.WriteLine("receive protected payment " + incoming.Sum + " with code 1234: "
                + Call(new ReceiveProtectedPaymentRequest<ReceiveProtectedPaymentResponse>(incoming.PaymentId.ToString(), "1234")).ResultCode);
            Console.WriteLine("payment authorisation asks: " + Call(new PaymentAuthorizationRequest<PaymentAuthorizationResponse>()).Challenge.Text);
            Console.WriteLine("payment authorisation: " + Call(new PaymentAuthorizationRequest<PaymentAuthorizationResponse>("pay-password", null, null, null, null)).ResultCode
                + ", authenticated for payments: " + _client.IsAuthenticatedForPayments);

            Console.WriteLine("categories: " + string.Join(", ", Call(new CategoriesRequest<CategoriesResponse>()).Categories.Select(c => c.Description)));
            Console.WriteLine("shops of category 3: " + string.Join(", ", Call(new ShopsRequest<ShopsResponse>(3, null)).Shops.Select(s => s.ShopName)));
            var form = Call(new ShowcaseParametersRequest<ShowcaseParametersResponse>(7001)).Showcase.XForm;
            form.Fields.OfType<XformSelect1Field>().Single().SetDefaultSelection();
            Console.WriteLine("showcase 7001 values: " + string.Join(", ", form.GetAllValues().Select(v => v.Key + "=" + v.Value)));
            var shopPayment = Pay(Call(new PaymentToShopCreateRequest<PaymentCreateResponse>(form.GetAllValues())).RequestId);
            var pin = shopPayment.Params.Single(p => p.Type == SuccessPaymentValueTypes.Url);
            Console.WriteLine("shop paid: " + shopPayment.Title + " " + shopPayment.Sum + ", visual PIN: " + Call(new VisualPinRequest<VisualPinResponse>(pin.Uri)).Bytes.Length + " bytes of JPEG");
            Console.WriteLine("receiver 41001000000002: " + Call(new DirectPaymentReceiverInfoRequest<DirectPaymentReceiverInfoResponse>("41001000000002")).ReceiverStatus);
            var p2p = new DirectPaymentParams { Payee = "41001000000002", Sum = 100m, ShortDescription = "Подарок", UseProtection = true, ProtectionCode = 7777, ProtectionPeriod = 3 };
            Console.WriteLine("protected transfer: " + Pay(Call(new DirectPaymentCreateRequest<PaymentCreateResponse>(p2p)).RequestId).SubTitle);
            var outgoing = Call(new OutgoingsRequest<OperationsHistoryResponse>()).History.First();
            Console.WriteLine("repeat params: " + Call(new RepeatPaymentParamsRequest<RepeatDirectPaymentParamsResponse>(outgoing.PaymentId)).PaymentParams.Payee);
            Console.WriteLine("balance now: " + Call(new AccountInfoRequest<AccountInfoResponse>()).Sum);
            _client.Logout();
            Console.WriteLine("friend takes it with code 7777: " + Login("friend", "friend-password").Status + ", "
                + Call(new ReceiveProtectedPaymentRequest<ReceiveProtectedPaymentResponse>(Call(new IncomingsRequest<OperationsHistoryResponse>(OperationStatus.Incompleted)).History.First().PaymentId.ToString(), "7777")).ResultCode
                + ", friend's balance " + Call(new AccountInfoRequest<AccountInfoResponse>()).Sum);
        }
        return 0;
    }

    private static SuccessInfo Pay(string requestId)
    {
        var confirm = Call(new PaymentConfirmRequest<PaymentConfirmResponse>(requestId));
        Console.WriteLine("confirm: " + confirm.Contract);
        // Every payment asks for the payment password.
        var answer = new ChallengeResult { Type = confirm.Challenge.Type, Password = "pay-password" };
        var process = Call(new ProcessPaymentRequest<ProcessPaymentResponse>(requestId, answer, confirm.MoneySourceList[0], ""));
        Console.WriteLine("process: " + process.ResultCode);
        return Call(new SuccessPaymentInfoRequest<SuccessPaymentInfoResponse>(requestId)).SuccessInfo;
    }

    private static PassportAuthorizationError Login(string login, string password)
    {
        PassportAuthorizationError result = null;
        LoginCompletedHandler handler = (s, e) => result = e;
        _client.LoginCompleted += handler;
        _client.LoginAsync(login, password, null, "", false);
        Dispatcher.RunPending(TimeSpan.FromMilliseconds(20), TimeSpan.FromSeconds(30), () => result == null);
        _client.LoginCompleted -= handler;
        return result;
    }

    private static T Call<T>(YmRequest<T> request) where T : YmResponse, new()
    {
        YmRequestCompletedEventArgs result = null;
        request.CallBackHandler = (s, e) => result = e;
        _client.PerformRequest(request);
        Dispatcher.RunPending(TimeSpan.FromMilliseconds(20), TimeSpan.FromSeconds(30), () => result == null);
        if (result.Error != null)
            throw result.Error;
        return (T)result.Result;
    }
}
