using System;
using System.Resources;
using System.Globalization;
using System.Windows;
using System.Reflection;
using System.Text.RegularExpressions;

namespace C1.Silverlight.Resources
{
    /// <summary>
    /// Helper class to get localized strings from resource files using the current UI culture.
    /// </summary>
    public class Common<R> where R:Common<R>, new()
    {
        /// <summary>
        /// Little class to let the client refer to localized strings like strings from an indexer property.
        /// </summary>
        public struct S
        {
            /// <summary>
            /// Gets a string from the resource file (specific culture).
            /// </summary>
            /// <param name="name">String to retrieve.</param>
            /// <param name="culture">CultureInfo indentifier language resource file.</param>
            /// <returns></returns>
            public string GetString(string name, CultureInfo culture)
            {
                // if the app has its own resmgr, try to get our string (can be missing)
                // otherwise, ignore it and return our own string
                if (_resMgrApp != null)
                {
                    // Any exception from the application's manager falls back to this assembly's
                    // own strings.
                    try { string s = _resMgrApp.GetString(name, culture); if (s != null) return s; }
                    catch { }
                }
                return _resMgrC1.GetString(name, culture);
            }
        }

        /// <summary>
        /// Static fields of a generic type are separate for each R, so every Common&lt;R&gt; builds
        /// and keeps its own pair of managers.
        /// </summary>
        static ResourceManager _resMgrC1;
        static ResourceManager _resMgrApp;
        /// <summary>
        /// Gets a reference to an indexer property giving access to the strings of the C1 Assembly (according to the current UI culture).
        /// </summary>
        public static S ResourceManager
        {
            get
            {
                // Built once on first access; later calls reuse both managers.
                if (_resMgrC1 == null)
                {
                    // our own resources
                    var assm = typeof(R).Assembly;
                    // Takes the simple name before the first comma and then strips every dot
                    // followed by a digit. Example: "Lib.Phone.4.0" becomes "Lib.Phone".
                    var assmName = assm.FullName.Split(',')[0];
                    assmName = Regex.Replace(assmName, @"\.\d", @"");
                    string ns = typeof(R).Namespace;
                    // Example: namespace "A.Silverlight.Resources" becomes "A.Phone.Resources".
                    // Underscores in the type name turn into dots, so "X_Y" becomes "X.Y".
                    ns = ns.Replace("Silverlight", "Phone");
                    string resource = typeof(R).Name.Replace("_", ".");
                    _resMgrC1 = new ResourceManager(ns + "." + resource, typeof(R).Assembly);

                    //application resources

                    if (Application.Current != null)
                    {
                        // this call to GetType actually loads the dll if not yet
                        var assmApp = Application.Current.GetType().Assembly;

                        // app resources are looked up under the app's Resources namespace
                        // with the same name as the C1 assembly

                        string appRes = Application.Current.GetType().Namespace + ".Resources." + assmName;

                        _resMgrApp = new System.Resources.ResourceManager(appRes, assmApp);

                        // see if there is such a resource entry in our application
                        if (_resMgrApp != null)
                        {
                            try
                            {
                                CultureInfo culture = CultureInfo.CurrentUICulture;
                                // Checked only once, for the UI culture current at first access,
                                // with parent cultures allowed. A null set or any exception drops
                                // the application manager for good.
                                ResourceSet set = _resMgrApp.GetResourceSet(culture, true, true);
                                if (set == null)
                                {
                                    _resMgrApp = null; // nope, resources might be in the zip or the xap
                                }
                            }
                            catch
                            {
                                _resMgrApp = null;
                            }
                        }
                    }
                }
                // S holds no state; every lookup goes through the static managers.
                return new S();
            }
        }
    }
}
