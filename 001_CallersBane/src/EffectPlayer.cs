using UnityEngine;

namespace Irrelevant.Assets {
    /// <summary>A named point in an animation frame, where something is to be attached.</summary>
    public class AnimLocator {
        public string name;
    }
}

/// <summary>
/// Plays an animation bundle's frames; the engine stand-in draws none, so an animation is its
/// name and how far it has come.
/// </summary>
public class AnimPlayer {
    private bool updated = true;

    /// <summary>Holds the first frame back until the next update, so the animation starts whole.</summary>
    public void waitForUpdate() {
        updated = false;
    }
}

/// <summary>
/// An effect animation placed in the scene, told to its callback when it is done.
/// </summary>
public class EffectPlayer : MonoBehaviour {
    private readonly AnimPlayer animPlayer = new AnimPlayer();
    private Material material;
    private string effect;
    private iEffect callback;
    private bool loop;
    private float endsAt;

    public int layer {
        get { return gameObject.layer; }
        set { gameObject.layer = value; }
    }

    public void setMaterialToUse(Material material) {
        this.material = material;
    }

    /// <summary>
    /// Starts the effect: name is its bundle, played times (0 loops) at the given render queue,
    /// scale and flip; locator and delay place and time it.
    /// </summary>
    public void init(string name, int times, iEffect callback, int renderQueue, Vector3 scale, bool flip, string locator, float delay) {
        effect = name;
        this.callback = callback;
        loop = times == 0;
        if (material != null) {
            material.renderQueue = renderQueue;
        }
        transform.localScale = scale;
        endsAt = Time.time + delay;
    }

    /// <summary>Starts a bundled animation, named by its description.</summary>
    public void init(UnitAnimDescription animation, int times, iEffect callback, int renderQueue, Vector3 scale, bool flip, string locator, float delay) {
        init(animation.name, times, callback, renderQueue, scale, flip, locator, delay);
    }

    /// <summary>Holds the effect back for the given seconds from now.</summary>
    public void startInSeconds(float seconds) {
        endsAt = Mathf.Max(endsAt, Time.time + seconds);
    }

    public AnimPlayer getAnimPlayer() {
        return animPlayer;
    }

    private void Update() {
        if (effect == null || loop || Time.time < endsAt) {
            return;
        }
        effect = null;
        if (callback != null) {
            callback.effectAnimDone(this, false);
        }
    }
}

/// <summary>An effect callback that lets a finished effect go.</summary>
public class DefaultIEffectCallback : iEffect {
    private static readonly DefaultIEffectCallback shared = new DefaultIEffectCallback();

    public static DefaultIEffectCallback instance() {
        return shared;
    }

    public void effectAnimDone(EffectPlayer effect, bool loop) {
        if (!loop) {
            Object.Destroy(effect.gameObject);
        }
    }

    public void locator(EffectPlayer effect, Irrelevant.Assets.AnimLocator loc) {
    }
}

/// <summary>The scene's layers.</summary>
public static class Layers {
    public const int InFrontOfUI = 8;
}
