/*
 * Checks the names that a database offers for new objects once its catalog is read: numbered
 * defaults for a function or a scheme, and table names that avoid existing ones, either with a
 * number or with the given suffix.
 */
using Xunit;

namespace SpmEngine.Tests
{
    public class NameTests
    {
        [Fact]
        public void FreeNamesSkipTakenOnes()
        {
            StubDatabase db = new StubDatabase();
            db.RetrieveInfo();
            Assert.Equal("PartitionFunction4", db.GetDefaultName(typeof(PartitionFunction)));
            Assert.Equal("PartitionScheme1", db.GetDefaultName(typeof(PartitionScheme)));
            Assert.Equal("TransactionHistory1", db.GetFreeTableName(new ObjKey("Production", "TransactionHistory"), string.Empty).Name);
            Assert.Equal("TransactionHistory_tmp", db.GetFreeTableName(new ObjKey("Production", "TransactionHistory"), "_tmp").Name);
        }
    }
}
