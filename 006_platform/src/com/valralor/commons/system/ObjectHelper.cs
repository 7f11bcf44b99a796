/*
 * Rejects null arguments with an ArgumentException that names the argument.
 */
namespace com.valralor.commons.system
{
    public sealed class ObjectHelper
    {
        public static void VerifyNotNull(string name, object value)
        {
            if (value == null)
            {
                throw new System.ArgumentException(string.Format("{0} can not be null.", name));
            }
        }

    }
}
