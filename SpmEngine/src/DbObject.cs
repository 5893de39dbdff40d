namespace SpmEngine {
    /// <summary>
    /// Anything of the database that has a name: columns, indexes, keys and the top-level objects.
    /// </summary>
    public abstract class DbObject {
        public readonly string Name;

        protected DbObject(string name) {
            this.Name = name;
        }

        /// <summary>
        /// The name as an identifier in scripts, e.g. [Order Details].
        /// </summary>
        public string NameQuoted {
            get { return GenOptions.Inst.FormatID(this.Name); }
        }
    }
}
