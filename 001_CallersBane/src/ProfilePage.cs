using CallersBane.Client.Expansion.Campaign;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

/// <summary>
/// The player's profile page (scene "_Profile"): the name and the avatar as the server sends them, the avatar
/// dressed in its tooth necklace, and on the player's own page the toggle that shows or hides that necklace.
/// </summary>
public class ProfilePage : MonoBehaviour, ICommListener {
    private readonly NecklaceToggle necklace = new NecklaceToggle();
    private ProfilePageInfoMessage page;
    private Avatar avatar;

    private void Start() {
        App.LobbyMenu.SetEnabled(true);
        App.Communicator.addListener(this);
        // Asked for with no name, the page is the player's own.
        App.Communicator.send(new ProfilePageInfoMessage());
    }

    private void OnDestroy() {
        App.Communicator.removeListener(this);
    }

    public void handleMessage(Message msg) {
        ProfilePageInfoMessage info = msg as ProfilePageInfoMessage;
        if (info == null) {
            return;
        }
        page = info;
        avatar = Avatar.ProfilePageAvatar(info.getAvatar());
        TournamentHooks.WearNecklace(avatar, info.avatar);
        ProfileInfo me = App.MyProfile.ProfileInfo;
        necklace.Show(avatar, info, me != null && me.name == info.name);
    }

    public void onConnect(OnConnectData data) {
    }

    private void OnGUI() {
        if (page == null) {
            return;
        }
        float top = LobbyMenu.getMenuRect().yMax + 20f;
        GUI.Label(new Rect(40f, top, 400f, 30f), page.name, GUI.skin.label);
        if (avatar == null) {
            return;
        }
        Rect figure = avatar.getRect(Screen.height * 0.6f);
        figure.x = 40f;
        figure.y = top + 40f;
        avatar.draw(figure, true, AvatarPose.Rest);
        necklace.Draw(new Rect(figure.x, figure.yMax + 10f, figure.width, 32f));
    }
}
