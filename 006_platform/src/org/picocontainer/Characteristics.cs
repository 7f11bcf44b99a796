/*
 * Two named property tokens, CACHE and NO_CACHE; new Property values can only be made inside this
 * assembly.
 */
namespace org.picocontainer {

public static class Characteristics {
  public static readonly Property CACHE = new Property("cache");
  public static readonly Property NO_CACHE = new Property("no-cache");

  public sealed class Property {
    public readonly string Name;
    internal Property(string name) { Name = name; }
  }
}
}
