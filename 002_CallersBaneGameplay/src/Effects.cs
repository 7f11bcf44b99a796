/*
 * Defines game effect records that serialize themselves by writing named entries into a
 * string-keyed dictionary through their Fields overrides. Rule changes share one base that writes
 * the card, the color and the remaining rounds. SiftUpdate alone here overrides AllowFor, which
 * limits delivery to one player's profile. Integer values are widened to long before they are
 * stored.
 */
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay {
  /// <summary>
  /// Shared base class for "card rule is changing state".
  /// </summary>
  public class RuleUpdate : Effect {
    public readonly Card Card;
    public readonly PlayerColor Color;
    public readonly int RoundsLeft;

    public RuleUpdate(Card card, PlayerColor color, int roundsLeft) {
      Card = card;
      Color = color;
      RoundsLeft = roundsLeft;
    }

    protected override void Fields(Dictionary<string, object> o) {
      o["card"] = CardJson(Card);
      o["color"] = ColorName(Color);
      o["roundsLeft"] = (long) RoundsLeft;
    }

    /// <summary>
    /// Builds a new dictionary holding just the card, color and roundsLeft entries. No subclass
    /// here overrides Fields, so the result is the same for added and removed rules.
    /// </summary>
    internal Dictionary<string, object> FieldsJson() {
      var d = new Dictionary<string, object>();
      Fields(d);
      return d;
    }
  }

  public sealed class RuleAdded : RuleUpdate {
    public RuleAdded(Card card, PlayerColor color, int roundsLeft)
        : base(card, color, roundsLeft) { }
  }

  public sealed class RuleRemoved : RuleUpdate {
    /// <summary>
    /// Removal passes 0 to the base, so a removed rule always serializes roundsLeft as 0.
    /// </summary>
    public RuleRemoved(Card card, PlayerColor color) : base(card, color, 0) { }
  }

  public sealed class SiftClose : Effect {
    protected override void Fields(Dictionary<string, object> o) { }
  }

  public sealed class SiftUpdate : Effect {
    public readonly List<Card> Cards;
    private readonly int profileId;

    public SiftUpdate(Player player, IEnumerable<Card> cards) {
      profileId = player.ProfileId;
      // ToList copies the sequence when the effect is created, so later changes to the source do
      // not change what is sent.
      Cards = cards.ToList();
    }
    /// <summary>
    /// The profile id is captured in the constructor, and only a matching pid is allowed to receive
    /// this effect.
    /// </summary>
    public override bool AllowFor(int pid) { return pid == profileId; }

    protected override void Fields(Dictionary<string, object> o) {
      o["profileId"] = (long) profileId;
      o["cards"] = Cards.Select(c => (object) CardJson(c)).ToList();
      // This is a fixed 7 and does not depend on how many cards the list holds.
      o["maxScrollsForCycle"] = 7L;
    }
  }

  public sealed class TurnBegin : Effect {
    public readonly PlayerColor Color;
    public readonly int Turn;
    public readonly int SecondsLeft;

    public TurnBegin(PlayerColor color, int turn, int secondsLeft) {
      Color = color; Turn = turn; SecondsLeft = secondsLeft;
    }
    protected override void Fields(Dictionary<string, object> o) {
      o["color"] = ColorName(Color);
      o["turn"] = (long) Turn;
      o["secondsLeft"] = (long) SecondsLeft;
    }
  }

  public sealed class MulliganDisabled : Effect {
    public readonly PlayerColor Color;
    public MulliganDisabled(PlayerColor color) { Color = color; }
    protected override void Fields(Dictionary<string, object> o) {
      o["color"] = ColorName(Color);
    }
  }

  public sealed class SurrenderEffect : Effect {
    public readonly PlayerColor Color;
    public SurrenderEffect(PlayerColor color) { Color = color; }
    protected override void Fields(Dictionary<string, object> o) {
      o["color"] = ColorName(Color);
    }
  }
}
