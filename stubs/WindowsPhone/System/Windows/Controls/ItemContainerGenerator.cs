// Stands in for Silverlight's System.Windows.Controls.ItemContainerGenerator: makes, maps and recycles the containers of an ItemsControl's items.
using System.Collections.Generic;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public sealed class ItemContainerGenerator : IRecyclingItemContainerGenerator
    {
        readonly ItemsControl _owner;
        readonly Dictionary<int, DependencyObject> _realized = new Dictionary<int, DependencyObject>();
        readonly Dictionary<DependencyObject, object> _itemOf = new Dictionary<DependencyObject, object>();
        readonly Queue<DependencyObject> _recycled = new Queue<DependencyObject>();
        int _position = -1;
        int _step = 1;

        internal ItemContainerGenerator(ItemsControl owner)
        {
            _owner = owner;
        }

        public DependencyObject ContainerFromIndex(int index)
        {
            DependencyObject container;
            return _realized.TryGetValue(index, out container) ? container : null;
        }

        public int IndexFromContainer(DependencyObject container)
        {
            foreach (var pair in _realized)
            {
                if (pair.Value == container)
                    return pair.Key;
            }
            return -1;
        }

        public ItemContainerGenerator GetItemContainerGeneratorForPanel(Panel panel)
        {
            return ItemsControl.GetItemsOwner(panel) == _owner ? this : null;
        }

        /// <summary>Positions here count items from the first (Offset is always 0).</summary>
        public GeneratorPosition GeneratorPositionFromIndex(int itemIndex)
        {
            return new GeneratorPosition(itemIndex, 0);
        }

        public IDisposable StartAt(GeneratorPosition position, GeneratorDirection direction, bool allowStartAtRealizedItem)
        {
            _position = position.Index + position.Offset;
            _step = direction == GeneratorDirection.Forward ? 1 : -1;
            return new Generation(this);
        }

        /// <summary>The container of the next item (null past the last); new when it was not realized before.</summary>
        public DependencyObject GenerateNext(out bool isNewlyRealized)
        {
            isNewlyRealized = false;
            if (_position < 0 || _position >= _owner.Items.Count)
                return null;
            int index = _position;
            _position += _step;
            return Realize(index, out isNewlyRealized);
        }

        public void PrepareItemContainer(DependencyObject container)
        {
            object item;
            if (_itemOf.TryGetValue(container, out item))
                _owner.PrepareContainerForItem(container, item);
        }

        /// <summary>Takes the containers from their items; they are handed out again for other items.</summary>
        public void Recycle(GeneratorPosition position, int count)
        {
            int start = position.Index + position.Offset;
            for (int index = start; index < start + count; index++)
            {
                var container = Unrealize(index);
                if (container != null && container != _owner.Items[index])
                    _recycled.Enqueue(container);
            }
        }

        internal DependencyObject Realize(int index, out bool isNewlyRealized)
        {
            DependencyObject container;
            isNewlyRealized = false;
            if (_realized.TryGetValue(index, out container))
                return container;
            var item = _owner.Items[index];
            if (_owner.IsItemItsOwnContainer(item))
            {
                container = item as DependencyObject;
                isNewlyRealized = true;
            }
            else if (_recycled.Count > 0)
                container = _recycled.Dequeue();
            else
            {
                container = _owner.GetContainerForItem();
                isNewlyRealized = true;
            }
            if (container == null)
                return null;
            _realized[index] = container;
            _itemOf[container] = item;
            return container;
        }

        DependencyObject Unrealize(int index)
        {
            DependencyObject container;
            if (!_realized.TryGetValue(index, out container))
                return null;
            _realized.Remove(index);
            object item;
            if (_itemOf.TryGetValue(container, out item))
            {
                _itemOf.Remove(container);
                _owner.ClearContainerForItem(container, item);
            }
            return container;
        }

        /// <summary>The items changed: every container is cleared and forgotten.</summary>
        internal void Reset()
        {
            foreach (var index in new List<int>(_realized.Keys))
                Unrealize(index);
            _recycled.Clear();
        }

        sealed class Generation : IDisposable
        {
            readonly ItemContainerGenerator _generator;

            public Generation(ItemContainerGenerator generator)
            {
                _generator = generator;
            }

            public void Dispose()
            {
                _generator._position = -1;
            }
        }
    }
}
