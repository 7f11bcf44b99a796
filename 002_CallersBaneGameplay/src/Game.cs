/*
 * Runs one two-player match. It holds both players, the seeded random source, the modifier rules
 * sorted by type and the queue of pending sift rules, and it passes control through phase objects:
 * init, pre-main, main and end. Player actions, whether called directly or parsed from
 * space-separated text by Apply, go through Dispatch, which asks the current phase whether the
 * action is allowed and then runs it with the game's random source pushed onto RandomUtil. Phases
 * build effect lists that Post filters and hands to listeners, robots or the spectate platform.
 * ChangeStateHandler switches phases by ending the old one before beginning the next. A copy made
 * by CloneForAi posts nothing, cannot be ended by GameOverCheck, and draws from its own random
 * source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Sealed; the nested phase classes read its private handler, isSimulation and isSpectateClone
    /// fields directly, so phase logic and game state form one unit.
    /// </summary>
    public sealed class Game
    {
        /// <summary>
        /// InitPhase.HandleReady deals 4 cards to White and 5 to Black. White is the active player
        /// in Init and so takes the first turn.
        /// </summary>
        public const int OpeningHandWhite = 4;
        public const int OpeningHandBlack = 5;
        /// <summary>
        /// Drawn by the active player in MainPhase.OnBegin, after the main-begin rules and the
        /// setup pipe's main-begin effects.
        /// </summary>
        public const int DrawPerTurn = 1;
        /// <summary>
        /// Number of cards drawn in place of a resource when a card is sacrificed with a cards-type
        /// SacrificeType.
        /// </summary>
        public const int SacrificeForCardsDraw = 2;
        public const int IdolsToWin = 3;
        public const int TurnSecondsDefault = 45;
        public const int BankSecondsDefault = 120;
        public const int MaxSiftIterations = 16;
        /// <summary>
        /// Used only by SeedFor together with SeedAddend. The product wraps under C#'s default
        /// unchecked arithmetic instead of throwing for large game ids.
        /// </summary>
        public const long SeedMultiplier = 1297003941L;
        public const long SeedAddend = 3759671127L;

        public readonly long GameId;
        public readonly CardDatabase Cards;
        /// <summary>
        /// Seeded from SeedFor(GameId) in the constructor. Live games push it onto RandomUtil
        /// around every handled action; simulations push SimulationRandom instead.
        /// </summary>
        public readonly JavaRandom Random;
        public readonly Player White;
        public readonly Player Black;
        public readonly RulesEngine Rules;

        /// <summary>
        /// The current phase. It stays null until Start runs, and ChangeStateHandler is where this
        /// class replaces it.
        /// </summary>
        private GamePhase handler;
        /// <summary>
        /// CloneForAi sets this on its copy. When it is set, Post and PostTo send nothing, listener
        /// events are not raised, GameOverCheck never ends the game, the end-of-game setup is
        /// skipped, and the same-type guard in ChangeStateHandler is not applied.
        /// </summary>
        private bool isSimulation;
        /// <summary>
        /// Created on first use by the SimulationRandom getter.
        /// </summary>
        private JavaRandom simulationRandom;
        private Robot whiteRobot;
        private Robot blackRobot;
        /// <summary>
        /// Optional; every call through it in this class uses the null-conditional operator, so a
        /// game without a platform still runs.
        /// </summary>
        public IGamePlatform Platform;
        private bool isSpectateClone;
        public readonly GameType Type;
        private readonly GameSetupPipe setupPipe;
        /// <summary>
        /// Timestamp from Timers, taken on each phase change outside simulations.
        /// </summary>
        private long lastStateChange;
        private int messageId;
        /// <summary>
        /// Defaults to false. EndGamePhase.OnBegin computes rewards, bets and stat clearing only
        /// after this has been set to true.
        /// </summary>
        public bool EndSetupsEnabled;
        public Rewards LastRewards;

        public Phase CurrentPhase { get; internal set; }
        /// <summary>
        /// Starts at 0 and is incremented only by PreMainPhase.OnBegin via IncTurn, so the first
        /// turn is 1. A simulation passes from Main straight to Main and does not advance it.
        /// </summary>
        public int Turn { get; private set; }

        /// <summary>
        /// Raised from Post with the filtered, non-empty effect list, for games that are neither
        /// simulations nor spectate clones.
        /// </summary>
        public event Action<IReadOnlyList<Effect>> EffectsPosted;

        /// <summary>
        /// Wraps both decks, prefixes the setup code with starts(P1); (a null setupCode leaves just
        /// that prefix, since C# concatenates null as empty) and uses GameType.OTHER. Unlike the
        /// pipe constructor, it calls Start, so the game is already in Init when it returns.
        /// </summary>
        public Game(CardDatabase cards, long gameId,
            IReadOnlyList<Card> whiteDeck, IReadOnlyList<Card> blackDeck,
            int whiteProfile = 1, int blackProfile = 2, string setupCode = null)
            : this(new GameSetupPipe(cards, whiteProfile, blackProfile,
                new Deck(whiteDeck, 1), new Deck(blackDeck, 2),
                "starts(P1);" + setupCode, null),
                GameType.OTHER, gameId)
        {
            Start();
        }

        /// <summary>
        /// Linear mix of the id with two constants; for example gameId 0 yields SeedAddend itself.
        /// </summary>
        public static long SeedFor(long gameId)
        {
            return SeedMultiplier * gameId + SeedAddend;
        }

        /// <summary>
        /// Reads handler without a null check, so it needs Start to have run. ActivePlayer and
        /// PassivePlayer instead fall back to White and Black before then.
        /// </summary>
        public GamePhaseType PhaseType => handler.Type;
        public Player ActivePlayer => handler?.Active ?? White;
        public Player PassivePlayer => handler?.Passive ?? Black;

        public Player PlayerFor(PlayerColor c) { return c == PlayerColor.WHITE ? White : Black; }
        public Player OpponentOf(Player p) { return p == White ? Black : White; }
        public Player[] Players() { return new[] { White, Black }; }

        /// <summary>
        /// Only MainPhase tracks sacrifices, so this is false in every other phase. Each new
        /// MainPhase object starts with HasSacrificed false, which resets the limit every turn.
        /// </summary>
        public bool HasSacrificedThisTurn
        {
            get { return handler is MainPhase m && m.HasSacrificed; }
        }

        /// <summary>
        /// Builds a new list with the passive player's units first and the active player's after.
        /// AllRules, Occupied, AllTiles and BothRows below use the same passive-then-active order.
        /// </summary>
        public List<Unit> AllUnits()
        {
            var result = new List<Unit>(PassivePlayer.Board.Units());
            result.AddRange(ActivePlayer.Board.Units());
            return result;
        }

        public List<IRules> AllRules()
        {
            var result = new List<IRules>(PassivePlayer.AllRules());
            result.AddRange(ActivePlayer.AllRules());
            return result;
        }

        public TileSet Occupied()
        {
            var result = new TileSet();
            result.AddAll(PassivePlayer.Occupied());
            result.AddAll(ActivePlayer.Occupied());
            return result;
        }

        public TileSet AllTiles()
        {
            var result = new TileSet();
            result.AddAll(PassivePlayer.Board.Tiles());
            result.AddAll(ActivePlayer.Board.Tiles());
            return result;
        }

        /// <summary>
        /// Collects the tiles of one row index from both boards into one set.
        /// </summary>
        public TileSet BothRows(int row)
        {
            var result = new TileSet();
            result.AddAll(PassivePlayer.Board.TilesForRow(row));
            result.AddAll(ActivePlayer.Board.TilesForRow(row));
            return result;
        }

        /// <summary>
        /// The filter works over the list from AllUnits, so units placed or removed afterwards do
        /// not appear in it.
        /// </summary>
        public UnitFilter UnitFilter() { return new UnitFilter(AllUnits()); }

        /// <summary>
        /// Inserts the rule into the list for each of its types, keeping the list sorted by
        /// CompareKey. Equal keys keep their insertion order. Example: keys [1,3,3,5] and a new
        /// rule with key 3 gives index 4, then 3 because 5 &gt; 3; it stops at 3 because 3 is not
        /// greater than 3, giving [1,3,3,new 3,5]. Adding the same rule twice stores it twice.
        /// </summary>
        public void AddModifierRule(ModifierRule mr)
        {
            foreach (var type in mr.Types())
            {
                var list = modifierRules[type];
                int index = list.Count;
                while (index > 0 && list[index - 1].CompareKey > mr.CompareKey)
                {
                    index--;
                }
                list.Insert(index, mr);
            }
        }

        public void AddModifierRules(IEnumerable<ModifierRule> mrs)
        {
            foreach (var mr in mrs) AddModifierRule(mr);
        }

        public void RemoveModifierRules(IEnumerable<ModifierRule> mrs)
        {
            // Copying first lets callers pass one of the game's own rule lists, such as one from
            // SortedModifierRules, without it changing under the loop. List.Remove drops only the
            // first matching entry per type.
            var snapshot = System.Linq.Enumerable.ToList(mrs);
            foreach (var mr in snapshot)
            {
                foreach (var type in mr.Types()) modifierRules[type].Remove(mr);
            }
        }

        /// <summary>
        /// Returns the game's own sorted list, not a copy, so anything a caller adds or removes
        /// changes rule order for the whole game.
        /// </summary>
        public List<ModifierRule> SortedModifierRules(ModifierType type) { return modifierRules[type]; }
        public bool HasModifierRules(ModifierType type) { return modifierRules[type].Count > 0; }

        /// <summary>
        /// Only the first pending sift rule is offered, and only to the player it belongs to;
        /// anyone else gets an empty list.
        /// </summary>
        public List<Card> SiftCardsFor(Player player)
        {
            if (SiftRules.Count <= 0 || SiftRules[0].Player() != player) return new List<Card>();
            return SiftRules[0].GetCards();
        }

        // --- player actions ----------------------------------------------------

        public void Ready(PlayerColor color)
        {
            // Dispatched as an end-phase action declared for Init. InitPhase accepts it, while
            // every later phase rejects it in the base check because the declared phase does not
            // match its own type.
            Dispatch(h => h.HandleReady(PlayerFor(color)), ActionKind.EndPhase, GamePhaseType.Init);
        }

        public void EndPhase()
        {
            Action<GamePhase> action = h => h.HandleEndPhase(false);
            // Declares PreMain while in PreMain and Main otherwise. In Init and End the phase's
            // own CheckAllowed does not compare declared phases, so the choice does not matter
            // there.
            Dispatch(action, ActionKind.EndPhase,
                PhaseType == GamePhaseType.PreMain ? GamePhaseType.PreMain : GamePhaseType.Main);
        }

        public void PlayCard(long cardId, DataMap data)
        {
            Dispatch(h => h.HandlePlayCard(cardId, data), ActionKind.Other, null);
        }

        public void PlayCard(long cardId, Tile target)
        {
            // A null target gives null data, which means no tile was chosen; otherwise the tile
            // becomes the first of the two slots.
            PlayCard(cardId, target == null ? null : new DataMap(target, null));
        }

        public void Sacrifice(long cardId, SacrificeType type)
        {
            Dispatch(h => h.HandleSacrifice(cardId, type), ActionKind.Other, null);
        }

        public void ConvertToWild(ResourceType resource)
        {
            Dispatch(h => h.HandleConvertToWild(resource), ActionKind.Other, null);
        }

        public void ConvertFromWild()
        {
            Action<GamePhase> convert = h => h.HandleConvertFromWild();
            Dispatch(convert, ActionKind.Other, null);
        }

        public void ActivateAbility(Tile unitTile, string abilityId, DataMap data)
        {
            Dispatch(h => h.HandleAbility(unitTile, abilityId, data), ActionKind.Other, null);
        }

        public void ActivateAbility(Tile unitTile, string abilityId, Tile target)
        {
            ActivateAbility(unitTile, abilityId, target == null ? null : new DataMap(target, null));
        }

        public void Mulligan()
        {
            Action<GamePhase> mulligan = h => h.HandleMulligan();
            // MainPhase rejects it once the active player's mulligan has been disabled, and the
            // base check rejects it in tutorial games.
            Dispatch(mulligan, ActionKind.Mulligan, null);
        }

        public void Sift(long cardId)
        {
            Dispatch(h => h.HandleSift(cardId), ActionKind.Sift, null);
        }

        /// <summary>
        /// User-initiated surrender with effects sent.
        /// </summary>
        public void Surrender(PlayerColor who) { Surrender(who, CallersBane.Gameplay.Surrender.SurrenderState.USER, true); }

        public void Surrender(PlayerColor who, Surrender.SurrenderState state, bool sendEffects)
        {
            // Surrender passes the base phase check before the timeout counter is touched, so that
            // counter is not reset. EndGamePhase still rejects it.
            Dispatch(h => h.HandleSurrender(PlayerFor(who), state, sendEffects), ActionKind.Surrender, null);
        }

        private void Dispatch(Action<GamePhase> action, ActionKind kind, GamePhaseType? declaredEndPhase = null)
        {
            // The phase check runs first and throws IllegalActionException to refuse, so a refused
            // action never touches the random stack or the game state.
            handler.CheckAllowed(kind, declaredEndPhase, false);
            // The random source stays pushed only for the action; Pop sits in finally so an action
            // that throws does not leave it on the stack.
            RandomUtil.Push(isSimulation ? SimulationRandom : Random);
            try { action(handler); } finally { RandomUtil.Pop(); }
        }

        internal void HandleFromTimeout(Action<GamePhase> action)
        {
            HandleFromTimeout(action, null);
        }

        /// <summary>
        /// Used by phase timers. It skips CheckAllowed, optionally reports spectateAs to
        /// ActionHandling listeners with the active player as default sender, then runs the action
        /// against whatever phase is current.
        /// </summary>
        internal void HandleFromTimeout(Action<GamePhase> action, BattleAction spectateAs)
        {
            // Exceptions from the notification or the action are caught and dropped, so a failing
            // timeout action leaves the current phase as it was.
            try
            {
                if (spectateAs != null)
                {
                    spectateAs.Game = this;
                    if (spectateAs.Sender == null) spectateAs.Sender = ActivePlayer;
                    OnActionHandling(spectateAs);
                }
                RandomUtil.Push(isSimulation ? SimulationRandom : Random);
                try { action(handler); } finally { RandomUtil.Pop(); }
            }
            catch (Exception)
            {
            }
        }

        // --- text action protocol ------------------------------------------------

        public bool Apply(string action, out string error)
        {
            // Parses one command such as "play 42 W,1,2" into a call. It returns false with a
            // message in error when the command is unknown, arguments are missing or malformed, or
            // the phase refuses; nothing is thrown to the caller.
            error = null;
            var a = action.Split(' ');
            try
            {
                switch (a[0])
                {
                    // Any colour word other than "white" is read as Black.
                    case "ready": Ready(a[1] == "white" ? PlayerColor.WHITE : PlayerColor.BLACK); break;
                    case "end": EndPhase(); break;
                    // "play 42 W,1,2" calls PlayCard(42, DataMap(White tile 1,2, null)); with no
                    // tile words the data is null.
                    case "play": PlayCard(long.Parse(a[1], CultureInfo.InvariantCulture), Data(a, 2)); break;
                    case "sac": Sacrifice(long.Parse(a[1], CultureInfo.InvariantCulture), ParseSacrifice(a[2])); break;
                    case "wild":
                        // "wild back" converts back; any other word is parsed case-insensitively
                        // as a ResourceType to convert to wild.
                        if (a[1] == "back") ConvertFromWild();
                        else ConvertToWild((ResourceType)Enum.Parse(typeof(ResourceType), a[1], true));
                        break;
                    case "ability":
                        var xy = a[1].Split(',');
                        // Coordinates are "x,y" on the active player's board, and tile words for
                        // the target follow the ability id.
                        ActivateAbility(ActivePlayer.Board.TileFor(int.Parse(xy[0]), int.Parse(xy[1])), a[2], Data(a, 3));
                        break;
                    case "mulligan": Mulligan(); break;
                    case "sift": Sift(long.Parse(a[1], CultureInfo.InvariantCulture)); break;
                    case "surrender":
                        // Without a colour word, the active player surrenders.
                        Surrender(a.Length > 1 && a[1] == "black" ? PlayerColor.BLACK : a.Length > 1 && a[1] == "white" ? PlayerColor.WHITE : ActivePlayer.Color);
                        break;
                    // Runs the current phase's timeout handling directly, without any
                    // CheckAllowed.
                    case "timeout": OnTimeout(); break;
                    // The returned CardInfo is discarded here; MainPhase still sends it to the
                    // active player through PostTo.
                    case "cardinfo": PlayCardInfo(long.Parse(a[1], CultureInfo.InvariantCulture)); break;
                    case "abilityinfo":
                        var pos = a[1].Split(',');
                        ActivateAbilityInfo(new PositionColor(Position.Get(int.Parse(pos[0]), int.Parse(pos[1])), ActivePlayer.Color), a[2]);
                        break;
                    // Caught below like every other exception, so the caller sees it only in
                    // error.
                    default: throw new ArgumentException("Unknown action " + action);
                }
                return true;
            }
            catch (Exception e)
            {
                // For example, "play" with no id gives "IndexOutOfRangeException: " followed by
                // the runtime's message.
                error = e.GetType().Name + ": " + e.Message;
                return false;
            }
        }

        private DataMap Data(string[] a, int from)
        {
            // Reads up to two tile keys starting at index from. With ["play","42","W,1,2"] and
            // from 2 this is DataMap(tile, null); with no word at from it returns null.
            return a.Length > from ? new DataMap(TileAt(a[from]), a.Length > from + 1 ? TileAt(a[from + 1]) : null) : null;
        }

        // --- enumeration ---------------------------------------------------------

        public List<string> LegalActions()
        {
            var result = new List<string>();
            // Nothing can be done before both players are ready, after the game ends, or once it
            // is over.
            if (IsGameOver || PhaseType == GamePhaseType.Init || PhaseType == GamePhaseType.End) return result;
            // Ending the phase is offered in PreMain and Main; in PreMain it is the only action,
            // because only MainPhase is handled below.
            result.Add("end");
            var main = handler as MainPhase;
            if (main == null) return result;
            Player player = ActivePlayer;
            // A pending sift blocks everything but sift choices and ending, matching
            // MainPhase.CheckAllowed.
            if (SiftRules.Count > 0)
            {
                foreach (var card in SiftRules[0].GetCards()) result.Add("sift " + card.Id);
                return result;
            }
            // Mirrors CheckAllowed, which also bans mulligan in tutorial games.
            if (player.IsMulliganAllowed && Type != Game.GameType.SP_TUTORIAL) result.Add("mulligan");
            // Lists every hand card against every sacrifice type the set allows; after one
            // sacrifice this turn the set is empty and none are listed.
            var sacrificeSet = main.SacrificeSet();
            foreach (var c in player.Hand.Cards)
                foreach (var t in ResourceTypes.AllSacrifice)
                    if (sacrificeSet.Contains(t)) result.Add("sac " + c.Id + " " + ResourceTypes.JavaName(t));
            var played = new HashSet<long>();
            foreach (var card in player.Hand.Cards)
            {
                // Hand cards sharing an id are listed once, and cards the player cannot afford are
                // skipped.
                if (!played.Add(card.Id) || !player.CanAfford(card)) continue;
                try
                {
                    // A card whose rule or targets throw is left out instead of failing the whole
                    // enumeration.
                    SelectableTileRule rule = RuleFactory.CreateSelectableTileRuleFor(this, card);
                    AddTargets(result, "play " + card.Id, rule.GetSelectableTiles(), rule.GetTargetArea());
                }
                catch (Exception)
                {
                }
            }
            foreach (var unit in player.Board.Units())
            {
                // Abilities are deduplicated per unit by id, so two rules with the same id on one
                // unit yield one entry.
                var seen = new HashSet<string>();
                foreach (var ability in unit.AbilityRules())
                {
                    if (!seen.Add(ability.Id())) continue;
                    try
                    {
                        // Inactive or unaffordable abilities are skipped, the same conditions
                        // HandleAbility enforces.
                        if (!ability.IsActive() || !player.Available.CanAfford(ability.Cost())) continue;
                        AddTargets(result, "ability " + unit.Tile().Position + " " + ability.Id(),
                            ability.GetSelectableTiles(), ability.GetTargetArea());
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return result;
        }

        private void AddTargets(List<string> output, string prefix, SelectableTiles st, TargetArea area)
        {
            // Each candidate is checked with the same validation the real action runs, so each
            // string added is one that validation accepted when it was listed. With no selectable
            // tiles, the bare prefix is added only if validation accepts null data.
            if (st.HasNoSelectable())
            {
                if (TileValidationUtil.ValidateNoThrow(this, st, null, area)) output.Add(prefix);
                return;
            }
            TileSet tiles1 = st.Tiles1();
            TileSet tiles2 = st.Tiles2();
            // One-tile targets add "prefix key". Two-tile targets try every pair: 3 first tiles
            // and 4 second tiles give up to 12 strings.
            foreach (var t1 in tiles1)
            {
                if (tiles2 == null)
                {
                    if (TileValidationUtil.ValidateNoThrow(this, st, new DataMap(t1, null), area)) output.Add(prefix + " " + t1.Key);
                }
                else
                {
                    foreach (var t2 in tiles2)
                        if (TileValidationUtil.ValidateNoThrow(this, st, new DataMap(t1, t2), area)) output.Add(prefix + " " + t1.Key + " " + t2.Key);
                }
            }
        }

        // --- internals ----------------------------------------------------------

        public Tile TileAt(string key)
        {
            // Key format "W,x,y" picks White's board; any other first part picks Black's.
            var xy = key.Split(',');
            return (xy[0] == "W" ? White : Black).Board.TileFor(int.Parse(xy[1]), int.Parse(xy[2]));
        }

        private static SacrificeType ParseSacrifice(string s)
        {
            // Case-insensitive, so "cards" and "CARDS" parse to the same member.
            return (SacrificeType)Enum.Parse(typeof(SacrificeType), s, true);
        }

        internal void ChangeStateHandler(GamePhase next)
        {
            // Outside simulations, a move to the phase type already current is ignored.
            // Simulations must bypass this because they go from MainPhase straight to another
            // MainPhase.
            if (handler != null && !isSimulation && handler.Type == next.Type) return;
            // The old phase ends before the new one begins, so its timers are cancelled and its
            // end-of-turn effects are posted first.
            handler?.OnEnd();
            if (!isSimulation) lastStateChange = Timers.Now();
            // This must be read before handler is replaced. The spectate copy is created exactly
            // once, on leaving Init, once the first turn has begun.
            bool fromInit = handler != null && handler.Type == GamePhaseType.Init;
            handler = next;
            // OnBegin may itself change phase (MainPhase switches to EndGamePhase when the game is
            // over), which nests another call here before this one finishes.
            next.OnBegin();
            if (fromInit) Platform?.CreateSpectate(this);
            // Robots are told about the phase after its begin effects have been posted.
            PostNewPhase();
        }

        internal void IncTurn() { Turn++; }

        internal void Post(List<Effect> effects)
        {
            // Simulations send nothing, including to robots.
            if (isSimulation) return;
            // The first attached robot may replace the list before filtering.
            effects = RobotRespondTo(effects);
            var filtered = new List<Effect>();
            foreach (var e in effects)
            {
                // Internal effects are never sent.
                if (e.IsInternal) continue;
                var ru = e as RemoveUnit;
                // Removals of type REMOVE are dropped. Other removals go right after the first
                // killing DamageUnit for the same unit already collected, or at the end. Example:
                // [kill A, damage B, remove A] becomes [kill A, remove A, damage B].
                if (ru != null)
                {
                    if (ru.RemovalType != RemovalType.REMOVE)
                    {
                        int i = filtered.FindIndex(x =>
                        {
                            var d = x as DamageUnit;
                            return d != null && d.Kill && d.TargetUnit == ru.Unit;
                        });
                        if (i < 0) filtered.Add(e);
                        else filtered.Insert(i + 1, e);
                    }
                    continue;
                }
                filtered.Add(e);
            }
            // Spectate clones hand their effects only to the platform; listeners and robots get
            // nothing.
            if (isSpectateClone)
            {
                Platform?.SpectatePost(this, filtered);
                return;
            }
            // Listeners hear only non-empty batches; robots get per-seat filtered copies after
            // them.
            if (filtered.Count > 0) EffectsPosted?.Invoke(filtered);
            DeliverToRobots(filtered);
        }

        // --- ai simulation ------------------------------------------------------

        public event Action<BattleAction> ActionHandling;
        public event Action<BattleAction, string> ActionRejected;

        public bool IsSimulation => isSimulation;

        public JavaRandom SimulationRandom
        {
            // The first use seeds it for turn 0.
            get { return simulationRandom ?? (simulationRandom = new JavaRandom(SimulationSeed(0))); }
        }

        /// <summary>
        /// Reseeds from the current turn, so the sequence depends only on GameId and Turn.
        /// </summary>
        public void ResetSimulationSeed() { SimulationRandom.SetSeed(SimulationSeed(Turn)); }

        private long SimulationSeed(int turn)
        {
            // Example: GameId 10, turn 3 gives (527 + 10) × 31 + 3 = 16650.
            return (((31L * 17L) + GameId) * 31L) + turn;
        }

        public Game CloneForAi()
        {
            // The flag is set on the copy only after cloning, which keeps the original game live.
            Game copy = GameCloner.CloneForAi(this);
            copy.isSimulation = true;
            return copy;
        }

        // --- robots -------------------------------------------------------------

        public Robot RobotFor(Player p)
        {
            if (p == White) return whiteRobot;
            if (p == Black) return blackRobot;
            return null;
        }

        public Player SeatOf(Robot robot)
        {
            if (robot == null) return null;
            if (robot == whiteRobot) return White;
            if (robot == blackRobot) return Black;
            return null;
        }

        /// <summary>
        /// White's robot wins when both are attached; RobotRespondTo consults only this one.
        /// </summary>
        public Robot GetRobot() { return whiteRobot ?? blackRobot; }

        public void AttachRobots(Robot white, Robot black)
        {
            whiteRobot = white;
            blackRobot = black;
            if (white != null) white.SetGame(this);
            if (black != null) black.SetGame(this);
            // Lets robots attached after the current phase began learn which phase it is.
            PostNewPhase();
        }

        private void PostNewPhase()
        {
            // Sent only when a phase exists, at least one robot is attached, and the game is
            // neither a simulation nor a spectate clone.
            if (isSimulation || handler == null || (whiteRobot == null && blackRobot == null)) return;
            if (isSpectateClone) return;
            var msg = new NewPhase(ActivePlayer.Color, PhaseType);
            whiteRobot?.Handle(msg);
            blackRobot?.Handle(msg);
        }

        private void DeliverToRobots(List<Effect> effects)
        {
            if (whiteRobot == null && blackRobot == null) return;
            // The passive seat hears first, then the active seat.
            Deliver(PassivePlayer, effects);
            Deliver(ActivePlayer, effects);
        }

        private void Deliver(Player seat, List<Effect> effects)
        {
            Robot robot = RobotFor(seat);
            if (robot == null) return;
            var filtered = new List<Effect>();
            // Each effect decides per profile whether that seat may see it, so hidden information
            // stays with its owner.
            int id = seat.ProfileId;
            foreach (Effect e in effects)
            {
                if (e.AllowFor(id)) filtered.Add(e);
            }
            if (filtered.Count > 0) robot.Handle(new NewEffects(filtered));
        }

        private List<Effect> RobotRespondTo(List<Effect> effects)
        {
            Robot robot = GetRobot();
            return robot == null ? effects : robot.RespondTo(effects);
        }

        internal void CheckAllowedFor(bool allowUncontestedSender, bool allowOtherForAction, bool allowMulligan)
        {
            // Forwards to the phase's boolean overload: the first flag selects the surrender kind,
            // the second selects end-phase with the current phase declared, and the third selects
            // mulligan.
            handler.CheckAllowed(allowUncontestedSender, allowOtherForAction, allowMulligan);
        }

        internal void OnActionHandling(BattleAction action)
        {
            // Simulations raise neither ActionHandling nor ActionRejected.
            if (!isSimulation) ActionHandling?.Invoke(action);
        }

        internal void OnActionRejected(BattleAction action, string reason)
        {
            if (!isSimulation) ActionRejected?.Invoke(action, reason);
        }

        public bool IsSpectateClone => isSpectateClone;

        public void SetSpectateClone()
        {
            // Robots are detached so a spectate copy never sends NewPhase or effects to them.
            isSpectateClone = true;
            whiteRobot = null;
            blackRobot = null;
        }

        public Game Clone() { return GameCloner.Clone(this); }

        public void PostEffects(List<Effect> effects) { Post(effects); }

        public bool HasStateHandler => handler != null;

        public void CheckAllowed(PlatformAction kind, GamePhaseType? declaredEndPhase, bool timeout)
        {
            ActionKind actionKind;
            // Maps platform actions onto ActionKind; Chat and any other value fall back to Other.
            switch (kind)
            {
                case PlatformAction.EndPhase: actionKind = ActionKind.EndPhase; break;
                case PlatformAction.Mulligan: actionKind = ActionKind.Mulligan; break;
                case PlatformAction.Sift: actionKind = ActionKind.Sift; break;
                case PlatformAction.Surrender: actionKind = ActionKind.Surrender; break;
                case PlatformAction.Info: actionKind = ActionKind.Info; break;
                default: actionKind = ActionKind.Other; break;
            }
            handler.CheckAllowed(actionKind, declaredEndPhase, timeout);
        }

        public event Action<int, Update> MessagePosted;

        public readonly DelayedUnitCreation DelayedUnitCreation = new DelayedUnitCreation();
        public readonly List<SiftRule> SiftRules = new List<SiftRule>();
        public readonly BattleEventSystem EventSystem = new BattleEventSystem();

        private readonly Dictionary<ModifierType, List<ModifierRule>> modifierRules = new Dictionary<ModifierType, List<ModifierRule>>();
        public readonly GameTimers Timers = new GameTimers();
        /// <summary>
        /// MainPhase.OnTimeout reads it: a disconnected player reaches the forced surrender after
        /// fewer timeouts. It defaults to treating every player as connected.
        /// </summary>
        public Func<Player, bool> IsConnected = _ => true;

        /// <summary>
        /// Does not call Start, so callers must call Start before any action or any read of
        /// PhaseType.
        /// </summary>
        public Game(GameSetupPipe setupPipe, GameType type, long gameId)
        {
            White = setupPipe.GetWhitePlayer();
            Black = setupPipe.GetBlackPlayer();
            Type = type;
            GameId = gameId;
            this.setupPipe = setupPipe;
            Cards = setupPipe.Cards;
            // Two games with the same id get the same live seed.
            Random = new JavaRandom(SeedFor(gameId));
            White.SetGame(this);
            Black.SetGame(this);
            // Fills a list for every ModifierType, so later lookups by type never miss a key.
            foreach (ModifierType type2 in Enum.GetValues(typeof(ModifierType)))
            {
                modifierRules[type2] = new List<ModifierRule>(8);
            }
            // Built last, after players, random source and rule lists exist, since it receives
            // this game.
            Rules = new RulesEngine(this);
        }

        /// <summary>
        /// The pipe is given the game before Init begins, because InitPhase's begin and end steps
        /// read from the game.
        /// </summary>
        public void Start()
        {
            setupPipe.SetGame(this);
            ChangeStateHandler(new InitPhase(this));
        }

        public GameSetupPipe SetupPipe() { return setupPipe; }

        /// <summary>
        /// Winner, Loser and IsGameOver are all answered by the setup pipe's end condition.
        /// </summary>
        public Player Winner => setupPipe.EndCondition().Winner();
        public Player Loser => setupPipe.EndCondition().Loser();
        public bool IsGameOver => setupPipe.EndCondition().IsGameOver();

        public bool IsSurrender
        {
            // True only when the game is over and the loser's surrender state differs from the
            // enum's default value.
            get { return IsGameOver && Loser.GetSurrenderState() != default(Surrender.SurrenderState); }
        }

        public bool HasCustomSetting(string name) { return setupPipe.HasCustomSetting(name); }

        public void CheckGameOver() { setupPipe.EndCondition().CheckGameOver(); }

        internal void SetWinner(Player p) { setupPipe.EndCondition().SetWinner(p); }

        public long LastStateChange() { return lastStateChange; }

        public void IncMessageId() { messageId++; }

        public int MessageId() { return messageId; }

        public int PollTimers() { return Timers.Poll(); }

        public void OnTimeout()
        {
            if (handler != null) handler.OnTimeout();
        }

        /// <summary>
        /// Returns -1 outside the main phase.
        /// </summary>
        public int SecondsLeft()
        {
            var main = handler as MainPhase;
            return main == null ? -1 : main.SecondsLeft();
        }

        public CardInfo PlayCardInfo(long cardId)
        {
            handler.CheckAllowed(ActionKind.Info, null, false);
            // Throws IllegalActionException when the card id is not in the active hand.
            Card card = ActivePlayer.Hand.Get(cardId) ?? throw new IllegalActionException("Card not in hand");
            RandomUtil.Push(isSimulation ? SimulationRandom : Random);
            try { return handler.HandlePlayCardInfo(card); } finally { RandomUtil.Pop(); }
        }

        public AbilityInfo ActivateAbilityInfo(PositionColor unitPosition, string abilityId)
        {
            handler.CheckAllowed(ActionKind.Info, null, false);
            // Null arguments are rejected only after the phase check, so in Init or End the phase
            // error comes first.
            if (abilityId == null) throw new ArgumentException("abilityId can't be null");
            if (unitPosition == null) throw new ArgumentException("unitPositon can't be null");
            RandomUtil.Push(isSimulation ? SimulationRandom : Random);
            try { return handler.HandleAbilityInfo(unitPosition, abilityId); } finally { RandomUtil.Pop(); }
        }

        internal void PostTo(Player player, Update msg)
        {
            // Sends one update to one player's profile id; simulations stay silent.
            if (isSimulation) return;
            MessagePosted?.Invoke(player.ProfileId, msg);
        }

        // --- phases -------------------------------------------------------------

        internal abstract class GamePhase
        {
            public readonly Game Game;
            public readonly Player Active;
            /// <summary>
            /// Active and Passive are fixed when the phase object is made; a new turn creates a new
            /// phase.
            /// </summary>
            public readonly Player Passive;

            public abstract GamePhaseType Type { get; }

            public abstract void HandleEndPhase(bool timeout);

            protected GamePhase(Game game, Player active)
            {
                Game = game;
                Active = active;
                Passive = game.OpponentOf(active);
            }

            public virtual void OnBegin() { }
            public virtual void OnEnd() { }
            public virtual void OnTimeout() { }

            /// <summary>
            /// The shared action check. Mulligan is refused in tutorials. Surrender returns before
            /// anything else happens. Every other action resets the active player's timeout
            /// counter, except an end-phase that is timeout-driven or declared PreMain. An
            /// end-phase naming a different phase is refused.
            /// </summary>
            public virtual void CheckAllowed(ActionKind kind, GamePhaseType? declaredEndPhase, bool timeout)
            {
                if (kind == ActionKind.Mulligan && Game.Type == GameType.SP_TUTORIAL)
                    throw new IllegalActionException("Mulligan is not allowed in tutorial games.");
                if (kind == ActionKind.Surrender) return;
                if (kind != ActionKind.EndPhase || (!timeout && declaredEndPhase != GamePhaseType.PreMain))
                    Active.ResetTimeoutCounter();
                if (kind == ActionKind.EndPhase && declaredEndPhase.HasValue && Type != declaredEndPhase.Value)
                    throw new IllegalActionException("Phase name doesn't match. Msg phase: " + declaredEndPhase.Value + " actual: " + Type);
            }

            public void CheckAllowed(bool isSurrender, bool isSiftOrEnd, bool isMulligan)
            {
                // Surrender takes precedence over mulligan, and mulligan over end-phase. The
                // declared phase is the current type, so the name check always passes.
                ActionKind kind = isSurrender ? ActionKind.Surrender
                    : isMulligan ? ActionKind.Mulligan
                    : isSiftOrEnd ? ActionKind.EndPhase
                    : ActionKind.Other;
                GamePhaseType? declared = isSiftOrEnd ? Type : (GamePhaseType?)null;
                CheckAllowed(kind, declared, false);
            }

            /// <summary>
            /// Every handler refuses by default; each phase overrides only what it accepts.
            /// </summary>
            public virtual void HandleReady(Player p) { throw Illegal("Ready"); }
            public virtual CardInfo HandlePlayCardInfo(Card card) { throw Illegal("PlayCardInfo"); }
            public virtual AbilityInfo HandleAbilityInfo(PositionColor unitPosition, string abilityId) { throw Illegal("ActivateAbilityInfo"); }
            public virtual void HandlePlayCard(long cardId, DataMap data) { throw Illegal("PlayCard"); }
            public virtual void HandleSacrifice(long cardId, SacrificeType type) { throw Illegal("SacrificeCard"); }
            public virtual void HandleConvertToWild(ResourceType resource) { throw Illegal("ConvertToWild"); }
            public virtual void HandleConvertFromWild() { throw Illegal("ConvertFromWild"); }
            public virtual void HandleAbility(Tile unitTile, string abilityId, DataMap data) { throw Illegal("ActivateAbility"); }
            public virtual void HandleMulligan() { throw Illegal("Mulligan"); }
            public virtual void HandleSift(long cardId) { throw Illegal("SiftCard"); }

            /// <summary>
            /// Not virtual, so surrender works in every phase that lets it through. It does nothing
            /// once the game is in End. Every idol with hp left takes damage equal to its hp, and
            /// the opponent wins only if no winner is set yet. The move to EndGamePhase keeps this
            /// phase's active player.
            /// </summary>
            public void HandleSurrender(Player surrendering, Surrender.SurrenderState state, bool sendEffects)
            {
                if (Game.handler != null && Game.handler.Type == GamePhaseType.End) return;
                surrendering.SetSurrender(state);
                foreach (Idol idol in surrendering.Board.Idols)
                {
                    if (idol.Hp > 0) idol.Damage(idol.Hp, null);
                }
                if (Game.Winner == null) Game.SetWinner(Game.OpponentOf(surrendering));
                Game.CheckGameOver();
                if (sendEffects) Game.Post(new List<Effect> { new SurrenderEffect(surrendering.Color) });
                Game.ChangeStateHandler(new EndGamePhase(Game, Active, sendEffects));
            }

            protected IllegalActionException Illegal(string what)
            {
                return new IllegalActionException(what + " not allowed in phase " + Type);
            }
        }

        /// <summary>
        /// Waits for both players to be ready. Its own CheckAllowed lets only ready (sent as an
        /// end-phase) and surrender through.
        /// </summary>
        internal sealed class InitPhase : GamePhase
        {
            private TimerFactory.WrappedTimeout timer;
            /// <summary>
            /// Keyed by profile id, so a repeated ready from one player shuffles and deals only
            /// once.
            /// </summary>
            private readonly HashSet<int> readySet = new HashSet<int>();

            public InitPhase(Game game) : base(game, game.White)
            {
            }

            public override GamePhaseType Type => GamePhaseType.Init;

            public override void HandleEndPhase(bool timeout)
            {
                throw Illegal("EndPhase without sender");
            }

            public override void CheckAllowed(ActionKind kind, GamePhaseType? declaredEndPhase, bool timeout)
            {
                if (kind == ActionKind.Surrender) return;
                if (kind != ActionKind.EndPhase) throw new IllegalActionException("Only EndTurn allowed in init!");
            }

            public override void OnBegin()
            {
                // The init timer is started before the platform hears that the game started.
                timer = TimerFactory.CreateInitTimer(this);
                Game.Platform?.GameStart(Game);
            }

            public override void OnTimeout()
            {
                // When the timer runs out, a player still not ready surrenders: Black if Black
                // never readied (even if White also did not), otherwise White.
                Player surrendering = readySet.Contains(Passive.ProfileId) ? Active : Passive;
                Game.HandleFromTimeout(
                    h => h.HandleSurrender(surrendering, CallersBane.Gameplay.Surrender.SurrenderState.TIMEOUT, true),
                    new Surrender(Game, surrendering, CallersBane.Gameplay.Surrender.SurrenderState.TIMEOUT));
            }

            public override void HandleReady(Player p)
            {
                if (readySet.Add(p.ProfileId))
                {
                    p.Library.Shuffle();
                    List<Effect> drawn = p.DrawCards(p == Game.White ? OpeningHandWhite : OpeningHandBlack);
                    Game.Post(drawn);
                }
                // The count check also runs on a repeated ready, and the first turn keeps White
                // active.
                if (readySet.Count >= 2) Game.ChangeStateHandler(new PreMainPhase(Game, Active));
            }

            /// <summary>
            /// Runs during the switch to PreMain, so the hand updates and initial resources are
            /// sent before the first TurnBegin.
            /// </summary>
            public override void OnEnd()
            {
                timer?.Cancel();
                Game.Rules.EvalInit();
                Game.Platform?.InitGameState(Game);
                Game.Post(new List<Effect> { new HandUpdate(Game.White), new HandUpdate(Game.Black) });
                Game.Platform?.InitActiveResources(Game);
            }
        }

        /// <summary>
        /// A short phase before each turn's main phase. It starts the turn, and ending it, by hand
        /// or by timer, moves to Main for the same player.
        /// </summary>
        internal sealed class PreMainPhase : GamePhase
        {
            private TimerFactory.WrappedTimeout timer;

            public PreMainPhase(Game game, Player active) : base(game, active)
            {
            }

            public override GamePhaseType Type => GamePhaseType.PreMain;

            public override void OnBegin()
            {
                // The only place Turn advances, and it happens before TurnBegin is built, so the
                // effect carries the new number.
                Game.IncTurn();
                timer = TimerFactory.CreatePreMainTimer(this);
                // The seconds come from the active player's turn timer in the setup pipe.
                int seconds = Game.SetupPipe().Timer(Active).SecondsLeft();
                Game.Post(new List<Effect> { new TurnBegin(Active.Color, Game.Turn, seconds) });
            }

            public override void OnEnd()
            {
                timer?.Cancel();
            }

            public override void OnTimeout()
            {
                Game.HandleFromTimeout(h => h.HandleEndPhase(true),
                    CallersBane.Gameplay.EndPhase.NewTimeout(GamePhaseType.PreMain));
            }

            public override void HandleEndPhase(bool timeout)
            {
                Game.ChangeStateHandler(new MainPhase(Game, Active));
            }
        }

        /// <summary>
        /// The active player's turn. It handles card play, sacrifice, wild conversion, abilities,
        /// mulligan and sift choices, and on end runs attacks and passes the turn.
        /// </summary>
        internal sealed class MainPhase : GamePhase
        {
            private TimerFactory.WrappedTimeout timer;
            private long beginTime;

            /// <summary>
            /// Set by the first sacrifice; SacrificeSet then returns empty for the rest of the
            /// turn.
            /// </summary>
            public bool HasSacrificed { get; private set; }

            public MainPhase(Game game, Player active) : base(game, active)
            {
            }

            public override GamePhaseType Type => GamePhaseType.Main;

            private TurnTimer TurnTimer()
            {
                return Game.SetupPipe().Timer(Active);
            }

            public int SecondsLeft()
            {
                if (timer == null) return TurnTimer().SecondsLeft();
                // Elapsed time is rounded up to whole seconds: 1500 ms gives (999 + 1500) / 1000 =
                // 2. Before the timer exists, the full turn time is returned.
                int elapsed = (int)(999L + Game.Timers.Now() - beginTime) / 1000;
                return TurnTimer().SecondsLeft() - elapsed;
            }

            /// <summary>
            /// Adds three checks to the base ones: nothing is accepted after the turn timer
            /// expired, a pending sift blocks all but sift, end and surrender, and mulligan needs
            /// the player's mulligan to still be allowed.
            /// </summary>
            public override void CheckAllowed(ActionKind kind, GamePhaseType? declaredEndPhase, bool timeout)
            {
                base.CheckAllowed(kind, declaredEndPhase, timeout);
                if (timer != null && timer.IsExpired()) throw new IllegalActionException("Timer has expired.");
                if (Game.SiftRules.Count > 0 && kind != ActionKind.Sift && kind != ActionKind.EndPhase && kind != ActionKind.Surrender)
                    throw new IllegalActionException("Sift choice pending");
                if (kind == ActionKind.Mulligan && !Active.IsMulliganAllowed)
                    throw new IllegalActionException("Mulligan is only allowed as the first action.");
            }

            public override void OnBegin()
            {
                beginTime = Game.Timers.Now();
                Game.CheckGameOver();
                // A game already over switches to End here and skips the rest, including the draw.
                if (GameOverCheck()) return;
                Active.ResetResources();
                PlayerStatsEvents.BeginTurn(Game, beginTime);
                List<Effect> effects = Game.Rules.EvalMainBegin();
                effects.AddRange(Game.SetupPipe().OnMainBegin(Game));
                effects.AddRange(Active.DrawCards(DrawPerTurn));
                // Resource changes are processed after the draw so the posted batch shows final
                // resources.
                effects.AddRange(Game.Rules.ProcessResourceChanges());
                Game.Post(effects);
                if (GameOverCheck()) return;
                // The timer is armed last, so a turn that ends the game during its begin steps
                // never starts one.
                timer = TimerFactory.CreateMainTimer(this, TurnTimer().SecondsLeft());
            }

            public override void OnEnd()
            {
                // Only a turn whose timer was armed is charged, in whole seconds rounded down:
                // 12,800 ms charges 12.
                long elapsed = Game.Timers.Now() - beginTime;
                if (timer != null)
                {
                    TurnTimer().ElapseTurn((int)(elapsed / 1000L));
                    timer.Cancel();
                }
                PlayerStatsEvents.EndTurn(Game, elapsed);
                // Setup-pipe end effects are skipped once the game is over; the end-of-turn rules
                // still run.
                List<Effect> effects = Game.IsGameOver ? new List<Effect>() : Game.SetupPipe().OnMainEnd(Game);
                effects.AddRange(Game.Rules.EvalMainEnd());
                // Ending a turn disables mulligan, so it is possible only before the player's
                // first turn has ended.
                Active.DisableMulligan(effects);
                Game.Post(effects);
                // Pending sift rules are settled with their defaults before the next player moves.
                if (!Game.IsGameOver) ExhaustSiftingRules();
            }

            public override void OnTimeout()
            {
                // Example: a disconnected player's second timeout without an intervening action
                // makes the counter 2, which is at least 2, so that player surrenders instead of
                // ending the turn.
                int limit = Game.IsConnected(Active) ? 3 : 2;
                bool tooManyTimeouts = Active.IncreaseTimeoutCounter() >= limit;
                TurnTimer.TimeoutAction timeoutAction = TurnTimer().GetTimeoutAction();
                if (tooManyTimeouts || timeoutAction == CallersBane.Gameplay.TurnTimer.TimeoutAction.GameOver)
                {
                    // Called directly, not through HandleFromTimeout, so no ActionHandling
                    // notification precedes it.
                    HandleSurrender(Active, CallersBane.Gameplay.Surrender.SurrenderState.TIMEOUT, true);
                    return;
                }
                Game.HandleFromTimeout(h => h.HandleEndPhase(true),
                    CallersBane.Gameplay.EndPhase.NewTimeout(GamePhaseType.Main));
            }

            public override CardInfo HandlePlayCardInfo(Card card)
            {
                // The info shows affordability and targeting without changing state; it is both
                // returned and sent to the active player.
                DataInfo data = DataInfo.Of(RuleFactory.CreateSelectableTileRuleFor(Game, card));
                var info = new CardInfo(card, Active.CanAfford(card), data);
                Game.PostTo(Active, info);
                return info;
            }

            public override AbilityInfo HandleAbilityInfo(PositionColor unitPosition, string abilityId)
            {
                // Only units on the active player's own board can be asked about.
                if (Active.Board.Color != unitPosition.Color) throw new IllegalActionException("Invalid board side");
                Tile tile = Active.Board.TileFor(unitPosition.Position);
                Unit unit = tile.Unit;
                if (unit == null) throw new IllegalActionException("Invalid position");
                AbilityRule ability = unit.AbilityRule(abilityId);
                if (ability == null) throw new IllegalActionException("Invalid ability");
                bool canAfford = Active.Available.CanAfford(ability.Cost());
                // Marked active only when the ability is active and also affordable.
                bool isActive = ability.IsActive() & canAfford;
                DataInfo data = DataInfo.Of(ability);
                var info = new AbilityInfo(tile, abilityId, canAfford, isActive, data);
                Game.PostTo(Active, info);
                return info;
            }

            public override void HandlePlayCard(long cardId, DataMap data)
            {
                // All checks (card in hand, cost, targets) run before any change, so a refused
                // play leaves hand and resources untouched.
                Card card = Active.Hand.Get(cardId) ?? throw new IllegalActionException("Card not in hand");
                // The cost comes from the player's cost table, not the card alone, so cost changes
                // apply here.
                Resources cost = Active.Costs().Get(card);
                if (!Active.Available.CanAfford(cost)) throw new IllegalActionException("Not enough resources.");
                SelectableTileRule rule = RuleFactory.CreateSelectableTileRuleFor(Game, card);
                TileValidationUtil.Validate(Game, rule.GetSelectableTiles(), data, rule.GetTargetArea());
                PlayerStatsEvents.CardPlayed(Game, card);
                Active.Available.Sub(cost);
                Active.Hand.Remove(card);
                var effects = new List<Effect>();
                effects.AddRange(Game.Rules.ProcessResourceChanges());
                // Resource changes are processed both before and after the card's rules, so the
                // rules see the paid cost and the batch shows the result.
                effects.AddRange(Game.Rules.EvalPlayCard(card, rule, data));
                effects.AddRange(Game.Rules.ProcessResourceChanges());
                Active.DisableMulligan(effects);
                Game.Post(effects);
                GameOverCheck();
            }

            public override void HandleMulligan()
            {
                List<Effect> effects = Active.Mulligan();
                Active.DisableMulligan(effects);
                effects.AddRange(Game.Rules.ProcessResourceChanges());
                Game.Post(effects);
            }

            public override void HandleAbility(Tile unitTile, string abilityId, DataMap data)
            {
                Unit unit = unitTile?.Unit;
                // The tile must exist, hold a unit, and belong to the active player's board.
                if (unit == null || unitTile.Board != Active.Board) throw new IllegalActionException("No unit on that position");
                AbilityRule ability = unit.AbilityRule(abilityId) ?? throw new IllegalActionException("Unit doesn't have ability");
                if (!Active.Available.CanAfford(ability.Cost())) throw new IllegalActionException("Not enough resources");
                if (!ability.IsActive()) throw new IllegalActionException("Ability not active");
                TileValidationUtil.Validate(Game, ability.GetSelectableTiles(), data, ability.GetTargetArea());
                Game.Platform?.ActivateAbility(Game, ability);
                // The cost is paid after the ability's rules run, so those rules still see the
                // resources from before payment.
                List<Effect> effects = Game.Rules.EvalAbility(unit, ability, data);
                Active.Available.Sub(ability.Cost());
                effects.AddRange(Game.Rules.ProcessResourceChanges());
                Game.Post(effects);
                GameOverCheck();
            }

            public override void HandleSacrifice(long cardId, SacrificeType type)
            {
                HashSet<SacrificeType> allowed = SacrificeSet();
                // A second sacrifice in one turn gets this message; other refusals explain which
                // type is blocked and why.
                if (allowed.Count == 0 && HasSacrificed) throw new IllegalActionException("Can not sacrifice more this round");
                if (!allowed.Contains(type))
                    throw new IllegalActionException("Illegal sacrifice: " + ResourceTypes.JavaName(type) + ":  " + DisabledMessage(type));
                Card card = Active.Hand.Get(cardId) ?? throw new IllegalActionException("Card not in hand");
                // Marked before the card moves, so later effects of this action already see the
                // turn's sacrifice as used.
                HasSacrificed = true;
                Game.Platform?.SacrificeFor(Game, card, type);
                Active.Hand.Remove(card);
                Active.Graveyard.Push(card);
                var effects = new List<Effect>();
                // A cards-type sacrifice draws two cards; any other type raises both available and
                // output of the matching resource by one, and the raised output also moves the bar
                // for future wild sacrifices.
                if (ResourceTypes.IsCards(type))
                {
                    effects.AddRange(Active.DrawCards(SacrificeForCardsDraw));
                }
                else
                {
                    Active.Available.Inc(ResourceTypes.ToResource(type), 1);
                    Active.Output.Inc(ResourceTypes.ToResource(type), 1);
                }
                effects.Add(new CardSacrificed(Active.Color, type));
                effects.AddRange(Game.Rules.ProcessResourceChanges());
                Active.DisableMulligan(effects);
                Game.Post(effects);
            }

            public override void HandleConvertToWild(ResourceType resource)
            {
                // Wild itself cannot be converted, and a resource with none available is refused.
                if (resource == ResourceType.SPECIAL || Active.Available[resource] <= 0)
                    throw new IllegalActionException("No " + ResourceTypes.JavaName(resource) + " to convert to wild.");
                Active.Available.ConvertToWild(resource);
                Game.Post(Game.Rules.ProcessResourceChanges());
            }

            public override void HandleConvertFromWild()
            {
                Active.Available.ConvertBack();
                Game.Post(Game.Rules.ProcessResourceChanges());
            }

            public override void HandleSift(long cardId)
            {
                // Does nothing when no sift is pending, so a late or repeated sift choice is
                // harmless.
                if (Game.SiftRules.Count == 0) return;
                var effects = new List<Effect>();
                SiftRule rule = Game.SiftRules[0];
                effects.AddRange(rule.Handle(cardId));
                // Only a rule reporting done is removed; otherwise the same rule awaits more
                // choices.
                if (rule.IsDone()) Game.SiftRules.RemoveAt(0);
                effects.AddRange(Game.Rules.ProcessResourceChanges());
                // Processing may queue further sift rules, which then become the next choice.
                effects.AddRange(Game.Rules.ProcessSiftRules());
                Game.Post(effects);
            }

            /// <summary>
            /// The sacrifice types allowed right now: none after a sacrifice; one per resource in
            /// the deck; cards while the hand holds 7 or fewer; wild depending on the custom
            /// settings.
            /// </summary>
            public HashSet<SacrificeType> SacrificeSet()
            {
                var result = new HashSet<SacrificeType>();
                if (HasSacrificed) return result;
                foreach (ResourceType resource in Active.DeckResources)
                {
                    result.Add(ResourceTypes.ToSacrifice(resource));
                }
                if (Active.Hand.Count <= 7) result.Add(SacrificeType.CARDS);
                if (Game.HasCustomSetting("no_wild_sacrifice")) return result;
                if (Game.HasCustomSetting("limitless_wild"))
                {
                    result.Add(SacrificeType.SPECIAL);
                }
                else
                {
                    int needed = Active.Output[ResourceType.SPECIAL] + 1;
                    // Wild is allowed only while every deck resource's output is above the current
                    // wild output. Example: outputs 3 and 2 with wild 1 need 2, so wild is
                    // allowed; with wild 2 they need 3 and the 2 fails. An empty resource list
                    // always passes, since All is true for an empty sequence.
                    if (Active.DeckResources.All(t => Active.Output[t] >= needed)) result.Add(SacrificeType.SPECIAL);
                }
                return result;
            }

            /// <summary>
            /// Picks the first reason that applies, in the same order SacrificeSet checks.
            /// </summary>
            private string DisabledMessage(SacrificeType type)
            {
                if (HasSacrificed) return "Resource not included.";
                if (type == SacrificeType.CARDS && Active.Hand.Count > 7)
                    return "You can only sacrifice for scrolls if you have 7 or less scrolls in hand.";
                if (type == SacrificeType.SPECIAL && Game.HasCustomSetting("no_wild_sacrifice"))
                    return "Wild only comes from scrolls in this game.";
                if (type == SacrificeType.SPECIAL && !Game.HasCustomSetting("limitless_wild"))
                    return "Wild cannot be increased above your other resources.";
                return "Resource not included.";
            }

            public override void HandleEndPhase(bool timeout)
            {
                // With a timer armed, a manual end after expiry is ignored because the timeout
                // handles it, and a timeout after a manual end has cancelled the timer is ignored
                // so the turn does not end twice.
                if (timer != null)
                {
                    if (!timeout && timer.IsExpired()) return;
                    if (timeout && timer.IsCancelled()) return;
                    timer.Cancel();
                }
                ExhaustSiftingRules();
                // Delayed unit creation is switched on only for the attack evaluation.
                Game.DelayedUnitCreation.Start();
                List<Effect> effects = Game.Rules.EvalAttack();
                Game.DelayedUnitCreation.Stop();
                Game.Post(effects);
                if (GameOverCheck()) return;
                // Simulations skip PreMain and go straight to the opponent's main phase; live
                // games go through PreMain, which also advances Turn.
                if (Game.isSimulation) Game.ChangeStateHandler(new MainPhase(Game, Passive));
                else Game.ChangeStateHandler(new PreMainPhase(Game, Passive));
                // Checked again because the next phase's begin steps may end the game.
                GameOverCheck();
            }

            private void ExhaustSiftingRules()
            {
                int iterations = 0;
                // The loop stops after MaxSiftIterations handled rules, so a sift rule that keeps
                // re-adding rules cannot loop forever. Any rules still pending after that are left
                // in SiftRules.
                while (Game.SiftRules.Count > 0 && iterations++ < MaxSiftIterations)
                {
                    // Each pending rule takes its default card when it has one, or is handled with
                    // no card.
                    long? defaultAction = Game.SiftRules[0].GetDefaultAction();
                    if (defaultAction.HasValue) HandleSift(defaultAction.Value);
                    else HandleSiftNone();
                }
            }

            private void HandleSiftNone()
            {
                // Same flow as HandleSift, but it passes no card to the first rule.
                SiftRule rule = Game.SiftRules[0];
                var effects = new List<Effect>(rule.Handle(null));
                if (rule.IsDone()) Game.SiftRules.RemoveAt(0);
                effects.AddRange(Game.Rules.ProcessResourceChanges());
                effects.AddRange(Game.Rules.ProcessSiftRules());
                Game.Post(effects);
            }

            private bool GameOverCheck()
            {
                // Simulations are never moved to End here, so the AI can keep playing through
                // terminal states.
                if (Game.isSimulation) return false;
                // A game already in End counts as over without switching again.
                if (Game.handler is EndGamePhase) return true;
                if (!Game.IsGameOver) return false;
                Game.ChangeStateHandler(new EndGamePhase(Game, Active, true));
                return true;
            }
        }

        /// <summary>
        /// Terminal phase: it refuses every action and, in live games with end setups enabled,
        /// settles rewards once when it begins.
        /// </summary>
        internal sealed class EndGamePhase : GamePhase
        {
            private readonly bool sendEffects;

            public EndGamePhase(Game game, Player active, bool sendEffects) : base(game, active)
            {
                this.sendEffects = sendEffects;
            }

            public override GamePhaseType Type => GamePhaseType.End;

            public override void CheckAllowed(ActionKind kind, GamePhaseType? declaredEndPhase, bool timeout)
            {
                throw new IllegalActionException("Game over!");
            }

            public override void HandleEndPhase(bool timeout)
            {
                throw Illegal("EndPhase");
            }

            public override void OnBegin()
            {
                // Skipped in simulations, in spectate copies and until EndSetupsEnabled is set.
                if (Game.isSimulation || Game.isSpectateClone || !Game.EndSetupsEnabled) return;
                Rewards rewards = Game.SetupPipe().GetEndSetup().Handle(Game, sendEffects);
                BetSetup bet = Game.SetupPipe().GetBet();
                // A positive bet is settled and its amount recorded on the winner's reward; a bet
                // of zero is ignored.
                if (bet.GetAmount() > 0)
                {
                    bet.OnEnd(Game);
                    (Game.Winner == Game.White ? rewards.WhiteReward : rewards.BlackReward).BetReward = bet.GetAmount();
                }
                Game.LastRewards = rewards;
                Game.Platform?.EndGame(Game, rewards, sendEffects);
                // Both players' stats for this game are cleared after the platform has the
                // rewards.
                PlayerStatsRegistry.ClearPlayerStats(Game, Game.White.ProfileId);
                PlayerStatsRegistry.ClearPlayerStats(Game, Game.Black.ProfileId);
            }
        }

        /// <summary>
        /// Action categories that the phase CheckAllowed methods use to decide what to refuse.
        /// </summary>
        internal enum ActionKind
        {
            EndPhase,
            Mulligan,
            Sift,
            Surrender,
            Info,
            Other
        }

        /// <summary>
        /// The game type; only SP_TUTORIAL is checked here, to ban mulligan.
        /// </summary>
        public enum GameType
        {
            SP_TUTORIAL,
            SP_QUICKMATCH,
            SP_ADVENTUREMATCH,
            SP_LABMATCH,
            SP_TOWERMATCH,
            MP_QUICKMATCH,
            MP_UNRANKED,
            MP_RANKED,
            MP_LIMITED,
            OTHER
        }

        /// <summary>
        /// Platform-level actions; CheckAllowed maps them onto ActionKind, with Chat treated as
        /// Other.
        /// </summary>
        public enum PlatformAction
        {
            EndPhase,
            Mulligan,
            Sift,
            Surrender,
            Info,
            Other,
            Chat
        }
    }
}
