/*
 * Builds unit filters for the two seats by comparing a unit's owning profile id with the profile
 * that the game's setup pipe assigns to P1 or P2.
 */
namespace CallersBane.Gameplay {
  public static class Targets {
    public static bool HumanUnitFilter(Unit unit) {
      return unit.Game.SetupPipe().GetPlayer(Target.P1).ProfileId == unit.Player().ProfileId;
    }

    public static bool AiUnitFilter(Unit unit) {
      return unit.Game.SetupPipe().GetPlayer(Target.P2).ProfileId == unit.Player().ProfileId;
    }

    public static UnitFilter Human() {
      return new UnitFilter().Custom(HumanUnitFilter);
    }

    public static UnitFilter Ai() {
      return new UnitFilter().Custom(AiUnitFilter);
    }

    public static UnitFilter Both() {
      return new UnitFilter();
    }

    // Returns the units of the specified target.
    public static UnitFilter UnitFilter(this Target target) {
      // Any target other than P1 gets the P2 filter.
      return new UnitFilter().Custom(target == Target.P1 ? (UnitFilter.IUnitFilter)HumanUnitFilter : AiUnitFilter);
    }

    public static Target Other(this Target target) {
      // Swaps P1 and P2, and any other value maps to P1.
      return target == Target.P1 ? Target.P2 : Target.P1;
    }
  }
}
