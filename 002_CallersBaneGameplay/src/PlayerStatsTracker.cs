namespace CallersBane.Gameplay
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Globalization;

  /// <summary>
  /// Per-player running match stats.
  /// </summary>
  public sealed class PlayerStats
  {
    /// <summary>
    /// Profile id of the player these stats belong to.
    /// </summary>
    public readonly int ProfileId;

    /// <summary>
    /// Damage and play counters are shorts; they wrap past 32767 instead of failing.
    /// </summary>
    public short IdolDamage;

    public short UnitDamage;

    public short UnitsPlayed;

    public short SpellsPlayed;

    public short EnchantmentsPlayed;

    public short ScrollsDrawn;

    /// <summary>
    /// TotalMs and MaxTimeMs only change through EndTurn; BeginTurn records TurnBeginTimeMs and
    /// nothing here reads it.
    /// </summary>
    public long TotalMs;

    /// <summary>
    /// Largest damage any single source card of this player dealt in a single damage event, and which card.
    /// </summary>
    public short MostDamageUnit;

    /// <summary>
    /// Number of idols this player's cards destroyed.
    /// </summary>
    public short IdolsDestroyed;

    /// <summary>
    /// Null until some damage event beats MostDamageUnit.
    /// </summary>
    public long? MostDamageUnitId;

    /// <summary>
    /// Clock reading in ms when the current turn began.
    /// </summary>
    public long TurnBeginTimeMs;

    public long MaxTimeMs;

    public PlayerStats(int profileId)
    {
      ProfileId = profileId;
    }

    /// <summary>Applies TURN_BEGIN: open a fresh turn stopwatch at the given clock reading.</summary>
    public void BeginTurn(long nowMillis)
    {
      TurnBeginTimeMs = nowMillis;
    }

    /// <summary>
    /// Applies TURN_END: adds the turn's elapsed time to the total and tracks the longest turn.
    /// </summary>
    public void EndTurn(long timePassed)
    {
      // The caller computes the elapsed time; a turn of 4000 ms after one of 6000 ms gives total
      // 10000, max 6000.
      TotalMs += timePassed;
      MaxTimeMs = Math.Max(timePassed, MaxTimeMs);
    }

    public void IdolDamageDone(int damage, Card sourceCard, bool destroyed)
    {
      // The cast truncates damage above the short range before adding.
      IdolDamage += (short)damage;
      if (destroyed)
      {
        IdolsDestroyed++;
      }

      // Damage that kills an idol counts toward the max like any other hit.
      UpdateMaxDamage(damage, sourceCard);
    }

    public void UnitDamageDone(int damage, Card sourceCard)
    {
      UnitDamage += (short)damage;
      UpdateMaxDamage(damage, sourceCard);
    }

    public void PlayCard(Card card)
    {
      // Enchantment is checked before spell, so a card matching both counts only as an
      // enchantment.
      if (card.IsEnchantment())
      {
        EnchantmentsPlayed++;
      }
      else if (card.IsSpell())
      {
        SpellsPlayed++;
      }
      else
      {
        // Anything neither enchantment nor spell counts as a unit.
        UnitsPlayed++;
      }
    }

    public void DrawCard(Card card)
    {
      ScrollsDrawn++;
    }

    private void UpdateMaxDamage(int damage, Card sourceCard)
    {
      // Strictly greater, so on a tie the first card to reach the value keeps the record; zero
      // damage never sets it.
      if (damage > MostDamageUnit)
      {
        MostDamageUnit = (short)damage;
        MostDamageUnitId = sourceCard.WireId;
      }
    }
  }

  /// <summary>
  /// Process-level registry of per-profile running stats, keyed by game id + profile id.
  /// </summary>
  public static class PlayerStatsRegistry
  {
    /// <summary>
    /// Entries outlive the game until ClearPlayerStats removes them.
    /// </summary>
    private static readonly ConcurrentDictionary<string, PlayerStats> profilePlayerStats = new ConcurrentDictionary<string, PlayerStats>();

    public static PlayerStats Get(Game game, Player player)
    {
      return Get(game, player.ProfileId);
    }

    public static PlayerStats Get(Game game, int profileId)
    {
      // GetOrAdd may run the factory more than once under contention, but only one instance is
      // stored and returned.
      return profilePlayerStats.GetOrAdd(Key(game, profileId), delegate (string _)
      {
        return new PlayerStats(profileId);
      });
    }

    public static void ClearPlayerStats(Game game, int profileId)
    {
      PlayerStats _;
      // Removing a key that is absent does nothing.
      profilePlayerStats.TryRemove(Key(game, profileId), out _);
    }

    private static string Key(Game game, int profileId)
    {
      // Invariant culture keeps the key digits independent of server locale; the bar separates the
      // two ids.
      return game.GameId.ToString(CultureInfo.InvariantCulture) + "|" + profileId.ToString(CultureInfo.InvariantCulture);
    }
  }

  /// <summary>
  /// The producer-side hook: folds game events into the players' running stats.
  /// Simulations and spectator clones don't report. A game with a platform forwards the events to it instead.
  /// </summary>
  public static class PlayerStatsEvents
  {
    private static bool ShouldTrigger(Game game)
    {
      return !game.IsSimulation && !game.IsSpectateClone;
    }

    /// <summary>
    /// Turn-open instant: starts the active player's turn stopwatch at the given clock reading.
    /// </summary>
    public static void BeginTurn(Game game, long nowMillis)
    {
      // With a platform the event goes only to it; local stats are not updated even when the game
      // would trigger.
      if (game.Platform != null)
      {
        game.Platform.BeginTurn(game, nowMillis);
        return;
      }

      if (ShouldTrigger(game))
      {
        // Stats go to whoever is active when called, so this must run after the active player
        // switches.
        PlayerStatsRegistry.Get(game, game.ActivePlayer).BeginTurn(nowMillis);
      }
    }

    /// <summary>
    /// Turn-close edge: books the elapsed turn time to the active player.
    /// </summary>
    public static void EndTurn(Game game, long timePassed)
    {
      if (game.Platform != null)
      {
        game.Platform.EndTurn(game, timePassed);
        return;
      }

      if (ShouldTrigger(game))
      {
        // Must run before the active player changes, or the time is booked to the next player.
        PlayerStatsRegistry.Get(game, game.ActivePlayer).EndTurn(timePassed);
      }
    }

    public static void CardPlayed(Game game, Card card)
    {
      if (game.Platform != null)
      {
        game.Platform.CardPlayed(game, card);
        return;
      }

      if (ShouldTrigger(game))
      {
        PlayerStatsRegistry.Get(game, game.ActivePlayer).PlayCard(card);
      }
    }

    public static void Produce(Game game, List<Effect> effects)
    {
      if (game.Platform != null)
      {
        game.Platform.ProduceEffects(game, effects);
        return;
      }

      if (!ShouldTrigger(game))
      {
        return;
      }
      // Only idol and unit damage with a source card count; other effects are ignored.
      foreach (Effect effect in effects)
      {
        switch (effect)
        {
          case DamageIdol damageIdol:
            {
              if (damageIdol.SourceCard != null)
              {
                // Credited to the source card's owner, not the active player, so damage on the
                // opponent's turn still counts.
                PlayerStatsRegistry.Get(game, damageIdol.SourceCard.Owner).IdolDamageDone(damageIdol.CappedDamage, damageIdol.SourceCard, damageIdol.Kill);
              }

              break;
            }
          case DamageUnit damageUnit when damageUnit.SourceCard != null:
            {
              PlayerStatsRegistry.Get(game, damageUnit.SourceCard.Owner).UnitDamageDone(damageUnit.CappedDamage, damageUnit.SourceCard);
              break;
            }
        }
      }
    }
  }
}
