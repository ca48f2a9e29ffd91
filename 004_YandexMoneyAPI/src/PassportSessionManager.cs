/*
 * Keeps a user's sign-in state in the application's isolated storage settings in two independent
 * forms. Session cookies are stored as a list of cookie strings under one key, and the login and
 * password, encrypted with ProtectedData, under another. Each save has a matching
 * TryRestoreSession that reads its key back, and ClearSession deletes both keys. Every public
 * method catches all exceptions and reports them through Logger.TrackException, so failures show
 * up only as a false result or as nothing being stored.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using Yandex.Common;
using Yandex.Money.API.Interfaces;
using JetBrains.Annotations;

namespace Yandex.Money.API
{
    public class PassportSessionManager : IPassportSessionManager
    {
        /// <summary>
        /// SaveSession fills both arrays with ProtectedData output rather than plain UTF-8 text.
        /// </summary>
        [DataContract]
        public class StoredUserAccount
        {
            [DataMember]
            public byte[] Login { get; set; }

            [DataMember]
            public byte[] Password { get; set; }
        }

        private const string SessionSettingName = "session";
        private const string UserAccountSettingName = "userAccount";

        private readonly IYandexMoneyHostsProvider _hostsProvider;

        public PassportSessionManager([NotNull] IYandexMoneyHostsProvider hostsProvider)
        {
            _hostsProvider = hostsProvider;
        }

        public void SaveSession(CookieContainer sessionCookies)
        {
            try
            {
                var passportCookies = new CookieCollection();
                // Cookies from both operations servers are gathered into one collection; the
                // server hosts come from the provider passed to the constructor.
                var opCookies = sessionCookies.GetCookies(new Uri(_hostsProvider.OperationsServer));
                if(opCookies != null)
                {
                    passportCookies.Add(opCookies);
                }
                var spOpCookies = sessionCookies.GetCookies(new Uri(_hostsProvider.SpOperationsServer));
                if (spOpCookies != null)
                {
                    passportCookies.Add(spOpCookies);
                }
                // With no cookies, the method returns before touching storage, so any earlier
                // saved session stays.
                if(passportCookies.Count <= 0) return;
                var text = passportCookies.Cast<Cookie>().Select(cookie => CookieUtils.GetServerCookieText(cookie)).ToList();

                IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
                // Stored as List<string> because TryRestoreSession reads the value back with an as
                // List<string> cast; any other type would read as no session.
                settings[SessionSettingName] = text;
                settings.Save();
            }
            catch (Exception e)
            {
                Logger.TrackException(e);
            }
        }

        public bool TryRestoreSession([NotNull] CookieContainer restoredSessionCookies)
        {
            try
            {
                IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

                if (!settings.Contains(SessionSettingName))
                {
                    return false;
                }

                var storedCookies = settings[SessionSettingName] as List<string>;
                if (storedCookies == null)
                {
                    return false;
                }

                foreach (string cookieText in storedCookies)
                {
                    try
                    {
                        var cookie = CookieUtils.ParseServerCookieText(cookieText);
                        // Every cookie is added under the passport server address, whichever
                        // server it was saved from.
                        restoredSessionCookies.Add(new Uri(_hostsProvider.PassportServer), cookie);
                    }
                    // формат сохраненных данных может отличаться от ожидаемого (в следствии обновлений)
                    catch (Exception e)
                    {
                        Logger.TrackException(e);
                        // Returning at the first bad entry leaves any cookies already added in the
                        // container, so a false result does not mean the container is unchanged.
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.TrackException(e);
                return false;
            }
        }

        public void SaveSession(string login, string password)
        {
            try
            {
                var storedAccount = new StoredUserAccount();

                // A null login or password makes GetBytes throw; the catch logs it and nothing is
                // stored.
                byte[] data = Encoding.UTF8.GetBytes(login);
                // Null entropy is used here and in Unprotect, and the two must match for restore
                // to succeed.
                storedAccount.Login = ProtectedData.Protect(data, null);

                data = Encoding.UTF8.GetBytes(password);
                storedAccount.Password = ProtectedData.Protect(data, null);

                IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
                settings[UserAccountSettingName] = storedAccount;
                settings.Save();
            }
            catch (Exception e)
            {
                Logger.TrackException(e);
            }
        }

        public bool TryRestoreSession(out string login, out string password)
        {
            // Set first so both out values are defined on every return. If the login decrypts but
            // the password fails, login keeps its value while the method returns false.
            login = "";
            password = "";
            try
            {
                IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

                if (!settings.Contains(UserAccountSettingName))
                {
                    return false;
                }

                var storedAccount = settings[UserAccountSettingName] as StoredUserAccount;
                if (storedAccount == null)
                {
                    return false;
                }
                byte[] data = ProtectedData.Unprotect(storedAccount.Login, null);
                login = Encoding.UTF8.GetString(data, 0, data.Length);

                data = ProtectedData.Unprotect(storedAccount.Password, null);
                password = Encoding.UTF8.GetString(data, 0, data.Length);

                return true;
            }
            catch (Exception e)
            {
                Logger.TrackException(e);
                return false;
            }
        }

        public void ClearSession()
        {
            try
            {
                IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

                // The two keys are removed independently, so either may be absent.
                if (settings.Contains(SessionSettingName))
                {
                    settings.Remove(SessionSettingName);
                }
                if (settings.Contains(UserAccountSettingName))
                {
                    settings.Remove(UserAccountSettingName);
                }
            }
            catch (Exception e)
            {
                Logger.TrackException(e);
            }
        }
    }
}
