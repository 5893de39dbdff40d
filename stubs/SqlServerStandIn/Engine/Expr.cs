// Stand-in for SQL Server (not the real product): expressions (WHERE, CHECK, computed columns,
// DELETE conditions) and the single-source SELECT of the stand-in server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SqlServerStandIn.Engine
{
    /// <summary>
    /// Parses expressions and single-source SELECT statements into Expr and Select trees by
    /// recursive descent over a Cursor, then runs them. Eval computes values and three-valued truth
    /// against the current row a Ctx holds. SelectRunner filters, projects, aggregates, sorts,
    /// de-duplicates and limits the rows of one Rowset, or writes item values into session
    /// variables. The parser sets Select.Join for joins, grouping and UNION, and the runner refuses
    /// any query with that flag.
    /// </summary>
    public abstract class Expr { }
    public sealed class Lit : Expr { public object V; public SqlType Type; }
    public sealed class ColRef : Expr { public string Name; }
    public sealed class VarRef : Expr { public string Name; }
    public sealed class Unary : Expr { public string Op; public Expr E; }
    public sealed class Binary : Expr { public string Op; public Expr L, R; }
    public sealed class IsNullE : Expr { public Expr E; public bool Not; }
    public sealed class BetweenE : Expr { public Expr E, Lo, Hi; public bool Not; }
    public sealed class InE : Expr { public Expr E; public List<Expr> List; public bool Not; }
    public sealed class Call : Expr { public string Name; public List<Expr> Args = new List<Expr>(); public bool Star; }
    public sealed class ExistsE : Expr { public Select Q; }
    public sealed class ConvertE : Expr { public SqlType T; public Expr E; }

    /// <summary>Columns and rows: a table, a catalog view or a result.</summary>
    public sealed class Rowset
    {
        public readonly List<string> Names = new List<string>();
        public readonly List<SqlType> Types = new List<SqlType>();
        public readonly List<bool> Nullable = new List<bool>();
        public List<object[]> Rows = new List<object[]>();
        public Rowset Col(string name, string type, bool nullable = true) { return Col(name, TypeOf(type), nullable); }
        public Rowset Col(string name, SqlType type, bool nullable = true) { Names.Add(name); Types.Add(type); Nullable.Add(nullable); return this; }
        public void Add(params object[] row) { Rows.Add(row); }
        public int Find(string name) { return Names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)); }

        /// <summary>"nvarchar(128)", "int", "char(2)", "decimal(38,0)".</summary>
        public static SqlType TypeOf(string spec)
        {
            int p = spec.IndexOf('(');
            if (p < 0) return SqlType.Of(spec);
            var nums = spec.Substring(p + 1, spec.Length - p - 2).Split(',');
            Func<string, int> num = x => x.Trim() == "max" ? -1 : int.Parse(x, CultureInfo.InvariantCulture);
            return SqlType.Make(spec.Substring(0, p), num(nums[0]), nums.Length > 1 ? num(nums[1]) : (int?)null);
        }

        public ResultSet ToResult()
        {
            var r = new ResultSet();
            for (int i = 0; i < Names.Count; i++) r.Columns.Add(Types[i].ToColumnInfo(Names[i], Nullable[i]));
            foreach (var row in Rows) r.Rows.Add(row.Select(v => v ?? (object)DBNull.Value).ToArray());
            return r;
        }
    }

    public sealed class SelItem { public Expr E; public string Alias; public string Assign; public bool Star; }
    public sealed class OrderItem { public Expr E; public bool Desc; }

    /// <summary>SELECT [TOP n] items [FROM one source] [WHERE] [ORDER BY].</summary>
    public sealed class Select
    {
        public int? Top;
        public bool Distinct;
        public List<SelItem> Items = new List<SelItem>();
        public List<string> From;          // multi-part name, or a table-valued function name
        public bool FromFunction;
        public bool Join;
        public Expr Where;
        public List<OrderItem> OrderBy = new List<OrderItem>();
    }

    /// <summary>What an expression can see: the session, and the current row of a source.</summary>
    public sealed class Ctx
    {
        public Session S;
        public Rowset Src;
        public object[] Row;
        public List<object[]> Group;
        public Ctx(Session s, Rowset src = null, object[] row = null) { S = s; Src = src; Row = row; }
    }

    public static class ExprParser
    {
        public static Expr Parse(Cursor c) { return Or(c); }

        static Expr Or(Cursor c)
        {
            var l = And(c);
            while (c.Accept("OR")) l = new Binary { Op = "OR", L = l, R = And(c) };
            return l;
        }
        static Expr And(Cursor c)
        {
            var l = Not(c);
            while (c.Accept("AND")) l = new Binary { Op = "AND", L = l, R = Not(c) };
            return l;
        }
        static Expr Not(Cursor c)
        {
            if (c.Accept("NOT")) return new Unary { Op = "NOT", E = Not(c) };
            return Cmp(c);
        }
        static readonly string[] CmpOps = { "=", "<>", "!=", "<", "<=", ">", ">=", "!<", "!>" };
        static Expr Cmp(Cursor c)
        {
            var l = Add(c);
            var t = c.Peek();
            if (t.Kind == Tk.Op && CmpOps.Contains(t.Text))
            {
                c.Next();
                string op = t.Text == "!=" ? "<>" : t.Text == "!<" ? ">=" : t.Text == "!>" ? "<=" : t.Text;
                return new Binary { Op = op, L = l, R = Add(c) };
            }
            if (c.Is("IS"))
            {
                c.Next(); bool not = c.Accept("NOT"); c.Expect("NULL");
                return new IsNullE { E = l, Not = not };
            }
            bool neg = false;
            if (c.Is("NOT") && (c.Is("BETWEEN", 1) || c.Is("IN", 1) || c.Is("LIKE", 1))) { c.Next(); neg = true; }
            if (c.Accept("BETWEEN"))
            {
                var lo = Add(c); c.Expect("AND"); var hi = Add(c);
                return new BetweenE { E = l, Lo = lo, Hi = hi, Not = neg };
            }
            if (c.Accept("IN"))
            {
                c.ExpectOp("(");
                var list = new List<Expr> { Parse(c) };
                while (c.AcceptOp(",")) list.Add(Parse(c));
                c.ExpectOp(")");
                return new InE { E = l, List = list, Not = neg };
            }
            if (c.Accept("LIKE"))
            {
                var r = Add(c);
                Expr e = new Call { Name = "like", Args = { l, r } };
                return neg ? new Unary { Op = "NOT", E = e } : e;
            }
            return l;
        }
        static Expr Add(Cursor c)
        {
            var l = Mul(c);
            while (c.IsOp("+") || c.IsOp("-")) { var op = c.Next().Text; l = new Binary { Op = op, L = l, R = Mul(c) }; }
            return l;
        }
        static Expr Mul(Cursor c)
        {
            var l = Un(c);
            while (c.IsOp("*") || c.IsOp("/") || c.IsOp("%")) { var op = c.Next().Text; l = new Binary { Op = op, L = l, R = Un(c) }; }
            return l;
        }
        static Expr Un(Cursor c)
        {
            if (c.IsOp("-") || c.IsOp("+"))
            {
                var op = c.Next().Text;
                var e = Un(c);
                var lit = e as Lit;
                if (op == "-" && lit != null && lit.V != null && Values.IsNumeric(lit.V)) return Literal(Negate(lit.V), lit.Type);
                return op == "-" ? new Unary { Op = "-", E = e } : e;
            }
            return Primary(c);
        }

        static object Negate(object v)
        {
            if (v is int) return (int)v == int.MinValue ? (object)(-(long)(int)v) : -(int)v;
            if (v is long) return -(long)v;
            if (v is decimal) { var d = -(decimal)v; if (d == int.MinValue) return int.MinValue; return d; }
            if (v is double) return -(double)v;
            return v;
        }

        static Lit Literal(object v, SqlType t) { return new Lit { V = v, Type = t }; }

        public static Lit LiteralOf(Token t)
        {
            switch (t.Kind)
            {
                case Tk.Num:
                    if (t.Value is int) return Literal(t.Value, SqlType.Of("int"));
                    if (t.Value is double) return Literal(t.Value, SqlType.Of("float"));
                    {
                        var d = (decimal)t.Value;
                        string digits = t.Text.Replace(".", "").TrimStart('0');
                        int scale = t.Text.Contains(".") ? t.Text.Length - t.Text.IndexOf('.') - 1 : 0;
                        int prec = Math.Max(Math.Max(digits.Length, scale), 1);
                        return Literal(d, SqlType.Make("numeric", Math.Min(prec, 38), scale));
                    }
                case Tk.Str:
                    return Literal(t.Text, SqlType.Make(t.Unicode ? "nvarchar" : "varchar", Math.Max(t.Text.Length, 1), null));
                case Tk.Bin:
                    return Literal(t.Value, SqlType.Make("varbinary", Math.Max(((byte[])t.Value).Length, 1), null));
            }
            return null;
        }

        static Expr Primary(Cursor c)
        {
            var t = c.Peek();
            if (t.IsOp("("))
            {
                c.Next();
                var e = Parse(c);
                c.ExpectOp(")");
                return e;
            }
            if (t.Kind == Tk.Num || t.Kind == Tk.Str || t.Kind == Tk.Bin) { c.Next(); return LiteralOf(t); }
            if (t.Kind == Tk.Var) { c.Next(); return new VarRef { Name = t.Text }; }
            if (t.Is("NULL")) { c.Next(); return Literal(null, SqlType.Of("int")); }
            if (t.Is("EXISTS"))
            {
                c.Next(); c.ExpectOp("(");
                var q = SelectParser.Parse(c);
                c.ExpectOp(")");
                return new ExistsE { Q = q };
            }
            if (t.Is("CAST"))
            {
                c.Next(); c.ExpectOp("(");
                var e = Parse(c); c.Expect("AS"); var ty = TypeParser.Parse(c);
                c.ExpectOp(")");
                return new ConvertE { T = ty, E = e };
            }
            if (t.Is("CONVERT"))
            {
                c.Next(); c.ExpectOp("(");
                var ty = TypeParser.Parse(c); c.ExpectOp(","); var e = Parse(c);
                // The optional style argument is parsed and dropped, so CONVERT here never formats
                // by style as SQL Server does.
                if (c.AcceptOp(",")) Parse(c);
                c.ExpectOp(")");
                return new ConvertE { T = ty, E = e };
            }
            if (t.IsName)
            {
                if (c.IsOp("(", 1) && t.Kind == Tk.Word)
                {
                    c.Next(); c.Next();
                    var call = new Call { Name = t.Text.ToLowerInvariant() };
                    if (c.IsOp("*")) { c.Next(); call.Star = true; }
                    else if (!c.IsOp(")"))
                    {
                        call.Args.Add(Parse(c));
                        while (c.AcceptOp(",")) call.Args.Add(Parse(c));
                    }
                    c.ExpectOp(")");
                    return call;
                }
                var parts = c.MultiName();
                // Only the last part of a qualified name is kept, so a table or alias prefix goes
                // unchecked here, whereas SQL Server resolves and validates it.
                return new ColRef { Name = parts[parts.Count - 1] };
            }
            throw c.Syntax();
        }
    }

    public static class TypeParser
    {
        public static SqlType Parse(Cursor c)
        {
            var parts = c.MultiName();
            string name = parts[parts.Count - 1];
            int? a = null, b = null;
            if (c.AcceptOp("("))
            {
                if (c.Accept("max")) a = -1;
                else a = Convert.ToInt32(c.Next().Value, CultureInfo.InvariantCulture);
                if (c.AcceptOp(",")) b = Convert.ToInt32(c.Next().Value, CultureInfo.InvariantCulture);
                c.ExpectOp(")");
            }
            var t = SqlType.Make(name, a, b);
            if (c.Accept("COLLATE") && t.IsString) t.Collation = c.Name();
            return t;
        }
    }

    public static class SelectParser
    {
        static readonly HashSet<string> Stop = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "FROM", "WHERE", "ORDER", "GROUP", "HAVING", "UNION", "INTO", "AS", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "JOIN", "ON", "WITH", "OPTION" };

        public static Select Parse(Cursor c)
        {
            c.Expect("SELECT");
            var q = new Select();
            if (c.Accept("DISTINCT")) q.Distinct = true;
            if (c.Accept("TOP"))
            {
                bool par = c.AcceptOp("(");
                q.Top = Convert.ToInt32(c.Next().Value, CultureInfo.InvariantCulture);
                if (par) c.ExpectOp(")");
            }
            do
            {
                var it = new SelItem();
                if (c.IsOp("*")) { c.Next(); it.Star = true; }
                else if (c.Peek().IsName && c.IsOp(".", 1) && c.IsOp("*", 2)) { c.P += 3; it.Star = true; }
                else
                {
                    if (c.Peek().Kind == Tk.Var && c.IsOp("=", 1)) { it.Assign = c.Next().Text; c.Next(); }
                    int from = c.P;
                    it.E = ExprParser.Parse(c);
                    if (c.Accept("AS")) it.Alias = AliasName(c);
                    else if ((c.Peek().Kind == Tk.QName || (c.Peek().Kind == Tk.Word && !Stop.Contains(c.Peek().Text))) && !c.IsOp(",")) it.Alias = AliasName(c);
                    if (it.Alias == null && it.E is ColRef) it.Alias = ((ColRef)it.E).Name;
                }
                q.Items.Add(it);
            } while (c.AcceptOp(","));
            if (c.Accept("FROM"))
            {
                if (c.AcceptOp("::")) { q.From = new List<string> { c.Name() }; q.FromFunction = true; c.SkipParens(); }
                else
                {
                    q.From = c.MultiName();
                    if (c.IsOp("(")) { q.FromFunction = true; c.SkipParens(); }
                }
                if (c.Accept("AS")) c.Name();
                else if (c.Peek().IsName && !Stop.Contains(c.Peek().Text) && !c.Is("WHERE") && !c.Is("ORDER")) c.Name();
                // Table hints in WITH (...) are skipped with no effect, while SQL Server applies
                // them.
                if (c.Is("WITH") && c.IsOp("(", 1)) { c.Next(); c.SkipParens(); }
                if (c.Is("INNER") || c.Is("LEFT") || c.Is("RIGHT") || c.Is("JOIN") || c.Is("CROSS") || c.Is("FULL") || c.IsOp(","))
                {
                    q.Join = true;
                    return q;
                }
            }
            if (c.Accept("WHERE")) q.Where = ExprParser.Parse(c);
            if (c.Is("GROUP") || c.Is("HAVING") || c.Is("UNION")) { q.Join = true; return q; }
            if (c.Accept("ORDER"))
            {
                c.Expect("BY");
                do
                {
                    var o = new OrderItem { E = ExprParser.Parse(c) };
                    if (c.Accept("DESC")) o.Desc = true; else c.Accept("ASC");
                    q.OrderBy.Add(o);
                } while (c.AcceptOp(","));
            }
            return q;
        }

        static string AliasName(Cursor c)
        {
            var t = c.Next();
            if (t.IsName || t.Kind == Tk.Str) return t.Text;
            c.P--; throw c.Syntax();
        }
    }

    /// <summary>Evaluates expressions with SQL's three-valued logic (null = unknown).</summary>
    public static class Eval
    {
        public static object Value(Expr e, Ctx x)
        {
            switch (e)
            {
                case Lit l: return l.V;
                case ColRef c:
                    {
                        int i = ColIndex(c, x);
                        if (x.Row == null) return null;
                        return x.Row[i];
                    }
                case VarRef v: return x.S.GetVar(v.Name);
                case Unary u:
                    if (u.Op == "NOT") { var b = Truth(u.E, x); return b.HasValue ? (object)!b.Value : null; }
                    {
                        var v = Value(u.E, x);
                        if (v == null) return null;
                        return Arith("-", 0, v);
                    }
                case Binary b:
                    switch (b.Op)
                    {
                        case "AND":
                        case "OR":
                        case "=":
                        case "<>":
                        case "<":
                        case "<=":
                        case ">":
                        case ">=":
                            { var r = Truth(e, x); return r.HasValue ? (object)r.Value : null; }
                    }
                    {
                        var l = Value(b.L, x); var r = Value(b.R, x);
                        if (l == null || r == null) return null;
                        return Arith(b.Op, l, r);
                    }
                case IsNullE _:
                case BetweenE _:
                case InE _:
                case ExistsE _:
                    return Truth(e, x);
                case ConvertE cv: return cv.T.Convert(Value(cv.E, x));
                case Call f: return Functions.Call(f, x);
            }
            throw new SqlErr(50000, "The SQL Server stand-in cannot evaluate this expression.");
        }

        public static bool? Truth(Expr e, Ctx x)
        {
            switch (e)
            {
                case Binary b when b.Op == "AND":
                    {
                        var l = Truth(b.L, x); if (l == false) return false;
                        var r = Truth(b.R, x); if (r == false) return false;
                        return l == true && r == true ? true : (bool?)null;
                    }
                case Binary b when b.Op == "OR":
                    {
                        var l = Truth(b.L, x); if (l == true) return true;
                        var r = Truth(b.R, x); if (r == true) return true;
                        return l == false && r == false ? false : (bool?)null;
                    }
                case Binary b when b.Op == "=" || b.Op == "<>" || b.Op == "<" || b.Op == "<=" || b.Op == ">" || b.Op == ">=":
                    {
                        var l = Value(b.L, x); var r = Value(b.R, x);
                        if (l == null || r == null) return null;
                        int c = Values.Compare(l, r);
                        switch (b.Op)
                        {
                            case "=": return c == 0;
                            case "<>": return c != 0;
                            case "<": return c < 0;
                            case "<=": return c <= 0;
                            case ">": return c > 0;
                            default: return c >= 0;
                        }
                    }
                case Unary u when u.Op == "NOT": { var v = Truth(u.E, x); return v.HasValue ? !v.Value : (bool?)null; }
                case IsNullE n: return (Value(n.E, x) == null) != n.Not;
                case BetweenE bt:
                    {
                        var v = Value(bt.E, x); var lo = Value(bt.Lo, x); var hi = Value(bt.Hi, x);
                        bool? a = v == null || lo == null ? (bool?)null : Values.Compare(v, lo) >= 0;
                        bool? c = v == null || hi == null ? (bool?)null : Values.Compare(v, hi) <= 0;
                        bool? r = a == false || c == false ? false : a == true && c == true ? true : (bool?)null;
                        return bt.Not && r.HasValue ? !r.Value : r;
                    }
                case InE inE:
                    {
                        var v = Value(inE.E, x);
                        if (v == null) return null;
                        bool unknown = false;
                        foreach (var item in inE.List)
                        {
                            var w = Value(item, x);
                            if (w == null) { unknown = true; continue; }
                            if (Values.Compare(v, w) == 0) return !inE.Not;
                        }
                        return unknown ? (bool?)null : inE.Not;
                    }
                // The subquery gets a fresh context with only the session, so it cannot see the
                // outer row. SQL Server allows correlated EXISTS, but here an outer column gives
                // error 207 unless the inner source has a column of that name.
                case ExistsE ex: return SelectRunner.Rows(ex.Q, x.S).Rows.Count > 0;
            }
            var o = Value(e, x);
            if (o == null) return null;
            if (o is bool) return (bool)o;
            throw new SqlErr(4145, "An expression of non-boolean type specified in a context where a condition is expected.");
        }

        static object Arith(string op, object l, object r)
        {
            if (l is string || r is string)
            {
                if (op == "+" && l is string && r is string) return (string)l + (string)r;
            }
            // A string beside a number, or strings with - * / %, fail here with 8117. SQL Server
            // first tries an implicit conversion of the string, so '1' + 1 gives 2 there.
            if (!Values.IsNumeric(l) || !Values.IsNumeric(r))
                throw new SqlErr(8117, string.Format("Operand data type {0} is invalid for {1} operator.", Values.TypeName(Values.IsNumeric(l) ? r : l), op));
            if (l is bool) l = (bool)l ? 1 : 0;
            if (r is bool) r = (bool)r ? 1 : 0;
            if (l is double || l is float || r is double || r is float)
            {
                double a = Convert.ToDouble(l), b = Convert.ToDouble(r);
                // Modulo on float is computed here, while SQL Server rejects % on float operands
                // with a type error.
                switch (op) { case "+": return a + b; case "-": return a - b; case "*": return a * b; case "/": if (b == 0) throw DivZero(); return a / b; default: return a % b; }
            }
            if (l is decimal || r is decimal)
            {
                decimal a = Convert.ToDecimal(l), b = Convert.ToDecimal(r);
                switch (op) { case "+": return a + b; case "-": return a - b; case "*": return a * b; case "/": if (b == 0) throw DivZero(); return a / b; default: if (b == 0) throw DivZero(); return a % b; }
            }
            {
                long a = Convert.ToInt64(l), b = Convert.ToInt64(r), v;
                switch (op) { case "+": v = a + b; break; case "-": v = a - b; break; case "*": v = a * b; break; case "/": if (b == 0) throw DivZero(); v = a / b; break; default: if (b == 0) throw DivZero(); v = a % b; break; }
                // The long arithmetic above is unchecked, so a bigint result that leaves its range
                // wraps silently here, whereas SQL Server raises an overflow error. Only int
                // results are range-checked.
                if (l is long || r is long) return v;
                if (v > int.MaxValue || v < int.MinValue) throw new SqlErr(8115, "Arithmetic overflow error converting expression to data type int.");
                return (int)v;
            }
        }
        static SqlErr DivZero() { return new SqlErr(8134, "Divide by zero error encountered."); }

        /// <summary>The column's position in the current source; error 207 when it has none.</summary>
        static int ColIndex(ColRef c, Ctx x)
        {
            int i = x.Src == null ? -1 : x.Src.Find(c.Name);
            if (i < 0) throw new SqlErr(207, "Invalid column name '" + c.Name + "'.");
            return i;
        }

        /// <summary>The static type of an expression (for result metadata).</summary>
        public static SqlType TypeOf(Expr e, Ctx x)
        {
            switch (e)
            {
                case Lit l: return l.Type;
                case ColRef c: return x.Src.Types[ColIndex(c, x)];
                case VarRef v: return x.S.VarType(v.Name);
                case Unary u: return u.Op == "NOT" ? SqlType.Of("bit") : TypeOf(u.E, x);
                case Binary b:
                    if (b.Op == "+" || b.Op == "-" || b.Op == "*" || b.Op == "/" || b.Op == "%")
                    {
                        var l = TypeOf(b.L, x); var r = TypeOf(b.R, x);
                        var t = Rank(l) >= Rank(r) ? l : r;
                        if (t.Name != "decimal" && t.Name != "numeric") return t;
                        // decimal result precision and scale, as SQL Server derives them
                        int p1 = Prec(l), s1 = l.IsDecimal ? l.Scale : 0, p2 = Prec(r), s2 = r.IsDecimal ? r.Scale : 0, p, sc;
                        if (b.Op == "*") { p = p1 + p2 + 1; sc = s1 + s2; }
                        else if (b.Op == "/") { sc = Math.Max(6, s1 + p2 + 1); p = p1 - s1 + s2 + sc; }
                        else { sc = Math.Max(s1, s2); p = Math.Max(p1 - s1, p2 - s2) + sc + 1; }
                        // Precision over 38 is only clamped here, with the scale kept. For
                        // decimal(38,10) * decimal(38,10) this gives decimal(38,20), where SQL
                        // Server lowers the scale to fit, down to no less than 6.
                        return SqlType.Make(t.Name, Math.Min(38, p), Math.Min(sc, Math.Min(38, p)));
                    }
                    return SqlType.Of("bit");
                case ConvertE cv: return cv.T;
                case Call f: return Functions.TypeOf(f, x);
            }
            return SqlType.Of("bit");
        }

        static int Prec(SqlType t)
        {
            switch (t.Name) { case "tinyint": return 3; case "smallint": return 5; case "int": return 10; case "bigint": return 19; case "bit": return 1; }
            return t.Precision;
        }

        static int Rank(SqlType t)
        {
            switch (t.Name)
            {
                case "float": return 10;
                case "real": return 9;
                case "decimal": case "numeric": return 8;
                case "money": return 7;
                case "smallmoney": return 6;
                case "bigint": return 5;
                case "int": return 4;
                case "smallint": return 3;
                case "tinyint": return 2;
                case "bit": return 1;
            }
            return 0;
        }

        public static bool HasAggregate(Expr e)
        {
            switch (e)
            {
                case Call f: return Functions.IsAggregate(f.Name) || f.Args.Any(HasAggregate);
                case Unary u: return HasAggregate(u.E);
                case Binary b: return HasAggregate(b.L) || HasAggregate(b.R);
                case ConvertE cv: return HasAggregate(cv.E);
                case IsNullE n: return HasAggregate(n.E);
            }
            return false;
        }
    }

    /// <summary>Runs a generic SELECT over one source.</summary>
    public static class SelectRunner
    {
        /// <summary>The rows of a SELECT (columns typed), or variable assignments (no rows returned).</summary>
        public static Rowset Rows(Select q, Session s)
        {
            if (q.Join) throw new SqlErr(50000, "The SQL Server stand-in does not handle this query (a join or grouping over these sources).");
            Rowset src;
            if (q.From == null) { src = new Rowset(); src.Rows.Add(new object[0]); }
            else src = Catalog.Source(s, q.From, q.FromFunction);
            var ctx = new Ctx(s, src);
            var rows = src.Rows;
            if (q.Where != null)
            {
                var kept = new List<object[]>();
                foreach (var r in rows) { ctx.Row = r; if (Eval.Truth(q.Where, ctx) == true) kept.Add(r); }
                rows = kept;
            }
            // output columns
            var outp = new Rowset();
            var exprs = new List<Expr>();
            var assigns = new List<string>();
            foreach (var it in q.Items)
            {
                if (it.Star)
                {
                    for (int i = 0; i < src.Names.Count; i++)
                    {
                        outp.Col(src.Names[i], src.Types[i], src.Nullable[i]);
                        exprs.Add(new ColRef { Name = src.Names[i] }); assigns.Add(null);
                    }
                    continue;
                }
                ctx.Row = null;
                var t = Eval.TypeOf(it.E, ctx);
                bool nullable = true;
                if (it.E is ColRef) nullable = src.Nullable[src.Find(((ColRef)it.E).Name)];
                outp.Col(it.Alias ?? "", t, nullable);
                exprs.Add(it.E); assigns.Add(it.Assign);
            }
            bool agg = exprs.Any(Eval.HasAggregate);
            if (agg)
            {
                // Non-aggregated items beside an aggregate take their value from the first kept
                // row, or null when there is none, where SQL Server raises error 8120. ORDER BY,
                // DISTINCT and TOP are not applied on this path.
                ctx.Group = rows; ctx.Row = rows.Count > 0 ? rows[0] : null;
                outp.Rows.Add(exprs.Select(e => Eval.Value(e, ctx)).ToArray());
            }
            else
            {
                if (q.OrderBy.Count > 0)
                {
                    var keyed = rows.Select(r => { ctx.Row = r; return new { R = r, K = q.OrderBy.Select(o => OrderValue(o.E, q, ctx)).ToArray() }; }).ToList();
                    keyed.Sort((a, b) =>
                    {
                        for (int i = 0; i < q.OrderBy.Count; i++)
                        {
                            object x = a.K[i], y = b.K[i];
                            int c = x == null ? (y == null ? 0 : -1) : y == null ? 1 : Values.Compare(x, y);
                            if (c != 0) return q.OrderBy[i].Desc ? -c : c;
                        }
                        return 0;
                    });
                    rows = keyed.Select(k => k.R).ToList();
                }
                foreach (var r in rows)
                {
                    ctx.Row = r;
                    outp.Rows.Add(exprs.Select(e => Eval.Value(e, ctx)).ToArray());
                }
                if (q.Distinct)
                {
                    var seen = new HashSet<string>();
                    outp.Rows = outp.Rows.Where(r => seen.Add(string.Join("\u0002", r.Select(Values.Key)))).ToList();
                }
                if (q.Top.HasValue && outp.Rows.Count > q.Top.Value) outp.Rows = outp.Rows.Take(q.Top.Value).ToList();
            }
            // Assignments mixed with plain items are not rejected: only the assigning items are
            // stored and nothing is returned, whereas SQL Server raises error 141.
            if (assigns.Any(a => a != null))
            {
                foreach (var r in outp.Rows)
                    for (int i = 0; i < assigns.Count; i++)
                        if (assigns[i] != null) s.SetVar(assigns[i], r[i]);
                return null;
            }
            return outp;
        }

        static object OrderValue(Expr e, Select q, Ctx ctx)
        {
            var lit = e as Lit;
            if (lit != null && lit.V is int)
            {
                int n = (int)lit.V;
                if (n >= 1 && n <= q.Items.Count && q.Items[n - 1].E != null) return Eval.Value(q.Items[n - 1].E, ctx);
            }
            var c = e as ColRef;
            if (c != null && ctx.Src.Find(c.Name) < 0)
            {
                var it = q.Items.FirstOrDefault(i => string.Equals(i.Alias, c.Name, StringComparison.OrdinalIgnoreCase) && i.E != null);
                if (it != null) return Eval.Value(it.E, ctx);
            }
            return Eval.Value(e, ctx);
        }
    }
}
