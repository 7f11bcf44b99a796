using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using CallersBane.Gameplay;
using CallersBane.Gameplay.Client;
using UnityEngine;

namespace CallersBane.Gameplay.UnityView
{
    /// <summary>
    /// Boots a complete game and drives it to the end. Two independent choices:
    /// whether inert cards (UNIMPLEMENTED/BUGGED) are in the decks, and whether
    /// a seat is played by a RESTORED SERVER AI or by a random policy.
    ///
    /// WHY the AI moves do not run on the main thread: the robot blocks and
    /// paces itself internally, so letting it block the Unity main thread would
    /// halt rendering. Instead the robots get a DEDICATED BATTLE THREAD where
    /// their blocking calls are safe, with a two-way handoff to the main
    /// thread: the move is chosen (and played) on the worker, but the
    /// EFFECTS -- the only events that animate -- are posted to a queue that the
    /// main thread drains into the animator. Nothing touches a GameObject off
    /// the main thread, and no batch reaches the screen before the board shows
    /// the move that produced it.
    /// </summary>
    public sealed class LocalBattle : MonoBehaviour
    {
        public long gameId = 7;

        public string whiteDeck =
            "Kinfolk Brave x8, Beast Rat x8, Ragged Wolf x6, Brother of the Wolf x4, Gusty Izulr x4";

        public string blackDeck =
            "Ducal Skirmisher x8, Crossbowman x8, Royal Skirmisher x6, Stormknight x4, Obelisk x4";

        /// <summary>Whether inert cards (UNIMPLEMENTED/BUGGED) are part of the
        /// card content the decks are built from. Off by default.</summary>
        public bool includeDisabledContent;

        /// <summary>ServerAi runs the restored robot under the selected
        /// difficulty; RandomPolicy keeps the weighted-random driver.
        /// Default: both sides on the random policy.</summary>
        public enum SeatControl { RandomPolicy, ServerAi }
        public SeatControl whiteSeat;
        public SeatControl blackSeat;
        public AiDifficulty whiteAi = AiDifficulty.HARD;
        public AiDifficulty blackAi = AiDifficulty.HARD;

        /// <summary>Test hook: once the game passes this turn the
        /// server surrenders on the robots' behalf (the real surrender path:
        /// game over). Zero = never; ships at zero because bots do not
        /// surrender in a real match.</summary>
        public int robotsSurrenderAfterTurn;

        public float secondsBetweenActions = 0.25f;
        public bool useArt = true;

        public Game Game => game;

        /// <summary>True while the view is still animating a move. With
        /// robots, also true while batches are queued behind that animation.</summary>
        public bool IsAnimating => view != null && (view.IsBusy || !wire.IsEmpty);

        /// <summary>True once the game ended AND no robot is still deciding.</summary>
        public bool IsFinished => game != null && game.IsGameOver
                                  && (worker == null || !worker.IsAlive);

        private Game game;
        private BattleBoardView view;
        private JavaRandom policy;
        private float wait;

        private Thread worker;
        private AiRobot whiteRobot;
        private AiRobot blackRobot;
        private volatile bool stopping;
        private volatile string lastAction = "-";

        /// <summary>In-battle chat, shown in the overlay (only NEW chat
        /// effects are captured, in the worker's order). Empty until a robot
        /// speaks.</summary>
        private string lastChat = "";
        private volatile bool mayAct;
        private readonly ConcurrentQueue<List<Dictionary<string, object>>> wire = new();
        private readonly ConcurrentQueue<string> errors = new();
        private volatile string status = "";
        /// <summary>
        /// Read every frame rather than cached, so a seat changed in the inspector after Start
        /// switches Update and OnGUI to the other path.
        /// </summary>
        private bool UsesAi => whiteSeat == SeatControl.ServerAi
                               || blackSeat == SeatControl.ServerAi;

        private void Start()
        {
            CardDatabase cards = GameContent.Cards(includeDisabledContent);
            game = new Game(cards, gameId,
                Deck(cards, whiteDeck, 1, 1000), Deck(cards, blackDeck, 2, 2000));
            view = gameObject.AddComponent<BattleBoardView>();
            view.UseArt = useArt;
            view.Init("white", true, cards, gameId);
            // The policy seed comes from the game id (id 7 gives 7*7919+17 = 55450), so a given
            // game id replays the same random moves.
            policy = new JavaRandom(gameId * 7919 + 17);

            if (UsesAi)
            {
                StartWithRobots();
            }
            else
            {
                // Players ready first; the opening draw then animates in the
                // right sequence (card created, then draws).
                game.EffectsPosted += view.Receive;
                // The handler is subscribed before Ready, so the opening draw effects reach the
                // view.
                game.Ready(PlayerColor.WHITE);
                game.Ready(PlayerColor.BLACK);
            }

            // The fixed camera of the web battle arena: above both sides (white
            // s0-s4 at z=-2, black s5-s9 at z=+2 -> tilt toward negative z),
            // looking in +z, +x to the right of the image.
            Camera cam = Camera.main;
            if (cam == null)
            {
                cam = new GameObject("Main Camera").AddComponent<Camera>();
                cam.tag = "MainCamera";
            }
            cam.transform.position = new Vector3(
                BoardLayout.CameraPosition.X, BoardLayout.CameraPosition.Y,
                BoardLayout.CameraPosition.Z);
            cam.transform.eulerAngles = new Vector3(
                BoardLayout.CameraEuler.X, BoardLayout.CameraEuler.Y,
                BoardLayout.CameraEuler.Z);
            cam.fieldOfView = 32;
            cam.nearClipPlane = 8;
            cam.farClipPlane = 50;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = Color.black;
            if (FindLight() == null)
            {
                Light l = new GameObject("Light").AddComponent<Light>();
                l.type = LightType.Directional;
                l.transform.eulerAngles = new Vector3(50, 300, 0);
                l.transform.parent = transform;
            }

            Debug.Log("CallersBane: battle started (game " + gameId + "). White = "
                      + "bottom/left side, black = top/right."
                      + (UsesAi ? " White: " + Seat(whiteSeat, whiteAi) + ", black: "
                                  + Seat(blackSeat, blackAi) + "." : ""));
        }

        private static string Seat(SeatControl c, AiDifficulty d)
        {
            return c == SeatControl.ServerAi ? "server AI (" + d + ")" : "random policy";
        }

        private void OnGUI()
        {
            if (game == null) return;
            if (UsesAi)
            {
                GUI.Label(new Rect(10, 10, 900, 22), "Caller's Bane   " + status);
                GUI.Label(new Rect(10, 50, 900, 22), "Last action: " + lastAction);
                if (lastChat.Length > 0)
                    GUI.Label(new Rect(10, 70, 900, 22), "Chat: " + lastChat);
                return;
            }
            string result = game.IsGameOver
                ? game.Winner.Color + " WINS on turn " + game.Turn
                : "Turn " + game.Turn + "  " + game.ActivePlayer.Color + "  (" + game.PhaseType + ")";
            GUI.Label(new Rect(10, 10, 900, 22), "Caller's Bane   " + result);
            GUI.Label(new Rect(10, 30, 900, 22),
                "White idols " + Idols(game.White) + "    Black idols " + Idols(game.Black));
            GUI.Label(new Rect(10, 50, 900, 22), "Last action: " + lastAction);
        }

        private static string Idols(Player p) => string.Join(" ",
            p.Board.Idols.Select(i => i.Hp.ToString(CultureInfo.InvariantCulture)).ToArray());

        private void Update()
        {
            if (UsesAi)
            {
                UpdateWithRobots();
                return;
            }
            // Without robots, the next move waits for the previous animation to finish plus
            // secondsBetweenActions.
            if (game == null || game.IsGameOver || view.IsBusy) return;
            wait -= Time.deltaTime;
            if (wait > 0) return;
            wait = secondsBetweenActions;

            List<string> legal = game.LegalActions();
            if (legal.Count == 0) return;
            string action = Choose(legal);
            PlayerColor who = game.ActivePlayer.Color;
            game.Apply(action, out _);
            lastAction = who + ": " + action;
            if (game.IsGameOver)
                Debug.Log("Caller's Bane: " + game.Winner.Color + " wins on turn " + game.Turn);
        }

        /// <summary>Decently weighted random driver: mulligan sometimes,
        /// otherwise sacrifice/play/ability/sift, end turn on occasion. It
        /// exercises every action the UI can produce; playing guessing AIs is
        /// not the point of this scene.</summary>
        private string Choose(List<string> legal)
        {
            List<List<string>> options = new[] { "sac ", "play ", "ability ", "sift " }
                .Select(p => legal.Where(s => s.StartsWith(p, StringComparison.Ordinal)).ToList())
                .Where(c => c.Count > 0).ToList();
            // About a 1 in 20 chance to mulligan whenever it is legal, checked before anything
            // else.
            if (legal.Contains("mulligan") && policy.NextInt(20) == 0)
                return "mulligan";
            // End the turn when no sac/play/ability/sift is legal, or at random with a 15 in 100
            // chance.
            if (options.Count == 0 || policy.NextInt(100) < 15)
                return "end";
            // Pick an action category first, then an action within it. A category with many
            // options (e.g. 12 plays) is therefore not favoured over one with a single sift.
            List<string> chosen = options[policy.NextInt(options.Count)];
            return chosen[policy.NextInt(chosen.Count)];
        }

        private void StartWithRobots()
        {
            // The robots need the chat tables and the vars text, loaded from
            // Resources/CallersBane before the robots are built.
            if (AiChatTables.Default == null)
            {
                TextAsset bulkJson = UnityEngine.Resources.Load<TextAsset>("CallersBane/ai_chat_rules");
                TextAsset groups = UnityEngine.Resources.Load<TextAsset>("CallersBane/ai_chat_groups");
                if (bulkJson != null && groups != null)
                    AiChatTables.Default = AiChatTables.FromJson(bulkJson.text, groups.text);
            }
            TextAsset varsJson = UnityEngine.Resources.Load<TextAsset>("CallersBane/vars");
            if (varsJson != null)
                AiVars.LoadVars(varsJson.text);
            whiteRobot = whiteSeat == SeatControl.ServerAi ? AiRobot.Create(1, whiteAi) : null;
            blackRobot = blackSeat == SeatControl.ServerAi ? AiRobot.Create(2, blackAi) : null;

            // Only EFFECTS animate; queue the lists on the worker, draw on the
            // main thread.
            game.EffectsPosted += batch => wire.Enqueue(
                batch.Select(e => (Dictionary<string, object>)e.ToWire()).ToList());
            // One move at a time, never in flight with the board: after an
            // action resolves the worker waits for Update() to release it.
            game.ActionHandling += action =>
            {
                // The robots act through the game's own action path, so every action, robot or
                // policy, waits here for the main thread's permit before it resolves.
                Pace();
                lastAction = action.Sender.Color + (game.RobotFor(action.Sender) != null ? " (AI): " : ": ") + action;
                // With robotsSurrenderAfterTurn at 3, both robots are told to surrender from turn
                // 4 on. Zero disables the check, and a null robot seat is skipped.
                if (robotsSurrenderAfterTurn > 0 && game.Turn > robotsSurrenderAfterTurn)
                {
                    whiteRobot?.SurrenderNextTurn();
                    blackRobot?.SurrenderNextTurn();
                }
            };
            UpdateStatus();
            // Runs with a 64 MB stack. As a background thread it cannot keep the process alive if
            // OnDestroy's join times out.
            worker = new Thread(RunWithRobots, 64 * 1024 * 1024) { IsBackground = true, Name = "CallersBane battle" };
            worker.Start();
        }

        private void RunWithRobots()
        {
            try
            {
                game.AttachRobots(whiteRobot, blackRobot);
                // Opening: RandomPolicy sides ready as-is; robot sides handle
                // their own opening.
                if (whiteRobot == null) ApplyPolicy("ready white");
                // Each seat readies exactly once: policy seats here, robot seats by their own
                // opening logic after AttachRobots.
                if (blackRobot == null) ApplyPolicy("ready black");
                while (!stopping && !game.IsGameOver)
                {
                    Pace();
                    List<string> legal = game.LegalActions();
                    // No legal actions ends the loop, because nothing would ever change the game
                    // state again.
                    if (legal.Count == 0) break;
                    ApplyPolicy(Choose(legal));
                }
                UpdateStatus();
            }
            catch (OperationCanceledException) { }
            catch (Exception e) { errors.Enqueue(e.ToString()); }
        }

        private void ApplyPolicy(string action)
        {
            // "ready white"/"ready black" name their seat explicitly. Every other action belongs
            // to whoever is active before it is applied.
            PlayerColor who = action.StartsWith("ready ", StringComparison.Ordinal)
                ? (action == "ready white" ? PlayerColor.WHITE : PlayerColor.BLACK)
                : game.ActivePlayer.Color;
            lastAction = who + ": " + action;
            BattleAction.Parse(game, action).Handle();
            // Status is a volatile string rebuilt whole, so OnGUI reads either the old or the new
            // text, never a mix.
            UpdateStatus(); // status text only; rendering stays on the main thread
        }

        /// <summary>Hands control to the main thread so the next move cannot
        /// overtake the animation of the last one; returns when released.
        /// Cancellation (scene shutdown) is the only other way out, and it is
        /// checked first so shutdown never degrades into running ahead.</summary>
        private void Pace()
        {
            UpdateStatus();
            while (!mayAct && !stopping) Thread.Sleep(5);
            // Checked after the wait, so a release that arrives together with shutdown still
            // cancels instead of playing one more move.
            if (stopping) throw new OperationCanceledException();
            // Consume the permit so exactly one action runs per release; the next Pace call blocks
            // again until UpdateWithRobots grants another.
            mayAct = false;
        }

        private void UpdateStatus()
        {
            status = game.IsGameOver
                ? game.Winner.Color + " WINS on turn " + game.Turn
                : "Turn " + game.Turn + "  " + game.ActivePlayer.Color + "  (" + game.PhaseType + ")";
            status += "    White idols " + Idols(game.White) + "    Black idols " + Idols(game.Black);
        }

        /// <summary>Main-thread half of the handoff: feed the animator first,
        /// then let the next AI move act -- so the board never shows an action
        /// before the screen has animated it.</summary>
        private void UpdateWithRobots()
        {
            // Drain every queued batch before deciding whether to release the worker, so the
            // animator has all effects of the last move before the next one may start.
            while (wire.TryDequeue(out List<Dictionary<string, object>> batch))
            {
                // Show each NEW chat message once, in the effect order the
                // worker produced.
                foreach (Dictionary<string, object> effect in batch)
                {
                    if (!effect.TryGetValue("ChatEffect", out object chat)) continue;
                    // A chat effect whose "message" is not a dictionary is skipped; only a
                    // well-formed message replaces lastChat, so the overlay keeps the latest one.
                    Dictionary<string, object> emitted = ((Dictionary<string, object>)chat)["message"] as Dictionary<string, object>;
                    if (emitted != null)
                        lastChat = emitted["from"]?.ToString() + ": " + emitted["text"]?.ToString();
                }
                view.ReceiveWire(batch);
            }
            while (errors.TryDequeue(out string error)) Debug.LogError("CallersBane battle thread: " + error);
            // Grant nothing while a permit is still unconsumed, while the animator is busy or once
            // the worker has exited. This check is what keeps the worker from running ahead of the
            // screen.
            if (mayAct || worker == null || !worker.IsAlive || view.IsBusy) return;
            wait -= Time.deltaTime;
            if (wait > 0f) return;
            wait = secondsBetweenActions;
            mayAct = true;
        }

        private void OnDestroy()
        {
            // Set before the join so that Pace, which polls this flag, throws and unwinds the
            // worker.
            stopping = true; // a robot thinking unobserved stops here
            // Waits at most 2 s. A robot that is still inside a long blocking call only sees the
            // stop flag at its next Pace.
            if (worker != null && worker.IsAlive) worker.Join(2000);
        }

        private static Light FindLight()
        {
            foreach (Light l in FindObjectsByType<Light>(FindObjectsSortMode.None))
                if (l.type == LightType.Directional)
                    return l;
            return null;
        }

        /// <summary>Deck spec: comma-separated "Name xN", or "#TypeId xN".</summary>
        private static List<Card> Deck(CardDatabase cards, string spec, int owner, long idBase)
        {
            List<Card> deck = new List<Card>();
            foreach (string raw in spec.Split(','))
            {
                string s = raw.Trim();
                int x = s.LastIndexOf(" x", StringComparison.Ordinal);
                // "Beast Rat x8" gives count 8. A missing or unparsable " xN" counts as one card,
                // and with no " x" the whole entry is the name.
                int count = x > 0 && int.TryParse(s.Substring(x + 2), out int n) ? n : 1;
                string name = x > 0 ? s.Substring(0, x) : s;
                // "#123" looks the type up by id. Anything else, including a "#" followed by a
                // non-number, is looked up by name.
                CardType type = name.StartsWith("#", StringComparison.Ordinal)
                                && int.TryParse(name.Substring(1), out int id)
                    ? cards.ById(id)
                    : cards.ByName(name);
                for (int i = 0; i < count; i++)
                    deck.Add(new Card(idBase + deck.Count, owner, type));
            }
            return deck;
        }
    }
}
