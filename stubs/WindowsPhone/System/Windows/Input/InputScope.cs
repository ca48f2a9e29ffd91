// Stands in for Silverlight's System.Windows.Input.InputScope (which on-screen keyboard a text box asks for).
using System.Collections;
using System.Collections.Generic;

namespace System.Windows.Input
{
    public sealed class InputScope : DependencyObject
    {
        public InputScope()
        {
            Names = new List<object>();
        }

        public IList Names { get; private set; }

        /// <summary>XAML text: the name of one InputScopeNameValue.</summary>
        internal static InputScope Parse(string text)
        {
            var scope = new InputScope();
            scope.Names.Add(new InputScopeName { NameValue = (InputScopeNameValue)Enum.Parse(typeof(InputScopeNameValue), text, true) });
            return scope;
        }
    }
}
