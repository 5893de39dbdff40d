/*
 * Moves an existing table onto a partition scheme. The constructor records the table, partition
 * column, scheme, function and target indexes, picks the first clustered index among them, and
 * notes whether the function and scheme already exist. Partition runs PrepareToOperation and then
 * PartitionBody. PartitionBody checks the size limit, opens a transaction, drops incoming foreign
 * keys and any clustered index that differs, saves checks and triggers, lets a helper create the
 * function and scheme and prepare the table, then commits. After that it splits, adds the indexes
 * back and restores keys, triggers and checks. It stops at the first step that returns false, and
 * the helper reads this class's internal fields.
 */
using System;
using System.Data;
using System.Collections.Specialized;

namespace SpmEngine.Operators
{
    public class Partitioner : BaseOperator
    {
        public readonly DbTable Table;
        public readonly PartitionScheme Scheme;
        public readonly PartitionFunction Function;
        /// <summary>
        /// The partition key column. Its SqlType controls how bound values are rendered into
        /// scripts.
        /// </summary>
        internal readonly DbColumn Parameter;
        readonly DbIndexCollection Indexes;
        /// <summary>
        /// The first clustered index in the target set, or null if there is none.
        /// </summary>
        internal readonly DbIndex ClusteredIndex;

        PartitionHelper helper;
        OperatorState _State;

        /// <summary>
        /// Set once in the constructor. When true, the helper uses the existing function or scheme
        /// instead of creating it.
        /// </summary>
        internal bool bFunctionExist;
        internal bool bSchemeExist;
        internal bool bDataExtracted;
        /// <summary>
        /// Set by RemoveClusteredIndex and passed to AddIndexes.
        /// </summary>
        bool bDifferentCluIndexes;

        internal ObjKey currentTable;
        /// <summary>
        /// Null after the old clustered index was dropped because its columns differed; otherwise
        /// it is the target clustered index. Read by the helper and by RestorePkName.
        /// </summary>
        internal DbIndex oNewClusteredIndex;
        /// <summary>
        /// Rendered as the bound of the check built by AddCoveringCheck.
        /// </summary>
        internal object oFirstBound;
        internal IComparable oFuncLimit;

        /// <summary>
        /// Trigger definitions and check constraints are saved before the table is rebuilt and run
        /// again at the end.
        /// </summary>
        StringCollection arrTriggers;
        StringCollection arrCheckNames;
        StringCollection arrCheckDefinitions;

        public event IntEventHandler PartStepComplete;

        internal void OnPartStepComplete(int partitionID)
        {
            if (PartStepComplete != null)
            {
                // Listeners get a one-based number: partition 0 is reported as 1.
                PartStepComplete(this, new IntEventArgs(partitionID + 1));
            }
        }

        public OperatorState State
        {
            get { return _State; }
        }

        public override string Description
        {
            get
            {
                return string.Format("Partitioning the {0} table with the partition key {1}"
                       , Table.FullName
                       , Parameter.Name);
            }
        }

        /// <summary>
        /// Creates the special class which does partitioning according to the settings.
        /// </summary>
        public Partitioner(Database db, DbTable table, DbColumn column, PartitionScheme scheme, DbIndexCollection indexes)
            : base(db)
        {
            Table = table;
            Parameter = column;
            Scheme = scheme;
            Function = scheme.Function;
            Indexes = indexes;
            // Only the first clustered index is taken; if none is found, ClusteredIndex stays
            // null.
            foreach (DbIndex index in indexes)
            {
                if (index.Clustered)
                {
                    ClusteredIndex = index;
                    break;
                }
            }

            // A lookup by full name in the loaded catalog; a non-null result means the object
            // already exists.
            bFunctionExist = (Db.Functions[Function.FullName] != null);
            bSchemeExist = (Db.Schemes[Scheme.FullName] != null);
        }

        public void Partition()
        {
            PrepareToOperation();
            // PartitionBody may return early. State is still set to Idle and Complete is still
            // raised afterwards.
            PartitionBody();
            _State = OperatorState.Idle;
            OnEventRaised(PartitionerEvent.Complete, string.Empty);
        }

        private void PartitionBody()
        {
            // The structural steps cannot be aborted; State becomes CanAborted only once the split
            // steps are done.
            _State = OperatorState.CanNotAborted;

            // The size check runs before any transaction is opened.
            if (!MeetTableLimit())
            {
                return;
            }

            // The transaction covers the steps from dropping the keys through BeforeSplitting.
            // SplitPartitions and everything after it run outside it.
            BeginTransaction();

            if (!RemoveFKeys())
            {
                return;
            }

            if (!RemoveClusteredIndex())
            {
                return;
            }

            if (!RetrieveChecks(Table.ObjKey, out arrCheckNames, out arrCheckDefinitions))
            {
                return;
            }

            if (!RetrieveTriggers())
            {
                return;
            }
            
            // BulkHelper is given this Partitioner and reads its internal fields.
            helper = new BulkHelper(this);

            if (!helper.CreateFunction())
            {
                return;
            }
            if (!helper.CreateScheme())
            {
                return;
            }

            if (!helper.BeforeSplitting())
            {
                return;
            }

            CommitTransaction();               

            if (!helper.SplitPartitions())
            {
                return;
            }

            if (!helper.AfterSplitting())
            {
                return;
            }

            _State = OperatorState.CanAborted;

            if (!AddIndexes(Table.ObjKey, Indexes, bDifferentCluIndexes, false))
            {
                return;
            }

            if (!RestoreFKeys())
            {
                return;
            }

            if (!RestoreTriggers())
            {
                return;
            }

            if (!RestoreChecks(Table.Schema,Table.Name, arrCheckNames, arrCheckDefinitions))
            {
                return;
            }
        }

        /// <summary>
        /// Moves the data which match to partition limit condition in copy table and creates the limit script.
        /// </summary>
        internal string MoveLimitData(ObjKey targetTable, object value)
        {
            // Builds the script but does not run it. SELECT INTO creates targetTable and copies
            // into it the rows whose partition column equals value, rendered for the column's SQL
            // type.
            const string t = "SELECT * INTO {0} FROM {1} WHERE {2} = {3}";
            string script = string.Format(t
                , targetTable.FullNameQuoted
                , Table.FullNameQuoted
                , Parameter.NameQuoted
                , GenOptions.Inst.ValueToString(value, Parameter.SqlType));

            return script;
        }

        /// <summary>
        /// Deletes the data which match to partition limit condition in target table 
        /// </summary>
        internal string DeleteLimitData(object value)
        {
            // Builds, without running it, a DELETE of the rows in the source table whose partition
            // column equals value.
            string script = string.Format("DELETE FROM {0} WHERE {1} = {2}"
                , Table.FullNameQuoted
                , Parameter.NameQuoted
                , GenOptions.Inst.ValueToString(value, Parameter.SqlType));
            return script;
        }

        private string DropIndexScript(DbTable table, DbIndex index)
        {
            if (index == null) throw new NullReferenceException("index");

            string script;
            // A primary key has to be dropped as a constraint with ALTER TABLE, while a plain
            // index uses DROP INDEX. Any other index type throws NotSupportedException carrying
            // its numeric type.
            switch (index.Type)
            {
                case IndexType.PrimaryKey:
                    script = string.Format("ALTER TABLE {0} DROP CONSTRAINT {1}"
                        , table.FullNameQuoted
                        , index.NameQuoted);
                    break;
                case IndexType.Index:
                    script = string.Format("DROP INDEX {0} ON {1}"
                        , index.NameQuoted
                        , table.FullNameQuoted);
                    break;
                default:
                    throw new NotSupportedException(((int)index.Type).ToString());
            }

            return script;
        }

        private string GetPrimaryKeyNameScript(string schema, string table)
        {
            // The formatted names go inside object_id('...'), so their single quotes are doubled.
            string script = string.Format("SELECT name FROM sys.objects WHERE parent_object_id = object_id('{0}.{1}') AND TYPE = 'PK'"
                , GenOptions.Inst.FormatID(schema).Replace("'", "''")
                , GenOptions.Inst.FormatID(table).Replace("'", "''"));

            return script;
        }

        internal string RenameScript(string schema, string oldName, string newName)
        {
            // sp_rename takes the old name as schema.name and the new name bare, and all three are
            // quote-escaped because they sit inside literals.
            string script = string.Format("exec sp_rename '{0}.{1}', '{2}'"
                , GenOptions.Inst.FormatID(schema).Replace("'", "''")
                , GenOptions.Inst.FormatID(oldName).Replace("'", "''")
                , newName == null ? null : newName.Replace("'", "''"));
            return script;
        }

        private string GetTriggersTextScript()
        {
            // object_definition returns each trigger's full CREATE text, which RestoreTriggers
            // later runs unchanged.
            string script = string.Format("SELECT object_definition(object_id) AS text FROM sys.triggers WHERE parent_id = object_id('{0}')"
                , Table.FullNameQuoted.Replace("'", "''"));
            return script;
        }

        private string SelectLimits(DbColumn column)
        {
            LimitType type;
            // A LEFT boundary function asks for the maximum of the partition column, and a RIGHT
            // one asks for the minimum.
            if (Function.BoundarySide == BoundarySide.Left)
            {
                type = LimitType.Max;
            }
            else
            {
                type = LimitType.Min;
            }
            return Scripter.GetLimitsScript(Table, Parameter, type);
        }

        internal bool RestorePkName(DbIndex newClusteredIndex)
        {
            // This only applies when the new clustered index is a primary key. The key's current
            // name is read back and renamed to newClusteredIndex.Name.
            if (newClusteredIndex != null
                && newClusteredIndex.Type == IndexType.PrimaryKey)
            {
                string script = GetPrimaryKeyNameScript(Table.Schema, Table.Name);
                object result = ExecuteScriptReader(script, "PkName");
                if (!(result is IDataReader))
                {
                    OnFailed((SqlErrorInfo)result);
                    return false;
                }

                string oldName;
                using (IDataReader dr = (IDataReader)result)
                {
                    dr.Read();
                    // The as-cast yields null for a DBNull name; in that case the rename is
                    // skipped.
                    oldName = dr["name"] as string;
                }

                if (oldName != null)
                {
                    script = RenameScript(Table.Schema, oldName, newClusteredIndex.Name);
                    if (!ExecuteScriptNonQuery(script))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        internal bool AddCoveringCheck()
        {
            string right;
            // For a LEFT boundary the check is column <= bound, and for RIGHT it is column >=
            // bound. With a bound of 100 and LEFT it gives "[col] <= 100 AND [col] IS NOT NULL",
            // in the form ValueToString produces.
            if (Function.BoundarySide == BoundarySide.Left)
            {
                right = "<=";
            }
            else
            {
                right = ">=";
            }

            // IS NOT NULL is needed because a CHECK constraint lets through rows whose condition
            // evaluates to unknown, which NULL keys would do.
            string condition = string.Format("{0} {1} {2} AND {0} IS NOT NULL"
                , Parameter.NameQuoted
                , right
                , GenOptions.Inst.ValueToString(oFirstBound, Parameter.SqlType));

            string script = Scripter.AddCheck(Table.ObjKey, condition);

            if (!ExecuteScriptNonQuery(script))
            {
                return false;
            }
            return true;
        }

        private bool RetrieveTriggers()
        {
            string script = GetTriggersTextScript();
            object result = ExecuteScriptReader(script, "Triggers");
            if (!(result is IDataReader))
            {
                OnFailed((SqlErrorInfo)result);
                return false;
            }

            // Rows with NULL text are skipped, so only readable definitions are replayed later.
            arrTriggers = new StringCollection();
            using (IDataReader dr = (IDataReader)result)
            {
                while (dr.Read())
                {
                    string def = dr["text"] as string;
                    if (def != null)
                    {
                        arrTriggers.Add(def);
                    }
                }
            }

            return true;
        }

        private bool RestoreTriggers()
        {
            // Runs the saved definitions in the order they were read and stops at the first one
            // that fails.
            foreach (string def in arrTriggers)
            {
                if (!ExecuteScriptNonQuery(def))
                {
                    return false;
                }
            }

            return true;
        }

        private bool RestoreFKeys()
        {
            foreach (DbForeignKey key in Db.ForeignKeys)
            {
                // Only enabled keys that reference this table are considered, the same set that
                // RemoveFKeys dropped.
                if (key.RefTable == Table && !key.Disabled)
                {
                    string columns = key.ColumnsToString(true, false);

                    bool bFound = false;

                    for (int i = 0; i < Indexes.Count; i++)
                    {
                        DbIndex index = Indexes[i];

                        string indexCols = index.ColumnsToString(false, false);
                        // A key is recreated only if its column list, as a string, exactly matches
                        // the column list of one of the target indexes. Keys with no matching
                        // index stay dropped.
                        if (indexCols == columns)
                        {
                            bFound = true;
                            break;
                        }
                    }

                    if (bFound)
                    {
                        string script = key.CreationScript;
                        if (!ExecuteScriptNonQuery(script))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private bool RemoveClusteredIndex()
        {
            string script;
            DbIndex oOldCluIndex = Table.ClusteredIndex;
            // The indexes count as different only when the table has a clustered index whose
            // columns differ from the target one. With no current clustered index, nothing is
            // dropped.
            bDifferentCluIndexes = (oOldCluIndex != null
                && !oOldCluIndex.IsEqualsColumns(ClusteredIndex));

            if (bDifferentCluIndexes)
            {
                if (oOldCluIndex.Type == IndexType.PrimaryKey)
                {
                    foreach (DbIndex index in Table.Indexes)
                    {
                        // Before a clustered primary key is dropped, primary XML indexes (those
                        // with no XmlPrimaryIndex) are dropped first, because an XML index depends
                        // on the clustered primary key.
                        if (index.IsXmlIndex && index.XmlPrimaryIndex == null)
                        {
                            script = DropIndexScript(Table, index);
                            if (!ExecuteScriptNonQuery(script))
                            {
                                return false;
                            }
                        }
                    }
                }

                script = DropIndexScript(Table, oOldCluIndex);
                if (!ExecuteScriptNonQuery(script))
                {
                    return false;
                }
            }

            oNewClusteredIndex = (bDifferentCluIndexes ? null : ClusteredIndex);

            return true;
        }

        private bool RemoveFKeys() 
        {
            foreach (DbForeignKey key in Db.ForeignKeys)
            {
                // Disabled keys are left in place; every enabled key referencing this table is
                // dropped before the table is rebuilt.
                if (key.RefTable == Table && !key.Disabled)
                {
                    string script = key.DropScript;
                    if (!ExecuteScriptNonQuery(script))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        internal bool SwitchAllData(ObjKey tempTable, int targetPN)
        {
            // Passes 0 as the source partition number to SwitchAtomic, moving the source table's
            // data into partition targetPN of tempTable.
            return SwitchAtomic(Table.ObjKey, 0, tempTable, targetPN);
        }

        private bool MeetTableLimit()
        {
            // A nonzero ApplicationInfo.Desnecil skips the size check.
            if (ApplicationInfo.Desnecil != 0)
            {
                return true;
            }

            // Counts the used pages of the heap or clustered index (index_id 0 or 1) only.
            string script = string.Format("SELECT SUM(used_page_count) FROM sys.dm_db_partition_stats WHERE object_id = OBJECT_ID('{0}') AND index_id IN (0, 1)"
                , Table.FullNameQuoted.Replace("'", "''"));

            object result = ExecuteScriptReader(script, "PagesCount");
            if (result is SqlErrorInfo)
            {
                OnFailed((SqlErrorInfo)result);
                return false;
            }

            long currentSize;
            using (IDataReader dr = (IDataReader)result)
            {
                // If there is no row, or the sum is not a long (for example, NULL), the check
                // passes.
                if (!dr.Read())
                {
                    return true;
                }
                
                result = dr[0];
                if (!(result is long))
                {
                    return true;
                }

                currentSize = (long)result;
            }

            // 2560 pages of 8 KB come to 20 MB, the limit named in the message. Reaching it sets
            // trial_limitation and fails the run.
            if (currentSize >= 2560)
            {
                trial_limitation = true;
                OnFailed(new SqlErrorInfo("In the trial version you cannot partition tables that are more than 20 Mb in size"));
                return false;
            }
            return true;
        }

        enum PartitionMethod
        {
            /// <summary>
            /// There is no method
            /// </summary>
            Unknown,

            /// <summary>
            /// Using the method you don't need the limit data
            /// </summary>
            EmptyData,

            /// <summary>
            /// Using the method you don't need the partition function
            /// </summary>
            EmptyFunction,
            /// <summary>
            /// Using the method you don't need to create the partition scheme
            /// </summary>
            ChangeFg,

            AdditionalBound
        }
    }
}
