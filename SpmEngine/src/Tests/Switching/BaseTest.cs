/*
 * Base for switching tests. It builds an in-memory Database with the filegroups PRIMARY and fg01
 * to fg06, asks the subclass for a partition scheme, and then for a table created on that scheme.
 * The scheme is not kept in a field; it is only passed to CreateTable.
 */
using System.Data.SqlTypes;

namespace SpmEngine.Tests.Switching
{
    public abstract class BaseTest
    {
        protected readonly Database Db;
        protected readonly DbTable Table;

        protected abstract DbTable CreateTable(PartitionScheme space);
        protected abstract PartitionScheme CreateScheme();

        protected readonly FileGroup FgPrimary;
        protected readonly FileGroup Fg01;
        protected readonly FileGroup Fg02;
        protected readonly FileGroup Fg03;
        protected readonly FileGroup Fg04;
        protected readonly FileGroup Fg05;
        protected readonly FileGroup Fg06;

        #region Constructor and destructor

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

            // Both factories run inside the base constructor, so derived constructor bodies have
            // not yet run when they are called.
            PartitionScheme scheme = CreateScheme();
            Table = CreateTable(scheme);
        }

        #endregion
    }
}
