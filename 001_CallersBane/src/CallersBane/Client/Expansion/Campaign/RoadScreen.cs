using System.Linq;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    public sealed class RoadScreen : MonoBehaviour, ICommListener
    {
        private PanelStyles styles = new PanelStyles();
        private MapCamera camera = new MapCamera();
        private static CampaignHub Hub { get { return CampaignHooks.Hub; } }
        private Jolt jolt = new Jolt(7);
        private MomentStage moments;
        /// <summary>
        /// -1 makes the first road seen count as new, unless its id is itself -1.
        /// </summary>
        private long seenRoad = -1;
        private WorldDiorama diorama;
        private RoadHud hud;
        private DeckList deckList;
        private PatronScreen patrons;
        private StopScreen stop;
        private BattleScreen battle;
        private PickScreen pick;
        private RelicChoiceScreen relicChoice;
        private RoadEndScreen end;
        private DialogueBox dialogue;
        private VoiceOver voiceOver;
        private SpokenLine voiced;
        private string voicedClip;
        private GUIStyle titleStyle;
        private string speaking;
        private float quietUntil;
        private string landMusic;
        private JournalPanel journal;
        private WorldMap map;
        private string seenAt;
        private Avatar avatar;
        private RoadWalk walk;
        private readonly MapRoamer roamer = new MapRoamer();
        /// <summary>
        /// Starting far in the past means no fight counts as just asked for until StartTheBattle
        /// sets this.
        /// </summary>
        private float fightAskedAt = -100f;
        private string fightAsked;
        private bool pressing;
        private bool dragging;
        private Vector2 pressAt;
        private Vector2 lastMouse;
        private bool Walking { get { return walk != null && !walk.Done; } }
        private const float DragThreshold = 6f;
        private const float FightPatience = 4f;
        private const string SaveAndQuit = "Save and Quit";

        public static WorldMap LoadMap()
        {
            TextAsset text = Resources.Load<TextAsset>("CallersBane/campaign/world");
            return text == null ? null : WorldMap.Parse(text.text);
        }

        private void Start()
        {
            diorama = new WorldDiorama(styles);
            hud = new RoadHud(styles, delegate
            {
                deckList.View("Your deck");
            });
            deckList = new DeckList(styles);
            patrons = new PatronScreen(styles, Hired);
            stop = new StopScreen(styles, deckList);
            battle = new BattleScreen(styles);
            pick = new PickScreen(styles);
            relicChoice = new RelicChoiceScreen(styles);
            end = new RoadEndScreen(styles);
            dialogue = new DialogueBox(styles);
            TextAsset voice = Resources.Load<TextAsset>("Campaign/Voice/voice-over");
            voiceOver = VoiceOver.Parse(voice == null ? null : voice.text);
            map = LoadMap();
            journal = new JournalPanel(styles, map, ShowPlace);
            moments = new MomentStage(styles, jolt);
            // One plate behind the portraits, one over them.
            foreach (bool front in new[] { false, true })
            {
                MomentLayer layer = gameObject.AddComponent<MomentLayer>();
                layer.Stage = moments;
                layer.Front = front;
            }
            Camera cam = Camera.main;
            if (cam != null)
            {
                cam.clearFlags = CameraClearFlags.Solid;
                cam.backgroundColor = Color.black;
            }
            // The global lobby UI (chat, mail, profile, emotes, ...) is Lobby-only
            // and not destroyed on scene change, so leave it behind for this scene.
            if (App.ChatUI != null)
            {
                App.ChatUI.Show(false);
            }
            if (App.LobbyMenu != null)
            {
                App.LobbyMenu.SetEnabled(false);
            }
            if (App.Communicator != null)
            {
                App.Communicator.addListener(this);
                App.Communicator.send(new ProfilePageInfoMessage());
            }
            StartCoroutine(FadeIn());
        }

        private System.Collections.IEnumerator FadeIn()
        {
            yield return new WaitForSeconds(0.2f);
            if (App.LobbyMenu != null)
            {
                App.LobbyMenu.fadeInScene();
            }
        }

        private void OnDestroy()
        {
            if (App.Communicator != null)
            {
                App.Communicator.removeListener(this);
            }
            // Stops any voice line still playing when the screen goes away.
            Speak(null);
            // Items held in the windows are given back, and their resources released.
            pick?.Release();
            stop?.Release();
            end?.Release();
            moments?.Release();
            deckList?.Release();
            diorama?.Release();
            if (App.LobbyMenu != null)
            {
                App.LobbyMenu.SetEnabled(true);
            }
        }

        public void handleMessage(Message msg)
        {
            ProfilePageInfoMessage info = msg as ProfilePageInfoMessage;
            if (info == null)
            {
                return;
            }
            if (info.getAvatar() != null)
            {
                avatar = Avatar.ProfilePageAvatar(info.getAvatar());
            }
            // The idol lines come from the player's own inventory; left unset while it is unknown.
            if (info.idols != null && hud != null)
            {
                hud.IdolTypes = info.idols.idols();
            }
        }

        public void onConnect(OnConnectData data) { }

        private void Update()
        {
            if (avatar != null)
            {
                avatar.update();
            }
            roamer.Advance(Time.unscaledDeltaTime);
            if (map == null)
            {
                return;
            }
            if (Walking)
            {
                walk.Advance(Time.unscaledDeltaTime);
                Follow(walk.Point);
            }
            // Moments wait until the walk is over.
            moments.Ready = !Walking;
            // Keys do nothing while a moment plays or a window covers the map.
            if (moments.Playing || Windowed())
            {
                return;
            }
            if (journal.Open)
            {
                // With the journal open, a running camera seek still settles, but the keys do
                // nothing.
                camera.Step(Mathf.Clamp01(Time.unscaledDeltaTime * 6f));
                return;
            }
            float pan = 600f * Time.unscaledDeltaTime;
            // The arrows move the map itself, not the view: Left gives positive x.
            Vector2 move = new Vector2((Input.GetKey(KeyCode.LeftArrow) ? 1f : 0f) - (Input.GetKey(KeyCode.RightArrow) ? 1f : 0f),
                                       (Input.GetKey(KeyCode.UpArrow) ? 1f : 0f) - (Input.GetKey(KeyCode.DownArrow) ? 1f : 0f));
            if (move != Vector2.zero)
            {
                camera.Pan(move * pan);
            }
            // Plus to come in, Minus to stand further off (keypad or the main keys).
            if (Input.GetKeyDown(KeyCode.Equals) || Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                // 1.25 and 0.8 are reciprocal, so one Plus and one Minus return to the same zoom.
                camera.ZoomAt(camera.View.center, 1.25f);
            }
            if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                camera.ZoomAt(camera.View.center, 0.8f);
            }
            camera.Step(Mathf.Clamp01(Time.unscaledDeltaTime * 6f));
        }

        private void OnGUI()
        {
            // The depth setting places this GUI among the scene's other OnGUI layers.
            GUI.depth = 21;
            styles.Refresh();
            HudLayout layout = new HudLayout(Screen.width, Screen.height, 0f);
            CampaignHub hub = Hub;
            CampaignRoad road = hub?.Model?.Road;
            bool seeing = hub?.Moments?.Current != null;
            // No speech while walking, while a moment is showing, or during a fight.
            SpokenLine line = Walking || seeing || road?.state == "FIGHT" ? null : hub?.Voices?.Current;
            // A question is asked only when nothing is spoken, nobody walks, no moment shows and
            // the story has at least one answer.
            bool asking = line == null && !Walking && !seeing && road?.state == "STORY" && road.story?.answers?.Length > 0;
            // The screen below only listens when nothing is laid over it.
            bool windowed = line == null && !asking && !moments.Playing && (!seeing || Walking);
            Speak(line);
            PlayLandMusic(hub);
            GUI.enabled = windowed;
            // The matrix is held and put back after drawing, so the veils and dialogue below never
            // shake with the screen.
            Matrix4x4 held = GUI.matrix;
            // The shake offset is scaled by screen height against a 900-pixel reference, so it
            // looks the same at any resolution: at 1800 pixels tall an offset of 3 moves the whole
            // screen by 6 pixels.
            GUI.matrix = Matrix4x4.Translate(jolt.Offset(Time.realtimeSinceStartup) * (Screen.height / 900f)) * held;
            DrawScreen(layout, hub, windowed);
            GUI.matrix = held;
            GUI.enabled = true;
            // A speech or a question is drawn over a veil across the whole screen.
            if (line != null)
            {
                PanelStyles.Fill(new Rect(0f, 0f, Screen.width, Screen.height), new Color(0f, 0f, 0f, 0.25f));
                if (dialogue.Draw(layout.Map, line, hub.Voices.Waiting > 1, true))
                {
                    hub.Voices.Dismiss();
                }
            }
            else if (asking)
            {
                PanelStyles.Fill(new Rect(0f, 0f, Screen.width, Screen.height), new Color(0f, 0f, 0f, 0.3f));
                string choice = dialogue.DrawAnswers(layout.Map, Prompt(hub.Model), road.story.answers, road.gold);
                if (choice != null)
                {
                    hub.Answer(choice);
                }
            }
        }

        // Speak the cue for `line` from the bundled voice-over, stopping the last phrase.
        private void Speak(SpokenLine line)
        {
            if (line != voiced)
            {
                voiced = line;
                string clip = voiceOver == null ? null : voiceOver.ClipFor(line);
                // The prefix is part of the cue. StopSound and PlaySFX receive the same string, so
                // the comparison with speaking below matches.
                voicedClip = clip == null ? null : "@" + clip;
            }
            string cue = voicedClip;
            // OnGUI runs several times a frame, so a cue that is already playing must not start
            // again.
            if (cue == speaking || App.AudioScript == null)
            {
                return;
            }
            // A patron's welcome still playing holds the next line back.
            if (cue != null && Time.realtimeSinceStartup < quietUntil)
            {
                return;
            }
            // Only one voice line plays at a time. A null line still stops the previous one, which
            // is how OnDestroy silences it.
            if (speaking != null)
            {
                App.AudioScript.StopSound(speaking, true);
            }
            speaking = cue;
            if (cue != null)
            {
                App.AudioScript.PlaySFX(cue);
            }
        }

        // Crossfade to the music for the land the player stands in.
        private void PlayLandMusic(CampaignHub hub)
        {
            string clip = hub?.Music?.OnMap(hub.Model?.Here?.land);
            if (clip == null || App.AudioScript == null)
            {
                return;
            }
            string cue = "@" + clip;
            // The same land's music is not restarted on every GUI pass.
            if (cue == landMusic)
            {
                return;
            }
            // The first track fades in over 2 seconds. Later changes of land crossfade over 5.
            App.AudioScript.CrossfadeMusic(cue, landMusic == null ? 2f : 5f);
            // Stored only after the crossfade is asked for, so the first track gets the short
            // fade.
            landMusic = cue;
        }

        // A patron the player just chose, welcomed in their own voice. The length comes back
        // to the caller to hold the next one for.
        private float Hired(string patron)
        {
            string clip = voiceOver?.PickFor(patron);
            if (clip == null || App.AudioScript == null)
            {
                return 0f;
            }
            App.AudioScript.PlaySFX("@" + clip);
            AudioClip heard = Resources.Load<AudioClip>(clip);
            float length = heard == null ? 0f : heard.length;
            // The hold lasts the clip plus 0.3 seconds: a 3.2-second welcome keeps the next line
            // back for 3.5 seconds. An unloadable clip still gives a 0.3-second hold.
            quietUntil = Time.realtimeSinceStartup + length + 0.3f;
            return length;
        }

        // The last spoken line of the story log, shown again as the prompt over the answers:
        // with the patron's card when it was theirs, otherwise with the speaker named.
        private static SpokenLine Prompt(CampaignModel model)
        {
            // The log is sorted by seq, so the prompt is the latest entry with a named speaker
            // whatever order the log arrives in.
            CampaignEntry last = model.Road.story?.log?.OrderBy(e => e.seq)
                .LastOrDefault(e => e.lines != null && e.lines.Any(l => !string.IsNullOrEmpty(l.speaker)));
            // Last cannot throw here, because the entry was chosen for having at least one line
            // with a speaker.
            CampaignLine line = last == null ? null : last.lines.Last(l => !string.IsNullOrEmpty(l.speaker));
            if (line == null)
            {
                return null;
            }
            CampaignPatron patron = model.Patron(model.Road.patron);
            bool theirs = patron != null && line.speaker == patron.name;
            // A patron's line carries their card and no name. Anyone else's carries card 0 and
            // their name. The mood falls back to neutral.
            return new SpokenLine("prompt", line.speaker, theirs ? patron.cardTypeId : 0, theirs ? null : line.speaker, line.text, line.mood ?? "neutral");
        }

        private void DrawScreen(HudLayout layout, CampaignHub hub, bool listening)
        {
            // Windows under a speech or question are covered and take no input.
            stop.Covered = deckList.Covered = !listening;
            pick.Covered = !listening;
            CampaignModel model = hub?.Model;
            moments.Hud = hud;
            moments.JournalButton = layout.JournalButton;
            moments.Land = model?.Here?.land;
            // The end screen is covered while a moment or a speech is showing.
            end.Covered = hub?.Moments?.Current != null || hub?.Voices?.Current != null;
            // Closing the picker or the deck view puts a held consumable back.
            if (model?.Road?.state != "PICK" || deckList.Open)
            {
                pick.Release();
            }
            // A stop's held item also goes back while walking.
            if (model?.Road?.state != "STOP" || deckList.Open || Walking)
            {
                stop.Release();
            }
            if (!deckList.Open)
            {
                deckList.Release();
            }
            PanelStyles.Fill(new Rect(0f, 0f, Screen.width, Screen.height), Color.black);
            if (model?.State == null)
            {
                // Before the campaign state arrives there is only a waiting picture and the top
                // bar.
                GUI.DrawTexture(layout.Map, ResourceManager.LoadTexture("DeckBuilder/bg"), ScaleMode.ScaleAndCrop);
                GUI.Label(layout.Map, "The road is on its way...", new GUIStyle(styles.Heading) { alignment = TextAnchor.MiddleCenter });
                DrawTop(layout, model);
                return;
            }
            CampaignRoad road = model.Road;
            // Without a road, nodes or a parsed map, or once the road is over, no map is drawn.
            // The window sits over a full-screen picture instead.
            if (road == null || road.nodes == null || map == null || model.IsOver)
            {
                // Without a map, a full-screen picture: the road's ending when it is over.
                Texture backdrop = model.IsOver ? MomentPicture.For(RoadEndScreen.PictureOf(road), model.Here?.land) : ResourceManager.LoadTexture("DeckBuilder/bg");
                GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), backdrop, ScaleMode.ScaleAndCrop);
                DrawTop(layout, model);
                hud.AtStake = false;
                if (road != null && !model.IsOver)
                {
                    hud.Draw(layout, model, hub);
                }
                DrawWindow(layout, model, hub);
                return;
            }
            Prepare(layout, model);
            // Walking back to the last stop keeps the fight hidden until the player is standing in it.
            if (!Walking && !(road.battle?.kind == "ROAMER" && roamer.Walking))
            {
                StartTheBattle(road, hub);
            }
            // Pan/zoom only while the map is not behind a window.
            bool windowed = Windowed();
            if (!windowed && listening)
            {
                HandleMapInput(layout, model, hub);
            }
            Vector2 point = Event.current.mousePosition;
            // A place just brought up from the journal stays highlighted for a while.
            string hover = windowed || !OnMap(layout, point) ? null : diorama.NodeAt(camera, map, road, point);
            // A place brought up from the journal stays highlighted for ShownFor seconds unless
            // the pointer hovers another node.
            if (hover == null && !windowed && !journal.Open && Time.realtimeSinceStartup < shownUntil)
            {
                hover = shown;
            }
            diorama.Draw(camera, map, road, hover, avatar, Walking ? walk : null, roamer);
            DrawTop(layout, model);
            if (!windowed && !journal.Open)
            {
                DrawZoomButtons(layout, model);
            }
            hud.AtStake = windowed && road.state == "FIGHT" && !deckList.Open;
            hud.Draw(layout, model, hub);
            // The journal's area is recorded so OnMap can keep clicks on it off the map.
            journalArea = windowed ? Rect.zero : journal.Draw(layout, model);
            if (windowed)
            {
                DrawWindow(layout, model, hub);
            }
        }

        private void DrawTop(HudLayout layout, CampaignModel model)
        {
            Rect top = layout.Top;
            PanelStyles.Fill(top, new Color(0.06f, 0.045f, 0.03f, 0.94f));
            PanelStyles.Fill(new Rect(top.x, top.yMax - 2f, top.width, 2f), new Color(PanelStyles.Gold.r, PanelStyles.Gold.g, PanelStyles.Gold.b, 0.6f));
            CampaignRoad road = model?.Road;
            // Walking away while the road goes on, not walking away from it — nothing is left behind.
            string quit = road == null || model.IsOver ? "Leave" : SaveAndQuit;
            float pad = top.height * 0.14f;
            float quitWidth = Mathf.Max(90f, styles.ButtonStyle.CalcSize(new GUIContent(quit)).x + 20f);
            if (styles.Button(new Rect(top.x + pad * 2f, top.y + pad, quitWidth, top.height - pad * 2f), quit))
            {
                Leave();
            }
            string header = "Callers' Road" + (road == null ? "" : " · " + (model.Patron(road.patron)?.name ?? road.patron));
            float titleLeft = top.x + pad * 4f + quitWidth;
            if (titleStyle == null)
            {
                titleStyle = new GUIStyle(styles.Heading) { alignment = TextAnchor.MiddleLeft };
            }
            titleStyle.font = styles.Heading.font;
            titleStyle.fontSize = styles.Heading.fontSize;
            GUI.Label(new Rect(titleLeft, top.y, top.width * 0.5f, top.height), header, titleStyle);
            if (road == null || model.IsOver)
            {
                return;
            }
            // The break button sits left of the idol marks, or of the journal button when there are none.
            int idolKinds = road.goals?.Length ?? 0;
            float idolsLeft = idolKinds == 0 ? layout.JournalButton.x : JournalPanel.MarksLeft(layout.JournalButton, idolKinds);
            float toggleWidth = hud.BreakButtonWidth;
            hud.DrawBreakButton(new Rect(idolsLeft - pad * 6f - toggleWidth, top.y + pad, toggleWidth, top.height - pad * 2f));
            if (idolKinds == 0)
            {
                return;
            }
            float glow = Hub?.Moments?.Hud.Glow("journal", Time.realtimeSinceStartup) ?? 0f;
            if (glow > 0f)
            {
                Rect b = layout.JournalButton;
                float h = b.height * 0.15f * glow;
                PanelStyles.Fill(new Rect(b.x - h, b.y - h, b.width + h * 2f, b.height + h * 2f), new Color(PanelStyles.Gold.r, PanelStyles.Gold.g, PanelStyles.Gold.b, 0.5f * glow));
            }
            journal.DrawButton(layout.JournalButton, road);
        }

        // Windowed mode: a window takes the screen over the map. Walking, choosing where to go
        // and a story's open question keep the map visible.
        private bool Windowed()
        {
            CampaignModel model = Hub?.Model;
            if (model?.Road == null || deckList.Open || model.IsOver)
            {
                return true;
            }
            if (Walking)
            {
                return false;
            }
            if (model.Road.state == "FIGHT")
            {
                // Held back for a moment after the fight was asked for.
                return Time.realtimeSinceStartup - fightAskedAt > FightPatience;
            }
            return model.Road.state != "MAP" && model.Road.state != "STORY";
        }

        // Asks the hub for the road's fight once per fight; not while an admin plays the road.
        private void StartTheBattle(CampaignRoad road, CampaignHub hub)
        {
            if (road.state != "FIGHT" || road.battle == null || CampaignHub.AdminPlays)
            {
                // Clearing the key outside a fight lets the same fight be asked for again the next
                // time the road enters it.
                fightAsked = null;
                return;
            }
            // A fight is known by road, position and title. A new position or a new fight on the
            // same road asks again.
            string key = road.id + "/" + road.at + "/" + road.battle.title;
            if (key == fightAsked)
            {
                return;
            }
            fightAsked = key;
            fightAskedAt = Time.realtimeSinceStartup;
            hub.Fight();
        }

        // Frames the map, and on a new road or a new position moves the camera or starts the walk.
        private void Prepare(HudLayout layout, CampaignModel model)
        {
            CampaignRoad road = model.Road;
            camera.Frame(layout.Map, map.Bounds);
            roamer.Follow(map, road);
            if (road.id != seenRoad)
            {
                // A new road: the whole continent, not wherever the last one was left standing.
                seenRoad = road.id;
                seenAt = road.at;
                walk = null;
                camera.Fit();
                // A new road drops any walk in progress and starts four times the minimum zoom
                // over the player's node.
                CentreOn(road.at, camera.MinScale * 4f);
            }
            else if (road.at != seenAt)
            {
                // The walk goes over visited nodes without a fight, avoiding the one the roamer left.
                string came = seenAt;
                seenAt = road.at;
                // A walk moves only through visited nodes with no fight, and never through the
                // node the roamer just left.
                walk = RoadWalk.Between(map, came, road.at, id =>
                {
                    CampaignNode node = model.Node(id);
                    return node != null && node.visited && !node.battle && id != roamer.Left;
                }, 1f);
                HexCell cell;
                // Without a walkable path the figure jumps, and the camera only follows it to the
                // new node.
                if (walk == null && road.at != null && map.NodeCells.TryGetValue(road.at, out cell))
                {
                    Follow(HexGeometry.FaceCentre(cell));
                }
            }
        }

        // Keeps a point in view: the camera seeks it once it leaves the inner part of the view.
        private void Follow(Vector2 point)
        {
            // The camera seeks only once the point leaves the inner 70% of the view: in a
            // 1000-wide view, past 150 or 850. A seek in progress is not restarted.
            if (!camera.Seeking && !Inset(camera.View, 0.15f).Contains(camera.ToScreen(point)))
            {
                camera.SeekTo(point, camera.Scale);
            }
        }

        private static Rect Inset(Rect r, float share)
        {
            // share is taken off every side: 0.15 leaves 70% of the width and height.
            return new Rect(r.x + r.width * share, r.y + r.height * share, r.width * (1f - 2f * share), r.height * (1f - 2f * share));
        }

        // The map owns the pointer unless the journal or the open drawer is under it.
        private bool OnMap(HudLayout layout, Vector2 point)
        {
            if (!layout.OnMap(point) || journalArea.Contains(point))
            {
                return false;
            }
            return !hud.DrawerOpen || !hud.DrawerArea.Contains(point);
        }

        // Wheel zooms; dragging pans. A click — not a drag — picks a node or finishes a walk.
        private void HandleMapInput(HudLayout layout, CampaignModel model, CampaignHub hub)
        {
            Event e = Event.current;
            bool inside = OnMap(layout, e.mousePosition);
            switch (e.type)
            {
                case EventType.ScrollWheel:
                    if (!inside) break;
                    camera.ZoomAt(e.mousePosition, MapCamera.ScrollFactor(e.delta));
                    e.Use();
                    break;
                case EventType.MouseDown:
                    if (!inside || e.button != 0) break;
                    pressing = true;
                    dragging = false;
                    pressAt = lastMouse = e.mousePosition;
                    // Panning the map puts the drawer away.
                    hud.DrawerOpen = false;
                    break;
                case EventType.MouseDrag:
                    if (!pressing) break;
                    // A press counts as a drag only after moving more than 6 pixels. A smaller
                    // wobble still reads as a click.
                    if (!dragging && Vector2.Distance(e.mousePosition, pressAt) > DragThreshold)
                    {
                        dragging = true;
                    }
                    if (dragging)
                    {
                        // Panning uses the movement since the last event, not since the press, so
                        // the map follows the pointer without jumping.
                        camera.Pan(e.mousePosition - lastMouse);
                    }
                    lastMouse = e.mousePosition;
                    e.Use();
                    break;
                case EventType.MouseUp:
                    // A release counts only after a press that began on the map with the left
                    // button.
                    if (pressing) pressing = false;
                    else break;
                    // A click during a walk finishes it.
                    if (!dragging && Walking)
                    {
                        walk.Finish();
                    }
                    else if (!dragging)
                    {
                        CampaignNode node = model.Node(diorama.NodeAt(camera, map, model.Road, e.mousePosition));
                        // Reachable nodes can be moved to. The node the player stands on can be
                        // entered again only if it is a place kind.
                        if (node != null && (node.reachable || (node.current && Enterable(node))))
                        {
                            App.AudioScript.PlaySFX("Sounds/pelrerex/UI/ui_button_click");
                            hub.Move(node.id);
                        }
                    }
                    dragging = false;
                    break;
            }
        }

        // Places that can be entered again from where the player stands.
        private static bool Enterable(CampaignNode node)
        {
            return node.kind == "HOME" || node.kind == "TOWN" || node.kind == "CITY" || node.kind == "CAMP" || node.kind == "MERCHANT";
        }

        // Minus, Plus, then centre on the player's node.
        private void DrawZoomButtons(HudLayout layout, CampaignModel model)
        {
            if (styles.Button(layout.ZoomButton(0), "-"))
            {
                camera.ZoomAt(camera.View.center, 0.8f);
            }
            if (styles.Button(layout.ZoomButton(1), "+"))
            {
                camera.ZoomAt(camera.View.center, 1.25f);
            }
            if (styles.Button(layout.ZoomButton(2), "You"))
            {
                // Centres on the player's node without zooming out below four times the minimum
                // scale.
                CentreOn(model.Road.at, Mathf.Max(camera.Scale, camera.MinScale * 4f));
            }
        }

        private Rect journalArea;
        private string shown;
        private float shownUntil;
        private const float ShownFor = 4f;

        // Brings a place chosen in the journal into frame.
        private void ShowPlace(string id)
        {
            CampaignNode node = Hub?.Model?.Node(id);
            if (node != null && (node.seen || node.visited))
            {
                // A known place is centred and highlighted for a while.
                CentreOn(id, Mathf.Max(camera.Scale, camera.MinScale * 4f));
                shown = id;
                shownUntil = Time.realtimeSinceStartup + ShownFor;
            }
            else
            {
                // Not yet known: the land it lies in is shown instead.
                string land = map.Place(id)?.Land;
                if (land != null)
                {
                    // Not yet known: the whole land it lies in is framed instead.
                    camera.SeekToShow(map.LandBounds(land));
                }
            }
        }

        private void CentreOn(string node, float scale)
        {
            HexCell cell;
            if (node != null && map.NodeCells.TryGetValue(node, out cell))
            {
                camera.SeekTo(HexGeometry.FaceCentre(cell), scale);
            }
        }

        private void DrawWindow(HudLayout layout, CampaignModel model, CampaignHub hub)
        {
            Rect window = RoadWindow.Draw(layout);
            CampaignRoad road = model.Road;
            if (road == null)
            {
                deckList.Close();
                patrons.Draw(window, model, hub);
                return;
            }
            // Once a road exists, the patron screen is reset for the next time it shows.
            patrons.Reset();
            if (model.IsOver)
            {
                deckList.Close();
                end.Draw(window, model, hub);
                return;
            }
            if (deckList.Open)
            {
                Rect doneRect = StopChrome.Leave(window);
                if (styles.Button(doneRect, "Back"))
                {
                    deckList.Close();
                }
                // The deck list fills the window above the Back button, with a small gap scaled to
                // screen height.
                deckList.Draw(new Rect(window.x, window.y, window.width, doneRect.y - Screen.height * 0.012f - window.y), model);
                return;
            }
            switch (road.state)
            {
                case "STOP":
                    stop.Draw(window, model, hub);
                    break;
                case "FIGHT":
                    battle.Draw(window, model, hub);
                    break;
                case "PICK":
                    pick.Draw(window, model, hub);
                    break;
                case "GIFT":
                    // The last argument is the prefix for the answer sent to the hub, which tells
                    // a gift from a tithe.
                    relicChoice.Draw(window, road.gift, "Before the road", "Take one for the way. It stays with you, as the boon does.", "Take it", "gift:", hub);
                    break;
                case "TITHE":
                    relicChoice.Draw(window, road.tithe, "A relic asked of you", "Choose which of your minor relics to give up. It is gone for the rest of the road.", "Give it", "tithe:", hub);
                    break;
            }
        }

        private static void Leave()
        {
            // Moments still playing are skipped to their end.
            CampaignHooks.Hub?.Moments?.SkipAll(Time.realtimeSinceStartup);
            // back to the lobby
            App.LobbyMenu.SetEnabled(true);
            App.LobbyMenu.loadSceneWithFade("_Lobby");
        }
    }
}
