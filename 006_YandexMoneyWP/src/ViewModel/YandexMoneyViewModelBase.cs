using System;
using System.Net;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using JetBrains.Annotations;
using Yandex.MVVM;
using Yandex.Money.API;
using Yandex.Money.API.Methods;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.ViewMessages;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
    // Базовый класс для YandexMoneyViewModel
    public class YandexMoneyViewModelBase : ViewModelBase
    {
        // для навигации по приложению из viewmodel'ей
        protected readonly INavigationManager NavigationManager;

        protected YandexMoneyViewModelBase([NotNull] IUiDispatcher uiDispatcher, [NotNull] INavigationManager navigationManager) 
        : base(uiDispatcher)
        {
            NavigationManager = navigationManager;
        }

        // посылка диалогового сообщения для View
        protected static void SendDialogMessage(String messageText, String caption, MessageBoxButton button = MessageBoxButton.OK, 
            Action<MessageBoxResult> callback = null)
        {
            // When no callback is given, the result of the message box is ignored.
            var dialogMessage = new DialogMessage(messageText, callback)
                                    {Caption = caption, Button = button};
            Messenger.Default.Send(dialogMessage);
        }

        // посылка диалогового сообщения для View
        protected static void SendChallengeMessage(ChallengeMessage message)
        {
            if (message == null)
                return;

            Messenger.Default.Send(message);
        }

        // посылка messeage о необходимости вызова challenge с защищенным вводом
        protected static void SendChallengeMessage(Challenge challenge, String title, 
                                                   Action<ChallengeResult> callback)
        {
            SendChallengeMessage(new ChallengeMessage(challenge, callback) {Title = title});
        }

        // Выполняет обработку UserState, ResultCode и ErrorList для ответа о запросе от ЯД
        // отображает сообщения об ошибках пользователю;
        // выполняет навигацию к странице логина

        // requestCompletedArgs - выходные параметры обработчика события запроса

        // Возвращает true, если нет ошибки. Ошибки обрабатываются внутри
        protected bool PerformCommonYmResponseProcessing(YmRequestCompletedEventArgs requestCompletedArgs, 
            String errorCaption, Type expectedResultType, bool checkResultCode = false)
        {
            // A null argument means the request was cancelled. No dialog is shown, and the caller
            // only gets false.
            if (requestCompletedArgs == null)
                return false; // отменили

            if (requestCompletedArgs.Error != null)
            {
                // A WebException is treated as a network failure. Every other exception is
                // reported as a technical error.
                if (requestCompletedArgs.Error is WebException)
                {
                    SendDialogMessage((String)Application.Current.Resources.MergedDictionaries[1]["NetError"], errorCaption, 
                                MessageBoxButton.OK);
                }
                else
                {
                    SendDialogMessage((String)Application.Current.Resources.MergedDictionaries[1]["TechnicalError"], 
                                      errorCaption, MessageBoxButton.OK);
                }

                return false;
            }

            // Проверить, что проверяемые ID метода и результат ID - равны. Иначе показать пользователю сообщение о 
            // технической ошибке. Т.е. это ошибка, когда результат не соответствует выжидаемому для этого метода

            if (requestCompletedArgs.Result == null || !requestCompletedArgs.Result.GetType().Equals(expectedResultType))
            {
                SendDialogMessage((String) Application.Current.Resources.MergedDictionaries[1]["TechnicalError"], errorCaption,
                            MessageBoxButton.OK);
                return false;
            }

            // результат от ЯД обрабатываем общим для всех методов способом

            // отсутствует авторизация. дальнейший процесс авторизации запускать не будем

            if (requestCompletedArgs.Result.UserState == YmUserState.NoAuth ||
                requestCompletedArgs.Result.ResultCode == YmResultCode.NotAuthorized)
            {
                NavigationManager.NavigateToLogin(false);
                return false;
            }
            
            // When checkResultCode is false, any result code other than AuthRequired counts as
            // success.
            if (checkResultCode && requestCompletedArgs.Result.ResultCode != YmResultCode.Success)
            {
                if (requestCompletedArgs.Result.ErrorList != null && requestCompletedArgs.Result.ErrorList.Count > 0)
                {
                    // Only the first server error is shown, even if the list has more.
                    SendDialogMessage(requestCompletedArgs.Result.ErrorList[0].ErrorMessage, errorCaption, MessageBoxButton.OK);
                    return false;
                }

                // если не сервер не возвращает ошибки, то отображаем что-то
                SendDialogMessage((String)Application.Current.Resources.MergedDictionaries[1]["TechnicalError"], errorCaption,
                            MessageBoxButton.OK);

                return false;
            }

            return true;
        }
    }
}
