/*
 * Builds read-only snapshots of running games and keeps them in a static map from server id to
 * that server's list of snapshots. Each snapshot holds the round, a started flag derived from the
 * phase and turn, and each player's name, resources, rating, unit count and idol count. An update
 * replaces a server's whole list and then prunes servers that cannot be found, have stopped, or
 * sit in another cluster than this one. Lookups by player name or game id flatten every list and
 * return the first match.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

using CallersBane.Gameplay;
using battle;
using battle.setup;

using platform.model.entity;
using platform.util;
using DeckUtil = platform.util.DeckUtil;
using Game = battle.Game;
using Player = battle.Player;

namespace platform.service.spectate
{
	using Server = platform.model.entity.Server;
	public class SpectatableGameInfo
	{
		public readonly string serverId;
		private readonly bool started;
		private readonly long startTime;
		public readonly long gameId;

		private readonly int round;
		private readonly int spectators;
		private readonly Game.GameType gameType;

		public readonly SpectatablePlayerInfo whitePlayer;
		public readonly SpectatablePlayerInfo blackPlayer;

		public SpectatableGameInfo(string serverId, Game game, long startTime, int spectators)
		{
			this.serverId = serverId;
			this.startTime = startTime;
			this.spectators = spectators;

			this.gameId = game.GameId();
			// Two turns make one round: turns 1 and 2 give (2)/2 and (3)/2, both 1, and turn 3
			// gives 2.
			this.round = (1 + game.GetTurn()) / 2;
			this.gameType = game.GetGameType();
			this.whitePlayer = new SpectatablePlayerInfo(game.WhitePlayer());
			this.blackPlayer = new SpectatablePlayerInfo(game.BlackPlayer());

			GamePhaseType phase = game.StateHandler().Phase();

			// Only the Init phase, or PreMain on turn 1 or earlier, counts as not started; PreMain
			// from turn 2 onward or any other phase counts as started.
			this.started = phase != GamePhaseType.Init && (phase != GamePhaseType.PreMain || game.GetTurn() > 1);
		}

		public class SpectatablePlayerInfo
		{
			public readonly string name;
			public readonly string resources;
			public readonly int rating;
			public readonly int units;
			public readonly int idols;
			public SpectatablePlayerInfo(Player player)
			{
				name = player.profile.name;
				resources = DeckUtil.ResourcesUsed(GameplayCards.FromGameplay(player.deck.GetCards()));
				rating = ProfileData.FindOrCreate(player.profile).rating;
				units = player.Units().Count;
				idols = player.board.CountRemainingIdols();
			}
		}
	}
    

	public class SpectatableGameRegistry
	{
		
		/// <summary>
		/// The list passed to UpdateSpectatableGames is stored as given, so a caller who later
		/// changes that list changes what readers see.
		/// </summary>
		private static readonly ConcurrentDictionary<string, System.Collections.Generic.List<SpectatableGameInfo>> serverSpectatable = new ConcurrentDictionary<string, System.Collections.Generic.List<SpectatableGameInfo>>();
		
		public static System.Collections.Generic.List<SpectatableGameInfo> GetSpectatableGames()
		{
			// Reads run without the lock, concatenating the current lists in dictionary
			// enumeration order.
			System.Collections.Generic.List<SpectatableGameInfo> all = new System.Collections.Generic.List<SpectatableGameInfo>();
            foreach (List<SpectatableGameInfo> f in serverSpectatable.Values)
            {
                all.AddRange(f);
            }
			return all;
		}

		public static void UpdateSpectatableGames(string serverId, System.Collections.Generic.List<SpectatableGameInfo> games)
		{
			// Updates and Cleanup lock the same type object; the nested lock in Cleanup re-enters
			// the monitor this thread already holds.
			lock(typeof(SpectatableGameRegistry))
			{
				serverSpectatable[serverId] = games;
				Cleanup();
			}
		}

        public static long? GetGameIdForPlayerName(string name)
        {
            SpectatableGameInfo spectatableGameFor = GetSpectatableGameFor(name);
            return ((spectatableGameFor == null) ? default(long?) : spectatableGameFor.gameId);

        }

		public static SpectatableGameInfo GetSpectatableGameFor(string name)
		{
			foreach(SpectatableGameInfo game in GetSpectatableGames())
			{
				// Names are matched case-sensitively, and a player found in several games yields
				// whichever game comes first in the flattened list.
				if(game.whitePlayer.name.Equals(name) || game.blackPlayer.name.Equals(name))
				{
					return game;
				}
			}
			
			return null;
		}
		
		public static SpectatableGameInfo GetSpectatableGameFor(long gameId)
		{
			foreach(SpectatableGameInfo game in GetSpectatableGames())
			{
				if(game.gameId == gameId) 
				{
					return game;
				}
			}
			
			return null;
		}
		
		private static void Cleanup()
		{
			lock(typeof(SpectatableGameRegistry))
			{
				// This server's own cluster is the reference; servers reporting another cluster
				// are removed below.
				string cluster = Server.FindByConfigId().cluster;
                // The keys are copied so entries can be removed while the loop is still running.
                var serverSpectatableKeys = new List<string>(serverSpectatable.Keys);

				foreach (string serverId in serverSpectatableKeys)
				{
					Server server = Server.Find(serverId);
					// Servers that are unknown, or for which HasStopped(60000) is true, lose their
					// entry; the new list just stored can be dropped here too.
					if(server == null || server.HasStopped(60000))
					{
						List<SpectatableGameInfo> ops;
                        serverSpectatable.TryRemove(serverId, out ops);
						continue;
					}
					
					if(!cluster.Equals(server.cluster)) 
					{
						List<SpectatableGameInfo> ops;
                        serverSpectatable.TryRemove(serverId, out ops);
						continue;
					}
				}
			}
		}
	}
}
