/*
 * Only loads this control's XAML markup on construction; no other behavior.
 */
namespace Yandex.Money.WP.View.Controls
{
    using System.Windows.Controls;

    public partial class DepositionDetailsControl
    {
        public DepositionDetailsControl()
        {
            InitializeComponent();
        }
    }
}
