using SpmEngine.Operators;
using Xunit;

namespace SpmEngine.Tests
{
    /// <summary>
    /// The label of each command, and the order of the values the GUI's progress list counts on.
    /// </summary>
    public class CommandAndProgressTests
    {
        [Fact]
        public void CommandsHaveTheirLabelsAndStagesTheirOrder()
        {
            Assert.Equal("Change Filegroup...", new Command(CommandType.ChangeFg).Text);
            Assert.Equal("Switch Data in...", new Command(CommandType.SwitchIn).Text);
            Assert.Equal("Switch Data off...", new Command(CommandType.SwitchOff).Text);
            Assert.Equal("Create Staging Table...", new Command(CommandType.CreateTemplate).Text);
            Assert.Equal("Remove Boundary...", new Command(CommandType.DropBound).Text);

            // The progress list shows image (state - InProgress): 0 arrow, 1 check, 2 cross; its rows
            // are the stages in order, and Unknown lies past them.
            Assert.Equal(1, OperationState.Success - OperationState.InProgress);
            Assert.Equal(2, OperationState.Fail - OperationState.InProgress);
            Assert.True(OperationState.Wait < OperationState.InProgress);
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { (int)PartitionerEvent.Preparing, (int)PartitionerEvent.Copying,
                (int)PartitionerEvent.IndexCreating, (int)PartitionerEvent.Finishing });
            Assert.True((int)PartitionerEvent.Unknown > 3);
        }
    }
}
