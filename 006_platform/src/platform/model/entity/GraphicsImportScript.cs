using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using asset.animation.serialization;
using java.lang;
using platform.model.entity.card;

namespace platform.model.entity {
  public class GraphicsImportScript {
    const String AssetsBase = "assets/";

    /// <summary>
    /// Returns null instead of throwing when the file does not exist, which the callers treat as no
    /// asset.
    /// </summary>
    Stream GetResourceAsStream(String name) {
      var file = Path.Combine(JavaSystem.GetProperty("graphics.import.root", "."), "platform/model/entity/" + name);
      return File.Exists(file) ? File.OpenRead(file) : (Stream) null;
    }

    /// <summary>
    /// Disposes the source stream after copying it fully into memory.
    /// </summary>
    static byte[] ToByteArray(Stream s) {
      using (s) {
        using (var ms = new MemoryStream()) {
          s.CopyTo(ms);
          return ms.ToArray();
        }
      }
    }

    /// <summary>
    /// For example, "Foo-Bar" reads assets/FooBar/bundle.zip.
    /// </summary>
    protected internal AnimationBundle CreateAnimationBundle(String cardTypeName) {
      var bundle = new AnimationBundle();
      try {
        var stream = GetResourceAsStream(AssetsBase + StripCharacters(cardTypeName) + "/bundle.zip");
        if (stream == null)
          return null;
        bundle.data = ToByteArray(stream);
        PackageAccess.Set(bundle, "hash", HashData(bundle.data));
      } catch (IOException) {
        return null;
      }
      return bundle;
    }

    protected internal Image CreateCardImage(String cardTypeName) {
      var image = new Image();
      try {
        var stream = GetResourceAsStream(AssetsBase + StripCharacters(cardTypeName) + "/cardimage.png");
        if (stream == null)
          return null;
        image.data = ToByteArray(stream);
        PackageAccess.Set(image, "hash", HashData(image.data));
      } catch (IOException) {
        return null;
      }
      return image;
    }

    protected internal Image CreatePreviewImage(String cardTypeName) {
      var image = new Image();
      try {
        var stream = GetResourceAsStream(AssetsBase + StripCharacters(cardTypeName) + "/preview.png");
        if (stream == null)
          return null;
        image.data = ToByteArray(stream);
        PackageAccess.Set(image, "hash", HashData(image.data));
      } catch (IOException) {
        return null;
      }
      return image;
    }

    /// <summary>
    /// Decodes the file as UTF-8 text, or returns null when it is absent.
    /// </summary>
    protected internal string ReadAnimationPreviewInfo(String cardTypeName) {
      var stream = GetResourceAsStream(AssetsBase + StripCharacters(cardTypeName) + "/preview.pos");
      return stream == null ? (string) null : Encoding.UTF8.GetString(ToByteArray(stream));
    }

    /// <summary>
    /// Keeps only ASCII letters, digits, underscore and space: "Gob's Kin!" becomes "Gobs Kin".
    /// </summary>
    protected internal String StripCharacters(String s) {
      return Regex.Replace(s, "[^a-zA-Z0-9_ ]", "");
    }

    /// <summary>
    /// Produces lowercase hex with leading zeros trimmed, so a digest starting 00 0a gives a string
    /// starting "a", and an all-zero result gives "0". A failure is printed and yields null.
    /// </summary>
    String HashData(byte[] data) {
      try {
        byte[] hash;
        using (var md = MD5.Create())
          hash = md.ComputeHash(data);
        var sb = new StringBuilder();
        foreach (var h in hash)
          sb.Append(h.ToString("x2"));
        var hexHash = sb.ToString().TrimStart('0');
        return hexHash.Length == 0 ? "0" : hexHash;
      } catch (Exception e) {
        Console.WriteLine("Script failed: " + JavaThrowable.ToString(e));
        return null;
      }
    }

    /// <summary>
    /// Reads or writes a named instance field of any visibility; GetField returns null for an
    /// unknown name, so the call then throws NullReferenceException.
    /// </summary>
    internal static class PackageAccess {
      public static void Set(object target, string field, object value) {
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
      }
      public static object Get(object target, string field) {
        return target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);
      }
    }
  }
}
