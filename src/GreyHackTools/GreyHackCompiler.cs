using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GreyHackTools
{
    /// <summary>
    /// Compiles GreyScript++ to GreyScript: brace blocks become MiniScript blocks, x++ and x-- become
    /// assignments, a ^^ b becomes bitwise("^", a, b); strings and all else are copied as written.
    /// </summary>
    public static class GreyHackCompiler
    {
        [Flags]
        public enum Settings
        {
            /// <summary>
            /// With optimize, a name right after a '.' keeps its spelling.
            /// </summary>
            SkipIndexes = 1,
            SkipComments = 2
        }

        // Whitespace, a comment, a string ("" is a quote inside it), a word, a two-character operator,
        // or any other single character. An unclosed string leaves a lone '"' token.
        private static readonly Regex Token = new Regex(@"\s+|//.*|""(?:[^""]|"""")*""|\w+|\^\^|\+\+|--|=>|[=!<>]=|.");
        private static readonly Regex Increment = new Regex(@"^(.+?)\s*(\+\+|--)$");

        // A block header, with its GreyScript form and the block it opens; the '{' ends the line.
        private static readonly (Regex header, string replacement, string block)[] Headers =
        {
            (new Regex(@"^(else\s+)?if\s*\((.*)\)\s*\{$"), "$1if $2 then", "if"),
            (new Regex(@"^else\s*\{$"), "else", "if"),
            (new Regex(@"^for\s*\((.*)\)\s*\{$"), "for $1", "for"),
            (new Regex(@"^while\s*\((.*)\)\s*\{$"), "while $1", "while"),
            (new Regex(@"^(.*)\(([^()]*)\)\s*=>\s*\{$"), "$1function($2)", "function")
        };

        private static readonly HashSet<string> Keywords = new HashSet<string>
        {
            "if", "then", "else", "end", "while", "for", "in", "and", "or", "not", "true", "false", "null",
            "return", "break", "continue", "function", "new", "isa", "self", "super"
        };

        public static bool TryCompile(string code, out string output, bool optimize, Settings settings)
        {
            string[] source = code.Replace("\r", "").Split('\n');
            var lines = new List<(string indent, List<string> tokens, string comment)>();
            // Open braces: the block a header opened ("map" for a map literal) and its line.
            var open = new Stack<(string block, int line)>();
            for (int n = 0; n < source.Length; n++)
            {
                List<string> tokens = Tokenize(source[n]);
                if (tokens.Contains("\""))
                {
                    output = $"Line {n + 1}: string is not closed";
                    return false;
                }
                string comment = tokens.LastOrDefault(t => t.StartsWith("//")) ?? "";
                string text = source[n].Substring(0, source[n].Length - comment.Length);
                string line = text.Trim();
                string indent = text.Substring(0, text.Length - text.TrimStart().Length);

                if (line.StartsWith("}") && open.Count > 0 && open.Peek().block != "map")
                {
                    string block = open.Pop().block;
                    line = line.Substring(1).Trim();
                    if (block != "if" || !line.StartsWith("else"))
                    {
                        line = ("end " + block + " " + line).Trim();
                    }
                }
                foreach (var (header, replacement, block) in Headers)
                {
                    if (header.IsMatch(line))
                    {
                        line = header.Replace(line, replacement);
                        open.Push((block, n));
                        break;
                    }
                }
                line = Increment.Replace(line, match => $"{match.Groups[1]} = {match.Groups[1]} {match.Groups[2].Value[0]} 1");

                tokens = Tokenize(line);
                foreach (string token in tokens)
                {
                    if (token == "{")
                    {
                        open.Push(("map", n));
                    }
                    else if (token == "}" && !open.TryPop(out _))
                    {
                        output = $"Line {n + 1}: '}}' closes no open block";
                        return false;
                    }
                }
                ReplaceBitwise(tokens);
                if ((settings & Settings.SkipComments) != 0 && comment.Length > 0)
                {
                    if (line.Length == 0) continue;
                    comment = "";
                }
                // The spaces between the code and its comment stay.
                string trail = line.Length > 0 && comment.Length > 0 ? text.Substring(text.TrimEnd().Length) + comment : comment;
                lines.Add((optimize ? "" : indent, tokens, trail));
            }
            if (open.Count > 0)
            {
                output = $"Line {open.Peek().line + 1}: '{{' is not closed";
                return false;
            }
            if (optimize)
            {
                Rename(lines.Select(line => line.tokens).ToList(), (settings & Settings.SkipIndexes) != 0);
            }
            output = string.Join("\n", lines.Select(line => line.indent + string.Concat(line.tokens) + line.comment));
            return true;
        }

        private static List<string> Tokenize(string text)
        {
            return Token.Matches(text).Select(match => match.Value).ToList();
        }

        private static bool IsSpace(string token) => char.IsWhiteSpace(token[0]);

        private static bool IsName(string token) => char.IsLetter(token[0]) || token[0] == '_';

        /// <summary>
        /// a ^^ b gives bitwise("^", a, b), each operand a name with its dots, calls and indexes, a
        /// number, a string or a bracketed group.
        /// </summary>
        private static void ReplaceBitwise(List<string> tokens)
        {
            int at;
            while ((at = tokens.IndexOf("^^")) >= 0)
            {
                int leftEnd = at - 1, rightStart = at + 1;
                while (leftEnd >= 0 && IsSpace(tokens[leftEnd])) leftEnd--;
                while (rightStart < tokens.Count && IsSpace(tokens[rightStart])) rightStart++;
                int leftStart = Operand(tokens, leftEnd, -1), rightEnd = Operand(tokens, rightStart, 1);
                string left = string.Concat(tokens.GetRange(leftStart, leftEnd - leftStart + 1));
                string right = string.Concat(tokens.GetRange(rightStart, rightEnd - rightStart + 1));
                tokens.RemoveRange(leftStart, rightEnd - leftStart + 1);
                tokens.InsertRange(leftStart, Tokenize($"bitwise(\"^\", {left}, {right})"));
            }
        }

        /// <summary>
        /// The index of the far end of the operand that starts at index, read in the direction of step.
        /// </summary>
        private static int Operand(List<string> tokens, int index, int step)
        {
            for (; index >= 0 && index < tokens.Count; index += step)
            {
                string token = tokens[index];
                if (token == (step > 0 ? "(" : ")") || token == (step > 0 ? "[" : "]"))
                {
                    for (int depth = 0; index >= 0 && index < tokens.Count; index += step)
                    {
                        depth += step * (tokens[index] == "(" || tokens[index] == "[" ? 1 : tokens[index] == ")" || tokens[index] == "]" ? -1 : 0);
                        if (depth == 0) break;
                    }
                }
                else if (!char.IsLetterOrDigit(token[0]) && token[0] != '_' && token[0] != '"' && token != ".")
                {
                    break;
                }
            }
            return index - step;
        }

        /// <summary>
        /// Gives every name the script defines (an assignment's target, a for variable, a parameter)
        /// a short name that is neither a keyword nor a name already in the source.
        /// </summary>
        private static void Rename(List<List<string>> lines, bool skipIndexes)
        {
            var names = new Dictionary<string, string>();
            var words = new HashSet<string>(lines.SelectMany(tokens => tokens).Where(IsName));
            int next = 0;
            foreach (var tokens in lines)
            {
                string previous = "";
                bool parameters = false;
                foreach (string token in tokens.Where(token => !IsSpace(token)))
                {
                    parameters = token == "(" ? previous == "function" : parameters && token != ")";
                    string defined = token == "=" ? previous : previous == "for" || parameters && (previous == "(" || previous == ",") ? token : null;
                    if (defined != null && IsName(defined) && !names.ContainsKey(defined))
                    {
                        string name;
                        do name = ShortName(next++); while (Keywords.Contains(name) || words.Contains(name));
                        names[defined] = name;
                    }
                    previous = token;
                }
            }
            foreach (var tokens in lines)
            {
                for (int i = 0; i < tokens.Count; i++)
                {
                    if (names.TryGetValue(tokens[i], out string name) && !(skipIndexes && i > 0 && tokens[i - 1] == "."))
                    {
                        tokens[i] = name;
                    }
                }
            }
        }

        private static string ShortName(int index) => (index >= 26 ? ShortName(index / 26 - 1) : "") + (char)('a' + index % 26);
    }
}
