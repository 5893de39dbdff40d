namespace SpmEngine {
    /// <summary>
    /// Where a table or index is stored: a filegroup or a partition scheme.
    /// </summary>
    public abstract class DataSpace : TopDbObject {
        protected DataSpace(string name)
            : base(name) {
        }

        /// <summary>
        /// The text after ON in CREATE TABLE / CREATE INDEX; column is the partitioning column for
        /// a scheme.
        /// </summary>
        public abstract string GetDefinition(bool quoted, string column);
    }
}
