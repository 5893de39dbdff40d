/*
 * Describes a foreign key from Table to RefTable as ordered column pairs and builds the ALTER
 * TABLE statements that add or drop it. AddColumn fills Columns and RefColumns together, so
 * position i in one matches position i in the other. ColumnsToString renders either side for
 * CreationScript.
 */
using System.Collections.Specialized;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Collections;

namespace SpmEngine
{
	public class DbForeignKey : DbObject
	{
        public readonly DbTable RefTable;
        public readonly DbTable Table;
        public bool UpdateCascade;
        public bool DeleteCascade;
        public bool Disabled;
        public bool IsNotTrusted;
        private readonly StringCollection Columns;
        private readonly StringCollection RefColumns;
    
        public DbForeignKey(string name, DbTable table, DbTable refTable) :base(name)
		{
            Table = table;
            RefTable = refTable;
            Columns = new StringCollection();
            RefColumns = new StringCollection();
        }

        public void AddColumn(string column, string refColumn)
        {
            Columns.Add(column);
            RefColumns.Add(refColumn);
        }

        /// <summary>
        /// Joins the chosen side with ", " and then cuts the last separator, so columns A and B
        /// give "A, B". With format set, each name first goes through FormatID. No columns give an
        /// empty string.
        /// </summary>
        public string ColumnsToString(bool refCols, bool format)
        {
            string res = string.Empty;
            IList collection = refCols ? RefColumns : Columns;
            if (collection.Count > 0)
            {
                foreach (string name in collection)
                {
                    if (format)
                    {
                        res += GenOptions.Inst.FormatID(name) + ", ";
                    }
                    else
                    {
                        res += name + ", ";
                    }
                }
                res = res.Remove(res.Length - 2, 2);
            }
            return res;
        }

        #region Scripts

        internal string CreationScript
        {
            get
            {
                string fmt = "ALTER TABLE {0} ADD CONSTRAINT {1} " +
                    "FOREIGN KEY ({2}) REFERENCES {3}({4})";
                string script;
                script = string.Format(fmt, Table.FullNameQuoted, NameQuoted,
                    ColumnsToString(false, true), RefTable.FullNameQuoted, 
                    ColumnsToString(true, true));
                // The cascade clauses follow the REFERENCES list, delete before update, each added
                // only when its flag is set. Without them the server's default of no action
                // applies.
                if (DeleteCascade)
                {
                    script += " ON DELETE CASCADE";
                }
                if (UpdateCascade)
                {
                    script += " ON UPDATE CASCADE";
                }
                return script;
            }
        }


        internal string DropScript
        {
            get
            {
                string fmt = "ALTER TABLE {0} DROP CONSTRAINT {1}";
                string script;
                script = string.Format(fmt, Table.FullNameQuoted, NameQuoted);
                return script;
            }
        }
        #endregion
    }
}
