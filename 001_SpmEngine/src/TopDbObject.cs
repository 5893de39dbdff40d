namespace SpmEngine {
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// The order matters only where values are stored or compared by number; append new members at
    /// the end.
    /// </summary>
    public enum CommandType {
        SwitchIn,
        SwitchOff,
        SplitRange,
        ChangeFg,
        DropBound,
        CreateTemplate
    }
    public enum FormatType {
        Script,
        Display,
        Input
    }

    public enum OperationState {
        Wait,
        InProgress,
        Success,
        Fail
    }

    /// <summary>
    /// Members are listed without explicit values, so inserting one in the middle shifts the
    /// numbers of those after it.
    /// </summary>
    public enum SqlServerDbState {
        Online,
        Restoring,
        Recovering,
        RecoveryPending,
        Suspect,
        Emergency,
        Offline
    }
}
