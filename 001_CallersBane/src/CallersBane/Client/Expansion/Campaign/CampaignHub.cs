/*
 * A Unity component that registers with the communicator on Start and removes itself on OnDestroy.
 * It passes each campaign info message to the model, the moment director and the voices. Outgoing
 * campaign requests go through Send, which drops them until the server has sent a state and while
 * an earlier request is unanswered. The waiting flag clears on a state message, on a status reply
 * whose op starts with "Campaign", or on a reconnect. The hub also parks a deck view or keep
 * builder for the deck builder scene to take once, and it draws the admin win button and spoken
 * lines in road battles.
 */
using System.Linq;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    // Owns the messages and reacts to the server's. A second message while one is unanswered is
    // never sent.
    public sealed class CampaignHub : MonoBehaviour, ICommListener
    {
        public CampaignModel Model { get; } = new CampaignModel();
        /// <summary>
        /// Rarity lookup for the moment director; a card id the client does not know gives -1.
        /// </summary>
        public MomentDirector Moments { get; } = new MomentDirector(id => CardFace.Type(id) == null ? -1 : CardFace.Type(id).rarity);

        // The lines spoken when a battle is played here, and which of them have already been heard.
        public DialogueDirector Voices { get; private set; }

        // The land themes for when a battle here is played.
        public RoadMusic Music { get; private set; }

        /// <summary>
        /// Set by ViewDeck or ChooseKeep and cleared by the matching Take method, so each hand-off
        /// is read at most once.
        /// </summary>
        private DeckCardsMessage deckToView;
        private RoadKeepBuilder keepBuilder;
        /// <summary>
        /// True from a send until a campaign reply or reconnect arrives; while it is set, Send
        /// drops requests.
        /// </summary>
        private bool waiting;

        private DialogueBox battleDialogue;
        private PanelStyles battleStyles;
        /// <summary>
        /// The admin button's rectangle from the last DrawInBattle, kept for TakesBattleClick. It
        /// is Rect.zero for non-admins, so it takes no click.
        /// </summary>
        private Rect adminWin;

        private void Start()
        {
            // Each text asset under the lands folder is one input to the music parser.
            Music = RoadMusic.Parse(Resources.LoadAll<TextAsset>("CallersBane/campaign/lands").Select(t => t.text));

            TextAsset book = Resources.Load<TextAsset>("CallersBane/campaign/voices");
            // A missing voices asset passes null text to the parser. The profile name is given as
            // a function that is read each time it is called, and it yields null while no profile
            // is loaded.
            Voices = new DialogueDirector(VoiceBook.Parse(book == null ? null : book.text),
                new PrefsSeenLines(() => App.MyProfile?.ProfileInfo?.name));

            App.Communicator.addListener(this);
        }

        private void OnDestroy()
        {
            if (App.Communicator != null) App.Communicator.removeListener(this);
        }

        /// <summary>
        /// False while no profile is loaded, because the null-propagated role never equals Admin.
        /// </summary>
        public static bool AdminPlays { get { return App.MyProfile?.ProfileInfo?.adminRole == AdminRole.Admin; } }

        public void DrawInBattle()
        {
            // The styles and dialogue box are built on the first draw and reused afterwards;
            // Refresh still runs on every draw.
            if (battleStyles == null)
            {
                battleStyles = new PanelStyles();
                battleDialogue = new DialogueBox(battleStyles);
            }
            battleStyles.Refresh();

            // The position is recomputed from the screen size on every draw. Example: on a 1920 by
            // 1080 screen the button sits at 1228.8, 86.4 and is 183.6 wide and 48.6 high.
            adminWin = AdminPlays ? new Rect(Screen.width * 0.64f, Screen.height * 0.08f, Screen.height * 0.17f, Screen.height * 0.045f) : Rect.zero;
            if (AdminPlays && battleStyles.Button(adminWin, "Win (admin)")) WinBattle();

            SpokenLine line = Voices == null ? null : Voices.Current;
            if (line == null) return;

            // holding is true when Voices reports more than one line waiting.
            bool holding = Voices.Waiting > 1;
            Rect area = new Rect(0f, Screen.height * 0.06f, Screen.width * 0.62f, Screen.height * 0.40f);
            // A true return from the box dismisses the current line.
            if (battleDialogue.Draw(area, line, holding, false)) Voices.Dismiss();
        }

        public bool TakesBattleClick(Vector2 p)
        {
            // && binds tighter than ||, so the admin rectangle alone is enough. The dialogue takes
            // a click only while a line is shown and the box has been built.
            return adminWin.Contains(p) || Voices?.Current != null && battleDialogue != null && battleDialogue.Takes(p);
        }

        public void handleMessage(Message msg)
        {
            CampaignInfoMessage info = msg as CampaignInfoMessage;
            if (info != null)
            {
                waiting = false;
                Model.Update(info.campaign);
                Moments.Observe(info.campaign);
                Voices?.Observe(info.campaign);
                return;
            }

            StatusMessage status = msg as StatusMessage;
            // Status replies for other ops are ignored and leave waiting set. Any campaign status,
            // failed or not, ends the wait, and a failure also shows the server's text in an OK
            // popup.
            if (status == null || status.op == null || !status.op.StartsWith("Campaign")) return;

            waiting = false;
            FailMessage fail = msg as FailMessage;
            if (fail != null)
            {
                App.Popups.ShowOk(new OkCancelCallback(null, null), "campaign", "Callers' Road", fail.info, "OK");
            }
        }

        public void onConnect(OnConnectData data)
        {
            waiting = false;
        }

        private void Send(Message message)
        {
            // Nothing is sent before the first state message. A request made while another is
            // unanswered is dropped, not queued.
            if (!Model.ServerHasCampaign || waiting) return;
            waiting = true;
            App.Communicator.send(message);
        }

        public void StartRoad(string patron) { Send(new CampaignStartMessage(patron)); }
        public void Move(string node) { Send(new CampaignMoveMessage(node)); }
        public void Fight() { Send(new CampaignFightMessage()); }
        // An admin chat command that wins the current battle.
        public void WinBattle() { App.Communicator.send(new RoomChatMessageMessage(null, "/campaign win " + App.MyProfile.ProfileInfo.name)); }
        public void Choose(string choice, int card) { Send(new CampaignChooseMessage(choice, card)); }
        public void Leave() { Send(new CampaignLeaveMessage()); }
        public void Pick(int card) { Send(new CampaignPickMessage(card)); }
        /// <summary>
        /// An answer reuses the choose message with card 0.
        /// </summary>
        public void Answer(string answer) { Send(new CampaignChooseMessage(answer, 0)); }
        public void Abandon() { Send(new CampaignAbandonMessage()); }
        /// <summary>
        /// A null keep list is sent as empty.
        /// </summary>
        public void CloseRoad(int[] keep) { Send(new CampaignCloseMessage(keep ?? new int[0])); }

        public void OpenRoad()
        {
            App.LobbyMenu.loadSceneWithFade(CampaignHooks.Scene);
        }

        public void ViewDeck()
        {
            // The deck is rebuilt with names and handed over here; the deck builder scene takes it
            // when it starts.
            deckToView = RoadDeckView.For(Model.Road?.deck, CardFace.Type);
            App.LobbyMenu.SetEnabled(true);
            App.LobbyMenu.loadSceneWithFade("_DeckBuilderView");
        }

        public void ChooseKeep()
        {
            CampaignEnd end = Model.Road?.end;
            // Keeping cards is offered only once the road has an end record.
            if (end == null) return;

            keepBuilder = new RoadKeepBuilder(this, new RoadKeepTable(end.keepable, end.keepMax, CardFace.Type));
            App.LobbyMenu.SetEnabled(true);
            App.ChatUI.SetEnabled(true);
            App.LobbyMenu.loadSceneWithFade("_DeckBuilderView");
        }

        public RoadKeepBuilder TakeKeepBuilder()
        {
            // Taking clears the field, so the next scene start without a new ChooseKeep finds no
            // builder.
            RoadKeepBuilder result = keepBuilder;
            keepBuilder = null;
            return result;
        }

        public DeckCardsMessage TakeDeckToView()
        {
            DeckCardsMessage result = deckToView;
            deckToView = null;
            return result;
        }
    }
}
