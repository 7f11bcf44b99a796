/*
 * Emits JSON text token by token while a stack of scopes tracks where the writer stands. Each
 * value first passes through WriteDeferredName, which prints any pending member name, and then
 * BeforeValue, which writes the comma, colon or line break the scope needs and moves the scope on.
 * Names are held back until their value arrives, so NullValue can still drop the whole member.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace com.google.gson.stream
{
    /// <summary>
    /// Writes JSON text, one token at a time, to a TextWriter: compact, or indented after
    /// SetIndent. A member whose value is null is left out unless nulls are serialized. A strict
    /// writer takes one top-level value and no NaN or infinite numbers; a lenient one takes both.
    /// </summary>
    public class JsonWriter
    {
        /// <summary>A number to be written by its own text, as Java's Number is.</summary>
        public sealed class Number
        {
            public readonly object Value;
            public Number(object value) { Value = value; }
            public override string ToString() { return JsonPrimitive.NumberToString(Value); }
        }

        /// <summary>
        /// Empty and non-empty scopes differ in whether the next value needs a comma first;
        /// DanglingName means a name was written and its colon is still due.
        /// </summary>
        private enum Scope { EmptyDocument, NonEmptyDocument, EmptyArray, NonEmptyArray, EmptyObject, DanglingName, NonEmptyObject, Closed }

        private readonly TextWriter @out;
        /// <summary>
        /// EmptyDocument is the bottom scope and is never popped; opened arrays and objects are
        /// pushed above it.
        /// </summary>
        private readonly List<Scope> stack = new List<Scope> { Scope.EmptyDocument };
        private string indent = "";
        private string deferredName;
        private bool lenient, htmlSafe, serializeNulls = true;

        public JsonWriter(TextWriter @out)
        {
            this.@out = @out ?? throw new ArgumentNullException("out");
        }

        /// <summary>For a writer that builds something other than text.</summary>
        protected JsonWriter() { @out = TextWriter.Null; }

        /// <summary>
        /// A null indent counts as empty, which keeps the output compact on one line.
        /// </summary>
        public void SetIndent(string indent) { this.indent = indent ?? ""; }
        public void SetLenient(bool lenient) { this.lenient = lenient; }
        public bool IsLenient() { return lenient; }
        /// <summary>HTML-safe output escapes &lt; &gt; &amp; = and ' so the text can sit inside a page.</summary>
        public void SetHtmlSafe(bool htmlSafe) { this.htmlSafe = htmlSafe; }
        public bool IsHtmlSafe() { return htmlSafe; }
        public void SetSerializeNulls(bool serializeNulls) { this.serializeNulls = serializeNulls; }
        public bool GetSerializeNulls() { return serializeNulls; }

        private Scope Peek() { return stack[stack.Count - 1]; }
        private void Replace(Scope s) { stack[stack.Count - 1] = s; }

        /// <summary>
        /// A pending name is printed before the bracket, so an array can be an object member.
        /// </summary>
        public virtual JsonWriter BeginArray() { WriteDeferredName(); return Open(Scope.EmptyArray, '['); }
        public virtual JsonWriter EndArray() { return Close(Scope.EmptyArray, Scope.NonEmptyArray, ']'); }
        public virtual JsonWriter BeginObject() { WriteDeferredName(); return Open(Scope.EmptyObject, '{'); }
        public virtual JsonWriter EndObject() { return Close(Scope.EmptyObject, Scope.NonEmptyObject, '}'); }

        private JsonWriter Open(Scope empty, char bracket)
        {
            // BeforeValue runs for the container as for any other value, writing its comma or
            // colon and marking the parent non-empty.
            BeforeValue();
            stack.Add(empty);
            @out.Write(bracket);
            return this;
        }

        private JsonWriter Close(Scope empty, Scope nonempty, char bracket)
        {
            Scope context = Peek();
            // Closing an array while an object is innermost, or the reverse, throws, and so does
            // closing with a name still waiting for its value.
            if (context != nonempty && context != empty) throw new InvalidOperationException("Nesting problem.");
            if (deferredName != null) throw new InvalidOperationException("Dangling name: " + deferredName);
            stack.RemoveAt(stack.Count - 1);
            // Only a non-empty container gets a line break before its closing bracket, so an empty
            // one prints as [] or {} even when indented.
            if (context == nonempty) NewLine();
            @out.Write(bracket);
            return this;
        }

        /// <summary>The name of the next member; it is written with its value.</summary>
        public virtual JsonWriter Name(string name)
        {
            if (name == null) throw new ArgumentNullException("name");
            // A name needs an object innermost and no name pending; DanglingName is never
            // innermost here, because a name is printed only together with its value.
            if (deferredName != null || (Peek() != Scope.EmptyObject && Peek() != Scope.NonEmptyObject))
                throw new InvalidOperationException("Name outside an object, or two names in a row");
            deferredName = name;
            return this;
        }

        private void WriteDeferredName()
        {
            if (deferredName == null) return;
            // The comma for the previous member goes before the name, because BeforeValue writes
            // commas only in arrays.
            if (Peek() == Scope.NonEmptyObject) @out.Write(',');
            NewLine();
            // DanglingName makes the next BeforeValue write the colon and mark the object
            // non-empty.
            Replace(Scope.DanglingName);
            WriteString(deferredName);
            deferredName = null;
        }

        public virtual JsonWriter Value(string value)
        {
            if (value == null) return NullValue();
            WriteDeferredName();
            BeforeValue();
            WriteString(value);
            return this;
        }

        public virtual JsonWriter Value(bool value)
        {
            WriteDeferredName();
            BeforeValue();
            @out.Write(value ? "true" : "false");
            return this;
        }

        public virtual JsonWriter Value(long value)
        {
            WriteDeferredName();
            BeforeValue();
            @out.Write(value.ToString(CultureInfo.InvariantCulture));
            return this;
        }

        public virtual JsonWriter Value(double value)
        {
            return Value(new Number(value));
        }

        public virtual JsonWriter Value(Number value)
        {
            if (value == null || value.Value == null) return NullValue();
            // The number is checked before anything is written, so a refused number leaves the
            // output and any pending name untouched.
            string text = value.ToString();
            if (!lenient && (text == "NaN" || text == "Infinity" || text == "-Infinity"))
                throw new ArgumentException("Numeric values must be finite, but was " + text);
            WriteDeferredName();
            BeforeValue();
            @out.Write(text);
            return this;
        }

        /// <summary>A member whose value is null goes entirely unless nulls are serialized.</summary>
        public virtual JsonWriter NullValue()
        {
            // With a pending name and nulls not serialized, the name is discarded and nothing is
            // printed, so the member vanishes; a null in an array or at top level is always
            // written.
            if (deferredName != null)
            {
                if (!serializeNulls)
                {
                    deferredName = null;
                    return this;
                }
                WriteDeferredName();
            }
            BeforeValue();
            @out.Write("null");
            return this;
        }

        private void BeforeValue()
        {
            switch (Peek())
            {
                // A lenient writer accepts further top-level values and writes them one after
                // another with no separator.
                case Scope.NonEmptyDocument:
                    if (!lenient) throw new InvalidOperationException("JSON must have only one top-level value.");
                    Replace(Scope.NonEmptyDocument);
                    break;
                case Scope.EmptyDocument:
                    Replace(Scope.NonEmptyDocument);
                    break;
                case Scope.EmptyArray:
                    Replace(Scope.NonEmptyArray);
                    NewLine();
                    break;
                case Scope.NonEmptyArray:
                    @out.Write(',');
                    NewLine();
                    break;
                case Scope.DanglingName:
                    // With indentation a space follows the colon, as in "name": value.
                    @out.Write(indent.Length == 0 ? ":" : ": ");
                    Replace(Scope.NonEmptyObject);
                    break;
                // This covers EmptyObject, NonEmptyObject and Closed, so a value in an object
                // without a name, or after Close, throws.
                default:
                    throw new InvalidOperationException("Nesting problem.");
            }
        }

        private void NewLine()
        {
            if (indent.Length == 0) return;
            @out.Write('\n');
            // Indents once per open array or object, and the bottom document scope adds none. For
            // example, with an indent of two spaces inside one object the stack holds two scopes,
            // so a member line starts with two spaces. Close pops its scope first, so the closing
            // bracket lines up with its parent.
            for (int i = 1; i < stack.Count; i++) @out.Write(indent);
        }

        private void WriteString(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length + 2);
            sb.Append('"');
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '<': case '>': case '&': case '=': case '\'':
                        if (htmlSafe) sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else sb.Append(c);
                        break;
                    default:
                        // Control characters and the two line separators JavaScript rejects are escaped.
                        if (c < 0x20 || c == '\u2028' || c == '\u2029') sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
            @out.Write(sb.ToString());
        }

        public virtual void Flush()
        {
            @out.Flush();
        }

        /// <summary>Closes the underlying writer; the document must be complete.</summary>
        public virtual void Close()
        {
            // The underlying writer is disposed before the completeness check, so it is closed
            // even when Close then throws.
            @out.Dispose();
            // Complete means only the bottom scope is left and it holds a value, so an empty
            // document also fails.
            if (stack.Count > 1 || Peek() != Scope.NonEmptyDocument) throw new IOException("Incomplete document");
            // Marks the writer closed, so BeforeValue rejects any later value.
            Replace(Scope.Closed);
        }
    }
}
