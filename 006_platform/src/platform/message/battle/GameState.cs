/*
 * Captures the shared state of a battle: a per-player state for white and black, the active color,
 * the phase and the turn number, and during the main phase whether a sacrifice has happened and
 * how many seconds are left. Handle returns a new snapshot of the message's game.
 */
using CallersBane.Gameplay;
using platform.message.types;
using platform.model.entity.battle;
using battle;
using battle.phase;
using platform.service;
using Game = battle.Game;
using Player = battle.Player;

namespace platform.message.battle {
  public class GameState : GameMessage {
    private PlayerGameState whiteGameState;
    private PlayerGameState blackGameState;
    private PlayerColor?    activeColor; 
    private GamePhaseType?  phase;
    private int             turn;
    private bool            hasSacrificed;

    /// <summary>
    /// Stays -1 outside the main phase because only the MainGamePhase branch below sets it.
    /// </summary>
    private int             secondsLeft = -1;

    public GameState()
    {
    }

    public GameState(Game game)
    {
      Player w = game.WhitePlayer();
      Player b = game.BlackPlayer();
      whiteGameState = new PlayerGameState(w);
      blackGameState = new PlayerGameState(b);
      //Hand and Sift Views are omitted.
      activeColor = game.ActivePlayer().board.Color;
      phase = game.StateHandler().Phase();
      turn = game.GetTurn();
      // Any state handler other than MainGamePhase leaves hasSacrificed false and secondsLeft at
      // -1.
      MainGamePhase main = game.StateHandler() as MainGamePhase;
      if (main != null) {
        hasSacrificed = main.HasSacrificed();
        secondsLeft = main.SecondsLeft();
      }
    }

    public override Message Handle()
    {
      return new GameState(game);
    }
  }
}
