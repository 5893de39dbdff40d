/*
 * Keeps bool values in the inner list of CollectionBase, boxing each one. The typed indexer and
 * the add, insert, search and remove members cast values back to bool.
 */
using System;
using System.Collections;

namespace SpmEngine
{
    public class BoolCollection : CollectionBase
    {
        #region Add methods
        public bool this[int index]
        {
            get { return (bool)List[index]; }
            set { List[index] = value; }
        }

        public int Add(bool value)
        {
            return List.Add(value);
        }

        public void AddRange(ICollection items)
        {
            // Each item is cast to bool. If an item of another type turns up, an
            // InvalidCastException is thrown, and the items before it stay added.
            foreach (bool val in items)
            {
                List.Add(val);
            }
        }

        public int IndexOf(bool value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, bool value)
        {
            List.Insert(index, value);
        }

        public void Remove(bool value)
        {
            List.Remove(value);
        }

        #endregion
    }
}
