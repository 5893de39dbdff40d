using System.Data.SqlClient;

namespace SpmEngine.Operators
{
	// adds addation bound to partition function
	
	internal class Additional_Bound_Helper : PartitionHelper
	{
		private ObjKey InterfereDataTable;
		
		
		public Additional_Bound_Helper(Partitioner partitioner) : base(partitioner) {}
		
		/// <summary>
		/// A temporary function with only the first bound is created under a free name when the
		/// real name is taken, and the existing bounds are added by splitting it later.
		/// </summary>
		public override bool CreateFunction()
		{		
									
			string fName;

			if (P.bFunctionExist)
			{
				fName = P.Db.GetFreeName(P.Function.Name, typeof(PartitionFunction));
			}
			else
			{
				fName = P.Function.Name;					
			}

			BoundsContainer bounds = new BoundsContainer(P.Parameter.SqlType);
			bounds.AddBound(P.oFirstBound);

			WorkFunction = new PartitionFunction(fName, P.Function.BoundarySide, P.Parameter, bounds);
			string script = WorkFunction.CreationScript;
			if (!P.ExecuteScriptNonQuery(script))
				return false;


			return true;
		}
		
		public override bool CreateScheme()
		{		
								
			string sName;

			// A temporary function needs a temporary scheme too, since the scheme with the real
			// name has to be on the real function.
			if (P.bSchemeExist || P.bFunctionExist)
			{
				sName = P.Db.GetFreeName(P.Scheme.Name, typeof(PartitionScheme));
			}
			else
			{
				sName = P.Scheme.Name;					
			}

			WorkScheme = new PartitionScheme(sName, WorkFunction);
			// With LEFT the new bound's lower partition goes to the table's own filegroup; with
			// RIGHT the upper one does.
			if (P.Function.BoundarySide == BoundarySide.Left)
			{
				WorkScheme.Filegroups.Add(P.Table.Space.Name);
				WorkScheme.Filegroups.Add(P.Scheme.Filegroups[P.Scheme.Filegroups.Count - 1]);
			}
			else
			{
				WorkScheme.Filegroups.Add(P.Scheme.Filegroups[0]);
				WorkScheme.Filegroups.Add(P.Table.Space.Name);
			}

			string script = WorkScheme.CreationScript;
			if (!P.ExecuteScriptNonQuery(script))
				return false;				

			return true;
		}
	
		public override bool BeforeSplitting()
		{
			// Rows equal to the limit value are moved out first, because a covering check must
			// hold before a partition switch.
			if (!ExtractInterfereData())
				return false;

			if (!P.AddCoveringCheck())
				return false;

			P.currentTable = P.Db.GetFreeTableName(P.Table.ObjKey, "_tmp");
			string script = P.Table.TableCreationScript(P.currentTable, WorkScheme, P.Parameter.Name, P.oNewClusteredIndex);
			if (!P.ExecuteScriptNonQuery(script))
				return false;

			// The whole unpartitioned table is switched into partition 1 for LEFT or 2 for RIGHT,
			// which is the side holding the table's filegroup.
			if(!P.SwitchAllData(P.currentTable, P.Function.BoundarySide == BoundarySide.Left?1:2))
				return false;
			
			script = P.Table.DropScript;
			if (!P.ExecuteScriptNonQuery(script))
				return false;
			
			if (!P.bSchemeExist && !P.bFunctionExist)
			{
				script = P.RenameScript(P.Table.Schema, P.currentTable.Name, P.Table.Name);
				if(!P.ExecuteScriptNonQuery(script))
					return false;

				if (!P.RestorePkName(P.oNewClusteredIndex)) return false;

				P.currentTable = P.Table.ObjKey;
			}
			
			if (!this.RestoreInterfereData(P.currentTable))
			   return false;	
			
			return true;
		}
	
		public override bool SplitPartitions()
		{
			string script;
			int i, max;

			// Splits must keep each new partition on the filegroup the real scheme gives it, so
			// LEFT walks upward and RIGHT walks downward.
			if (P.Function.BoundarySide == BoundarySide.Left)
			{
				max = P.Function.Bounds.Count - 1;
				for (i = 0; i <= max; i++)
				{		
					script = WorkScheme.NextUsedFgScript(P.Scheme.Filegroups[i]);
					if (!P.ExecuteScriptNonQuery(script))
						return false;
					
					script = WorkFunction.SplitScript(P.Function.Bounds[i]);
					if (!P.ExecuteScriptNonQuery(script))
						return false;

					WorkFunction.Bounds.AddBound(P.Function.Bounds[i]);
					P.OnPartStepComplete(i);
				}

			}
			else
			{
			    max = 0;
				for (i = P.Function.Bounds.Count - 1; i >= max; i--)
				{
					script = WorkScheme.NextUsedFgScript(P.Scheme.Filegroups[i + 1]);
					if (!P.ExecuteScriptNonQuery(script))
						return false;
					
					script = WorkFunction.SplitScript(P.Function.Bounds[i]);
					if (!P.ExecuteScriptNonQuery(script))
						return false;

					WorkFunction.Bounds.AddBound(P.Function.Bounds[i]);
					P.OnPartStepComplete(i);
				}
			}

			return true;
		}
	
		public override bool AfterSplitting()
		{
			// Merging the first bound afterwards removes the temporary split point, leaving only
			// the real bounds.
			string script = WorkFunction.MergeScript(P.oFirstBound);
			if (!P.ExecuteScriptNonQuery(script))
				return false;

			if (P.bSchemeExist || P.bFunctionExist)
			{
				// A new target scheme is created now, on the existing function.
				if (!P.bSchemeExist)
				{
					script = P.Scheme.CreationScript;
					if (!P.ExecuteScriptNonQuery(script))
						return false;
				}

				script = P.Table.TableCreationScript(P.Table.ObjKey, P.Scheme, P.Parameter.Name, P.oNewClusteredIndex);
				if (!P.ExecuteScriptNonQuery(script))
					return false;

				if (!P.RestorePkName(P.oNewClusteredIndex)) return false;

				// With an existing scheme or function, data is switched partition by partition into
				// a new table on the real scheme; partition numbers are 1-based.
				for (int i = 0; i < P.Scheme.Filegroups.Count; i++)
				{
					if (!P.SwitchAtomic(P.currentTable, i + 1, P.Table.ObjKey, i + 1))
						return false;
				}

				script = P.Scripter.DropTable(P.currentTable);
				if (!P.ExecuteScriptNonQuery(script))
					return false;

				script = WorkScheme.DropScript;
				if (!P.ExecuteScriptNonQuery(script))
					return false;
			}
		
			if (P.bFunctionExist)
			{
				script = WorkFunction.DropScript;
				if (!P.ExecuteScriptNonQuery(script))
					return false;
			}

			return true;
		}
		
		
		private bool ExtractInterfereData()
		{
			if (P.bDataExtracted)
			{
				InterfereDataTable = P.Db.GetFreeTableName(P.Table.ObjKey, "_limit_data");
				string script = P.MoveLimitData(InterfereDataTable, P.oFuncLimit);
				if (!P.ExecuteScriptNonQuery(script))
					return false;

				script = P.DeleteLimitData(P.oFuncLimit);
				if (!P.ExecuteScriptNonQuery(script))
					return false;
			}
			else
			{
				InterfereDataTable = null;
			}

			return true;
		}

		private bool RestoreInterfereData(ObjKey targetTable)
		{
			if (P.bDataExtracted)
			{
				string script = P.Scripter.CopyData(P.Table.Columns, InterfereDataTable, targetTable, string.Empty);
				if (!P.ExecuteScriptNonQuery(script))
					return false;

				script = P.Scripter.DropTable(InterfereDataTable);
				if (!P.ExecuteScriptNonQuery(script))
					return false;
			}

			return true;
		}
		
	}
}
