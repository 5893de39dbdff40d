/*
 * Base for partitioning tests. It builds an in-memory Database with seven filegroups (PRIMARY and
 * fg01 to fg06), then calls the subclass factories in a fixed chain. Each factory gets the
 * previous result: table, then partition column, function, scheme and target indexes, with
 * StartActions before the chain and AdditionalActions after it.
 */
using System.Data.SqlTypes;

namespace SpmEngine.Tests.Partitioning
{
    public abstract class BaseTest
    {
        protected readonly Database Db;
        protected readonly DbTable Table;
        protected readonly PartitionScheme Scheme;
        protected readonly PartitionFunction Function;
        protected readonly DbColumn Parameter;
        protected readonly DbIndexCollection Indexes;

        protected readonly FileGroup FgPrimary;
        protected readonly FileGroup Fg01;
        protected readonly FileGroup Fg02;
        protected readonly FileGroup Fg03;
        protected readonly FileGroup Fg04;
        protected readonly FileGroup Fg05;
        protected readonly FileGroup Fg06;

        protected abstract PartitionScheme CreateScheme(PartitionFunction function);
        protected abstract PartitionFunction CreateFunction(DbColumn parameter);
        protected abstract DbColumn CreateParameter(DbTable table);
        protected abstract DbTable CreateTable(Database db);
        protected abstract DbIndexCollection CreateTargetIndexes(DbTable table, PartitionScheme scheme);

        #region Constructor and destructor

        /// <summary>
        /// These overridable methods run inside the base constructor, before any derived
        /// constructor body, so overrides cannot rely on fields that a derived constructor assigns.
        /// </summary>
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

            // Runs once the filegroups exist but before the table is created.
            StartActions();

            Table = CreateTable(Db);
            Parameter = CreateParameter(Table);
            Function = CreateFunction(Parameter);
            Scheme = CreateScheme(Function);

            Indexes = CreateTargetIndexes(Table, Scheme);

            AdditionalActions();
        }

        #endregion

        protected virtual void StartActions()
        {
        }

        protected virtual void AdditionalActions()
        {
        }
    }
}
