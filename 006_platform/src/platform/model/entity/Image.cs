/*
 * Stores image bytes with an MD5-based hash under a generated id. Find serves an image only when a
 * card type uses it as its card image and is available. Save copies the generated id back onto
 * this instance.
 */
using System;
using javax.persistence;
using platform.model.entity.card;

namespace platform.model.entity {
  [Entity]
  [Table("images")]
  public class Image : BaseEntity<long?> {
    static Dao<Image, long?> dao = new Dao<Image, long?>();

    [Id]
    [GeneratedValue]
    internal long? id;

    public byte[] data;

    internal String hash;

    public override long? Id() {
      return id;
    }

    /// <summary>
    /// Reads only the hash column and returns null when no row has that id.
    /// </summary>
    internal static String FindHash( long? imageId ) {
      var rtn = dao.Query()
        .Where(r => Sql.Eq(r["id"], imageId))
        .Select(r => r.Str("hash"));

      if (rtn.Count == 0)
        return null;
      return rtn[0];
    }

    internal static void Delete( long? imageId ) {
      dao.Query()
        .Where(r => Sql.Eq(r["id"], imageId))
        .Delete();
    }

    /// <summary>
    /// Checks that the image is in use before checking availability, so an unused id is reported as
    /// unused even if it would be unavailable too.
    /// </summary>
    public static Image Find( long? id ) {
      var cardType = CardType.FindByCardImageId(id);
      if (cardType == null)
        throw new ArgumentException( "The image with id '" + id + "' is not used on any card." );
      if ( !cardType.available )
        throw new ArgumentException( "The image with id '" + id + "' is not public yet." );
      return dao.FindById(id);
    }

    /// <summary>
    /// Copies the saved id onto this instance so that later reads of it see the generated key.
    /// </summary>
    internal Image Save() {
      var saved = dao.Save(this);
      this.id = saved.id;
      return saved;
    }

    /// <summary>
    /// Removes every image row.
    /// </summary>
    internal static void DeleteAll() {
      dao.DeleteAll();
    }
  }
}
