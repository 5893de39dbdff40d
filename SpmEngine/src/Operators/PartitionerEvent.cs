namespace SpmEngine.Operators {
    using System;
    using System.Data.SqlClient;


    /// <summary>
    /// State of an operator.
    /// </summary>
    public enum OperatorState { Idle, CanNotAborted, CanAborted }

    /// <summary>
    /// Provides the event, the delegate and the sequence of the PartitionerEventHandler events.
    /// </summary>
    public delegate void PartitionerEventHandler(object sender, PartitionerEventArgs e);


    /// <summary>
    /// Type of event.
    /// </summary>
    public enum PartitionerEvent {
        Preparing,
        Copying,
        IndexCreating,
        Finishing,
        Complete,
        /// <summary>
        /// Set apart from the ordered stages so that new stages can be added before it without
        /// changing its value.
        /// </summary>
        Unknown = 101
    }
}
