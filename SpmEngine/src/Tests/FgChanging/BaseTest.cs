/*
 * Builds an in-memory Database with PRIMARY and six filegroups, fg01 to fg06, for the
 * filegroup-change tests. A subclass then defines the partition function, the scheme on it and the
 * tables, in that order. Afterwards each partitioned table gets a fresh partition list with one
 * entry per scheme filegroup, numbered from 1.
 */
namespace SpmEngine.Tests.FgChanging
{
    public abstract class BaseTest
    {
        protected readonly Database Db;
        protected readonly PartitionScheme Scheme;
        protected readonly PartitionFunction Function;
        protected readonly FileGroup FgPrimary;
        protected readonly FileGroup Fg01;
        protected readonly FileGroup Fg02;
        protected readonly FileGroup Fg03;
        protected readonly FileGroup Fg04;
        protected readonly FileGroup Fg05;
        protected readonly FileGroup Fg06;

        public BaseTest()
        {
            Db = new Database();

            FgPrimary = new FileGroup("PRIMARY");
            Db.Filegroups.Add(FgPrimary);
            Fg01 = new FileGroup("fg01");
            Db.Filegroups.Add(Fg01);
            Fg02 = new FileGroup("fg02");
            Db.Filegroups.Add(Fg02);
            Fg03 = new FileGroup("fg03");
            Db.Filegroups.Add(Fg03);
            Fg04 = new FileGroup("fg04");
            Db.Filegroups.Add(Fg04);
            Fg05 = new FileGroup("fg05");
            Db.Filegroups.Add(Fg05);
            Fg06 = new FileGroup("fg06");
            Db.Filegroups.Add(Fg06);

            // These abstract calls run inside the base constructor, before any derived constructor
            // body. Overrides can therefore rely only on the filegroup fields and on fields set by
            // initializers.
            Function = CreateFunction();
            Scheme = CreateScheme(Function);
            CreateTables(Scheme);

            foreach (DbTable table in Db.Tables.Values)
            {
                if (table.Partitioned)
                {
                    table.Partitions = new PartitionInfoCollection();
                    for (int i = 0; i < Scheme.Filegroups.Count; i++)
                    {
                        table.AddPartition(i + 1, 10, 3);
                    }
                }
            }
        }

        protected abstract PartitionFunction CreateFunction();
        protected abstract PartitionScheme CreateScheme(PartitionFunction function);
        protected abstract void CreateTables(PartitionScheme scheme);

    }
}
