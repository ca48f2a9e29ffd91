// Stand-in for the designer's Microsoft.Windows.Design.Model.ModelProperty (designer host API).
using System;
using System.Collections;
using System.Reflection;

namespace Microsoft.Windows.Design.Model
{
    /// <summary>One property of a ModelItem, read and written on the item's object.</summary>
    public class ModelProperty
    {
        readonly ModelItem owner;
        readonly PropertyInfo info;

        internal ModelProperty(ModelItem owner, PropertyInfo info)
        {
            this.owner = owner;
            this.info = info;
        }

        /// <summary>True while the property holds a value other than its type's default.</summary>
        public bool IsSet
        {
            get { return !Equals(info.GetValue(owner.GetCurrentValue(), null), DefaultValue()); }
        }

        /// <summary>The items of a collection property.</summary>
        public ModelItemCollection Collection
        {
            get
            {
                var list = info.GetValue(owner.GetCurrentValue(), null) as IList;
                return list == null ? null : new ModelItemCollection(list);
            }
        }

        public void SetValue(object value)
        {
            var item = value as ModelItem;
            info.SetValue(owner.GetCurrentValue(), item != null ? item.GetCurrentValue() : value, null);
        }

        public void ClearValue()
        {
            info.SetValue(owner.GetCurrentValue(), DefaultValue(), null);
        }

        object DefaultValue()
        {
            return info.PropertyType.IsValueType ? Activator.CreateInstance(info.PropertyType) : null;
        }
    }
}
