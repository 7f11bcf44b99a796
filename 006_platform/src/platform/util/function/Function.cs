/*
 * Holds a parsed function call, made of a name and its raw argument strings. Arguments are
 * converted on demand into strings, numbers, booleans, enums or nested functions. A missing or
 * malformed argument raises ArgumentException with the function name as a prefix. The call can
 * also be rendered back into code text or into a RuleSpec.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static battle.Game;
using CallersBane.Gameplay;
using java.lang;
using org.apache.commons.lang3;

namespace platform.util.function {
	public class Function {
		public readonly string name;
		public readonly List<string>	args;

		public Function(string name) : this(name, new List<string>()) {}
		
		public Function(string name, List<string> args) {
			this.name	= name;
			this.args	= args;
		}

		public Function(string name, params string[] arguments) {
			this.name	= name;
			this.args	= arguments.ToList();
		}

		/// <summary>
		/// Nested calls are parsed again from the argument's text each time this is called.
		/// </summary>
		public List<Function>	ArgAsFunctions(int i) {
			return FunctionParserUtil.Parse(ArgAsString(i));
		}

		public Function			ArgAsFunction(int i) {
			var fns = ArgAsFunctions(i);
			if (fns.Count != 1) {
				throw new ArgumentException(F() + "Expected only one function.");
			}
			return fns[0];
		}

		public string ArgAsString(int i) {
			if (i >= args.Count) {
				throw new ArgumentException(F() + "Too few arguments supplied.");
			}
			return args[i];
		}

		private string F() {
			return "Function '" + name + "': ";
		}

		/// <summary>
		/// The default is returned only when the index is past the end; an existing argument is
		/// returned even if it is empty.
		/// </summary>
		public string ArgAsString(int i, string def) {
			if (i >= args.Count) {
				return def;
			}
			return ArgAsString(i);
		}

		public short ArgAsShort(int i) {
			try {
				return JavaNumbers.ParseShort(ArgAsString(i));
			} catch (NumberFormatException) {
				// A missing argument has already thrown ArgumentException inside ArgAsString
				// before parsing, so this handler covers only text that can't be parsed.
				throw new ArgumentException(F() + "Expected integer. Got '" + ArgAsString(i) + "'");
			}
		}

		public int ArgAsInt(int i) {
			try {
				return JavaNumbers.ParseInt(ArgAsString(i));
			} catch (NumberFormatException) {
				throw new ArgumentException(F() + "Expected integer. Got '" + ArgAsString(i) + "'");
			}
		}

		public long ArgAsLong(int i) {
			try {
				return JavaNumbers.ParseLong(ArgAsString(i));
			} catch (NumberFormatException) {
				throw new ArgumentException(F() + "Expected integer. Got '" + ArgAsString(i) + "'");
			}
		}

		/// <summary>
		/// A starting index past the end gives an empty list rather than an error.
		/// </summary>
		public List<string> RestAsStringList(int i) {
			var strings = new List<string>();

			for (int j = i; j < args.Count; j++) {
				strings.Add(ArgAsString(j));
			}

			return strings;
		}

		public List<short> RestAsShortList(int i) {
			var shorts = new List<short>();

			for (int j = i; j < args.Count; j++) {
				shorts.Add(ArgAsShort(j));
			}

			return shorts;
		}

		public bool ArgAsBool(int i) {
			return JavaNumbers.ParseBoolean(ArgAsString(i).ToLowerInvariant());
		}

		public T ArgAsEnum<T>(int i) where T : struct, System.Enum {
			var value = JString.Trim(ArgAsString(i));
			string vLower = value.ToLowerInvariant();
			
			T? nearest = null;
			int dist = Int32.MaxValue;
			
			// Matching is case-insensitive after trimming. On a miss, the member with the smallest
			// Levenshtein distance is suggested, and the first one found wins a tie.
			foreach (T val in Enum.GetValues(typeof(T))) {
				string vlString = JavaEnums.ToString(val).ToLowerInvariant();
				if (vlString.Equals(vLower)) {
					return val;
				}
				int nDist = StringUtils.GetLevenshteinDistance(vLower, vlString);
				if (nDist < dist) {
					nearest = val;
					dist = nDist;
				}
			}

			throw new ArgumentException(
				F() + "Unknown " + typeof(T).Name + ". Got '" + value + "'." +
				(nearest.HasValue ? " Did you mean '" + JavaEnums.ToString(nearest.Value).ToLowerInvariant() + "'?" : "")
			);
		}
		
		public string ToCode() {
			string str = name + "(";
			for (int i = 0; i < args.Count; i++) {
				var arg = args[i];
				str += arg;
				if (i < args.Count - 1) {
					str += ", ";
				}
			}
			// Example: name max with arguments a and b renders as max(a, b); followed by a
			// newline.
			str += ");\n";
			return str;
		}

		public RuleSpec ToRuleSpec() { return new RuleSpec(name, args.ToArray()); }
	}
}
