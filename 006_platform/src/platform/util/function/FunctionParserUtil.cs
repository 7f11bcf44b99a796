/*
 * Splits text into top-level function calls at commas or semicolons outside brackets. Each call is
 * then split into a name and its argument strings. The arguments stay as unparsed text for
 * Function to convert later.
 */
using System;
using System.Collections.Generic;
using java.lang;

namespace platform.util.function {
	public class FunctionParserUtil {
		public static List<Function> Parse(string str) {
			var strings = ParseFunctionStrings(str);
			var functions = new List<Function>();
			foreach (string functionStr in strings) {
				string funcStr	= JString.Trim(functionStr);
				int open		= funcStr.IndexOf('(');
				if (open == -1) {
					functions.Add(new Function(funcStr));
					continue;
				}
				string name = funcStr.Substring(0, open);
				if (name.Length == 0) {
					throw new ArgumentException("A function needs a name.");
				}
				// The last closing bracket ends the argument list, so nested calls inside it stay
				// intact as argument text.
				int close = funcStr.LastIndexOf(')');
				if (close == -1) {
					throw new ArgumentException(name + ": Missing end ).");
				}
				if (close < open) {
					throw new ArgumentException(name + ": Invalid function, found ) to the left of (.");
				}
				var arguments = ParseFunctionStrings(funcStr.Substring(open + 1, close - open - 1));
				functions.Add(new Function(name, arguments));
			}
			return functions;
		}
		public static List<string> ParseFunctionStrings(string str) {
			var functions		= new List<string>();
			int brackets		= 0;
			int index			= 0;
			bool lastIsBackslash = false;
			for (int k = 0; k < str.Length; k++) {
				char charAt = str[k];
				if (charAt == '(') {
					brackets++;
				} else if (charAt == ')') {
					// A call ends when its outermost bracket closes, and the whole call text, name
					// included, becomes one entry. Example: a(b, c), d yields a(b, c) and d.
					if (--brackets == 0) {
						Add(str.Substring(index, k + 1 - index), functions);
						index = k + 1;
					}
				} else if (brackets == 0) {
					// A separator preceded by a backslash is kept, and backslashes are removed
					// from plain items, so a\,b stays one item, a,b.
					if (!lastIsBackslash && IsFunctionSeparator(charAt)) {
						if (index != k) {
							Add(str.Substring(index, k - index).Replace("\\", ""), functions);
						}
						index = k + 1;
					}
				}
				lastIsBackslash = charAt == '\\';
			}
			if (brackets != 0) {
				throw new ArgumentException("Invalid function (forgot to open/close a bracket?)");
			}
			if (index < str.Length) {
				Add(str.Substring(index, str.Length - index).Replace("\\", ""), functions);
			}
			return functions;
		}

		private static void Add(string str, List<string> @out) {
			str = JString.Trim(str);
			if (str.Length == 0) {
				return;
			}
			@out.Add(str);
		}

		private static bool IsFunctionSeparator(char c) {
			return c == ',' || c == ';';
		}
	}
}
