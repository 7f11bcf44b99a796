/*
 * Grants the given player 1 of the given resource the first time this unit kills a unit.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Gives resource after destroying a unit.
  /// </summary>
  public class IncResourceOnNextKill : UnitKilledTargetRule
  {
    private readonly ResourceType resourceType;
    /// <summary>
    /// The receiver is fixed at construction and need not be the unit's owner.
    /// </summary>
    private readonly Player resourceReceiver;
    /// <summary>
    /// This flag belongs to the instance. Once it is true, later kills change nothing and return an
    /// empty list.
    /// </summary>
    private bool triggered;

    public IncResourceOnNextKill(Player resourceReceiver, Unit unit, ResourceType resourceType) : base(unit)
    {
      this.resourceType = resourceType;
      this.resourceReceiver = resourceReceiver;
    }

    protected override List<Effect> Eval(TerminateUnit trigger)
    {
      if (!triggered)
      {
        resourceReceiver.Output.Inc(resourceType, 1);
        triggered = true;
      }

      return new List<Effect>();
    }
  }
}
