/*
 * Defines the step contract that Partitioner.PartitionBody drives: CreateFunction, CreateScheme,
 * BeforeSplitting, SplitPartitions and AfterSplitting, called in that order, where each step
 * returns false to stop the run. A helper reads the Partitioner's shared fields, such as the
 * existence flags and the new clustered index. Empty_Table_Helper creates the function and scheme
 * only if they are missing, then drops and recreates the table on the scheme; its split steps do
 * nothing.
 */
namespace SpmEngine.Operators
{
    abstract class PartitionHelper
    {
        /// <summary>
        /// The owning operator, used to run scripts and to read its internal state.
        /// </summary>
        protected readonly Partitioner P;
        /// <summary>
        /// Set by CreateScheme and needed by BeforeSplitting, which creates the table on this
        /// scheme.
        /// </summary>
        public PartitionScheme WorkScheme;
        public PartitionFunction WorkFunction;

        public abstract bool SplitPartitions();
        public abstract bool BeforeSplitting();
        public abstract bool AfterSplitting();
        public abstract bool CreateFunction();
        public abstract bool CreateScheme();
        
        public PartitionHelper(Partitioner partitioner)
        {
            P = partitioner;
        }
    }

    class Empty_Table_Helper : PartitionHelper
    {
        public Empty_Table_Helper(Partitioner partitioner)
            : base(partitioner)
        {
        }

        public override bool CreateFunction()
        {
            WorkFunction = P.Function;
            // bFunctionExist is set in the Partitioner constructor from the database's function
            // list; an existing function is reused, not created again.
            if (!P.bFunctionExist)
            {
                string script = WorkFunction.CreationScript;
                if (!P.ExecuteScriptNonQuery(script))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool CreateScheme()
        {
            WorkScheme = P.Scheme;
            // The same rule applies to the scheme, through bSchemeExist.
            if (!P.bSchemeExist)
            {
                string script = WorkScheme.CreationScript;
                if (!P.ExecuteScriptNonQuery(script))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool BeforeSplitting()
        {
            // The table is dropped and created again on WorkScheme, so this needs CreateScheme to
            // have run first. The table's existing rows do not carry over into the new table.
            string script = P.Table.DropScript;
            if (!P.ExecuteScriptNonQuery(script))
            {
                return false;
            }

            // oNewClusteredIndex is null when the old clustered index was dropped, or else the
            // target clustered index. The new table is partitioned on the Parameter column.
            script = P.Table.TableCreationScript(P.Table.ObjKey, WorkScheme, P.Parameter.Name, P.oNewClusteredIndex);
            if (!P.ExecuteScriptNonQuery(script))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The table is already created on the scheme, so there is nothing to split.
        /// </summary>
        public override bool SplitPartitions()
        {
            return true;
        }

        public override bool AfterSplitting()
        {
            return true;
        }
    }
}
