using System.Collections.Generic;

namespace JalnetixControls.AddControl
{
    /// <summary>
    /// A list that only grows: Add appends, MyObj gives the items in the order they were added.
    /// </summary>
    public class MyObject<T>
    {
        private readonly List<T> _items = new List<T>();

        public T[] MyObj => _items.ToArray();

        public void Add(T item)
        {
            _items.Add(item);
        }
    }
}
