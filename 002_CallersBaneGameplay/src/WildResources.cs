/*
 * A resource pool where SPECIAL acts as wild: a shortfall in any other type can be covered from
 * SPECIAL, both when checking and when paying. WildPermanentResources changes only Set.
 */
using System;
using System.Linq;


namespace CallersBane.Gameplay {

  public class WildResources : Resources {
    
    public WildResources() : base() {}
    
    public WildResources(int decay, int order, int energy, int growth) : base(decay, order, energy, growth) { }
    
    /// <summary>
    /// Keeps this pool's own SPECIAL count and copies everything else, Generic included.
    /// </summary>
    public override void Set(Resources to) {
      int wild = this[ResourceType.SPECIAL];
      base.Set(to);
      this[ResourceType.SPECIAL] = wild;
    }

    /// <summary>
    /// With ENERGY 1 and SPECIAL 2, a cost of ENERGY 2 plus SPECIAL 1 needs 1 + 1 = 2 wild, so it
    /// is affordable.
    /// </summary>
    public override bool CanAfford(Resources cost) {
      int wildNeeded = 0;
      foreach (var t in ResourceTypes.All) {
        int costAmount = cost[t];
        if (t == ResourceType.SPECIAL) {
          wildNeeded += costAmount;
        } else if (costAmount > this[t]) {
          wildNeeded += costAmount - this[t];
        }
      }
      return wildNeeded <= this[ResourceType.SPECIAL] && CoversGeneric(cost);
    }

    /// <summary>
    /// Each type's shortfall is taken from SPECIAL before its remainder. A failing Dec throws with
    /// earlier deductions already applied, so call CanAfford first.
    /// </summary>
    public override void Sub(Resources cost) {
      foreach (var t in ResourceTypes.All) {
        if (t == ResourceType.SPECIAL) {
          Dec(t, cost[t]);
        } else {
          int costAmount = cost[t];
          int deduction = Math.Max(0, costAmount - this[t]);
          if (deduction > 0) {
            Dec(ResourceType.SPECIAL, deduction);
          }
          Dec(t, costAmount - deduction);
        }
      }
      PayGeneric(cost.Generic);
    }
  }
  
  public sealed class WildPermanentResources : WildResources {
    
    /// <summary>
    /// Copies all five slots, SPECIAL included, and leaves Generic unchanged.
    /// </summary>
    public override void Set(Resources to) {
      Array.Copy(to.ToArray(), amounts, amounts.Length);
    }
  }

  public class IllegalActionException : Exception {
    public IllegalActionException(string message) : base(message) { }
  }
}
