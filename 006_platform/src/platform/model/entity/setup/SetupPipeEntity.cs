/*
 * Maps rows of the setup_pipes table to an entity with an integer id, a name and a code that can
 * be changed. Static lookups by id, by name or for all rows go through one shared Dao. The static
 * constructor registers the name query under the same key that its NamedQuery attribute declares,
 * and Find(string) runs the query by that key.
 */
using System.Collections.Generic;

using javax.persistence;

using platform.util;

using org.hibernate.annotations;

namespace platform.model.entity.setup {

  [Entity]
  [NamedQuery("SetupPipeEntity.findByName", "SELECT s FROM SetupPipeEntity s WHERE name=?")]
  [Table("setup_pipes")]
  public class SetupPipeEntity : BaseEntity<int?> {

    private static Dao<SetupPipeEntity, int?> dao = new Dao<SetupPipeEntity, int?>();

    static SetupPipeEntity() {
      // The following line is translated
      // SELECT s FROM SetupPipeEntity s WHERE name=? 
      NamedQueries.Register("SetupPipeEntity.findByName", (em, p) =>
          em.Query<SetupPipeEntity>()
            .Where(r => Sql.Eq(r["name"], p[1]))
            .GetResultList()
      );
    }

    [Id] internal int? id = null;
    internal string name;
    internal string code;

    public static SetupPipeEntity Find(int id) {
      return dao.FindById(id);
    }

    /// <summary>
    /// Returns a single match, and the registered lambda reads name as its first positional
    /// parameter, p[1].
    /// </summary>
    public static SetupPipeEntity Find(string name) {
      return dao.FindOneByNamedQuery("SetupPipeEntity.findByName", name);
    }

    public static List<SetupPipeEntity> GetAll() {
      return dao.FindAll();
    }

    public override int? Id() {
      return id;
    }

    public string Name() {
      return name;
    }

    public string Code() {
      return code;
    }

    public void SetCode(string code) {
      this.code = code;
    }
  }
}
