/*
 * Joins the battle or watches a game, then replays the server's effects on the screen one at a
 * time on its own clock while it keeps the board, the hand and the resources. handleMessage
 * appends incoming effects to queue and notes the newest turn the server has begun. Update
 * advances the clock, ends the current effect once its time is up, and starts the next one unless
 * the pace driver takes a section. Run applies one effect and either gives it an end time through
 * effectDoneIn or, for an attack, waits for the unit's unitHit and unitAttackDone calls. The
 * player's actions are only allowed once the shown turn has caught up with the server's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CallersBane.Client.Expansion.BattlePace;
using CallersBane.Client.Expansion.Campaign;
using CallersBane.Client.Expansion.GenericCosts;
using CallersBane.Client.Expansion.SacrificeReminder;
using CallersBane.Client.Expansion.UnitSprites;
using UnityEngine;

/// <summary>
/// The battle screen (scene "_BattleMode"). It joins the battle the server prepared, shows the effects the server
/// sends one after another (paced by BattlePaceDriver), keeps the board, the hand and the resources, and sends the
/// player's actions. Started with -battlebot, a BattleBot plays the player's turns. A game the player watches
/// (GameMode.Spectate) is only shown: no action is sent.
/// </summary>
public class BattleMode : MonoBehaviour, ICommListener, IGame, iEffect, IBattleModeUICallback, IBattlePaceHost, Sacrificer {
    /// <summary>
    /// Normal is set again by deselect. SelectTiles is entered only when a CardInfoMessage for the
    /// selected card can be afforded and offers at least one tile set.
    /// </summary>
    public enum SubState {
        Normal,
        /// <summary>A card waits for the tiles it is played on.</summary>
        SelectTiles,
    }

    public const string Scene = "_BattleMode";
    public const int LAYER_NOLIGHT = 9;

    /// <summary>The "Speed vs AI" setting.</summary>
    public static readonly SvEnum<BattleSpeed> Speed = new SvEnum<BattleSpeed>("battleSpeed", BattleSpeed.Normal);

    /// <summary>Whether a BattleBot plays the player's turns.</summary>
    public static bool BotPlays = Array.IndexOf(Environment.GetCommandLineArgs(), "-battlebot") >= 0;

    /// <summary>
    /// The order in which the sacrifice buttons under a selected card are drawn. getSacrificable
    /// filters the list through canSacrifice on every frame.
    /// </summary>
    private static readonly ResourceType[] Sacrifices = {
        ResourceType.GROWTH, ResourceType.ENERGY, ResourceType.ORDER, ResourceType.DECAY, ResourceType.CARDS
    };

    public BattleUI battleUI;
    private HandManager handManager;
    private Sacrificer sacrificer;
    private readonly TileSelector tileSelector = new TileSelector();
    private SubState subState = SubState.Normal;

    /// <summary>
    /// Effects that have been received but not yet shown. handleMessage appends to it and Update
    /// takes effects from its front.
    /// </summary>
    private readonly EffectList queue = new EffectList();
    private BattlePaceDriver pace;
    /// <summary>
    /// The effect being shown. While it is non-null, Update starts no other effect.
    /// </summary>
    private EffectMessage current;
    private Unit currentAttacker;
    /// <summary>
    /// The time on the battle clock at which current ends. PositiveInfinity means current ends only
    /// through a callback, either from an attack or from a MovedOutLogic effect.
    /// </summary>
    private float currentDoneAt = float.PositiveInfinity;
    private float now;
    /// <summary>
    /// Set by the pace driver through SetClockSpeed. It scales how fast now advances.
    /// </summary>
    private float clockSpeed = 1f;

    /// <summary>
    /// Keyed by TilePosition, which compares equal by side, row and column, so a position parsed
    /// from server text finds the tile built in Awake. The map holds 30 tiles: 2 sides × 5 rows × 3
    /// columns.
    /// </summary>
    private readonly Dictionary<TilePosition, Tile> tiles = new Dictionary<TilePosition, Tile>();
    private readonly EndTurnReminder reminder = new EndTurnReminder();
    private Camera battleCamera;
    /// <summary>
    /// The camera's shake strength. It falls by 2 per second, and cameraShake only ever raises it.
    /// </summary>
    private float shake;
    private BattleBot bot;
    /// <summary>
    /// The turn the bot was last started for, so that it starts at most once per turn.
    /// </summary>
    private int botTurn = -1;
    private GameMode mode;

    private GameInfoMessage info;
    /// <summary>
    /// activeColor and turn follow the effects as they are shown: they change when a TurnBegin
    /// runs, not when it arrives.
    /// </summary>
    private TileColor activeColor = TileColor.unknown;
    private int turn;
    /// <summary>The turn of the last TurnBegin received, -1 once the game's end is: the shown effects may still lag behind.</summary>
    private int serverTurn;
    private bool sacrificed;
    private bool endTurnSent;
    private CardInfoMessage cardInfo;
    private bool gameOver;
    private TileColor winner = TileColor.unknown;

    /// <summary>The battle's clock: it runs at the pace driver's speed.</summary>
    public float Now {
        get { return now; }
    }

    public float RealNow {
        get { return Time.realtimeSinceStartup; }
    }

    public EffectMessage Current {
        get { return current; }
    }

    /// <summary>Turn 0 is the first phase, in which the players only tell they are ready.</summary>
    private bool myTurn {
        // Example: the TurnBegin for turn 5 has arrived (serverTurn 5) while turn 4 is still being
        // shown. The result stays false until that effect runs. After an EndGame arrives,
        // serverTurn is -1 and the result is false.
        get { return mode == GameMode.Play && info != null && turn > 0 && activeColor == info.color && !gameOver && turn == serverTurn; }
    }

    private GameType gameType {
        get { return info == null ? GameType.None : info.getGameType(); }
    }

    private void Awake() {
        // Read once. Whether the launcher names a game to watch decides between playing and
        // spectating for this whole scene.
        mode = BattleLauncher.instance.Spectated == null ? GameMode.Play : GameMode.Spectate;
        App.Communicator.addListener(this);
        battleUI = new BattleUI(this);
        handManager = new HandManager(gameObject);
        sacrificer = this;
        pace = new BattlePaceDriver(this);
        GameObject board = new GameObject("Board");
        board.transform.SetParent(transform, false);
        // White columns sit at negative x and black columns at positive x, at 1.2, 2.4 and 3.6
        // from the centre. Rows step along -z, so row 4 sits at z = -4.
        foreach (TileColor color in new[] { TileColor.white, TileColor.black }) {
            for (int row = 0; row < 5; row++) {
                for (int column = 0; column < 3; column++) {
                    TilePosition position = new TilePosition(color, row, column);
                    GameObject cell = new GameObject("Tile " + position.position);
                    cell.transform.SetParent(board.transform, false);
                    cell.transform.localPosition = new Vector3((color == TileColor.white ? -1f : 1f) * (column + 1) * 1.2f, 0f, -row);
                    tiles[position] = new Tile(cell, position);
                }
            }
        }
        battleCamera = new GameObject("Main Camera").AddComponent<Camera>();
        battleCamera.tag = "MainCamera";
        battleCamera.transform.SetParent(transform, false);
        // BotPlays comes from the command line, so bot is null in ordinary runs and every bot
        // check below is skipped.
        if (BotPlays) {
            bot = new BattleBot(this);
        }
    }

    private void Start() {
        // Sends a request to spectate or to join the battle. The GameInfo, GameState and effects
        // that answer it arrive in handleMessage.
        App.Communicator.send(mode == GameMode.Spectate ? new SpectateGameMessage(BattleLauncher.instance.Spectated.gameId) : (Message)new JoinBattleMessage());
    }

    private void OnDestroy() {
        App.Communicator.removeListener(this);
        if (bot != null) {
            App.Communicator.removeListener(bot);
        }
        pace.End();
    }

    public void handleMessage(Message msg) {
        if (msg is GameInfoMessage) {
            info = (GameInfoMessage)msg;
            battleUI.SetPlayers(info);
            // The pace follows the game type and the player's "Speed vs AI" setting, and is set
            // anew whenever a GameInfo arrives.
            pace.Configure(PaceProfile.For(gameType, Speed.value, false));
            CampaignHooks.BattleMusic(gameType, null);
            // In the first phase the player tells he is ready.
            if (mode == GameMode.Play && info.phase != null && info.phase.StartsWith("init", StringComparison.OrdinalIgnoreCase)) {
                App.Communicator.send(new EndPhaseMessage());
            }
        }
        else if (msg is GameStateMessage) {
            setState((GameStateMessage)msg);
        }
        else if (msg is NewEffectsMessage && ((NewEffectsMessage)msg).effects != null) {
            foreach (EffectMessage effect in ((NewEffectsMessage)msg).effects) {
                if (effect != null) {
                    queue.Add(effect);
                    // Example: a batch of TurnBegin 3, a summon and TurnBegin 4 leaves serverTurn
                    // at 4 before any of those effects is shown. An EndGame sets it to -1.
                    serverTurn = effect is EMEndGame ? -1 : effect is EMTurnBegin ? ((EMTurnBegin)effect).turn : serverTurn;
                }
            }
        }
        else if (msg is CardInfoMessage) {
            CardInfoMessage ci = (CardInfoMessage)msg;
            CardView selected = handManager.GetSelectedCard();
            // An answer for a card that is no longer selected, or a different card, is dropped.
            if (selected == null || ci.card == null || ci.card.getId() != selected.getCardInfo().getId()) {
                return;
            }
            cardInfo = ci;
            // Without tile sets, the answer is only stored, and OnGUI offers its Play button when
            // hasEnoughResources is true.
            if (ci.hasEnoughResources && ci.data != null && ci.data.selectableTiles.tileSets.Count > 0) {
                tileSelector.Begin(ci.data.selectableTiles.tileSets);
                subState = SubState.SelectTiles;
            }
        }
        else if (msg is FailMessage) {
            battleUI.ShowBanner(((FailMessage)msg).info);
        }
    }

    public void onConnect(OnConnectData data) {
    }

    /// <summary>The board, the resources and the turn as the server states them, as when a battle is joined again.</summary>
    private void setState(GameStateMessage state) {
        activeColor = state.activeColor;
        // Both turn values are set together, so myTurn can become true at once without waiting for
        // a TurnBegin to be shown.
        turn = serverTurn = state.turn;
        sacrificed = state.hasSacrificed;
        foreach (GameStateMessage.PlayerGameState player in new[] { state.whiteGameState, state.blackGameState }) {
            if (player == null || player.board == null) {
                continue;
            }
            TileColor side = player.board.color;
            // Each side that is present is cleared before its units are placed. Stats from the
            // server then override the card type's stats that summon set.
            foreach (Tile tile in tiles.Values) {
                if (tile.position.color == side) {
                    removeUnit(tile.position);
                }
            }
            foreach (GameStateMessage.UnitState unit in player.board.tiles ?? new List<GameStateMessage.UnitState>()) {
                Unit placed = summon(TilePosition.parse(side, unit.position), unit.card);
                if (placed != null) {
                    placed.ap = unit.ap;
                    placed.ac = unit.ac;
                    placed.hp = unit.hp;
                }
            }
            for (int i = 0; player.board.idols != null && i < player.board.idols.Length; i++) {
                battleUI.SetIdol(new IdolInfo { color = side, position = i, hp = player.board.idols[i] });
            }
        }
        // Resources are only updated when both players' states came with the message.
        if (state.whiteGameState != null && state.blackGameState != null) {
            setResources(state.whiteGameState.assets, state.blackGameState.assets);
        }
    }

    // ---------------------------------------------------------------- effects

    private void Update() {
        // At clockSpeed 2, an attack of Unit.AttackSeconds (0.8) lasts 0.4 real seconds.
        now += Time.deltaTime * clockSpeed;
        // Freeing the slot first lets the next effect start in this same frame.
        if (current != null && now >= currentDoneAt) {
            EndCurrent();
        }
        pace.RunWatchdog();
        // The pace driver takes runs of attacks it can overlap; the rest is shown one effect at a time.
        if (!pace.RunSection(queue) && current == null && queue.Count > 0) {
            // At most one effect starts per frame, so an effect that ends at once still takes up a
            // frame.
            Run(queue.PopFirst());
        }
        if (shake > 0f) {
            shake = Mathf.Max(0f, shake - Time.deltaTime * 2f);
            battleCamera.transform.localPosition = new Vector3(Mathf.Sin(Time.time * 70f), Mathf.Cos(Time.time * 53f), 0f) * shake;
        }
        // The bot starts only when it is the player's turn, nothing is left to show, no end of
        // turn has been sent, and it has not already started this turn.
        if (bot != null && myTurn && !endTurnSent && botTurn != turn && queue.Count == 0 && current == null) {
            botTurn = turn;
            StartCoroutine(botPlays());
        }
    }

    /// <summary>The bot acts, and ends the turn, only while the turn it was started for is the current one.</summary>
    private IEnumerator botPlays() {
        int started = turn;
        IEnumerator play = bot.PlayTurn();
        // Stops stepping the bot's plan as soon as the turn moves on or stops being the player's.
        while (turn == started && myTurn && play.MoveNext()) {
            yield return play.Current;
        }
        // Waits until the bot is idle and every effect its actions caused has been shown, so that
        // the turn is not ended in the middle of them.
        while (turn == started && (!bot.Idle() || queue.Count > 0 || current != null || pace.InSection)) {
            yield return null;
        }
        if (turn == started && myTurn && !endTurnSent) {
            endTurn();
        }
    }

    /// <summary>
    /// Clears any old end time. An effect that does not set a new one through effectDoneIn waits
    /// for a callback.
    /// </summary>
    public void Run(EffectMessage effect) {
        current = effect;
        currentDoneAt = float.PositiveInfinity;
        if (effect is MovedOutLogic_Effect) {
            ((MovedOutLogic_Effect)effect).eval(this, new EffectDone(this, effect));
            return;
        }
        float pause = 0f;
        if (effect is EMTurnBegin) {
            EMTurnBegin begin = (EMTurnBegin)effect;
            // The last argument is true when this TurnBegin repeats the turn and side already
            // shown, as after setState.
            battleUI.bank.TurnBegins(begin.color, begin.secondsLeft, begin.turn == turn && begin.color == activeColor, RealNow);
            battleUI.TurnBegins(begin.turn, begin.secondsLeft);
            activeColor = begin.color;
            turn = begin.turn;
            // A new turn reopens ending the turn and sacrificing, and drops any selected card.
            endTurnSent = false;
            sacrificed = false;
            deselect();
            pause = pace.Pause(0.8f, 0.4f);
            // The player's turn begins in its pre-main phase, which he ends at once: without timers the rules wait for it.
            if (myTurn) {
                App.Communicator.send(new EndPhaseMessage());
            }
        }
        else if (effect is EMHandUpdate) {
            handManager.SetHand(((EMHandUpdate)effect).cards);
            handManager.UpdateEnabled(battleUI.GetLeftPlayerResources());
        }
        else if (effect is EMResourcesUpdate) {
            setResources(((EMResourcesUpdate)effect).whiteAssets, ((EMResourcesUpdate)effect).blackAssets);
        }
        else if (effect is EMCardSacrificed) {
            // Only a sacrifice by the player's own colour uses up the sacrifice for this turn.
            sacrificed |= info != null && ((EMCardSacrificed)effect).color == info.color;
            pause = pace.Pause(0.4f, 0.2f);
        }
        else if (effect is EMSummonUnit) {
            summon(((EMSummonUnit)effect).target, ((EMSummonUnit)effect).card);
            pause = pace.Pause(0.4f, 0.2f);
        }
        else if (effect is EMMoveUnit) {
            Tile from = getTile(((EMMoveUnit)effect).from), to = getTile(((EMMoveUnit)effect).to);
            if (from != null && to != null && from.unit != null) {
                to.unit = from.unit;
                from.unit = null;
                // The unit's object moves under the new tile's object and keeps its local place.
                to.unit.transform.SetParent(to.getReference().transform, false);
            }
            pause = pace.Pause(0.4f, 0.2f);
        }
        else if (effect is EMUnsummonUnit || effect is EMRemoveUnit) {
            removeUnit(effect is EMRemoveUnit ? ((EMRemoveUnit)effect).tile : ((EMUnsummonUnit)effect).target);
            pause = pace.Pause(0.3f, 0.15f);
        }
        else if (effect is EMStatsUpdate) {
            EMStatsUpdate stats = (EMStatsUpdate)effect;
            Unit unit = getUnit(stats.target);
            if (unit != null) {
                unit.ap = stats.ap;
                unit.ac = stats.ac;
                unit.hp = stats.hp;
            }
        }
        else if (effect is EMUnitAttackTile || effect is EMUnitAttackIdol || effect is EMSiegeAttackTiles) {
            TilePosition source = effect is EMUnitAttackTile ? ((EMUnitAttackTile)effect).source
                : effect is EMUnitAttackIdol ? ((EMUnitAttackIdol)effect).attacker : ((EMSiegeAttackTiles)effect).source;
            Unit attacker = getUnit(source);
            // If no unit is found at the source, the branch falls through and the effect ends at
            // once with a pause of 0.
            if (attacker != null) {
                // The attack stays current until the unit is done with it.
                currentAttacker = attacker;
                attacker.attack(this);
                return;
            }
        }
        else if (effect is EMDamageUnit || effect is EMHealUnit) {
            TilePosition target = effect is EMDamageUnit ? ((EMDamageUnit)effect).targetTile : ((EMHealUnit)effect).target;
            Unit unit = getUnit(target);
            if (unit != null) {
                unit.hp = effect is EMDamageUnit ? ((EMDamageUnit)effect).hp : ((EMHealUnit)effect).hp;
            }
            pause = pace.Pause(0.3f, 0.15f);
        }
        else if (effect is EMDamageIdol || effect is EMIdolUpdate || effect is EMHealIdol) {
            battleUI.SetIdol(effect is EMDamageIdol ? ((EMDamageIdol)effect).idol
                : effect is EMIdolUpdate ? ((EMIdolUpdate)effect).idol : ((EMHealIdol)effect).idol);
            pause = pace.Pause(0.3f, 0.15f);
        }
        else if (effect is EMDelay) {
            pause = DelaySeconds((EMDelay)effect);
        }
        else if (effect is EMEndGame) {
            gameOver = true;
            winner = ((EMEndGame)effect).winner;
            deselect();
        }
        // A pause of 0, as for hand, resource and stats updates, ends the effect here.
        effectDoneIn(effect, pause);
    }

    /// <summary>The effect, if it still runs, ends after the given seconds on the battle's clock.</summary>
    public void effectDoneIn(EffectMessage effect, float seconds) {
        // A late call for an effect that has already ended or been replaced does nothing.
        if (current != effect) {
            return;
        }
        if (seconds <= 0f) {
            EndCurrent();
        }
        else {
            // Example: with now at 10 and seconds at 0.4, the effect ends on the first frame where
            // now ≥ 10.4.
            currentDoneAt = now + seconds;
        }
    }

    public void EndCurrent() {
        current = null;
        currentAttacker = null;
        currentDoneAt = float.PositiveInfinity;
    }

    /// <summary>The moment a unit's attack strikes.</summary>
    public void unitHit(Unit unit) {
        pace.OnUnitHit(unit);
    }

    public void unitAttackDone(Unit unit) {
        // The pace driver has the first say. Only if it does not take the unit, and the unit is
        // the current effect's attacker, does current end.
        if (!pace.OnUnitEffectDone(unit) && unit == currentAttacker) {
            EndCurrent();
        }
    }

    /// <summary>
    /// Returns the Unit as an object, or null, for the pace driver.
    /// </summary>
    public object UnitAt(TilePosition tile) {
        return getUnit(tile);
    }

    public void Abandon(object unit) {
        ((Unit)unit).stopAttack();
    }

    /// <summary>
    /// Sets the target's hp directly; no attack is played for it.
    /// </summary>
    public void PlayFakeHit(EMDamageUnit damage) {
        Unit unit = getUnit(damage.targetTile);
        if (unit != null) {
            unit.hp = damage.hp;
        }
    }

    public float DelaySeconds(EMDelay delay) {
        return delay.seconds;
    }

    public void SetClockSpeed(float speed) {
        clockSpeed = speed;
    }

    public void cameraShake(float amount) {
        shake = Mathf.Max(shake, amount);
    }

    public void effectAnimDone(EffectPlayer effect, bool loop) {
        if (!loop) {
            // Looping players stay until something else removes them.
            Destroy(effect.gameObject);
        }
    }

    public void locator(EffectPlayer effect, Irrelevant.Assets.AnimLocator loc) {
    }

    // ------------------------------------------------------------------ board

    public Tile getTile(TilePosition position) {
        Tile tile;
        // Returns null for a null position or a position off the board.
        return position != null && tiles.TryGetValue(position, out tile) ? tile : null;
    }

    public Unit getUnit(TilePosition position) {
        Tile tile = getTile(position);
        return tile == null ? null : tile.unit;
    }

    private Unit summon(TilePosition position, Card card) {
        Tile tile = getTile(position);
        if (tile == null || card == null) {
            return null;
        }
        // Summoning onto a taken tile replaces the unit already there.
        removeUnit(position);
        GameObject body = new GameObject("Unit");
        body.transform.SetParent(tile.getReference().transform, false);
        Unit unit = body.AddComponent<Unit>();
        unit.card = card;
        CardType type = card.getCardType();
        if (type != null) {
            // The picture is loaded only for card types that ShippedUnitSprites names one for.
            // Otherwise sprite stays null.
            string sprite = ShippedUnitSprites.For(type.name);
            unit.sprite = sprite == null ? null : ResourceManager.LoadTexture(sprite);
            unit.ap = type.ap;
            unit.ac = type.ac;
            unit.hp = type.hp;
        }
        return tile.unit = unit;
    }

    private void removeUnit(TilePosition position) {
        Tile tile = getTile(position);
        if (tile != null && tile.unit != null) {
            Destroy(tile.unit.gameObject);
            tile.unit = null;
        }
    }

    private void setResources(PlayerAssets white, PlayerAssets black) {
        // The player's own side is drawn on the left: white on the left unless the player is
        // black, and white also on the left before any GameInfo.
        bool whiteLeft = info == null || info.color != TileColor.black;
        PlayerAssets left = whiteLeft ? white : black, right = whiteLeft ? black : white;
        battleUI.SetResources(left == null ? null : left.getResources(), right == null ? null : right.getResources());
        if (left != null) {
            handManager.UpdateEnabled(battleUI.GetLeftPlayerResources());
        }
    }

    // ---------------------------------------------------------------- actions

    private void cardClicked(CardView card, int mouseButton) {
        // Every click drops the previous selection first. OnGUI passes button 1 for a click on the
        // selected card, so a second click lets it go.
        deselect();
        // The left button picks the card and asks the server what it may do; any other lets it go.
        if (mouseButton != 0 || card == null || !myTurn) {
            return;
        }
        handManager.Select(card);
        App.Communicator.send(new PlayCardInfoMessage(card.getCardInfo().getId()));
    }

    private void deselect() {
        handManager.Select(null);
        tileSelector.Clear();
        cardInfo = null;
        subState = SubState.Normal;
    }

    public void tileClicked(Tile tile) {
        // pick returns false for a tile that is not on offer, and the click is then ignored.
        if (subState != SubState.SelectTiles || tile == null || !tileSelector.pick(tile.position)) {
            return;
        }
        if (tileSelector.hasPickedAll()) {
            confirmPlayCard(handManager.GetSelectedCard());
        }
    }

    /// <summary>Plays the card on the tiles picked for it; what it costs is taken off the shown resources at once.</summary>
    public void confirmPlayCard(CardView card) {
        if (card == null || !myTurn) {
            return;
        }
        // A set of tiles that offers none leaves the card nothing to be played on.
        if (!tileSelector.hasPickedAll()) {
            deselect();
            return;
        }
        CardType type = card.getCardType();
        ResourceGroup pool = battleUI.GetLeftPlayerResources();
        // The deduction only shows on screen. The next resources update from the server replaces
        // it through setResources.
        if (type != null && GenericCostRule.CanAfford(pool, type.getResource(), type.getCost(), type.costGeneric)) {
            GenericCostRule.Pay(pool, type.getResource(), type.getCost(), type.costGeneric);
            handManager.UpdateEnabled(pool);
        }
        App.Communicator.send(new PlayCardMessage(card.getCardInfo().getId(), tileSelector.getPicked()));
        deselect();
    }

    public void sacrificeCard(CardView card, ResourceType resource) {
        if (card == null || !canSacrifice(resource)) {
            return;
        }
        App.Communicator.send(new SacrificeCardMessage(card.getCardInfo().getId(), resource));
        // Set at once, so a second sacrifice cannot be sent before the server's EMCardSacrificed
        // is shown.
        sacrificed = true;
        deselect();
    }

    public void sacrifice(ResourceType type) {
        sacrificeCard(handManager.GetSelectedCard(), type);
    }

    public bool canSacrifice(ResourceType type) {
        // Requires the player's turn, no sacrifice yet this turn, at least one card in hand, and a
        // real resource or CARDS.
        return myTurn && !sacrificed && handManager.GetCardViewsInHand().Count > 0 && (type.isResource() || type == ResourceType.CARDS);
    }

    public List<ResourceType> getSacrificable(List<ResourceType> available) {
        return available.FindAll(canSacrifice);
    }

    /// <summary>A click on a resource converts one of it to a wild.</summary>
    public void resourceClicked(ResourceType resource) {
        if (myTurn && resource.isResource()) {
            App.Communicator.send(new ConvertToWildMessage(resource));
        }
    }

    public bool allowEndTurn() {
        return myTurn && !endTurnSent;
    }

    public EndTurnPress endturnPressed() {
        // Only an EndTurn result ends the turn here. Any other result is returned for the caller
        // to act on.
        EndTurnPress press = reminder.Press(
            new SacrificeChance(true, myTurn, handManager.GetCardViewsInHand().Count, canSacrifice(ResourceType.CARDS)), turn, RealNow);
        if (press == EndTurnPress.EndTurn) {
            endTurn();
        }
        return press;
    }

    private void endTurn() {
        deselect();
        // Blocks allowEndTurn and the bot until the next TurnBegin clears it.
        endTurnSent = true;
        battleUI.bank.TurnEnded(RealNow);
        App.Communicator.send(new EndPhaseMessage());
    }

    /// <summary>Leaves the battle that is over, or the watched game, back to the road or to the lobby.</summary>
    private void leave() {
        // A game on the road goes back there; otherwise the client joins the lobby again.
        App.Communicator.send(mode == GameMode.Spectate ? new SpectateLeaveGameMessage() : (Message)new LeaveGameMessage());
        BattleLauncher.instance.backToLobbyServer();
        if (!CampaignHooks.ReturnToRoad(gameType)) {
            App.Communicator.joinLobby(true);
        }
    }

    // -------------------------------------------------------------------- GUI

    private static string nameOf(Card card) {
        // A card that is not valid is shown by its type number.
        return card.isValid() ? card.getName() : "Card " + card.getType();
    }

    private void OnGUI() {
        // When gameOver is true, no status text is passed.
        battleUI.Draw(gameOver ? null : info == null ? "Joining the battle..." : mode == GameMode.Spectate ? "Watching" : myTurn ? "Your turn" : "Opponent's turn");
        CampaignHooks.DrawInBattle(gameType, !gameOver);
        GUIStyle button = GUI.skin.button;
        if (gameOver) {
            // A spectator sees the winning colour. A player sees Victory only when the winner is
            // their own colour.
            GUI.Label(new Rect(Screen.width * 0.4f, Screen.height * 0.4f, Screen.width * 0.2f, 40f),
                mode == GameMode.Spectate ? winner + " wins" : info != null && winner == info.color ? "Victory" : "Defeat", GUI.skin.label);
            if (GUI.Button(new Rect(Screen.width * 0.45f, Screen.height * 0.5f, Screen.width * 0.1f, 32f), "Leave", button)) {
                leave();
            }
            return;
        }
        // Surrender only sends the request; the end of the game comes back as an EMEndGame effect.
        if (info != null && GUI.Button(new Rect(Screen.width - 130f, Screen.height * 0.9f, 120f, 30f), mode == GameMode.Spectate ? "Leave" : "Surrender", button)) {
            if (mode == GameMode.Spectate) {
                leave();
            }
            else {
                App.Communicator.send(new SurrenderMessage());
            }
        }
        foreach (Tile tile in tiles.Values) {
            if (tile.unit != null) {
                Vector3 at = tile.getReference().transform.localPosition;
                // Example: a unit on white row 2, column 0 (x = -1.2, z = -2) is labelled at 0.5 ×
                // width - 182 across and 0.3 × height + 120 down.
                GUI.Label(new Rect(Screen.width * 0.5f + at.x * 110f - 50f, Screen.height * 0.3f - at.z * 60f, 100f, 40f),
                    nameOf(tile.unit.card) + " " + tile.unit.ap + "/" + tile.unit.ac + "/" + tile.unit.hp, GUI.skin.label);
            }
        }
        List<CardView> hand = handManager.GetCardViewsInHand();
        CardView selected = handManager.GetSelectedCard();
        // Example: with 5 cards, the width is Screen.width / 7; each button is this wide less a
        // gap of 8.
        float width = Screen.width / Mathf.Max(7f, hand.Count + 1f);
        for (int i = 0; i < hand.Count; i++) {
            if (GUI.Button(new Rect(10f + i * width, Screen.height - 60f, width - 8f, 50f), nameOf(hand[i].getCardInfo()), button)) {
                cardClicked(hand[i], hand[i] == selected ? 1 : 0);
            }
        }
        float y = Screen.height - 100f;
        // Play appears only for a card that needs no tiles, since any offered tiles would have
        // moved subState to SelectTiles.
        if (selected != null && subState == SubState.Normal) {
            float x = 10f;
            if (cardInfo != null && cardInfo.hasEnoughResources && GUI.Button(new Rect(x, y, 100f, 30f), "Play", button)) {
                confirmPlayCard(selected);
            }
            foreach (ResourceType resource in getSacrificable(new List<ResourceType>(Sacrifices))) {
                x += 110f;
                if (GUI.Button(new Rect(x, y, 100f, 30f), "Sacrifice for " + resource, button)) {
                    sacrifice(resource);
                }
            }
        }
        else if (subState == SubState.SelectTiles) {
            // Offers the tiles of the set being chosen from; a click goes through tileClicked like
            // a click on the board.
            TilePosition[] choices = tileSelector.getChoiceTiles();
            for (int i = 0; i < choices.Length; i++) {
                if (GUI.Button(new Rect(10f + i * 90f, y, 80f, 30f), choices[i].position, button)) {
                    tileClicked(getTile(choices[i]));
                }
            }
        }
    }
}
