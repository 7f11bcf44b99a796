/*
 * An IOException subtype that keeps only a message.
 */
using System.IO;

namespace java.util.zip
{
    public class ZipException : IOException
    {
        public ZipException(string message) : base(message) { }
    }
}
