// Stand-in for the designer's Microsoft.Windows.Design.Model.ModelItemCollection (designer host API).
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Windows.Design.Model
{
    /// <summary>The items of a collection property, as ModelItems over the list's objects.</summary>
    public class ModelItemCollection : IEnumerable<ModelItem>
    {
        readonly IList list;
        readonly List<ModelItem> items = new List<ModelItem>();

        internal ModelItemCollection(IList list)
        {
            this.list = list;
            foreach (var value in list)
                items.Add(new ModelItem(value));
        }

        public int Count
        {
            get { return items.Count; }
        }

        public void Add(ModelItem item)
        {
            list.Add(item.GetCurrentValue());
            items.Add(item);
        }

        public bool Remove(ModelItem item)
        {
            var index = list.IndexOf(item.GetCurrentValue());
            if (index < 0) return false;
            list.RemoveAt(index);
            items.RemoveAt(index);
            return true;
        }

        public IEnumerator<ModelItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
