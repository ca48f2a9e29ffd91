using System;
using System.ComponentModel;
using System.Linq;
using C1.Phone;
using C1.Phone.Design;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Design.Tests
{
    public class AttributeTableTests
    {
        static T[] Of<T>(System.Collections.IEnumerable attributes)
        {
            return attributes.OfType<T>().ToArray();
        }

        [Fact]
        public void TableHoldsTheNumericBoxCategoriesEditorsAndBinding()
        {
            var table = new ProvideAttributeTable().AttributeTable;

            var category = Of<ToolboxCategoryAttribute>(table.GetCustomAttributes(typeof(C1NumericBox))).Single();
            Assert.Equal("VelteNor", category.CategoryPath);
            Assert.True(category.AlwaysShows);
            Assert.True(Of<ToolboxBrowsableAttribute>(table.GetCustomAttributes(typeof(C1NumericBox))).Single().Browsable);
            Assert.Equal("Value", Of<DefaultBindingPropertyAttribute>(table.GetCustomAttributes(typeof(C1NumericBox))).Single().Name);
            Assert.Equal(typeof(C1.Design.UntypedStringEditor).AssemblyQualifiedName,
                Of<EditorAttribute>(table.GetCustomAttributes(typeof(C1NumericBox), "Watermark")).Single().EditorTypeName);
            Assert.Equal("Common Properties", Of<CategoryAttribute>(table.GetCustomAttributes(typeof(C1NumericBox), "Interval")).Single().Category);
        }

        [Fact]
        public void ControlsOfTheC1AssemblyGetTheAboutFeatureAndTheirDocumentation()
        {
            var table = new ProvideAttributeTable().AttributeTable;

            Assert.Equal("AboutContextMenuProvider", Of<FeatureAttribute>(table.GetCustomAttributes(typeof(C1DateTimePicker))).Single().FeatureProviderType.Name);
            Assert.Equal("Represents a control that allows the user to choose date or time.",
                Of<DescriptionAttribute>(table.GetCustomAttributes(typeof(C1DateTimePicker))).Single().Description);
            Assert.Equal("Gets or sets whether control is open.", Of<DescriptionAttribute>(table.GetCustomAttributes(typeof(C1Popup), "IsOpen")).Single().Description);
            // Outside Visual Studio the parts are listed under Control Parts; the stand-in controls carry no product mark.
            Assert.Equal("VelteNor/Control Parts", Of<ToolboxCategoryAttribute>(table.GetCustomAttributes(typeof(C1Popup))).Single().CategoryPath);
            Assert.Empty(Of<FeatureAttribute>(table.GetCustomAttributes(typeof(C1NumericBox))));
        }

        [Fact]
        public void AboutActionNamesTheSelectionAndShowsItsVersion()
        {
            var table = new ProvideAttributeTable().AttributeTable;
            var feature = Of<FeatureAttribute>(table.GetCustomAttributes(typeof(C1DateTimePicker))).Single();
            var provider = (PrimarySelectionContextMenuProvider)Activator.CreateInstance(feature.FeatureProviderType);
            var selection = new Selection(new ModelItem(new C1DateTimePicker()));
            var action = (MenuAction)provider.Items.Single();

            provider.Update(selection);
            using (var watcher = new MessageBoxWatcher())
            {
                action.Invoke(selection);
                Assert.Equal("About C1DateTimePicker...", action.DisplayName);
                // The box is about the selected control: it names it and gives its library's version.
                string shown = watcher.Shown.Single();
                Assert.Contains("C1DateTimePicker", shown);
                Assert.Contains("1.0.20113.210", shown);
            }
        }

        class FailingTable : ProvideAttributeTableBase
        {
            protected override void AttributeTableHook()
            {
                // Only member accesses name a member: a method call can't be registered.
                AddCustomAttributes<C1Popup>(x => x.ToString(), new BrowsableAttribute(false));
            }
        }

        [Fact]
        public void AFailingHookIsReportedInAMessageBoxAndThrown()
        {
            using (var watcher = new MessageBoxWatcher())
            {
                Assert.Throws<InvalidCastException>(() => new FailingTable().AttributeTable);
                Assert.Equal(new[] { ": Error loading design attributes" }, watcher.Shown);
            }
        }
    }
}
