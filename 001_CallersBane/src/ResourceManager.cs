using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CallersBane.Client.Expansion.ContentArt;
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
/// Card pictures by image id: the game's own from its streaming assets (CallersBane/img/ID.png), else fetched once
/// from the server (see CardPictures); a picture that is not there, or not yet, is blank.
/// </summary>
public class AssetLoader {
    private static readonly Texture2D blank = new Texture2D(1, 1, TextureFormat.RGBA32, false) { name = "card" };
    private CardPictures pictures;

    /// <summary>The fetches run on the communicator, which lasts as long as the client.</summary>
    private CardPictures Pictures {
        get { return pictures ?? (pictures = new CardPictures(BuiltIn, new ServerPictureDownloader(App.Communicator))); }
    }

    public Texture LoadCardImage(long? imageId) {
        return (imageId == null ? null : Pictures.Get(imageId.ToString())) ?? blank;
    }

    /// <summary>Asks for the pictures before they are drawn; one whose fetch failed is asked for again.</summary>
    public void PrefetchCardImages(IEnumerable<long?> imageIds) {
        Pictures.Prefetch(imageIds.Where(id => id != null).Select(id => id.ToString()));
    }

    private static Texture2D BuiltIn(string imageId) {
        string file = Path.Combine(Application.streamingAssetsPath, "CallersBane", "img", imageId + ".png");
        if (!File.Exists(file)) {
            return null;
        }
        Texture2D image = new Texture2D(1, 1, TextureFormat.RGBA32, false) { name = "card " + imageId };
        image.LoadImage(File.ReadAllBytes(file));
        return image;
    }
}

/// <summary>
/// Sounds and music. There is no sound device behind the engine stand-in, so a sound here is its
/// clip and how long it plays.
/// </summary>
public class AudioScript : MonoBehaviour {
    public enum ESoundType {
        SFX,
        MUSIC,
    }

    private readonly Dictionary<string, float> playing = new Dictionary<string, float>();
    private readonly Dictionary<string, AudioClip> injected = new Dictionary<string, AudioClip>();
    private string music;

    /// <summary>Nothing to set up: no sound device stands behind the engine stand-in.</summary>
    protected void Start() {
    }

    public void PlaySFX(string name) {
        PlaySFX(name, false);
    }

    /// <summary>A looping sound plays until it is stopped.</summary>
    public void PlaySFX(string name, bool loop) {
        PlaySound(name, ESoundType.SFX, loop, false, 1f);
    }

    /// <summary>Plays the sound after the given seconds.</summary>
    public void PlaySFX(string name, float delay) {
        playing[name] = PlaySound(name, ESoundType.SFX, false, false, 1f).end + delay;
    }

    /// <summary>
    /// Starts the sound: its clip is the one injected under its name, else the game's own; "@name" is a clip of the
    /// game's own music and voice folders.
    /// </summary>
    protected virtual Sound PlaySound(string soundPath, ESoundType type, bool loop, bool fadeIn, float volume) {
        AudioClip clip;
        if (!injected.TryGetValue(soundPath, out clip)) {
            clip = Resources.Load<AudioClip>(soundPath.StartsWith("@") ? soundPath.Substring(1) : soundPath);
        }
        Sound sound = new Sound(soundPath, clip, loop ? float.MaxValue : Time.realtimeSinceStartup + (clip == null ? 0f : clip.length));
        playing[soundPath] = sound.end;
        return sound;
    }

    /// <summary>From now on the sound of that name plays this clip.</summary>
    public void InjectSound(string soundPath, AudioClip clip) {
        injected[soundPath] = clip;
    }

    public void StopSound(string name, bool fadeOut) {
        playing.Remove(name);
    }

    /// <summary>Moves over from the music that plays to this one, over the given seconds.</summary>
    public void CrossfadeMusic(string name, float seconds) {
        music = name;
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
