using System;
using CallersBane.Client.Expansion.Campaign;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

/// <summary>
/// The client's parts that live as long as the client: made once by the start (Login) and kept
/// over every scene.
/// </summary>
public static class App {
    public static Communicator Communicator { get; private set; }
    public static AudioScript AudioScript { get; private set; }
    public static LobbyMenu LobbyMenu { get; private set; }
    public static Popups Popups { get; private set; }
    public static Tooltip Tooltip { get; private set; }
    public static MyProfile MyProfile { get; private set; }
    public static AssetLoader AssetLoader { get; private set; }
    public static InviteManager InviteManager { get; private set; }
    public static ChatUI ChatUI { get; private set; }
    public static CampaignHub CallersRoad { get; private set; }
    public static TournamentHub Tournaments { get; private set; }
    public static AppGui GUI { get; private set; }
    public static Unity6Updates Updates { get; private set; }

    /// <summary>
    /// Sounds may be taken from files outside the game, for trying them out: the command line
    /// asks for it with -external-resources.
    /// </summary>
    public static bool useExternalResources() {
        return Array.IndexOf(Environment.GetCommandLineArgs(), "-external-resources") >= 0;
    }

    /// <summary>Makes the lasting parts, once; later calls find them made.</summary>
    public static void Init() {
        if (Communicator != null) {
            return;
        }
        GameObject app = new GameObject("App");
        Communicator = app.AddComponent<Communicator>();
        AudioScript = app.AddComponent<AddonAudioScript>();
        LobbyMenu = app.AddComponent<LobbyMenu>();
        Popups = app.AddComponent<Popups>();
        Tooltip = app.AddComponent<Tooltip>();
        InviteManager = app.AddComponent<InviteManager>();
        ChatUI = app.AddComponent<ChatUI>();
        CallersRoad = app.AddComponent<CampaignHub>();
        Tournaments = app.AddComponent<TournamentHub>();
        Updates = app.AddComponent<Unity6Updates>();
        MyProfile = new MyProfile();
        AssetLoader = new AssetLoader();
        GUI = new AppGui();
        Communicator.addListener(MyProfile);
        Communicator.addListener(CardTypeManager.getInstance());
        Communicator.addListener(IdolTypeManager.getInstance());
        Communicator.addListener(MappedStringManager.getInstance());
        Communicator.addListener(new AchievementTypesListener());
        Communicator.addListener(BattleLauncher.instance);
    }

    /// <summary>
    /// Hands the achievement types the server sends at sign in to their manager, and tells the player of an
    /// achievement unlocked, looked up there.
    /// </summary>
    private sealed class AchievementTypesListener : ICommListener {
        public void handleMessage(Message msg) {
            AchievementTypesMessage types = msg as AchievementTypesMessage;
            if (types != null && types.achievementTypes != null) {
                AchievementTypeManager.getInstance().feed(types.achievementTypes);
            }
            AchievementUnlockedMessage unlocked = msg as AchievementUnlockedMessage;
            AchievementType type = unlocked == null ? null : AchievementTypeManager.getInstance().get(unlocked.typeId);
            if (type != null) {
                Popups.ShowOk(new OkCancelCallback(null, null), "achievement", "Achievement unlocked", type.description, "OK");
            }
        }

        public void onConnect(OnConnectData data) {
        }
    }
}

/// <summary>
/// The signed-in player.
/// </summary>
public class MyProfile : ICommListener {
    public ProfileInfo ProfileInfo { get; private set; }

    public void handleMessage(Message msg) {
        ProfileInfoMessage info = msg as ProfileInfoMessage;
        if (info != null) {
            ProfileInfo = info.profile;
        }
    }

    /// <summary>A new connection signs in anew, so the old profile goes.</summary>
    public void onConnect(OnConnectData data) {
        ProfileInfo = null;
    }
}

/// <summary>
/// The client's own buttons: a click is heard.
/// </summary>
public class AppGui {
    public bool Button(Rect rect, GUIContent content, GUIStyle style) {
        if (!UnityEngine.GUI.Button(rect, content, style)) {
            return false;
        }
        App.AudioScript.PlaySFX("Sounds/hyperduck/UI/ui_button_click");
        return true;
    }
}
