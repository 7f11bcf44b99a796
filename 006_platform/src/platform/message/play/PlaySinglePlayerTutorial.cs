/*
 * Starts a tutorial level for the sender against the RobotTutorial system profile. It looks up the
 * tower level, checks that it is a tutorial, prepares a game server with the level's setup pipe,
 * and redirects the client to that server's ip and port.
 */
using platform.message;
using platform.message.play;
using platform.message.cluster;
using platform.model.entity;
using platform.model.entity.challanges;
using platform.model.entity.setup;
using platform.service;
using platform.util;
using static battle.Game;

namespace platform.message.play
{
    using Server = platform.model.entity.Server;
    public class PlaySinglePlayerTutorial : PlayGameMessage 

    {
      private int levelId;
      
      public override Message Handle() 
      {
        // Queues are left before the level checks, so even a failed request removes the sender
        // from all queues.
        QueueService.RemoveFromAllQueues(sender);

        Profile user = sender;
        Profile system = ProfileUtil.FindSystemProfile("RobotTutorial");
        
        int id = levelId;
        TowerLevelEntity level = TowerLevelEntity.Find(id);
        
        if (level == null) 
        return Fail("Could not find tutorial level with id "+id);
        if (!level.IsTutorial()) return Fail("You requested a non-tutorial tower id "+id);
        Server server = ClusterService.Prepare(
          GameType.SP_TUTORIAL,
          user,
          system,
          null, 
          "master", 
          SetupPipeEntity.Find(level.SetupPipeId().Value), 
          "towerLevel("+id+")"
        );

        return new BattleRedirect(server.Ip(), server.port);
      }
      
    }


}
