/*
 * Splits one range of a partition function at a new boundary. First every scheme built on the
 * function gets its NEXT USED filegroup, taken from the filegroup at the same index, and then the
 * function is split. All of this runs in one transaction, which is committed only if every script
 * succeeds.
 */
using System;
using System.Collections.Generic;

namespace SpmEngine.Operators
{
    public class RangeSplitter : BaseOperator
    {
        /// <summary>
        /// Parallel to NewFilegroups: scheme i uses NewFilegroups[i], so that array needs at least
        /// Schemes.Count entries.
        /// </summary>
        readonly List<PartitionScheme> Schemes;
        readonly PartitionFunction Function;
        readonly string[] NewFilegroups;

        /// <summary>
        /// Set by SplitRange; Description reads these, so it is meaningful only after SplitRange
        /// has been called.
        /// </summary>
        int PartitionID;
        IComparable NewBound;

        public override string Description
        {
            get
            {
                string msg = string.Format("Splitting the range {0} by the boundary value {1}."
                    , Function.GetConditionForPartition(PartitionID)
                    , GenOptions.Inst.ValueToString(NewBound, Function.Parameter.SqlType, FormatType.Display));
                return msg;
            }
        }

        /// <param name="filegroups">For each scheme that uses this function there must be a filegroup. If filegroup whose index equals to the scheme index is NULL, then NEXT USED constraint isn't used for the partition scheme</param>
        public RangeSplitter(Database db, PartitionFunction function, List<PartitionScheme> schemes, string[] filegroups)
            : base(db)
        {
            Function = function;
            Schemes = schemes;
            NewFilegroups = filegroups;
        }

        public void SplitRange(int PartitionID, IComparable newBound)
        {
            this.PartitionID = PartitionID;
            NewBound = newBound;

            PrepareToOperation();
            BeginTransaction();

            // On failure the transaction is not committed here.
            if (SplitRangeBody())
            {
                CommitTransaction();
            }
        }

        private bool SplitRangeBody()
        {
            string script;
            // SQL Server needs a NEXT USED filegroup on every scheme of the function before a
            // SPLIT, so this loop has to finish before the split script runs.
            for (int i = 0; i < Schemes.Count; i++)
            {
                PartitionScheme scheme = Schemes[i];
                script = scheme.NextUsedFgScript(NewFilegroups[i]);
                if (!ExecuteScriptNonQuery(script))
                {
                    return false;
                }
            }

            script = Function.SplitScript(NewBound);
            if (!ExecuteScriptNonQuery(script))
            {
                return false;
            }

            return true;
        }
    }
}
