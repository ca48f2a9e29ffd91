// Stand-in for the wallet's back end: accounts, history, shops and payments, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stubs.Servers
{
    public sealed class Wallet
    {
        public sealed class Account
        {
            public string Login, Password, Number, Email, Currency = "RUB", PaymentPassword;
            public decimal Balance;
            public bool Identified, Professional, Personal, PaymentsAuthorized;
            public List<string> Phones = new List<string>();
            public byte[] Avatar;
            public int FailedLogins;
            /// <summary>The delay (ms) the API asks this account's client to keep before its next request.</summary>
            public int RequestDelay;
        }

        public sealed class Operation
        {
            public long Id;
            public string Owner, Payer, Payee, Description, Comment, Status = "success";
            public decimal Sum;
            public bool Incoming, Favorite, Protected;
            public DateTime Time;
            public int? Scid;
            public string ProtectionCode;
            public Operation Counterpart;
            public Dictionary<string, string> Params;
        }

        public sealed class Field
        {
            public string Name, Label, Kind = "input", Type = "string", Role, Value;
            public bool Required = true, Hidden;
            public List<KeyValuePair<string, string>> Options;
            public List<Field> Children;
        }

        public sealed class Shop
        {
            public int Scid, Weight;
            public string Name, Tags, Account, AdditionalAuthorization;
            public int[] Categories;
            public DateTime LastUpdate;
            public bool Deleted, SellsPin;
            public List<Field> Fields = new List<Field>();
        }

        public sealed class PaymentRequest
        {
            public string Id, Payer, Payee, Description, ProtectionCode;
            public decimal Sum, Fee;
            public int ProtectionPeriod;
            public Shop Shop;
            public bool Processed;
            public Operation Result;
            public string Pin;
            public Dictionary<string, string> Params;
        }

        public readonly object Sync = new object();
        public readonly List<Account> Accounts = new List<Account>();
        public readonly List<Operation> Operations = new List<Operation>();
        public readonly Dictionary<int, string> Categories = new Dictionary<int, string>();
        public readonly List<Shop> Shops = new List<Shop>();
        public readonly Dictionary<string, PaymentRequest> Requests = new Dictionary<string, PaymentRequest>();
        /// <summary>Session cookie value to account login; payment sessions apart.</summary>
        public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
        public readonly Dictionary<string, string> PaymentSessions = new Dictionary<string, string>();
        /// <summary>Captcha key to the answer it shows.</summary>
        public readonly Dictionary<string, string> Captchas = new Dictionary<string, string>();
        public readonly Dictionary<string, string> Pins = new Dictionary<string, string>();

        /// <summary>Wrong passwords in a row after which sign-in asks for a captcha.</summary>
        public int FailedLoginsBeforeCaptcha = 3;
        public int RecordsPerPage = 10;
        /// <summary>The fee on transfers between accounts, as SumUtils.CalcSumWithFee computes it on the client.</summary>
        public decimal TransferFeeRate = 0.005m;

        private long _nextId = 1000;
        private readonly Random _random = new Random();

        public Wallet()
        {
            var demo = AddAccount("demo", "demo-password", "41001000000001", 5000m, "demo@example.org");
            demo.Identified = true;
            demo.PaymentPassword = "pay-password";
            demo.Phones.Add("79001234567");
            demo.Avatar = DigitsImage.Jpeg("");
            var friend = AddAccount("friend", "friend-password", "41001000000002", 1150m, "friend@example.org");
            friend.PaymentPassword = "friend-pay";
            AddAccount("taxi", "taxi-password", "41001000000003", 0m, "taxi@example.org").Professional = true;
            AddAccount("private", "private-password", "41001000000004", 0m, "private@example.org").Personal = true;

            Categories[1] = "Мобильная связь";
            Categories[2] = "Интернет";
            Categories[3] = "Игры";
            var phone = new Field { Name = "phone-number", Label = "Номер телефона", Type = "number" };
            var sum = new Field { Name = "sum", Label = "Сумма", Type = "number", Role = "sum" };
            var mobile = AddShop(5001, "Мобильный оператор", "сотовая связь телефон", 10, new[] { 1 }, phone, sum);
            var phoneParts = new Field { Name = "phone", Label = "Телефон", Kind = "group", Children = new List<Field>
            {
                new Field { Name = "PROPERTY1", Label = "Код", Type = "number" }, new Field { Name = "PROPERTY2", Label = "Номер", Type = "number" }
            } };
            AddShop(5002, "Другой оператор", "сотовая связь", 20, new[] { 1 }, phoneParts, sum);
            AddShop(6001, "Домашний интернет", "провайдер интернет", 10, new[] { 2 },
                new Field { Name = "contract", Label = "Номер договора" }, sum);
            var card = AddShop(7001, "Игровая карта", "игры карта пин", 10, new[] { 3 },
                new Field { Name = "nominal", Label = "Номинал", Kind = "select1", Role = "price", Options = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("100", "100 руб."), new KeyValuePair<string, string>("500", "500 руб.")
                } },
                new Field { Name = "buyer", Label = "Покупатель", Kind = "group", Children = new List<Field>
                {
                    new Field { Name = "email", Label = "E-mail", Required = false },
                    new Field { Name = "game", Label = "Игра", Value = "default", Hidden = true }
                } });
            card.SellsPin = true;
            AddShop(7002, "Закрытый магазин", "игры", 30, new[] { 3 }, sum).Deleted = true;
            AddShop(767, "Перевод", "перевод", 0, new int[0], new Field { Name = "to-account", Label = "Получатель" }, sum);
            AddShop(1431, "Перевод с защитой", "перевод", 0, new int[0],
                new Field { Name = "to-account", Label = "Получатель" }, sum);
            Shops.Last().Deleted = true;

            var now = DateTime.Now;
            AddOperation(demo, null, 5000m, "Пополнение счета", now.AddDays(-10), true, null);
            var op = AddOperation(demo, mobile.Account, 100m, "Мобильный оператор", now.AddDays(-5), false, 5001);
            op.Favorite = true;
            op.Params = new Dictionary<string, string> { { "scid", "5001" }, { "phone-number", "9001234567" }, { "sum", "100" } };
            Transfer(friend, demo, 150m, 0m, "Перевод от friend", "с днем рождения", "1234", now.AddDays(-1));
        }

        public Account AddAccount(string login, string password, string number, decimal balance, string email)
        {
            var account = new Account { Login = login, Password = password, Number = number, Balance = balance, Email = email };
            Accounts.Add(account);
            return account;
        }

        public Shop AddShop(int scid, string name, string tags, int weight, int[] categories, params Field[] fields)
        {
            var shop = new Shop { Scid = scid, Name = name, Tags = tags, Weight = weight, Categories = categories, Account = "4100200" + scid.ToString("D7"), LastUpdate = DateTime.Now.AddDays(-scid % 7) };
            shop.Fields.AddRange(fields);
            Shops.Add(shop);
            return shop;
        }

        public Account FindAccount(string loginOrNumberOrEmail)
        {
            var key = (loginOrNumberOrEmail ?? "").Trim();
            return Accounts.FirstOrDefault(a => string.Equals(a.Login, key, StringComparison.OrdinalIgnoreCase) || a.Number == key
                || string.Equals(a.Email, key, StringComparison.OrdinalIgnoreCase) || a.Phones.Contains(key.TrimStart('+')));
        }

        public long NextId()
        {
            return ++_nextId;
        }

        public string NewKey()
        {
            return Guid.NewGuid().ToString("N");
        }

        public string NewDigits(int count)
        {
            var chars = new char[count];
            for (int i = 0; i < count; i++)
                chars[i] = (char)('0' + _random.Next(10));
            return new string(chars);
        }

        public Operation AddOperation(Account owner, string counterpart, decimal sum, string description, DateTime time, bool incoming, int? scid)
        {
            var op = new Operation
            {
                Id = NextId(), Owner = owner.Number, Sum = sum, Description = description, Time = time, Incoming = incoming, Scid = scid,
                Payer = incoming ? counterpart : owner.Number, Payee = incoming ? owner.Number : counterpart
            };
            Operations.Add(op);
            return op;
        }

        /// <summary>
        /// Moves the money from payer to payee (the fee stays with the wallet). A protected transfer leaves the
        /// payee's part waiting for its code.
        /// </summary>
        public Operation Transfer(Account payer, Account payee, decimal sum, decimal fee, string description, string comment, string protectionCode, DateTime time)
        {
            payer.Balance -= sum + fee;
            var outgoing = AddOperation(payer, payee.Number, sum + fee, description, time, false, null);
            var incoming = AddOperation(payee, payer.Number, sum, description, time, true, null);
            outgoing.Comment = incoming.Comment = comment;
            outgoing.Counterpart = incoming;
            incoming.Counterpart = outgoing;
            if (string.IsNullOrEmpty(protectionCode))
            {
                payee.Balance += sum;
            }
            else
            {
                outgoing.Protected = incoming.Protected = true;
                outgoing.Status = incoming.Status = "incompleted";
                incoming.ProtectionCode = protectionCode;
            }
            return outgoing;
        }
    }
}
