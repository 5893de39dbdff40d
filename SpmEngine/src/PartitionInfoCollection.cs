namespace SpmEngine {
    /// <summary>
    /// The partitions of a table in the order they were added.
    /// </summary>
    public class PartitionInfoCollection : System.Collections.CollectionBase {
        public PartitionInfo this[int index] {
            get { return (PartitionInfo)List[index]; }
        }

        public int Add(PartitionInfo info) {
            return List.Add(info);
        }
    }
}
