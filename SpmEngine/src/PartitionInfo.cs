namespace SpmEngine {
    /// <summary>
    /// Row and page counts of one partition (sys.dm_db_partition_stats).
    /// </summary>
    public class PartitionInfo {
        public readonly long RowsCount;
        public readonly long PagesCount;

        public PartitionInfo(long rows, long pages) {
            this.RowsCount = rows;
            this.PagesCount = pages;
        }
    }
}
