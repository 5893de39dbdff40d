using System;
using System.Data.SqlClient;

namespace SpmEngine
{
    /// <summary>
    ///     A command is a staging area to capture all the variable/dynamic options
    ///     for a SPM maintenance option.
    ///     
    ///     It allows the SpmEngine to "map" Options to specific SPM operations,
    ///     and then give clients of SpmEngine an interface/API to prepare
    ///     all possible/variable values needed to complete the SPM requests
    ///     
    ///     Command has to do 3 things:
    ///     1.) Specify its Type (ie. one of the enum)
    ///     2.) Specify if it is enabled (important for post-execution Command critiques)
    ///     3.) For WIZARD INTERFACES (some clients might still specify on static commands), 
    ///             provide a Text property that's relevant to the logic rule
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Type and Enabled are readonly and set only in the constructor, so a different step or
        /// state needs a new Command.
        /// </summary>
        public readonly CommandType Type;
        public readonly bool Enabled;

        /// <summary>
        /// Commands built without a flag are enabled.
        /// </summary>
        public Command(CommandType type)
            : this(type, true)
        { }

        public Command(CommandType type, bool enabled)
        {
            this.Type = type;
            this.Enabled = enabled;
        }

        /// <summary>
        /// The label is derived from Type on each read, never stored.
        /// </summary>
        public string Text 
        {
            get
            {
                switch (this.Type)
                {
                    case CommandType.ChangeFg:
                        return "Change Filegroup...";
                    case CommandType.CreateTemplate:
                        return "Create Staging Table...";
                    case CommandType.DropBound:
                        return "Remove Boundary...";
                    case CommandType.SplitRange:
                        return "Split Range...";
                    case CommandType.SwitchOff:
                        return "Switch Data off...";
                    case CommandType.SwitchIn:
                        return "Switch Data in...";
                    default:
                        // Any CommandType without a case here makes Text throw, so a new enum
                        // value needs its own label added to this switch before Text is read for
                        // it.
                        throw new NotSupportedException(this.Type.ToString());
                }
            }
        }
        
    }
}
