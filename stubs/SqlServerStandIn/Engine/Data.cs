// Stand-in for SQL Server (not the real product): data statements of the stand-in server —
// INSERT, DELETE, the bulk-copy target ("insert bulk") and rows of a bulk load — plus EXEC of the
// procedures the program calls and SET options.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn.Engine
{
    public static partial class Statements
    {
        /// <summary>A table whose clustered index is disabled can be neither read nor written.</summary>
        public static void Accessible(Table t)
        {
            var cl = t.Clustered;
            if (cl != null && cl.Disabled)
                throw new SqlErr(8655, "The query processor is unable to produce a plan because the index '" + cl.Name + "' on table or view '" + t.Name + "' is disabled.");
        }

        static void Insert(Session s, Cursor c, List<Reply> outp)
        {
            c.Expect("INSERT");
            c.Accept("INTO");
            var db = Writable(s);
            var t = TableOf(s, c.MultiName());
            List<int> cols;
            if (c.IsOp("("))
                cols = NameList(c).Select(n =>
                {
                    int i = t.ColumnIndex(n);
                    if (i < 0) throw new SqlErr(207, "Invalid column name '" + n + "'.");
                    return i;
                }).ToList();
            else cols = Enumerable.Range(0, t.Columns.Count).Where(i => t.Columns[i].ComputedText == null && !(t.Columns[i].Identity && !t.IdentityInsert)).ToList();
            var rows = new List<object[]>();
            if (c.Accept("VALUES"))
            {
                do
                {
                    c.ExpectOp("(");
                    var vals = new List<object>();
                    do { vals.Add(Eval.Value(ExprParser.Parse(c), new Ctx(s))); } while (c.AcceptOp(","));
                    c.ExpectOp(")");
                    // The stub raises error 110 whenever the counts differ, fewer values included;
                    // SQL Server raises 109 ("more columns than values") when the VALUES list is
                    // short and 110 only when it is long.
                    if (vals.Count != cols.Count)
                        throw new SqlErr(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
                    rows.Add(vals.ToArray());
                } while (c.AcceptOp(","));
            }
            else if (c.Is("SELECT"))
            {
                var q = SelectParser.Parse(c);
                var r = SelectRunner.Rows(q, s);
                // Error 120 is raised for either mismatch here; SQL Server uses 121 when the
                // select list has more items than the insert list.
                if (r.Names.Count != cols.Count) throw new SqlErr(120, "The select list for the INSERT statement contains fewer items than the insert list. The number of SELECT values must match the number of INSERT columns.");
                rows = r.Rows;
            }
            else throw NotHandled(c);
            if (!c.AtEnd) throw c.Syntax();
            long n = InsertRows(s, db, t, cols, rows, true, t.IdentityInsert, false, "INSERT");
            outp.Add(new RowCount(n));
        }

        /// <summary>Adds rows (values for the given column positions) with identity, defaults,
        /// computed values, NOT NULL, CHECK, FOREIGN KEY and unique checks; all or nothing.</summary>
        public static long InsertRows(Session s, Db db, Table t, List<int> cols, IList<object[]> input, bool checks, bool explicitIdentity, bool keepNulls, string verb)
        {
            Accessible(t);
            string where = "table '" + db.Name + "." + t.Schema + "." + t.Name + "'";
            foreach (int ci in cols)
            {
                var col = t.Columns[ci];
                if (col.ComputedText != null) throw new SqlErr(271, "The column \"" + col.Name + "\" cannot be modified because it is either a computed column or is the result of a UNION operator.");
                if (col.Identity && !explicitIdentity)
                    throw new SqlErr(544, "Cannot insert explicit value for identity column in table '" + t.Name + "' when IDENTITY_INSERT is set to OFF.");
            }
            var ctx = new Ctx(s, Catalog.TableRows(t, false));
            var computed = t.Columns.Select(col => col.ComputedText == null ? null : ExprParser.Parse(new Cursor(Lexer.Lex(col.ComputedText), col.ComputedText))).ToList();
            var defaults = t.Columns.Select(col => col.DefaultText == null ? null : ExprParser.Parse(new Cursor(Lexer.Lex(col.DefaultText), col.DefaultText))).ToList();
            var enabledChecks = t.Checks.Where(x => !x.Disabled).Select(x => Tuple.Create(x, CheckExpr(x))).ToList();
            var ident = t.Columns.FindIndex(col => col.Identity);
            decimal cur = t.IdentityCurrent; bool used = t.IdentityUsed;
            var made = new List<object[]>();
            foreach (var vals in input)
            {
                var row = new object[t.Columns.Count];
                var given = new bool[t.Columns.Count];
                for (int k = 0; k < cols.Count; k++)
                {
                    var col = t.Columns[cols[k]];
                    object v = vals[k] is DBNull ? null : vals[k];
                    if (v == null && !keepNulls && verb == "BULK" && defaults[cols[k]] != null) { given[cols[k]] = false; continue; }
                    row[cols[k]] = col.Type.Convert(v);
                    given[cols[k]] = true;
                }
                for (int i = 0; i < row.Length; i++)
                {
                    var col = t.Columns[i];
                    if (given[i] || computed[i] != null) continue;
                    if (col.Identity)
                    {
                        cur = used ? cur + col.Increment : col.Seed; used = true;
                        row[i] = col.Type.Convert(cur);
                    }
                    else if (defaults[i] != null) row[i] = col.Type.Convert(Eval.Value(defaults[i], ctx));
                }
                if (ident >= 0 && given[ident] && row[ident] != null)
                {
                    var v = Convert.ToDecimal(row[ident]);
                    var col = t.Columns[ident];
                    if (!used || (col.Increment > 0 ? v > cur : v < cur)) { cur = v; used = true; }
                }
                ctx.Row = row;
                for (int i = 0; i < row.Length; i++) if (computed[i] != null) row[i] = t.Columns[i].Type.Convert(Eval.Value(computed[i], ctx));
                for (int i = 0; i < row.Length; i++)
                    if (row[i] == null && !t.Columns[i].Nullable)
                        throw new SqlErr(515, "Cannot insert the value NULL into column '" + t.Columns[i].Name + "', " + where + "; column does not allow nulls. " + (verb == "BULK" ? "INSERT" : verb) + " fails.");
                if (checks)
                {
                    foreach (var ck in enabledChecks)
                        if (Eval.Truth(ck.Item2, ctx) == false)
                            throw new SqlErr(547, string.Format("The {0} statement conflicted with the CHECK constraint \"{1}\". The conflict occurred in database \"{2}\", table \"{3}\".", verb == "BULK" ? "INSERT" : verb, ck.Item1.Name, db.Name, Q(t)));
                    foreach (var fk in t.ForeignKeys.Where(x => !x.Disabled))
                        if (!FkHolds(db, t, fk, row))
                            throw new SqlErr(547, string.Format("The {0} statement conflicted with the FOREIGN KEY constraint \"{1}\". The conflict occurred in database \"{2}\", table \"{3}.{4}\", column '{5}'.", verb == "BULK" ? "INSERT" : verb, fk.Name, db.Name, fk.RefSchema, fk.RefTable, fk.RefColumns[0]));
                }
                made.Add(row);
            }
            foreach (var ix in t.Indexes.Where(i => i.Unique && !i.Disabled))
            {
                // Duplicate rows are dropped silently; SQL Server drops them too but also sends
                // the "Duplicate key was ignored." warning.
                if (ix.IgnoreDupKey)
                {
                    var idx = ix.Keys.Select(k => t.ColumnIndex(k.Column)).ToArray();
                    var seen = new HashSet<string>(t.AllRows.Select(r => string.Join("\u0002", idx.Select(i => Values.Key(r[i])))));
                    made = made.Where(r => seen.Add(string.Join("\u0002", idx.Select(i => Values.Key(r[i]))))).ToList();
                    continue;
                }
                CheckUnique(db, t, ix, made, false, t.AllRows.ToList());
            }
            if (!checks && made.Count > 0)
            {
                foreach (var ck in t.Checks.Where(x => !x.Disabled)) ck.NotTrusted = true;
                foreach (var fk in t.ForeignKeys.Where(x => !x.Disabled)) fk.NotTrusted = true;
            }
            t.IdentityCurrent = cur; t.IdentityUsed = used;
            var f = db.FunctionOfScheme(t.Space);
            int pc = f == null ? -1 : t.ColumnIndex(t.PartCol);
            foreach (var row in made) t.Parts[f == null ? 0 : f.PartitionOf(row[pc])].Add(row);
            return made.Count;
        }

        static void Delete(Session s, Cursor c, List<Reply> outp)
        {
            c.Expect("DELETE");
            int? top = null;
            if (c.Accept("TOP")) { c.ExpectOp("("); top = Convert.ToInt32(c.Next().Value); c.ExpectOp(")"); }
            c.Accept("FROM");
            var db = Writable(s);
            var t = TableOf(s, c.MultiName());
            Accessible(t);
            Expr where = null;
            if (c.Accept("WHERE")) where = ExprParser.Parse(c);
            if (!c.AtEnd) throw c.Syntax();
            var ctx = new Ctx(s, Catalog.TableRows(t, false));
            var doomed = new List<object[]>();
            foreach (var row in t.AllRows)
            {
                ctx.Row = row;
                if (where == null || Eval.Truth(where, ctx) == true) doomed.Add(row);
                if (top.HasValue && doomed.Count >= top.Value) break;
            }
            DeleteRows(s, db, t, doomed);
            outp.Add(new RowCount(doomed.Count));
        }

        /// <summary>Removes rows; REFERENCES from other tables refuse it or cascade.</summary>
        static void DeleteRows(Session s, Db db, Table t, List<object[]> doomed)
        {
            if (doomed.Count == 0) return;
            foreach (var child in db.Tables)
                foreach (var fk in child.ForeignKeys.Where(f => !f.Disabled && Same(f.RefTable, t.Name) && Same(f.RefSchema, t.Schema)))
                {
                    var pidx = fk.RefColumns.Select(t.ColumnIndex).ToArray();
                    var cidx = fk.Columns.Select(child.ColumnIndex).ToArray();
                    var keys = new HashSet<string>(doomed.Select(r => string.Join("\u0002", pidx.Select(i => Values.Key(r[i])))));
                    var hit = child.AllRows.Where(r => cidx.All(i => r[i] != null) && keys.Contains(string.Join("\u0002", cidx.Select(i => Values.Key(r[i]))))).ToList();
                    if (child == t) hit = hit.Except(doomed).ToList();
                    if (hit.Count == 0) continue;
                    // Only cascade or refusal is acted on; SQL Server's SET NULL and SET DEFAULT
                    // delete actions have no branch here, so they refuse like NO ACTION.
                    if (!fk.DeleteCascade)
                        throw new SqlErr(547, string.Format("The DELETE statement conflicted with the REFERENCE constraint \"{0}\". The conflict occurred in database \"{1}\", table \"{2}\", column '{3}'.", fk.Name, db.Name, Q(child), fk.Columns[0]));
                    DeleteRows(s, db, child, hit);
                }
            var set = new HashSet<object[]>(doomed);
            foreach (var p in t.Parts) p.RemoveAll(set.Contains);
        }

        // ---------------------------------------------------------------- bulk copy

        static void InsertBulk(Session s, Cursor c)
        {
            c.Expect("INSERT"); c.Expect("BULK");
            var db = Writable(s);
            var t = TableOf(s, c.MultiName());
            var cols = new List<string>();
            if (c.AcceptOp("("))
            {
                do
                {
                    var n = c.Name();
                    if (t.Col(n) == null) throw new SqlErr(207, "Invalid column name '" + n + "'.");
                    cols.Add(t.Col(n).Name);
                    // The declared column type is parsed and thrown away, whereas SQL Server uses
                    // it for the incoming row format.
                    TypeParser.Parse(c);
                } while (c.AcceptOp(","));
                c.ExpectOp(")");
            }
            var b = new BulkTarget { Db = db.Name, Schema = t.Schema, Table = t.Name, Columns = cols };
            if (c.Accept("WITH"))
            {
                c.ExpectOp("(");
                do
                {
                    // Apart from CHECK_CONSTRAINTS and KEEP_NULLS, every option (for example
                    // TABLOCK or FIRE_TRIGGERS) is read and ignored, unlike SQL Server, which acts
                    // on them.
                    var opt = c.Name().ToUpperInvariant();
                    if (opt == "CHECK_CONSTRAINTS") b.CheckConstraints = true;
                    else if (opt == "KEEP_NULLS") b.KeepNulls = true;
                    else if (opt == "ORDER") c.SkipParens();
                    else if (c.AcceptOp("=")) c.Next();
                } while (c.AcceptOp(","));
                c.ExpectOp(")");
            }
            s.Bulk = b;
        }

        /// <summary>Rows of a BULK LOAD into the "insert bulk" target.</summary>
        public static long BulkRows(Session s, BulkTarget b, IList<object[]> rows)
        {
            var db = s.Server.FindDb(b.Db);
            if (db.ReadOnly) throw new SqlErr(3906, "Failed to update database \"" + db.Name + "\" because the database is read-only.");
            var t = db.FindTable(b.Schema, b.Table);
            if (t == null) throw new SqlErr(208, "Invalid object name '" + b.Schema + "." + b.Table + "'.");
            var cols = b.Columns.Select(t.ColumnIndex).ToList();
            return InsertRows(s, db, t, cols, rows, b.CheckConstraints, true, b.KeepNulls, "BULK");
        }

        // ---------------------------------------------------------------- EXEC

        static void Exec(Session s, Cursor c, List<Reply> outp)
        {
            c.Next();
            // The "@rc =" target is skipped and never assigned, while SQL Server stores the
            // procedure's return code in it.
            if (c.Peek().Kind == Tk.Var && c.IsOp("=", 1)) c.P += 2;
            var parts = c.MultiName();
            string proc = parts[parts.Count - 1].ToLowerInvariant();
            var args = new List<object>();
            if (!c.AtEnd)
            {
                do
                {
                    // Parameter names are dropped and arguments are taken by position; SQL Server
                    // matches named arguments by name.
                    if (c.Peek().Kind == Tk.Var && c.IsOp("=", 1)) c.P += 2;
                    args.Add(Eval.Value(ExprParser.Parse(c), new Ctx(s)));
                } while (c.AcceptOp(","));
            }
            switch (proc)
            {
                case "sp_rename": Rename(s, args); return;
                case "sp_tablecollations_100":
                case "sp_tablecollations_90":
                case "sp_tablecollations":
                    {
                        var name = args.Count > 0 ? args[0] as string : null;
                        var id = name == null ? null : Catalog.ObjectId(s, name);
                        var t = id == null ? null : s.Db.Tables.FirstOrDefault(x => x.ObjectId == (int)id);
                        var r = new Rowset().Col("colid", "int", false).Col("name", "nvarchar(128)").Col("tds_collation", "binary(5)").Col("collation_name", "nvarchar(128)");
                        if (t != null)
                            foreach (var col in t.Columns)
                            {
                                string coll = col.Type.IsString ? col.Type.Collation : null;
                                r.Add(col.Id, col.Name, coll == null ? null : TdsCollation(coll), coll);
                            }
                        outp.Add(r.ToResult());
                        return;
                    }
            }
            throw NotHandled(c);
        }

        /// <summary>
        /// Apart from the last byte, the bytes are the same for every collation, whereas a real TDS
        /// collation varies with the collation's locale and flags.
        /// </summary>
        static byte[] TdsCollation(string name)
        {
            // LCID 0x0409, case/kana/width-insensitive flags, then the SQL sort id (52 for the default).
            return new byte[] { 0x09, 0x04, 0xD0, 0x00, (byte)(string.Equals(name, SqlType.DefaultCollation, StringComparison.OrdinalIgnoreCase) ? 0x34 : 0x00) };
        }

        /// <summary>
        /// No caution message is sent; SQL Server warns that renaming an object can break scripts
        /// and stored procedures.
        /// </summary>
        static void Rename(Session s, List<object> args)
        {
            var db = Writable(s);
            string obj = args.Count > 0 ? args[0] as string : null, nn = args.Count > 1 ? args[1] as string : null;
            string type = args.Count > 2 ? (args[2] as string ?? "").Trim().ToUpperInvariant() : "";
            if (obj == null || nn == null) throw new SqlErr(15223, "Error: The input parameter '" + (obj == null ? "@objname" : "@newname") + "' is not allowed to be null.");
            List<string> parts;
            try { parts = Names.PartsOf(obj); } catch (SqlErr) { parts = null; }
            SqlErr notFound = new SqlErr(15248, "Either the parameter @objname is ambiguous or the claimed @objtype (" + type + ") is wrong.", 11);
            if (parts == null) throw notFound;
            if (type == "INDEX" || type == "COLUMN")
            {
                if (parts.Count < 2) throw notFound;
                var t = db.FindTable(parts.Count > 2 ? parts[parts.Count - 3] : "dbo", parts[parts.Count - 2]);
                if (t == null) throw notFound;
                string n = parts[parts.Count - 1];
                if (type == "COLUMN")
                {
                    var col = t.Col(n);
                    if (col == null) throw notFound;
                    if (t.Col(nn) != null) throw new SqlErr(15335, "Error: The new name '" + nn + "' is already in use as a COLUMN name and would cause a duplicate that is not permitted.", 11);
                    foreach (var ix in t.Indexes) { foreach (var k in ix.Keys) if (Same(k.Column, n)) k.Column = nn; for (int i = 0; i < ix.Included.Count; i++) if (Same(ix.Included[i], n)) ix.Included[i] = nn; if (Same(ix.PartCol, n)) ix.PartCol = nn; }
                    if (Same(t.PartCol, n)) t.PartCol = nn;
                    col.Name = nn;
                    return;
                }
                var idx = t.Indexes.FirstOrDefault(i => Same(i.Name, n));
                if (idx == null) throw notFound;
                if (t.Indexes.Any(i => Same(i.Name, nn)) || (idx.IsConstraint && db.ObjectExists(t.Schema, nn)))
                    throw new SqlErr(15335, "Error: The new name '" + nn + "' is already in use as a INDEX name and would cause a duplicate that is not permitted.", 11);
                idx.Name = nn;
                return;
            }
            string schema, name;
            Names.Split(parts, "dbo", out schema, out name);
            var table = db.FindTable(schema, name);
            if (table != null)
            {
                if (db.ObjectExists(table.Schema, nn)) throw new SqlErr(15335, "Error: The new name '" + nn + "' is already in use as a object name and would cause a duplicate that is not permitted.", 11);
                foreach (var o in db.Tables)
                    foreach (var f in o.ForeignKeys)
                        if (Same(f.RefTable, table.Name) && Same(f.RefSchema, table.Schema)) f.RefTable = nn;
                table.Name = nn;
                return;
            }
            foreach (var t in db.Tables.Where(x => Same(x.Schema, schema)))
            {
                Action<Action> rename = set =>
                {
                    if (db.ObjectExists(t.Schema, nn)) throw new SqlErr(15335, "Error: The new name '" + nn + "' is already in use as a object name and would cause a duplicate that is not permitted.", 11);
                    set();
                };
                var ix = t.Indexes.FirstOrDefault(i => i.IsConstraint && Same(i.Name, name));
                if (ix != null) { rename(() => ix.Name = nn); return; }
                var fk = t.ForeignKeys.FirstOrDefault(x => Same(x.Name, name));
                if (fk != null) { rename(() => fk.Name = nn); return; }
                var ck = t.Checks.FirstOrDefault(x => Same(x.Name, name));
                if (ck != null) { rename(() => { ck.Name = nn; ck.SystemNamed = false; }); return; }
                var tr = t.Triggers.FirstOrDefault(x => Same(x.Name, name));
                if (tr != null) { rename(() => tr.Name = nn); return; }
                var df = t.Defaults.FirstOrDefault(x => Same(x.Name, name));
                if (df != null) { rename(() => df.Name = nn); return; }
            }
            throw notFound;
        }

        // ---------------------------------------------------------------- SET

        static readonly HashSet<string> OnOffOptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ANSI_NULLS", "ANSI_PADDING", "ANSI_WARNINGS", "ARITHABORT", "CONCAT_NULL_YIELDS_NULL", "QUOTED_IDENTIFIER", "NUMERIC_ROUNDABORT",
            "NOCOUNT", "XACT_ABORT", "IMPLICIT_TRANSACTIONS", "CURSOR_CLOSE_ON_COMMIT", "ANSI_NULL_DFLT_ON", "ANSI_NULL_DFLT_OFF", "ANSI_DEFAULTS",
            "NOEXEC", "PARSEONLY", "STATISTICS", "SHOWPLAN_XML", "SHOWPLAN_TEXT", "SHOWPLAN_ALL", "NO_BROWSETABLE", "ARITHIGNORE",
        };

        static void Set(Session s, Cursor c)
        {
            c.Expect("SET");
            if (c.Peek().Kind == Tk.Var)
            {
                var v = c.Next().Text; c.ExpectOp("=");
                s.SetVar(v, Eval.Value(ExprParser.Parse(c), new Ctx(s)));
                return;
            }
            // The level is parsed but not stored, so nothing in the session changes, unlike SQL
            // Server.
            if (c.Accept("TRANSACTION"))
            {
                c.Expect("ISOLATION"); c.Expect("LEVEL");
                if (c.Accept("READ")) { if (!c.Accept("COMMITTED")) c.Expect("UNCOMMITTED"); }
                else if (c.Accept("REPEATABLE")) c.Expect("READ");
                else if (!c.Accept("SERIALIZABLE") && !c.Accept("SNAPSHOT")) throw c.Syntax();
                return;
            }
            if (c.Accept("FMTONLY"))
            {
                if (c.Accept("ON")) s.FmtOnly = true; else { c.Expect("OFF"); s.FmtOnly = false; }
                return;
            }
            if (c.Accept("IDENTITY_INSERT"))
            {
                // The flag is set on the table with no check that another table already has it ON,
                // which SQL Server refuses with error 8107.
                var t = TableOf(s, c.MultiName());
                bool on = c.Accept("ON");
                if (!on) c.Expect("OFF");
                if (!t.Columns.Any(x => x.Identity)) throw new SqlErr(8106, "Table '" + Q(t) + "' does not have the identity property. Cannot perform SET operation.");
                t.IdentityInsert = on;
                return;
            }
            var opt = c.Peek();
            // These options are parsed and discarded; SQL Server applies them (SET NOCOUNT ON, for
            // one, stops the row counts this stub still sends).
            if (opt.Kind == Tk.Word && OnOffOptions.Contains(opt.Text))
            {
                c.Next();
                while (c.Peek().Kind == Tk.Word && !c.Is("ON") && !c.Is("OFF")) c.Next();
                if (!c.Accept("ON")) c.Expect("OFF");
                return;
            }
            // One value token, after an optional minus, is skipped and ignored; SQL Server applies
            // it, so SET ROWCOUNT limits nothing here.
            if (opt.Is("TEXTSIZE") || opt.Is("LANGUAGE") || opt.Is("DATEFORMAT") || opt.Is("DATEFIRST") || opt.Is("LOCK_TIMEOUT") || opt.Is("DEADLOCK_PRIORITY") || opt.Is("ROWCOUNT"))
            {
                c.Next(); c.AcceptOp("-"); c.Next();
                return;
            }
            throw NotHandled(c);
        }
    }

    /// <summary>The table named by the last "insert bulk" of a session.</summary>
    public sealed class BulkTarget
    {
        public string Db, Schema, Table;
        public List<string> Columns;
        public bool CheckConstraints, KeepNulls;
    }
}
