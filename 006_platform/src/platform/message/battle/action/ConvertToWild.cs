/*
 * After checking that a resource was given and asserting the main phase, hands that resource to
 * the core's ConvertToWild.
 */
using System;
using CallersBane.Gameplay;
using platform.util;

namespace platform.message.battle.action {
  public class ConvertToWild : BattleAction {
    public readonly ResourceType? resource;

    public override void DoHandle()
    {
      // A missing resource raises ArgumentException, which Handle does not convert into a Fail
      // reply.
      if (resource == null) throw new ArgumentException("Missing 'resource' argument in message ConvertToWild.");

      MainPhase();
      game.Core.ConvertToWild(resource.Value);
    }

    public override string ToString()
    {
      return "ConvertToWild: " + resource;
    }
  }
}
