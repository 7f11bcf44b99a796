/*
 * Keeps the in-memory map from each human player's profile id to the game that player is in, so
 * one game sits under as many keys as it has non-robot players. RegisterGame adds entries and
 * announces the game to lobby servers. Update, called from the server update loop, evicts idle
 * games and posts the ids of unfinished ones. The lookups read the ConcurrentDictionary without
 * extra locking.
 */
using System;
using System.Collections.Concurrent;
using CallersBane.Gameplay;
using battle;
using platform.message.room;
using platform.model.entity;
using platform.model.entity.setup;
using platform.service.achievement;
using platform.service.matching;
using platform.service.relay;
using platform.service.server;
using platform.service.spectate;
using platform.service.trade;

using static java.lang.JavaSystem;
using Game = battle.Game;

namespace platform.service
{
	public abstract class GameRegistry
	{
		private static readonly ConcurrentDictionary<int, Game> profileGameMap = new ConcurrentDictionary<int, Game>();
		
		/// <summary>
		/// Ten minutes: an idle game is evicted once its last state change is older than this.
		/// </summary>
		private const int REMOVE_GAME_TIME_LIMIT_MS = 600000;
		
		/// <summary>
		/// Eight minutes: an AI game with no state change for longer is not counted as active load.
		/// </summary>
		private const int ACTIVE_GAME_TIME_LIMIT_MS = 480000;
		
		public static int NumberOfGames()
		{
			// The set removes duplicates, because a two-player game appears under both profile
			// ids.
			return new System.Collections.Generic.HashSet<Game>(profileGameMap.Values).Count;
		}
		
		public static void  Update()
		{
			long now = CurrentTimeMillis();
			foreach(var generatedEntry in profileGameMap)
			{
				var game = generatedEntry.Value;

				// An unfinished game with at least one connected player is never evicted, however
				// old it is.
				if (!game.IsGameOver() && (UserRegistry.IsConnected(game.ActivePlayer().profile) || UserRegistry.IsConnected(game.PassivePlayer().profile)))
				{
					continue;
				}
				
				// Past the limit the entry is removed as a key-value pair, which deletes it only
				// if the key still maps to this same game, so a profile re-registered meanwhile
				// keeps its new mapping; SpectateService.RemoveGame can run once per profile key.
				if (now - game.LastStateChange() > REMOVE_GAME_TIME_LIMIT_MS)
				{
					if (!game.IsGameOver())
					{
						var setupMap = game.SetupPipe()?.GetSetupMap();
						// Unfinished games whose setup ends in a CampaignEndSetup are kept past
						// the time limit.
						if (setupMap?.GetEndSetup() is CampaignEndSetup)
						{
							continue;
						}
					}

					((System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<int, Game>>) profileGameMap).Remove(generatedEntry); 
					SpectateService.RemoveGame(game);
				}
			}
			
			java.util.JavaHashSet<long> activeGameIds = new java.util.JavaHashSet<long>();
			
			foreach(var game in profileGameMap.Values)
			{
				if (!game.IsGameOver())
				{
					activeGameIds.Add(game.GameId());
				}
			}
			
			RelayService.PostToLobbies(new UpdateActiveServerGames(activeGameIds));
		}
		
		public static int NumberOfActiveAiGames()
		{
			int numGames = 0;
			long now = CurrentTimeMillis();
			
			foreach(var game in profileGameMap.Values)
			{
				// Counts single-player games that are not over and changed state within the last
				// eight minutes.
				if (!game.type.IsMultiplayer() && !game.IsGameOver() && now - game.LastStateChange() <= ACTIVE_GAME_TIME_LIMIT_MS)
				{
					numGames++;
				}				
			}
			return numGames;
		}
		
		public static Game GameFor(Profile profile)
		{
			// RegisterGame skips robots, so looking one up is treated as an error; a null profile
			// passes this test and returns null.
			if (profile is battle.ai.profile.Robot)
			{
				throw new platform.util.SystemException("Trying to lookup a robot player in game registry.");
			}
			return profile == null ? null : GameFor(profile.Id());
		}
		
		public static Game GameFor(int? profileId)
		{
			Game game = null;
			if (profileId == null || !profileGameMap.TryGetValue(profileId.Value, out game))
			{
				return null;
			}
			return game;
		}
		
		public static Game GameForGameId(long gameId)
		{
			foreach(var game in profileGameMap.Values)
			{
				if (game.GameId() == gameId)
				{
					return game;
				}
			}
			return null;
		}
		
		public static void  RegisterGame(Game game)
		{
			foreach (var p in game.Profiles())
			{
				if (p is battle.ai.profile.Robot)
				{
					continue;
				}
				Game old = null;
				// The update callback captures the game being replaced, so a player registered
				// into a new game has the old one dropped from spectating.
				profileGameMap.AddOrUpdate(p.Id().Value, game, (k,v) => {old = v; return game;});

				if (old != null)
				{
					SpectateService.RemoveGame(old);
				}
			}
			RelayService.PostToLobbies(new RegisterServerGame(game));
		}
		
		public static void  Clear()
		{
			profileGameMap.Clear();
		}
	}
}
