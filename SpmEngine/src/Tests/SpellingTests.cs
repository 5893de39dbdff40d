using SpmEngine.Operators;
using Xunit;

namespace SpmEngine.Tests
{
    /// <summary>
    /// The GUI creates and matches engine values under other names; each must land on the
    /// member the engine acts on.
    /// </summary>
    public class SpellingTests
    {
        [Fact]
        public void GuiSpellingsMeetTheEngineMembers()
        {
            Assert.Equal("Change Filegroup...", new Command(CommandType.ChangeFg).Text);
            Assert.Equal("Switch Data in...", new Command(CommandType.SwitchIn).Text);
            Assert.Equal("Switch Data off...", new Command(CommandType.SwitchOff).Text);
            Assert.Equal("Create Staging Table...", new Command(CommandType.CreateTemplate).Text);
            Assert.Equal("Remove Boundary...", new Command(CommandType.DropBound).Text);

            // The progress list shows image (state - Ready): 0 arrow, 1 check, 2 cross; its rows
            // are the stages in order, and Done lies past them.
            Assert.Equal(0, OperationState.Started - OperationState.Ready);
            Assert.Equal(1, OperationState.Completed - OperationState.Ready);
            Assert.Equal(2, OperationState.Failed - OperationState.Ready);
            Assert.True(OperationState.Wait < OperationState.Ready);
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { (int)PartitionerEvent.PartitioningStart, (int)PartitionerEvent.DataTransfer,
                (int)PartitionerEvent.CreateIndexes, (int)PartitionerEvent.PartitioningFinish });
            Assert.Equal(PartitionerEvent.Complete, PartitionerEvent.PartitionComplete);
            Assert.True((int)PartitionerEvent.Done > 3);
        }
    }
}
