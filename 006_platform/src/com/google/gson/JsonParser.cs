using System;
using System.Globalization;
using System.Text;
using java.lang;

namespace com.google.gson
{
    /// <summary>
    /// Reads a <see cref="JsonElement"/> from a string.
    ///
    /// <para>This class is not thread safe; <see cref="Parse"/> uses a fresh
    /// <tt>JsonParser</tt> instance for each JSON document.</para>
    /// </summary>
    public sealed class JsonParser
    {
        /// <summary>
        /// Limit on how many objects and arrays may be open at once; opening the 101st nested level
        /// throws.
        /// </summary>
        public const int MaxDepth = 100;

        /// <summary>
        /// Input text, index of the next unread character, and the current nesting count. Every
        /// reader method shares them, and pos only ever moves forward.
        /// </summary>
        private string s;
        private int pos;
        private int depth;

        /// <summary>
        /// Returns a parsed representation of <tt>json</tt>.
        /// 
        /// @throws JsonSyntaxException
        ///     if the string cannot be parsed as valid JSON.
        /// </summary>
        public JsonElement Parse(string json)
        {
            // A fresh instance starts with pos and depth at zero. ParseText resets pos but not
            // depth, so this is what lets one JsonParser object be called repeatedly.
            return new JsonParser().ParseText(json);
        }

        private JsonElement ParseText(string json)
        {
            // A null argument raises ArgumentNullException rather than a syntax error.
            this.s = json ?? throw new ArgumentNullException("json");
            pos = 0;

            try
            {
                // Any input made only of whitespace and comments, not just an empty string, gives
                // JsonNull.
                if (Peek() == -1)
                {
                    return JsonNull.INSTANCE; // treat empty as null
                }
                else
                {
                    JsonElement result = ReadValue();
                    // Only whitespace and comments may follow the top-level value. For example, "1
                    // 2" reads 1 with pos at 1, then Peek skips the space and returns '2', which
                    // throws at column 3.
                    if (Peek() != -1)
                    {
                        throw Syntax("Did not consume the entire document.");
                    }
                    return result;
                }
            }
            catch (IndexOutOfRangeException e)
            {
                // An index overrun anywhere during reading is reported as a syntax error that
                // keeps the original exception as its cause.
                throw new JsonSyntaxException("End of input", e);
            }
            catch (FormatException e)
            {
                throw new JsonSyntaxException(e);
            }
        }

        private JsonSyntaxException Syntax(string message)
        {
            return new JsonSyntaxException(message + " at line 1 column " + (pos + 1).ToString());
        }

        /// <summary>
        /// Skips whitespace and comments until the next significant character.
        /// Returns that character, or -1 at the end of input.
        /// </summary>
        private int Peek()
        {
            while (pos < s.Length)
            {
                int c = s[pos];

                // Only these four characters count as whitespace; a form feed, for instance, is
                // returned as significant.
                if (c == ' ' || c == '\t' || c == '\n' || c == '\r')
                {
                    pos++;
                }
                else if (c == '#')
                {
                    // The comment runs up to the next \n or \r. The line break itself is consumed
                    // later by the whitespace branch.
                    SkipToEol();
                }
                else if (c == '/' && pos + 1 < s.Length)
                {
                    if (s[pos + 1] == '/')
                    {
                        SkipToEol();
                    }
                    else if (s[pos + 1] == '*')
                    {
                        int end = s.IndexOf("*/", pos + 2, StringComparison.Ordinal);
                        if (end < 0)
                        {
                            throw Syntax("Unterminated comment");
                        }
                        pos = end + 2;
                    }
                    else
                    {
                        // A '/' not starting a comment is returned as significant. The last branch
                        // also does this for a '/' at the very end. ReadUnquoted stops at '/', so
                        // in value position this produces "Expected value".
                        return c;
                    }
                }
                else
                {
                    return c;
                }
            }

            return -1;
        }

        private void SkipToEol()
        {
            while (pos < s.Length && (s[pos] != '\n' && s[pos] != '\r'))
            {
                pos++;
            }
        }

        private JsonElement ReadValue()
        {
            int i = Peek();
            switch (i)
            {
                case '{':
                case '[':
                    // Depth is counted before the container is read and restored after it
                    // completes, so sibling containers do not accumulate depth.
                    depth++;
                    if (depth > MaxDepth)
                    {
                        throw Syntax("Nested deeper than " + MaxDepth + " levels");
                    }
                    JsonElement element = i == '{' ? (JsonElement)ReadObject() : ReadArray();
                    depth--; // Done iterating over things nested within this
                    return element;
                case '\'':
                case '"':
                    // Skips the opening quote. The string ends only at the same quote character,
                    // so 'a"b' reads as a"b.
                    pos++;
                    return new JsonPrimitive(ReadQuoted(i));


                case -1:
                    throw Syntax("End of input");
                default:
                    // Every other character, including digits, '-' and letters, starts an unquoted
                    // literal.
                    return ReadLiteral();
            }
        }

        private JsonObject ReadObject()
        {
            // Consumes the '{'; both "{}" and "{ }" then return an empty object.
            pos++;
            var result = new JsonObject();

            if (Peek() == '}')
            {
                pos++;
                return result;
            }

            while (true)
            {
                int c = Peek();

                string name;
                if (c == '"' || c == '\'')
                {
                    pos++;
                    name = ReadQuoted(c);
                }
                else
                {
                    name = ReadUnquoted();
                    // An empty name means the next character is a delimiter. For example, the '}'
                    // after the comma in "{a:1,}" stops ReadUnquoted at once, so a trailing
                    // separator is rejected.
                    if (name.Length == 0)
                    {
                        throw Syntax("Expected name");
                    }
                }

                c = Peek();
                if (c == ':')
                {
                    pos++;
                }
                else if (c == '=')
                {
                    pos++;
                    // The '>' of "=>" must follow '=' directly, because this check reads s[pos]
                    // without skipping whitespace.
                    if (pos < s.Length && s[pos] == '>')
                    {
                        pos++;
                    }
                }
                else
                {
                    throw Syntax("Expected ':'");
                }

                result.Add(name, ReadValue());
                c = Peek();
                // A ',' or ';' continues with another pair. Anything else ends the loop, and that
                // character must then be '}'.
                if (c == ',' || c == ';')
                {
                    pos++;
                }
                else
                {
                    break;
                }
            }

            if (Peek() != '}')
            {
                // For example, "{a:1 b:2}" fails here, because 'b' is neither a separator nor '}'.
                throw Syntax("Unterminated object");
            }
            
            pos++;
            return result;
        }

        private JsonArray ReadArray()
        {
            pos++;

            var result = new JsonArray();
            if (Peek() == ']')
            {
                pos++;
                return result;
            }

            while (true)
            {
                // A trailing or leading separator, as in "[1,]" or "[,1]", reaches ReadLiteral on
                // ']' or ','. ReadUnquoted then returns nothing, which raises "Expected value".
                result.Add(ReadValue());
                int c = Peek();
                if (c == ',' || c == ';')
                {
                    pos++;
                }
                else
                {
                    break;
                }
            }

            if (Peek() != ']')
            {
                throw Syntax("Unterminated array");
            }
            
            pos++;
            return result;
        }

        /// <summary>
        /// Called with pos just past the opening quote. It returns with pos just past the closing
        /// quote. Raw newlines and control characters are kept as they are.
        /// </summary>
        private string ReadQuoted(int quote)
        {
            StringBuilder builder = new StringBuilder();
            while (true)
            {
                if (pos >= s.Length)
                {
                    throw Syntax("Unterminated string");
                }

                int c = s[pos++];

                if (c == quote)
                {
                    return builder.ToString();
                }

                if (c == '\\')
                {
                    if (pos >= s.Length)
                    {
                        throw Syntax("Unterminated escape sequence");
                    }
                    c = s[pos++];
                    switch (c)
                    {
                        case 'u':
                            if (pos + 4 > s.Length)
                            {
                                throw Syntax("Unterminated escape sequence");
                            }
                            builder.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            pos += 4;
                            break;

                        case 't':
                            builder.Append('\t');
                            break;

                        case 'b':
                            builder.Append('\b');
                            break;

                        case 'n':
                            builder.Append('\n');
                            break;

                        case 'r':
                            builder.Append('\r');
                            break;

                        case 'f':
                            builder.Append('\f');
                            break;

                        // Any other escaped character stands for itself, which covers \", \\, \/
                        // and \' as well as unlisted letters.
                        default:
                            builder.Append((char)c);
                            break;
                    }

                }
                else
                {
                    builder.Append((char)c);
                }
            }
        }

        /// <summary>
        /// Returns the string up to but not including any delimiter characters.
        /// </summary>
        private string ReadUnquoted()
        {
            int start = pos;
            while (pos < s.Length)
            {
                var c = s[pos];
                // Quotes and most punctuation are not delimiters, so they become part of an
                // unquoted token.
                if ("/\\;#={}[]:, \t\f\r\n".IndexOf(c) >= 0)
                {
                    break;
                }
                pos++;
            }
            // The result is empty when the first character is already a delimiter; callers treat
            // this as an error.
            return s.Substring(start, pos - start);
        }

        private JsonElement ReadLiteral()
        {
            string literal = ReadUnquoted();
            if (literal.Length == 0)
            {
                throw Syntax("Expected value");
            }

            // The match is case-sensitive, so True becomes the string "True".
            switch (literal)
            {
                case "true":
                    return new JsonPrimitive(true);
                case "false":
                    return new JsonPrimitive(false);
                case "null":
                    return JsonNull.INSTANCE;
            }

            if (IsNumber(literal))
            {
                // The number is kept as its source text; conversion waits until a value method is
                // called.
                return new JsonPrimitive(new LazilyParsedNumber(literal));
            }

            // Any other token becomes a string value. Examples are abc, and 1e, where the exponent
            // has no digits.
            return new JsonPrimitive(literal);
        }

        /// <summary>
        /// Returns true if the string is a JSON-formatted number.
        /// </summary>
        private static bool IsNumber(string t)
        {
            // m counts mantissa digits on both sides of the '.', so ".5" and "5." pass while "."
            // and "-" fail. For "-1.5e+3", c goes 1, 2, 3, 4, 5, 6, 7, with m = 2 and m2 = 1, and
            // ends equal to n. char.IsDigit also accepts non-ASCII decimal digits.
            var c = 0;
            var n = t.Length;
            if (c < n && t[c] == '-') c++; // '-'?
            var m = 0;
            while (c < n && char.IsDigit(t[c])) { c++; m++; } // Digit*
            if (c < n && t[c] == '.') { c++; while (c < n && char.IsDigit(t[c])) { c++; m++; } } // ('.' Digit+)? 
            if (m == 0) return false;
            if (c < n && (t[c] == 'e' || t[c] == 'E')) { c++; if (c < n && (t[c] == '+' || t[c] == '-')) c++; var m2 = 0; while (c < n && char.IsDigit(t[c])) { c++; m2++; }; if (m2 == 0) return false; } // (('e' | 'E') ('+' | '-')? Digit+)?
            // Leftover characters reject the token; for example, "12abc" stops at c = 2 of 5.
            return c == n;
        }
    }
}
