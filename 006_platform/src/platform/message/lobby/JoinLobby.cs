/*
 * Runs the lobby entry sequence for the sender in one Handle call. Each result is pushed as a
 * separate message through MessageCenter, and the direct reply is only Ok. Order matters: rewards
 * are claimed before the profile data goes out, and tournament and campaign info are sent only
 * when their services exist.
 */
using System;
using CallersBane.Server.Campaign;
using CallersBane.Server.Tournament;
using platform.bootstrapper;
using platform.message;
using platform.message.campaign;
using platform.message.limited;
using platform.message.profile;
using platform.message.tournament;
using platform.model.entity;
using platform.model.entity.avatar;
using platform.model.entity.chat;
using platform.model.entity.idol;
using platform.model.entity.limited;
using platform.model.entity.message;
using platform.model.entity.vars;
using platform.service;
using platform.service.achievement;
using platform.service.friend;
using platform.service.limited;
using platform.util;

namespace platform.message.lobby
{
  using Server = platform.model.entity.Server;
  /// <summary>
  /// Sets up the sender on entering the lobby: grants cards where configured, makes sure avatar and
  /// idols exist, pays and pushes limited rewards, then pushes profile, tournament, campaign,
  /// messages and stored whispers.
  /// </summary>
  public class JoinLobby : LobbyMessage
  {
    public override platform.message.Message Handle()
    {
      // Both conditions must hold: the config is in prod test mode and this server is a prod test
      // server. Note the different second argument from the call below.
      if (Config.IsProdTestMode())
      {
        if (Server.IsProdTest())
        {
          CardCreationUtil.EnsureAllCards(sender, true);
        }
      }
            
      if (sender.IsSystemProfile() || sender.IsDemoProfile() || Vars.PlayerEnsureAllCards())
      {
        CardCreationUtil.EnsureAllCards(sender, false);
        // The profile named RobotTower also gets every avatar unlocked.
        if (sender.name.Equals("RobotTower"))
        {
          AvatarUnlockEntity.UnlockAll(sender);
        }
      }

      // Created here if missing, so after a lobby join the profile has an avatar and a default
      // idol setup.
      AvatarEntity.FindOrCreate(sender);
      IdolSetupEntity.FindOrCreate(sender, IdolSetupEntity.IdolSetupType.DEFAULT);

      foreach (var unclaimed in LimitedEntity.FindUnclaimed(sender))
      {
        // For each unclaimed limited entry, the reward message is posted before ClaimReward runs.
        MessageCenter.Post(new RewardLimited(unclaimed), sender);
        LimitedService.ClaimReward(sender, unclaimed);
      }

      // After the rewards, so the gold shown includes them.
      MessageCenter.Post(new ProfileDataInfo(sender), sender);

      TournamentService tournament = ServerContainer.GetContainer().GetComponent<TournamentRegistry>().Service;
      //TOURNAMENT
      if (tournament != null)
      {
        MessageCenter.Post(new TournamentInfo(TournamentView.For(tournament, sender.Id().Value)), sender);
      }

      //CAMPAIGN
      CampaignService campaignService = platform.message.campaign.CampaignMessage.Service();
      if (campaignService != null)
      {
        MessageCenter.Post(new CampaignInfo(CampaignView.For(campaignService, sender.Id().Value)), sender);
      }

      foreach (MessageEntity msg in MessageEntity.Find(sender))
      {
        // Only the type of each stored message is sent, not the entity itself.
        MessageCenter.Post(new platform.message.message.Message(msg.GetType_()), sender);
      }

      FriendService.UpdateAndNotifyFriends(sender, ServerProfile.OnlineState.LOBBY, null);

      foreach (var whisper in WhisperEntity.FindAllTo(sender))
      {
        int? fromId = whisper.FromProfileId();
        // A sender id of 0 marks a system whisper, shown as from System. A whisper whose sender
        // profile cannot be found is skipped.
        if (fromId != null && fromId == 0)
        {
          //from system
          platform.message.chat.Whisper.WhisperStored("System", sender, whisper.Text());
        }
        else
        {
          var fromProfile = Profile.FindById(whisper.FromProfileId());
          if (fromProfile != null)
          {
            platform.message.chat.Whisper.WhisperStored(fromProfile.name, sender, whisper.Text());
          }
        }
        WhisperEntity.DeleteAllTo(sender);
      }

      return Ok();

    }
  }


}
