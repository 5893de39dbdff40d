namespace SpmEngine {
    using System;
    using System.Collections;
    using System.Data;

    /// <summary>
    /// Information about a partitioned table.
    /// </summary>
    public class DbTable : TopDbObject {
        /// <summary>
        /// Identifies the table by schema and name; Schema, FullName and FullNameQuoted all read
        /// through it.
        /// </summary>
        public readonly ObjKey ObjKey;

        #region Fields

        /// <summary>
        /// Approximate count of records in the table.
        /// </summary>
        public long RowsCount;

        /// <summary>
        /// The space (partition scheme or filegroup) in which the table is placed.
        /// </summary>
        public readonly DataSpace Space;

        /// <summary>
        /// Collection with the information about the columns in the table.
        /// </summary>
        public readonly DbColumnDictionary Columns;

        /// <summary>
        /// The information about the indexes defined on the table.
        /// </summary>
        public readonly DbIndexCollection Indexes;

        /// <summary>
        /// The information about the partitions of the table.
        /// </summary>
        /// <remarks>
        /// Is filled after executing the GetPartitionsInfo() method.
        /// </remarks>
        public PartitionInfoCollection Partitions;

        /// <summary>
        /// Set from the clustered index or the unnamed heap entry in AddIndex, or from the pattern
        /// constructor; stays null when neither names a partitioning column.
        /// </summary>
        public DbColumn PartitioningColumn;

        #endregion

        public string Schema {
            get { return this.ObjKey.Schema; }
        }

        public string FullNameQuoted {
            get { return this.ObjKey.FullNameQuoted; }
        }

        public override string FullName {
            get { return this.ObjKey.FullName; }
        }

        internal DbTable(string schema, string name, DataSpace space)
            : base(name) {
            this.Space = space;
            this.ObjKey = new ObjKey(schema, name);
            this.Columns = new DbColumnDictionary();
            this.Indexes = new DbIndexCollection();
        }

        /// <summary>
        /// Builds a table with the pattern's columns in the same order, placed on the given scheme.
        /// The column instances are shared with the pattern, not recreated, and the index
        /// collection passed in replaces the empty one.
        /// </summary>
        internal DbTable(DbTable pattern, string newName, PartitionScheme scheme, string parameter, DbIndexCollection indexes)
            : this(pattern.Schema, newName, scheme) {
            for (int i = 0; i < pattern.Columns.Count; i++) {
                this.Columns.Add(pattern.Columns[i]);
            }
            // The parameter is looked up by name in the copied columns, so it must name a column
            // of the pattern.
            this.PartitioningColumn = this.Columns[parameter];
            this.Indexes = indexes;
        }

        public override string DbType {
            get { return "table"; }
        }

        #region INFO ABOUT TABLE PARTITIONS

        public bool Partitioned {
            get { return this.Space is PartitionScheme; }
        }

        /// <summary>
        /// The cast throws when the table sits on a filegroup; check Partitioned first.
        /// </summary>
        public PartitionScheme PartitionScheme {
            get {
                return (PartitionScheme)this.Space;
            }
        }

        /// <summary>
        /// Throws instead of returning null, so callers such as AddPartition and
        /// GetCoveredPartitionID require a partitioned table.
        /// </summary>
        public PartitionFunction Function {
            get {
                if (!this.Partitioned)
                    throw new NullReferenceException("partition function");
                else
                    return this.PartitionScheme.Function;
            }
        }

        public override string ToString() {
            return this.FullName;
        }


        /// <summary>
        /// The PRIMARY KEY index.
        /// </summary>
        public DbIndex PrimaryKeyConstraint {
            get {
                foreach (DbIndex ind in this.Indexes)
                    if (ind.Type == IndexType.PrimaryKey)
                        return ind;
                return null;
            }
        }

        /// <summary>
        /// The clustered index of the table.
        /// </summary>
        public DbIndex ClusteredIndex {
            get {
                foreach (DbIndex ind in this.Indexes)
                    if (ind.Clustered)
                        return ind;
                return null;
            }
        }

        /// <summary>
        /// Gets additional information about the table partitions.
        /// </summary>
        /// <param name="db">
        /// The database in which the table exists.
        /// </param>
        /// <returns>
        /// 'null' if the information is received successfully; an instance of the SqlErrorInfo class if error occurred.
        /// </returns>
        /// <remarks>
        /// Put additional information in the 'Partitions' property of the table.
        /// </remarks> 
        public SqlErrorInfo GetPartitionsInfo(Database db) {
            // The collection is cleared even when the method returns early, so a non-partitioned
            // table or a null database leaves Partitions empty rather than stale.
            if (this.Partitions == null)
                this.Partitions = new PartitionInfoCollection();
            else
                this.Partitions.Clear();
            if (!(this.Space is PartitionScheme)) return null; //если не секционированная
            if (db == null) return null;
            // Index ids 0 and 1 are the heap and the clustered index, so each partition
            // contributes exactly one row of data-level counts. ORDER BY gives the rows in
            // partition number order, which the server does not otherwise guarantee. Quotes are
            // doubled because the name is embedded in a string literal.
            string script = string.Format("SELECT ps.used_page_count, " +
                                                   "ps.partition_number, " +
                                                   "ps.row_count " +
                                            "FROM sys.dm_db_partition_stats ps " +
                                            "WHERE ps.object_id = OBJECT_ID('{0}') " +
                                            "AND ps.index_id IN (0, 1) " +
                                            "ORDER BY ps.partition_number",
                                         this.FullNameQuoted.Replace("'", "''"));
            // The call returns either a reader or an error object; the type test below tells them
            // apart.
            object readerObject = db.ExecuteScriptReader(script);
            if (readerObject is SqlErrorInfo)
                return (SqlErrorInfo)readerObject;
            using (IDataReader reader = (IDataReader)readerObject) {
                while (reader.Read()) {
                    // The casts assume the DMV column types: partition_number as int, row_count
                    // and used_page_count as bigint.
                    this.AddPartition((int)reader["partition_number"],
                                    (long)reader["row_count"],
                                    (long)reader["used_page_count"]);
                }
            }
            return null;
        }

        /// <summary>
        /// Partition numbers run from 1 to bound count + 1; with 3 bounds, 1 to 4 are kept and
        /// others are ignored. Partitions are appended in reader order, which GetPartitionsInfo
        /// sorts by PN, so the list index is PN - 1.
        /// </summary>
        internal void AddPartition(int PN, long rows, long pages) {
            if (PN < 1 || PN > this.Function.Bounds.Count + 1) return;
            this.Partitions.Add(new PartitionInfo(rows, pages));
        }

        /// <summary>
        /// Checks the possibility of transferring the partition from the current table (source) 
        /// to the specified table (target).
        /// </summary>
        /// <param name="targetTable">
        /// The target table.
        /// </param>
        /// <returns>
        /// Reason of impossibility of transfer if it is impossible;
        /// An empty string if transfer is possible.
        /// </returns>
        public string CanSwitchPartitionTo(DbTable targetTable) {
            // The comparison is ordinal: column count, then name and per-column compatibility at
            // each position, stopping at the first mismatch.
            if (targetTable == null) throw new NullReferenceException("targetTable");
            if (this.Columns.Count != targetTable.Columns.Count)
                return string.Format("table {0} has {1} columns and table {2} has {3} columns.",
                                     this.FullNameQuoted, this.Columns.Count,
                                     targetTable.FullNameQuoted, targetTable.Columns.Count);
            IEnumerator enSourceColumns = this.Columns.GetEnumerator();
            IEnumerator enTargetColumns = targetTable.Columns.GetEnumerator();
            enSourceColumns.Reset();
            enTargetColumns.Reset();
            // One-based, to match the column ordinal in the message.
            int colNum = 1;
            while (enSourceColumns.MoveNext() && enTargetColumns.MoveNext()) {
                DictionaryEntry entr = (DictionaryEntry)enSourceColumns.Current;
                DbColumn sourceColumn = ((DbColumn)entr.Value);
                DbColumn targetColumn = ((DbColumn)((DictionaryEntry)enTargetColumns.Current).Value);
                if (sourceColumn.Name != targetColumn.Name)
                    return string.Format("column {0} at ordinal {1} in table {2} has a different name than the column {3} at the same ordinal in table {4}.",
                                         sourceColumn.Name, colNum, this.FullNameQuoted, targetColumn.Name, targetTable.FullNameQuoted);
                string reason = sourceColumn.CanSwitchPartitionTo(targetColumn,
                                                              this.FullNameQuoted,
                                                              targetTable.FullNameQuoted);
                if (reason.Length > 0)
                    return reason;
                colNum++;
            }
            return string.Empty;
        }

        /// <summary>
        /// Every index in the collection must contain the column, not only unique ones.
        /// </summary>
        public bool IsIndexesValidForPartCol(DbColumn column) {
            /*
             According to the MSDN specification, the partitioning column must be present in 
             any unique index (or constraint) of a table.
             */
            foreach (DbIndex index in this.Indexes) {
                if (!index.ContainsColumn(column.Name, true))
                    return false;
            }
            return true;
        }


        /// <summary>
        /// A clustered primary key goes inline as a table constraint; any other clustered index is
        /// emitted as a separate statement after the table.
        /// </summary>
        internal string TableCreationScript(ObjKey table, DataSpace space, string partitioningColumn, DbIndex clusteredIndex) {
            string script = string.Format("CREATE TABLE {0}(", table.FullNameQuoted) + Environment.NewLine;
            for (int i = 0; i < this.Columns.Count; i++) {
                script += "\t" + this.Columns[i].Definition + "," + Environment.NewLine;
            }
            if (clusteredIndex != null && clusteredIndex.Type == IndexType.PrimaryKey) {
                script += "\t" + clusteredIndex.InTableScript(false) + "," + Environment.NewLine;
            }
            script += ") ON " + space.GetDefinition(true, partitioningColumn) + Environment.NewLine;
            if (clusteredIndex != null && clusteredIndex.Type != IndexType.PrimaryKey) {
                script += clusteredIndex.SeparateScript(table, space, partitioningColumn, false) + Environment.NewLine;
            }
            return script;
        }

        public override string CreationScript {
            get {
                string partColumnName = this.PartitioningColumn == null ? string.Empty : this.PartitioningColumn.Name;
                // Passes no clustered index, so all indexes come from the loop below as separate
                // statements.
                string script = TableCreationScript(this.ObjKey, this.Space, partColumnName, null);
                foreach (DbIndex index in this.Indexes) {
                    script += index.SeparateScript(this.ObjKey, this.Space, partColumnName, false) +
                               Environment.NewLine;
                }
                return script;
            }
        }

        #endregion

        internal DbColumn AddColumn(string name, SqlDataType type, short length, bool nullable) {
            DbColumn col = new DbColumn(name, type, length);
            col.Nullable = nullable;
            this.Columns.Add(col);
            return col;
        }

        internal DbColumn AddColumn(string name, string typename, short length, bool nullable) {
            DbColumn col = new DbColumn(name, typename, length);
            col.Nullable = nullable;
            this.Columns.Add(col);
            return col;

        }

        internal DbColumn AddColumn(string name, string type, string basetype, short length, bool nullable) {
            DbColumn col = new DbColumn(name, type, basetype, length);
            col.Nullable = nullable;
            this.Columns.Add(col);
            return col;
        }

        /// <summary>
        /// An entry with a null name stands for the heap: it can supply the partitioning column but
        /// is never stored as an index.
        /// </summary>
        internal void AddIndex(DbIndex index) {
            if (index.Clustered || index.Name == null) {
                if (index.PartitioningColumn != null) {
                    this.PartitioningColumn = this.Columns[index.PartitioningColumn];
                }
            }
            if (index.Name != null) {
                this.Indexes.Add(index);
            }
        }

        public override string DropScript {
            get { return string.Format("DROP TABLE {0}", FullNameQuoted); }
        }

        /// <summary>
        /// Returns the number of this table's first partition whose upper bound reaches the
        /// injected partition's upper bound, if its lower bound is also at or below the injected
        /// lower bound; otherwise -1. A null bound is treated as infinity.
        /// </summary>
        public int GetCoveredPartitionID(PartitionFunction function, int injectedPartitionID) {
            object leftBound = function.GetBoundForPartition(injectedPartitionID, true/*lower*/);
            object rightBound = function.GetBoundForPartition(injectedPartitionID, false/*higher*/);
            object lowerBound, higherBound;
            PartitionFunction tableFunction = this.Function;
            for (int pn = 0; pn <= tableFunction.Bounds.Count; pn++) {
                lowerBound = tableFunction.GetBoundForPartition(pn, true/*lower*/);
                higherBound = tableFunction.GetBoundForPartition(pn, false/*higher*/);
                //поскольку при равенстве больших границ диапазонов у нас получатся разные 
                //количества пересылок (определяется левой границей), то ставим знак равенства:
                if (compare_bound(higherBound, tableFunction.BoundarySide,
                                                rightBound, function.BoundarySide, false) >= 0) {
                    //поскольку при равенстве границ диапазонов у нас получатся разные 
                    //количества пересылок (определяется правой границей), то ставим знак неравенства:
                    if (compare_bound(lowerBound, tableFunction.BoundarySide,
                                                    leftBound, function.BoundarySide, true) <= 0)
                        return pn;
                    else
                        return -1;
                }
            }
            return -1;
        }
        /// <summary>
        /// Null is an open end: minus infinity when negoInfinity is true, plus infinity otherwise.
        /// On equal values with different sides, the Left bound sorts higher.
        /// </summary>
        private int compare_bound(object o1, BoundarySide side1, object o2, BoundarySide side2, bool negoInfinity) {
            if (o1 == null) {
                if (o2 == null)
                    return 0;
                if (negoInfinity)
                    return -1;
                else
                    return 1;
            }
            if (o2 == null) {
                if (negoInfinity)
                    return 1;
                else
                    return -1;
            }

            // Both values must be IComparable of the same type, or CompareTo throws.
            int comparison = ((IComparable)o1).CompareTo((IComparable)o2);
            if (comparison != 0)
                return comparison;
            if (side1 == side2)
                return comparison;
            if (side1 == BoundarySide.Left)
                return 1;
            else
                return -1;

        }

    }

    public class DbTableDictionary : System.Collections.DictionaryBase {
        public DbTable this[string key] {
            get {
                return (DbTable)Dictionary[key];
            }
            set {
                Dictionary[key] = value;
            }
        }


        public ICollection Keys {
            get {
                return Dictionary.Keys;
            }
        }


        public ICollection Values {
            get {
                return Dictionary.Values;
            }
        }


        public void Add(DbTable value) {
            // The key is schema.name unquoted; the indexer and Contains expect the same form, and
            // a duplicate key throws.
            Dictionary.Add(value.Schema + "." + value.Name, value);
        }

        public bool Contains(string key) {
            return Dictionary.Contains(key);
        }

        public void Remove(string key) {
            Dictionary.Remove(key);
        }
    }
}
