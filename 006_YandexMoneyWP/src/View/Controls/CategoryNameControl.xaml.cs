/*
 * User control whose code only loads its XAML layout; its constructor does nothing else, so its
 * look and bindings come from the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using JetBrains.Annotations;
using Microsoft.Phone.Controls;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.Database;
using Yandex.Money.WP.View.Dialogs;
using Yandex.Money.WP.View.Payments;
using Yandex.Money.WP.ViewMessages;

namespace Yandex.Money.WP.View.Controls
{
    public partial class CategoryNameControl : UserControl
    {
        public CategoryNameControl()
        {
            InitializeComponent();
        }
    }
}
