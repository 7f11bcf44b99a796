using UnityEngine;

/// <summary>A sound that plays: its name, its clip and when it ends (never, for a loop).</summary>
public class Sound {
    public readonly string name;
    public readonly AudioClip clip;
    public readonly float end;

    public Sound(string name, AudioClip clip, float end) {
        this.name = name;
        this.clip = clip;
        this.end = end;
    }
}
