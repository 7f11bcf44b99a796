using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Where sounds to try out are put: a folder "audiotest" in the player's data folder, whose .wav or .ogg files
/// stand in for the game's sounds of the same name (see AddonAudioScript).
/// </summary>
public class AudioTestScene {
    public static string getPath(string name, string extension) {
        return Path.Combine(Application.persistentDataPath, "audiotest", name + extension);
    }
}

/// <summary>Tells, file by file, whether a file was written since it was last looked at.</summary>
public class FileModificationChecker {
    private readonly Dictionary<string, DateTime> seen = new Dictionary<string, DateTime>();

    /// <summary>True when the file is there and is new or written since the last look; a file that is gone is forgotten.</summary>
    public bool isModified(string path) {
        if (!File.Exists(path)) {
            seen.Remove(path);
            return false;
        }
        DateTime written = File.GetLastWriteTimeUtc(path);
        DateTime last;
        bool modified = !seen.TryGetValue(path, out last) || last != written;
        seen[path] = written;
        return modified;
    }

    /// <summary>Whether the file was there at the last look.</summary>
    public bool hadFile(string path) {
        return seen.ContainsKey(path);
    }
}
