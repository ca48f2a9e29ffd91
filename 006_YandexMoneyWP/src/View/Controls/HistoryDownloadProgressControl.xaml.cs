/*
 * Only loads this control's XAML markup when constructed; nothing more.
 */
namespace Yandex.Money.WP.View.Controls
{
    using System.Windows.Controls;

    public partial class HistoryDownloadProgressControl
    {
        public HistoryDownloadProgressControl()
        {
            InitializeComponent();
        }
    }
}
