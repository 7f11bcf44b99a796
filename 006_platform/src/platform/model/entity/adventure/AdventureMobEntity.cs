/*
 * Persists one mob placed in an adventure: its mob type, owning adventure, grid position, whether
 * it moves, and the turn on which it was killed. Static helpers load or delete all mobs of an
 * adventure through named queries, whose C# implementations are registered in the static
 * constructor. A null killedTurn means the mob is alive. SetKilled and Resurrect switch that
 * state, and Save writes the row.
 */
using System;
using System.Collections.Generic;
using CallersBane.Gameplay;
using adventure;
using platform.message;
using javax.persistence;

namespace platform.model.entity.adventure
{
  [Entity]
  [Table("adventure_mobs")]
  [NamedQuery("AdventureMobEntity.byAdventure", "SELECT am FROM AdventureMobEntity am WHERE am.adventureId = ?")]
  [NamedQuery("AdventureMobEntity.deleteByAdventure", "DELETE FROM AdventureMobEntity am WHERE am.adventureId = ?")]
  public class AdventureMobEntity : BaseEntity<long?>
  {
    private static Dao<AdventureMobEntity, long?> dao = new Dao<AdventureMobEntity, long?>();

    /// <summary>
    /// Not set by either constructor; the persistence layer assigns it.
    /// </summary>
    [Id]
    [GeneratedValue]
    private long? id;
    [Column("mob_type_id")]
    private short? mobTypeId;
    [SkipInMessage]
    [Column("adventure_id")]
    private long? adventureId;

    private int x;
    private int y;
    [Column("is_mobile")]
    private Boolean isMobile;
    /// <summary>
    /// Null while the mob is alive, otherwise the turn it died on.
    /// </summary>
    [Column("killed_turn")]
    private int? killedTurn;

    static AdventureMobEntity()
    {
      NamedQueries.Register("AdventureMobEntity.byAdventure", delegate (javax.persistence.EntityManager em, QueryParams p) {
        return em.Query<AdventureMobEntity>()
          .Where(r => Sql.Eq(r["adventureId"], p[1]))
          .GetResultList();
      });
      NamedQueries.RegisterUpdate("AdventureMobEntity.deleteByAdventure", delegate (javax.persistence.EntityManager em, QueryParams p) {
        return em.Query<AdventureMobEntity>()
          .Where(r => Sql.Eq(r["adventureId"], p[1]))
          .Delete();
      });
    }

    public static List<AdventureMobEntity> Find(long adventureId)
    {
      return dao.FindByNamedQuery("AdventureMobEntity.byAdventure", adventureId);
    }

    public static void DeleteByAdventure(long adventureId)
    {
      dao.ExecuteNamedQuery("AdventureMobEntity.deleteByAdventure", adventureId);
    }

    public AdventureMobEntity()
    {
    }

    public AdventureMobEntity(short mobTypeId, long adventureId, int x, int y, bool isMobile)
    {
      this.mobTypeId = mobTypeId;
      this.adventureId = adventureId;
      this.x = x;
      this.y = y;
      this.isMobile = isMobile;
    }

    public override long? Id()
    {
      return id;
    }

    /// <summary>
    /// Throws if mobTypeId is null, which can happen on an instance built with the empty
    /// constructor.
    /// </summary>
    public short MobTypeId()
    {
      return mobTypeId.Value;
    }

    public long AdventureId()
    {
      return adventureId.Value;
    }

    public int X()
    {
      return x;
    }

    public int Y()
    {
      return y;
    }

    public bool IsMobile()
    {
      return isMobile;
    }

    public bool IsKilled()
    {
      return killedTurn != null;
    }

    /// <summary>
    /// Valid only when IsKilled is true; otherwise Value throws.
    /// </summary>
    public int KilledTurn()
    {
      return killedTurn.Value;
    }

    /// <summary>
    /// Clears the kill turn; the change is stored only after Save.
    /// </summary>
    public void Resurrect()
    {
      killedTurn = null;
    }

    public void SetKilled(int turn)
    {
      killedTurn = turn;
    }

    public void Save()
    {
      dao.Save(this);
    }

    public Pos GetPos()
    {
      return new Pos(x, y);
    }

    /// <summary>
    /// Copies both coordinates; the move persists only after Save.
    /// </summary>
    public void SetPos(Pos pos)
    {
      this.x = pos.x;
      this.y = pos.y;
    }
  }
}
