using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Stubs.Servers;
using Xunit;
using Yandex.Money.API;
using Yandex.Money.API.Net;
using Yandex.Money.TileAgent;

namespace Security.Tests.TileAgent
{
    /// <summary>The live-tile agent run as the scheduler runs it, after the app's own sign-in.</summary>
    public class TileAgentTests
    {
        private readonly Wallet _wallet = StandInServer.Shared.Wallet;
        private readonly PassportSessionManager _sessions;
        private readonly RealYandexMoneyHostsProvider _hosts = new RealYandexMoneyHostsProvider();

        public TileAgentTests()
        {
            if (Application.Current == null)
                new Application();
            _sessions = new PassportSessionManager(_hosts);
            _sessions.ClearSession();
        }

        private static TileUpdateAgent RunAgent()
        {
            var agent = new TileUpdateAgent();
            agent.Invoke(new ScheduledTask("TileUpdateAgent"));
            Dispatcher.RunPending(TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(30), () => !agent.Ended);
            return agent;
        }

        [Fact]
        public void AfterARememberedLogin_TheTileShowsTheBalance()
        {
            lock (_wallet.Sync)
            {
                if (!_wallet.Accounts.Any(a => a.Login == "tile"))
                    _wallet.AddAccount("tile", "tile-password", "41001000000099", 1234.56m, "tile@example.org");
            }
            var client = new YandexMoneyClient(_hosts, new HttpWebRequestPostWebClientFactory(), new HttpWebRequestPostWebClientFactory(), _sessions);
            PassportAuthorizationError login = null;
            client.LoginCompleted += (sender, error) => login = error;
            client.LoginAsync("tile", "tile-password", null, null, true);
            Dispatcher.RunPending(TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(30), () => login == null);
            Assert.Equal("ok", login.Status);

            var agent = RunAgent();

            Assert.True(agent.Completed);
            Assert.Equal("1 234,56", ShellTile.ActiveTiles.First().Data.BackContent);
        }

        [Fact]
        public void WithNoSavedSession_TheAgentAborts()
        {
            var agent = RunAgent();

            Assert.True(agent.Aborted);
            Assert.False(agent.Completed);
        }
    }
}
