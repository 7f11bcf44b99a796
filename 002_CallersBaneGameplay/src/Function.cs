/*
 * Holds a parsed call, a name with raw string arguments, and reads those arguments on demand as
 * strings, integers, targets, booleans or nested calls. Every typed read goes through ArgAsString,
 * so a missing index throws ArgumentException prefixed with the function name. Nested calls stay
 * as text in Args until ArgAsFunctions hands them to FunctionParserUtil.Parse. ToCode writes the
 * call back out as source text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CallersBane.Gameplay
{
    public sealed class Function
    {
        public readonly string Name;
        public readonly List<string> Args;

        public Function(string name) : this(name, new List<string>()) { }

        /// <summary>
        /// Args keeps the caller's list itself, so later changes to that list show up here.
        /// </summary>
        public Function(string name, List<string> args)
        {
            Name = name;
            Args = args;
        }

        public Function(string name, params string[] arguments) : this(name, new List<string>(arguments)) { }

        public List<Function> ArgAsFunctions(int i)
        {
            return FunctionParserUtil.Parse(ArgAsString(i));
        }

        /// <summary>
        /// Throws unless the argument parses to exactly one call. For example, "a(1); b(2)" gives
        /// two calls and fails.
        /// </summary>
        public Function ArgAsFunction(int i)
        {
            List<Function> f = ArgAsFunctions(i);
            if (f.Count != 1)
            {
                throw new ArgumentException(F() + "Expected only one function.");
            }

            return f[0];
        }

        public string ArgAsString(int i)
        {
            if (i >= Args.Count)
            {
                throw new ArgumentException(F() + "Too few arguments supplied.");
            }

            return Args[i];
        }

        private string F()
        {
            return "Function '" + Name + "': ";
        }

        /// <summary>
        /// Returns def only when the index is past the end. An argument that is present is returned
        /// as it is.
        /// </summary>
        public string ArgAsString(int i, string def)
        {
            if (i < Args.Count)
            {
                return ArgAsString(i);
            }
            return def;
        }

        public short ArgAsShort(int i)
        {
            long s;
            // The text is parsed as a long and then range-checked, so "40000" is rejected here
            // even though it is a valid integer.
            if (!JavaParse(ArgAsString(i), short.MinValue, short.MaxValue, out s))
            {
                throw new ArgumentException(F() + "Expected integer. Got '" + ArgAsString(i) + "'");
            }

            return (short)s;
        }

        public int ArgAsInt(int i)
        {
            long s;
            if (!JavaParse(ArgAsString(i), int.MinValue, int.MaxValue, out s))
            {
                throw new ArgumentException(F() + "Expected integer. Got '" + ArgAsString(i) + "'");
            }

            return (int)s;
        }

        public long ArgAsLong(int i)
        {
            long s;
            if (!JavaParse(ArgAsString(i), long.MinValue, long.MaxValue, out s))
            {
                throw new ArgumentException(F() + "Expected integer. Got '" + ArgAsString(i) + "'");
            }

            return (long)s;
        }

        // handles preceding '+' and '0' (is that allowed in Java?, the spec isn't very clear on that if it was)
        private static bool JavaParse(string s, long min, long max, out long value)
        {
            // Accepts one optional sign followed only by ASCII digits. "+12" gives 12 and "007"
            // gives 7, while "+", "1 2", "1.0" and "0x1F" return false.
            value = 0;

            if (string.IsNullOrEmpty(s))
            {
                return false;
            }

            int start = s[0] == '+' || s[0] == '-' ? 1 : 0;

            // disallow "+"
            if (start == s.Length)
            {
                return false;
            }

            // disallow invalid characters
            for (int i = start; i < s.Length; ++i)
            {
                if (s[i] < '0' || s[i] > '9')
                {
                    return false;
                }
            }

            // Since the characters were already checked, only overflow of long can fail here; for
            // example, twenty nines return false.
            if (!long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
            {
                return false; // this means java expression did not fit in the type
            }

            return value >= min && value <= max;
        }

        public List<string> RestAsStringList(int i)
        {
            List<string> l = new List<string>();
            for (int j = i; j < Args.Count; ++j)
            {
                l.Add(ArgAsString(j));
            }

            return l;
        }

        /// <summary>
        /// Reads every argument from index i to the end. A single non-integer among them throws,
        /// and an i at or past the end gives an empty list.
        /// </summary>
        public List<short> RestAsShortList(int i)
        {
            List<short> l = new List<short>();
            for (int j = i; j < Args.Count; ++j)
            {
                l.Add(ArgAsShort(j));
            }

            return l;
        }

        public Target ArgAsTarget(int i)
        {
            string s = ArgAsString(i).ToLowerInvariant();
            if (s == "p1")
            {
                return Target.P1;
            }
            else if (s == "p2")
            {
                return Target.P2;
            }
            else
            {
                throw new ArgumentException(F() + "Unknown target: " + s);
            }
        }

        /// <summary>
        /// Only "true" in any letter case gives true. Any other text, such as "yes" or "1", gives
        /// false without an error.
        /// </summary>
        public bool ArgAsBool(int i)
        {
            return ArgAsString(i).ToLowerInvariant() == "true";
        }

        /// <summary>
        /// Writes the name, the arguments joined by ", ", then ");" and a newline, so name f with
        /// args a and b becomes "f(a, b);" plus a newline. Nothing is quoted or escaped.
        /// </summary>
        public string ToCode()
        {
            string s = Name + "(";
            for (int i = 0; i < Args.Count; i++)
            {
                s += Args[i];
                if (i < Args.Count - 1) { s += ", "; }
            }

            return s + ");\n";
        }

        public override string ToString()
        {
            return ToCode();
        }
    }
}
