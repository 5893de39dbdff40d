namespace SpmEngine {
    using System.Collections;
    using System.Collections.Specialized;

    /// <summary>
    /// The columns of a table by name, kept in their ordinal order. Enumeration yields
    /// DictionaryEntry items (name, DbColumn).
    /// </summary>
    public class DbColumnDictionary : IEnumerable {
        private readonly OrderedDictionary columns = new OrderedDictionary();

        public int Count {
            get { return this.columns.Count; }
        }

        public DbColumn this[int index] {
            get { return (DbColumn)this.columns[index]; }
        }

        /// <summary>
        /// Null when there is no column of that name.
        /// </summary>
        public DbColumn this[string name] {
            get { return (DbColumn)this.columns[name]; }
        }

        public ICollection Values {
            get { return this.columns.Values; }
        }

        public void Add(DbColumn column) {
            this.columns.Add(column.Name, column);
        }

        public IEnumerator GetEnumerator() {
            return this.columns.GetEnumerator();
        }
    }
}
