/*
 * Declares a generic schema contract whose only member returns the message name.
 */
namespace com.dyuproject.protostuff
{
    public interface Schema<T>
    {
        string MessageName();
    }
}
