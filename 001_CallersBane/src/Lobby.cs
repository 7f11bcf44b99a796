using CallersBane.Client.Expansion.Campaign;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

/// <summary>
/// The lobby: the arena with its buttons into the campaign and the tournament, the invitations
/// that wait, and the tournament's panel over it when open.
/// </summary>
public class Lobby : MonoBehaviour {
    private readonly CampaignArenaButton campaign = new CampaignArenaButton();
    private readonly TournamentPanel tournament = new TournamentPanel();
    private readonly QuickMatchButton quickMatch = new QuickMatchButton();

    private void Start() {
        App.LobbyMenu.SetEnabled(true);
        App.ChatUI.Show(true);
    }

    private void OnGUI() {
        // Under the panel nothing of the arena may light up or take the mouse.
        tournament.HideMouseFromArena();
        Rect menu = LobbyMenu.getMenuRect();
        float size = Screen.height * 0.3f;
        float y = menu.yMax + Screen.height * 0.1f;
        campaign.Draw(new Rect(Screen.width * 0.5f - size * 1.1f, y, size, size));
        tournament.DrawArenaButton(new Rect(Screen.width * 0.5f + size * 0.1f, y, size, size));
        float line = y + size + 20f;
        quickMatch.Draw(new Rect(Screen.width * 0.5f - size * 0.5f, line, size, 32f));
        line += 70f;
        if (LobbyMenu.drawButton(new Rect(Screen.width * 0.5f - size * 0.5f, line, size, 32f), "Deck Builder")) {
            App.LobbyMenu.loadSceneWithFade("_DeckBuilderView");
        }
        line += 40f;
        if (LobbyMenu.drawButton(new Rect(Screen.width * 0.5f - size * 0.5f, line, size, 32f), "Profile")) {
            App.LobbyMenu.loadSceneWithFade("_Profile");
        }
        line += 40f;
        foreach (InviteManager.WaitingInvite invite in App.InviteManager.Waiting) {
            if (GUI.Button(new Rect(Screen.width * 0.5f - size, line, size * 2f, 28f), invite.label, GUI.skin.button)
                && invite.type == Invite.InviteType.TOURNAMENT) {
                TournamentHooks.OpenPanel();
            }
            line += 32f;
        }
        tournament.DrawOverArena();
    }
}
