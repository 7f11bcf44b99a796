using System;
using System.IO;
using asset.animation.serialization;
using java.lang;
using platform.model.entity.card;

namespace platform.model.entity {
  /// <summary>
  /// Console entry point that syncs each card's graphics from files into the database, skipping
  /// unchanged ones by MD5 hash.
  /// </summary>
  public class ImportGraphics : GraphicsImportScript {

    public static void Main(String[] args) {
      var script = new ImportGraphics();
      script.UpdateGraphics();
      Dao.CloseEntityManager();
    }

    /// <summary>
    /// Unlinks every card's graphics before deleting the rows, so no card is left pointing at a
    /// removed id.
    /// </summary>
    public void Clean() {
      Console.WriteLine("*** DELETING all graphics ***");
      foreach (var cardType in MutableCardType.All()) {
        cardType.animationBundle = null;
        cardType.animationPreviewImage = null;
        cardType.animationPreviewInfo = null;
        cardType.cardImage = null;
        cardType.Save();
      }
      AnimationBundle.DeleteAll();
      Image.DeleteAll();
    }

    public void UpdateGraphics() {
      // An IOException stops the remaining passes; passes already done stay in place.
      try {
        UpdateCardImages();
        UpdatePreviewImages();
        UpdateAnimationBundles();
        UpdateAnimationPreviewInfo();
      } catch (IOException e) {
        Console.WriteLine("ERROR: " + JavaThrowable.ToString(e));
      }
    }

    static String HashOf(object entity) {
      return (string) PackageAccess.Get(entity, "hash");
    }

    void UpdateCardImages() {
      foreach (MutableCardType cardType in MutableCardType.All()) {
        var oldImageId = cardType.cardImage;

        var newImage = CreateCardImage(cardType.name);

        if (newImage == null) {
          Console.WriteLine("ERROR: A card is missing an image: " + cardType.name + " old image id: " + JString.ValueOf(oldImageId));
          continue;
        }

        var oldImageHash = Image.FindHash(oldImageId);
        // With no stored hash, the new row reuses the card's old id, which may be null, so the
        // existing reference stays valid.
        if (oldImageHash == null) {
          Console.WriteLine("Saving new card image for " + cardType.name);
          PackageAccess.Set(newImage, "id", oldImageId);
        } else {
          // Identical content is left alone, so running it again writes nothing.
          if (HashOf(newImage).Equals(oldImageHash))
            continue;

          Console.WriteLine("Updating card image for " + cardType.name);
          // The old row is removed before the save, and the card is then relinked to the new row.
          Image.Delete(oldImageId);
        }

        newImage.Save();
        cardType.SetCardImage(newImage);
        cardType.Save();
      }
    }

    void UpdatePreviewImages() {
      foreach (MutableCardType cardType in MutableCardType.All()) {
        var oldImageId = cardType.animationPreviewImage;

        var newImage = CreatePreviewImage(cardType.name);

        if (newImage == null) {
          // When the file is gone the card is unlinked first and only then is the image deleted.
          if (oldImageId != null) {
            Console.WriteLine("An preview image has been removed from " + cardType.name + " old image id: " + JString.ValueOf(oldImageId));
            cardType.animationPreviewImage = null;
            cardType.Save();
            Image.Delete(oldImageId);
          }
          continue;
        }

        var oldImageHash = Image.FindHash(oldImageId);
        if (oldImageHash == null) {
          Console.WriteLine("Saving new preview image for " + cardType.name);
          PackageAccess.Set(newImage, "id", oldImageId);
        } else {
          if (HashOf(newImage).Equals(oldImageHash))
            continue;

          Console.WriteLine("Updating preview image for " + cardType.name);
          Image.Delete(oldImageId);
        }

        newImage.Save();
        cardType.SetAnimationPreviewImage(newImage);
        cardType.Save();
      }
    }

    void UpdateAnimationBundles() {
      foreach (MutableCardType cardType in MutableCardType.All()) {
        var oldBundleId = cardType.animationBundle;

        var newBundle = CreateAnimationBundle(cardType.name);

        if (newBundle == null) {
          if (oldBundleId != null) {
            Console.WriteLine("An animation bundle has been removed from " + cardType.name);
            // Unlike preview images, the card's bundle reference is not cleared here.
            AnimationBundle.Delete(oldBundleId);
          }
          continue;
        }

        var oldBundleHash = AnimationBundle.FindHash(oldBundleId);
        if (oldBundleHash == null) {
          Console.WriteLine("Saving new animation bundle for " + cardType.name);
          PackageAccess.Set(newBundle, "id", oldBundleId);
        } else {
          // The hash is taken over the raw JSON zip before conversion, so compare it with hashes
          // computed the same way.
          if (HashOf(newBundle).Equals(oldBundleHash))
            continue;

          Console.WriteLine("Updating animation bundle for " + cardType.name);
          AnimationBundle.Delete(oldBundleId);
        }

        byte[] protoZipData = AnimationIO.JsonZipBytesToProtoZipBytes(newBundle.data);
        // If conversion fails, the JSON zip is stored unchanged.
        if (protoZipData != null) {
          newBundle.data = protoZipData;
        }
        else {
          Console.WriteLine("Could not convert json to protobuf for " + cardType.name);
        }

        newBundle.Save();
        cardType.SetAnimationBundle(newBundle);
        cardType.Save();
      }
    }

    void UpdateAnimationPreviewInfo() {
      foreach (MutableCardType cardType in MutableCardType.All()) {
        // This runs for every card without comparing, so a missing file sets the info to null.
        cardType.animationPreviewInfo = ReadAnimationPreviewInfo(cardType.name);
        cardType.Save();
      }
    }
  }
}
