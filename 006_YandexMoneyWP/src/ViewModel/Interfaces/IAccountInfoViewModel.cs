/*
 * Account summary contract: account info, an avatar image source and an update-in-progress flag,
 * plus commands to refresh, to set the avatar from a Stream, and to copy the account number. The
 * constants class holds the names of the three bindable properties as strings.
 */
using System;
using Yandex.MVVM;
using Yandex.MVVM.Interfaces;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.API.DTO;
using System.Windows.Media;
using System.Windows;
using Yandex.Money.API;
using Yandex.Money.API.Methods;
using System.IO;
using Microsoft.Phone.Tasks;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    /// <summary>
    /// Each constant equals its property's name, so renaming a property means renaming its constant
    /// too.
    /// </summary>
    public static class AccountInfoViewModelPropertyNames
    {
        /// <summary>
        /// The <see cref="UpdateInProgress" /> property's name.
        /// </summary>
        public const string UpdateInProgress = "UpdateInProgress";

        /// <summary>
        /// The <see cref="AccountInfo" /> property's name.
        /// </summary>
        public const string AccountInfo = "AccountInfo";

        /// <summary>
        /// The <see cref="AvatarImage" /> property's name.
        /// </summary>
        public const string AvatarImage = "AvatarImage";
    }

    public interface IAccountInfoViewModel : IViewModelBase
    {
        Boolean UpdateInProgress { get; }
        AccountInfo AccountInfo { get; }
        ImageSource AvatarImage { get; }

        RelayCommand UpdateCommand { get; }
        RelayCommand<Stream> SetAvatarImageCommand { get; }
        RelayCommand CopyAccountNumberCommand { get; }
    }
}
