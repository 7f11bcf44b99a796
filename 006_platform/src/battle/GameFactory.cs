/*
 * Builds a battle from a server game record or from two debug profiles, starts it and hands it to
 * the timer loop. Both paths build a GameSetupPipe with the server-only rule added to the game
 * code. They map the pipe's white player onto the matching profile and make any unfinished earlier
 * game of each human surrender. Then they construct the Game, attach it to the setup services,
 * register it and start it while holding the game's lock. The server path also saves a GameStat,
 * adjusts spectate permission for tournament and campaign games, and reports tournament starts.
 */
using System;
using battle.ai.profile;
using CallersBane.Gameplay;
using CallersBane.Server.Tournament;
using platform.bootstrapper;
using platform.message;
using platform.message.battle;
using platform.model.entity;
using platform.model.entity.setup;
using platform.service;
using platform.service.spectate;
using platform.util;
using AiRobot = battle.ai.profile.AiRobot;
using Robot = battle.ai.profile.Robot;

namespace battle
{
	public class GameFactory
	{
		#region serverGame
		public static Game CreateGame(ServerGame serverGame)
		{
			// The services get the pipe's stored code merged with the additional code by CodeFor,
			// while the pipe itself gets only the additional code plus the server rule.
			var setupServices = new setup.PlatformSetupServices(CodeFor(serverGame.setupPipeId, serverGame.additionalCode), serverGame.profile2);
			var setupPipe = GameSetupPipe.FromServerGame(
				setup.GameplayCards.Cards(),
				setupServices,
				serverGame.setupPipeId, WithServerRules(serverGame.additionalCode),
				serverGame.profile1.Value, serverGame.profile2.Value,
				serverGame.deck1, serverGame.deck2
			);
			Profile profile1 = SeatProfile(setupPipe, Target.P1);
			Profile profile2 = SeatProfile(setupPipe, Target.P2);
			// White is profile1 exactly when the pipe's white player equals its P1 player; black
			// is always the other profile.
			Profile white = setupPipe.GetWhitePlayer() == setupPipe.GetPlayer(Target.P1) ? profile1 : profile2;
			Profile black = setupPipe.GetWhitePlayer() == setupPipe.GetPlayer(Target.P1) ? profile2 : profile1;
			SurrenderPreviousGame(white);
			SurrenderPreviousGame(black);
			GameStat stat = new GameStat(white, black, serverGame.gameType, serverGame.serverId, setupPipe.GetCustomGameId()).Save();
			TournamentEndSetup tournamentEnd = setupPipe.GetSetupMap().GetEndSetup() as TournamentEndSetup;
			SpectatePermission spectatePermission = MinSpectatePermission(white, black);
			// Tournament games can be watched even if a player disallows it; the campaign check
			// below runs second, so a campaign end setup always ends as DISALLOW.
			if (tournamentEnd != null && spectatePermission == SpectatePermission.DISALLOW)
			{
				spectatePermission = SpectatePermission.ALLOW;
			}
			if (setupPipe.GetSetupMap().GetEndSetup() is CampaignEndSetup)
			{
				spectatePermission = SpectatePermission.DISALLOW;
			}
			// In the slot where CreateDebugGame passes its seed, this path passes the id of the
			// GameStat just saved.
			Game game = new Game(setupPipe, white, black, serverGame.gameType.Value, stat.Id().Value, spectatePermission);
			// The services were built before the game existed, so the game is attached here,
			// before Start.
			setupServices.SetGame(game);
			GameRegistry.RegisterGame(game);
			// Start runs under the game's monitor, the same lock that TimerFactory.Tick and
			// SurrenderPreviousGame take.
			lock (game)
			{
				game.Start();
				if (tournamentEnd != null)
				{
					ITournamentGameHooks games = ServerContainer.GetContainer().GetComponent<TournamentRegistry>().Games;
					if (games != null)
					{
						games.GameStarted(tournamentEnd.TournamentId, tournamentEnd.MatchNo, tournamentEnd.GameNo, game.GameId());
					}
				}
			}
			TimerFactory.Watch(game);
			
			return game;
		}

		#endregion
		public static Game CreateDebugGame(Profile profile1, Profile profile2, Deck deck1, Deck deck2)
		{
			return CreateDebugGame(profile1, profile2, deck1, deck2, 0L, null);
		}

		/// <summary>
		/// Unlike CreateGame, no GameStat is saved, the type is always OTHER and spectate
		/// permission comes straight from the two profiles.
		/// </summary>
		public static Game CreateDebugGame(Profile profile1, Profile profile2, Deck deck1, Deck deck2, long seed, string code)
		{
			setup.PlatformSetupServices setupServices = new setup.PlatformSetupServices(code, profile2.Id());
			GameSetupPipe setupPipe = new GameSetupPipe(setup.GameplayCards.Cards(), (int) profile1.Id(), (int) profile2.Id(), deck1, deck2,
                WithServerRules(code), setupServices);
			Profile white = setupPipe.GetWhitePlayer() == setupPipe.GetPlayer(Target.P1) ? profile1 : profile2;
			Profile black = setupPipe.GetWhitePlayer() == setupPipe.GetPlayer(Target.P1) ? profile2 : profile1;
			SurrenderPreviousGame(white);
			SurrenderPreviousGame(black);
			Game game = new Game(setupPipe, white, black, Game.GameType.OTHER, seed, MinSpectatePermission(white, black));
			setupServices.SetGame(game);
			GameRegistry.RegisterGame(game);
			lock (game)
			{
				game.Start();
			}
			TimerFactory.Watch(game);
			return game;
		}

		/// <summary>
		/// Returns the given custom game code, with the server-only rule mixed in.
		/// </summary>
		public static string WithServerRules(string code)
		{
			// Example: "a=1" becomes "a=1;noWildSacrifice"; null or empty becomes
			// "noWildSacrifice" alone.
			if (!string.IsNullOrEmpty(code))
			{
				return code + ";noWildSacrifice";
			}
			return "noWildSacrifice";
		}

		internal static string CodeFor(int? setupPipeId, string additionalCode)
		{
			if (setupPipeId == null)
			{
				return additionalCode;
			}
			string serverCode = SetupPipeEntity.Find(setupPipeId.Value).Code();
			if (additionalCode == null)
			{
				return serverCode;
			}
			// A separator is added only if the stored code doesn't already end in ';': "x" + "y"
			// and "x;" + "y" both give "x;y". An empty stored code has LastIndexOf -1, equal to
			// Length - 1, so the additional code comes back alone.
			if (serverCode.LastIndexOf(';') != serverCode.Length - 1)
			{
				serverCode += ";";
			}
			return serverCode + additionalCode;
		}
		
		private static Profile SeatProfile(GameSetupPipe setup, Target target)
		{
			int profileId = setup.GetPlayer(target).ProfileId;
			ProfileSetup profileSetup = setup.GetSetupMap().GetProfileSetup(target);
			
			// An AI seat builds a robot from the system profile with that id, using modules for
			// the seat's difficulty; a non-null seat name replaces the template's name.
			if (profileSetup is AiProfileSetup) {
				var sp = (AiProfileSetup)profileSetup;
				Profile template = ProfileUtil.FindSystemProfile(profileId);
				AiModules aiModules = new DefaultAiFactory().Create(sp.Difficulty);
				var robot = new AiRobot(template, sp.Difficulty, aiModules);
				if (sp.Name != null)
				{
					robot.SetName(sp.Name);
				}
				return robot;
			}

			return Profile.FindById(profileId);
		}
		

		/// <summary>
		/// If the profile is in a game, that game will forfeit the previous game.  This is
		/// not a client-side concern.
		/// </summary>
		/// <param name="profile">The profile to surrender any current games of</param>
		private static void SurrenderPreviousGame(Profile profile)
		{
			// Robots are skipped; for a human, only a registered game that isn't over is
			// surrendered, under that game's own lock and only if it has a state handler.
			if (profile is Robot)
			{
				return;
			}
			Game likely = GameRegistry.GameFor(profile);
			if (likely == null || likely.IsGameOver())
			{
				return;
			}
			lock (likely) {
				if (likely.StateHandler() != null) {
					likely.Core.Surrender(GameUtil.PlayerFor(likely, profile).board.Color, Surrender.SurrenderState.SYSTEM,
						false);
				}
			}
		}
		
		/// <summary>
		/// Two system profiles disallow spectating, one system profile defers to the human's
		/// setting, and two humans get the smaller enum value of their settings.
		/// </summary>
		private static SpectatePermission MinSpectatePermission(Profile a, Profile b)
		{
			if (a.IsSystemProfile() && b.IsSystemProfile())
			{
				return SpectatePermission.DISALLOW;
			}

			if (a.IsSystemProfile())
			{
				return ProfileData.FindOrCreate(b).spectatePermission.Value;
			}

			if (b.IsSystemProfile())
			{
				return ProfileData.FindOrCreate(a).spectatePermission.Value;
			}

			SpectatePermission spectateA = ProfileData.FindOrCreate(a).spectatePermission.Value;
			SpectatePermission spectateB = ProfileData.FindOrCreate(b).spectatePermission.Value;
			return spectateA < spectateB ? spectateA : spectateB;
		}
	}
}
