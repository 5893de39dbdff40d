/*
 * Checks the scripts built for partition functions, schemes, a table on a scheme and an XML index,
 * and the range condition of each partition. Each override receives what the one before it built.
 * As a result, the function's parameter is the table's own id column, and the key index sits on
 * that same scheme.
 */
using System;
using System.Globalization;
using System.Threading;
using Xunit;

namespace SpmEngine.Tests.Partitioning
{
    /// <summary>
    /// [dbo].[Orders] on PRIMARY, partitioned by id through a LEFT function with bounds 100 and
    /// 200 on fg01..fg03, with a clustered primary key on id.
    /// </summary>
    public class ScriptTests : BaseTest
    {
        protected override DbTable CreateTable(Database db)
        {
            DbTable table = new DbTable("dbo", "Orders", FgPrimary);
            DbColumn id = table.AddColumn("id", "int", "int", 4, false);
            id.Identity = 1;
            id.Seed = 1;
            // 80 bytes of nvarchar become a declared length of 40, which the scripts below show as
            // nvarchar(40).
            table.AddColumn("name", "nvarchar", "nvarchar", 80, true).Collation = "Latin1_General_CI_AS";
            db.Tables.Add(table);
            return table;
        }

        protected override DbColumn CreateParameter(DbTable table)
        {
            return table.Columns["id"];
        }

        protected override PartitionFunction CreateFunction(DbColumn parameter)
        {
            PartitionFunction function = new PartitionFunction("pfOrders", BoundarySide.Left, parameter);
            // Two bounds give three partitions, one for each filegroup that the scheme adds.
            function.AddBounds(100, 200);
            return function;
        }

        protected override PartitionScheme CreateScheme(PartitionFunction function)
        {
            PartitionScheme scheme = new PartitionScheme("psOrders", function);
            scheme.Filegroups.Add(Fg01.Name);
            scheme.Filegroups.Add(Fg02.Name);
            scheme.Filegroups.Add(Fg03.Name);
            return scheme;
        }

        protected override DbIndexCollection CreateTargetIndexes(DbTable table, PartitionScheme scheme)
        {
            DbIndex pk = new DbIndex("PK_Orders", scheme, IndexType.PrimaryKey, true);
            pk.AddColumn("id", false, false, true);
            DbIndexCollection indexes = new DbIndexCollection();
            indexes.Add(pk);
            return indexes;
        }

        [Fact]
        public void FunctionScriptsFollowTheBoundarySide()
        {
            // The parameter type is written quoted and without a size, since int takes none; the
            // bounds follow in the order they were added.
            Assert.Equal("CREATE PARTITION FUNCTION [pfOrders] ([int]) AS RANGE LEFT FOR VALUES (100, 200)", Function.CreationScript);

            PartitionFunction right = new PartitionFunction("pfNames", BoundarySide.Right, Table.Columns["name"]);
            // A character parameter carries its collation into the function script, and string
            // bounds are written as N'...' literals.
            right.AddBounds("k", "t");
            Assert.Equal("CREATE PARTITION FUNCTION [pfNames] ([nvarchar](40) COLLATE Latin1_General_CI_AS) AS RANGE RIGHT FOR VALUES (N'k', N't')",
                right.CreationScript);

            // A NULL bound read from the server, then another bound, on a binary parameter.
            PartitionFunction bin = new PartitionFunction("pfBin", BoundarySide.Left, new DbColumn("b", SqlDataType.VarBinary, 8));
            // DBNull.Value becomes NULL, and a byte array becomes a 0x hex literal.
            bin.AddBounds(DBNull.Value, new byte[] { 0x10 });
            Assert.Equal("CREATE PARTITION FUNCTION [pfBin] ([varbinary](8)) AS RANGE LEFT FOR VALUES (NULL, 0x10)", bin.CreationScript);

            // A decimal bound is written with a point under a culture whose separator is a comma.
            PartitionFunction dec = new PartitionFunction("pfDec", BoundarySide.Left, new DbColumn("d", SqlDataType.Decimal, 9));
            dec.AddBounds(2.5m);
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 2.5 formatted by the current culture would read 2,5; the finally block
            // restores the thread's culture even when the assertion fails.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.EndsWith("FOR VALUES (2.5)", dec.CreationScript); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void SplitAndMergeNameTheBound()
        {
            // Both scripts take the bound value itself, not a partition number.
            Assert.Equal("ALTER PARTITION FUNCTION [pfOrders]() SPLIT RANGE (150)", Function.SplitScript(150));
            Assert.Equal("ALTER PARTITION FUNCTION [pfOrders]() MERGE RANGE (100)", Function.MergeScript(100));
        }

        [Fact]
        public void SchemeMapsEachPartitionToItsFilegroup()
        {
            Assert.Equal("CREATE PARTITION SCHEME [psOrders] AS PARTITION [pfOrders] TO ([fg01], [fg02], [fg03])", Scheme.CreationScript);
        }

        [Fact]
        public void TableOnSchemeCarriesItsColumnsAndClusteredKey()
        {
            string nl = System.Environment.NewLine;
            // The script takes the new table's key, the scheme, the name of the partitioning
            // column and the index to write as the clustered key; IDENTITY(1,1) comes from the
            // seed and increment set on id.
            Assert.Equal(
                "CREATE TABLE [dbo].[Orders_tmp](" + nl +
                "\t[id] [int] IDENTITY(1,1) NOT NULL," + nl +
                "\t[name] [nvarchar](40) COLLATE Latin1_General_CI_AS NULL," + nl +
                "\t PRIMARY KEY CLUSTERED ([id])," + nl +
                ") ON [psOrders]([id])" + nl,
                Table.TableCreationScript(new ObjKey("dbo", "Orders_tmp"), Scheme, Parameter.Name, Indexes[0]));

            // A secondary XML index with an option: the WITH clause follows the USING clause.
            DbIndex xml = new DbIndex("XIX_Doc", FgPrimary, IndexType.Index, false);
            // A secondary XML index points at its primary XML index, and the first argument of
            // SetXmlPrimaryIndex yields FOR PATH here.
            xml.IsXmlIndex = true;
            xml.SetXmlPrimaryIndex("P", "PXML_Doc");
            xml.FillFactor = 80;
            xml.AddColumn("doc", false, false, false);
            Assert.Equal("CREATE XML INDEX [XIX_Doc] ON [dbo].[Orders_tmp] ([doc]) USING XML INDEX [PXML_Doc] FOR PATH WITH (FILLFACTOR = 80)",
                xml.SeparateScript(new ObjKey("dbo", "Orders_tmp"), null, null, true));
        }

        [Fact]
        public void ConditionsCoverFirstMiddleAndLastPartition()
        {
            // With LEFT, each bound belongs to the partition on its left: partition 1 holds 100 <
            // id <= 200, the first partition has only an upper limit and the last only a lower
            // one.
            Assert.Equal("[id] <= 100", Scheme.GetCondition(0, "id"));
            Assert.Equal("100 < [id] AND [id] <= 200", Scheme.GetCondition(1, "id"));
            Assert.Equal("200 < [id]", Scheme.GetCondition(2, "id"));
            // GetConditionForPartition writes the range with x as one chain, not as two
            // comparisons joined by AND.
            Assert.Equal("100 < x <= 200", Function.GetConditionForPartition(1));

            // Setting the side on the function changes the scheme's conditions, so the scheme
            // reads the side from its function when it builds them; with RIGHT, each bound moves
            // to the partition on its right.
            Function.BoundarySide = BoundarySide.Right;
            Assert.Equal("[id] < 100", Scheme.GetCondition(0, "id"));
            Assert.Equal("100 <= [id] AND [id] < 200", Scheme.GetCondition(1, "id"));
            Assert.Equal("200 <= [id]", Scheme.GetCondition(2, "id"));
            // GetRange uses the same x form as GetConditionForPartition.
            Assert.Equal("x < 100 | 100 <= x < 200 | 200 <= x", Scheme.GetRange(0) + " | " + Scheme.GetRange(1) + " | " + Scheme.GetRange(2));
        }
    }
}
