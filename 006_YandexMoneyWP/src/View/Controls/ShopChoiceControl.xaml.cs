using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Yandex.Money.API;
using Yandex.Money.WP.View.Controls.Interfaces;

namespace Yandex.Money.WP.View.Controls
{
    /// <summary>
    /// Контрол, реализующий выбор суммы из предложенных в магазине вариантов (обычно: 100, 200, 500 и 1000 рублей).
    /// </summary>
    public partial class ShopChoiceControl : UserControl, IShopChoiceField
    {
        public ShopChoiceControl()
        {
            InitializeComponent();
        }

        #region IShopChoiceField Members

        /// <summary>
        /// Привязывает к полю список для выбора.
        /// </summary>
        /// <param name="source">Источник данных для привязки</param>
        /// <param name="propertyName">Имя свойства источника данных для привязки</param>
        public void BindList(object source, string propertyName)
        {
            // One-way: the list follows changes to the source property but a selection is not
            // written back through this binding.
            var binding = new Binding
                              {
                                  Source = source,
                                  Path = new PropertyPath(propertyName),
                                  Mode = BindingMode.OneWay
                              };
            // Replaces any earlier binding, so calling BindList again switches the list to the new
            // source.
            ChoiceList.SetBinding(ItemsControl.ItemsSourceProperty, binding);
        }
        public void SetLabel(string label)
        {
            Label.Text = label;
        }

        #endregion

        private void ChoiceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var item in e.AddedItems.OfType<XformChoiceItem>())
                item.IsSelected = true;
        }
    }
}
