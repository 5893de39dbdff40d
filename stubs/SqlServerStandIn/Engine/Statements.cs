// Stand-in for SQL Server (not the real product): the statements the stand-in server applies to
// its state (DDL of partition functions, schemes, tables, indexes and constraints, SWITCH,
// INSERT / DELETE, transactions, SET options), with SQL Server's error numbers where it refuses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn.Engine
{
    public static partial class Statements
    {
        public static SqlErr NotHandled(Cursor c)
        {
            string text = c.Text(0, c.T.Count);
            if (text.Length > 200) text = text.Substring(0, 200) + "...";
            return new SqlErr(50000, "The SQL Server stand-in does not handle this statement: " + Regex.Replace(text, @"\s+", " "));
        }

        /// <summary>Runs one statement; "IF" statements are handled by the caller.</summary>
        public static void Run(Session s, Cursor c, List<Reply> outp)
        {
            var w = c.Peek();
            if (w.Kind != Tk.Word) throw c.Syntax();
            switch (w.Text.ToUpperInvariant())
            {
                case "SELECT": RunSelect(s, c, outp); return;
                case "INSERT":
                    if (c.Is("BULK", 1)) InsertBulk(s, c); else Insert(s, c, outp);
                    break;
                case "DELETE": Delete(s, c, outp); break;
                case "CREATE": Create(s, c); break;
                case "ALTER": Alter(s, c); break;
                case "DROP": Drop(s, c); break;
                case "EXEC":
                case "EXECUTE": Exec(s, c, outp); break;
                case "SET": Set(s, c); break;
                case "BEGIN":
                    c.Next();
                    // BEGIN is taken only as BEGIN TRANSACTION. A BEGIN ... END block, which SQL
                    // Server runs as a statement group, is refused here as not handled.
                    if (!(c.Accept("TRANSACTION") || c.Accept("TRAN"))) throw NotHandled(c);
                    if (c.Peek().IsName || c.Peek().Kind == Tk.Var) c.Next();
                    s.Begin();
                    break;
                case "COMMIT":
                    c.Next();
                    if (!(c.Accept("TRANSACTION") || c.Accept("TRAN"))) c.Accept("WORK");
                    if (c.Peek().IsName || c.Peek().Kind == Tk.Var) c.Next();
                    s.Commit();
                    break;
                case "ROLLBACK":
                    c.Next();
                    if (!(c.Accept("TRANSACTION") || c.Accept("TRAN"))) c.Accept("WORK");
                    if (c.Peek().IsName || c.Peek().Kind == Tk.Var) c.Next();
                    s.Rollback();
                    break;
                case "DECLARE":
                    c.Next();
                    do
                    {
                        var v = c.Next();
                        if (v.Kind != Tk.Var) throw c.Syntax();
                        c.Accept("AS");
                        var t = TypeParser.Parse(c);
                        object val = null;
                        if (c.AcceptOp("=")) val = t.Convert(Eval.Value(ExprParser.Parse(c), new Ctx(s)));
                        s.Declare(v.Text, t, val);
                    } while (c.AcceptOp(","));
                    break;
                case "USE":
                    {
                        c.Next();
                        var name = c.Name();
                        if (s.Server.FindDb(name) == null) throw new SqlErr(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
                        s.DbName = s.Server.FindDb(name).Name;
                        break;
                    }
                case "PRINT":
                    // PRINT evaluates its expression and sends nothing back, unlike SQL Server,
                    // which returns the text to the client as an informational message.
                    c.Next(); Eval.Value(ExprParser.Parse(c), new Ctx(s));
                    break;
                default: throw NotHandled(c);
            }
            if (!c.AtEnd) throw c.Syntax();
        }

        // ---------------------------------------------------------------- SELECT

        static void RunSelect(Session s, Cursor c, List<Reply> outp)
        {
            var join = Catalog.JoinQuery(s, c.Text(0, c.T.Count));
            if (join != null)
            {
                c.P = c.T.Count;
                if (s.FmtOnly) join.Rows.Clear();
                outp.Add(join.ToResult());
                return;
            }
            // SELECT ... INTO is refused as not handled, unlike SQL Server, which creates the
            // target table from the result.
            if (c.T.Any(t => t.Is("INTO"))) throw NotHandled(c);
            var q = SelectParser.Parse(c);
            if (q.Join) throw NotHandled(c);
            if (!c.AtEnd) throw c.Syntax();
            var rows = SelectRunner.Rows(q, s);
            if (rows == null) return;
            if (s.FmtOnly) rows.Rows.Clear();
            outp.Add(rows.ToResult());
        }

        // ---------------------------------------------------------------- helpers

        public static Db Writable(Session s)
        {
            var db = s.Db;
            if (db.ReadOnly) throw new SqlErr(3906, "Failed to update database \"" + db.Name + "\" because the database is read-only.");
            return db;
        }

        public static Table TableOf(Session s, List<string> parts, Db db = null)
        {
            db = db ?? s.Db;
            string schema, name;
            Names.Split(parts, "dbo", out schema, out name);
            var t = db.FindTable(schema, name);
            if (t == null) throw new SqlErr(208, "Invalid object name '" + string.Join(".", parts) + "'.");
            return t;
        }

        static string Q(Table t) { return t.Schema + "." + t.Name; }

        static List<string> NameList(Cursor c)
        {
            var l = new List<string>();
            c.ExpectOp("(");
            do { l.Add(c.Name()); } while (c.AcceptOp(","));
            c.ExpectOp(")");
            return l;
        }

        static string Hex(int n) { return n.ToString("X8", CultureInfo.InvariantCulture) + ((n * 2654435761u) & 0xFFFFFFFF).ToString("X8", CultureInfo.InvariantCulture); }

        public static string SystemName(Db db, string prefix, string table)
        {
            string t = table.Length > 8 ? table.Substring(0, 8) : table;
            return prefix + "__" + t + "__" + Hex(db.NextObjectId);
        }

        /// <summary>Rows back into their partitions after the table's data space or function changed.</summary>
        public static void Rebucket(Db db, Table t)
        {
            var rows = t.AllRows.ToList();
            var f = db.FunctionOfScheme(t.Space);
            int n = f == null ? 1 : f.Bounds.Count + 1;
            t.Parts = Enumerable.Range(0, n).Select(_ => new List<object[]>()).ToList();
            int ci = f == null ? -1 : t.ColumnIndex(t.PartCol);
            foreach (var r in rows) t.Parts[f == null ? 0 : f.PartitionOf(r[ci])].Add(r);
        }

        // ---------------------------------------------------------------- data spaces

        sealed class SpaceRef { public string Space, Column; }

        static SpaceRef ParseSpace(Cursor c)
        {
            var sp = new SpaceRef();
            var t = c.Next();
            if (!(t.IsName || t.Kind == Tk.Str)) { c.P--; throw c.Syntax(); }
            sp.Space = t.Text;
            if (c.AcceptOp("(")) { sp.Column = c.Name(); c.ExpectOp(")"); }
            return sp;
        }

        /// <summary>Resolves ON space[(column)] for a table's columns: filegroup, or scheme with a partitioning column.</summary>
        static void ResolveSpace(Db db, SpaceRef sp, Table t, string what)
        {
            // ON "default" always means PRIMARY here, while SQL Server uses the database's default
            // filegroup, which can be set to another filegroup.
            if (string.Equals(sp.Space, "default", StringComparison.OrdinalIgnoreCase)) { sp.Space = "PRIMARY"; }
            var scheme = db.FindScheme(sp.Space);
            if (scheme != null)
            {
                sp.Space = scheme.Name;
                if (sp.Column == null) throw new SqlErr(2726, "Partition function '" + scheme.Function + "' uses 1 columns which does not match with the number of partition columns used to partition the " + what + ".");
                var col = t.Col(sp.Column);
                if (col == null) throw new SqlErr(1911, "Column name '" + sp.Column + "' does not exist in the target table or view.");
                sp.Column = col.Name;
                var f = db.FindFunction(scheme.Function);
                if (!SameParamType(col.Type, f.Param))
                    throw new SqlErr(7726, string.Format("Partition column '{0}' has data type {1} which is different from the partition function '{2}' parameter data type {3}.", col.Name, col.Type.ToSql(), f.Name, f.Param.ToSql()));
                if (col.ComputedText != null && !col.Persisted)
                    throw new SqlErr(1947, "Computed column '" + col.Name + "' in table '" + t.Name + "' cannot be used as a partitioning column because it is not persisted.");
                return;
            }
            var fg = db.FindFilegroup(sp.Space);
            if (fg == null) throw new SqlErr(1921, "Invalid filegroup '" + sp.Space + "' specified.");
            if (sp.Column != null) throw new SqlErr(1921, "Invalid partition scheme '" + sp.Space + "' specified.");
            sp.Space = fg;
        }

        static bool SameParamType(SqlType a, SqlType b)
        {
            if (a.Name != b.Name) return false;
            if (a.IsString || a.IsBinary) return a.Length == b.Length && (!a.IsString || string.Equals(a.Collation, b.Collation, StringComparison.OrdinalIgnoreCase));
            if (a.Name == "decimal" || a.Name == "numeric") return a.Precision == b.Precision && a.Scale == b.Scale;
            return true;
        }

        // ---------------------------------------------------------------- CREATE

        static void Create(Session s, Cursor c)
        {
            c.Expect("CREATE");
            if (c.Accept("TABLE")) { CreateTable(s, c); return; }
            if (c.Is("UNIQUE") || c.Is("CLUSTERED") || c.Is("NONCLUSTERED") || c.Is("INDEX")) { CreateIndex(s, c); return; }
            if (c.Accept("PARTITION"))
            {
                if (c.Accept("FUNCTION")) { CreateFunction(s, c); return; }
                if (c.Accept("SCHEME")) { CreateScheme(s, c); return; }
                throw c.Syntax();
            }
            if (c.Is("TRIGGER") || (c.Is("OR") && c.Is("ALTER", 1) && c.Is("TRIGGER", 2))) { CreateTrigger(s, c); return; }
            if (c.Accept("DATABASE"))
            {
                var name = c.Name();
                if (s.Server.FindDb(name) != null) throw new SqlErr(1801, "Database '" + name + "' already exists. Choose a different database name.");
                s.Server.AddDatabase(name);
                return;
            }
            if (c.Accept("LOGIN"))
            {
                var name = c.Name();
                c.Expect("WITH");
                var login = new Login { Name = name };
                do
                {
                    var opt = c.Name().ToUpperInvariant();
                    c.ExpectOp("=");
                    var v = c.Next();
                    if (opt == "PASSWORD") login.Password = v.Text;
                    else if (opt == "DEFAULT_DATABASE") login.DefaultDatabase = v.Text;
                } while (c.AcceptOp(","));
                if (s.Server.Logins.Any(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase)))
                    throw new SqlErr(15025, "The server principal '" + name + "' already exists.");
                s.Server.Logins.Add(login);
                return;
            }
            if (c.Accept("SCHEMA"))
            {
                var db = Writable(s);
                var name = c.Name();
                if (db.Schemas.Any(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase))) throw new SqlErr(2714, "There is already an object named '" + name + "' in the database.");
                db.Schemas.Add(name);
                return;
            }
            throw NotHandled(c);
        }

        static void CreateFunction(Session s, Cursor c)
        {
            var db = Writable(s);
            var name = c.Name();
            c.ExpectOp("(");
            var type = TypeParser.Parse(c);
            c.ExpectOp(")");
            c.Expect("AS"); c.Expect("RANGE");
            bool right = false;
            if (c.Accept("RIGHT")) right = true; else c.Accept("LEFT");
            c.Expect("FOR"); c.Expect("VALUES");
            c.ExpectOp("(");
            var bounds = new List<object>();
            if (!c.IsOp(")"))
            {
                do
                {
                    var v = Eval.Value(ExprParser.Parse(c), new Ctx(s));
                    try { bounds.Add(type.Convert(v)); }
                    catch (SqlErr) { throw new SqlErr(7705, string.Format("Could not implicitly convert range values type specified at ordinal {0} to partition function parameter type.", bounds.Count + 1)); }
                } while (c.AcceptOp(","));
            }
            c.ExpectOp(")");
            if (db.FindFunction(name) != null) throw new SqlErr(2714, "There is already an object named '" + name + "' in the database.");
            if (bounds.Any(b => b == null)) throw new SqlErr(7731, "Partition function range value at ordinal " + (bounds.FindIndex(b => b == null) + 1) + " is NULL.");
            var sorted = bounds.OrderBy(b => b, Comparer<object>.Create(Values.Compare)).ToList();
            for (int i = 1; i < sorted.Count; i++)
                if (Values.Compare(sorted[i - 1], sorted[i]) == 0)
                    throw new SqlErr(7708, string.Format("Duplicate range boundary values are not allowed in partition function boundary values list. Partition boundary values at ordinal {0} and {1} are equal.", bounds.IndexOf(sorted[i - 1]) + 1, bounds.FindLastIndex(b => Values.Compare(b, sorted[i]) == 0) + 1));
            db.Functions.Add(new PFunction { Name = name, Id = db.NextFunctionId++, Param = type, Right = right, Bounds = sorted, Created = DateTime.Now });
        }

        static void CreateScheme(Session s, Cursor c)
        {
            var db = Writable(s);
            var name = c.Name();
            c.Expect("AS"); c.Expect("PARTITION");
            var fname = c.Name();
            bool all = c.Accept("ALL");
            c.Expect("TO");
            var fgs = NameList(c);
            if (db.FindScheme(name) != null) throw new SqlErr(2714, "There is already an object named '" + name + "' in the database.");
            var f = db.FindFunction(fname);
            if (f == null) throw new SqlErr(7702, "Invalid partition function name '" + fname + "'.");
            for (int i = 0; i < fgs.Count; i++)
            {
                var fg = db.FindFilegroup(fgs[i]);
                if (fg == null) throw new SqlErr(1921, "Invalid filegroup '" + fgs[i] + "' specified.");
                fgs[i] = fg;
            }
            int parts = f.Bounds.Count + 1;
            var ps = new PScheme { Name = name, Id = db.NextDataSpaceId++, Function = f.Name };
            if (all)
            {
                if (fgs.Count != 1) throw c.Syntax();
                ps.Filegroups = Enumerable.Repeat(fgs[0], parts).ToList();
                ps.NextUsed = fgs[0];
            }
            else
            {
                if (fgs.Count < parts)
                    throw new SqlErr(7707, string.Format("The associated partition function '{0}' generates more partitions than there are file groups mentioned in the scheme '{1}'.", f.Name, name));
                ps.Filegroups = fgs.Take(parts).ToList();
                if (fgs.Count > parts) ps.NextUsed = fgs[parts];
            }
            db.Schemes.Add(ps);
        }

        sealed class ConstraintDef
        {
            public string Name;
            public string Kind;          // PK, UQ, FK, CK, DF
            public bool? Clustered;
            public List<IndexKey> Keys = new List<IndexKey>();
            public Index Options = new Index();
            public SpaceRef Space;
            public List<string> Columns = new List<string>();
            public List<string> RefParts, RefColumns;
            public bool DeleteCascade, UpdateCascade;
            public string CheckText;     // "(expr)"
            public string DefaultText;
        }

        static void ParseIndexOptions(Cursor c, Index ix)
        {
            c.ExpectOp("(");
            do
            {
                var opt = c.Name().ToUpperInvariant();
                c.ExpectOp("=");
                var v = c.Next();
                bool on = v.Is("ON") || (v.Kind == Tk.Num && Convert.ToInt32(v.Value) != 0);
                // Option names other than these five are read and dropped without error, while SQL
                // Server rejects an index option name it does not know.
                switch (opt)
                {
                    case "PAD_INDEX": ix.PadIndex = on; break;
                    case "FILLFACTOR": ix.FillFactor = (byte)Convert.ToInt32(v.Value, CultureInfo.InvariantCulture); break;
                    case "IGNORE_DUP_KEY": ix.IgnoreDupKey = on; break;
                    case "ALLOW_ROW_LOCKS": ix.AllowRowLocks = on; break;
                    case "ALLOW_PAGE_LOCKS": ix.AllowPageLocks = on; break;
                }
            } while (c.AcceptOp(","));
            c.ExpectOp(")");
        }

        static List<IndexKey> KeyList(Cursor c)
        {
            var l = new List<IndexKey>();
            c.ExpectOp("(");
            do
            {
                var k = new IndexKey { Column = c.Name() };
                if (c.Accept("DESC")) k.Desc = true; else c.Accept("ASC");
                l.Add(k);
            } while (c.AcceptOp(","));
            c.ExpectOp(")");
            return l;
        }

        /// <summary>[CONSTRAINT n] PRIMARY KEY | UNIQUE | FOREIGN KEY | CHECK | DEFAULT (column-level when col is set).</summary>
        static ConstraintDef ParseConstraint(Cursor c, string col)
        {
            var d = new ConstraintDef();
            if (c.Accept("CONSTRAINT")) d.Name = c.Name();
            if (c.Accept("PRIMARY")) { c.Expect("KEY"); d.Kind = "PK"; }
            else if (c.Accept("UNIQUE")) d.Kind = "UQ";
            else if (c.Accept("FOREIGN")) { c.Expect("KEY"); d.Kind = "FK"; }
            else if (c.Is("REFERENCES") && col != null) d.Kind = "FK";
            else if (c.Accept("CHECK")) d.Kind = "CK";
            else if (c.Accept("DEFAULT")) d.Kind = "DF";
            else throw c.Syntax();
            switch (d.Kind)
            {
                case "PK":
                case "UQ":
                    if (c.Accept("CLUSTERED")) d.Clustered = true; else if (c.Accept("NONCLUSTERED")) d.Clustered = false;
                    if (col != null && !c.IsOp("(")) d.Keys.Add(new IndexKey { Column = col });
                    else d.Keys = KeyList(c);
                    while (true)
                    {
                        if (c.Is("WITH") && c.IsOp("(", 1)) { c.Next(); ParseIndexOptions(c, d.Options); continue; }
                        if (c.Accept("WITH")) { c.Expect("FILLFACTOR"); c.ExpectOp("="); d.Options.FillFactor = (byte)Convert.ToInt32(c.Next().Value); continue; }
                        if (c.Accept("ON")) { d.Space = ParseSpace(c); continue; }
                        break;
                    }
                    break;
                case "FK":
                    if (col != null && !c.IsOp("(")) d.Columns.Add(col); else if (c.IsOp("(")) d.Columns = NameList(c);
                    c.Expect("REFERENCES");
                    d.RefParts = c.MultiName();
                    if (c.IsOp("(")) d.RefColumns = NameList(c);
                    while (c.Is("ON") && (c.Is("DELETE", 1) || c.Is("UPDATE", 1)))
                    {
                        c.Next();
                        bool del = c.Next().Is("DELETE");
                        bool cascade = false;
                        if (c.Accept("CASCADE")) cascade = true;
                        else if (c.Accept("NO")) c.Expect("ACTION");
                        else if (c.Accept("SET")) { if (!c.Accept("NULL")) c.Expect("DEFAULT"); }
                        else throw c.Syntax();
                        if (del) d.DeleteCascade = cascade; else d.UpdateCascade = cascade;
                    }
                    if (c.Accept("NOT")) { c.Expect("FOR"); c.Expect("REPLICATION"); }
                    break;
                case "CK":
                    {
                        if (c.Accept("NOT")) { c.Expect("FOR"); c.Expect("REPLICATION"); }
                        c.ExpectOp("(");
                        int from = c.P;
                        ExprParser.Parse(c);
                        d.CheckText = "(" + c.Text(from, c.P) + ")";
                        c.ExpectOp(")");
                        break;
                    }
                case "DF":
                    {
                        int from = c.P;
                        ExprParser.Parse(c);
                        string text = c.Text(from, c.P);
                        d.DefaultText = text.StartsWith("(") && text.EndsWith(")") ? text : "(" + text + ")";
                        if (col != null) d.Columns.Add(col);
                        if (c.Accept("FOR")) d.Columns.Add(c.Name());
                        break;
                    }
            }
            return d;
        }

        static bool IsConstraintStart(Cursor c)
        {
            var t = c.Peek();
            return t.Kind == Tk.Word && (t.Is("CONSTRAINT") || t.Is("PRIMARY") || t.Is("UNIQUE") || t.Is("FOREIGN") || t.Is("CHECK") || t.Is("INDEX"));
        }

        static Column ParseColumn(Cursor c, List<ConstraintDef> cons)
        {
            var col = new Column { Name = c.Name() };
            if (c.Accept("AS"))
            {
                int from = c.P;
                ExprParser.Parse(c);
                string text = c.Text(from, c.P);
                col.ComputedText = text.StartsWith("(") && text.EndsWith(")") ? text : "(" + text + ")";
                if (c.Accept("PERSISTED")) { col.Persisted = true; }
            }
            else col.Type = TypeParser.Parse(c);
            bool explicitNull = false;
            while (!c.AtEnd && !c.IsOp(",") && !c.IsOp(")"))
            {
                if (c.Accept("NULL")) { col.Nullable = true; explicitNull = true; continue; }
                if (c.Is("NOT") && c.Is("NULL", 1)) { c.P += 2; col.Nullable = false; explicitNull = true; continue; }
                if (c.Is("NOT") && c.Is("FOR", 1)) { c.P += 3; continue; }
                if (c.Accept("IDENTITY"))
                {
                    col.Identity = true; col.Nullable = false;
                    if (c.AcceptOp("("))
                    {
                        col.Seed = Convert.ToDecimal(Eval.Value(ExprParser.Parse(c), new Ctx(null)), CultureInfo.InvariantCulture);
                        c.ExpectOp(",");
                        col.Increment = Convert.ToDecimal(Eval.Value(ExprParser.Parse(c), new Ctx(null)), CultureInfo.InvariantCulture);
                        c.ExpectOp(")");
                    }
                    continue;
                }
                if (c.Accept("COLLATE")) { var n = c.Name(); if (col.Type != null && col.Type.IsString) col.Type.Collation = n; continue; }
                if (c.Accept("ROWGUIDCOL")) { col.RowGuidCol = true; continue; }
                if (c.Accept("PERSISTED")) { col.Persisted = true; continue; }
                // SPARSE and FILESTREAM are accepted and not recorded. None of the rules SQL
                // Server ties to them is checked, such as FILESTREAM needing varbinary(max).
                if (c.Accept("SPARSE") || c.Accept("FILESTREAM")) continue;
                if (c.Is("CONSTRAINT") || c.Is("PRIMARY") || c.Is("UNIQUE") || c.Is("CHECK") || c.Is("DEFAULT") || c.Is("REFERENCES") || c.Is("FOREIGN"))
                {
                    var d = ParseConstraint(c, col.Name);
                    if (d.Kind == "PK") col.Nullable = explicitNull ? col.Nullable : false;
                    cons.Add(d);
                    continue;
                }
                throw c.Syntax();
            }
            return col;
        }

        static void CreateTable(Session s, Cursor c)
        {
            var db = Writable(s);
            var parts = c.MultiName();
            string schema, name;
            Names.Split(parts, "dbo", out schema, out name);
            var t = new Table { Schema = schema, Name = name, Created = DateTime.Now };
            t.Modified = t.Created;
            var cons = new List<ConstraintDef>();
            c.ExpectOp("(");
            while (true)
            {
                if (IsConstraintStart(c)) cons.Add(ParseConstraint(c, null));
                else
                {
                    var col = ParseColumn(c, cons);
                    col.Id = t.Columns.Count + 1;
                    t.Columns.Add(col);
                }
                if (c.AcceptOp(",")) { if (c.IsOp(")")) break; continue; }
                break;
            }
            c.ExpectOp(")");
            SpaceRef space = null;
            while (!c.AtEnd)
            {
                if (c.Accept("ON")) { space = ParseSpace(c); continue; }
                // The TEXTIMAGE_ON filegroup is read and thrown away without a check, while SQL
                // Server refuses a filegroup that does not exist.
                if (c.Accept("TEXTIMAGE_ON")) { c.Name(); continue; }
                // Table options in WITH (...) are skipped unread, so none is checked or applied,
                // unlike SQL Server, which validates and applies them.
                if (c.Is("WITH") && c.IsOp("(", 1)) { c.Next(); c.SkipParens(); continue; }
                throw c.Syntax();
            }
            var sch = db.Schemas.FirstOrDefault(x => string.Equals(x, schema, StringComparison.OrdinalIgnoreCase));
            if (sch == null) throw new SqlErr(2760, "The specified schema name \"" + schema + "\" either does not exist or you do not have permission to use it.");
            t.Schema = sch;
            if (db.ObjectExists(schema, name)) throw new SqlErr(2714, "There is already an object named '" + name + "' in the database.");
            if (t.Columns.Count == 0) throw new SqlErr(4926, "Table must have at least one column.");
            foreach (var g in t.Columns.GroupBy(x => x.Name, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1))
                throw new SqlErr(2705, "Column names in each table must be unique. Column name '" + g.Key + "' in table '" + Q(t) + "' is specified more than once.");
            foreach (var col in t.Columns.Where(x => x.ComputedText != null))
                col.Type = ComputedType(s, t, col);
            space = space ?? new SpaceRef { Space = "PRIMARY" };
            ResolveSpace(db, space, t, "table");
            t.Space = space.Space; t.PartCol = space.Column;
            t.ObjectId = db.NewObjectId();
            Rebucket(db, t);
            db.Tables.Add(t);
            try
            {
                foreach (var d in cons.Where(x => x.Kind == "PK")) AddConstraint(s, db, t, d, true);
                foreach (var d in cons.Where(x => x.Kind != "PK")) AddConstraint(s, db, t, d, true);
            }
            catch { db.Tables.Remove(t); throw; }
        }

        /// <summary>The type of a computed column, from its expression over the table's columns.</summary>
        static SqlType ComputedType(Session s, Table t, Column col)
        {
            var src = new Rowset();
            foreach (var x in t.Columns.Where(x => x.Type != null)) src.Col(x.Name, x.Type, x.Nullable);
            var cur = new Cursor(Lexer.Lex(col.ComputedText), col.ComputedText);
            var e = ExprParser.Parse(cur);
            var type = Eval.TypeOf(e, new Ctx(s, src)).Clone();
            if (type.IsString && type.Length >= 0) type.Length = Math.Max(type.Length, 1);
            return type;
        }

        static Index IndexFrom(ConstraintDef d, bool pk)
        {
            var ix = d.Options.Clone();
            ix.Name = d.Name; ix.PrimaryKey = pk; ix.UniqueConstraint = !pk; ix.Unique = true;
            ix.Keys = d.Keys;
            return ix;
        }

        static void AddConstraint(Session s, Db db, Table t, ConstraintDef d, bool check)
        {
            if (d.Name != null && db.ObjectExists(t.Schema, d.Name))
                throw new SqlErr(2714, "There is already an object named '" + d.Name + "' in the database.");
            switch (d.Kind)
            {
                case "PK":
                case "UQ":
                    {
                        bool pk = d.Kind == "PK";
                        var ix = IndexFrom(d, pk);
                        ix.Clustered = d.Clustered ?? (pk && t.Clustered == null);
                        if (ix.Name == null) ix.Name = SystemName(db, pk ? "PK" : "UQ", t.Name);
                        if (pk && t.PrimaryKey != null) throw new SqlErr(1779, "Table '" + t.Name + "' already has a primary key defined on it.");
                        foreach (var k in ix.Keys)
                        {
                            var col = t.Col(k.Column);
                            if (col == null) throw new SqlErr(1911, "Column name '" + k.Column + "' does not exist in the target table or view.");
                            if (pk && col.Nullable) throw new SqlErr(8111, "Cannot define PRIMARY KEY constraint on nullable column in table '" + t.Name + "'.");
                        }
                        ix.ObjectId = db.NewObjectId();
                        AddIndex(s, db, t, ix, d.Space);
                        break;
                    }
                case "FK":
                    {
                        string rs, rn;
                        Names.Split(d.RefParts, "dbo", out rs, out rn);
                        var rt = db.FindTable(rs, rn);
                        var name = d.Name ?? SystemName(db, "FK", t.Name);
                        if (rt == null) throw new SqlErr(1767, "Foreign key '" + name + "' references invalid table '" + string.Join(".", d.RefParts) + "'.");
                        var refCols = d.RefColumns;
                        if (refCols == null)
                        {
                            var pkx = rt.PrimaryKey;
                            if (pkx == null) throw new SqlErr(1773, "Foreign key '" + name + "' has implicit reference to object '" + rn + "' which does not have a primary key defined on it.");
                            refCols = pkx.Keys.Select(k => k.Column).ToList();
                        }
                        if (refCols.Count != d.Columns.Count) throw new SqlErr(8140, "More than one key specified in column level FOREIGN KEY constraint, table '" + t.Name + "'.");
                        foreach (var cn in d.Columns) if (t.Col(cn) == null) throw new SqlErr(1769, "Foreign key '" + name + "' references invalid column '" + cn + "' in referencing table '" + t.Name + "'.");
                        foreach (var cn in refCols) if (rt.Col(cn) == null) throw new SqlErr(1770, "Foreign key '" + name + "' references invalid column '" + cn + "' in referenced table '" + rt.Name + "'.");
                        var set = new HashSet<string>(refCols, StringComparer.OrdinalIgnoreCase);
                        if (!rt.Indexes.Any(i => i.Unique && !i.Disabled && i.Keys.Count == set.Count && i.Keys.All(k => set.Contains(k.Column))))
                            throw new SqlErr(1776, "There are no primary or candidate keys in the referenced table '" + Q(rt) + "' that match the referencing column list in the foreign key '" + name + "'.");
                        for (int i = 0; i < refCols.Count; i++)
                        {
                            var a = t.Col(d.Columns[i]); var b = rt.Col(refCols[i]);
                            if (!SameParamType(a.Type, b.Type) && !(a.Type.IsString && b.Type.IsString))
                                throw new SqlErr(1778, string.Format("Column '{0}.{1}' is not the same data type as referencing column '{2}.{3}' in foreign key '{4}'.", rt.Name, b.Name, t.Name, a.Name, name));
                        }
                        var fk = new ForeignKey
                        {
                            Name = name, ObjectId = db.NewObjectId(), Columns = d.Columns.Select(x => t.Col(x).Name).ToList(), RefSchema = rt.Schema, RefTable = rt.Name,
                            RefColumns = refCols.Select(x => rt.Col(x).Name).ToList(), DeleteCascade = d.DeleteCascade, UpdateCascade = d.UpdateCascade, Created = DateTime.Now,
                        };
                        if (check)
                        {
                            foreach (var row in t.AllRows)
                                if (!FkHolds(db, t, fk, row))
                                    throw new SqlErr(547, string.Format("The ALTER TABLE statement conflicted with the FOREIGN KEY constraint \"{0}\". The conflict occurred in database \"{1}\", table \"{2}\", column '{3}'.", fk.Name, db.Name, Q(rt), fk.RefColumns[0]));
                        }
                        else fk.NotTrusted = true;
                        t.ForeignKeys.Add(fk);
                        break;
                    }
                case "CK":
                    {
                        var ck = new Check { Name = d.Name ?? SystemName(db, "CK", t.Name), SystemNamed = d.Name == null, Definition = d.CheckText, Created = DateTime.Now };
                        var e = CheckExpr(ck);
                        var ctx = new Ctx(s, Catalog.TableRows(t, false));
                        Eval.TypeOf(e, ctx);
                        if (check)
                        {
                            foreach (var row in t.AllRows)
                            {
                                ctx.Row = row;
                                if (Eval.Truth(e, ctx) == false)
                                    throw new SqlErr(547, string.Format("The ALTER TABLE statement conflicted with the CHECK constraint \"{0}\". The conflict occurred in database \"{1}\", table \"{2}\".", ck.Name, db.Name, Q(t)));
                            }
                        }
                        else ck.NotTrusted = true;
                        ck.ObjectId = db.NewObjectId();
                        t.Checks.Add(ck);
                        break;
                    }
                case "DF":
                    {
                        var col = t.Col(d.Columns.FirstOrDefault() ?? "");
                        if (col == null) throw new SqlErr(1911, "Column name '" + d.Columns.FirstOrDefault() + "' does not exist in the target table or view.");
                        col.DefaultText = d.DefaultText;
                        t.Defaults.Add(new DefaultConstraint { Name = d.Name ?? SystemName(db, "DF", t.Name), ObjectId = db.NewObjectId(), Column = col.Name });
                        break;
                    }
            }
        }

        public static Expr CheckExpr(Check ck)
        {
            var cur = new Cursor(Lexer.Lex(ck.Definition), ck.Definition);
            var e = ExprParser.Parse(cur);
            if (!cur.AtEnd) throw cur.Syntax();
            return e;
        }

        public static bool FkHolds(Db db, Table t, ForeignKey fk, object[] row)
        {
            var vals = fk.Columns.Select(cn => row[t.ColumnIndex(cn)]).ToList();
            if (vals.Any(v => v == null)) return true;
            var rt = db.FindTable(fk.RefSchema, fk.RefTable);
            if (rt == null) return false;
            var idx = fk.RefColumns.Select(rt.ColumnIndex).ToList();
            return rt.AllRows.Any(r => idx.Select((ci, k) => r[ci] != null && Values.Compare(r[ci], vals[k]) == 0).All(b => b));
        }

        /// <summary>Adds an index (or PK / UQ constraint index) to a table, checking what SQL Server checks.</summary>
        static void AddIndex(Session s, Db db, Table t, Index ix, SpaceRef space)
        {
            if (t.Indexes.Any(i => string.Equals(i.Name, ix.Name, StringComparison.OrdinalIgnoreCase)))
                throw new SqlErr(1913, "The operation failed because an index or statistics with name '" + ix.Name + "' already exists on table '" + Q(t) + "'.");
            if (ix.Clustered && t.Clustered != null)
                throw new SqlErr(1902, "Cannot create more than one clustered index on table '" + Q(t) + "'. Drop the existing clustered index '" + t.Clustered.Name + "' before creating another.");
            foreach (var k in ix.Keys)
            {
                var col = t.Col(k.Column);
                if (col == null) throw new SqlErr(1911, "Column name '" + k.Column + "' does not exist in the target table or view.");
                k.Column = col.Name;
            }
            for (int i = 0; i < ix.Included.Count; i++)
            {
                var col = t.Col(ix.Included[i]);
                if (col == null) throw new SqlErr(1911, "Column name '" + ix.Included[i] + "' does not exist in the target table or view.");
                ix.Included[i] = col.Name;
            }
            if (space == null) space = new SpaceRef { Space = t.Space, Column = t.PartCol };
            else ResolveSpace(db, space, t, "index");
            ix.Space = space.Space; ix.PartCol = space.Column;
            if (ix.Unique && ix.PartCol != null && !ix.Keys.Any(k => string.Equals(k.Column, ix.PartCol, StringComparison.OrdinalIgnoreCase)))
                throw new SqlErr(1908, "Column '" + ix.PartCol + "' is partitioning column of the index '" + ix.Name + "'. Partition columns for a unique index must be a subset of the index key.");
            if (ix.Unique) CheckUnique(db, t, ix, t.AllRows.ToList(), true);
            ix.IndexId = ix.Clustered ? 1 : Math.Max(1, t.Indexes.Where(i => !i.Clustered).Select(i => i.IndexId).DefaultIfEmpty(1).Max()) + 1;
            ix.Created = DateTime.Now;
            t.Indexes.Add(ix);
            if (ix.Clustered)
            {
                t.Space = ix.Space; t.PartCol = ix.PartCol;
                Rebucket(db, t);
            }
        }

        static string KeyText(Table t, Index ix, object[] row)
        {
            return string.Join(", ", ix.Keys.Select(k => Values.ToText(row[t.ColumnIndex(k.Column)])));
        }

        /// <summary>Duplicate keys among rows (creating: error 1505; inserting: 2627 / 2601).</summary>
        public static void CheckUnique(Db db, Table t, Index ix, List<object[]> rows, bool creating, List<object[]> existing = null)
        {
            var idx = ix.Keys.Select(k => t.ColumnIndex(k.Column)).ToArray();
            Func<object[], string> key = r => string.Join("\u0002", idx.Select(i => Values.Key(r[i])));
            var seen = new HashSet<string>();
            if (existing != null) foreach (var r in existing) seen.Add(key(r));
            foreach (var r in rows)
            {
                if (seen.Add(key(r))) continue;
                string v = KeyText(t, ix, r);
                if (creating)
                    throw new SqlErr(1505, string.Format("The CREATE UNIQUE INDEX statement terminated because a duplicate key was found for the object name '{0}' and the index name '{1}'. The duplicate key value is ({2}).", Q(t), ix.Name, v));
                if (ix.IsConstraint)
                    throw new SqlErr(2627, string.Format("Violation of {0} constraint '{1}'. Cannot insert duplicate key in object '{2}'. The duplicate key value is ({3}).", ix.PrimaryKey ? "PRIMARY KEY" : "UNIQUE KEY", ix.Name, Q(t), v));
                throw new SqlErr(2601, string.Format("Cannot insert duplicate key row in object '{0}' with unique index '{1}'. The duplicate key value is ({2}).", Q(t), ix.Name, v));
            }
        }

        static void CreateIndex(Session s, Cursor c)
        {
            var db = Writable(s);
            var ix = new Index();
            if (c.Accept("UNIQUE")) ix.Unique = true;
            if (c.Accept("CLUSTERED")) ix.Clustered = true; else c.Accept("NONCLUSTERED");
            c.Expect("INDEX");
            ix.Name = c.Name();
            c.Expect("ON");
            var t = TableOf(s, c.MultiName());
            ix.Keys = KeyList(c);
            SpaceRef space = null;
            while (!c.AtEnd)
            {
                if (c.Accept("INCLUDE")) { ix.Included = NameList(c); continue; }
                if (c.Accept("WITH")) { ParseIndexOptions(c, ix); continue; }
                if (c.Accept("ON")) { space = ParseSpace(c); continue; }
                // A filtered index (CREATE INDEX ... WHERE) is refused as not handled, unlike SQL
                // Server, which supports it.
                if (c.Accept("WHERE")) throw NotHandled(c);
                throw c.Syntax();
            }
            AddIndex(s, db, t, ix, space);
        }

        static void CreateTrigger(Session s, Cursor c)
        {
            var db = Writable(s);
            int start = 0;
            if (c.Accept("OR")) c.Expect("ALTER");
            c.Expect("TRIGGER");
            var parts = c.MultiName();
            c.Expect("ON");
            var tparts = c.MultiName();
            var t = db.FindTable(tparts.Count > 1 ? tparts[tparts.Count - 2] : "dbo", tparts[tparts.Count - 1]);
            if (t == null) throw new SqlErr(8197, "The object '" + string.Join(".", tparts) + "' does not exist or is invalid for this operation.");
            string schema, name;
            Names.Split(parts, t.Schema, out schema, out name);
            // The trigger body is kept as text and only the presence of an AS token is checked.
            // SQL Server parses the body and rejects a syntax error in it.
            if (!c.T.Any(x => x.Is("AS"))) throw c.Syntax();
            if (db.ObjectExists(t.Schema, name)) throw new SqlErr(2714, "There is already an object named '" + name + "' in the database.");
            t.Triggers.Add(new Trigger { Name = name, ObjectId = db.NewObjectId(), Definition = c.Text(start, c.T.Count), Created = DateTime.Now });
            c.P = c.T.Count;
        }

        // ---------------------------------------------------------------- DROP

        static void Drop(Session s, Cursor c)
        {
            c.Expect("DROP");
            var db = Writable(s);
            if (c.Accept("TABLE"))
            {
                bool ifExists = c.Is("IF") && c.Is("EXISTS", 1) && (c.P += 2) > 0;
                do
                {
                    var parts = c.MultiName();
                    string schema, name;
                    Names.Split(parts, "dbo", out schema, out name);
                    var t = db.FindTable(schema, name);
                    if (t == null)
                    {
                        if (ifExists) continue;
                        throw new SqlErr(3701, "Cannot drop the table '" + string.Join(".", parts) + "', because it does not exist or you do not have permission.");
                    }
                    var refBy = db.Tables.Where(o => o != t).SelectMany(o => o.ForeignKeys.Select(f => new { T = o, F = f }))
                        .FirstOrDefault(x => string.Equals(x.F.RefSchema, t.Schema, StringComparison.OrdinalIgnoreCase) && string.Equals(x.F.RefTable, t.Name, StringComparison.OrdinalIgnoreCase));
                    if (refBy != null) throw new SqlErr(3726, "Could not drop object '" + Q(t) + "' because it is referenced by a FOREIGN KEY constraint.");
                    db.Tables.Remove(t);
                } while (c.AcceptOp(","));
                return;
            }
            if (c.Accept("INDEX"))
            {
                var parts = c.MultiName();
                Table t; string name;
                if (c.Accept("ON")) { t = TableOf(s, c.MultiName()); name = parts[parts.Count - 1]; }
                else
                {
                    if (parts.Count < 2) throw c.Syntax();
                    name = parts[parts.Count - 1];
                    t = db.FindTable(parts.Count > 2 ? parts[parts.Count - 3] : "dbo", parts[parts.Count - 2]);
                    if (t == null) throw new SqlErr(3701, "Cannot drop the index '" + string.Join(".", parts) + "', because it does not exist or you do not have permission.");
                }
                var ix = t.Indexes.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
                if (ix == null) throw new SqlErr(3701, "Cannot drop the index '" + Q(t) + "." + name + "', because it does not exist or you do not have permission.");
                if (ix.IsConstraint) throw new SqlErr(3723, "An explicit DROP INDEX is not allowed on index '" + Q(t) + "." + ix.Name + "'. It is being used for " + (ix.PrimaryKey ? "PRIMARY KEY" : "UNIQUE KEY") + " constraint enforcement.");
                t.Indexes.Remove(ix);
                return;
            }
            if (c.Accept("PARTITION"))
            {
                if (c.Accept("FUNCTION"))
                {
                    var name = c.Name();
                    var f = db.FindFunction(name);
                    if (f == null) throw new SqlErr(3701, "Cannot drop the partition function '" + name + "', because it does not exist or you do not have permission.");
                    if (db.Schemes.Any(p => p.Function == f.Name)) throw new SqlErr(7706, "Partition function '" + f.Name + "' is being used by one or more partition schemes.");
                    db.Functions.Remove(f);
                    return;
                }
                if (c.Accept("SCHEME"))
                {
                    var name = c.Name();
                    var p = db.FindScheme(name);
                    if (p == null) throw new SqlErr(3701, "Cannot drop the partition scheme '" + name + "', because it does not exist or you do not have permission.");
                    if (db.Tables.Any(t => t.Space == p.Name || t.Indexes.Any(i => i.Space == p.Name)))
                        throw new SqlErr(7717, "The partition scheme \"" + p.Name + "\" is currently being used to partition one or more tables.");
                    db.Schemes.Remove(p);
                    return;
                }
                throw c.Syntax();
            }
            if (c.Accept("TRIGGER"))
            {
                var parts = c.MultiName();
                string schema, name;
                Names.Split(parts, "dbo", out schema, out name);
                // The schema part of the trigger name is not used: the first trigger of that name
                // on any table is dropped. SQL Server looks the name up only within the given or
                // default schema.
                foreach (var t in db.Tables)
                {
                    var g = t.Triggers.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (g != null) { t.Triggers.Remove(g); return; }
                }
                throw new SqlErr(3701, "Cannot drop the trigger '" + string.Join(".", parts) + "', because it does not exist or you do not have permission.");
            }
            throw NotHandled(c);
        }
    }
}
