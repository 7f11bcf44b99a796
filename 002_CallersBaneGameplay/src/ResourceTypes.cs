/*
 * Extension helpers linking ResourceType and SacrificeType. They provide fixed listings of each
 * enum, casts between the two by underlying value, and short display names. CARDS is the one
 * SacrificeType that ToResource refuses to convert.
 */
using System;

namespace CallersBane.Gameplay {
  public static class ResourceTypes {

    /// <summary>
    /// This order (DECAY, ORDER, ENERGY, GROWTH, SPECIAL) also decides ties in Resources.PayGeneric
    /// and the step order in WildResources.Sub.
    /// </summary>
    public static readonly ResourceType[] All = new ResourceType[] {
      ResourceType.DECAY, ResourceType.ORDER, ResourceType.ENERGY, ResourceType.GROWTH, ResourceType.SPECIAL};

    public static readonly SacrificeType[] AllSacrifice = new SacrificeType[] {
      SacrificeType.DECAY, SacrificeType.ORDER, SacrificeType.ENERGY, SacrificeType.GROWTH, SacrificeType.SPECIAL, SacrificeType.CARDS};

    public static SacrificeType ToSacrifice(this ResourceType t) { return (SacrificeType)t;}
    public static bool IsCards(this SacrificeType t) { return t == SacrificeType.CARDS; }
    public static bool IsResource(this SacrificeType t) { return t != SacrificeType.CARDS; }
    
    public static ResourceType ToResource(this SacrificeType t) {
      if (t == SacrificeType.CARDS) {
        throw new InvalidOperationException("Can't convert CARDS to ResourceType");
      }
      return (ResourceType)t;
    }

    public static string JavaName(this ResourceType t) { return t.ToString(); }
    public static string JavaName(this SacrificeType t) { return t.ToString(); }

    /// <summary>
    /// Any type other than the four listed, SPECIAL included, falls through to "S".
    /// </summary>
    public static string ShortName(this ResourceType t) {
      switch (t) {
        case ResourceType.GROWTH: return "G";
        case ResourceType.ENERGY: return "E";
        case ResourceType.ORDER: return "O";
        case ResourceType.DECAY: return "D";
      }
      return "S";
    }
  }
}
