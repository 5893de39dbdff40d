/*
 * Typed list of strings over CollectionBase, with joining and array conversion. Inside namespace
 * SpmEngine this class is found before System.Collections.Specialized.StringCollection, even in
 * files that import that namespace.
 */
using System;
using System.Collections;

namespace SpmEngine
{
    public class StringCollection : CollectionBase
    {
        public string this[int index]
        {
            get { return (string)List[index]; }
            set { List[index] = value; }
        }

        public int Add(string value)
        {
            return List.Add(value);
        }

        public void AddRange(ICollection items)
        {
            foreach (string s in items)
            {
                List.Add(s);
            }
        }

        public int IndexOf(string value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, string value)
        {
            List.Insert(index, value);
        }

        public void Remove(string value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Puts the delimiter only between items, so a, b and c with ", " give "a, b, c". A single
        /// item comes back alone, and an empty list gives an empty string.
        /// </summary>
        public string ToOneString(string delimiter)
        {
            string res = string.Empty;
            if (List.Count > 0)
            {
                for (int i = 0; i < List.Count - 1; i++)
                {
                    res += this[i] + delimiter;
                }
                res += this[List.Count - 1];
            }
            return res;
        }

        public string[] ToStringArray()
        {
            // The copy has the same length and order as the collection; later changes to either do
            // not affect the other.
            string[] array = new string[this.Count];
            for (int i = 0; i < this.Count; i++)
            {
                array[i] = this[i];
            }
            return array;
        }
    }
}
