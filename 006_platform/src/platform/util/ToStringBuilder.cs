/*
 * Builds a text form of any object by reflection, such as "TypeName{ a=1 b=x}". It lists the
 * object's own and inherited instance fields, readonly ones included, in declaration order within
 * each class.
 */
using java.lang;
using StringBuilder = System.Text.StringBuilder;

namespace platform.util {
    public abstract class ToStringBuilder {
        public static string ReflectionToString(object o) {
            StringBuilder sb = new StringBuilder();
            Head(sb, o);
            Fields(sb, o);
            Tail(sb, o);
            return sb.ToString();
        }

        private static void Head(StringBuilder sb, object o) {
            sb.Append(o.GetType().Name).Append("{");
        }

        private static void Fields(StringBuilder sb, object o) {
            foreach (var field in ReflectionUtil.GetDeclaredAndInheritedFields(o.GetType(), true)) {
                // Fields marked [NonSerialized] are left out of the text.
                if (field.IsNotSerialized) continue;
                sb.Append(" ").Append(field.Name).Append("=").Append(JString.ValueOf(field.GetValue(o)));
            }
        }

        private static void Tail(StringBuilder sb, object o) {
            sb.Append("}");
        }
    }
}
