// Stand-in for Yarn Spinner: the line, options and command handed to the UI, the option chooser, and Dialogue,
// which keeps the nodes read from a small Yarn-like source text and how often each node was completed.
// Source: "title: Node", "---", body, "===". Body lines: "Speaker: text" lines, "<<command args>>",
// "<<set $x to expr>>", "<<if expr>>" / "<<elseif expr>>" / "<<else>>" / "<<endif>>", "<<jump Node>>",
// "[[text|Node]]" options shown at the node's end, "[[Node]]" jumps, "-> text" options with indented branches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Yarn
{
    public delegate void OptionChooser(int selectedOptionIndex);

    public struct Line { public string text; }

    public struct Options { public IList<string> options; }

    public struct Command { public string text; }

    public class Dialogue
    {
        public Dictionary<string, int> visitedNodeCount = new Dictionary<string, int>();

        internal readonly Dictionary<string, List<Step>> nodes = new Dictionary<string, List<Step>>();

        /// <summary>One statement of a node: 'L' line, 'C' command, '=' set, 'J' jump, 'O' option link,
        /// '?' if (branches: condition or null for else), '>' options (branches: option text).</summary>
        internal sealed class Step
        {
            public readonly char kind;
            public readonly string text, target;
            public readonly List<(string text, List<Step> body)> branches = new List<(string, List<Step>)>();
            public Step(char kind, string text = null, string target = null) { this.kind = kind; this.text = text; this.target = target; }
        }

        internal void Load(string source)
        {
            string title = null;
            List<(int indent, string text)> body = null;
            foreach (var raw in source.Replace("\r", "").Split('\n'))
            {
                string s = raw.Trim();
                if (body == null)
                {
                    if (s.StartsWith("title:")) title = s.Substring(6).Trim();
                    else if (s == "---") body = new List<(int, string)>();
                }
                else if (s == "===")
                {
                    int i = 0;
                    nodes[title] = Block(body, ref i, 0);
                    body = null;
                }
                else body.Add((raw.Length - raw.TrimStart().Length, s));
            }
        }

        static string Inner(string s)
        {
            int end = s.IndexOf(">>", StringComparison.Ordinal);
            return (end < 0 ? s.Substring(2) : s.Substring(2, end - 2)).Trim();
        }

        static List<Step> Block(List<(int indent, string text)> lines, ref int i, int indent)
        {
            var steps = new List<Step>();
            while (i < lines.Count)
            {
                var (ind, s) = lines[i];
                if (s.Length == 0 || s.StartsWith("//")) { i++; continue; }
                if (ind < indent || s.StartsWith("<<else") || s.StartsWith("<<endif")) break;

                if (s.StartsWith("->"))
                {
                    var group = new Step('>');
                    while (i < lines.Count && lines[i].indent == ind && lines[i].text.StartsWith("->"))
                    {
                        string text = lines[i++].text.Substring(2).Trim();
                        group.branches.Add((text, Block(lines, ref i, ind + 1)));
                    }
                    steps.Add(group);
                }
                else if (s.StartsWith("<<if "))
                {
                    var step = new Step('?');
                    string cond = Inner(s).Substring(3);
                    i++;
                    while (true)
                    {
                        step.branches.Add((cond, Block(lines, ref i, indent)));
                        if (i < lines.Count && lines[i].text.StartsWith("<<else"))
                        {
                            string k = Inner(lines[i++].text);
                            cond = k == "else" ? null : k.Substring(6);
                            continue;
                        }
                        if (i < lines.Count && lines[i].text.StartsWith("<<endif")) i++;
                        break;
                    }
                    steps.Add(step);
                }
                else if (s.StartsWith("<<"))
                {
                    string c = Inner(s);
                    i++;
                    if (c.StartsWith("set "))
                    {
                        var m = Regex.Match(c, @"^set\s+(\$\w+)\s*(?:to|=)\s*(.*)$");
                        steps.Add(new Step('=', m.Groups[2].Value, m.Groups[1].Value));
                    }
                    else if (c.StartsWith("jump ")) steps.Add(new Step('J', null, c.Substring(5).Trim()));
                    else steps.Add(new Step('C', c));
                }
                else if (s.StartsWith("[["))
                {
                    int end = s.IndexOf("]]", StringComparison.Ordinal);
                    string link = end < 0 ? s.Substring(2) : s.Substring(2, end - 2);
                    int bar = link.LastIndexOf('|');
                    i++;
                    steps.Add(bar < 0 ? new Step('J', null, link.Trim()) : new Step('O', link.Substring(0, bar).Trim(), link.Substring(bar + 1).Trim()));
                }
                else
                {
                    steps.Add(new Step('L', s));
                    i++;
                }
            }
            return steps;
        }

        /// <summary>Evaluates a simple expression: literals, $variables, not/and/or, comparisons, + - * / %.</summary>
        internal static Value Evaluate(string expression, Func<string, Value> variable) => new Expression(expression, variable).Or();

        sealed class Expression
        {
            static readonly Regex Token = new Regex(@"\s*(""[^""]*""|\d+(?:\.\d+)?|\$?\w+|==|!=|<=|>=|&&|\|\||[-+*/%<>!()])");
            readonly List<string> tokens = new List<string>();
            readonly Func<string, Value> variable;
            int p;

            public Expression(string s, Func<string, Value> variable)
            {
                foreach (Match m in Token.Matches(s)) tokens.Add(m.Groups[1].Value);
                this.variable = variable;
            }

            string Take(params string[] ops) => p < tokens.Count && Array.IndexOf(ops, tokens[p]) >= 0 ? tokens[p++] : null;

            public Value Or()
            {
                var a = And();
                while (Take("or", "||") != null) { var b = And(); a = new Value(a.AsBool || b.AsBool); }
                return a;
            }

            Value And()
            {
                var a = Not();
                while (Take("and", "&&") != null) { var b = Not(); a = new Value(a.AsBool && b.AsBool); }
                return a;
            }

            Value Not() => Take("not", "!") != null ? new Value(!Not().AsBool) : Compare();

            Value Compare()
            {
                var a = Sum();
                string op = Take("==", "is", "eq", "!=", "neq", "<", "lt", ">", "gt", "<=", "lte", ">=", "gte");
                if (op == null) return a;
                var b = Sum();
                switch (op)
                {
                    case "==": case "is": case "eq": return new Value(a.EqualTo(b));
                    case "!=": case "neq": return new Value(!a.EqualTo(b));
                    case "<": case "lt": return new Value(a.AsNumber < b.AsNumber);
                    case ">": case "gt": return new Value(a.AsNumber > b.AsNumber);
                    case "<=": case "lte": return new Value(a.AsNumber <= b.AsNumber);
                    default: return new Value(a.AsNumber >= b.AsNumber);
                }
            }

            Value Sum()
            {
                var a = Product();
                string op;
                while ((op = Take("+", "-")) != null)
                {
                    var b = Product();
                    if (op == "-") a = new Value(a.AsNumber - b.AsNumber);
                    else if (a.type == Value.Type.String || b.type == Value.Type.String) a = new Value(a.AsString + b.AsString);
                    else a = new Value(a.AsNumber + b.AsNumber);
                }
                return a;
            }

            Value Product()
            {
                var a = Unary();
                string op;
                while ((op = Take("*", "/", "%")) != null)
                {
                    var b = Unary();
                    a = new Value(op == "*" ? a.AsNumber * b.AsNumber : op == "/" ? a.AsNumber / b.AsNumber : a.AsNumber % b.AsNumber);
                }
                return a;
            }

            Value Unary() => Take("-") != null ? new Value(-Unary().AsNumber) : Primary();

            Value Primary()
            {
                string t = p < tokens.Count ? tokens[p++] : "";
                if (t == "(") { var v = Or(); Take(")"); return v; }
                if (t.StartsWith("\"")) return new Value(t.Trim('"'));
                if (t.StartsWith("$")) return variable(t);
                if (t == "true" || t == "false") return new Value(t == "true");
                if (float.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return new Value(f);
                // A function call such as visited("Node") is not handled here: the bare name
                // matches none of the cases above and gives Value.NULL, while Yarn Spinner calls
                // the named function from its library.
                return Value.NULL;
            }
        }
    }
}
