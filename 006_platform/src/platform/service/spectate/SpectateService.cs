using System.Collections.Generic;
using battle;
using java.lang;
using System.Collections.Concurrent;
using platform.message;
using platform.message.battle;
using platform.message.battle.action;
using platform.message.spectate;
using platform.model.entity;
using platform.model.entity.job;
using platform.service.achievement;
using platform.service.friend;
using platform.util;


namespace platform.service.spectate
{
	public class SpectateService
	{
		private static readonly SpectateJob spectateJob = new SpectateJob();
		private static readonly ConcurrentDictionary<int, SpectateInfo> profileSpectateInfoMap = new ConcurrentDictionary<int, SpectateInfo>();

		/// <summary>
		/// The spectate thread starts the first time this class is used.
		/// </summary>
		static SpectateService()
		{
			spectateJob.Start();
		}

		public static void Create(Game game)
		{
			// Clones are never registered, so replayed games do not get spectate entries of their
			// own.
			if (IsSpectatable(game) && !game.IsSpectateClone())
			{
				spectateJob.Create(game);
			}
		}
		
		public static void Spectate(Profile profile, long gameId)
		{
			SpectateInfo si = spectateJob.Get(gameId);
			if (si == null)
			{
				// Also thrown after the entry was removed on game end.
				throw new IllegalActionException("Trying to spectate a game that doesn't exist.");
			}
			si.AddSpectator(profile);
			// One entry per profile. Spectating another game overwrites the earlier mapping.
			profileSpectateInfoMap[profile.Id().Value] = si;
			MessageCenter.Post(si.GameInfo(), profile);
            FriendService.UpdateAndNotifyFriends(profile, ServerProfile.OnlineState.SPECTATE, gameId);
			UpdateSpectatorCountFor(si);
		}
		
		public static void Leave(Profile profile)
		{
			SpectateInfo si;
			// Leaving without spectating does nothing.
			if (!profileSpectateInfoMap.TryGetValue(profile.Id().Value, out si))
			{
				return;
			}
			si.RemoveSpectator(profile);
			profileSpectateInfoMap.TryRemove(profile.Id().Value, out _);
			UpdateSpectatorCountFor(si);
		}

		private static void UpdateSpectatorCountFor(SpectateInfo si)
		{
			// Players and achievements are updated only while the live game is still registered.
			Game game = GameRegistry.GameForGameId(si.GameId());
			if (game != null)
			{
				MessageCenter.Post(new SpectateUpdateCount(si.Size()), game.Profiles());
				Achievements.Spectators(game.WhitePlayer().profile, si.Size());
				Achievements.Spectators(game.BlackPlayer().profile, si.Size());
			}
		}

		public static List<Profile> GetSpectators(Game game)
		{
			return GetSpectators(game.GameId());
		}

		private static List<Profile> GetSpectators(long gameId)
		{
			SpectateInfo si = spectateJob.Get(gameId);
			if (si == null)
			{
				return new List<Profile>();
			}
			return si.GetSpectators();
		}

		public static List<Profile> GetSpectatorsForSameGame(Profile profile)
		{
			SpectateInfo si;
			if (!profileSpectateInfoMap.TryGetValue(profile.Id().Value, out si))
			{
				return new List<Profile>();
			}
			return si.GetSpectators();
		}
		
		public static void Post(Game game, BattleAction action)
		{
			// Skipping clones keeps replayed actions from being queued back into their own
			// spectate info.
			if (!IsSpectatable(game) || game.IsSpectateClone())
			{
				return;
			}
			SpectateInfo si = spectateJob.Get(game);
			if (si != null)
			{
				si.PushAction(action);
			}
		}

		public static void Post(Game game, CallersBane.Gameplay.BattleAction action)
		{
			if (!IsSpectatable(game) || game.IsSpectateClone())
			{
				return;
			}
			SpectateInfo si = spectateJob.Get(game);
			if (si != null)
			{
				si.PushAction(action);
			}
		}
		
		public static void Post(Game game, List<CallersBane.Gameplay.Effect> effects)
		{
			// No clone check here. PostEffects sends clone effects straight to viewers and queues
			// live ones.
			if (!IsSpectatable(game))
			{
				return;
			}
			if (spectateJob.Get(game) != null)
			{
				spectateJob.PostEffects(game, effects);
			}
		}

		public static void RemoveGame(Game game)
		{
			spectateJob.RemoveGame(game);
		}

		private static bool IsSpectatable(Game game)
		{
			// Simulations, OTHER and SP_QUICKMATCH games are never watchable, whatever their
			// permission.
			return !game.IsSimulation() && game.GetGameType() != Game.GameType.OTHER &&
				   game.GetGameType() != Game.GameType.SP_QUICKMATCH && game.GetSpectatePermission().IsAllowed();
		}
	}

	public class UpdateSpectatableGames : ReceivableMessage
	{
		private string serverId;
		private List<SpectatableGameInfo> spectatableGames;

		public UpdateSpectatableGames(string serverId, List<SpectatableGameInfo> spectatableGames) : base()
		{
			this.serverId = serverId;
			this.spectatableGames = spectatableGames;
		}
		
		public override Message Handle()
		{
			// A field missing from the relay JSON arrives as null and is rejected.
			if (serverId == null)
			{
				throw new System.ArgumentException("Missing server id argument.");
			}
			if (spectatableGames == null)
			{
				throw new System.ArgumentException("Missing spectatableGames id argument.");
			}
			SpectatableGameRegistry.UpdateSpectatableGames(serverId, spectatableGames);
			return null;
		}
	}

}
