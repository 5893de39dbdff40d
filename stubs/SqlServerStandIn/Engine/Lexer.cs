// Stand-in for SQL Server (not the real product): a small T-SQL lexer, the splitting of a batch
// into statements, and a token cursor for the parsers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn.Engine
{
    public enum Tk { Word, QName, Str, Num, Bin, Var, Op, End }

    public sealed class Token
    {
        public Tk Kind;
        public string Text;      // word / name / operator text; string contents for Str
        public object Value;     // number, byte[]
        public bool Unicode;     // N'...'
        public int Start, End;   // offsets in the batch text
        public override string ToString() { return Kind == Tk.Str ? "'" + Text + "'" : Text; }
        public bool Is(string word) { return Kind == Tk.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
        public bool IsOp(string op) { return Kind == Tk.Op && Text == op; }
        public bool IsName { get { return Kind == Tk.Word || Kind == Tk.QName; } }
    }

    public static class Lexer
    {
        public static List<Token> Lex(string s)
        {
            var list = new List<Token>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    while (i < n)
                    {
                        if (i + 1 < n && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                        else if (i + 1 < n && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                        else i++;
                    }
                    // An unclosed block comment silently swallows the rest of the batch in this
                    // stub, whereas SQL Server reports a missing end comment mark.
                    continue;
                }
                int start = i;
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'')
                {
                    i++;
                    list.Add(new Token { Kind = Tk.Str, Text = ReadQuoted(s, ref i, '\'', '\''), Unicode = true, Start = start, End = i });
                    continue;
                }
                if (c == '\'')
                {
                    list.Add(new Token { Kind = Tk.Str, Text = ReadQuoted(s, ref i, '\'', '\''), Start = start, End = i });
                    continue;
                }
                if (c == '[')
                {
                    list.Add(new Token { Kind = Tk.QName, Text = ReadQuoted(s, ref i, '[', ']'), Start = start, End = i });
                    continue;
                }
                // Double quotes always delimit an identifier in this stub; SQL Server treats them
                // as a string literal when QUOTED_IDENTIFIER is OFF.
                if (c == '"')
                {
                    list.Add(new Token { Kind = Tk.QName, Text = ReadQuoted(s, ref i, '"', '"'), Start = start, End = i });
                    continue;
                }
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    i += 2;
                    int hs = i;
                    while (i < n && Uri.IsHexDigit(s[i])) i++;
                    string hex = s.Substring(hs, i - hs);
                    if (hex.Length % 2 == 1) hex = "0" + hex;
                    var b = new byte[hex.Length / 2];
                    for (int k = 0; k < b.Length; k++) b[k] = byte.Parse(hex.Substring(2 * k, 2), NumberStyles.HexNumber);
                    list.Add(new Token { Kind = Tk.Bin, Text = s.Substring(start, i - start), Value = b, Start = start, End = i });
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    bool dot = false, exp = false;
                    while (i < n && (char.IsDigit(s[i]) || (s[i] == '.' && !dot && !exp)))
                    {
                        if (s[i] == '.') dot = true;
                        i++;
                    }
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '+' || s[i + 1] == '-') && i + 2 < n && char.IsDigit(s[i + 2]))))
                    {
                        exp = true; i += 2;
                        while (i < n && char.IsDigit(s[i])) i++;
                    }
                    string text = s.Substring(start, i - start);
                    object v;
                    if (exp) v = double.Parse(text, CultureInfo.InvariantCulture);
                    else if (dot) v = decimal.Parse(text, CultureInfo.InvariantCulture);
                    else
                    {
                        long l;
                        if (long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out l))
                            v = l <= int.MaxValue ? (object)(int)l : (object)(decimal)l;
                        else v = decimal.Parse(text, CultureInfo.InvariantCulture);
                    }
                    list.Add(new Token { Kind = Tk.Num, Text = text, Value = v, Start = start, End = i });
                    continue;
                }
                if (c == '@' || c == '#' || char.IsLetter(c) || c == '_')
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    string w = s.Substring(start, i - start);
                    list.Add(new Token { Kind = c == '@' ? Tk.Var : Tk.Word, Text = w, Start = start, End = i });
                    continue;
                }
                string op = null;
                if (i + 1 < n)
                {
                    string two = s.Substring(i, 2);
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "::") op = two;
                }
                if (op == null) op = c.ToString();
                i += op.Length;
                list.Add(new Token { Kind = Tk.Op, Text = op, Start = start, End = i });
            }
            return list;
        }

        static string ReadQuoted(string s, ref int i, char open, char close)
        {
            var sb = new StringBuilder();
            i++; // opening
            while (i < s.Length)
            {
                if (s[i] == close)
                {
                    if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                    i++;
                    return sb.ToString();
                }
                sb.Append(s[i++]);
            }
            throw new SqlErr(105, string.Format("Unclosed quotation mark after the character string '{0}'.", sb));
        }

        static readonly HashSet<string> StartWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "DELETE", "UPDATE", "CREATE", "ALTER", "DROP", "SET", "BEGIN", "COMMIT", "ROLLBACK",
            "IF", "EXEC", "EXECUTE", "DECLARE", "PRINT", "USE", "TRUNCATE", "WHILE", "RETURN", "GRANT", "SAVE",
        };

        /// <summary>Splits a batch into statements: at ';' and at a statement keyword outside parentheses.
        /// CREATE TRIGGER takes the rest of the batch, as SQL Server requires it to be alone.</summary>
        public static List<List<Token>> Split(List<Token> toks)
        {
            var res = new List<List<Token>>();
            var cur = new List<Token>();
            int depth = 0;
            for (int i = 0; i < toks.Count; i++)
            {
                var t = toks[i];
                if (t.IsOp(";") && depth == 0) { if (cur.Count > 0) res.Add(cur); cur = new List<Token>(); continue; }
                // Only CREATE TRIGGER keeps the rest of the batch here. SQL Server also requires
                // CREATE PROCEDURE, VIEW and FUNCTION to stand alone in their batch, but this stub
                // cuts such a body at the next statement keyword outside parentheses.
                if (cur.Count > 0 && cur[0].Is("CREATE") && cur.Count > 1 && (cur[1].Is("TRIGGER") || (cur.Count > 3 && cur[1].Is("OR") && cur[3].Is("TRIGGER"))))
                {
                    cur.Add(t); continue;
                }
                if (t.IsOp("(")) depth++;
                if (t.IsOp(")")) depth--;
                if (depth == 0 && cur.Count > 0 && t.Kind == Tk.Word && StartWords.Contains(t.Text) && !Bound(cur, t))
                {
                    res.Add(cur); cur = new List<Token>();
                }
                cur.Add(t);
            }
            if (cur.Count > 0) res.Add(cur);
            return res;
        }

        /// <summary>Keywords that belong to the statement being read instead of starting one.</summary>
        static bool Bound(List<Token> cur, Token t)
        {
            var prev = cur[cur.Count - 1];
            if ((t.Is("DELETE") || t.Is("UPDATE")) && prev.Is("ON")) return true;
            if (t.Is("SET") && cur[0].Is("ALTER") && cur.Count > 1 && cur[1].Is("DATABASE") && !cur.Exists(x => x.Is("SET"))) return true;
            if (t.Is("SET") && cur[0].Is("UPDATE") && !cur.Exists(x => x.Is("SET"))) return true;
            if (t.Is("SELECT") && cur[0].Is("INSERT") && !(cur.Count > 1 && cur[1].Is("BULK")) && !cur.Exists(x => x.Is("VALUES"))) return true;
            if (t.Is("IF") && cur[0].Is("DROP") && cur.Count == 2) return true;
            // ALTER TABLE <name> [WITH CHECK|NOCHECK] DROP … / ALTER COLUMN …
            if ((t.Is("DROP") || t.Is("ALTER")) && cur.Count > 2 && cur[0].Is("ALTER") && cur[1].Is("TABLE")
                && cur.Skip(2).All(x => x.IsName || x.IsOp(".") || x.Is("WITH") || x.Is("CHECK") || x.Is("NOCHECK"))) return true;
            return false;
        }
    }

    /// <summary>A cursor over one statement's tokens.</summary>
    public sealed class Cursor
    {
        public readonly List<Token> T;
        public int P;
        public readonly string Src;
        static readonly Token EndTok = new Token { Kind = Tk.End, Text = "" };
        public Cursor(List<Token> t, string src) { T = t; Src = src; }
        public Token Peek(int k = 0) { return P + k < T.Count ? T[P + k] : EndTok; }
        public bool AtEnd { get { return P >= T.Count; } }
        public Token Next() { var t = Peek(); if (P < T.Count) P++; return t; }
        public bool Is(string w, int k = 0) { return Peek(k).Is(w); }
        public bool IsOp(string o, int k = 0) { return Peek(k).IsOp(o); }
        public bool Accept(string w) { if (Is(w)) { P++; return true; } return false; }
        public bool AcceptOp(string o) { if (IsOp(o)) { P++; return true; } return false; }
        public void Expect(string w) { if (!Accept(w)) throw Syntax(); }
        public void ExpectOp(string o) { if (!AcceptOp(o)) throw Syntax(); }
        public SqlErr Syntax()
        {
            var t = Peek();
            if (t.Kind == Tk.End) return new SqlErr(102, "Incorrect syntax near '" + (T.Count > 0 ? T[T.Count - 1].Text : "") + "'.");
            return new SqlErr(102, "Incorrect syntax near '" + t.Text + "'.");
        }
        public string Name()
        {
            var t = Next();
            if (!t.IsName) { P--; throw Syntax(); }
            return t.Text;
        }
        /// <summary>A multi-part name; empty parts (as in "..sp_x") are kept as "".</summary>
        public List<string> MultiName()
        {
            var parts = new List<string>();
            while (IsOp(".")) { parts.Add(""); P++; }
            parts.Add(Name());
            while (IsOp("."))
            {
                P++;
                if (IsOp(".")) { parts.Add(""); continue; }
                parts.Add(Name());
            }
            return parts;
        }
        /// <summary>Source text of tokens [from, to).</summary>
        public string Text(int from, int to)
        {
            if (from >= to) return "";
            return Src.Substring(T[from].Start, T[to - 1].End - T[from].Start);
        }
        /// <summary>Skips a balanced "( … )" and returns the index of the token after it.</summary>
        public void SkipParens()
        {
            ExpectOp("(");
            int depth = 1;
            while (depth > 0)
            {
                var t = Next();
                if (t.Kind == Tk.End) throw Syntax();
                if (t.IsOp("(")) depth++;
                if (t.IsOp(")")) depth--;
            }
        }
    }

    /// <summary>Object names: "[s].[t]", "s.t", "t".</summary>
    public static class Names
    {
        public static void Split(List<string> parts, string defSchema, out string schema, out string name)
        {
            name = parts[parts.Count - 1];
            schema = parts.Count >= 2 && parts[parts.Count - 2].Length > 0 ? parts[parts.Count - 2] : defSchema;
        }

        public static List<string> PartsOf(string text)
        {
            var toks = Lexer.Lex(text);
            var c = new Cursor(toks, text);
            var parts = c.MultiName();
            if (!c.AtEnd) throw new SqlErr(102, "Incorrect syntax near '" + c.Peek().Text + "'.");
            return parts;
        }
    }
}
