using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scenes by name. The engine's scene files are not part of the client, so a scene here is the
/// script its root object holds, named by its class.
/// </summary>
public static class SceneLoader {
    private static readonly Dictionary<string, string> scenes = new Dictionary<string, string> {
        { "_Login", "Login" },
        { "_Lobby", "Lobby" },
        { "_CallersRoad", "CallersBane.Client.Expansion.Campaign.RoadScreen" },
        { "_BattleMode", "BattleMode" },
        { "_DeckBuilderView", "DeckBuilder" },
        { "_Profile", "ProfilePage" },
    };

    private static string current;
    private static GameObject root;

    /// <summary>Takes the object of a scene that the engine started as the scene that runs.</summary>
    public static void begin(string name, GameObject sceneRoot) {
        current = name;
        root = sceneRoot;
    }

    public static string getScene() {
        return current;
    }

    /// <summary>
    /// Ends the scene that runs and starts the named one; a scene the client does not hold is
    /// logged and the old scene stays.
    /// </summary>
    public static void loadScene(string name) {
        string script;
        Type type = scenes.TryGetValue(name, out script) ? typeof(SceneLoader).Assembly.GetType(script) : null;
        if (type == null) {
            Log.error("No scene " + name);
            return;
        }
        if (root != null) {
            UnityEngine.Object.Destroy(root);
        }
        current = name;
        root = new GameObject(name);
        root.AddComponent(type);
    }
}

/// <summary>
/// The menu along the top of the lobby's screens, and the fade between scenes.
/// </summary>
public class LobbyMenu : MonoBehaviour {
    private const float FadeSeconds = 0.3f;

    private bool menuEnabled = true;
    private string sceneToLoad;
    private float fadeStarted = -1f;
    private bool fadingIn;

    /// <summary>The strip the menu takes at the top of the screen.</summary>
    public static Rect getMenuRect() {
        return new Rect(0f, 0f, Screen.width, Screen.height * 0.08f);
    }

    public static bool drawButton(Rect rect, string text) {
        return drawButton(rect, new GUIContent(text), GUI.skin.button, null);
    }

    /// <summary>A menu button; label, when given, is the style of its text.</summary>
    public static bool drawButton(Rect rect, GUIContent content, GUIStyle style, GUIStyle label) {
        bool clicked = GUI.Button(rect, label == null ? content : GUIContent.none, style);
        if (label != null) {
            GUI.Label(rect, content, label);
            // The button has no text of its own, so a click on the label's text is the button's.
            clicked |= GUI.Button(rect, content, GUIStyle.none);
        }
        if (clicked) {
            App.AudioScript.PlaySFX("Sounds/hyperduck/UI/ui_button_click");
        }
        return clicked;
    }

    public void SetEnabled(bool enabled) {
        menuEnabled = enabled;
    }

    /// <summary>Fades the screen out, then loads the scene.</summary>
    public void loadSceneWithFade(string scene) {
        sceneToLoad = scene;
        fadingIn = false;
        fadeStarted = Time.realtimeSinceStartup;
    }

    /// <summary>Fades the new scene in.</summary>
    public void fadeInScene() {
        fadingIn = true;
        fadeStarted = Time.realtimeSinceStartup;
    }

    private void Update() {
        if (sceneToLoad != null && Time.realtimeSinceStartup - fadeStarted >= FadeSeconds) {
            string scene = sceneToLoad;
            sceneToLoad = null;
            SceneLoader.loadScene(scene);
            fadeInScene();
        }
    }

    private void OnGUI() {
        GUI.depth = 10;
        if (menuEnabled && SceneLoader.getScene() != "_Login") {
            Rect menu = getMenuRect();
            if (SceneLoader.getScene() != "_Lobby" && drawButton(new Rect(menu.x + 10f, menu.y + 6f, 140f, menu.height - 12f), "Lobby")) {
                loadSceneWithFade("_Lobby");
            }
        }
        float fade = fadeStarted < 0f ? 1f : Mathf.Clamp01((Time.realtimeSinceStartup - fadeStarted) / FadeSeconds);
        float dark = sceneToLoad != null ? fade : fadingIn ? 1f - fade : 0f;
        if (dark > 0f && Event.current.type == EventType.Repaint) {
            GUI.color = new Color(0f, 0f, 0f, dark);
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Texture2D.whiteTexture);
            GUI.color = Color.white;
        }
    }
}

/// <summary>
/// The lobby's chat. It is shown in the lobby only; other screens may hide it.
/// </summary>
public class ChatUI : MonoBehaviour {
    private bool chatEnabled = true;
    private bool shown = true;

    public void SetEnabled(bool enabled) {
        chatEnabled = enabled;
    }

    public void Show(bool show) {
        shown = show;
    }
}

public class Invite {
    public enum InviteType {
        TOURNAMENT,
    }
}

/// <summary>
/// Invitations that wait in the lobby for the player to act on.
/// </summary>
public class InviteManager : MonoBehaviour {
    public class WaitingInvite {
        public string label;
        public string text;
        public Invite.InviteType type;
    }

    private readonly List<WaitingInvite> waiting = new List<WaitingInvite>();

    public IList<WaitingInvite> Waiting {
        get { return waiting; }
    }

    public void addInvite(string label, string text, Invite.InviteType type) {
        waiting.Add(new WaitingInvite { label = label, text = text, type = type });
    }

    public void clearInviteListTyped(Invite.InviteType type) {
        waiting.RemoveAll(i => i.type == type);
    }
}
