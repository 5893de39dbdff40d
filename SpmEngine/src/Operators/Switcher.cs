/*
 * Moves single partitions of Table in and out with ALTER TABLE SWITCH, often against a new table
 * shaped like Table. Each public method calls PrepareToOperation and BeginTransaction, then runs
 * its steps in order. It stops at the first step that reports false without calling
 * CommitTransaction, and commits only when every step succeeds. Partition numbers are one-based
 * while the scheme's filegroup list is zero-based, hence sourcePN - 1. SwitchAtomic gets 0 for the
 * side that is a plain table.
 */
using System.Collections.Specialized;
using System.Data.SqlClient;

namespace SpmEngine.Operators
{
    public class Switcher : BaseOperator
    {
        public readonly DbTable Table;

        public Switcher(Database db, DbTable table)
            : base(db)
        {
            Table = table;
        }

        public override string Description
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Builds an empty table on the filegroup of partition sourcePN, with a check that limits
        /// rows to that partition's range.
        /// </summary>
        public void CreateTemplateTable(int sourcePN, ObjKey targetTable)
        {
            // The template goes to the filegroup that holds the source partition, because both
            // sides of a switch must be on the same filegroup.
            string fgName = Table.PartitionScheme.Filegroups[sourcePN - 1];
            DataSpace space = Db.Filegroups[fgName];

            PrepareToOperation();
            BeginTransaction();

            if (!CreateTemplateTable_Body(targetTable, space))
            {
                return;
            }

            // The check shows the server that the template's rows fit partition sourcePN, which a
            // switch into that partition requires.
            if (!AddPartitionCondition(targetTable, sourcePN))
            {
                return;
            }

            CommitTransaction();
        }

        public void DropPartitionData(int sourcePN)
        {
            // Empties the partition by switching it into a new table named from Table with a
            // _for_drop suffix and then dropping that table, instead of deleting rows.
            ObjKey targetTable = Db.GetFreeTableName(Table.ObjKey, "_for_drop");
            string fgName = Table.PartitionScheme.Filegroups[sourcePN - 1];
            DataSpace space = Db.Filegroups[fgName];

            PrepareToOperation();
            BeginTransaction();

            if (!CreateTemplateTable_Body(targetTable, space))
            {
                return;
            }

            if (!ProcessNotAlignedIndexes(Table, "DISABLE"))
            {
                return;
            }

            if (!SwitchAtomic(Table.ObjKey, sourcePN, targetTable, 0))
            {
                return;
            }

            if (!ProcessNotAlignedIndexes(Table, "REBUILD"))
            {
                return;
            }

            string script = Scripter.DropTable(targetTable);
            if (!ExecuteScriptNonQuery(script))
            {
                return;
            }

            CommitTransaction();
        }

        public void SwitchIn(DbTable sourceTable, int targetPN)
        {
            PrepareToOperation();
            BeginTransaction();

            if (!ProcessNotAlignedIndexes(Table, "DISABLE"))
            {
                return;
            }

            StringCollection checks;
            if (!RetrieveChecks(Table.ObjKey, out checks))
            {
                return;
            }
            // Table's checks are off only around the switch and are enabled again right after it,
            // before the index rebuild.
            DisableChecks(Table.ObjKey, checks);

            if (!SwitchAtomic(sourceTable.ObjKey, 0, Table.ObjKey, targetPN))
            {
                return;
            }

            EnableChecks(Table.ObjKey, checks);

            if (!ProcessNotAlignedIndexes(Table, "REBUILD"))
            {
                return;
            }

            CommitTransaction();
        }

        public void SwitchOff(int sourcePN, ObjKey targetTable)
        {
            string fgName = Table.PartitionScheme.Filegroups[sourcePN - 1];
            DataSpace space = Db.Filegroups[fgName];

            PrepareToOperation();
            BeginTransaction();

            if (!CreateTemplateTable_Body(targetTable, space))
            {
                return;
            }

            if (!AddPartitionCondition(targetTable, sourcePN))
            {
                return;
            }

            if (!ProcessNotAlignedIndexes(Table, "DISABLE"))
            {
                return;
            }

            if (!SwitchAtomic(Table.ObjKey, sourcePN, targetTable, 0))
            {
                return;
            }

            if (!ProcessNotAlignedIndexes(Table, "REBUILD"))
            {
                return;
            }

            CommitTransaction();
        }

        public void SwitchOff(int sourcePN, ObjKey targetTable, string newFunction, string newScheme)
        {
            int targetPN;
            PartitionScheme scheme = Table.PartitionScheme;
            PartitionFunction function = scheme.Function;
            PartitionFunction splittingFunction = new PartitionFunction(newFunction, function.BoundarySide, function.Parameter);
            // The new function gets the source partition's own bounds, where null means the range
            // is open on that side. With Table bounds 10, 20 and 30, partition 3 has bounds 20 and
            // 30, and the moved range becomes partition 2 of the new function. Partition 1 has
            // only the upper bound 10, which gives a single bound and target partition 1.
            object leftBound = scheme.GetBound(sourcePN - 1, true);
            object rightBound = scheme.GetBound(sourcePN - 1, false);
            if (leftBound == null)
            {
                targetPN = 1;
            }
            else
            {
                targetPN = 2;
            }
            if (leftBound != null)
            {
                splittingFunction.Bounds.AddBound(leftBound);
            }
            if (rightBound != null)
            {
                splittingFunction.Bounds.AddBound(rightBound);
            }
            string fgName = scheme.Filegroups[sourcePN - 1];
            PartitionScheme splittingScheme = new PartitionScheme(newScheme, splittingFunction);
            // Every partition of the new scheme uses the source partition's filegroup, so the
            // switch stays on one filegroup whatever partition number it targets.
            splittingScheme.AllToFilegroup(fgName);

            PrepareToOperation();
            BeginTransaction();

            // The function is created first, then the scheme on it, then the target table on the
            // scheme; each depends on the one before.
            string script = splittingScheme.Function.CreationScript;
            if (!ExecuteScriptNonQuery(script))
            {
                return;
            }
            script = splittingScheme.CreationScript;
            if (!ExecuteScriptNonQuery(script))
            {
                return;
            }

            if (!CreateTemplateTable_Body(targetTable, splittingScheme))
            {
                return;
            }

            if (!ProcessNotAlignedIndexes(Table, "DISABLE"))
            {
                return;
            }

            if (!SwitchAtomic(Table.ObjKey, sourcePN, targetTable, targetPN))
            {
                return;
            }

            if (!ProcessNotAlignedIndexes(Table, "REBUILD"))
            {
                return;
            }

            CommitTransaction();
        }

        public void SwitchOff(int sourcePN, DbTable targetTable, int targetPN, bool splitInfinity)
        {
            PrepareToOperation();
            BeginTransaction();

            if (!ProcessNotAlignedIndexes(Table, "DISABLE"))
            {
                return;
            }

            // Both tables are partitioned here, so non-aligned indexes are disabled on both before
            // the switch and rebuilt on both after it.
            if (!ProcessNotAlignedIndexes(targetTable, "DISABLE"))
            {
                return;
            }

            StringCollection checks;
            if (!RetrieveChecks(targetTable.ObjKey, out checks))
            {
                return;
            }
            // Only the target's checks are turned off, and they are turned on again right after
            // the switch.
            DisableChecks(targetTable.ObjKey, checks);

            if (splitInfinity)
            {
                if (!SplitInfinity(sourcePN, targetTable, targetPN))
                {
                    return;
                }
            }

            if (!SwitchAtomic(Table.ObjKey, sourcePN, targetTable.ObjKey, targetPN))
            {
                return;
            }

            EnableChecks(targetTable.ObjKey, checks);

            if (!ProcessNotAlignedIndexes(Table, "REBUILD"))
            {
                return;
            }

            if (!ProcessNotAlignedIndexes(targetTable, "REBUILD"))
            {
                return;
            }

            CommitTransaction();
        }

        /// <summary>
        /// Splits the target's function at the source partition's upper bound. A source partition
        /// with no upper bound needs no split, so the method returns true. With a Right function
        /// the next used filegroup is the target's filegroup for targetPN; with a Left function it
        /// is the source partition's filegroup.
        /// </summary>
        private bool SplitInfinity(int sourcePN, DbTable targetTable, int targetPN)
        {
            object bound = Table.PartitionScheme.GetBound(sourcePN - 1, false);
            if (bound == null)
            {
                return true;
            }
            string nextUsedFg;
            if (Table.Function.BoundarySide == BoundarySide.Right)
            {
                nextUsedFg = targetTable.PartitionScheme.Filegroups[targetPN - 1];
            }
            else
            {
                nextUsedFg = Table.PartitionScheme.Filegroups[sourcePN - 1];
            }

            string script = targetTable.PartitionScheme.NextUsedFgScript(nextUsedFg);
            if (!ExecuteScriptNonQuery(script))
            {
                return false;
            }

            script = targetTable.Function.SplitScript(bound);
            if (!ExecuteScriptNonQuery(script))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates targetTable on targetSpace with Table's columns and clustered index, partitioned
        /// by Table's column only when targetSpace is not a plain filegroup. It then repeats each
        /// nonclustered, non-XML index that sits on Table's own data space. Indexes on other spaces
        /// are left out; ProcessNotAlignedIndexes handles those on Table.
        /// </summary>
        private bool CreateTemplateTable_Body(ObjKey targetTable, DataSpace targetSpace)
        {
            string script;
            string partitioningColumn;
            if (targetSpace is FileGroup)
            {
                partitioningColumn = string.Empty;
            }
            else
            {
                partitioningColumn = Table.PartitioningColumn.Name;
            }

            script = Table.TableCreationScript(targetTable, targetSpace, partitioningColumn, Table.ClusteredIndex);
            if (!ExecuteScriptNonQuery(script))
            {
                return false;
            }

            string partitionedSpaceName = Table.Space.Name;
            foreach (DbIndex i in Table.Indexes)
            {
                if (i.IsXmlIndex)
                {
                    continue;
                }
                if (!i.Clustered && i.Space.Name == partitionedSpaceName)
                {
                    script = i.SeparateScript(
                        targetTable, targetSpace, i.PartitioningColumn, true);
                    if (!ExecuteScriptNonQuery(script))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool ProcessNotAlignedIndexes(DbTable table, string operation)
        {
            string partitionedSpaceName = table.Space.Name;
            string script;
            foreach (DbIndex i in table.Indexes)
            {
                // An index counts as non-aligned when its data space differs from the table's. The
                // operation is DISABLE before a switch and REBUILD after it.
                if (i.Space.Name != partitionedSpaceName)
                {
                    script = Scripter.ProcessIndex(i, table, operation);
                    if (!ExecuteScriptNonQuery(script))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool DisableChecks(ObjKey table, StringCollection checks)
        {
            string sql;
            foreach (string checkName in checks)
            {
                sql = Scripter.AlterCheckScript(table, checkName, false);
                if (!ExecuteScriptNonQuery(sql))
                {
                    return false;
                }
            }
            return true;
        }

        private bool EnableChecks(ObjKey table, StringCollection checks)
        {
            string sql;
            foreach (string checkName in checks)
            {
                sql = Scripter.AlterCheckScript(table, checkName, true);
                if (!ExecuteScriptNonQuery(sql))
                {
                    return false;
                }
            }
            return true;
        }

        private bool AddPartitionCondition(ObjKey table, int sourcePN)
        {
            string condition;
            string script;
            condition = Table.PartitionScheme.GetCondition(sourcePN - 1, Table.PartitioningColumn.Name);
            // A CHECK passes when its condition is unknown, so without IS NOT NULL a NULL
            // partitioning value would satisfy the range condition.
            condition += string.Format(" AND {0} IS NOT NULL", Table.PartitioningColumn.NameQuoted);
            script = Scripter.AddCheck(table, condition);
            if (!ExecuteScriptNonQuery(script))
            {
                return false;
            }
            return true;
        }

    }
}
