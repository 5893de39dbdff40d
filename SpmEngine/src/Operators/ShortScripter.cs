/*
 * Builds T-SQL statement text for the partition operators without running it. The statements drop
 * tables, add and toggle check constraints, copy rows between tables, read a column's minimum and
 * maximum, and alter indexes. Names come from the FullNameQuoted and NameQuoted members of the
 * passed objects or from FormatID. Conditions and definitions are inserted as given.
 */
using System;

namespace SpmEngine.Operators
{
    public class ShortScripter
    {
        public string DropTable(ObjKey table)
        {
            string script = string.Format("DROP TABLE {0}", table.FullNameQuoted);
            return script;
        }

        public string AddCheck(ObjKey key, string condition)
        {
            // WITH CHECK makes the server validate existing rows against the new condition when
            // the constraint is added.
            string script = string.Format("ALTER TABLE {0} WITH CHECK ADD CHECK ({1})", key.FullNameQuoted, condition);
            return script;
        }

        public string CopyData(DbColumnDictionary columns, ObjKey fromTable,
            ObjKey toTable, string where)
        {
            // Columns with computed text are left out, since SQL Server does not accept values for
            // computed columns. The same list is used on both sides of INSERT ... SELECT, so
            // values map by position.
            string cols = string.Empty;
            for (int i = 0; i < columns.Count; i++)
            {
                DbColumn col = columns[i];
                if (col.ComputedText == null)
                {
                    cols += col.NameQuoted + ", ";
                }
            }
            if (cols.Length > 0)
            {
                cols = cols.Remove(cols.Length - 2, 2);
            }

            string script = string.Format(
                "INSERT INTO {0}({1}) SELECT {1} FROM {2}",
                toTable.FullNameQuoted, cols, fromTable.FullNameQuoted);
            if (where != null && where.Length > 0)
            {
                script += " WHERE " + where;
            }
            // If any column has a nonzero Identity, the insert is wrapped in IDENTITY_INSERT ON
            // and OFF on the target. This keeps the source identity values instead of generating
            // new ones.
            bool identity = false;
            foreach (DbColumn col in columns.Values)
            {
                if (col.Identity != 0)
                {
                    identity = true;
                    break;
                }
            }

            if (identity)
            {
                script = string.Format(
                    "SET IDENTITY_INSERT {0} ON\r\n" + script + "\r\nSET IDENTITY_INSERT {0} OFF",
                                                        toTable.FullNameQuoted);
            }
            return script;
        }

        public string GetLimitsScript(DbTable table, DbColumn column, LimitType limitType)
        {
            // For uniqueidentifier and bit, the extremes come from TOP 1 with ORDER BY rather than
            // MIN and MAX. The result columns are still named min and max, so callers read both
            // forms the same way.
            if (column.SqlType == SqlDataType.UniqueIdentifier
                || column.SqlType == SqlDataType.Bit)
            {
                switch (limitType)
                {
                    case LimitType.Min:
                        return string.Format("SELECT TOP 1 {0} AS [min] FROM {1} ORDER BY {0}", column.NameQuoted, table.FullNameQuoted);
                    case LimitType.Max:
                        return string.Format("SELECT TOP 1 {0} AS [max] FROM {1} ORDER BY {0} DESC", column.NameQuoted, table.FullNameQuoted);
                    case LimitType.MinMax:
                        string varType = GenOptions.Inst.TypeToString(column.SqlType);
                        // Declares two variables of the column type, fills each with its own
                        // ordered query, then selects both as one row.
                        return string.Format(
                            "DECLARE @min {2}, @max {2} " +
                            "SELECT TOP 1 @max = {0} FROM {1} ORDER BY {0} DESC " +
                            "SELECT TOP 1 @min = {0} FROM {1} ORDER BY {0} " +
                            "SELECT @min AS [min], @max AS [max]", column.NameQuoted,
                            table.FullNameQuoted, varType);
                    default:
                        // An unknown limit type throws, with its numeric value as the message.
                        throw new NotSupportedException(((int)limitType).ToString());
                }
            }
            else 
            {
                string sel;
                switch (limitType)
                {
                    case LimitType.Min:
                        sel = string.Format("MIN({0}) AS [min]", column.NameQuoted);
                        break;
                    case LimitType.Max:
                        sel = string.Format("MAX({0}) AS [max]", column.NameQuoted);
                        break;
                    case LimitType.MinMax:
                        sel = string.Format("MIN({0}) AS [min], MAX({0}) AS [max]", column.NameQuoted);
                        break;
                    default:
                        throw new NotSupportedException(((int)limitType).ToString());
                }
                return string.Format("SELECT {0} FROM {1}", sel, table.FullNameQuoted);
            }
        }

        public string ProcessIndex(DbIndex index, DbTable table, string operation)
        {
            string script = string.Format("ALTER INDEX {0} ON {1} {2}",
                index.NameQuoted, table.FullNameQuoted, operation);
            return script;
        }

        public string GetChecksTextScript(ObjKey objKey)
        {
            // Single quotes in the quoted name are doubled so the name can sit inside the
            // object_id string literal. The result has one row per check, with its name and
            // definition.
            string script = string.Format("SELECT NAME, DEFINITION FROM sys.check_constraints WHERE parent_object_id = object_id('{0}')", objKey.FullNameQuoted.Replace("'", "''"));
            return script;
        }

        internal string CreateCheckScript(string schema, string table, string checkName, string definition)
        {
            string constrName;
            // An empty checkName leaves out the CONSTRAINT clause, and the server names the check
            // itself. The definition follows CHECK directly, so it must carry its own parentheses.
            if (checkName.Length > 0)
            {
                constrName = "CONSTRAINT " + GenOptions.Inst.FormatID(checkName);
            }
            else
            {
                constrName = string.Empty;
            }

            string fmt = "ALTER TABLE {0}.{1} ADD {2} CHECK {3}";
            string script;
            script = string.Format(fmt, GenOptions.Inst.FormatID(schema), GenOptions.Inst.FormatID(table), constrName, definition);
            return script;
        }

        internal string AlterCheckScript(ObjKey objKey, string checkName, bool enable)
        {
            // Enable maps to CHECK and disable to NOCHECK. Without WITH CHECK, re-enabling does
            // not validate existing rows.
            string script = string.Format("ALTER TABLE {0} {1} CONSTRAINT {2}", objKey.FullNameQuoted, enable ? "CHECK" : "NOCHECK", checkName);
            return script;
        }
    }
}
