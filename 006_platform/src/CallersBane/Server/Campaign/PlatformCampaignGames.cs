using platform;
using platform.model.entity;
using platform.model.entity.battle;
using platform.model.entity.setup;
using platform.service;
using platform.service.server;
using platform.util;
using battle;
using CallersBane.Gameplay;
using CallersBane.Server.Tournament;
using GameUtil = battle.GameUtil;

namespace CallersBane.Server.Campaign {
  public sealed class PlatformCampaignGames : ICampaignGames {
    /// <summary>Both decks share the road's deck name.</summary>
    public const string DeckName = "Callers' Road";

    public BattleTicket Start(int profileId, string code) {
      Profile profile = Profile.FindById(profileId)
          ?? throw new CampaignException("No such player.");
      // The player leaves every queue first so no other match is found while this battle is
      // prepared.
      QueueService.RemoveFromAllQueues(profile);
      // Remove any game row left on this node for this profile.
      foreach (ServerGame stale in ServerGame.FindAllOnServer(Config.NodeId())) {
        // Only rows on this node are looked at; a game row kept on another node is left as it is.
        if (stale.profile1 == profile.Id() || stale.profile2 == profile.Id()) {
          ServerGame.DeleteById(stale.Id());
        }
      }
      // Both sides take the same deck name, one for the player and one for the robot adventure
      // profile.
      platform.model.entity.Server server = ClusterService.Prepare(battle.Game.GameType.SP_ADVENTUREMATCH, profile, ProfileUtil.FindRobotAdventureProfile(),
          DeckName, DeckName, SetupPipeEntity.Find("mp_unranked"), code);
      return new BattleTicket(server.Ip(), server.port);
    }

    public BattleTicket Rejoin(int profileId) {
      Profile profile = Profile.FindById(profileId);
      ServerGameInfo info = profile == null ? null : ServerGameRegistry.GetServerGameInfo(profile.name);
      // Null means no game is registered under the profile's name, and also an unknown profile.
      return info == null ? null : new BattleTicket(info.serverIp, info.serverPort);
    }

    public RunningBattle Running(int profileId) {
      battle.Game game = GameRegistry.GameFor(profileId);
      if (game == null || game.IsGameOver()) {
        return null;
      }
      // An end setup that isn't one of our own is not one of our battles.
      CampaignEndSetup stake = game.SetupPipe().GetSetupMap().GetEndSetup() as CampaignEndSetup;
      // A live game with some other end setup reports road 0 and battle 0 instead of null.
      return stake == null ? new RunningBattle(0, 0) : new RunningBattle(stake.RoadId, stake.Battle);
    }

    public bool Concede(int profileId) {
      battle.Game game = GameRegistry.GameFor(profileId);
      Profile profile = Profile.FindById(profileId);
      if (game == null || profile == null || game.IsGameOver()) {
        return false;
      }
      // The opponent surrenders in the core, as a replaced game is ended, past the platform's
      // turn check: it loses in either player's turn.
      lock (game) {
        game.Core.Surrender(GameUtil.OpponentFor(game, profile).board.Color,
            CallersBane.Gameplay.Surrender.SurrenderState.USER, true);
      }
      return true;
    }
  }
}
