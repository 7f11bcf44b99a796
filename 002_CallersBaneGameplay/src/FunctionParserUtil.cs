/*
 * Splits text into top-level calls at ',' or ';' outside brackets, then turns each piece into a
 * Function whose arguments are split the same way one level down. Deeper nesting stays as argument
 * text until Function.ArgAsFunctions parses it again. A backslash before a separator stops the
 * split, and backslashes are removed from pieces that end at a separator or at the end of the
 * text.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public static class FunctionParserUtil
    {
        public static List<Function> Parse(string str)
        {
            List<string> fs = ParseFunctionStrings(str);

            List<Function> functions = new List<Function>();
            foreach (string f in fs)
            {
                string ft = JavaTrim(f);
                // A piece with no '(' becomes a call with no arguments. Otherwise the name is the
                // text before the first '(', and the arguments are the text between it and the
                // last ')'.
                int parenthesis = ft.IndexOf('(');
                if (parenthesis == -1)
                {
                    functions.Add(new Function(ft));
                    continue;
                }

                string name = ft.Substring(0, parenthesis);
                if (name.Length == 0)
                {
                    throw new ArgumentException("A function needs a name.");
                }

                int lastParen = ft.LastIndexOf(')');
                if (lastParen == -1)
                {
                    throw new ArgumentException(name + ": Missing end ).");
                }
                if (lastParen < parenthesis)
                {
                    throw new ArgumentException(name + ": Invalid function, found ) to the left of (.");
                }

                string args = ft.Substring(parenthesis + 1, lastParen - parenthesis - 1);
                functions.Add(new Function(name, ParseFunctionStrings(args)));
            }

            return functions;
        }

        public static List<string> ParseFunctionStrings(string str)
        {
            List<string> l = new List<string>();
            int levelCounter = 0;
            int begin = 0;
            bool isEscaped = false;
            int i;
            // Example: "a(1, b(2)), c; d" yields "a(1, b(2))", "c" and "d", because the commas
            // inside a(...) sit at level one or deeper.
            for (i = 0; i < str.Length; ++i)
            {
                char c = str[i];
                if (c == '(')
                {
                    ++levelCounter;
                }
                else if (c == ')')
                {
                    // A piece closes when the depth returns to zero, so text right after ')'
                    // starts a new piece even without a separator.
                    if (--levelCounter == 0)
                    {
                        Add(str.Substring(begin, i + 1 - begin), l);
                        begin = i + 1;
                    }
                }
                else if (levelCounter == 0 && !isEscaped && IsFunctionSeparator(c))
                {
                    if (begin != i)
                    {
                        Add(str.Substring(begin, i - begin).Replace("\\", ""), l);
                    }
                    begin = i + 1;
                }

                // Only the character directly before decides escaping, so "x\,y" stays one piece
                // and becomes "x,y".
                isEscaped = c == '\\';
            }

            if (levelCounter != 0)
            {
                // Any unmatched bracket makes the whole parse throw.
                throw new ArgumentException("Invalid function (forgot to open/close a bracket?)");
            }

            if (begin < i)
            {
                Add(str.Substring(begin, i - begin).Replace("\\", ""), l);
            }

            return l;
        }

        private static void Add(string str, List<string> output)
        {
            // Pieces that are blank after trimming are dropped, so "a,,b" gives two items.
            str = JavaTrim(str);
            if (str.Length == 0)
            {
                return;
            }

            output.Add(str);
        }

        private static bool IsFunctionSeparator(char c)
        {
            return c == ',' || c == ';';
        }

        // mimics Java's trim(). Anything <= ' ' is a whitespace...
        internal static string JavaTrim(string s)
        {
            // Treats every char up to and including space, control characters too, as whitespace
            // at both ends.
            int start = 0;
            int end = s.Length;

            while (start < end && s[start] <= ' ') { ++start; }
            while (end > start && s[end - 1] <= ' ') { --end; }

            return s.Substring(start, end - start);
        }
    }
}
