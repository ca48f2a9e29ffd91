// Stand-in for the designer's Microsoft.Windows.Design.ToolboxCategoryAttribute (designer host API).
using System;

namespace Microsoft.Windows.Design
{
    /// <summary>The Toolbox category a control is listed under.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ToolboxCategoryAttribute : Attribute
    {
        public ToolboxCategoryAttribute(string categoryPath, bool alwaysShows)
        {
            CategoryPath = categoryPath;
            AlwaysShows = alwaysShows;
        }

        public string CategoryPath { get; private set; }

        public bool AlwaysShows { get; private set; }
    }
}
