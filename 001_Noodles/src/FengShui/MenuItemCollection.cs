using System.Collections;
using System.Collections.Generic;

namespace Noodles.FengShui
{
    /// <summary>
    /// The items of a menu, or the children of an item, in order. Lookup by name also finds
    /// nested children: the items of this collection are tried first, then each item's children
    /// in turn, so a top-level item wins over a child of the same name.
    /// </summary>
    public class MenuItemCollection : IEnumerable<MenuItem>
    {
        private List<MenuItem> m_items = new List<MenuItem>();

        public int Count
        {
            get { return m_items.Count; }
        }

        public MenuItem this[int index]
        {
            get { return m_items[index]; }
        }

        /// <summary>
        /// The item with this name, searched as the class summary says; null when none has it.
        /// </summary>
        public MenuItem this[string name]
        {
            get
            {
                for (int i = 0; i < m_items.Count; i++)
                {
                    if (m_items[i].name == name)
                        return m_items[i];
                }
                for (int i = 0; i < m_items.Count; i++)
                {
                    MenuItem found = m_items[i].children[name];
                    if (found != null)
                        return found;
                }
                return null;
            }
        }

        public bool ContainsKey(string name)
        {
            return this[name] != null;
        }

        public void Add(MenuItem item)
        {
            m_items.Add(item);
        }

        public void Insert(int index, MenuItem item)
        {
            m_items.Insert(index, item);
        }

        public void Remove(string name)
        {
            m_items.Remove(this[name]);
        }

        public void Remove(MenuItem item)
        {
            m_items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            m_items.RemoveAt(index);
        }

        public int IndexOf(MenuItem item)
        {
            return m_items.IndexOf(item);
        }

        public void Clear()
        {
            m_items.Clear();
        }

        public IEnumerator<MenuItem> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
    }
}
