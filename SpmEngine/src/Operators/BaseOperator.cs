namespace SpmEngine.Operators
{
	using System;
	using System.Data;

	//****************************************************************
	/// <summary>
	/// Base class of the database operators.
	/// </summary>
	//****************************************************************
	public abstract class BaseOperator
	{
		#region fields & props
		protected internal readonly ShortScripter Scripter;
		protected internal readonly Database Db;
		internal readonly StringCollection Commands;
		
		protected string CurrentScript;
		
		protected bool trial_limitation = false;

		bool was_error = false;
		/// <summary>
		/// If the operation was failed
		/// </summary>
		public bool WasError
		{
			get { return this.was_error; }
		}

		bool was_aborted = false;

		// if a transaction was begun and not yet finished
		bool inTransaction = false;
			
        /// <summary>
		/// If the operation was in trial limitation the operation
        /// </summary>
		public bool TrialLimitation
		{
            get { return this.trial_limitation; }
		}
		public bool NeedTransaction = true;
		#endregion

		//***************************************************************
		/// <summary>
		/// constructor - initializes the operator
		/// </summary>
		/// <param name="db">Database object which operation uses</param>
		//***************************************************************
		public BaseOperator (Database db)
		{
			this.Db = db;
			this.Scripter = new ShortScripter ();
			this.Commands = new StringCollection();
		}
		//***************************************************************
		/// <summary>
		/// Event indicates database communnication exception
		/// </summary>
		//***************************************************************
		public event SqlExEventHandler Failed;
		//***************************************************************
		/// <summary>
		/// Event indicates operator state progress change
		/// </summary>
		//***************************************************************
		public event PartitionerEventHandler EventRaised;
		//***************************************************************
		/// <summary>
		/// Event raiese offten
		/// </summary>
		//***************************************************************
		public event RowsCopyEventHandler RowsCopied;
		

		//***************************************************************
		/// <summary>
		/// Operation description string
		/// </summary>
		//***************************************************************
		public abstract string Description {get;}
		#region FailedEvent, PartitionerEvent, RollbackTransaction

		//***************************************************************
		/// <summary>
		/// should be called when database communication exception was happened.
		/// Cares failed event raising and transaction rollbacking.
		/// </summary>
		/// <param name="errorInfo">contains the detailed sql error description</param>
		//***************************************************************
		protected internal void OnFailed(SqlErrorInfo errorInfo)
		{
			// The rollback runs before was_error is set and before the event is raised, so
			// handlers see the transaction already ended. The script shows every command of this
			// operation joined with GO separators.
			if (inTransaction)
				this.RollbackTransaction();
			was_error = true;
			errorInfo.Script = Commands.ToOneString(Environment.NewLine + "GO" + Environment.NewLine);
			if (Failed != null)
				Failed(this, new SqlExEventArgs(errorInfo));
		}
		
		//***************************************************************
		/// <summary>
		/// From this call you can notify outside code for the operation stage changed
		/// </summary>
		/// <param name="e">partitioner event e</param>
		/// <param name="message">message to outside code</param>
		//***************************************************************
		protected void OnEventRaised(PartitionerEvent e, string message)
		{
			if (EventRaised != null)
				EventRaised (this, new PartitionerEventArgs(e, message));
		}
		#endregion

		#region protected methods
        //***************************************************************
        /// <summary>
        /// begins transaction
        /// </summary>
        //***************************************************************
		// transaction begin
		protected void BeginTransaction()
		{
			// if NeedTransaction == false - the call should be ignored
			if (!NeedTransaction)
				return;

			// A failed BEGIN raises Failed, and inTransaction stays false.
			SqlErrorInfo error = Db.ExecuteScriptNonQuery("SET TRANSACTION ISOLATION LEVEL SERIALIZABLE\r\nBEGIN TRANSACTION");
			if (error != null) OnFailed(error);
			else this.inTransaction = true;
		}

        //***************************************************************
        /// <summary>
        /// commits transaction
        /// </summary>
        //***************************************************************
		// transaction end
		protected void CommitTransaction()
		{
			// if NeedTransaction == false - the call should be ignored
			if (!NeedTransaction)
				return;

			// A failed COMMIT raises Failed, which first rolls back what may remain of the transaction.
			SqlErrorInfo error = Db.ExecuteScriptNonQuery("COMMIT TRANSACTION");
			if (error != null) OnFailed(error);
			this.inTransaction = false;
		}

        //***************************************************************
        /// <summary>
        /// rollbacks transaction
        /// </summary>
        //***************************************************************
		// transaction rollback
		protected virtual void RollbackTransaction()
		{
			// if NeedTransaction == false - the call should be ignored
			if (!NeedTransaction)
				return;

			if (this.inTransaction)
			{
				this.Db.ExecuteScriptNonQuery("ROLLBACK TRANSACTION");
				this.inTransaction = false;
			}
		}
        //***************************************************************
        /// <summary>
		/// Executes the sql script which returns a resultset 
        /// </summary>
        /// <param name="script">script text</param>
		/// <param name="testData">used for test building purposes. 
		/// contains the data which will be returned from the database</param>
        /// <returns></returns>
        //***************************************************************
		protected object ExecuteScriptReader(string script, string testData)
		{
			this.CurrentScript = script;
			Commands.Add(script);
			object result = Db.ExecuteScriptReader(script);
			if (result is SqlErrorInfo)
				OnFailed((SqlErrorInfo)result);
			return result;
		}
		
		//***************************************************************
		/// <summary>
		/// Evalutate script and return true if succeeded. 
		/// Otherwise returns false and raises FailedEvent
		/// </summary>
		/// <param name="script">sql command text to evalutate</param>
		/// <returns>bool value</returns>
		//***************************************************************
		protected internal bool ExecuteScriptNonQuery(string script)
		{
			// Cancel can set was_aborted while the command is running. A cancelled command then
			// returns false without raising Failed.
			this.was_aborted = false;
			CurrentScript = script;
			Commands.Add(script);
			SqlErrorInfo error = Db.ExecuteScriptNonQuery(script);
			if (error != null)
			{
				OnFailed(error);
				return false; 
			}
			if (was_aborted)
				return false;
			return true;
		}
		
		//***************************************************************
		/// <summary>
		/// Makes operator object ready to new work
		/// </summary>
		//***************************************************************
		protected void PrepareToOperation()
		{
			this.Commands.Clear();
			was_error = false;
			was_aborted = false;
		}
        #region AddIndexes
        //***************************************************************
        /// <summary>
		/// creates table indexes in the table based on the indexes collection
        /// </summary>
		/// <param name="table">the table which should be indexated</param>
		/// <param name="indexes">indexes to add to the table</param>
        /// <param name="needCreateClusteredIndex">indicates should the clustered indexes
		/// to be created or not</param>
        /// <returns></returns>
		//***************************************************************
		protected bool AddIndexes(ObjKey table, DbIndexCollection indexes, bool needCreateClusteredIndex, bool onTempTable)
		{
			String script;
			
			if (needCreateClusteredIndex)
				// clustered index creation
				foreach (DbIndex index in indexes)
					if (index.Clustered)
					{
						this.OnEventRaised(PartitionerEvent.IndexCreating, 
							index.DescriptionCreation);

						script = index.SeparateScript(table, index.Space, index.PartitioningColumn, onTempTable);
						if (!this.ExecuteScriptNonQuery(script))
							return false;
					}
			
			// non clustered indexes creation
			foreach (DbIndex index in indexes)
				if (!index.Clustered && !index.IsXmlIndex)
				{
					this.OnEventRaised(PartitionerEvent.IndexCreating, 
						index.DescriptionCreation);
                
					script = index.SeparateScript(table, index.Space, index.PartitioningColumn, onTempTable);
					if (!this.ExecuteScriptNonQuery(script))
						return false;
				}

			// XmlIndexes that are primary
			foreach (DbIndex index in indexes)
				if (index.IsXmlIndex && index.XmlPrimaryIndex == null)
				{
					this.OnEventRaised(PartitionerEvent.IndexCreating, 
						index.DescriptionCreation);
                
					script = index.SeparateScript(table, index.Space, index.PartitioningColumn, onTempTable);
					if (!this.ExecuteScriptNonQuery(script))
						return false;
				}

			// XmlIndexes that are secondary
			foreach (DbIndex index in indexes)
				if (index.IsXmlIndex && index.XmlPrimaryIndex != null)
				{
					this.OnEventRaised(PartitionerEvent.IndexCreating, 
						index.DescriptionCreation);
                
					script = index.SeparateScript(table, index.Space, index.PartitioningColumn, onTempTable);
					if (!this.ExecuteScriptNonQuery(script))
						return false;
				}
			return true;
		}
		#endregion

		#region Retrieve & Restore checks and triggers
		protected bool RetrieveChecks(ObjKey objKey, out StringCollection names)
		{
			StringCollection definitions;			
			return this.RetrieveChecks(objKey, out names, out definitions);
		}

		protected bool RetrieveChecks(ObjKey objKey, out StringCollection names, out StringCollection definitions)
		{
			string script = Scripter.GetChecksTextScript(objKey);
			object data = ExecuteScriptReader(script, "Checks");
			// ExecuteScriptReader already called OnFailed for an error result.
			if (!(data is IDataReader))
			{
				names = null;
				definitions = null;
				return false;
			}

			names = new StringCollection();
			definitions = new StringCollection();
			using (IDataReader reader = (IDataReader)data)
			{
				while (reader.Read())
				{
					string name = reader["name"] as string;
					string def = reader["definition"] as string;
					// A name and its definition are added as a pair, which keeps both collections
					// index-aligned for RestoreChecks.
					if (name != null && def != null)
					{
						names.Add(name);
						definitions.Add(def);
					}
				}
			}
			return true;
		}
		protected bool RestoreChecks(string schema, string table, StringCollection names, StringCollection definitions)
		{
			string script;
			// A null names collection gives every check an empty name. Otherwise names must have
			// at least as many entries as definitions.
			for (int i = 0; i < definitions.Count; i++)
			{
				string name;
				if (names == null)
					name = string.Empty;
				else
					name = names[i];
				
				script = Scripter.CreateCheckScript(schema, table, name, definitions[i]);
				if (!ExecuteScriptNonQuery(script))
					return false;
			}
			return true;
		}
		protected string GetTriggersTextScript(DbTable table)
		{	
			string script = string.Format("SELECT object_definition(object_id) AS text FROM sys.triggers WHERE parent_id = object_id('{0}')", table.FullNameQuoted.Replace("'", "''"));
			return script;
		}	

		protected bool RetrieveTriggers(DbTable table, out StringCollection arrTriggers)
		{
			string script = GetTriggersTextScript(table);

			object ro = ExecuteScriptReader(script, "Triggers");

			arrTriggers = new StringCollection();
			// ExecuteScriptReader already called OnFailed for an error result.
			if (!(ro is IDataReader))
			{
				return false;
			}
			
			using (IDataReader reader = (IDataReader)ro)
			{
				while (reader.Read())
				{
					string triggerText = (reader["text"] as string);

					if (triggerText != null)
						arrTriggers.Add(triggerText);
				}
			}	

			return true;
		}

		protected bool RestoreTriggers(StringCollection arrTriggers)
		{
			foreach (string triggerText in arrTriggers)
			{
				if (!ExecuteScriptNonQuery(triggerText)) 
					return false;
			}

			return true;
		}
		#endregion

		#endregion

		#region BulkCopier
		internal long GetRowsCount(string script)
		{
			// Operation fase: getting rows count
			long total;
			object res;
			res = this.ExecuteScriptReader(script, "PartitionRowsCount");
			// A failed count query returns 0, so callers cannot tell an error from an empty
			// partition without WasError.
			if (res is SqlErrorInfo)
				return 0;
			using (IDataReader reader = (IDataReader)res)
			{
				if (reader.Read())
				{
					// this if for future releise of Kilimanjaro
					if (reader[0] is int)
						total = (int)reader[0];
					else if (reader[0] is long)
						total = (long)reader[0];
					else
						throw new InvalidCastException("RowsCount: " + reader[0].GetType().ToString());
				}
				else total = 0;
			}
			return total;
		}

        //***************************************************************
        /// <summary>
        /// does bulk copy the columns of the table and sets the total rows count
        /// </summary>
        /// <param name="columns">dumped columns ( SELECT ,,,)</param>
		/// <param name="source">from where to copy</param>
		/// <param name="destination">where to copy (phisically changes db content)</param>
		/// <param name="where">conditions applied to the source while rows copying</param>
        /// <param name="overall">total rows count</param>
        /// <returns></returns>
		//***************************************************************
		BulkCopier copier;
		internal bool BulkCopyData(DbColumnDictionary columns, ObjKey source, ObjKey destination, string where, long overall)
		{
			// One copier is created lazily for each operator, and its progress events are
			// forwarded as this operator's RowsCopied.
			if (copier == null)
			{
				copier = new BulkCopier(this);
				copier.RowsCopied += new RowsCopyEventHandler(copier_RowsCopied);
			}
			return copier.BulkCopyData(columns, source, destination, where, overall);
		}

		private void copier_RowsCopied(object sender, RowsCopyEventArgs e)
		{
			if (RowsCopied != null)
				RowsCopied(this, e);
		}
		#endregion

		#region SwitchAtomic
		/// <summary>
		/// performs switch between two tables and/or their partitions
		/// </summary>
		/// <param name="source">source table</param>
		/// <param name="sourcePN">source table partition ordinal</param>
		/// <param name="target">target table</param>
		/// <param name="targetPN">target table partition ordinal</param>
		/// <returns></returns>
		protected internal bool SwitchAtomic(ObjKey source, int sourcePN, ObjKey target, int targetPN)
		{
			string sourcePart, targetPart;
			// An ordinal below 1 means the whole table. For example, (T, 3, A, 0) gives "ALTER
			// TABLE T SWITCH PARTITION 3 TO A ".
			if (sourcePN < 1) sourcePart = String.Empty;
			else sourcePart = "PARTITION " + sourcePN.ToString();

			if (targetPN < 1) targetPart = String.Empty;
			else targetPart = "PARTITION " + targetPN.ToString();

			string script = String.Format("ALTER TABLE {0} SWITCH {1} TO {2} {3}",
				source.FullNameQuoted,
				sourcePart,
				target.FullNameQuoted,
				targetPart);
			if (!ExecuteScriptNonQuery(script))
				return false;
			return true;
		}
		#endregion

		//****************************************************************
		/// <summary>
		/// performs operations cancel
		/// </summary>
		//****************************************************************
		public void Cancel()
		{
			// The flag is set first, so that ExecuteScriptNonQuery reports false for the
			// interrupted command.
			was_aborted = true;
			if (copier != null && copier.InProcess)
				copier.Cancel();
			Db.CancelExecute();
		}
	}
}
