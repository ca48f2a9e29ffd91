/*
 * Code-behind for a history list item that keeps only the star image matching the current light or
 * dark theme.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Yandex.Money.WP.Database;
using Yandex.Money.API.Methods.Operations;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.View.Controls
{
    public partial class HistoryItemControl : UserControl
    {
        public HistoryItemControl()
        {
            InitializeComponent();
            // With the light theme the DarkStar image stays and WhiteStar is removed; otherwise
            // DarkStar is removed.
            Images.Children.Remove(App.LightThemeEnabled() ? DarkStar : WhiteStar);
        }
    }
}
