using System;
using System.Collections;

namespace SpmEngine
{	
	public class FileGroupCollection : CollectionBase
	{
        /// <summary>
        /// Индексатор, позволяющий получить файловую группу по имени.
        /// </summary>
        /// <param name="name">Имя файловой группы.</param>
        public FileGroup this[string name]
        {
            get
            {
                // Linear search with an exact, case-sensitive name match. Returns null when no
                // filegroup matches.
                foreach (FileGroup fg in List)
                {
                    if (fg.Name == name)
                    {
                        return fg;
                    }
                }
                return null;
            }
        }

        /// <summary>
		/// Represent FileGroup item with passed index.
		/// </summary>
		public FileGroup this[int index]
		{
			get { return (FileGroup)List[index]; }
			set	{ List[index] = value; }
        }

		//methods
		public int Add(FileGroup value)
		{
			return List.Add(value);
		}

		public int IndexOf(FileGroup value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, FileGroup value)
		{
			List.Insert(index, value);
		}

		public void Remove(FileGroup value)
		{
			List.Remove(value);
		}		
	}
}
