/*
 * Reads the atlas and animation JSON from the directory given as the only argument, or from the
 * current directory. For each, it tries a primary filename and then a fallback. It builds a Bundle
 * and writes the two byte files back into that same directory. If either write fails, the exit
 * code is set to 1.
 */
using System;
using System.IO;
using asset.animation.serialization.util;

// JSON to bytes conversion for sprite atlas + animations.
namespace asset.animation.serialization.cmd {

public class Convert_JsonFilesProtoFiles {

  public static void Main(string[] argv) {
    if (argv.Length > 1) {
      Console.WriteLine("usage: program [path]");
    }
    string path = argv.Length == 1 ? argv[0] : ".";
    string atlasJson = ReadFirstFilenameToString(Path.Combine(path, "sprites.pos"),
                                                 Path.Combine(path, "spritesPos.txt"));
    string animationsJson = ReadFirstFilenameToString(Path.Combine(path, "anims.data"),
                                                      Path.Combine(path, "anims.txt"));

    Bundle bundle = AnimationIO.BundleFromJson(atlasJson, animationsJson);
    Console.WriteLine("path: " + path + " -- " + bundle);
    bool ok = FileUtil.BytesToFile(bundle.GetAtlasBytes(), Path.Combine(path, "spritespos.bytes"));
    // The non-short-circuit &= means the second file is still written even if the first write
    // failed.
    ok &= FileUtil.BytesToFile(bundle.GetAnimationsBytes(), Path.Combine(path, "anims.bytes"));
    if (!ok) {
      Console.Error.WriteLine("failed to write output files in " + path);
      Environment.ExitCode = 1;
    }
  }

  /// <summary>
  /// Tries the names in order and returns the first content that is not null, or null if every one
  /// fails.
  /// </summary>
  private static String ReadFirstFilenameToString(params String[] filenames) {
    foreach (String filename in filenames) {
      String result = FileUtil.FileToString(filename);
      if (result != null) {
        return result;
      }
    }
    return null;
  }
}

}
