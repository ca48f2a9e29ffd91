// Stand-in for the wallet API hosts (account, history, shops, payments), answering from the Wallet's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace Stubs.Servers
{
    public sealed class MoneyService : IStandInService
    {
        private const string Time = "yyyy-MM-ddTHH:mm:ss";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly string[] Transport = { "platform", "version", "deviceId" };
        private readonly Wallet _wallet;

        public MoneyService(StandInServer server)
        {
            _wallet = server.Wallet;
        }

        public IEnumerable<string> Hosts
        {
            get { return new[] { "money.yandex.ru", "sp-money.yandex.ru" }; }
        }

        private sealed class Call
        {
            public HttpContext Context;
            public IFormCollection Form;
            public Wallet.Account Account;
            public bool PaymentsAuthorized;
            public string this[string name] { get { return Form[name].ToString(); } }
        }

        public async Task HandleAsync(HttpContext context)
        {
            var path = context.Request.Path.Value ?? "";
            var call = new Call { Context = context, Form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty };
            string session, secure, login;
            context.Request.Cookies.TryGetValue("Session_id", out session);
            context.Request.Cookies.TryGetValue("Secure_session_id", out secure);
            lock (_wallet.Sync)
            {
                if (session != null && _wallet.Sessions.TryGetValue(session, out login))
                    call.Account = _wallet.FindAccount(login);
                call.PaymentsAuthorized = call.Account != null && secure != null && _wallet.PaymentSessions.TryGetValue(secure, out login) && login == call.Account.Login;
            }
            if (path == "/avatar")
            {
                byte[] avatar;
                lock (_wallet.Sync)
                    avatar = _wallet.FindAccount(context.Request.Query["account"])?.Avatar;
                await WalletXml.WriteImage(context, avatar, "image/jpeg");
                return;
            }
            if (path == "/get-vpin.xml")
            {
                string pin;
                lock (_wallet.Sync)
                    _wallet.Pins.TryGetValue(call["pinCode"], out pin);
                await WalletXml.WriteImage(context, pin == null ? null : DigitsImage.Jpeg(pin), "image/jpg");
                return;
            }
            if (path == "/direct-payment.xml")
            {
                string answer;
                lock (_wallet.Sync)
                    answer = ReceiverStatus(call);
                await WalletXml.WriteText(context, answer);
                return;
            }
            const string api = "/internal/mobile-api/";
            if (!path.StartsWith(api) || !path.EndsWith(".xml"))
            {
                context.Response.StatusCode = 404;
                return;
            }
            if (call.Account == null)
            {
                await WalletXml.Write(context, false, 0, "notAuthorized", null, null);
                return;
            }
            Task reply;
            lock (_wallet.Sync)
                reply = Api(call, path.Substring(api.Length, path.Length - api.Length - 4));
            await reply;
        }

        private Task Ok(Call call, object result, params object[] response)
        {
            return WalletXml.Write(call.Context, true, call.Account.RequestDelay, "success", null, result, response);
        }

        private Task Fail(Call call, string action, string code, string text)
        {
            return WalletXml.Write(call.Context, true, call.Account.RequestDelay, "userError", action, WalletXml.Error(code, text));
        }

        private Task Api(Call call, string method)
        {
            var me = call.Account;
            switch (method)
            {
                case "account-info":
                    return Ok(call, null, new XElement("account-id", me.Number), new XElement("account-sum", Sum(me.Balance)),
                        new XElement("account-currency", me.Currency), new XElement("identification", me.Identified ? "true" : "false"),
                        new XElement("in-protected-notifications", Mine(me).Count(o => o.Incoming && o.Protected && o.Status == "incompleted")),
                        new XElement("login", me.Login), new XElement("bindings"));
                case "account-phones":
                    return Ok(call, null, new XElement("account-id", me.Number), me.Phones.Select(p => new XElement("account-phone", p)));
                case "get-user-image":
                    return Ok(call, null, new XElement("image-url", me.Avatar == null ? "" : "https://money.yandex.ru/avatar?account=" + me.Number));
                case "set-user-image":
                    if (string.IsNullOrEmpty(call["image"]))
                        return Fail(call, "correct", "image-missing", "Нет изображения");
                    me.Avatar = Convert.FromBase64String(call["image"]);
                    return Ok(call, null);
                case "account-history":
                    return History(call, Mine(me));
                case "account-history-depositions":
                    return History(call, Mine(me).Where(o => o.Incoming && o.Status == "success"), true);
                case "account-history-payments":
                    return History(call, Mine(me).Where(o => !o.Incoming), true);
                case "account-history-favorite-payments":
                    return History(call, Mine(me).Where(o => !o.Incoming && o.Favorite));
                case "account-history-in-protected-payments":
                    int year, month;
                    var status = call["operation-status"];
                    var hasYear = int.TryParse(call["year"], out year);
                    var hasMonth = int.TryParse(call["month"], out month);
                    return History(call, Mine(me).Where(o => o.Incoming && o.Protected && (status == "" || o.Status == status)
                        && (!hasYear || o.Time.Year == year) && (!hasMonth || o.Time.Month == month)));
            }
            var op = Mine(me).FirstOrDefault(o => o.Id.ToString(Inv) == call["payment-id"]);
            switch (method)
            {
                case "account-operation":
                    if (op == null)
                        return Fail(call, "correct", "payment-not-found", "Операция не найдена");
                    return Ok(call, new XElement("operation", new XElement("operation-id", op.Id), new XElement("payer-account-key", op.Payer),
                        new XElement("payee-account-key", op.Payee ?? ""), new XElement("description", op.Description), new XElement("comment", op.Comment ?? ""),
                        new XElement("operation-sum", Sum(op.Sum)), new XElement("time", op.Time.ToString(Time, Inv)), op.Scid == null ? null : new XElement("scid", op.Scid),
                        new XElement("repeat", Repeatable(op) ? "true" : "false"), new XElement("is-favorite", op.Favorite ? "true" : "false")));
                case "favorite-payment":
                    if (op == null || op.Incoming)
                        return Fail(call, "correct", "payment-not-found", "Операция не найдена");
                    op.Favorite = call["is-favorite"] == "true";
                    return Ok(call, null);
                case "recover-incoming-payment":
                case "cancel-incoming-payment":
                    if (op == null || !op.Incoming || !op.Protected || op.Status != "incompleted")
                        return Fail(call, "correct", "payment-not-found", "Нет такого платежа с протекцией");
                    var payer = _wallet.FindAccount(op.Payer);
                    if (method == "recover-incoming-payment")
                    {
                        int code;
                        if (!int.TryParse(call["protection-code"], out code) || code != int.Parse(op.ProtectionCode))
                            return Fail(call, "correct", "invalid-protection-code", "Неверный код протекции");
                        me.Balance += op.Sum;
                        op.Status = op.Counterpart.Status = "success";
                    }
                    else
                    {
                        payer.Balance += op.Counterpart.Sum;
                        op.Status = op.Counterpart.Status = "cancelled";
                    }
                    return Ok(call, null);
                case "get-repeat-payment-params":
                    if (op == null || !Repeatable(op))
                        return Fail(call, "correct", "payment-not-found", "Операция не найдена");
                    return Ok(call, null, new XElement("payment-params", op.Params.Select(p => new XElement(p.Key, p.Value))));
            }
            return Payments(call, method);
        }

        private Task Payments(Call call, string method)
        {
            var me = call.Account;
            Wallet.PaymentRequest pr;
            _wallet.Requests.TryGetValue(call["request-id"], out pr);
            if (pr != null && pr.Payer != me.Number)
                pr = null;
            switch (method)
            {
                case "mart-categories":
                    return Ok(call, null, new XElement("categories", _wallet.Categories.Select(c => new XElement("category", new XAttribute("id", c.Key), c.Value))));
                case "category-marts":
                    int category;
                    DateTime since;
                    var hasCategory = int.TryParse(call["category-id"], out category);
                    var hasSince = DateTime.TryParseExact(call["last-update-time"], "yyyy-MM-dd HH:mm:ss", Inv, DateTimeStyles.None, out since);
                    return Ok(call, null, new XElement("marts", _wallet.Shops
                        .Where(s => s.Categories.Length > 0 && (!hasCategory || s.Categories.Contains(category)) && (!hasSince || s.LastUpdate > since) && (hasSince || !s.Deleted))
                        .Select(s => new XElement("mart", new XAttribute("scid", s.Scid),
                            s.Categories.Select((c, i) => new XAttribute("category" + (i + 1), c)),
                            new XAttribute("last-update-time", s.LastUpdate.ToString("yyyy-MM-dd HH:mm:ss", Inv)), new XAttribute("tags", s.Tags),
                            new XAttribute("weight", s.Weight), new XAttribute("deleted", s.Deleted ? "true" : "false"), s.Name))));
                case "get-showcase":
                    var shop = _wallet.Shops.FirstOrDefault(s => s.Scid.ToString(Inv) == call["scid"]);
                    if (shop == null)
                        return Fail(call, "correct", "illegal-scid", "Магазин не найден");
                    return Ok(call, null, new XElement("xforms", new XElement("input", new XAttribute("bind", "scid"), new XAttribute("state", "hidden"), new XAttribute("value", shop.Scid)),
                            shop.Fields.Select(XForm)), new XElement("name", shop.Name),
                        new XElement("last-update-time", shop.LastUpdate.ToString("yyyy-MM-dd HH:mm:ss", Inv)),
                        shop.AdditionalAuthorization == null ? null : new XElement("additional-authorization", shop.AdditionalAuthorization));
                case "request-payment":
                    return RequestPayment(call);
                case "request-direct-payment":
                    return RequestDirectPayment(call);
                case "get-payment-auth-params":
                    if (call["get-payment-auth-params"] != "true")
                        return Ok(call, null, Challenge());
                    if (call["passwd"] != me.PaymentPassword)
                        return WalletXml.Write(call.Context, true, call.Account.RequestDelay, "userError", "correctChallengeStrongAuth",
                            WalletXml.Error("invalid-answer", "Неверный платежный пароль"), Challenge());
                    AuthorizePayments(call);
                    return Ok(call, null);
                case "check-offer":
                    if (pr == null || pr.Processed)
                        return Fail(call, "correct", "illegal-request-id", "Платеж не найден");
                    // Every payment asks for the payment password (the app's confirm dialog can't be closed without a challenge).
                    return WalletXml.Write(call.Context, true, call.Account.RequestDelay, "success", "firstChallengeStrongAuth", null,
                        new XElement("description", pr.Description), new XElement("request-id", pr.Id), new XElement("is-direct-payment", pr.Shop == null ? "1" : "0"),
                        new XElement("destination", pr.Payee), new XElement("sum", Sum(pr.Sum)),
                        new XElement("contract", string.Format(Inv, "{0}: {1:0.00} руб., комиссия {2:0.00} руб., на счете {3:0.00} руб.", pr.Description, pr.Sum, pr.Fee, me.Balance)),
                        pr.ProtectionCode == null ? null : new XElement("protection-period", pr.ProtectionPeriod),
                        pr.ProtectionCode == null ? null : new XElement("protection-code", pr.ProtectionCode),
                        new XElement("account-sum", Sum(pr.Sum + pr.Fee)), Challenge(),
                        new XElement("all-money-sources", new XElement("source", new XAttribute("code", "wallet"), new XAttribute("type", "yamoney-account"))));
                case "process-payment":
                    return ProcessPayment(call, pr);
                case "success-payment-info":
                    if (pr == null || !pr.Processed)
                        return Fail(call, "correct", "illegal-request-id", "Платеж не найден");
                    return Ok(call, new object[] { new XElement("title", pr.Shop != null ? pr.Shop.Name : "Перевод выполнен"), new XElement("subtitle", pr.Description),
                            new XElement("sum", Sum(pr.Sum)), new XElement("descr", new XElement("promt", "Номер операции:"), new XElement("value", pr.Result.Id)),
                            pr.Pin == null ? null : new XElement("descr", new XElement("promt", "PIN-код:"), new XElement("value", new XAttribute("type", "url"), "https://money.yandex.ru/get-vpin.xml?pinCode=" + pr.Pin)) },
                        new XElement("request-id", pr.Id), new XElement("payment-id", pr.Result.Id));
            }
            call.Context.Response.StatusCode = 404;
            return Task.CompletedTask;
        }

        private Task RequestPayment(Call call)
        {
            var shop = _wallet.Shops.FirstOrDefault(s => s.Scid.ToString(Inv) == call["scid"]);
            if (shop == null)
                return Fail(call, "correct", "illegal-scid", "Магазин не найден");
            var values = new Dictionary<string, string> { { "scid", call["scid"] } };
            decimal sum = 0;
            foreach (var field in shop.Fields.SelectMany(f => f.Children ?? new List<Wallet.Field> { f }))
            {
                var value = call[field.Name];
                decimal number;
                if (value == "" && field.Required || value != "" && field.Type == "number" && !decimal.TryParse(value, NumberStyles.Number, Inv, out number)
                    || value != "" && field.Options != null && field.Options.All(o => o.Key != value))
                    return Fail(call, "correct", "illegal-param-" + field.Name, "Неверно заполнено поле: " + field.Label);
                values[field.Name] = value;
                if (field.Role != null && decimal.TryParse(value, NumberStyles.Number, Inv, out number))
                    sum = number;
            }
            if (sum <= 0)
                return Fail(call, "correct", "illegal-param-sum", "Неверная сумма");
            return NewRequest(call, new Wallet.PaymentRequest { Shop = shop, Payee = shop.Account, Sum = sum, Description = shop.Name, Params = values });
        }

        private Task RequestDirectPayment(Call call)
        {
            var to = call["type"] == "email" ? call["email"] : call["to-account"];
            var payee = _wallet.FindAccount(to);
            decimal sum;
            if (payee == null || payee.Personal)
                return Fail(call, "correct", "illegal-param-to", "Получатель не найден");
            if (payee == call.Account)
                return Fail(call, "correct", "illegal-param-to", "Нельзя перевести деньги на свой счет");
            if (!decimal.TryParse(call["sum"], NumberStyles.Number, Inv, out sum) || sum <= 0)
                return Fail(call, "correct", "illegal-param-sum", "Неверная сумма");
            int period = 0;
            var protect = call["use-protection"] == "true";
            if (protect && (!int.TryParse(call["protection-period"], out period) || period <= 0 || call["protection-code"] == ""))
                return Fail(call, "correct", "illegal-param-protection", "Неверные параметры протекции");
            var values = call.Form.Keys.Where(k => !Transport.Contains(k)).ToDictionary(k => k, k => call[k]);
            // The app sends the sum the payer pays, fee included; the payee gets the rest.
            var net = Math.Round(sum / (1 + _wallet.TransferFeeRate), 2, MidpointRounding.AwayFromZero);
            return NewRequest(call, new Wallet.PaymentRequest
            {
                Payee = payee.Number, Sum = net, Fee = sum - net,
                Description = call["short-dest"] != "" ? call["short-dest"] : "Перевод на счет " + payee.Number, Params = values,
                ProtectionCode = protect ? call["protection-code"] : null, ProtectionPeriod = period
            });
        }

        private Task NewRequest(Call call, Wallet.PaymentRequest pr)
        {
            pr.Id = _wallet.NewKey();
            pr.Payer = call.Account.Number;
            _wallet.Requests[pr.Id] = pr;
            return Ok(call, null, new XElement("request-id", pr.Id), new XElement("to-account", pr.Payee));
        }

        private Task ProcessPayment(Call call, Wallet.PaymentRequest pr)
        {
            var me = call.Account;
            if (pr == null || pr.Processed)
                return Fail(call, "correct", "illegal-request-id", "Платеж не найден");
            if (call["pay-money-source"] != "wallet")
                return Fail(call, "correct", "illegal-money-source", "Неверный источник средств");
            if (call["passwd"] != me.PaymentPassword)
                return Fail(call, "correctChallengeStrongAuth", "invalid-answer", "Неверный ответ на вопрос");
            if (!call.PaymentsAuthorized)
                AuthorizePayments(call);
            if (me.Balance < pr.Sum + pr.Fee)
                return Fail(call, "correct", "not-enough-funds", "Недостаточно средств на счете");
            if (pr.Shop == null)
            {
                pr.Result = _wallet.Transfer(me, _wallet.FindAccount(pr.Payee), pr.Sum, pr.Fee, pr.Description, pr.Params.ContainsKey("FormComment") ? pr.Params["FormComment"] : null,
                    pr.ProtectionCode, DateTime.Now);
            }
            else
            {
                me.Balance -= pr.Sum;
                pr.Result = _wallet.AddOperation(me, pr.Payee, pr.Sum, pr.Shop.Name, DateTime.Now, false, pr.Shop.Scid);
                if (pr.Shop.SellsPin)
                {
                    pr.Pin = _wallet.NewKey();
                    _wallet.Pins[pr.Pin] = _wallet.NewDigits(8);
                }
            }
            pr.Result.Params = pr.Params;
            pr.Processed = true;
            return Ok(call, null, new XElement("request-id", pr.Id));
        }

        private void AuthorizePayments(Call call)
        {
            var secure = _wallet.NewKey();
            _wallet.PaymentSessions[secure] = call.Account.Login;
            call.Account.PaymentsAuthorized = true;
            call.PaymentsAuthorized = true;
            PassportService.SetCookie(call.Context, "Secure_session_id", secure, null);
        }

        private static XElement Challenge()
        {
            return new XElement("challenge", new XElement("challenge-type", "secure-password"), new XElement("challenge-text", "Введите платежный пароль"));
        }

        private static XElement XForm(Wallet.Field f)
        {
            if (f.Kind == "group")
                return new XElement("group", new XAttribute("label", f.Label), f.Children.Select(XForm));
            return new XElement(f.Kind, new XAttribute("bind", f.Name), new XAttribute("label", f.Label), new XAttribute("type", f.Type),
                new XAttribute("required", f.Required ? "true" : "false"), f.Hidden ? new XAttribute("state", "hidden") : null,
                f.Role == null ? null : new XAttribute("role", f.Role), f.Value == null ? null : new XAttribute("value", f.Value),
                f.Options == null ? null : f.Options.Select(o => new XElement("item", new XAttribute("value", o.Key), new XAttribute("label", o.Value))));
        }

        private string ReceiverStatus(Call call)
        {
            var receiver = _wallet.FindAccount(call["receiver"]);
            if (receiver == null)
                return "not-found";
            if (receiver == call.Account)
                return "invalidToAccountTheSame";
            if (receiver.Personal)
                return "ambiguous-receiver";
            return receiver.Professional ? "pro" : receiver.Identified ? "true" : "false";
        }

        /// <summary>A page of the list; the deposition and payment lists answer a page past their end with the error noHistoryItems.</summary>
        private Task History(Call call, IEnumerable<Wallet.Operation> list, bool noItemsError = false)
        {
            int start;
            int.TryParse(call["start-record"], out start);
            var all = list.OrderByDescending(o => o.Time).ThenByDescending(o => o.Id).ToList();
            var per = _wallet.RecordsPerPage;
            if (noItemsError && start >= all.Count)
                return WalletXml.Write(call.Context, true, call.Account.RequestDelay, "indefinite", null, WalletXml.Error("noHistoryItems", "Нет операций"));
            return Ok(call, new object[]
            {
                new XElement("page-number", start / per + 1), new XElement("records-per-page", per), new XElement("record-count", all.Count),
                new XElement("history", all.Skip(start).Take(per).Select(o => new XElement("operation", new XAttribute("payment-id", o.Id),
                    new XAttribute("description", o.Description), new XAttribute("operation-sum", (o.Incoming ? "" : "-") + Sum(o.Sum)),
                    new XAttribute("is-favorite", o.Favorite ? "true" : "false"), new XAttribute("repeat", Repeatable(o) ? "true" : "false"),
                    o.Scid == null ? null : new XAttribute("scid", o.Scid), new XAttribute("time", o.Time.ToString(Time, Inv)), new XAttribute("status", o.Status))))
            });
        }

        private IEnumerable<Wallet.Operation> Mine(Wallet.Account account)
        {
            return _wallet.Operations.Where(o => o.Owner == account.Number);
        }

        private static bool Repeatable(Wallet.Operation op)
        {
            return !op.Incoming && op.Params != null;
        }

        private static string Sum(decimal value)
        {
            return value.ToString("0.00", Inv);
        }
    }
}
