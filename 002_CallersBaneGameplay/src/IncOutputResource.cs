/*
 * On entering the board, raises the owner's output of the configured resource type by 1. The same
 * type fills the card text.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Increase resource output when deployed.
  /// </summary>
  public class IncOutputResource : UnitEnterBoardRule
  {
    private readonly ResourceType type;

    public IncOutputResource(ResourceType type)
    {
      this.type = type;
    }

    public IncOutputResource(Unit unit, ResourceType type)
    {
      this.type = type;
      Init(unit);
    }

    public override List<Effect> OnEnter()
    {
      // Output is changed in place, not through returned effects, so the list stays empty.
      Unit().Player().Output.Inc(type, 1);
      return new List<Effect>();
    }

    public override void SetDescArgs(DescBuilder descBuilder)
    {
      descBuilder.Resource(type);
      base.SetDescArgs(descBuilder);
    }
  }
}
