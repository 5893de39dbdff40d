/*
 * Checks that CanSwitchPartitionTo accepts a table whose columns match the partitioned Orders
 * table, and names the first difference otherwise. Orders sits on a scheme with one bound, 10,
 * that maps all partitions to fg01, and is partitioned by id. The private CreateTable builds both
 * the partitioned table and the plain ones, which differ only in whether id is nullable.
 */
using Xunit;

namespace SpmEngine.Tests.Switching
{
    public class SwitchTests : BaseTest
    {
        protected override PartitionScheme CreateScheme()
        {
            PartitionFunction function = new PartitionFunction("pf", BoundarySide.Right, SqlDataType.Int);
            function.AddBounds(10);
            PartitionScheme scheme = new PartitionScheme("ps", function);
            scheme.AllToFilegroup(Fg01.Name);
            return scheme;
        }

        protected override DbTable CreateTable(PartitionScheme space)
        {
            return CreateTable("Orders", space, false);
        }

        private DbTable CreateTable(string name, DataSpace space, bool nullableId)
        {
            DbTable table = new DbTable("dbo", name, space);
            table.PartitioningColumn = table.AddColumn("id", SqlDataType.Int, 4, nullableId);
            table.AddColumn("name", "varchar", "varchar", 20, true);
            Db.Tables.Add(table);
            return table;
        }

        [Fact]
        public void SwitchIsRefusedWithTheReason()
        {
            Assert.Equal(string.Empty, Table.CanSwitchPartitionTo(CreateTable("Staging", Fg01, false)));
            // The types match, so nullability is the first difference found; tables are named as
            // [schema].[name].
            Assert.Equal("column [id] differs in nullability: not null in table [dbo].[Orders], null in table [dbo].[Archive].",
                Table.CanSwitchPartitionTo(CreateTable("Archive", Fg01, true)));
        }
    }
}
