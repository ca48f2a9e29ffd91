namespace Yandex.Money.API
{
    /// <summary>
    /// Unknown is zero, so a default or unset value reads as Unknown rather than as a real
    /// challenge kind.
    /// </summary>
    public enum ChallengeType
    {
        /// <summary>
        /// Неизвестный тип
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Стойкий пароль
        /// </summary>
        SecurePassword = 1,
        /// <summary>
        /// Одноразовый код для авторизации платежа
        /// </summary>
        Token = 2,
        /// <summary>
        /// Виртуальный код карты платежа
        /// </summary>
        VirtualGrid = 3,
        /// <summary>
        /// Реальный код карты платежа
        /// </summary>
        RealGrid = 4,
        /// <summary>
        /// Код с картинки - капча
        /// </summary>
        Captcha = 5
    }
}
