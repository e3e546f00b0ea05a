// Stand-in for PowerShell's script language, as far as the script texts the project's code builds reach
// (see stubs/README.md): statements on lines or after ';', '$var = …' assignments, pipelines of cmdlets
// with -Name value / -Switch / positional arguments, quoted literals, 'a','b' lists, $var and $_.Property,
// and the pipeline cmdlets those texts use (Select-Object, ForEach-Object, Import-Csv, Export-Csv).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace System.Management.Automation
{
    internal sealed partial class TenantSession
    {
        private enum Kind { Word, Literal, Variable, Block, Pipe, End, Assign, Comma, Parameter }

        private sealed class Token
        {
            public Kind Kind;
            public string Text;
            public override string ToString() => Kind + ":" + Text;
        }

        internal List<PSObject> RunScript(string script, List<ErrorRecord> errors, PSObject current)
        {
            var output = new List<PSObject>();
            var tokens = Tokenize(script ?? string.Empty);
            int i = 0;
            while (i < tokens.Count)
            {
                if (tokens[i].Kind == Kind.End) { i++; continue; }
                string assignTo = null;
                if (tokens[i].Kind == Kind.Variable && i + 1 < tokens.Count && tokens[i + 1].Kind == Kind.Assign)
                {
                    assignTo = tokens[i].Text;
                    i += 2;
                }
                var statement = new List<Token>();
                while (i < tokens.Count && tokens[i].Kind != Kind.End) statement.Add(tokens[i++]);
                List<PSObject> result;
                try
                {
                    result = RunPipeline(statement, errors, current);
                }
                catch (RuntimeException ex) when (!ex.StopsScript)
                {
                    // A statement-terminating error (unknown command, bad parameter) goes to the error
                    // stream and the script goes on with its next statement.
                    errors.Add(ex.ErrorRecord);
                    continue;
                }
                if (assignTo != null)
                    Variables[assignTo] = result.Count == 1 ? (object)result[0] : result.ToArray();
                else
                    output.AddRange(result);
            }
            return output;
        }

        private List<PSObject> RunPipeline(List<Token> statement, List<ErrorRecord> errors, PSObject current)
        {
            List<PSObject> flow = null;
            int i = 0;
            while (i < statement.Count)
            {
                var element = new List<Token>();
                while (i < statement.Count && statement[i].Kind != Kind.Pipe) element.Add(statement[i++]);
                i++;
                if (element.Count == 0) throw Terminating(ParseError("An empty pipe element is not allowed."));
                if (element[0].Kind != Kind.Word)
                {
                    // An expression, not a command: its value goes down the pipeline.
                    flow = Wrap(Evaluate(element, 0, out _, current));
                    continue;
                }
                var parameters = Bind(element, current);
                flow = Invoke(element[0].Text, parameters, flow, errors);
            }
            return flow ?? new List<PSObject>();
        }

        /// <summary>-Name value, -Name:value, -Switch; positional arguments go to Identity, then Path, then Property.</summary>
        private Dictionary<string, object> Bind(List<Token> element, PSObject current)
        {
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var positional = new List<object>();
            int i = 1;
            while (i < element.Count)
            {
                var t = element[i];
                if (t.Kind == Kind.Parameter)
                {
                    string name = t.Text.TrimEnd(':');
                    i++;
                    if (!t.Text.EndsWith(":") && (i >= element.Count || element[i].Kind == Kind.Parameter))
                        parameters[name] = true;
                    else
                        parameters[name] = Evaluate(element, i, out i, current);
                }
                else positional.Add(Evaluate(element, i, out i, current));
            }
            return AddPositional(parameters, positional, element[0].Text);
        }

        private static Dictionary<string, object> AddPositional(Dictionary<string, object> parameters, List<object> positional, string command)
        {
            string[] slots;
            switch (command.ToLowerInvariant())
            {
                case "foreach-object":
                case "%":
                case "where-object": slots = new[] { "Process" }; break;
                case "select-object": slots = new[] { "Property" }; break;
                case "import-csv":
                case "export-csv": slots = new[] { "Path" }; break;
                default: slots = new[] { "Identity" }; break;
            }
            for (int p = 0; p < positional.Count; p++)
            {
                string slot = p < slots.Length ? slots[p] : "Argument" + p;
                if (!parameters.ContainsKey(slot)) parameters[slot] = positional[p];
            }
            return parameters;
        }

        /// <summary>One argument: a value, or values joined by commas into a list.</summary>
        private object Evaluate(List<Token> tokens, int i, out int next, PSObject current)
        {
            var values = new List<object> { Value(tokens[i], current) };
            i++;
            while (i + 1 < tokens.Count && tokens[i].Kind == Kind.Comma)
            {
                values.Add(Value(tokens[i + 1], current));
                i += 2;
            }
            next = i;
            return values.Count == 1 ? values[0] : values.ToArray();
        }

        private object Value(Token t, PSObject current)
        {
            switch (t.Kind)
            {
                case Kind.Literal:
                case Kind.Word:
                case Kind.Block: return t.Text;
                case Kind.Variable:
                    string[] path = t.Text.Split('.');
                    object value;
                    if (path[0] == "_") value = current;
                    else if (!Variables.TryGetValue(path[0], out value)) value = null;
                    for (int k = 1; k < path.Length && value != null; k++)
                        value = (value as PSObject ?? new PSObject(value)).Properties[path[k]]?.Value;
                    return value;
                default:
                    throw Terminating(ParseError("Unexpected token '" + t.Text + "' in expression or statement."));
            }
        }

        private static List<PSObject> Wrap(object value)
        {
            if (value == null) return new List<PSObject>();
            if (value is object[] list) return list.Where(v => v != null).Select(v => v as PSObject ?? new PSObject(v)).ToList();
            return new List<PSObject> { value as PSObject ?? new PSObject(value) };
        }

        private static ErrorRecord ParseError(string message) =>
            new ErrorRecord(new ParseException(message), "ParseException", ErrorCategory.ParserError, null);

        private List<Token> Tokenize(string s)
        {
            var tokens = new List<Token>();
            int i = 0;
            Token Add(Kind k, string text) { var t = new Token { Kind = k, Text = text }; tokens.Add(t); return t; }
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '\n' || c == ';' || c == '\r') { Add(Kind.End, ";"); i++; }
                else if (char.IsWhiteSpace(c)) i++;
                else if (c == '|') { Add(Kind.Pipe, "|"); i++; }
                else if (c == ',') { Add(Kind.Comma, ","); i++; }
                else if (c == '=' && (tokens.Count == 1 || (tokens.Count > 1 && tokens[tokens.Count - 2].Kind == Kind.End))) { Add(Kind.Assign, "="); i++; }
                else if (IsQuote(c) || c == '"')
                {
                    bool single = c != '"';
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= s.Length) throw Terminating(ParseError("The string is missing the terminator: " + c + "."));
                        char d = s[i];
                        bool closes = single ? IsQuote(d) : d == '"';
                        if (closes)
                        {
                            if (i + 1 < s.Length && (single ? IsQuote(s[i + 1]) : s[i + 1] == '"')) { sb.Append(d); i += 2; continue; }
                            i++;
                            break;
                        }
                        if (!single && d == '`' && i + 1 < s.Length) { sb.Append(s[i + 1]); i += 2; continue; }
                        sb.Append(d);
                        i++;
                    }
                    Add(Kind.Literal, sb.ToString());
                }
                else if (c == '{')
                {
                    int depth = 0, start = i;
                    for (; i < s.Length; i++)
                    {
                        if (s[i] == '{') depth++;
                        else if (s[i] == '}' && --depth == 0) break;
                    }
                    if (i >= s.Length) throw Terminating(ParseError("Missing closing '}' in statement block."));
                    Add(Kind.Block, s.Substring(start + 1, i - start - 1));
                    i++;
                }
                else if (c == '$')
                {
                    int start = ++i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.' || s[i] == ':')) i++;
                    Add(Kind.Variable, s.Substring(start, i - start).TrimEnd('.'));
                }
                else
                {
                    int start = i;
                    while (i < s.Length && !char.IsWhiteSpace(s[i]) && "|;,{}\n".IndexOf(s[i]) < 0) i++;
                    string word = s.Substring(start, i - start);
                    bool isParameter = word.Length > 1 && word[0] == '-' && char.IsLetter(word[1]) && tokens.Count > 0
                        && tokens[tokens.Count - 1].Kind != Kind.Pipe && tokens[tokens.Count - 1].Kind != Kind.End;
                    Add(isParameter ? Kind.Parameter : Kind.Word, isParameter ? word.Substring(1) : word);
                }
            }
            return tokens;
        }

        private static bool IsQuote(char c) => c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B';

        // ---- the pipeline cmdlets the script texts use ----

        private IEnumerable<PSObject> SelectObject(Call c)
        {
            IEnumerable<PSObject> items = c.Input;
            int? skip = c.Int("Skip"), first = c.Int("First"), last = c.Int("Last");
            if (skip.HasValue) items = items.Skip(skip.Value);
            if (first.HasValue) items = items.Take(first.Value);
            if (last.HasValue) items = items.Reverse().Take(last.Value).Reverse();
            string expand = c.Str("ExpandProperty");
            if (expand != null)
                return items.SelectMany<PSObject, PSObject>(o =>
                {
                    var p = o.Properties[expand];
                    if (p == null) { c.Fail("Property \"" + expand + "\" cannot be found.", ErrorCategory.InvalidArgument, o); return new PSObject[0]; }
                    return Wrap(p.Value is PSObject ps && ps.BaseObject is IList l ? l.Cast<object>().ToArray() : p.Value);
                }).ToList();
            var names = c.List("Property");
            if (names.Count == 0 || names.Contains("*")) return items.ToList();
            return items.Select(o =>
            {
                var picked = new PSObject();
                foreach (string n in names) picked.Members.Add(new PSNoteProperty(o.Properties[n]?.Name ?? n, o.Properties[n]?.Value));
                return picked;
            }).ToList();
        }

        private IEnumerable<PSObject> ForEachObject(Call c, List<ErrorRecord> errors)
        {
            string block = c.Str("Process");
            var output = new List<PSObject>();
            foreach (PSObject item in c.Input) output.AddRange(RunScript(block, errors, item));
            return output;
        }

        private static IEnumerable<PSObject> ImportCsv(Call c)
        {
            c.Required("Path");
            string path = c.Str("Path");
            if (!File.Exists(path))
            {
                c.Fail("Could not find file '" + path + "'.", ErrorCategory.ObjectNotFound, path);
                return new PSObject[0];
            }
            var lines = File.ReadAllLines(path).Where(l => l.Length > 0 && !l.StartsWith("#TYPE")).ToList();
            if (lines.Count == 0) return new PSObject[0];
            var header = SplitCsv(lines[0]);
            return lines.Skip(1).Select(line =>
            {
                var fields = SplitCsv(line);
                var row = new PSObject();
                for (int k = 0; k < header.Count; k++) row.Members.Add(new PSNoteProperty(header[k], k < fields.Count ? fields[k] : null));
                return row;
            }).ToList();
        }

        private static IEnumerable<PSObject> ExportCsv(Call c)
        {
            c.Required("Path");
            var sb = new StringBuilder();
            if (!c.Switch("NoTypeInformation"))
                sb.AppendLine("#TYPE " + (c.Input.FirstOrDefault()?.TypeNames.FirstOrDefault() ?? "System.Management.Automation.PSCustomObject"));
            if (c.Input.Count > 0)
            {
                var names = c.Input[0].Properties.Select(p => p.Name).ToList();
                sb.AppendLine(string.Join(",", names.Select(n => "\"" + n + "\"")));
                foreach (PSObject o in c.Input)
                    sb.AppendLine(string.Join(",", names.Select(n => "\"" + (o.Properties[n]?.Value?.ToString() ?? string.Empty).Replace("\"", "\"\"") + "\"")));
            }
            File.WriteAllText(c.Str("Path"), sb.ToString());
            return new PSObject[0];
        }

        private static List<string> SplitCsv(string line)
        {
            var fields = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char ch = line[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
                    else if (ch == '"') quoted = false;
                    else sb.Append(ch);
                }
                else if (ch == '"') quoted = true;
                else if (ch == ',') { fields.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(ch);
            }
            fields.Add(sb.ToString());
            return fields;
        }
    }
}
