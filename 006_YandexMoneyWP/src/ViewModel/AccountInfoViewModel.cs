/*
 * Holds the signed-in user's account data and avatar for binding in the UI. UpdateCommand sends an
 * account-info request and sets UpdateInProgress, so a second run is ignored while one is pending.
 * The response handler builds an AccountInfo from the response, assigns it (which also stores the
 * account id in the storage manager), then loads any saved avatar. SetAvatarImageCommand saves a
 * picked image as a JPEG named after the account id, so it does nothing until AccountInfo is set.
 * CopyAccountNumberCommand copies the account id to the clipboard.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using JetBrains.Annotations;
using Yandex.Common;
using Yandex.Money.API.DTO;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Account;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.MVVM;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
    /// <summary> Данные о пользователе </summary>
    public class AccountInfoViewModel : YandexMoneyViewModelBase,
        IAccountInfoViewModel
    {
        /// <summary>
        /// The client runs the account-info request and returns the result through the
        /// AccountInfoResponseHandler callback.
        /// </summary>
        private readonly IYandexMoneyClient _yandexMoneyClient;
        /// <summary>
        /// Receives the current account id. Writes to it are locked on this manager instance.
        /// </summary>
        private readonly IStorageManager _storageManager;

        private ImageSource _avatarImage;

        private RelayCommand _updateCommand;
        private RelayCommand<Stream> _setAvatarImageCommand;
        private RelayCommand _copyAccountNumberCommand;

        private AccountInfo _accountInfo;

        /// <summary>
        /// Set before the request is sent and cleared only in the response handler's finally block.
        /// </summary>
        private bool _updateInProgress;


        public AccountInfoViewModel([NotNull] IUiDispatcher uiDispatcher, [NotNull] IYandexMoneyClient yandexMoneyClient,
            [NotNull] INavigationManager navigationManager, [NotNull] IStorageManager storageManager)
            : base(uiDispatcher, navigationManager)
        {
            _yandexMoneyClient = yandexMoneyClient;
            _storageManager = storageManager;

            // The bundled default avatar is shown until a saved or newly picked image replaces it.
            _avatarImage = new BitmapImage(new Uri(@"/Resources/Images/DefaultAvatar.png", UriKind.Relative));
        }

        /// <summary> Выполняется ли запрос информации о пользователе </summary>
        public bool UpdateInProgress
        {
            get { return _updateInProgress; }
            private set
            {
                _updateInProgress = value;
                OnPropertyChanged("UpdateInProgress");
            }
        }

        /// <summary> Информация о пользователе </summary>
        public AccountInfo AccountInfo
        {
            get { return _accountInfo; }
            // The assigned value must be non-null, because its AccountId is read right after it is
            // stored.
            private set
            {
                _accountInfo = value;
                // запоминаем номер кошелька для определения операций при push уведомлениях 
                lock (_storageManager)
                {
                    _storageManager.AccountId = _accountInfo.AccountId;
                }
                OnPropertyChanged("AccountInfo");
            }
        }

        /// <summary> Изображение аватарки </summary>
        public ImageSource AvatarImage
        {
            get { return _avatarImage; }
            private set
            {
                _avatarImage = value;
                OnPropertyChanged("AvatarImage");
            }
        }

        #region Команды

        /// <summary> Запрос информации о пользователе </summary>
        public RelayCommand UpdateCommand
        {
            get
            {
                // Created on first access; every later get returns the same command instance.
                return _updateCommand ?? (_updateCommand = new RelayCommand(() =>
                {
                    // A request already pending makes this call a no-op. Only the response handler
                    // clears the flag again.
                    if (UpdateInProgress)
                        return;

                    UpdateInProgress = true;

                    _yandexMoneyClient.PerformRequest(new AccountInfoRequest<AccountInfoResponse>
                    {
                        CallBackHandler = AccountInfoResponseHandler
                    });
                }));
            }
        }

        /// <summary> Установка изображения в качестве аватарки </summary>
        public RelayCommand<Stream> SetAvatarImageCommand
        {
            get
            {
                return _setAvatarImageCommand ?? (_setAvatarImageCommand = new RelayCommand<Stream>(imageStream =>
                {
                    // Only IsolatedStorageException is caught and logged; other exceptions raised
                    // while decoding or saving leave the command.
                    try
                    {
                        // получаем имя файла для сохранения
                        string imageFileName = GetAvatarImageFileName();
                        // With no account info there is no file name, so nothing is saved and the
                        // current avatar stays.
                        if (string.IsNullOrEmpty(imageFileName))
                            return;

                        using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            // создаем img класса для конвертации формата
                            BitmapImage img = new BitmapImage();
                            // The image is decoded into a BitmapImage and then wrapped in a
                            // WriteableBitmap, which gives the pixel size SaveJpeg needs.
                            img.SetSource(imageStream);
                            // переводим её в битмэп для получения доступа к свойствам и последующего сжатия jpeg
                            WriteableBitmap bmp = new WriteableBitmap(img);

                            if (!store.DirectoryExists("Images"))
                                store.CreateDirectory("Images");

                            // FileMode.Create overwrites an earlier avatar. The image is saved at
                            // its own pixel size with quality 100. For account "4100 1234" the
                            // file is Images\41001234.jpg.
                            using (IsolatedStorageFileStream stream = store.OpenFile(string.Format("Images\\{0}", GetAvatarImageFileName()), FileMode.Create))
                                bmp.SaveJpeg(stream, bmp.PixelWidth, bmp.PixelHeight, 0, 100);

                            // выводим в аватарку
                            AvatarImage = img;
                        }
                    }
                    catch (IsolatedStorageException ex)
                    {
                        // фиксируем исключение, но не продолжаем работу метода
                        Logger.TrackException(ex);
                    }
                }));
            }
        }

        /// <summary> Копирование номера счета в буфер обмена </summary>
        public RelayCommand CopyAccountNumberCommand
        {
            get
            {
                return _copyAccountNumberCommand ?? (_copyAccountNumberCommand = new RelayCommand(() =>
                {
                    // Before the first successful update there is nothing to copy.
                    if (AccountInfo == null)
                        return;

                    // Spaces are removed, so "4100 1234" is copied as "41001234".
                    Clipboard.SetText(AccountInfo.AccountId.Replace(" ", string.Empty));
                }));
            }
        }

        #endregion

        #region Обработчики ответов сервера

        /// <summary> Результат запроса данных о пользователе </summary>
        private void AccountInfoResponseHandler(object sender, YmRequestCompletedEventArgs args)
        {
            // The finally block clears UpdateInProgress on every exit, whether the handler returns
            // early, throws or succeeds.
            try
            {
                // The error text comes from the second merged resource dictionary. A false result
                // ends the handler without changing AccountInfo.
                if (!PerformCommonYmResponseProcessing(args, (string)Application.Current.Resources.MergedDictionaries[1]["AccountInfoError"], typeof(AccountInfoResponse), true))
                    return;

                AccountInfoResponse r = (AccountInfoResponse)args.Result;

                // The login is split into its first character and the rest, so "user" gives "u"
                // and "ser"; a null or empty login gives two empty strings. The balance is shown
                // as the sum, a space, then the text Common.Currency returns for the currency.
                AccountInfo accountInfo = new AccountInfo
                {
                    AccountId = r.AccountId,
                    SumWithCurrency = string.Format("{0} {1}", r.Sum, Yandex.Money.API.Methods.Common.Currency(r.Currency)),
                    Identified = r.Identification,
                    IdentificationText = r.Identification
                        ? (string)Application.Current.Resources.MergedDictionaries[1]["Identified"]
                        : (string)Application.Current.Resources.MergedDictionaries[1]["NonIdentified"],
                    UpdateTime = r.UpdateTime,
                    FirstLoginSymbol = string.IsNullOrEmpty(r.Login) ? "" : r.Login.Substring(0, 1),
                    LastLoginSymbols = string.IsNullOrEmpty(r.Login) ? "" : r.Login.Substring(1),
                    InProtectedNotifications = r.InProtectedNotifications
                };

                // Assigning through the property also stores the account id in the storage manager
                // and raises the change notification.
                AccountInfo = accountInfo;

                // This must run after AccountInfo is assigned, because the avatar file name is
                // built from the account id.
                LoadAvatarImageFromIsolatedStorage();
            }
            finally
            {
                UpdateInProgress = false;
            }
        }

        #endregion

        /// <summary> Название файла с аватаром пользователя </summary>
        private string GetAvatarImageFileName()
        {
            // Returns null when there is no account info; otherwise the account id with its spaces
            // removed, plus ".jpg".
            return _accountInfo == null
                ? null
                : string.Format("{0}.jpg", _accountInfo.AccountId.Replace(" ", string.Empty));
        }

        /// <summary> Попытка загрузить аватар пользователя из хранилища </summary>
        private void LoadAvatarImageFromIsolatedStorage()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // проверяем существует ли файл аватара
                string filePath = string.Format("Images\\{0}", GetAvatarImageFileName());
                // If no saved file exists, the current image (the default or one set earlier)
                // stays in place.
                if (!store.FileExists(filePath))
                    return;

                // если существует - загружаем
                using (IsolatedStorageFileStream stream = store.OpenFile(filePath, FileMode.Open))
                {
                    BitmapImage img = new BitmapImage();
                    // The image is decoded while the file stream is still open, before the using
                    // block disposes it.
                    img.SetSource(stream);
                    AvatarImage = img;
                }
            }
        }
    }
}
