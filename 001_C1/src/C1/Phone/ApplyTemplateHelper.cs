using System;

namespace C1.Phone
{
    internal static class ApplyTemplateHelper
    {
        /// <summary>
        /// Appends to errors when a required part is missing or a part is not of the expected type.
        /// </summary>
        internal static void VerifyTemplateChild(Type type, string kind, string name, object child, bool required, ref string errors)
        {
            if (child == null)
            {
                if (required)
                    errors += string.Format("Missing required {0} '{1}'. ", kind, name);
            }
            else if (!type.IsInstanceOfType(child))
            {
                errors += string.Format("The {0} '{1}' is a {2}, not a {3}. ", kind, name, child.GetType().Name, type.Name);
            }
        }
    }
}
