/*
 * Draws the campaign's arena button and acts on which part of it was clicked. Its ? opens the help
 * text in a popup. The button itself opens the road only when a campaign can be played, and
 * otherwise shows the coming-soon popup.
 */
using CallersBane.Client.Expansion.Arena;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CallersBane.Client.Expansion.Campaign {
    /// <summary>
    /// The arena button that opens the campaign's road, or says the campaign is not available yet.
    /// </summary>
    public sealed class CampaignArenaButton : IOkCallback {
        /// <summary>Said where there is no campaign yet to play.</summary>
        private const string ComingSoon = "The campaign is coming soon.";

        /// <summary>The help the button's ? shows.</summary>
        public const string Help = "Take a contract from one of the four champions of the Rebellion, and carry their war across the known world: choose your road, answer the story, win battles and bind the scrolls of those you beat.\n\nYour idols carry their damage from battle to battle. Lose one battle and the road ends, but you may keep up to ten of the scrolls you bound for your next campaign. Fulfil the contract, and you are paid in gold.";

        private readonly ArenaButton arenaButton = new ArenaButton("Campaign");

        public void Draw(Rect rect) {
            CampaignHub hub = CampaignHooks.Hub;
            ArenaButton.Clicked clicked = arenaButton.Draw(rect, true);
            if (clicked == ArenaButton.Clicked.Help) {
                App.Popups.ShowOk(this, "campaign-help", "Callers' Road", Help, "Ok");
            }
            else if (clicked == ArenaButton.Clicked.Button) {
                // The road opens only when a hub exists, the server reports a campaign, and the
                // model holds a state. If any one is missing, including a null hub, the click
                // falls through to the coming-soon popup.
                if (hub != null && hub.Model.ServerHasCampaign && hub.Model.State != null) {
                    hub.OpenRoad();
                }
                else {
                    App.Popups.ShowOk(this, "campaign", "Campaign", ComingSoon, "Ok");
                }
            }
        }

        /// <summary>
        /// Both popups name this object as their callback, so closing either one does nothing more.
        /// </summary>
        public void PopupOk(string popupType) { }
    }
}
