/*
 * An exception carrying a message and, optionally, the exception that caused it.
 */
using System;

namespace org.picocontainer {

public class PicoException : Exception {
  public PicoException(string message) : base(message) { }
  public PicoException(string message, Exception cause) : base(message, cause) { }
}
}
