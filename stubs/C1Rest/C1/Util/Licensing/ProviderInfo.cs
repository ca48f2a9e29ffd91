// Stand-in for the controls library's design-time ProviderInfo (the About box), which the About menu action calls.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace C1.Util.Licensing
{
    public static class ProviderInfo
    {
        /// <summary>Shows the control's name, product and version in a message box.</summary>
        public static void ShowAboutBox(object control)
        {
            var type = control.GetType();
            var assembly = type.Assembly;
            var product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
            var version = (AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyInformationalVersionAttribute));
            MessageBox.Show(String.Format("{0}\n{1}\nVersion {2}", type.Name, product != null ? product.Product : assembly.GetName().Name,
                version != null ? version.InformationalVersion : assembly.GetName().Version.ToString()), "About " + type.Name);
        }
    }
}
