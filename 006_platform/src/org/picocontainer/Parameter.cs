/*
 * An empty parameter type with ZERO, a shared empty array.
 */
namespace org.picocontainer {

public sealed class Parameter {
  public Parameter() { }
  public static readonly Parameter[] ZERO = new Parameter[0];
}
}
