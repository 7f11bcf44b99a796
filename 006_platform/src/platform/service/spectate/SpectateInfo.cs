using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CallersBane.Gameplay;
using platform;
using platform.message.battle;
using platform.message.battle.action;
using platform.model.entity;
using platform.util;
using java.lang;
using battle.ai.profile;
using battle;
using battle.update;
using battle.effect;
using BattleAction = platform.message.battle.action.BattleAction;
using Game = battle.Game;
using Robot = battle.ai.profile.Robot;

namespace platform.service.spectate
{
	/// <summary>
	/// Keeps a delayed replay of one live match. Moves and effects are queued with the time they
	/// were pushed and released only after the spectate delay. They are then replayed on a private
	/// copy, so viewers never see the live game state.
	/// </summary>
	public class SpectateInfo
	{
		private static long Now()
		{
			return JavaSystem.CurrentTimeMillis();
		}
		
		private readonly long SPECTATE_DELAY_MS = CallersBane.Server.Host.SpectateDelaySetting.Millis();
		private readonly Game clonedGame;
		private readonly GameInfo gameInfo;
		private bool canRemove;
		private long gameRemovedTimestamp = 9223372035854775807L;
		private readonly Profile whiteProfile;
		private readonly Profile blackProfile;
		
		private readonly long gameStartedTimestamp = Time.DatabaseNow();
		
		private readonly ConcurrentQueue<KeyValuePair<object, long>> actionQueue = new ConcurrentQueue<KeyValuePair<object, long>>();
		
		private readonly List<Profile> spectators = new List<Profile>();
		private readonly List<Profile> newSpectators = new List<Profile>();
		
		public SpectateInfo(Game game)
		{
			// The clone is made before its players are swapped out. Queued actions replay against
			// this copy, so they never touch the live game.
			this.clonedGame = game.Clone();
			this.clonedGame.SetSpectateClone();
			// Both sides of the clone get an EmptyRobot. It matches the real profile by id but has
			// no core robot.
			this.clonedGame.WhitePlayer().profile = new EmptyRobot(clonedGame, game.WhitePlayer().profile);
			this.clonedGame.BlackPlayer().profile = new EmptyRobot(clonedGame, game.BlackPlayer().profile);
			// Taken from the live game, not the clone. PushAction compares incoming senders
			// against these ids.
			this.whiteProfile = game.WhitePlayer().profile;
			this.blackProfile = game.BlackPlayer().profile;
			this.gameInfo = new GameInfo(game, game.WhitePlayer());
		}

		public long GameId()
		{
			return clonedGame.GameId();
		}

		public Game GetGame()
		{
			return clonedGame;
		}
		
		public void SetCanRemove()
		{
			canRemove = true;
		}

		public void SetGameRemoved()
		{
			gameRemovedTimestamp = Now();
		}

		/// <summary>
		/// True once an EndGame effect was relayed, or once the delay has passed after
		/// SetGameRemoved. Viewers still get the delayed tail of a game that already ended live.
		/// </summary>
		public bool CanRemove()
		{
			return canRemove || IsExpired(gameRemovedTimestamp);
		}

		public GameInfo GameInfo()
		{
			return gameInfo;
		}

		public void AddSpectator(Profile profile)
		{
			lock (this)
			{
				// A profile may be added only once. A second Spectate call for the same game
				// throws here.
				if (spectators.Contains(profile))
				{
					throw new IllegalStateException("Trying to add an already added spectator.");
				}
				// Added to both lists, so the next pass sends the full state to just this profile.
				newSpectators.Add(profile);
				spectators.Add(profile);
			}
		}

		public void RemoveSpectator(Profile profile)
		{
			lock (this)
			{
				spectators.Remove(profile);
				newSpectators.Remove(profile);
			}
		}

		public List<Profile> GetSpectators()
		{
			lock (this)
			{
				return new List<Profile>(spectators);
			}
		}

		public List<Profile> PopNewSpectators()
		{
			lock (this)
			{
				// Copy and clear happen under one lock, so each new spectator is handed out
				// exactly once.
				List<Profile> newSpecs = new List<Profile>(newSpectators);
				newSpectators.Clear();
				return newSpecs;
			}
		}

		public int Size()
		{
			return spectators.Count;
		}
		
		private long Delayed(long timestamp)
		{
			return timestamp + SPECTATE_DELAY_MS;
		}
		
		private bool IsExpired(long timestamp)
		{
			return Now() >= Delayed(timestamp);
		}
		
		/// <summary>
		/// When viewers see the game start. With a 3000 ms delay, a game started at t=10000 shows
		/// as starting at 13000.
		/// </summary>
		public long StartTime()
		{
			return Delayed(gameStartedTimestamp);
		}
		
		public void PushAction(BattleAction battleAction)
		{
			BattleAction shallowCopy = battleAction.ShallowCopy();
			shallowCopy.SetGame(clonedGame);
			// Any sender whose id is not the white player's is mapped to the black side of the
			// clone.
			shallowCopy.sender = battleAction.sender.Id().Equals(whiteProfile.Id()) ? clonedGame.WhitePlayer().profile : clonedGame.BlackPlayer().profile;
			actionQueue.Enqueue(new KeyValuePair<object, long>(shallowCopy, Now()));
		}

		public void PushAction(CallersBane.Gameplay.BattleAction battleAction)
		{
			CallersBane.Gameplay.BattleAction shallowCopy = battleAction.ShallowCopy();
			shallowCopy.Game = clonedGame.Core;
			shallowCopy.Sender = battleAction.Sender.ProfileId == whiteProfile.Id() ? clonedGame.Core.White : clonedGame.Core.Black;
			actionQueue.Enqueue(new KeyValuePair<object, long>(shallowCopy, Now()));
		}

		internal void PushEffects(SpectateJob.EffectsPosterAction action)
		{
			actionQueue.Enqueue(new KeyValuePair<object, long>(action, Now()));
		}
		
		/// <summary>
		/// Releases items in queue order only. A head item still inside its delay holds back
		/// everything behind it. Returns null when the queue is empty.
		/// </summary>
		public object PopAction()
		{
			KeyValuePair<object, long> item;
			if (!actionQueue.TryPeek(out item) || !IsExpired(item.Value))
			{
				return null;
			}
			actionQueue.TryDequeue(out item);
			return item.Key;
		}
		
		private class EmptyRobot : Robot
		{
			public EmptyRobot(Game game, Profile robotProfile) : base(robotProfile, game)
			{
			}

			public override CallersBane.Gameplay.Robot CoreRobot()
			{
				return null;
			}

			/// <summary>
			/// Compares equal to any profile with the same id, including the real player's profile.
			/// </summary>
			public override bool Equals(object other)
			{
				if (other is Profile)
				{
					return Id().Equals(((Profile) other).Id());
				}
				return false;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		}
	}
}
