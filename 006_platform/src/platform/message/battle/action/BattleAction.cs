/*
 * Base type for player moves in a battle. Handle locks the game, lets the current phase check the
 * action, and then posts it to spectators. It pushes the game's random source for the thread, runs
 * the subclass's DoHandle and pops the random source. Illegal-action exceptions from either the
 * platform or the gameplay layer become Fail replies, and success returns null. The simulator and
 * timeout entry points first set the game, and set the sender to the active player's profile.
 */
using System;
using platform.message.battle;
using platform.model.entity;
using battle;
using battle.phase;
using battle.util;
using CallersBane.Gameplay;
using platform.service.spectate;
using RandomUtil = battle.util.RandomUtil;

namespace platform.message.battle.action {
  public abstract class BattleAction : GameMessage {

    /// <summary>
    /// The general handling.
    /// </summary>
    public abstract void DoHandle();

    public sealed override Message Handle()
    {
      // Locking on the game object serializes actions on the same game across threads.
      lock (game) {
        try {
          game.StateHandler().CheckAllowed(this);
          PushRandomAndDoHandle();
          // Null means success, and the simulator overload below depends on that.
          return null;
        }catch (platform.util.IllegalActionException e) {
          return Fail("Action not allowed! " + e.Message);
        }catch (CallersBane.Gameplay.IllegalActionException e) {
          return Fail("Action not allowed! " + e.Message);
        }
      }
    }

    /// <summary>
    /// To use by simulator.
    /// </summary>
    public void SetGame(global::battle.Game game)
    {
      this.game = game;
    }

    /// <summary>
    /// To use by simulator.
    /// </summary>
    /// <returns>If action was successful.</returns>
    public bool Handle(global::battle.Game game)
    {
      this.game = game;
      this.sender = game.ActivePlayer().profile;
      // True only when Handle returned null, meaning no Fail reply.
      return Handle() == null;
    }

    /// <summary>
    /// Handling from timeout. Do not throw action message.
    /// </summary>
    public void HandleFromTimeout(global::battle.Game game) {
      // The timeout path skips the lock and CheckAllowed, and ignores any exception DoHandle
      // throws.
      this.game = game;
      this.sender = game.ActivePlayer().profile;
      try {
        PushRandomAndDoHandle();
      } catch (Exception) { /* Ignore */ }
    }


    void PushRandomAndDoHandle()
    {
      // Spectators are notified before DoHandle runs, so they also see actions that then throw.
      SpectateService.Post(game, this);
      try {
        // Simulated games push SimulationRandom and live games push Random, so randomness inside
        // DoHandle draws from the source matching the game.
        if (game.IsSimulation()) {
          RandomUtil.PushThreadLocal(game.SimulationRandom());
        } else {
          RandomUtil.PushThreadLocal(game.Random());
        }

        DoHandle();
      }
      finally {
        RandomUtil.PopThreadLocal();
      }
    }

    public virtual CallersBane.Gameplay.Game.PlatformAction Kind()
    {
      return CallersBane.Gameplay.Game.PlatformAction.Other;
    }

    /// <summary>
    /// Assert we're in main phase.
    /// </summary>
    protected GamePhase MainPhase()
    {
      GamePhase phase = game.StateHandler();
      // Outside the main phase this throws platform IllegalActionException, which Handle converts
      // into a Fail reply.
      if (phase.Phase() != GamePhaseType.Main) throw new platform.util.IllegalActionException(phase, this);
      return phase;
    }

    /// <summary>
    /// Shallow copy for Simulator.
    /// </summary>
    public BattleAction ShallowCopy()
    {
      // MemberwiseClone copies the fields, so game, sender and every reference field point to the
      // same objects as the original.
      return (BattleAction) MemberwiseClone();
    }
  }
}
