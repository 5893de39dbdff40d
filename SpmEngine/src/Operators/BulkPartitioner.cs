/*
 * Rebuilds a table as a partitioned copy. Partition checks a size limit, saves the recovery model
 * and switches a FULL database to BULK_LOGGED. Then, in one transaction, it creates the partition
 * function and scheme when they do not exist, creates a temporary table on the scheme and saves
 * the table's checks and triggers. Rows are bulk copied into the temporary table, which gets the
 * indexes, replaces the original by drop and rename, and gets back its primary key name, foreign
 * keys, triggers and checks. A failed copy drops what this run created, and every failure path
 * asks for FULL recovery back.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;

namespace SpmEngine.Operators
{
	#region PartitionerEventArgs

	public class PartitionerEventArgs : EventArgs
	{
		public readonly string Message;
		public readonly PartitionerEvent Event;

		public PartitionerEventArgs(PartitionerEvent e, string message)
		{
			Message = message;
			Event = e;
		}

	}
	#endregion

	#region RowsCopyEventArgs

	/// <summary>
	/// Current is the count of rows copied so far, Maximum is the row count read before the copy (0
	/// when unknown), and Step is the notification interval.
	/// </summary>
	public class RowsCopyEventArgs : EventArgs
	{
		public readonly long Current;
		public readonly long Maximum;
		public readonly long Step;

		public RowsCopyEventArgs(long current, long max, long step)
		{
			Current = current;
			Maximum = max;
			Step = step;
		}

	}
	#endregion

	public class BulkPartitioner : BaseOperator
	{
		#region vars

		public readonly DbTable Table;
		public readonly PartitionScheme Scheme;
		public readonly PartitionFunction Function;
		internal readonly DbColumn Parameter;
		 readonly DbIndexCollection Indexes;
		internal readonly DbIndex ClusteredIndex;

		private OperatorState _State;
		internal bool bFunctionExist;
		internal bool bSchemeExist;
		private bool bDifferentCluIndexes;

		private bool UnrollbackedChanges;
		internal ObjKey currentTable;
		internal DbIndex oNewClusteredIndex;
		private string RecoveryModel;

		private StringCollection arrTriggers;
		private StringCollection arrCheckNames;
		private StringCollection arrCheckDefinitions;

		private enum PartitionMethod { Unknown, EmptyData, EmptyFunction, ChangeFg, AdditionalBound }
		#endregion

		#region events
		public event IntEventHandler PartStepComplete;

		/// <summary>
		/// partitionID is 0-based and is reported 1-based, so step 0 arrives as 1.
		/// </summary>
		internal void OnPartStepComplete(int partitionID)
		{
			if (PartStepComplete != null)
				PartStepComplete(this, new IntEventArgs(partitionID + 1));
		}
		#endregion

		#region properties

		public OperatorState State { get { return _State; } }

		public override string Description
		{
			get { return string.Format("Partitioning the {0} table with the partition key {1}", Table.FullName, Parameter.Name); }
		}

		#endregion		
		
		
		/// <summary>
		/// ClusteredIndex is the first clustered entry in indexes, or null when there is none.
		/// Whether the function and scheme exist is decided once here by full name. Later steps
		/// create, or on failure drop, only the ones that did not exist.
		/// </summary>
		public BulkPartitioner(Database db, DbTable table, DbColumn column, PartitionScheme scheme, DbIndexCollection indexes) 
			: base (db)
		{
			Table = table;
			Parameter = column;
			Scheme = scheme;
			Function = scheme.Function;
			Indexes = indexes;

			foreach (DbIndex index in indexes)
			{
				if (index.Clustered)
				{
					ClusteredIndex = index;
					break;
				}
			}
			
			bFunctionExist = Db.Functions[Function.FullName] != null;
			bSchemeExist = Db.Schemes[Scheme.FullName] != null;
		}

		public void Partition()
		{
			PrepareToOperation();
			PartitionBody();
			_State = OperatorState.Idle;
			// A failed run has raised Failed instead; Complete reports a run that did not fail.
			if (!WasError)
				OnEventRaised(PartitionerEvent.Complete, string.Empty);
		}
		private void PartitionBody()
		{
			UnrollbackedChanges = false;

			_State = OperatorState.CanAborted;

			if (!MeetTableLimit())
				return;

			// A failure after BULK_LOGGED was set gives the database its FULL recovery back.
			if (!Preparing())
			{
				SetRecoveryModel("FULL");
				return;
			}

			if (!CopyData())
			{
				AfterFailCopying();
				return;
			}

			UnrollbackedChanges = true;

			if (!Finishing())
			{
				SetRecoveryModel("FULL");
				return;
			}

		}
		
		
		#region commands

		private bool Preparing	()
		{
			if (!DetectRecoveryModel()) 
				return false;

			if (!SetRecoveryModel("BULK_LOGGED")) 
			{
				// The model did not change, so there is nothing to switch back.
				RecoveryModel = null;
				return false;
			}

			// The recovery model is changed before this point because ALTER DATABASE is not
			// allowed inside a user transaction.
			BeginTransaction();

			// The function comes before the scheme that is built on it, and both come before the
			// temporary table placed on the scheme.
			if (!CreateFunction())
				return false;

			if (!CreateScheme())
				return false;

			currentTable = Db.GetFreeTableName(Table.ObjKey, "_tmp");
			OnEventRaised(PartitionerEvent.Preparing, "Creating the temporary table");
			string script = Table.TableCreationScript(currentTable, Scheme, Parameter.Name, ClusteredIndex);
			if (!ExecuteScriptNonQuery(script))
				return false;

			// Checks and triggers are read while the original table still exists, because dropping
			// it in Finishing removes them. Finishing recreates them from these lists.
			if (!RetrieveChecks(Table.ObjKey, out arrCheckNames, out arrCheckDefinitions)) return false;
			if (!RetrieveTriggers(Table, out arrTriggers)) return false;

			CommitTransaction();

			return true;
		}
		private void AfterFailCopying()
		{
			if (!UnrollbackedChanges)
			{
				// The drops run table first, then scheme, then function, since a scheme used by a
				// table and a function used by a scheme cannot be dropped. The existence checks
				// skip objects that were never created, and the first failure stops the rest.
				bool ok;
				// delete a temporary table
				string script = string.Format("IF EXISTS(SELECT * FROM sys.tables WHERE object_id = object_id('{0}')) DROP TABLE {1}", currentTable.FullNameQuoted.Replace("'", "''"), currentTable.FullNameQuoted);
				ok = ExecuteScriptNonQuery(script);

				if (ok && !bSchemeExist)
				{
					script = string.Format("if exists (select * from sys.partition_schemes where name = '{0}') ", Scheme.Name.Replace("'", "''")) + Scheme.DropScript;
					ok = ExecuteScriptNonQuery(script);
				}

				if (ok && !bFunctionExist)
				{
					script = string.Format("if exists (select * from sys.partition_functions where name = '{0}') ", Function.Name.Replace("'", "''")) + Function.DropScript;
					ok = ExecuteScriptNonQuery(script);
				}

			}

			SetRecoveryModel("FULL");
		}
		private bool SetRecoveryModel(string model)
		{
			// Only a database detected as FULL is altered. With SIMPLE recovery, both the
			// BULK_LOGGED switch and the later return to FULL do nothing and return true, as they
			// also do when RecoveryModel is null.
			if (RecoveryModel == "FULL")
			{
				string query = string.Format("ALTER DATABASE {0} SET RECOVERY {1}", GenOptions.Inst.FormatID(this.Db.Name), model);
				if (!ExecuteScriptNonQuery(query))
					return false;
			}

			return true;

		}
		private bool Finishing()
		{
			if (!AddIndexes(currentTable, Indexes, false, true))
				return false;

			// Foreign keys pointing at the original are dropped before it, because SQL Server
			// refuses to drop a table that a foreign key still references.
			if (!RemoveFKeys())
				return false;

			OnEventRaised(PartitionerEvent.Finishing, "Removing the source table");
			string script = Scripter.DropTable(Table.ObjKey);
			if (!ExecuteScriptNonQuery(script))
				return false;

			OnEventRaised(PartitionerEvent.Finishing, "Renaming the table");
			script = RenameScript(Table.Schema, currentTable.Name, Table.Name);
			if (!ExecuteScriptNonQuery(script)) return false;

			// After the rename, the primary key still has the name it got on the temporary table,
			// so RestorePkName gives it the original index name.
			if (!RestorePkName(ClusteredIndex)) return false;
			if (!RestoreFKeys()) return false;
			if (!RestoreTriggers(arrTriggers)) return false;
			if (!RestoreChecks(Table.Schema, Table.Name, arrCheckNames, arrCheckDefinitions)) return false;

			SetRecoveryModel("FULL");

			return true;
		}

		private bool CopyData()
		{
			// index_id 0 is a heap and 1 a clustered index, so rows are counted from the table
			// data and not from nonclustered indexes. rows is bigint and is read as long, and an
			// empty result gives 0.
			string script = string.Format("SELECT rows FROM sys.partitions WHERE object_id = object_id('{0}') AND index_id IN (0, 1)", Table.FullNameQuoted.Replace("'", "''"));
			object ro = ExecuteScriptReader(script, "RowsCount");

			if (ro is SqlErrorInfo)
				return false;

			long overall;
			using (IDataReader reader = (IDataReader)ro)
			{
				if (reader.Read())
					overall = (long)reader["rows"];
				else
					overall = 0;
			}			

			OnEventRaised(PartitionerEvent.Copying, string.Empty);
			if (!BulkCopyData(Table.Columns, Table.ObjKey, currentTable, string.Empty, overall))
				return false;

			return true;
		}

		private bool CreateScheme()
		{	
			if (bSchemeExist)
				return true;

			OnEventRaised(PartitionerEvent.Preparing, "Creating partition scheme");
			string script = Scheme.CreationScript;
			if (!ExecuteScriptNonQuery(script)) 
				return false;

			return true;
		}

		private bool CreateFunction()
		{	
			if (bFunctionExist)
				return true;

			OnEventRaised(PartitionerEvent.Preparing, "Creating partition function");		
			string script = Function.CreationScript;
			if (!ExecuteScriptNonQuery(script)) 
				return false;

			return true;
		}

		#region scripts

		/// <summary>
		/// SELECT INTO creates targetTable with the source's columns and fills it with rows whose
		/// partition column equals value, written as a literal for the column's SQL type.
		/// </summary>
		internal string MoveLimitData(ObjKey targetTable, object value)
		{
			string script = 
				string.Format(
					"SELECT * INTO {0} FROM {1} WHERE {2} = {3}", 
					targetTable.FullNameQuoted,
					Table.FullNameQuoted, 
					Parameter.NameQuoted, 
					GenOptions.Inst.ValueToString(value, Parameter.SqlType));

			return script;
		}
		internal string DeleteLimitData(object value)
		{
			string script = string.Format("DELETE FROM {0} WHERE {1} = {2}", Table.FullNameQuoted, Parameter.NameQuoted, GenOptions.Inst.ValueToString(value, Parameter.SqlType));
			
			return script;
		}
			
		/// <summary>
		/// A primary key is removed as a constraint with ALTER TABLE and a plain index with DROP
		/// INDEX. Any other type throws NotSupportedException carrying the numeric type.
		/// </summary>
		private string DropIndexScript(DbTable table, DbIndex index)
		{
			if (index == null)
				throw new NullReferenceException("index");

			string script;

			switch (index.Type)
			{
				case IndexType.PrimaryKey:
					script = string.Format("ALTER TABLE {0} DROP CONSTRAINT {1}", 
											table.FullNameQuoted,
											index.NameQuoted);
					break;
				case IndexType.Index:
					script = string.Format("DROP INDEX {0} ON {1}", 
											index.NameQuoted,
											table.FullNameQuoted);
					break;
				default:
					throw new NotSupportedException(((int)index.Type).ToString());
			}

			return script;
		}

		private string GetPrimaryKeyNameScript(string schema, string table)
		{
			
			string script = 
				string.Format("SELECT name FROM sys.objects WHERE parent_object_id = object_id('{0}.{1}') AND TYPE = 'PK'",
								GenOptions.Inst.FormatID(schema).Replace("'", "''"),
								GenOptions.Inst.FormatID(table).Replace("'", "''"));
			return script;
		}
		/// <summary>
		/// sp_rename takes a schema-qualified old name and a bare new name. Quotes are doubled
		/// because the names sit inside string literals: schema s, old T_tmp and new T give exec
		/// sp_rename 's.T_tmp', 'T', with the first two parts formatted by FormatID.
		/// </summary>
		internal string RenameScript(string schema, string oldName, string newName) 
		{
			string script =
				string.Format("exec sp_rename '{0}.{1}', '{2}'", 
				GenOptions.Inst.FormatID(schema).Replace("'", "''"), GenOptions.Inst.FormatID(oldName).Replace("'", "''"), newName.Replace("'", "''"));

			return script;
		}

		/// <summary>
		/// LEFT bounds take the column's maximum, and RIGHT bounds its minimum.
		/// </summary>
		private string SelectLimits(DbColumn column)
		{
			LimitType limit;
			if (Function.BoundarySide == BoundarySide.Left)
			{
				limit = LimitType.Max;	
			}
			else
			{
				limit = LimitType.Min;
			}

			return Scripter.GetLimitsScript(Table, Parameter, limit);
		}

		#endregion

		#region service
		/// <summary>
		/// Only a primary key is renamed; a null index or any other type returns true. The table's
		/// key is looked up by type, and if a name is found it is renamed to
		/// newClusteredIndex.Name.
		/// </summary>
		internal bool RestorePkName(DbIndex newClusteredIndex)
		{
			if (newClusteredIndex == null)
				return true;

			if (newClusteredIndex != null)
				if(newClusteredIndex.Type != IndexType.PrimaryKey)
					return true;


			string script = this.GetPrimaryKeyNameScript(Table.Schema, Table.Name);
			object ro = ExecuteScriptReader(script, "PkName");

			if (!(ro is IDataReader))
			{
				OnFailed((SqlErrorInfo)ro);
				return false;
			}

			string pkName;
			using (IDataReader reader = (IDataReader)ro)				
			{
				reader.Read();	
				pkName = (reader["name"] as string);
			}

			if (pkName != null)
			{
				script = RenameScript(Table.Schema, pkName, newClusteredIndex.Name);
				if (!ExecuteScriptNonQuery(script)) return false;
			}

			return true;
		}
		private bool RestoreFKeys()
		{
			// Enabled keys that the table itself holds went with DROP TABLE and are created again.
			// Of the enabled keys that point at this table only those whose columns exactly match
			// one of the new indexes are rebuilt, because a referenced key needs a unique index on
			// those columns.
			foreach (DbForeignKey foreign in Db.ForeignKeys)
			{
				// A self-referencing key, whose table and referenced table are both this table,
				// skips this line and goes to the branch below.
				if (foreign.Table == Table && foreign.RefTable != Table && !foreign.Disabled && !ExecuteScriptNonQuery(foreign.CreationScript))
					return false;
				if (foreign.RefTable == Table && !foreign.Disabled)
				{
					string columns = foreign.ColumnsToString(true, false);
					bool suitablyIndex = false;
					
					// we need to create only thous foreign keys that depend of the new Primary Key

					for (int i = 0; i < Indexes.Count; i++)
					{
						DbIndex index = Indexes[i];
						string indexCols = index.ColumnsToString(false, false);

						if (indexCols == columns)
						{
							suitablyIndex = true;
							break;
						}
					}

					if (suitablyIndex)
					{
						string script = foreign.CreationScript;
						if (!ExecuteScriptNonQuery(script)) 
							return false;
					}
				}
			}

			return true;
			
		}
		/// <summary>
		/// The current clustered index is dropped only when its columns differ from the wanted one.
		/// For a primary key, primary XML indexes (no XmlPrimaryIndex) go first, since they depend
		/// on the clustered primary key. oNewClusteredIndex is null when the index was dropped and
		/// ClusteredIndex otherwise.
		/// </summary>
		private bool RemoveClusteredIndex()
		{
			DbIndex current = Table.ClusteredIndex;
			
			this.bDifferentCluIndexes = current != null && !current.IsEqualsColumns(this.ClusteredIndex);
			
			if (bDifferentCluIndexes)
			{
				if (current.Type == IndexType.PrimaryKey)
				{
					foreach (DbIndex index in Table.Indexes)
					{
						if (index.IsXmlIndex && index.XmlPrimaryIndex == null)
						{
							string script = DropIndexScript(this.Table, index);
							if (!ExecuteScriptNonQuery(script)) return false;
						}
					}
				}

				string script1 = DropIndexScript(this.Table, current);
				if (!ExecuteScriptNonQuery(script1)) return false;
			}

			this.oNewClusteredIndex = bDifferentCluIndexes ? null : ClusteredIndex;
			return true;
		}

		/// <summary>
		/// Only enabled keys that reference the table are dropped, the same set RestoreFKeys looks
		/// at. Disabled keys are left untouched.
		/// </summary>
		private bool RemoveFKeys()
		{
			foreach (DbForeignKey foreign in Db.ForeignKeys)
			{
				if (foreign.RefTable == Table && !foreign.Disabled)
				{
					string script = foreign.DropScript;
					if (!ExecuteScriptNonQuery(script)) 
						return false;
				}
			}

			return true;
		}		

		/// <summary>
		/// Passes 0 as the source partition and targetPN as the partition of tempTable to receive
		/// the data.
		/// </summary>
		internal bool SwitchAllData(ObjKey tempTable, int targetPN)
		{
			return SwitchAtomic(Table.ObjKey, 0, tempTable, targetPN);
		}

		private bool MeetTableLimit()
		{
			// A nonzero ApplicationInfo.Desnecil skips the size check.
			if (ApplicationInfo.Desnecil != 0)
				return true;

			string script = string.Format("SELECT SUM(used_page_count) FROM sys.dm_db_partition_stats WHERE object_id = OBJECT_ID('{0}') AND index_id IN (0, 1)", Table.FullNameQuoted.Replace("'", "''"));
			object ro = ExecuteScriptReader(script, "PagesCount");

			if (ro is SqlErrorInfo)
			{
				OnFailed((SqlErrorInfo)ro);
				return false;
			}

			long pages;
			using (IDataReader reader = (IDataReader)ro)
			{
				if (!reader.Read())
					return true;

				object value = reader[0];
				// SUM over no matching rows yields NULL, which is not a long, so such a table
				// passes.
				if (!(value is long))
					return true;

				pages = (long)value;
			}

			// SQL Server pages are 8 KB, so 2560 used pages is 20 MB, the limit named in the
			// message.
			if (pages >= 2560)
			{
				this.trial_limitation = true;
				OnFailed(new SqlErrorInfo("In the trial version you cannot partition tables that are more than 20 Mb in size."));
				return false;
			}

			return true;
		}
		#endregion

		#endregion

		#region DetectRecoveryModel
		/// <summary>
		/// DATABASEPROPERTYEX 'recovery' returns FULL, BULK_LOGGED or SIMPLE. The value is
		/// upper-cased so that SetRecoveryModel can compare it with "FULL".
		/// </summary>
		private bool DetectRecoveryModel()
		{
			string script = string.Format("SELECT databasepropertyex('{0}', 'recovery')", Db.Name.Replace("'", "''"));
			object ror = ExecuteScriptReader(script, "RecoveryModel");

			if (ror is SqlErrorInfo)
				return false;
			
			using(IDataReader reader = (IDataReader)ror)
			{
				if (reader.Read())
					RecoveryModel = (string)reader[0];
				else
					RecoveryModel = null;
			}
			
			if (RecoveryModel != null)
				RecoveryModel = RecoveryModel.ToUpper();

			return true;
		}
		#endregion
	}
}
