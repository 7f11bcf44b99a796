/*
 * Records the sender's rating from 0 to 5 for their most recently played game. A positive rating
 * stores or updates the entry, and 0 deletes it.
 */
using platform.model.entity.battle;

namespace platform.message.battle {
  public class MatchEnjoyment : ReceivableMessage
  {
    public int rating;

    public sealed override Message Handle()
    {
      if(rating < 0 || rating > 5) return Fail("Rating has to be 0-5");

      platform.model.entity.GameStat lastPlayed = platform.model.entity.GameStat.LastGamePlayed(sender);
      if(lastPlayed == null) return Fail("Could not find any game to rate for profile");

      // A custom game receives the rating for every accepted value, including 0, before the update
      // or delete below. For example, rating 0 calls AddRating(id, 0) and then Delete.
      if(lastPlayed.customGameId != null) platform.model.entity.customgame.CustomGameEntity.AddRating(lastPlayed.customGameId.Value, rating);

      if (rating > 0)
        GameRatingEntity.Update(lastPlayed.Id().Value, sender, rating);
      else
        GameRatingEntity.Delete(lastPlayed.Id().Value, sender);

      return Ok();
    } 
  }
}
