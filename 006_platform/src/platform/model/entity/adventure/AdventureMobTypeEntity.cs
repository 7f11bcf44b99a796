/*
 * Read-only definition of a mob kind: name, deck, gold reward range, card type, and a difficulty
 * stored as text.
 */
using System;
using System.Collections.Generic;
using javax.persistence;
using CallersBane.Gameplay;

namespace platform.model.entity.adventure
{
  [Entity]
  [Table("adventure_mob_types")]
  public class AdventureMobTypeEntity
  {
    private static Dao<AdventureMobTypeEntity, short?> dao = new Dao<AdventureMobTypeEntity, short?>();

    [Id]
    public short? id;
    public string name;
    string difficulty;
    public string deck;
    [Column("min_gold_reward")]
    public int minGoldReward;
    [Column("max_gold_reward")]
    public int maxGoldReward;
    [Column("card_type_id")]
    public long cardTypeId;

    public static List<AdventureMobTypeEntity> FindAll()
    {
      return dao.FindAll();
    }

    /// <summary>
    /// Upper-cases the stored text and looks up the AiDifficulty member with that exact name, so
    /// the column is effectively case-insensitive.
    /// </summary>
    public AiDifficulty GetDifficulty()
    {
      return java.lang.JavaEnums.ValueOf<AiDifficulty>(difficulty.ToUpperInvariant());
    }
  }
}
