/*
 * Represents a named setup function with checked arguments and writes it out as call text, such as
 * Name(a, 1, true, Inner(x)). The constructor accepts only strings, ints, longs, bools or nested
 * calls, which lets Arg treat any other value as an int. Strings are checked and escaped through
 * PipeText. A nested call may not have a string argument that PipeText says needs escaping.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CallersBane.Server.Campaign
{
    public sealed class SetupCall
    {
        private readonly object[] args;

        public SetupCall(string name, IEnumerable<object> args)
        {
            // Name must be non-empty and hold only letters or digits, and char.IsLetterOrDigit
            // also accepts non-ASCII letters.
            if (string.IsNullOrWhiteSpace(name) || name.Any(c => !char.IsLetterOrDigit(c)))
                throw new ArgumentException("A setup function's name is letters and digits: '" + name + "'.", nameof(name));
            Name = name;
            if (args == null) throw new ArgumentNullException(nameof(args));
            // The arguments are copied into an array, so the checks below hold for the stored list
            // even if the caller's sequence changes later.
            this.args = args.ToArray();
            foreach (var arg in this.args)
            {
                if (arg is SetupCall call)
                    call.CheckNestable();
                else if (arg is string text)
                    PipeText.Check(text);
                else if (!(arg is long) && !(arg is int) && !(arg is bool))
                    throw new ArgumentException("A setup argument is a string, a whole number, a boolean or a call: " + arg?.ToString(), nameof(args));
            }
        }

        public string Name { get; }

        public IReadOnlyList<object> Args => args;

        public string ToCode() => Name + "(" + string.Join(", ", args.Select(Arg)) + ")";

        public override string ToString() => ToCode();

        private static string Arg(object value)
        {
            if (value is SetupCall call) return call.ToCode();
            if (value is string text) return PipeText.Escape(text);
            if (value is bool flag) return flag ? "true" : "false";
            if (value is long number) return number.ToString(CultureInfo.InvariantCulture);
            // Only an int can reach this line, because the constructor rejected every other type.
            return ((int)value).ToString(CultureInfo.InvariantCulture);
        }

        private void CheckNestable()
        {
            foreach (var arg in args)
            {
                // Only string arguments are tested here; numbers and bools pass unchecked.
                if (arg is string text && PipeText.NeedsEscape(text))
                    throw new ArgumentException("A nested setup call can't have an argument with ',' or ';': '" + text + "'.");
            }
        }
    }
}
