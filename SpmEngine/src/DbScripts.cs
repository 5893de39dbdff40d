/*
 * Static T-SQL batches that read metadata from SQL Server catalog views, plus one small query
 * built from a database name. Several batches hold two SELECT statements, so the code reading them
 * must move to the second result set to get all the data. Every string is fixed text except
 * DbInfo, which doubles single quotes in its argument before placing it inside a string literal.
 */
namespace SpmEngine
{
    static class DbScripts
    {
        /// <summary>
        /// Two result sets: each partition function joined with its parameter rows, then each
        /// function name with its boundary values. The ORDER BY boundary_id belongs only to the
        /// second SELECT, so boundaries come back in boundary order.
        /// </summary>
        public static string PartitionFunctions
        {
            get
            {
                return "SELECT * FROM sys.partition_functions f INNER JOIN sys.partition_parameters p ON f.function_id = p.function_id " +
                    "SELECT f.name, v.value FROM sys.partition_functions f INNER JOIN sys.partition_range_values v ON f.function_id = v.function_id " +
                    "ORDER BY boundary_id ";
            }
        }

        /// <summary>
        /// First result set lists filegroup names (data space type 'FG'). The second gives one row
        /// per scheme and destination, naming the scheme, its filegroup and its function, ordered
        /// by scheme id and destination_id so each scheme's filegroups arrive in partition order.
        /// </summary>
        public static string DataSpaces
        {
            get
            {
                return "SELECT name FROM sys.data_spaces WHERE type = 'FG'" +
                    "SELECT s.Name AS [scheme], sp.Name AS [filegroup], f.Name AS [function] " +
                    "FROM sys.partition_schemes s " +
                    "INNER JOIN sys.destination_data_spaces d ON d.partition_scheme_id = s.data_space_id " +
                    "INNER JOIN sys.data_spaces sp ON sp.data_space_id = d.data_space_id " +
                    "INNER JOIN sys.partition_functions f ON f.function_id = s.function_id " +
                    "ORDER BY d.partition_scheme_id, d.destination_id ";
            }
        }

        /// <summary>
        /// The join on index_id &lt; 2 keeps only the heap (0) or clustered (1) row, which gives
        /// one row per table and the data space that holds its data; ds.type shows whether that
        /// space is a filegroup or a partition scheme. Tables flagged is_ms_shipped and sysdiagrams
        /// are left out.
        /// </summary>
        public static string Tables
        {
            get
            {
                return "SELECT create_date, modify_date, t.name AS [name], s.name AS [schema], ds.type, ds.name AS space" +
                    " FROM sys.tables t" +
                    " INNER JOIN sys.schemas s ON s.schema_id = t.schema_id" +
                    " INNER JOIN sys.indexes i ON t.object_id = i.object_id AND i.index_id < 2" +
                    " INNER JOIN sys.data_spaces ds ON ds.data_space_id = i.data_space_id" +
                    " WHERE is_ms_shipped = 0 AND t.name<>'sysdiagrams'";
            }
        }

        /// <summary>
        /// Row counts come from sys.partitions for the heap or clustered index. The inner join to
        /// sys.filegroups keeps only tables whose data sits directly on a filegroup, because a
        /// partition scheme's data_space_id has no row there.
        /// </summary>
        public static string TableRowsCount
        {
            get
            {
                return "SELECT t.name AS [name], schema_name(t.schema_id) AS [schema], p.rows" +
                    " FROM sys.tables t" +
                    " INNER JOIN sys.indexes i ON t.object_id = i.object_id AND i.index_id < 2" +
                    " INNER JOIN sys.partitions p ON p.object_id = i.object_id AND p.index_id = i.index_id" +
                    " INNER JOIN sys.filegroups ds ON ds.data_space_id = i.data_space_id" +
                    " WHERE is_ms_shipped = 0 AND t.name<>'sysdiagrams'";
            }
        }

        /// <summary>
        /// First result set has one row per column, ordered by table and column_id. Seed and
        /// increment are 0 for non-identity columns, computed and default text come from
        /// syscomments, and xscollection is a bracketed schema.name or NULL. The second result set
        /// lists only persisted computed columns.
        /// </summary>
        public static string Columns
        {
            get
            {
                return "SELECT sch.name AS [schema] , o.name AS [table] , c.name AS [column] , type_name(c.user_type_id) AS [type] , type_name(c.system_type_id) AS systype , c.max_length AS length , c.precision , c.scale , convert(bit, columnproperty(c.object_id, c.name, N'AllowsNull')) AS nullable , c.is_rowguidcol , cb.text AS computedText , CASE WHEN (columnproperty(c.object_id, c.name, 'IsIdentity') <> 0) THEN ident_seed('[' + sch.name + '].[' + o.name + ']') ELSE 0 end AS seed , CASE WHEN (columnproperty(c.object_id, c.name, 'IsIdentity') <> 0) THEN ident_incr('[' + sch.name + '].[' + o.name + ']') ELSE 0 end AS [identity] , db.text AS defaultText , c.collation_name AS collation ,CASE c.xml_collection_id WHEN 0 THEN NULL ELSE '['+schema_name(xs.schema_id)+'].['+xs.name+']' end AS xscollection , c.is_xml_document" +
                    " FROM sys.columns c WITH (nolock)" +
                    " INNER JOIN sys.tables o WITH (nolock) ON o.object_id = c.object_id" +
                    " INNER JOIN sys.schemas sch WITH (nolock) ON sch.schema_id = o.schema_id" +
                    " LEFT JOIN syscomments cb WITH (nolock) ON cb.id = o.object_id AND cb.number = c.column_id" +
                    " LEFT JOIN syscomments db WITH (nolock) ON db.id = c.default_object_id" +
                    " LEFT JOIN sys.xml_schema_collections xs WITH (nolock) ON xs.xml_collection_id = c.xml_collection_id" +
                    " WHERE o.is_ms_shipped = 0 ORDER BY c.object_id, c.column_id" +
                    /*Computed columns*/
                    " SELECT schema_name(o.schema_id) AS [schema], o.name AS [table], c.name AS [column]" +
                    " FROM sys.computed_columns c INNER JOIN sys.objects o ON o.object_id = c.object_id" +
                    " WHERE is_persisted = 1";
            }
        }

        /// <summary>
        /// One row per index column, ordered by table, index and keyOrdinal. Included columns have
        /// key_ordinal 0, which is turned into 255 so they sort after the key columns; for example,
        /// two key columns and one included column sort as 1, 2, 255.
        /// </summary>
        public static string Indexes
        {
            get
            {
                return "SELECT schema_name(o.schema_id) AS [schema], o.name AS [table], i.name AS [index], c.name AS [column], cast(case i.type WHEN 1 THEN 1 ELSE 0 end AS bit) AS isClustered, i.is_unique AS isUnique, i.is_unique_constraint AS isUniqueConstraint, i.is_primary_key AS isPrimaryKey, i.ignore_dup_key AS ignoreDublicate, i.is_padded AS PadIndex, fg.name AS [dataSpace], i.fill_factor AS [fillFactor], ic.is_descending_key AS isDescending, ic.is_included_column AS isIncluded, i.allow_page_locks AS allowPageLocks, i.allow_row_locks AS allowRowLocks, xs.name AS xmlPrimaryIndex, xf.secondary_type AS xmlSecondaryType, i.type AS indexType, ic.partition_ordinal, case ic.key_ordinal WHEN 0 THEN 255 ELSE ic.key_ordinal end AS keyOrdinal " +
                    "FROM sys.indexes i " +
                    "INNER JOIN sys.data_spaces fg ON fg.data_space_id = i.data_space_id " +
                    "INNER JOIN sys.tables o ON i.object_id = o.object_id AND o.is_ms_shipped = 0 " +
                    "INNER JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id " +
                    "INNER JOIN sys.columns c ON ic.object_id = c.object_id AND ic.column_id = c.column_id " +
                    "LEFT JOIN sys.xml_indexes xf ON xf.index_id = i.index_id AND xf.object_id = i.object_id " +
                    "LEFT JOIN sys.xml_indexes xs ON xf.using_xml_index_id = xs.index_id AND xf.object_id = xs.object_id " +
                    "ORDER BY ic.object_id, ic.index_id, keyOrdinal";
            }
        }

        /// <summary>
        /// One row per column pair of each foreign key, ordered by key name and then keyno, so the
        /// columns of a multi-column key stay in declared order. Cascade, trusted and disabled
        /// flags come from OBJECTPROPERTY and are converted to bit.
        /// </summary>
        public static string ForeignKeys
        {
            get
            {
                return "SELECT ftbl.name AS [table], schema_name(ftbl.schema_id) AS [schema], rtbl.name AS reftable, schema_name(rtbl.schema_id) AS refschema, fk.name AS [name], fCol.name AS [column], rCol.name AS refColumn, convert(bit, OBJECTPROPERTY(sysforeignkeys.constid, 'CnstIsUpdateCascade')) AS updateCascade, convert(bit, OBJECTPROPERTY(sysforeignkeys.constid, 'CnstIsDeleteCascade')) AS deleteCascade, convert(bit, OBJECTPROPERTY(sysforeignkeys.constid, 'CnstIsNotTrusted')) AS isNotTrusted, convert(bit, OBJECTPROPERTY(sysforeignkeys.constid, 'CnstIsDisabled')) AS disabled" +
                    " FROM sysforeignkeys  WITH (nolock)" +
                    " INNER JOIN sys.objects ftbl WITH (nolock) ON sysforeignkeys.fkeyid = ftbl.object_id AND objectproperty(ftbl.object_id, N'IsTable') = 1 AND objectproperty(ftbl.object_id, N'IsMSShipped') = 0 AND objectproperty(ftbl.object_id, N'TableIsFake') = 0" +
                    " INNER JOIN sys.objects rtbl WITH (nolock) ON sysforeignkeys.rkeyid = rtbl.object_id" +
                    " INNER JOIN sys.objects fk WITH (nolock) ON sysforeignkeys.constid = fk.object_id" +
                    " INNER JOIN syscolumns fCol WITH (nolock) ON sysforeignkeys.fkey = fCol.colid AND sysforeignkeys.fkeyid = fCol.id" +
                    " INNER JOIN syscolumns rCol WITH (nolock) ON sysforeignkeys.rkey = rCol.colid AND sysforeignkeys.rkeyid = rCol.id" +
                    " ORDER BY fk.name, sysforeignkeys.keyno";
            }
        }

        public static string Collations
        {
            get { return "SELECT name FROM ::fn_helpcollations()"; }
        }

        /// <summary>
        /// The name is placed inside a string literal, so its single quotes are doubled; for
        /// example, a'b becomes a''b. The query returns the login, session id, default schema and
        /// the database collation.
        /// </summary>
        public static string DbInfo(string name)
        {
            return string.Format("SELECT isnull(suser_sname(), suser_name()) AS sysUser, @@spid AS spid, schema_name() AS defaultSchema, databasepropertyex('{0}','Collation') AS defaultCollation", name == null ? null : name.Replace("'", "''"));
        }
    }
}
