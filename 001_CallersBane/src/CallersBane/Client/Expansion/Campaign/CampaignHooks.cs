/*
 * Static entry points that other screens call to reach the road's hub when one exists. They cover
 * taking the deck and keep-builder hand-offs, drawing a back button, returning after a battle, and
 * picking chat time and music during battles. Each method that needs the hub reads Hub once into a
 * local. When the hub is absent it does nothing, or returns null or the caller's own value. Road
 * behaviour applies only to battles whose game type CampaignModel.IsRoadBattle accepts; other
 * battles keep their usual values.
 */
using System.Linq;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    public static class CampaignHooks
    {
        /// <summary>
        /// Scene loaded by the back button and after a road battle.
        /// </summary>
        public const string Scene = "_CallersRoad";

        /// <summary>
        /// Chat time that replaces the caller's usual value in road battles.
        /// </summary>
        private const float RoadChatSeconds = 20f;

        public static CampaignHub Hub
        {
            get { return App.CallersRoad == null ? null : App.CallersRoad; }
        }

        /// <summary>
        /// The hub clears the deck it hands over, so a second call returns null until ViewDeck runs
        /// again.
        /// </summary>
        public static DeckCardsMessage TakeRoadDeck()
        {
            CampaignHub hub = Hub;
            return hub == null ? null : hub.TakeDeckToView();
        }

        public static RoadKeepBuilder TakeKeepBuilder()
        {
            CampaignHub hub = Hub;
            return hub == null ? null : hub.TakeKeepBuilder();
        }

        // slot is the caller's own rectangle; grown to the label's own width if the caller left
        // it narrow.
        public static void DrawBackToRoad(Rect slot)
        {
            // The height is added as margin around the label. Example: a slot 80 wide and 30 high
            // whose label measures 120 grows to 150, while a slot already 200 wide stays at 200.
            slot.width = Mathf.Max(slot.width, GUI.skin.button.CalcSize(new GUIContent("Back to the road")).x + slot.height);
            if (LobbyMenu.drawButton(slot, "Back to the road")) App.LobbyMenu.loadSceneWithFade(Scene);
        }

        public static bool ReturnToRoad(GameType type)
        {
            // Returns false without acting for other battles, so the caller keeps its own
            // handling. Otherwise it rejoins the lobby before loading the road scene.
            if (!IsRoadBattle(type)) return false;
            App.Communicator.joinLobby(false);
            SceneLoader.loadScene(Scene);
            return true;
        }

        public static void DrawInBattle(GameType type, bool playing)
        {
            CampaignHub hub = Hub;
            if (!playing || !IsRoadBattle(type) || hub == null) return;
            hub.DrawInBattle();
        }

        // Whether the road's own controls under the point take the click.
        public static bool TakesBattleClick(GameType type, Vector2 p)
        {
            CampaignHub hub = Hub;
            return IsRoadBattle(type) && hub != null && hub.TakesBattleClick(p);
        }

        public static float ChatSeconds(GameType type, float usual)
        {
            return IsRoadBattle(type) ? RoadChatSeconds : usual;
        }

        // The land's @track while a battle on the road is played, the room's own music otherwise.
        // Returns what it set.
        public static string BattleMusic(GameType type, string current)
        {
            CampaignHub hub = Hub;
            // The track is null when this is not a road battle, when there is no hub or music, or
            // when the music has nothing for the current node's land and id. In each of these
            // cases the current music stays.
            string track = IsRoadBattle(type) && hub != null ? hub.Music?.InBattle(hub.Model.Here?.land, hub.Model.Here?.id) : null;
            if (track == null) return current;

            string wanted = "@" + track;
            // The crossfade runs only on a change, so repeated calls with the same track do not
            // restart it.
            if (wanted != current) App.AudioScript.CrossfadeMusic(wanted, 1.5f);
            return wanted;
        }

        public static bool IsRoadBattle(GameType type)
        {
            return CampaignModel.IsRoadBattle(type);
        }
    }
}
