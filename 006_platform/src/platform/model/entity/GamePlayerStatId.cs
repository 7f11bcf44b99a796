/*
 * Composite key for GamePlayerStat, pairing game id with profile id. Equality compares both
 * fields, and the hash combines them Java-style, seeded with 7 and multiplied by 83 per field.
 */
using System;
using javax.persistence;
using java.util;

namespace platform.model.entity {
  [Embeddable]
  public class GamePlayerStatId : IJavaHashCode {
    internal long? gameId;

    internal int? profileId;

    public GamePlayerStatId() {
    }

    public GamePlayerStatId(long? gameId, int? profileId) {
      this.gameId = gameId;
      this.profileId = profileId;
    }

    /// <summary>
    /// Nullable Equals treats two nulls as equal, so keys whose matching fields are both null
    /// compare equal.
    /// </summary>
    public override bool Equals(Object obj) {
      if (!(obj is GamePlayerStatId)) {
        return false;
      }
      GamePlayerStatId id = (GamePlayerStatId) obj;
      return gameId.Equals(id.gameId) && profileId.Equals(id.profileId);
    }

    public override int GetHashCode() {
      return this.JavaHashCode();
    }

    /// <summary>
    /// Works out to 48223 + 83·h(gameId) + h(profileId), since 83·7 = 581 and 581·83 = 48223, with
    /// int overflow wrapping.
    /// </summary>
    public int JavaHashCode() {
      int hash = 7;
      hash = 83 * hash + JavaHash.HashCode(gameId);
      hash = 83 * hash + JavaHash.HashCode(profileId);
      return hash;
    }
  }
}
