/*
 * Declares enums for command kinds, formatting, operation progress and server database state,
 * along with the abstract base for named database objects. Subclasses supply the type name and the
 * creation and drop scripts.
 */
namespace SpmEngine {
    using System;
    using System.Data;
    using System.Data.SqlClient;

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

    public enum SqlServerDbState {
        Online,
        Restoring,
        Recovering,
        RecoveryPending,
        Suspect,
        Emergency,
        Offline
    }

    /// <summary>
    /// A named top-level object of the database (table, function, scheme, filegroup). Objects
    /// sort and show by FullName.
    /// </summary>
    public abstract class TopDbObject : DbObject, IComparable {
        protected TopDbObject(string name)
            : base(name) {
        }

        /// <summary>
        /// Defaults to the bare Name; DbTable overrides it with a schema-qualified name, which also
        /// changes how it sorts and displays.
        /// </summary>
        public virtual string FullName {
            get { return this.Name; }
        }

        public abstract string DbType { get; }
        public abstract string CreationScript { get; }
        public abstract string DropScript { get; }

        /// <summary>
        /// Null or a non-TopDbObject always sorts before this one; names compare ordinally ignoring
        /// case, so dbo.Sales equals DBO.SALES.
        /// </summary>
        public int CompareTo(object obj) {
            TopDbObject other = obj as TopDbObject;
            if (other == null) return 1;
            return string.Compare(this.FullName, other.FullName, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString() {
            return this.FullName;
        }
    }
}
