// Stand-in for SQL Server (not the real product): ALTER statements of the stand-in server —
// partition functions (SPLIT / MERGE, rows move with their ranges), schemes (NEXT USED), tables
// (constraints, CHECK / NOCHECK, SWITCH), indexes (DISABLE / REBUILD) and databases.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn.Engine
{
    public static partial class Statements
    {
        static void Alter(Session s, Cursor c)
        {
            c.Expect("ALTER");
            if (c.Accept("PARTITION"))
            {
                if (c.Accept("FUNCTION")) { AlterFunction(s, c); return; }
                if (c.Accept("SCHEME")) { AlterScheme(s, c); return; }
                throw c.Syntax();
            }
            if (c.Accept("TABLE")) { AlterTable(s, c); return; }
            if (c.Accept("INDEX")) { AlterIndex(s, c); return; }
            if (c.Accept("DATABASE")) { AlterDatabase(s, c); return; }
            throw NotHandled(c);
        }

        static void AlterFunction(Session s, Cursor c)
        {
            var db = Writable(s);
            var name = c.Name();
            c.ExpectOp("("); c.ExpectOp(")");
            bool split = c.Accept("SPLIT");
            if (!split) { if (!c.Accept("MERGE")) throw c.Syntax(); }
            c.Expect("RANGE");
            c.ExpectOp("(");
            var raw = Eval.Value(ExprParser.Parse(c), new Ctx(s));
            c.ExpectOp(")");
            var f = db.FindFunction(name);
            if (f == null) throw new SqlErr(7702, "Invalid partition function name '" + name + "'.");
            object v;
            try { v = f.Param.Convert(raw); }
            catch (SqlErr) { throw new SqlErr(7705, "Could not implicitly convert range values type specified at ordinal 1 to partition function parameter type."); }
            if (v == null) throw new SqlErr(7731, "Partition function range value at ordinal 1 is NULL.");
            var schemes = db.Schemes.Where(p => p.Function == f.Name).ToList();
            int at = f.Bounds.FindIndex(b => Values.Compare(b, v) == 0);
            if (split)
            {
                if (at >= 0)
                    throw new SqlErr(7721, string.Format("Duplicate range boundary values are not allowed in partition function boundary values list. The boundary value being added is already present at ordinal {0} of the boundary value list.", at + 1));
                foreach (var p in schemes)
                    if (p.NextUsed == null)
                        throw new SqlErr(7707, string.Format("The associated partition function '{0}' generates more partitions than there are file groups mentioned in the scheme '{1}'.", f.Name, p.Name));
                int k = f.Bounds.Count(b => Values.Compare(b, v) < 0);
                f.Bounds.Insert(k, v);
                // The new partition is the one that holds the new boundary value.
                foreach (var p in schemes) { p.Filegroups.Insert(f.Right ? k + 1 : k, p.NextUsed); p.NextUsed = null; }
            }
            else
            {
                if (at < 0) throw new SqlErr(7715, "The specified partition range value could not be found.");
                f.Bounds.RemoveAt(at);
                // The partition that held the boundary value goes, with its filegroup.
                foreach (var p in schemes) p.Filegroups.RemoveAt(f.Right ? at + 1 : at);
            }
            var names = new HashSet<string>(schemes.Select(p => p.Name));
            foreach (var t in db.Tables.Where(t => names.Contains(t.Space))) Rebucket(db, t);
        }

        static void AlterScheme(Session s, Cursor c)
        {
            var db = Writable(s);
            var name = c.Name();
            c.Expect("NEXT"); c.Expect("USED");
            string fg = c.AtEnd ? null : c.Name();
            var p = db.FindScheme(name);
            if (p == null) throw new SqlErr(7718, "Invalid partition scheme '" + name + "' specified.");
            if (fg != null)
            {
                var found = db.FindFilegroup(fg);
                if (found == null) throw new SqlErr(1921, "Invalid filegroup '" + fg + "' specified.");
                fg = found;
            }
            p.NextUsed = fg;
        }

        static void AlterDatabase(Session s, Cursor c)
        {
            var name = c.Name();
            var db = s.Server.FindDb(name);
            if (string.Equals(name, "CURRENT", StringComparison.OrdinalIgnoreCase)) db = s.Db;
            if (db == null) throw new SqlErr(5011, "User does not have permission to alter database '" + name + "', the database does not exist, or the database is not in a state that allows access checks.");
            // In this stub, SINGLE_USER and MULTI_USER are accepted and change nothing, and a
            // trailing WITH clause such as ROLLBACK IMMEDIATE is read and dropped. SQL Server
            // restricts or reopens access to the database, and with ROLLBACK IMMEDIATE it rolls
            // back other connections' open transactions.
            if (c.Accept("SET"))
            {
                if (c.Accept("RECOVERY"))
                {
                    var m = c.Name().ToUpperInvariant();
                    if (m != "FULL" && m != "SIMPLE" && m != "BULK_LOGGED") throw c.Syntax();
                    if (db.ReadOnly) throw new SqlErr(5004, "To use ALTER DATABASE, the database must be in a writable state in which a checkpoint can be executed.");
                    db.Recovery = m;
                }
                else if (c.Accept("READ_ONLY")) db.ReadOnly = true;
                else if (c.Accept("READ_WRITE")) db.ReadOnly = false;
                else if (c.Accept("MULTI_USER") || c.Accept("SINGLE_USER")) { }
                else throw NotHandled(c);
                if (c.Accept("WITH")) { c.Name(); if (c.Accept("IMMEDIATE")) { } }
                return;
            }
            if (c.Accept("ADD"))
            {
                c.Expect("FILEGROUP");
                var fg = c.Name();
                if (db.FindFilegroup(fg) != null) throw new SqlErr(1719, "FILEGROUP '" + fg + "' already exists in this database. Specify a different name or remove the conflicting filegroup if it is empty.");
                db.Filegroups.Add(fg);
                return;
            }
            throw NotHandled(c);
        }

        static void AlterIndex(Session s, Cursor c)
        {
            var db = Writable(s);
            string name = c.Accept("ALL") ? null : c.Name();
            c.Expect("ON");
            var t = TableOf(s, c.MultiName());
            bool disable = c.Accept("DISABLE");
            if (!disable && !c.Accept("REBUILD")) throw NotHandled(c);
            if (!disable)
            {
                // REBUILD skips any PARTITION number and WITH options here. The rebuild only
                // re-checks uniqueness and re-enables the index, whereas SQL Server rebuilds the
                // index data itself.
                if (c.Accept("PARTITION")) { c.ExpectOp("="); c.Next(); }
                if (c.Accept("WITH")) c.SkipParens();
            }
            var list = name == null ? t.Indexes.ToList() : t.Indexes.Where(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (list.Count == 0) throw new SqlErr(1088, "Cannot find the object \"" + name + "\" because it does not exist or you do not have permissions.");
            foreach (var ix in list)
            {
                if (disable)
                {
                    // Disabling a clustered index here leaves the table's other indexes enabled.
                    // SQL Server also disables every nonclustered index on the table and blocks
                    // access to its data until the clustered index is rebuilt.
                    if (ix.Clustered || ix.PrimaryKey)
                    {
                        foreach (var fk in db.Tables.SelectMany(o => o.ForeignKeys.Where(f => Same(f.RefTable, t.Name) && Same(f.RefSchema, t.Schema))))
                        { fk.Disabled = true; fk.NotTrusted = true; }
                    }
                    ix.Disabled = true;
                }
                else
                {
                    if (ix.Unique) CheckUnique(db, t, ix, t.AllRows.ToList(), true);
                    ix.Disabled = false;
                }
            }
        }

        static void AlterTable(Session s, Cursor c)
        {
            var db = Writable(s);
            var t = TableOf(s, c.MultiName());
            bool? withCheck = null;
            if (c.Accept("WITH"))
            {
                if (c.Accept("CHECK")) withCheck = true;
                else if (c.Accept("NOCHECK")) withCheck = false;
                else throw c.Syntax();
            }
            if (c.Accept("ADD"))
            {
                if (!IsConstraintStart(c) && !c.Is("DEFAULT")) throw NotHandled(c);
                do
                {
                    var d = ParseConstraint(c, null);
                    AddConstraint(s, db, t, d, withCheck ?? true);
                } while (c.AcceptOp(","));
                t.Modified = DateTime.Now;
                return;
            }
            if (c.Is("CHECK") || c.Is("NOCHECK"))
            {
                bool enable = c.Next().Is("CHECK");
                c.Expect("CONSTRAINT");
                var names = new List<string>();
                bool all = c.Accept("ALL");
                if (!all) do { names.Add(c.Name()); } while (c.AcceptOp(","));
                foreach (var n in names)
                    if (!t.Checks.Any(x => Same(x.Name, n)) && !t.ForeignKeys.Any(x => Same(x.Name, n)))
                        throw new SqlErr(4917, "Constraint '" + n + "' does not exist.");
                Func<string, bool> pick = n => all || names.Any(x => Same(x, n));
                foreach (var ck in t.Checks.Where(x => pick(x.Name)))
                {
                    if (!enable) { ck.Disabled = true; ck.NotTrusted = true; continue; }
                    if (withCheck == true)
                    {
                        var e = CheckExpr(ck);
                        var ctx = new Ctx(s, Catalog.TableRows(t, false));
                        foreach (var row in t.AllRows)
                        {
                            ctx.Row = row;
                            if (Eval.Truth(e, ctx) == false)
                                throw new SqlErr(547, string.Format("The ALTER TABLE statement conflicted with the CHECK constraint \"{0}\". The conflict occurred in database \"{1}\", table \"{2}\".", ck.Name, db.Name, Q(t)));
                        }
                        ck.NotTrusted = false;
                    }
                    ck.Disabled = false;
                }
                foreach (var fk in t.ForeignKeys.Where(x => pick(x.Name)))
                {
                    if (!enable) { fk.Disabled = true; fk.NotTrusted = true; continue; }
                    if (withCheck == true)
                    {
                        foreach (var row in t.AllRows)
                            if (!FkHolds(db, t, fk, row))
                                throw new SqlErr(547, string.Format("The ALTER TABLE statement conflicted with the FOREIGN KEY constraint \"{0}\". The conflict occurred in database \"{1}\", table \"{2}.{3}\".", fk.Name, db.Name, fk.RefSchema, fk.RefTable));
                        fk.NotTrusted = false;
                    }
                    fk.Disabled = false;
                }
                return;
            }
            if (c.Accept("DROP"))
            {
                do
                {
                    c.Accept("CONSTRAINT");
                    DropConstraint(db, t, c.Name());
                } while (c.AcceptOp(","));
                t.Modified = DateTime.Now;
                return;
            }
            if (c.Accept("SWITCH")) { Switch(s, db, t, c); return; }
            throw NotHandled(c);
        }

        static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        static void DropConstraint(Db db, Table t, string name)
        {
            var ix = t.Indexes.FirstOrDefault(i => i.IsConstraint && Same(i.Name, name));
            if (ix != null)
            {
                foreach (var o in db.Tables)
                    foreach (var f in o.ForeignKeys)
                    {
                        if (!Same(f.RefTable, t.Name) || !Same(f.RefSchema, t.Schema)) continue;
                        var set = new HashSet<string>(f.RefColumns, StringComparer.OrdinalIgnoreCase);
                        if (ix.Keys.Count == set.Count && ix.Keys.All(k => set.Contains(k.Column))
                            && !t.Indexes.Any(i => i != ix && i.Unique && i.Keys.Count == set.Count && i.Keys.All(k => set.Contains(k.Column))))
                            throw new SqlErr(3725, string.Format("The constraint '{0}' is being referenced by table '{1}', foreign key constraint '{2}'.", ix.Name, o.Name, f.Name));
                    }
                t.Indexes.Remove(ix);
                return;
            }
            var fk = t.ForeignKeys.FirstOrDefault(f => Same(f.Name, name));
            if (fk != null) { t.ForeignKeys.Remove(fk); return; }
            var ck = t.Checks.FirstOrDefault(x => Same(x.Name, name));
            if (ck != null) { t.Checks.Remove(ck); return; }
            var df = t.Defaults.FirstOrDefault(x => Same(x.Name, name));
            if (df != null) { t.Defaults.Remove(df); t.Col(df.Column).DefaultText = null; return; }
            throw new SqlErr(3728, "'" + name + "' is not a constraint.");
        }

        // ---------------------------------------------------------------- SWITCH

        /// <summary>A range of key values: bounds (null = open) with inclusiveness, and whether NULL is excluded.</summary>
        sealed class Range
        {
            public object Lo, Hi; public bool LoInc, HiInc, NotNull;
            public void Lower(object v, bool inc)
            {
                if (Lo == null) { Lo = v; LoInc = inc; return; }
                int cmp = Values.Compare(v, Lo);
                if (cmp > 0 || (cmp == 0 && !inc)) { Lo = v; LoInc = inc; }
            }
            public void Upper(object v, bool inc)
            {
                if (Hi == null) { Hi = v; HiInc = inc; return; }
                int cmp = Values.Compare(v, Hi);
                if (cmp < 0 || (cmp == 0 && !inc)) { Hi = v; HiInc = inc; }
            }
            /// <summary>Is every value of this range inside the other?</summary>
            public bool Within(Range o)
            {
                if (o.Lo != null)
                {
                    if (Lo == null || !NotNull) return false;
                    int cmp = Values.Compare(Lo, o.Lo);
                    if (cmp < 0 || (cmp == 0 && LoInc && !o.LoInc)) return false;
                }
                if (o.Hi != null)
                {
                    if (Hi == null) return false;
                    int cmp = Values.Compare(Hi, o.Hi);
                    if (cmp > 0 || (cmp == 0 && HiInc && !o.HiInc)) return false;
                }
                if (o.NotNull && !NotNull) return false;
                return true;
            }
        }

        /// <summary>The key range of a partition (0-based) of a function.</summary>
        static Range PartitionRange(PFunction f, int p)
        {
            var r = new Range();
            if (p > 0) { r.Lo = f.Bounds[p - 1]; r.LoInc = f.Right; r.NotNull = true; }
            if (p < f.Bounds.Count) { r.Hi = f.Bounds[p]; r.HiInc = !f.Right; }
            return r;
        }

        /// <summary>Narrows a range by the enabled, trusted CHECK constraints that compare the key column.</summary>
        static void NarrowByChecks(Range r, Table t, Column col)
        {
            if (!col.Nullable) r.NotNull = true;
            foreach (var ck in t.Checks.Where(x => !x.Disabled && !x.NotTrusted))
            {
                Expr e;
                try { e = CheckExpr(ck); } catch (SqlErr) { continue; }
                foreach (var part in Conjuncts(e)) Narrow(r, part, col);
            }
        }

        static IEnumerable<Expr> Conjuncts(Expr e)
        {
            var b = e as Binary;
            if (b != null && b.Op == "AND") return Conjuncts(b.L).Concat(Conjuncts(b.R));
            return new[] { e };
        }

        static void Narrow(Range r, Expr e, Column col)
        {
            Func<Expr, bool> isCol = x => x is ColRef && Same(((ColRef)x).Name, col.Name);
            Func<Expr, object> lit = x =>
            {
                try { return x is Lit || x is ConvertE ? col.Type.Convert(Eval.Value(x, new Ctx(null))) : null; } catch (SqlErr) { return null; }
            };
            if (e is IsNullE n && n.Not && isCol(n.E)) { r.NotNull = true; return; }
            if (e is BetweenE bt && !bt.Not && isCol(bt.E))
            {
                var lo = lit(bt.Lo); var hi = lit(bt.Hi);
                if (lo != null) { r.Lower(lo, true); r.NotNull = true; }
                if (hi != null) { r.Upper(hi, true); r.NotNull = true; }
                return;
            }
            var b = e as Binary;
            if (b == null) return;
            string op = b.Op; object v;
            if (isCol(b.L) && (v = lit(b.R)) != null) { }
            else if (isCol(b.R) && (v = lit(b.L)) != null) op = op == "<" ? ">" : op == "<=" ? ">=" : op == ">" ? "<" : op == ">=" ? "<=" : op;
            else return;
            switch (op)
            {
                case "=": r.Lower(v, true); r.Upper(v, true); break;
                case ">": r.Lower(v, false); break;
                case ">=": r.Lower(v, true); break;
                case "<": r.Upper(v, false); break;
                case "<=": r.Upper(v, true); break;
                default: return;
            }
        }

        static bool SameIndex(Index a, Index b, string partA, string partB)
        {
            if (a.Clustered != b.Clustered || a.Unique != b.Unique || a.Keys.Count != b.Keys.Count) return false;
            for (int i = 0; i < a.Keys.Count; i++)
                if (!Same(a.Keys[i].Column, b.Keys[i].Column) || a.Keys[i].Desc != b.Keys[i].Desc) return false;
            Func<Index, string, string, HashSet<string>> inc = (ix, p1, p2) =>
                new HashSet<string>(ix.Included.Where(x => !Same(x, p1) && !Same(x, p2)), StringComparer.OrdinalIgnoreCase);
            return inc(a, partA, partB).SetEquals(inc(b, partA, partB));
        }

        static void Switch(Session s, Db db, Table src, Cursor c)
        {
            int sp = 0, tp = 0;
            if (c.Accept("PARTITION")) sp = Convert.ToInt32(Eval.Value(ExprParser.Parse(c), new Ctx(s)));
            c.Expect("TO");
            var tgt = TableOf(s, c.MultiName());
            if (c.Accept("PARTITION")) tp = Convert.ToInt32(Eval.Value(ExprParser.Parse(c), new Ctx(s)));
            if (c.Is("WITH")) { c.Next(); c.SkipParens(); }
            string sn = Q(src), tn = Q(tgt);
            if (src == tgt) throw new SqlErr(4913, "ALTER TABLE SWITCH statement failed. The source and target tables are the same table '" + sn + "'.");
            var sf = db.FunctionOfScheme(src.Space);
            var tf = db.FunctionOfScheme(tgt.Space);
            if (sp > 0 && sf == null) throw new SqlErr(4964, "ALTER TABLE SWITCH statement failed. Table '" + sn + "' is not partitioned while index '" + (src.Clustered?.Name ?? "") + "' is partitioned.");
            if (tp > 0 && tf == null) throw new SqlErr(4964, "ALTER TABLE SWITCH statement failed. Table '" + tn + "' is not partitioned while index '" + (tgt.Clustered?.Name ?? "") + "' is partitioned.");
            if (sp == 0 && sf != null) throw new SqlErr(4911, "Cannot specify a partitioned table without partition number in ALTER TABLE SWITCH statement. The table '" + sn + "' is partitioned.");
            if (tp == 0 && tf != null) throw new SqlErr(4911, "Cannot specify a partitioned table without partition number in ALTER TABLE SWITCH statement. The table '" + tn + "' is partitioned.");
            if (sf != null && (sp < 1 || sp > sf.Bounds.Count + 1)) throw new SqlErr(7722, "Invalid partition number " + sp + " specified for table '" + sn + "', partition number can range from 1 to " + (sf.Bounds.Count + 1) + ".");
            if (tf != null && (tp < 1 || tp > tf.Bounds.Count + 1)) throw new SqlErr(7722, "Invalid partition number " + tp + " specified for table '" + tn + "', partition number can range from 1 to " + (tf.Bounds.Count + 1) + ".");
            int si = Math.Max(sp, 1) - 1, ti = Math.Max(tp, 1) - 1;
            // columns
            if (src.Columns.Count != tgt.Columns.Count)
                throw new SqlErr(4943, string.Format("ALTER TABLE SWITCH statement failed because table '{0}' has {1} columns and table '{2}' has {3} columns.", sn, src.Columns.Count, tn, tgt.Columns.Count));
            for (int i = 0; i < src.Columns.Count; i++)
            {
                Column a = src.Columns[i], b = tgt.Columns[i];
                if (!Same(a.Name, b.Name))
                    throw new SqlErr(4945, string.Format("ALTER TABLE SWITCH statement failed because column '{0}' at ordinal {1} in table '{2}' has a different name than the column '{3}' at the same ordinal in table '{4}'.", a.Name, i + 1, sn, b.Name, tn));
                if (!a.Type.SameAs(b.Type))
                    throw new SqlErr(4944, string.Format("ALTER TABLE SWITCH statement failed because column '{0}' has data type {1} in source table '{2}' which is different from its type {3} in target table '{4}'.", a.Name, a.Type.ToSql(), sn, b.Type.ToSql(), tn));
                if (a.Nullable != b.Nullable)
                    throw new SqlErr(4946, string.Format("ALTER TABLE SWITCH statement failed because column '{0}' does not have the same nullability attribute in tables '{1}' and '{2}'.", a.Name, sn, tn));
            }
            // indexes: every enabled index of the target needs its twin in the source, and both
            // need the same clustered index
            foreach (var ix in tgt.Indexes.Where(i => !i.Disabled))
                if (!src.Indexes.Any(o => !o.Disabled && SameIndex(ix, o, src.PartCol, tgt.PartCol)))
                    throw new SqlErr(4947, string.Format("ALTER TABLE SWITCH statement failed. There is no identical index in source table '{0}' for the index '{1}' in target table '{2}' .", sn, ix.Name, tn));
            var scl = src.Clustered;
            if (scl != null && !tgt.Indexes.Any(o => !o.Disabled && SameIndex(scl, o, src.PartCol, tgt.PartCol)))
                throw new SqlErr(4913, string.Format("ALTER TABLE SWITCH statement failed. Source table '{0}' has a clustered index '{1}' while the target table '{2}' does not have an identical clustered index.", sn, scl.Name, tn));
            // target must be empty
            if (tgt.Parts[ti].Count > 0)
            {
                if (tf != null) throw new SqlErr(4904, string.Format("ALTER TABLE SWITCH statement failed. The specified partition {0} of target table '{1}' must be empty.", tp, tn));
                throw new SqlErr(4905, "ALTER TABLE SWITCH statement failed. The target table '" + tn + "' must be empty.");
            }
            // filegroups
            string sfg = db.FilegroupOf(src.Space, si), tfg = db.FilegroupOf(tgt.Space, ti);
            if (!Same(sfg, tfg))
                throw new SqlErr(4939, string.Format("ALTER TABLE SWITCH statement failed. {0} '{1}' is in filegroup '{2}' and partition {3} of {4} '{5}' is in filegroup '{6}'.",
                    sf == null ? "table" : "partition " + sp + " of table", sn, sfg, Math.Max(tp, 1), "table", tn, tfg));
            // the target partition's range must hold every value the source allows
            if (tf != null)
            {
                var need = PartitionRange(tf, ti);
                var key = src.Col(tgt.PartCol);
                var have = sf != null ? PartitionRange(sf, si) : new Range();
                if (key != null) NarrowByChecks(have, src, key);
                if (key == null || !have.Within(need))
                {
                    if (sf != null) throw new SqlErr(4972, string.Format("ALTER TABLE SWITCH statement failed. Check constraints or partition function of source table '{0}' allows values that are not allowed by check constraints or partition function on target table '{1}'.", sn, tn));
                    throw new SqlErr(4982, string.Format("ALTER TABLE SWITCH statement failed. Check constraints of source table '{0}' allow values that are not allowed by range defined by partition {1} on target table '{2}'.", sn, tp, tn));
                }
            }
            var rows = src.Parts[si];
            // the target's enabled CHECK constraints must hold for the rows that move
            var ctx = new Ctx(s, Catalog.TableRows(tgt, false));
            foreach (var ck in tgt.Checks.Where(x => !x.Disabled))
            {
                var e = CheckExpr(ck);
                foreach (var row in rows)
                {
                    ctx.Row = row;
                    if (Eval.Truth(e, ctx) == false)
                        throw new SqlErr(4972, string.Format("ALTER TABLE SWITCH statement failed. Check constraints or partition function of source table '{0}' allows values that are not allowed by check constraints or partition function on target table '{1}'.", sn, tn));
                }
            }
            tgt.Parts[ti].AddRange(rows);
            src.Parts[si] = new List<object[]>();
        }
    }
}
