namespace Yandex.Money.WP.ViewModel.Interfaces
{
    /// <summary>
    /// Each value must equal the property it names; these share strings with
    /// HistoryVmPropertyNames.
    /// </summary>
    public static class FavoritesViewModelPropertyNames
    {
        /// <summary>
        /// The <see cref="UpdateInProgress" /> property's name.
        /// </summary>
        public const string UpdateInProgress = "UpdateInProgress";

        /// <summary>
        /// The <see cref="ExclusiveOperationInProgress" /> property's name.
        /// </summary>
        public const string ExclusiveOperationInProgress = "ExclusiveOperationInProgress";

        /// <summary>
        /// The <see cref="Favorites" /> property's name.
        /// </summary>
        public const string Favorites = "Favorites";

        /// <summary>
        /// The <see cref="NoFavorites" /> property's name.
        /// </summary>
        public const string NoFavorites = "NoFavorites";
    }

    /// <summary>
    /// UpdateInProgress and ExclusiveOperationInProgress match the favorites names; OperationsList,
    /// ProtectedPayments and NoOperations are history-only.
    /// </summary>
    public static class HistoryVmPropertyNames
    {
        /// <summary>
        /// The <see cref="UpdateInProgress" /> property's name.
        /// </summary>
        public const string UpdateInProgress = "UpdateInProgress";

        /// <summary>
        /// The <see cref="ExclusiveOperationInProgress" /> property's name.
        /// </summary>
        public const string ExclusiveOperationInProgress = "ExclusiveOperationInProgress";

        /// <summary>
        /// The <see cref="OperationsList" /> property's name.
        /// </summary>
        public const string OperationsList = "OperationsList";

        /// <summary>
        /// The <see cref="ProtectedPayments" /> property's name.
        /// </summary>
        public const string ProtectedPayments = "ProtectedPayments";

        /// <summary>
        /// The <see cref="NoOperations" /> property's name.
        /// </summary>
        public const string NoOperations = "NoOperations";
    }
}
