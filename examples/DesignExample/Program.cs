using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using C1.Phone;
using C1.Phone.Design;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Model;

namespace DesignExample
{
    /// <summary>
    /// The designer's part: asks the design assembly for its attribute table, prints what it holds for a few
    /// controls, then shows a control's context menu and picks "About" (pressing OK on the box it shows).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            AttributeTable table = new ProvideAttributeTable().AttributeTable;
            Print(table, typeof(C1DateTimePicker), "SelectedDate");
            Print(table, typeof(C1NumericBox), "Watermark", "Value");
            Print(table, typeof(C1MenuItem), "Header", "Items");
            Print(table, typeof(C1Separator));

            var feature = table.GetCustomAttributes(typeof(C1DateTimePicker)).OfType<FeatureAttribute>().First();
            var menu = (PrimarySelectionContextMenuProvider)Activator.CreateInstance(feature.FeatureProviderType);
            var selection = new Selection(new ModelItem(new C1DateTimePicker()));
            menu.Update(selection);
            var about = (MenuAction)menu.Items.First();
            Console.WriteLine("context menu: " + about.DisplayName);

            // The designer's user reads the box and presses OK.
            var user = new Timer { Interval = 100 };
            user.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    var buttons = form.GetType().GetField("buttons", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text == null || buttons == null)
                        continue;
                    Console.WriteLine("message box \"" + form.Text + "\": " + ((string)text.GetValue(form)).Replace("\n", " | "));
                    ((Button[])buttons.GetValue(form))[0].PerformClick();
                    break;
                }
            };
            user.Start();
            about.Invoke(selection);
            user.Dispose();
            return 0;
        }

        static void Print(AttributeTable table, Type type, params string[] members)
        {
            Console.WriteLine(type.Name + ":");
            foreach (var attribute in table.GetCustomAttributes(type))
                Console.WriteLine("  " + Describe(attribute));
            foreach (var member in members)
            {
                foreach (var attribute in table.GetCustomAttributes(type, member))
                    Console.WriteLine("  " + member + ": " + Describe(attribute));
            }
        }

        static string Describe(object attribute)
        {
            var name = attribute.GetType().Name.Replace("Attribute", "");
            var value = attribute.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.Name != "TypeId" && p.GetIndexParameters().Length == 0)
                .Select(p => p.Name + "=" + Format(p.GetValue(attribute, null)));
            return name + " (" + string.Join(", ", value) + ")";
        }

        static string Format(object value)
        {
            var types = value as Type[];
            if (types != null)
                return string.Join("/", types.Select(t => t.Name));
            var type = value as Type;
            var text = type != null ? type.Name : Convert.ToString(value);
            // Assembly-qualified type names are shown by their type name.
            return text.Contains(", Version=") ? text.Substring(0, text.IndexOf(',')) : text;
        }
    }
}
