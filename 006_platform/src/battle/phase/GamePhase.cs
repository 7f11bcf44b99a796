/*
 * Phase view over a Game that takes a snapshot of the core phase type when constructed. Of returns
 * a MainGamePhase for the Main phase and a plain GamePhase for every other phase. CheckAllowed
 * applies platform rules first and then the core game's rules, converting a core
 * IllegalActionException into the platform one. Post skips sending for spectate clones.
 */
using CallersBane.Gameplay;
using java.lang;
using platform.message;
using platform.message.battle.action;
using platform.model.entity;
using platform.service;
using platform.util;
using BattleAction = platform.message.battle.action.BattleAction;
using EndPhase = platform.message.battle.action.EndPhase;

namespace battle.phase
{

	public class GamePhase
	{
		protected readonly Game game;
		private readonly GamePhaseType phase;

		protected GamePhase(Game game)
		{
			this.game = game;
			// The phase is fixed here, so this object does not follow later phase changes in the
			// core game; a new one must be obtained through Of.
			this.phase = game.Core.PhaseType;
		}

		public static GamePhase Of(Game game)
		{
			switch (game.Core.PhaseType)
			{
			case GamePhaseType.Init:
				return new GamePhase(game);
			case GamePhaseType.PreMain:
				return new GamePhase(game);
			case GamePhaseType.Main:
				return new MainGamePhase(game);
			default:
				return new GamePhase(game);
			}
		}

		public Game GetGame()
		{
			return game;
		}

		public Player Active()
		{
			return game.ActivePlayer();
		}

		public Player Passive()
		{
			return game.PassivePlayer();
		}

		public GamePhaseType Phase()
		{
			return phase;
		}

		public RulesEngine RulesEngine()
		{
			return game.RulesEngine();
		}

		/// <summary>
		/// Returns a fixed class name per phase; any phase other than Init, PreMain and Main maps
		/// to "EndGamePhase".
		/// </summary>
		public string JavaClassName()
		{
			switch (phase)
			{
			case GamePhaseType.Init:
				return "InitGamePhase";
			case GamePhaseType.PreMain:
				return "PreMainGamePhase";
			case GamePhaseType.Main:
				return "MainGamePhase";
			default:
				return "EndGamePhase";
			}
		}

		public virtual void CheckAllowed(BattleAction action)
		{
			CallersBane.Gameplay.Game.PlatformAction kind = action.Kind();
			// These checks apply only in PreMain and Main. Mulligan is refused in tutorial games,
			// and every action except Chat must come from the active player. Chat is accepted from
			// either player.
			if (phase == GamePhaseType.PreMain || phase == GamePhaseType.Main)
			{
				if (kind == CallersBane.Gameplay.Game.PlatformAction.Mulligan && game.GetGameType() == Game.GameType.SP_TUTORIAL)
				{
					throw new platform.util.IllegalActionException("Mulligan is not allowed in tutorial games.");
				}
				if (kind != CallersBane.Gameplay.Game.PlatformAction.Chat && !Active().profile.Equals(action.sender))
				{
					throw new platform.util.IllegalActionException("Not your turn!");
				}
			}
			EndPhase endPhase = action as EndPhase;
			try
			{
				// For actions that are not EndPhase, the core gets a null phase and a timeout flag
				// of false.
				game.Core.CheckAllowed(kind, endPhase?.phase, endPhase != null && endPhase.timeout);
			}
			catch (CallersBane.Gameplay.IllegalActionException e)
			{
				// The core exception is rethrown as the platform type, carrying the same message
				// text.
				throw new platform.util.IllegalActionException(e.Message);
			}
		}

		public static void Post(Game game, platform.message.Message msg, Profile profile)
		{
			// Spectate clones post nothing, so their messages never reach the MessageCenter.
			if (game.IsSpectateClone())
			{
				return;
			}
			MessageCenter.Post(msg, profile);
		}
	}

}
