// Stand-in for the designer's Microsoft.Windows.Design.Model.ModelItem (designer host API): the model of one object on the design surface.
using System;

namespace Microsoft.Windows.Design.Model
{
    /// <summary>Wraps one object of the edited document; its properties are read and written on the object.</summary>
    public class ModelItem
    {
        readonly object value;

        public ModelItem(object value)
        {
            if (value == null) throw new ArgumentNullException("value");
            this.value = value;
            Properties = new ModelPropertyCollection(this);
        }

        public Type ItemType
        {
            get { return value.GetType(); }
        }

        public ModelPropertyCollection Properties { get; private set; }

        /// <summary>The property that holds the object's content: Content, else Items, else Children.</summary>
        public ModelProperty Content
        {
            get { return Properties.Find("Content") ?? Properties.Find("Items") ?? Properties.Find("Children"); }
        }

        public object GetCurrentValue()
        {
            return value;
        }
    }
}
