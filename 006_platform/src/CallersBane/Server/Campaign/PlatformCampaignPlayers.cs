/*
 * Bridges campaign requests to the platform's gold, achievement and tournament services; GiveGold
 * and ContractFulfilled look the profile up by id and do nothing when it is missing.
 */
using platform.model.entity;
using platform.service;
using platform.service.achievement;
using platform.bootstrapper;
using platform.message.profile;
using CallersBane.Server.Tournament;

namespace CallersBane.Server.Campaign {
  public sealed class PlatformCampaignPlayers : ICampaignPlayers {
    public void GiveGold(int profileId, int amount) {
      // Zero or negative amounts return before any lookup, so this path never takes gold away.
      if (amount <= 0) {
        return;
      }
      Profile p = Profile.FindById(profileId);
      if (p == null) {
        return; // nobody to pay
      }
      TransactionService.AddGold(p, amount);
      // Refresh the profile data of the player's live session, if any.
      Profile user = UserRegistry.ProfileFor(p.Id());
      if (user != null) {
        MessageCenter.Post(new ProfileDataInfo(user), user);
      }
    }

    public void ContractFulfilled(int profileId, int fulfilled) {
      Profile p = Profile.FindById(profileId);
      if (p != null) {
        Achievements.ContractsFulfilled(p, fulfilled);
      }
    }

    public bool IsInTournamentMatch(int profileId) {
      // With no tournament service registered, the null-conditional makes the answer false.
      return ServerContainer.GetContainer().GetComponent<TournamentRegistry>().Service?.IsBusy(profileId) ?? false;
    }
  }
}
