namespace Yandex.Money.API.Methods
{
    /// <summary>
    /// Retry is zero, so an unset action reads as Retry, not UnknownAction. Per its summary, Retry
    /// also marks a request finished without errors.
    /// </summary>
    public enum YmAction
    {
        /// <summary>
        /// Повторить запрос/запрос обработан - завершение запроса без ошибок
        /// </summary>
        Retry,

        /// <summary>
        /// В рамках текущего запроса требуется выполнить еще один запрос.
        /// Действие используется в авторизационных запросах, когда после успешного завершения процедуры авторизации
        /// нужно выполнить основной запрос, из-за которого сервер и запросил авторизацию.
        /// </summary>
        ProceedToNextStep,

        /// <summary>
        /// Исправить указанные данные в форме ввода и отправить запрос на обработку еще раз
        /// </summary>
        /// <example>По ответному сообщению исправить логин, пароль, сумму и т.д.</example>
        Correct,

        /// <summary>
        /// Пользователь должен ввести код, который получит по SMS
        /// </summary>
        NeedVerifier,

        FirstChallengeCaptcha,

        FirstChallengeStrongAuth,

        CorrectChallengeStrongAuth,

        RepeatCheckOffer,

		/// <summary>
		/// Неизвестный код действия
		/// </summary>
		UnknownAction
    }
}
