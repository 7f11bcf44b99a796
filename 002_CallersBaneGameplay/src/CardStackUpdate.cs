namespace CallersBane.Gameplay
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// CARD_STACK_UPDATE: reports a player's library and graveyard sizes.
  /// </summary>
  public sealed class CardStackUpdate : Effect
  {
    /// <summary>
    /// Sizes stay fixed after construction, so one update can be compared against a later one with
    /// SameAs.
    /// </summary>
    private readonly PlayerColor color;

    private readonly int librarySize;

    private readonly int graveyardSize;

    /// <summary>
    /// Creates an update with unknown stack sizes (both -1).
    /// </summary>
    public CardStackUpdate(PlayerColor color)
    {
      this.color = color;
      // -1 marks an unknown size; Fields still sends it as -1.
      librarySize = -1;
      graveyardSize = -1;
    }

    /// <summary>
    /// Snapshots the player's current library and graveyard sizes.
    /// </summary>
    public CardStackUpdate(Player player)
    {
      color = player.Board.Color;
      librarySize = player.Library.Count;
      graveyardSize = player.Graveyard.Count;
    }

    /// <summary>
    /// True when both updates report the same sizes. Both must belong to the same player.
    /// </summary>
    public bool SameAs(CardStackUpdate csu)
    {
      // Comparing stacks of different players is a caller error, so it throws instead of returning
      // false.
      if (csu.color != color)
      {
        throw new InvalidOperationException("Trying to check wrong players card stack stats.");
      }

      return csu.librarySize == librarySize && csu.graveyardSize == graveyardSize;
    }

    protected override void Fields(Dictionary<string, object> o)
    {
      o["color"] = Effect.ColorName(color);
      // Sizes are sent widened to long.
      o["librarySize"] = (long)librarySize;
      o["graveyardSize"] = (long)graveyardSize;
    }
  }
}
