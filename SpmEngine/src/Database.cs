/*
 * Loads SQL Server catalog metadata (partition functions, partition schemes, filegroups, tables,
 * columns, indexes and foreign keys) into in-memory dictionaries through a DbAdapter connection.
 * RetrieveInfo clears the collections and then runs the loaders in a fixed order. Each loader runs
 * one script through ExecuteQuery, which stores the reader in the shared DbReader field and any
 * error in SqlError. Later loaders look up objects that earlier ones created, so the order
 * matters. The get helpers turn DBNull or a value of another type into null, zero or false. The
 * class also generates free object names and passes ad hoc scripts through to the adapter.
 */
namespace SpmEngine
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Data.SqlClient;

	#region Database
	/// <summary>
	/// Database class
	/// </summary>
	public class Database: IDisposable
	{
		/// <summary>
		/// SPID, SystemUser, DefaultSchema and DefaultCollation are filled by RetrieveDbInfo from
		/// the first row of its query, and they keep their previous values if that query returns no
		/// row.
		/// </summary>
		public short SPID;
		public string SystemUser;
		/// <summary>
		/// ParseName reads this to fill in a schema when a parsed name has none.
		/// </summary>
		string DefaultSchema;
		public string DefaultCollation;

		/// <summary>
		/// Both names are set only by the ConnectInfo constructor, so a Database built with the
		/// internal constructor has them null.
		/// </summary>
		public readonly string Name;
		public readonly string FullName;

		// partition function dictionary
		public readonly PartFunctionDictionary Functions;

		// partition schema dictionary
		public readonly PartSchemeDictionary Schemes;

		// tables dictionary
		public readonly DbTableDictionary Tables;

		/// <summary>
		/// Filegroups and Schemes together form the data spaces that tables and indexes point to.
		/// </summary>
		public readonly FileGroupCollection Filegroups;
		public readonly ArrayList ForeignKeys;
		/// <summary>
		/// This stays null until RetrieveCollations runs, because neither constructor creates it.
		/// </summary>
		public StringCollection Collations;

		#region ctor

		/// <summary>
		/// construct new instance of Database. Used if it is needed to be built on the fly.
		/// </summary>
		internal Database()
		{
			// No adapter is created here, so Open and Close do nothing, and Connection and
			// ConnectionString return null.
			this.Functions = new PartFunctionDictionary();
			this.Schemes = new PartSchemeDictionary();
			this.Tables = new DbTableDictionary();
			this.ForeignKeys = new ArrayList();
			this.Filegroups = new FileGroupCollection();
		}
	
		/// <summary>
		/// constructor initializes Database and Connection objects
		/// </summary>
		/// <param name="info">connection info</param>
		public Database(ConnectInfo info):
			this()
		{
			// The adapter is created here but is not opened until Open is called.
			this.adapter = new DbAdapter(info);
			this.Name = info.Database;
			this.FullName = info.Server + "." + info.Database;
		}
		#endregion

		#region working with connection

		// connection
		DbAdapter adapter;

		/// <summary>
		/// Gets SqlError object, if last command has thrown the exception.
		/// Otherwise returns null;
		/// </summary>
		public SqlErrorInfo SqlError;

		#region Dispose

		/// <summary>
		/// Disposing only closes the adapter's connection; the loaded metadata collections stay
		/// usable.
		/// </summary>
		public void Dispose()
		{
			Close();
		}
		#endregion

		/// <summary>
		/// Opens the database
		/// </summary>
		/// <returns>if connection is failed, returns SqlErrorInfo object which contains
		/// details about error happened</returns>
		public SqlErrorInfo Open()
		{
			// Without an adapter, Open reports no error.
			if (adapter == null) return null;
			return adapter.Open();
		}

		/// <summary>
		/// closes connection
		/// </summary>
		public void Close()
		{
			if (adapter != null)
				adapter.Close();
		}

		internal SqlConnection Connection
		{
			get
			{
				if (adapter == null) return null;
				return adapter.Connection;
			}
		}

		internal string ConnectionString
		{
			get { return adapter == null ? null : adapter.ConnectionString; }
		}
		#endregion

		#region old part
		/// <summary>
		/// finds file group or scheme by name
		/// </summary>
		/// <param name="name">data space name</param>
		/// <returns>founded data space</returns>
		public DataSpace GetDataSpace(string name)
		{
			// Schemes are searched first, so a scheme hides a filegroup of the same name.
			DataSpace space = this.Schemes[name];
			if (null != space) return space;
			return this.Filegroups[name];
		}

		/// <summary>
		/// Functions load before data spaces because a scheme needs its function. Data spaces load
		/// before tables because a table needs its space. Tables load before columns, and columns
		/// before indexes, because an index row sets table.PartitioningColumn from the table's
		/// columns. Foreign keys need both of their tables. The chain stops at the first failure,
		/// leaving SqlError set and the collections partly filled.
		/// </summary>
		public virtual bool RetrieveInfo()
		{
			ClearDatabase();
			bool success = true;
			 
			if (success)
				success = this.RetrieveDbInfo();
				
			if (success)
				success = this.RetrieveFunctions();

			if (success)
				success = this.RetrieveDataSpaces();

			if (success)
				success = this.RetrieveTables();

			if (success)
				success = this.RetrieveColumns();

			if (success)
				success = this.RetrieveIndexes();

			if (success)
				success = this.RetrieveForeignKeys();
			
			return success;
		}
		/// <summary>
		/// Empties every collection that RetrieveInfo fills, so a refresh does not add a second
		/// copy of any object.
		/// </summary>
		void ClearDatabase()
		{
			this.Tables.Clear();
			this.Schemes.Clear();
			this.Functions.Clear();
			this.Filegroups.Clear();
			this.ForeignKeys.Clear();
		}

		public void RetrieveCollations()
		{
			// Collations are loaded only once per instance. If the query fails, the empty
			// collection stays for this call and the next call loads them again.
			if(Collations != null && Collations.Count > 0) return;
			// A new collection replaces any empty one before the query runs.
			Collations = new StringCollection();
				
			if(!this.ExecuteQuery(DbScripts.Collations))
				return;

			string collname;
			// The using block disposes the shared reader once all rows have been read.
			using (this.DbReader)
			while (this.DbReader.Read())
			{
				// A NULL name reads as null and is not added.
				collname = this.getString(this.DbReader[ "name"]);
				if(collname !=null)
					Collations.Add(collname);
			}
		}

		bool RetrieveDbInfo()
		{
			// The script is built from the database Name given at construction.
			if (!this.ExecuteQuery(DbScripts.DbInfo(this.Name)))
				return false;
			
			using (this.DbReader)
			if (this.DbReader.Read())
			{
				// getShort yields 0 unless the column value is exactly a short.
				this.SPID = this.getShort(this.DbReader[ "SPID"]);
				this.SystemUser = this.getString(this.DbReader[ "sysUser"]);
				this.DefaultSchema = this.getString(this.DbReader[ "defaultSchema"]);
				this.DefaultCollation = this.getString(this.DbReader["defaultCollation"]);
			}
			return true;
		}
		/// <summary>
		/// Reloads functions/schemes
		/// </summary>
		/// <returns>true if success</returns>
		bool RetrieveFunctions()
		{
			if (!this.ExecuteQuery(DbScripts.PartitionFunctions))
				return false;
			
			PartitionFunction pf;
			using (this.DbReader)
			{
				while (this.DbReader.Read())
				{
					// Unlike the get helpers, these direct casts throw if a column is NULL or of
					// another type.
					pf = new PartitionFunction(
						(string)this.DbReader[ "name"],
						((bool)this.DbReader[ "boundary_value_on_right"]?
						BoundarySide.Right:
						BoundarySide.Left),
						(SqlDataType)(byte)this.DbReader[ "system_type_id"],
						(short)this.DbReader[ "max_length"]);
					pf.Parameter.Precision = this.getByte(this.DbReader["precision"]);
					pf.Parameter.Scale = this.getByte(this.DbReader["scale"]);
					pf.Parameter.Collation = this.getString(this.DbReader["collation_name"]);
					this.Functions.Add(pf);
				}

				// The second result set holds one row per boundary value, keyed by function name.
				// Values are appended in row order, and rows for functions that were not loaded
				// are skipped.
				this.DbReader.NextResult();
				while (this.DbReader.Read())
				{
					pf = this.Functions[(string)this.DbReader[ "name"]];
					if (pf == null)
						continue;
					pf.Bounds.AddBound(this.DbReader[ "value"]);
				}
			}

			return true;
		}
		/// <summary>
		/// executes sql query
		/// </summary>
		/// <param name="script"></param>
		/// <returns></returns>
		private bool ExecuteQuery(string script)
		{
			// The adapter returns either a SqlErrorInfo or a reader. ExecuteQuery routes the first
			// into SqlError and the second into DbReader, clearing whichever does not apply.
			object r = this.adapter.ExecuteScriptReader(script);
			if (r is SqlErrorInfo)
			{
				this.SqlError = (SqlErrorInfo)r;
				this.DbReader = null;
				return false;
			}
			this.SqlError = null;
			this.DbReader = (IDataReader)r;
			return true;
		}
		bool RetrieveDataSpaces()
		{
			if (!this.ExecuteQuery(DbScripts.DataSpaces))
				return false;

			string spaceName;
			PartitionScheme ps;
			PartitionFunction pf;
			string schemeName;
			using (this.DbReader)
			{
				while (this.DbReader.Read())
				{
					spaceName = this.getString(this.DbReader[ "name"]);
					if (spaceName == null)
						continue;

					// Every named row of the first result set becomes a filegroup, and rows with a
					// NULL name are skipped.
					this.Filegroups.Add(new FileGroup(spaceName));
				}

				// The first result set lists filegroups and the second lists scheme-to-filegroup
				// rows. A scheme is created on its first row, and each later row appends one
				// filegroup, so row order gives filegroup order. A row past the function's
				// partitions is the NEXT USED filegroup, not a partition, and is skipped.
				this.DbReader.NextResult();

				while (this.DbReader.Read())
				{
					schemeName = (string)this.DbReader[ "scheme"];

					ps = this.Schemes[schemeName];
					if (ps == null)
					{
						// A scheme whose function was not loaded is skipped on this row, and the
						// same lookup is tried again on its following rows.
						pf = this.Functions[this.getString(this.DbReader["function"])];
						if (pf == null)
							continue;
						ps = new PartitionScheme(schemeName, pf);
						this.Schemes.Add(ps);
					}
					// With 3 bounds the function has 4 partitions: a filegroup is added while the
					// count is 0, 1, 2 or 3, so a fifth row is ignored.
					if (ps.Filegroups.Count <= ps.Function.Bounds.Count)
						ps.Filegroups.Add((string)this.DbReader[ "filegroup"]);
				}
			}
			return true;
		}
		bool RetrieveTables()
		{
			if (!this.ExecuteQuery(DbScripts.Tables))
				return false;

			string tableName, schemaName, spaceName, typeName;
			DataSpace space;
			DbTable table;
			using (this.DbReader)
			while (this.DbReader.Read())
			{
				tableName = this.getString(this.DbReader[ "name"]);
				schemaName = this.getString(this.DbReader[ "schema"]);
				spaceName = this.getString(this.DbReader[ "space"]);
				typeName = this.getString(this.DbReader[ "type"]);

				if (tableName == null ||
					schemaName == null ||
					spaceName == null ||
					typeName == null) continue;

				// The type code is compared in upper case. PS resolves the space among schemes and
				// FG among filegroups, and any other code drops the table.
				typeName = typeName.ToUpper();
				if (typeName == "PS")
					space = this.Schemes[spaceName];
				else if (typeName == "FG")
					space = this.Filegroups[spaceName];
				else continue;
				
				if (space == null)
					continue;
				
				// A table is added only when its data space was already loaded by
				// RetrieveDataSpaces.
				table = new DbTable(schemaName, tableName, space);

				this.Tables.Add(table);
			}

			return true;
		}
		bool RetrieveColumns()
		{
			if (!this.ExecuteQuery(DbScripts.Columns))
				return false;

			string tableName, schemaName, columnName;
			DbTable table;
			DbColumn column;
			using (this.DbReader)
			{
				while (this.DbReader.Read())
				{
					tableName = this.getString(this.DbReader[ "table"]);
					schemaName = this.getString(this.DbReader[ "schema"]);
					columnName = this.getString(this.DbReader[ "column"]);

					if (tableName == null ||
						schemaName == null ||
						columnName == null) continue;

					// Tables are keyed as schema.table, the same key FindTable builds.
					table = this.Tables[schemaName + "." + tableName];
					if(table == null) continue;

					column = new DbColumn(columnName,
						this.getString(this.DbReader["type"]),
						this.getString(this.DbReader["systype"]),
						this.getShort(this.DbReader[ "length"]));
					column.Precision = this.getByte(this.DbReader["precision"]);
					column.Scale = this.getByte(this.DbReader["scale"]);
					column.Nullable = this.getBool(this.DbReader["nullable"]);

					// NULL computed or default text reads as null, so null means the column has no
					// such expression.
					column.ComputedText = this.getString(this.DbReader[ "computedText"]);
					column.DefaultText = this.getString(this.DbReader[ "defaultText"]);
					// Identity and seed read as 0 when they are NULL or not of type decimal.
					column.Identity = this.getDecimal(this.DbReader["identity"]);
					column.Seed = this.getDecimal(this.DbReader["seed"]);
					column.Collation = this.getString(this.DbReader["collation"]);

					column.RowGuidCol = this.getBool(this.DbReader["is_rowguidcol"]);

					column.SetXmlSchema(this.getBool(this.DbReader["is_xml_document"]),this.getString(this.DbReader["xscollection"]));
					table.Columns.Add(column);
					
				}

				// Retrieving persisted sign
				if (this.DbReader.NextResult())
				{
					while (this.DbReader.Read())
					{
						tableName = this.getString(this.DbReader[ "table"]);
						schemaName = this.getString(this.DbReader[ "schema"]);
						columnName = this.getString(this.DbReader[ "column"]);

						if (tableName == null ||
							schemaName == null ||
							columnName == null) 
							continue;
						
						table = this.Tables[schemaName + "." + tableName];
						if (table == null)
							continue;

						column = table.Columns[columnName];
						if (column == null)
							continue;

						column.Persisted = true;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Rows of one key must arrive together. For example, rows FK_A(c1), FK_A(c2), FK_B(c1)
		/// give FK_A two column pairs and FK_B one. When a key's table is not loaded, fk stays
		/// null, so each of that key's rows is tried again and dropped.
		/// </summary>
		bool RetrieveForeignKeys()
		{
			if(!ExecuteQuery(DbScripts.ForeignKeys))
				return false;

			string name;
			// last FKey (used)
			DbForeignKey fk=null;
			using (this.DbReader)
			while (this.DbReader.Read())
			{
				// new FKey
				if (fk == null)
				{
					fk = this.CreateForeignKey(this.DbReader);
					if(fk !=null)
						this.ForeignKeys.Add(fk);
				}
                else
				{
					name = this.getString(this.DbReader["name"]);
					// if this FKey is differ from previous
					if (fk.Name != name)
					{
						fk = this.CreateForeignKey(this.DbReader);
						if(fk !=null)
							this.ForeignKeys.Add(fk);
					}
					else
					{
						// if it is the same FKey - add one more column
						fk.AddColumn(
							this.getString(this.DbReader["column"]),
							this.getString(this.DbReader["refColumn"]));
					}
				}
			}
			return true;
		}
		DbForeignKey CreateForeignKey(IDataReader reader)
		{
			// Both the referencing table and the referenced table must already be loaded;
			// otherwise null is returned.
			DbTable refTable = this.FindTable(reader, "refschema", "reftable");
			DbTable table = this.FindTable(reader, "schema", "table");
			if (refTable == null || table == null)
				return null;

			DbForeignKey fk = new DbForeignKey(
				this.getString(reader[ "name"]), 
				table, 
				refTable);
			fk.AddColumn(
				this.getString(reader[ "column"]),
				this.getString(reader[ "refcolumn"]));
			
			fk.UpdateCascade = this.getBool(reader[ "updateCascade"]);
			fk.DeleteCascade = this.getBool(reader[ "deleteCascade"]);
			fk.IsNotTrusted = this.getBool(reader[ "isNotTrusted"]);
			fk.Disabled = this.getBool(reader[ "disabled"]);

			return fk;
		}
		/// <summary>
		/// Consecutive rows with the same index, table and schema form one index. The first row
		/// creates the index with its first column, and the following rows add columns. After a row
		/// whose table or index could not be resolved, both are reset, so the next row starts a new
		/// index.
		/// </summary>
		bool RetrieveIndexes()
		{
			if (!this.ExecuteQuery(DbScripts.Indexes))
				return false;

			string tableName, schemaName, indexName, columnName;
			byte partOrd;
			DbTable table = null;
			DbIndex index = null;
			using (this.DbReader)
			while (this.DbReader.Read())
			{
				if ((table == null) || (index == null))
				{
					index = this.CreateIndex(this.DbReader);
					table = this.FindTable(this.DbReader, "schema", "table");
					if (table == null || index == null)
					{
						table = null;
						index = null;
					}
					else
					{
						table.AddIndex(index);
					}
				}
				else
				{
					tableName = this.getString(this.DbReader[ "table"]);
					schemaName = this.getString(this.DbReader[ "schema"]);
					indexName = this.getString(this.DbReader[ "index"]);

					// A row with no table or schema is skipped without ending the current index.
					if (tableName == null ||
						schemaName == null) continue;

					if (index.Name == indexName &&
						table.Name == tableName &&
						table.Schema == schemaName)
					{
						partOrd = this.getByte(this.DbReader["partition_ordinal"]);
						columnName = this.getString(this.DbReader[ "column"]);
						index.AddColumn(columnName, 
							this.getBool(this.DbReader["IsDescending"]),
							this.getBool(this.DbReader[ "IsIncluded"]),
							partOrd > 0);
						// A column with a partition ordinal above 0 becomes the table's
						// partitioning column, which is why columns must already be loaded.
						if (partOrd > 0)
							table.PartitioningColumn = table.Columns[columnName];
						continue;
					}

					index = this.CreateIndex(this.DbReader);
					table = this.Tables[schemaName + "." + tableName];
					if(table == null || index == null)
					{
						table = null;
						index = null;
					}
					else
					{
						table.AddIndex(index);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Filegroups are searched before schemes here, the opposite order from GetDataSpace. The
		/// space is null when neither collection has the name.
		/// </summary>
		DbIndex CreateIndex(IDataReader reader)
		{
			string dsName = this.getString(reader[ "dataSpace"]);
			DataSpace space = this.Filegroups[dsName];
			if (space == null)
				space = this.Schemes[dsName];
			
			DbIndex index = new DbIndex(
				this.getString(reader[ "index"]),
				space);
			
			string columnName = this.getString(reader[ "column"]);
			bool isDescending = this.getBool(reader[ "isDescending"]);
			bool isIncluded = this.getBool(reader[ "isIncluded"]);
			bool isPartition = this.getByte(reader[ "partition_ordinal"]) > 0;
			
			index.AddColumn(columnName, isDescending, isIncluded, isPartition);
			
			// Primary key takes precedence over unique constraint, and anything else is a plain
			// index.
			if (this.getBool(reader[ "isPrimaryKey"]))
				index.Type = IndexType.PrimaryKey;
			else if (this.getBool(reader["isUniqueConstraint"]))
				index.Type = IndexType.UniqueConstraint;
			else
				index.Type = IndexType.Index;
			
			index.Clustered = this.getBool(reader[ "isClustered"]);
			index.Unique = this.getBool(reader[ "isUnique"]);
			index.IgnoreDuplicate = this.getBool(reader[ "ignoreDublicate"]);
			index.PadIndex = this.getBool(reader[ "PadIndex"]);
			index.FillFactor = this.getByte(reader[ "fillFactor"]);
			index.AllowPageLocks = this.getBool(reader[ "allowPageLocks"]);
			index.AllowRowLocks = this.getBool(reader[ "allowRowLocks"]);
			// Index type 3 marks an XML index. Its secondary type and primary index name are then
			// recorded, and a null primary name is what AddIndexes in the operators treats as a
			// primary XML index.
			if (this.getByte(reader[ "indexType"]) == 3)
			{
				index.IsXmlIndex = true;
				index.SetXmlPrimaryIndex(this.getString(reader["xmlSecondaryType"]),
					this.getString(reader["xmlPrimaryIndex"]));
			}

			return index;
		}

		/// <summary>
		/// loading the row count of each table
		/// </summary>
		/// <returns>SpmEngine.SqlError object if query has failed. Otherwise return null</returns>
		public SqlErrorInfo GetRowsCount()
		{
			// On failure the same SqlErrorInfo that ExecuteQuery stored is returned. Rows for
			// unknown tables are skipped, and a count that is not a long reads as 0.
			if(!this.ExecuteQuery(DbScripts.TableRowsCount))
				return this.SqlError;
			
			DbTable table;
			using (this.DbReader)
			while (this.DbReader.Read())
			{
				table = this.FindTable(this.DbReader, "schema", "name");
				if(table == null) continue;
				
				table.RowsCount = this.getLong(this.DbReader["rows"]);
			}
			return null;
		}
		
		/// <summary>
		/// Returns null when either name column is NULL or when no table with the key schema.table
		/// is loaded.
		/// </summary>
		DbTable FindTable(IDataReader reader, string schemaKeyString, string tableKeyString)
		{
			string tableName = this.getString(reader[tableKeyString]);
			string schemaName = this.getString(reader[schemaKeyString]);
			if (tableName == null || schemaName == null)
				return null;
			return this.Tables[schemaName + "." + tableName];
		}
			
		//************************************************************
		///<summary>Safetly converts object o to string</summary>
		///<param name="o">object to convert</param>
		///<returns>string version of o</returns>
		//************************************************************
		private string getString(object o)
		{
			// Each get helper accepts only the exact boxed type; DBNull or any other type, even a
			// numeric one such as an int passed to getShort, gives null, false or zero with no
			// conversion.
			if (o is string)
				return (string)o;
			else
				return null;
		}
		//************************************************************
		///<summary>Safetly converts object o to DateTime</summary>
		///<param name="o">object to convert</param>
		///<returns>System.DateTime version of o</returns>
		//************************************************************
		private DateTime getDate(object o)
		{
			if (o is DateTime)
				return (DateTime)o;
			else
				return DateTime.MinValue;
		}
		//************************************************************
		///<summary>Safetly converts object o to bool</summary>
		///<param name="o">object to convert</param>
		///<returns>bool version of o</returns>
		//************************************************************
		private bool getBool(object o)
		{
			return (o is bool)?(bool)o:false;
		}
		//************************************************************
		///<summary>Safetly converts object o to byte</summary>
		///<param name="o">object to convert</param>
		///<returns>byte version of o</returns>
		//************************************************************
		private byte getByte(object o)
		{
			if (o is byte)
				return (byte)o;
			else
				return 0;
		}
		//************************************************************
		///<summary>Safetly converts object o to short</summary>
		///<param name="o">object to convert</param>
		///<returns>short version of o</returns>
		//************************************************************
		private short getShort(object o)
		{
			if (o is short)
				return (short)o;
			else
				return 0;
		}
		//************************************************************
		///<summary>Safetly converts object o to int</summary>
		///<param name="o">object to convert</param>
		///<returns>int version of o</returns>
		//************************************************************
		private int getInt(object o)
		{
			if (o is int)
				return (int)o;
			else
				return 0;
		}
		//************************************************************
		///<summary>Safetly converts object o to long</summary>
		///<param name="o">object to convert</param>
		///<returns>long version of o</returns>
		//************************************************************
		private long getLong(object o)
		{
			if (o is long)
				return (long)o;
			else
				return 0;
		}
		//************************************************************
		///<summary>Safetly converts object o to decimal</summary>
		///<param name="o">object to convert</param>
		///<returns>decimal version of o</returns>
		//************************************************************
		private decimal getDecimal(object o)
		{
			if (o is decimal)
				return (decimal)o;
			else
				return new decimal(0);
		}



		/// <summary>
		/// when it is needed to be created a new object, returns name like as PartitionFunction1
		/// </summary>
		/// <param name="type">type of the object to be named</param>
		/// <returns>free name</returns>
		public string GetDefaultName(Type type)
		{
			// Types other than scheme, function and table get an empty name.
			if (type == typeof(PartitionScheme))
				return GetFreeName("PartitionScheme", type);
			else if (type == typeof(PartitionFunction))
				return GetFreeName("PartitionFunction", type);
			else if (type == typeof(DbTable))
				return GetFreeName("Table", type);
			
			return String.Empty;
		}
		public ObjKey GetFreeTableName(ObjKey key, string suffix)
		{
			// The suffix is appended to the key's full name, which is then parsed back so the
			// schema is kept and a free table name is picked.
			return new ObjKey(key.Schema, GetFreeName(key.FullName + suffix, typeof(DbTable)));
		}
		/// <summary>
		/// Schemes and functions always get a number, starting at 1, so an empty collection yields
		/// PartitionScheme1. A table keeps its bare name when it is free; otherwise the dictionary
		/// is probed with the parsed FullName plus a counter, and Name plus the first free counter
		/// is returned. The loops end because each collection is finite.
		/// </summary>
		public string GetFreeName(string key, Type type)
		{
			int i = 1;
			object o;
	            
			if (type == typeof(PartitionScheme))
			{
				for (; ;)
				{
					o = this.Schemes[key+i];
					if (o == null)
						return (key+i);
					++i;
				}
			}
			else if (type == typeof(PartitionFunction))
			{
				for (; ;)
				{
					o = Functions[key+i];
					if (o == null)
						return (key+i);
					++i;
				}
			}
			else if (type == typeof(DbTable))
			{
				ObjKey n = ParseName(key);
				if (Tables[n.FullName] == null)
					return n.Name;
				i = 1;
				while (Tables[n.FullName + i] != null)
				{
					++i;
				}
				return (n.Name + i); 
			}

			return String.Empty;
		}

		#region sql commands execution
		
		/// <summary>
		/// These passthroughs do not touch SqlError or DbReader, and the caller owns and must
		/// dispose any reader returned.
		/// </summary>
		public SqlErrorInfo ExecuteScriptNonQuery(string script)
		{
			return this.adapter.ExecuteScriptNonQuery (script);
		}
		
		/// <summary>
		/// Only one loader can read at a time because all of them share this reader, and each
		/// loader disposes it when done.
		/// </summary>
		IDataReader DbReader;
		public object ExecuteScriptReader(string script)
		{
			return this.adapter.ExecuteScriptReader(script);
		}

		public void CancelExecute()
		{
			adapter.CancelExecute();
		}
		#endregion

		public ObjKey ParseName(string fullname)
		{
			// An empty schema is replaced by DefaultSchema, which is only known after
			// RetrieveDbInfo has run.
			ObjKey key = GenOptions.Inst.ParseName(fullname);
			if (key.Schema.Length == 0)
				key.Schema = this.DefaultSchema;
			return key;
		}

		/// <summary>
		/// Returns this database's own instance with the same full name, chosen by the object's
		/// runtime type. Null input or any other type gives null.
		/// </summary>
		public TopDbObject FindObject(TopDbObject obj)
		{
			if (obj == null)
				return null;
			if (obj is PartitionFunction)
				return this.Functions[obj.FullName];
			if (obj is PartitionScheme)
				return this.Schemes[obj.FullName];
			if (obj is DbTable)
				return this.Tables[obj.FullName];
			return null;
		}
		#endregion
	}
	#endregion
}
