/*
 * Records gold paid to a profile for a game, with one row per reward kind. Create splits a
 * GoldReward into match, idol and completion parts and saves a row for each positive part; the
 * kind is stored as the enum name and parsed back by Type.
 */
using System;
using java.lang;
using javax.persistence;
using platform.service.gold;
using java.util;

namespace platform.model.entity {
  [Entity]
  [Table("gold_rewards")]
  public class GoldRewardEntity : BaseEntity<long?> {
    [Id] [GeneratedValue]
    internal long? id;

    [Column("game_id")]
    internal long gameId;

    [Column("profile_id")]
    public int? profileId;

    String type;

    public int amount;

    public Date ts;

    static Dao<GoldRewardEntity, long?> dao = new Dao<GoldRewardEntity, long?>();

    public enum RewardType {
      MATCH,
      IDOL,
      COMPLETION
    }
    /// <summary>
    /// Zero or negative parts are skipped, so a game yields zero to three rows: match 10, idol 0
    /// and completion 5 save two rows.
    /// </summary>
    public static void Create( long gameId, Profile profile, GoldRewardService.GoldReward reward ) {
      if ( 0 < reward.matchReward )
        new GoldRewardEntity(gameId, profile, reward.matchReward, RewardType.MATCH).Save();
      if ( 0 < reward.idolsDestroyedReward )
        new GoldRewardEntity(gameId, profile, reward.idolsDestroyedReward, RewardType.IDOL).Save();
      if ( 0 < reward.matchCompletionReward )
        new GoldRewardEntity(gameId, profile, reward.matchCompletionReward, RewardType.COMPLETION).Save();
    }

    public GoldRewardEntity() { }

    public GoldRewardEntity(long gameId, Profile profile, int amount, RewardType type) {
      this.gameId = gameId;
      this.profileId = profile.Id();
      this.amount = amount;
      // Stored as the enum name, e.g. "IDOL", which Type() turns back into a RewardType.
      this.type = type.ToString();
    }

    public override long? Id() {
      return id;
    }

    public void Save() {
      dao.Save(this);
    }

    public RewardType Type() {
      return JavaEnums.ValueOf<RewardType>(type);
    }
  }

}
