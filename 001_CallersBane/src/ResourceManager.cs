using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The client's art and skins from the engine's Resources. A picture that is missing is a blank
/// placeholder, so screens draw around art that is not there.
/// </summary>
public class ResourceManager {
    /// <summary>The one that serves the animation bundles.</summary>
    public static readonly ResourceManager instance = new ResourceManager();
    private static readonly Texture2D blank = new Texture2D(1, 1, TextureFormat.RGBA32, false) { name = "blank" };

    public static Texture2D LoadTexture(string path) {
        Texture2D texture = Resources.Load<Texture2D>(path);
        return texture != null ? texture : blank;
    }

    public static UnityEngine.Object Load(string path) {
        return Load(path, typeof(UnityEngine.Object));
    }

    public static UnityEngine.Object Load(string path, Type type) {
        return Resources.Load(path, type);
    }

    public static Shader LoadShader(string name) {
        return Shader.Find(name);
    }

    /// <summary>A battle animation of the bundles by its name; no bundles ship, so it plays as a blank placeholder.</summary>
    public UnitAnimDescription getBundledAnimationData(string name) {
        return new UnitAnimDescription(name);
    }

    /// <summary>An animation by its path in the bundles.</summary>
    public UnitAnimDescription getBundledAnimationData_RawPath(string path) {
        return new UnitAnimDescription(path);
    }
}

/// <summary>
/// Card pictures by image id, from the game's streaming assets (CallersBane/img/ID.png), each read
/// once; a picture that is not there is blank.
/// </summary>
public class AssetLoader {
    private readonly Dictionary<long, Texture2D> cardImages = new Dictionary<long, Texture2D>();

    public Texture LoadCardImage(long? imageId) {
        long id = imageId ?? -1;
        Texture2D image;
        if (cardImages.TryGetValue(id, out image)) {
            return image;
        }
        image = new Texture2D(1, 1, TextureFormat.RGBA32, false) { name = "card " + id };
        string file = Path.Combine(Application.streamingAssetsPath, "CallersBane", "img", id + ".png");
        if (File.Exists(file)) {
            image.LoadImage(File.ReadAllBytes(file));
        }
        return cardImages[id] = image;
    }
}

/// <summary>
/// Sounds and music. There is no sound device behind the engine stand-in, so a sound here is its
/// clip and how long it plays.
/// </summary>
public class AudioScript : MonoBehaviour {
    private readonly Dictionary<string, float> playing = new Dictionary<string, float>();
    private string music;

    public void PlaySFX(string name) {
        PlaySFX(name, false);
    }

    /// <summary>A looping sound plays until it is stopped.</summary>
    public void PlaySFX(string name, bool loop) {
        playing[name] = loop ? float.MaxValue : Time.realtimeSinceStartup + Length(name);
    }

    /// <summary>Plays the sound after the given seconds.</summary>
    public void PlaySFX(string name, float delay) {
        playing[name] = Time.realtimeSinceStartup + delay + Length(name);
    }

    public void StopSound(string name, bool fadeOut) {
        playing.Remove(name);
    }

    /// <summary>Moves over from the music that plays to this one, over the given seconds.</summary>
    public void CrossfadeMusic(string name, float seconds) {
        music = name;
    }

    /// <summary>Seconds; "@name" is a clip of the game's own music and voice folders.</summary>
    private static float Length(string name) {
        AudioClip clip = Resources.Load<AudioClip>(name.StartsWith("@") ? name.Substring(1) : name);
        return clip == null ? 0f : clip.length;
    }

    private void Update() {
        List<string> over = new List<string>();
        foreach (KeyValuePair<string, float> sound in playing) {
            if (sound.Value <= Time.realtimeSinceStartup) over.Add(sound.Key);
        }
        foreach (string name in over) playing.Remove(name);
    }
}

public static class ResourceTypeExtensions {
    /// <summary>True for the four resources cards are paid with.</summary>
    public static bool isResource(this ResourceType type) {
        return type == ResourceType.GROWTH || type == ResourceType.ENERGY || type == ResourceType.ORDER || type == ResourceType.DECAY;
    }

    public static string battleIconFilename(this ResourceType type) {
        return "BattleUI/battlegui_icon_" + type.ToString().ToLowerInvariant();
    }

    public static string guiIconFilename(this ResourceType type) {
        return "Shared/icon_" + type.ToString().ToLowerInvariant();
    }
}

public static class GameTypeExtensions {
    public static bool isTutorial(this GameType type) {
        return type == GameType.SP_TUTORIAL;
    }

    public static bool isMultiplayer(this GameType type) {
        return type.ToString().StartsWith("MP_", StringComparison.Ordinal);
    }

    /// <summary>The game type as the player reads it.</summary>
    public static string getString(this GameType type) {
        switch (type) {
            case GameType.SP_TUTORIAL: return "Tutorial";
            case GameType.SP_QUICKMATCH: return "Quick match";
            case GameType.SP_TOWERMATCH: return "Tower";
            case GameType.SP_ADVENTUREMATCH: return "Adventure";
            case GameType.SP_LABMATCH: return "Lab";
            case GameType.MP_LIMITED: return "Limited";
            case GameType.MP_RANKED: return "Ranked match";
            case GameType.MP_UNRANKED: return "Unranked match";
            case GameType.MP_QUICKMATCH: return "Quick match";
            default: return "Game";
        }
    }
}

/// <summary>
/// The battle backgrounds: one folder of pictures for each (Resources BattleBackgrounds/NAME), with
/// an id given in the order they are first asked for.
/// </summary>
public class BackgroundData {
    public class BackgroundImage {
        public string filename;
    }

    private const string Folder = "BattleBackgrounds/";
    private static readonly List<string> names = new List<string>();
    private static readonly List<BackgroundData> backgrounds = new List<BackgroundData>();
    private readonly List<BackgroundImage> images = new List<BackgroundImage>();

    /// <summary>The id of the background of that name, -1 when there are no pictures for it.</summary>
    public static int getBackgroundIdFor(string name) {
        int id = names.IndexOf(name);
        if (id >= 0) {
            return id;
        }
        Texture2D[] pictures = Resources.LoadAll<Texture2D>(Folder + name);
        if (pictures.Length == 0) {
            return -1;
        }
        BackgroundData background = new BackgroundData();
        foreach (Texture2D picture in pictures) {
            background.images.Add(new BackgroundImage { filename = Folder + name + "/" + picture.name });
        }
        names.Add(name);
        backgrounds.Add(background);
        return names.Count - 1;
    }

    public static BackgroundData getBackground(int id) {
        return backgrounds[id];
    }

    public List<BackgroundImage> getImages() {
        return images;
    }
}
