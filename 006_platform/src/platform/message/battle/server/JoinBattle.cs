/*
 * Joins the sender to a battle on this node. Under a static lock it either creates a game from a
 * pending server-game record or rejoins the game already registered for the sender, and then sends
 * the sender a GameInfo. Afterwards friends are told the sender is in this game. Except in
 * single-player quick and adventure matches, the spectate permission is also posted to the sender
 * as a System chat line. An invalid deck becomes a Fail reply, while other exceptions propagate.
 */
using System;
using platform.model.entity;
using platform.service.friend;
using battle;
using platform.message.chat;
using platform.service;
using platform.service.spectate;

namespace platform.message.battle.server {
  public class JoinBattle : BattleServerMessage {

    /// <summary>
    /// Static, so one lock covers every JoinBattle on the server. Only one join sets up or rejoins
    /// a game at a time, and a second join runs only after the first has deleted the record.
    /// </summary>
    readonly static object lck = new object();

    public override Message Handle()
    {
      Game game;
      try {
        lock (lck) {
          game = TrySetupGame(sender);
          SendGameInfo(game, sender);
        }
      } catch (CallersBane.Gameplay.InvalidDeckException e) {
        return Fail(e.Message);
      }
      // Runs after the lock is released.
      FriendService.UpdateAndNotifyFriends(sender, ServerProfile.OnlineState.GAME, game.GameId());
      // Single-player quick and adventure matches get no spectate-permission chat line.
      if(game.GetGameType() != Game.GameType.SP_QUICKMATCH && game.GetGameType() != Game.GameType.SP_ADVENTUREMATCH) {
        MessageCenter.Post(new GameChatMessage("System", game.GetSpectatePermission().JavaToString()), sender);
      }
      return null;
    }

    Game TrySetupGame(Profile profile)
    {
      // A pending record for this profile on this node leads to game creation; without one the
      // game must already be in the registry.
      ServerGame sg = ServerGame.FindOnServer(profile, Config.NodeId());
      if (sg == null) {
        return StartOrReconnect(profile);
      }

      // Both profiles are checked before the record is deleted, so a missing profile leaves the
      // record in place and throws ArgumentException.
      if (Profile.FindById(sg.profile1) == null ) {
        throw new ArgumentException("Trying to sign in to a battle with non-existant profile.");
      }
      if (Profile.FindById(sg.profile2) == null ) {
        throw new ArgumentException("Trying to sign in to a battle with non-existant profile.");
      }

      // The record is deleted and committed before the game is created, so a later join that finds
      // no record goes through StartOrReconnect.
      ServerGame.DeleteById(sg.Id());
      Dao.Commit();

      Game game = GameFactory.CreateGame(sg);
      game.Join(sender);

      return game;
    }

    Game StartOrReconnect(Profile profile)
    {
      Game game = GameRegistry.GameFor(profile);

      // No registered game throws ArgumentException, which Handle does not convert into a Fail
      // reply.
      if (game == null)
        throw new ArgumentException("The game doesn't exist, maybe the server has restarted?");

      game.Join(sender);

      return game;
    }

    void SendGameInfo(Game game, Profile profile)
    {
      GameInfo gi;
      // The GameInfo is built under the game's own lock, the lock BattleAction.Handle holds, so it
      // does not read the game while an action is running on it. Posting and logging happen after
      // the lock is released.
      lock (game) {
        gi = new GameInfo(game, GameUtil.PlayerFor(game, profile));
      }

      MessageCenter.Post(gi, profile);
      global::battle.util.GameLog.WriteGameInfo(game, gi);
    }
  }
}
