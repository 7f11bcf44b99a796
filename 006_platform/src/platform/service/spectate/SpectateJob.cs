using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using java.lang;
using battle;
using battle.effect;
using battle.update;
using platform;
using platform.message;
using platform.message.battle;
using platform.message.battle.action;
using platform.message.spectate;
using platform.model.entity;
using platform.service.achievement;
using platform.service.relay;
using platform.model.entity.job;
using platform.util;
using platform.game;

namespace platform.service.spectate
{
	class SpectateJob
	{
		internal class EffectsPosterAction
		{
			public readonly List<CallersBane.Gameplay.Effect> effects;
			public Profile sender;
			
			public EffectsPosterAction(List<CallersBane.Gameplay.Effect> effects)
			{
				this.effects = effects;
			}
		}
		
		private readonly ConcurrentDictionary<long, SpectateInfo> infos = new ConcurrentDictionary<long, SpectateInfo>();
		private readonly object @lock = new object();
		private long lastUpdateStatsTime;
		private const long UPDATE_STATS_PERIOD_MS = 6000;

		internal SpectateInfo Get(Game game)
		{
			return Get(game.GameId());
		}

		internal SpectateInfo Get(long gameId)
		{
			SpectateInfo si;
			if (!infos.TryGetValue(gameId, out si))
			{
				return null;
			}
			return si;
		}

		public void Create(Game game)
		{
			lock (@lock)
			{
				if (infos.ContainsKey(game.GameId()))
				{
					throw new IllegalStateException("A game with id " + game.GameId() + " is already created for spectate.");
				}
				infos[game.GameId()] = new SpectateInfo(game);
			}
		}
		
		public void Start()
		{
			// Background thread, so it does not keep the process alive on shutdown.
			new System.Threading.Thread(Run) {IsBackground = true, Name = "spectate-service-thread"}.Start();
		}
		
		public void Run()
		{
			while (true)
			{
				Step();
				try
				{
					System.Threading.Thread.Sleep(500);
				}
				catch (System.Threading.ThreadInterruptedException)
				{
				}
				// Closed after every pass, so no entity manager opened during a step lives on into
				// the next.
				Dao.SafeCloseEntityManager();
			}
		}
		
		internal void Step()
		{
			try
			{
				// Everything is caught here, so one failure never ends the loop in Run.
				Execute();
				CheckUpdateStats();
			}
			catch (System.Exception e)
			{
				LogUtil.game.Error("Something went wrong in the spectate thread.", e);
			}
		}
		
		private void Execute()
		{
			// Each game is guarded on its own, so one failing replay does not stop the others.
			foreach (var si in infos.Values)
			{
				try
				{
					Process(si);
				}
				catch (System.Exception e)
				{
					LogUtil.game.Error("Error when processing spectate game with id: " + si.GameId(), e);
				}
			}

			// Runs after processing, so a game whose EndGame effect was relayed in this pass is
			// dropped in the same pass.
			foreach (var entry in infos)
			{
				if (entry.Value.CanRemove())
				{
					((ICollection<KeyValuePair<long, SpectateInfo>>) infos).Remove(entry);
				}
			}
		}

		private void Process(SpectateInfo si)
		{
			List<Profile> newSpectators = si.PopNewSpectators();			
			if (newSpectators.Count > 0)
			{
				Game game = si.GetGame();
				lock (game)
				{
					MessageCenter.Post(new GameState(game), newSpectators);
					MessageCenter.Post(game.GetHandViews(game.ActivePlayer()), newSpectators);
				}
			}

			object queued;
			while ((queued = si.PopAction()) != null)
			{
				if (queued is EffectsPosterAction action)
				{
					PostEffectsImmediately(action.effects, si);
				}
				else
				{
					Game game = si.GetGame();
					lock (game)
					{
						if (queued is BattleAction battleAction)
						{
							battleAction.Handle();
						}
						else
						{
							((CallersBane.Gameplay.BattleAction) queued).Handle();
						}
					}
				}
			}
		}

		private void CheckUpdateStats()
		{
			// lastUpdateStatsTime starts at 0, so the first step posts at once. After that it
			// posts at most every 6000 ms.
			if (JavaSystem.CurrentTimeMillis() - lastUpdateStatsTime < UPDATE_STATS_PERIOD_MS)
			{
				return;
			}
			UpdateStats();
		}

		private void UpdateStats()
		{
			lastUpdateStatsTime = JavaSystem.CurrentTimeMillis();
			string serverId = Config.NodeId();
			List<SpectatableGameInfo> spectatableGames = new List<SpectatableGameInfo>();
			foreach (SpectateInfo si in infos.Values)
			{
				// Games waiting for removal are no longer listed to lobbies.
				if (!si.CanRemove())
				{
					Game game = si.GetGame();
					lock (game)
					{
						spectatableGames.Add(new SpectatableGameInfo(serverId, game, si.StartTime(), si.Size()));
					}
				}
			}
			RelayService.PostToLobbies(new UpdateSpectatableGames(serverId, spectatableGames));
		}

		public void PostEffects(Game game, List<CallersBane.Gameplay.Effect> effects)
		{
			if (game.GetSpectatePermission() == SpectatePermission.DISALLOW)
			{
				return;
			}
			SpectateInfo si = Get(game);
			if (si == null)
			{
				LogUtil.game.Warn("No spectate game found when posting effects! gameId: " + game.GameId());
				return;
			}
			if (game.IsSpectateClone())
			{
				PostEffectsImmediately(effects, si);
				return;
			}
			EffectsPosterAction action = new EffectsPosterAction(effects);
			// For now we ignore that with some effects there's no "sender", e.g. start game effect, but it doesn't effect us.
			action.sender = game.ActivePlayer().profile;
			si.PushEffects(action);
		}
		
		private void PostEffectsImmediately(List<CallersBane.Gameplay.Effect> effects, SpectateInfo si)
		{
			// Sent to a snapshot of the spectator list, taken under the info's lock.
			MessageCenter.Post(new EffectsPoster.NewEffects(effects), si.GetSpectators());
			foreach (CallersBane.Gameplay.Effect effect in effects)
			{
				if ((object) effect is EndGame)
				{
					si.SetCanRemove();
				}
			}
		}

		public void RemoveGame(Game game)
		{
			SpectateInfo si = Get(game);
			if (si != null)
			{
				// Only starts the delay timer. The entry stays until CanRemove turns true, so
				// viewers see the end.
				si.SetGameRemoved();
			}
		}
	}
}
