/*
 * An unchecked exception that carries a message and, optionally, a cause to the RuntimeException
 * base.
 */
using java.lang;

namespace com.valralor.commons.system
{
    public class NotFoundException : RuntimeException
    {
        private const long serialVersionUID = -9003613035462095099L;

        public NotFoundException(string message)
            : base(message)
        {
            // super
        }

        public NotFoundException(string message, System.Exception cause)
            : base(message, cause)
        {
            // super
        }
    }
}
