/*
 * Keeps a count per resource type in a five-slot array indexed by enum value. It also holds a
 * Generic amount that any type can pay and a LIFO list of units converted to wild. CanAfford
 * checks a cost against all of these, and the protected PayGeneric spends Generic one unit at a
 * time; Add, Sub and Set change the instance in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace CallersBane.Gameplay {

  public class Resources {
    
    protected readonly int[] amounts = new int[5];
    
    public Resources() {}
    
    /// <summary>
    /// The counts go into this instance's own array, but the converted-wild list is not copied, so
    /// the copy starts with none.
    /// </summary>
    public Resources(Resources copy) {
      Array.Copy(copy.amounts, amounts, amounts.Length);
      Generic = copy.Generic;
    }
    
    public Resources(int decay, int order, int energy, int growth) { Set(decay, order, energy, growth); }
    
    public Resources(ResourceType type, int amount) { Set(type, amount); }
    
    public int this[ResourceType t] {
      get { return amounts[(int)t]; }
      set { amounts[(int)t] = value; }
    }

    public int Get(ResourceType t) {
      return amounts[(int)t];
    }

    public int Set(ResourceType t, int value) {
      int result = amounts[(int)t];
      amounts[(int)t] = value;
      return result;
    }

    public virtual void Set(Resources to) {
      Array.Copy(to.amounts, amounts, amounts.Length);
      Generic = to.Generic;
    }

    /// <summary>
    /// SPECIAL and Generic are cleared as well, so only the four named types keep values.
    /// </summary>
    public void Set(int decay, int order, int energy, int growth) {
      amounts[(int)ResourceType.DECAY] = decay;
      amounts[(int)ResourceType.ORDER] = order;
      amounts[(int)ResourceType.ENERGY] = energy;
      amounts[(int)ResourceType.GROWTH] = growth;
      amounts[(int)ResourceType.SPECIAL] = 0;
      Generic = 0;
    }

    public void Inc(ResourceType t, int amount = 1) {
      amounts[(int)t] += amount;
    }

    /// <summary>
    /// Throws when amount exceeds the current count and leaves the count unchanged; for example, a
    /// current count of 2 and an amount of 3 throws.
    /// </summary>
    public void Dec(ResourceType t, int amount = 1) {
      int current = amounts[(int)t];
      if (amount > current) {
        throw new IllegalActionException("Not enough resources of type: " + t.JavaName());
      }
      amounts[(int)t] = current - amount;
    }
    
    public void Add(Resources o) {
      for (int i = 0; i < amounts.Length; i++) {
        amounts[i] += o.amounts[i];
      }
      Generic += o.Generic;
    }
    
    public virtual void Sub(Resources o) {
      for (int i = 0; i < amounts.Length; i++) {
        amounts[i] -= o.amounts[i];
      }
      Generic -= o.Generic;
    }

    public virtual bool CanAfford(Resources cost) {
      for (int i = 0; i < amounts.Length; i++) {
        if (cost.amounts[i] > amounts[i]) {
          return false;
        }
      }
      return CoversGeneric(cost);
    }
    
    /// <summary>
    /// All slots plus converted wild, minus the cost's specific amounts, must reach cost.Generic.
    /// Holding 5 with 1 converted, against 2 specific plus 3 generic: 5 + 1 - 2 = 4, which is at
    /// least 3.
    /// </summary>
    protected bool CoversGeneric(Resources cost) {
      return cost.Generic == 0 || amounts.Sum() + ConvertedWild - cost.amounts.Sum() >= cost.Generic;
    }

    /// <summary>
    /// Each generic unit first uses the latest converted wild. Otherwise it takes from the largest
    /// non-SPECIAL count, with ties going to the earlier type in All, so ORDER 3 and ENERGY 3 pay
    /// from ORDER. If all four are zero, Dec(SPECIAL) is tried.
    /// </summary>
    protected void PayGeneric(int generic) {
      for (int i = 0; i < generic; i++) {
        if (ConvertedWild > 0) {
          convertedWild.RemoveAt(convertedWild.Count - 1);
        } else {
          ResourceType type = ResourceType.SPECIAL;
          int best = 0;
          foreach (ResourceType t in ResourceTypes.All) {
            if (t != ResourceType.SPECIAL && this[t] > best) {
              best = this[t];
              type = t;
            }
          }
          Dec(type);
        }
      }
    }

    public int Total() {
      return amounts.Sum() + Generic;
    }

    public void CopyFrom(Resources o) { Set(o);}
    public int[] ToArray() { return (int[]) amounts.Clone();}

    /// <summary>
    /// Converted wild units are ignored here and in GetHashCode and ToString.
    /// </summary>
    public override bool Equals(object obj) {
      Resources r = obj as Resources;
      return r != null && amounts.SequenceEqual(r.amounts) && Generic == r.Generic;
    }
    
    public override int GetHashCode() {
      int result = amounts.Aggregate(17, (a,x) => a * 31 + x);
      return Generic == 0 ? result : ((result * 31) + Generic);
    }

    public override string ToString() {
      // Produces strings such as "0,0,3,2,0+3", dropping the suffix when Generic is zero.
      return string.Join(",", amounts) + ((Generic != 0) ? "+" + Generic : "");
    }

    private List<ResourceType> convertedWild;
    public int Generic { get; set; }
    public int ConvertedWild { get { return convertedWild != null ? convertedWild.Count : 0; } }
    /// <summary>
    /// Dec throws if no unit of from is held; ConvertBack later pops the last converted type and
    /// restores one unit of it.
    /// </summary>
    public void ConvertToWild(ResourceType from) {
      if (from == ResourceType.SPECIAL) {
        throw new IllegalActionException("Wild is already wild.");
      }
      Dec(from);
      (convertedWild ?? (convertedWild = new List<ResourceType>())).Add(from);
    }
    public void ConvertBack() {
      if (ConvertedWild == 0) {
        throw new IllegalActionException("No converted wild to return.");
      }
      ResourceType t = convertedWild[convertedWild.Count-1];
      convertedWild.RemoveAt(convertedWild.Count-1);
      Inc(t);
    }

    public void ClearConvertedWild() {
      if (convertedWild != null) {
        convertedWild.Clear();
      }
    }
  }
}
