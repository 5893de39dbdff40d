namespace SpmEngine.Operators
{
    /// <summary>
    /// Partitions a table using a function that starts with no bounds, then splits it one bound at
    /// a time.
    /// </summary>
    internal class Empty_Function_Helper : PartitionHelper
    {
        public Empty_Function_Helper(Partitioner partitioner)
            :base(partitioner)
        {
        }

        public override bool CreateFunction()
        {
            string funcName;
            // If the target name is already taken, a free temporary name is used and the extra
            // objects are dropped in AfterSplitting.
            if (P.bFunctionExist)
            {
                funcName = P.Db.GetFreeName(P.Function.Name, typeof(PartitionFunction));
            }
            else
            {
                funcName = P.Function.Name;
            }
            WorkFunction = new PartitionFunction(funcName, P.Function.BoundarySide, P.Parameter, new BoundsContainer(P.Parameter.SqlType));
            string script = WorkFunction.CreationScript;
            if (!P.ExecuteScriptNonQuery(script))
            {
                return false;
            }
            return true;
        }

        public override bool CreateScheme()
        {
            string schemeName;
            // A work function under a temporary name needs a work scheme under one too, since the
            // scheme with the real name has to be on the real function.
            if (P.bSchemeExist || P.bFunctionExist)
            {
                schemeName = P.Db.GetFreeName(P.Scheme.Name, typeof(PartitionScheme));
            }
            else
            {
                schemeName = P.Scheme.Name;
            }
            WorkScheme = new PartitionScheme(schemeName, WorkFunction);
            // A function with no bounds has one partition, so the scheme has a single filegroup:
            // the table's current space.
            WorkScheme.Filegroups.Add(P.Table.Space.Name);

            string script = WorkScheme.CreationScript;
            if (!P.ExecuteScriptNonQuery(script))
            {
                return false;
            }

            return true;
        }

        public override bool BeforeSplitting()
        {
            // 1. create temporary table
            P.currentTable = P.Db.GetFreeTableName(P.Table.ObjKey, "_tmp");
            string script = P.Table.TableCreationScript(P.currentTable, WorkScheme, P.Parameter.Name, P.oNewClusteredIndex);
            if (!P.ExecuteScriptNonQuery(script))
            {
                return false;
            }

            // 2. all data from Table to temporary table
            if (!P.SwitchAllData(P.currentTable, 1))
            {
                return false;
            }

            // 3. Drop Table

            script = P.Table.DropScript;
            if (!P.ExecuteScriptNonQuery(script))
            {
                return false;
            }

            // When neither the final scheme nor the final function exists yet, the temporary table
            // becomes the final table by renaming it.
            if (!P.bSchemeExist && !P.bFunctionExist)
            {
                script = P.RenameScript(P.Table.Schema, P.currentTable.Name, P.Table.Name);
                if (!P.ExecuteScriptNonQuery(script))
                {
                    return false;
                }
                if (!P.RestorePkName(P.oNewClusteredIndex))
                {
                    return false;
                }
                P.currentTable = P.Table.ObjKey;
            }

            return true;
        }

        public override bool SplitPartitions()
        {
            string script;
            // For RIGHT functions, bounds are split in ascending order, each new upper range going
            // to filegroup i+1, so the next-used filegroup at step i is Filegroups[i+1].
            if (P.Function.BoundarySide == BoundarySide.Right)
            {
                // 1 -> right... right -> right
                for (int i = 0; i < P.Function.Bounds.Count; i++)
                {
                    script = WorkScheme.NextUsedFgScript(P.Scheme.Filegroups[i + 1]);
                    if (!P.ExecuteScriptNonQuery(script))
                    {
                        return false;
                    }
                    script = WorkFunction.SplitScript(P.Function.Bounds[i]);
                    if (!P.ExecuteScriptNonQuery(script))
                    {
                        return false;
                    }
                    WorkFunction.Bounds.AddBound(P.Function.Bounds[i]);
                    P.OnPartStepComplete(i);
                }
            }
            else // left
            {
                // For LEFT functions, bounds are split in descending order, and the new lower part,
                // whose upper end is bound i, takes Filegroups[i].
                for (int i = P.Function.Bounds.Count - 1; i >= 0; i--)
                {
                    script = WorkScheme.NextUsedFgScript(P.Scheme.Filegroups[i]);
                    if (!P.ExecuteScriptNonQuery(script))
                    {
                        return false;
                    }
                    script = WorkFunction.SplitScript(P.Function.Bounds[i]);
                    if (!P.ExecuteScriptNonQuery(script))
                    {
                        return false;
                    }
                    WorkFunction.Bounds.AddBound(P.Function.Bounds[i]);
                    P.OnPartStepComplete(i);
                }
            }
            return true;
        }

        public override bool AfterSplitting()
        {
            // With an existing target scheme or function, the data moves partition by partition
            // into a new table on the target scheme, which is created now if it is new. Partition
            // numbers match because the bounds are the same.
            if (P.bSchemeExist || P.bFunctionExist)
            {
                string script;
                if (!P.bSchemeExist)
                {
                    script = P.Scheme.CreationScript;
                    if (!P.ExecuteScriptNonQuery(script))
                    {
                        return false;
                    }
                }

                script = P.Table.TableCreationScript(P.Table.ObjKey, P.Scheme, P.Parameter.Name, P.oNewClusteredIndex);
                if (!P.ExecuteScriptNonQuery(script))
                {
                    return false;
                }

                if (!P.RestorePkName(P.oNewClusteredIndex))
                {
                    return false;
                }

                for (int i = 0; i < P.Scheme.Filegroups.Count; i++)
                {
                    if (!P.SwitchAtomic(P.currentTable, i + 1, P.Table.ObjKey, i + 1))
                    {
                        return false;
                    }
                }

                script = P.Scripter.DropTable(P.currentTable);
                if (!P.ExecuteScriptNonQuery(script))
                {
                    return false;
                }

                script = WorkScheme.DropScript;
                if (!P.ExecuteScriptNonQuery(script))
                {
                    return false;
                }
            }
            if (P.bFunctionExist)
            {
                string script = WorkFunction.DropScript;
                if (!P.ExecuteScriptNonQuery(script))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
