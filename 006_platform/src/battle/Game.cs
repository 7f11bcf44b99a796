/*
 * Adapts a gameplay core game to the platform. The constructor builds the core, wraps its two
 * players, sets the clock and connection check, and subscribes to core events so effects,
 * per-profile updates and actions reach the platform's posting services. It also registers itself
 * as the core's Platform, so core callbacks made through IGamePlatform come back here and are
 * passed on to event producers, spectating and phase handling. Most public methods read from or
 * delegate to the core. PlayerFor maps core players back to their wrappers. Clone copies the core
 * and builds new wrappers around the same profiles.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Linq;
using battle.ai.profile;
using battle.phase;
using battle.update;
using battle.util;
using @event;
using platform.message;
using platform.message.battle;
using platform.model.entity;
using platform.service;
using platform.service.spectate;
using platform.util;
using CallersBane.Gameplay;
using Core = CallersBane.Gameplay;
using Message = platform.message.Message;
using Robot = battle.ai.profile.Robot;
using Update = CallersBane.Gameplay.Update;

namespace battle;

public class Game : IGamePlatform
{
    public readonly GameType type;
    readonly Player whitePlayer, blackPlayer;
    readonly Core.Game _core;
    readonly long created;
    readonly long gameId;

    /// <summary>
    /// Profiles that called Join; the hash set ignores repeated joins of the same profile.
    /// </summary>
    readonly java.util.JavaHashSet<Profile> joined = new java.util.JavaHashSet<Profile>();
    readonly SpectatePermission spectatePermission;

    public Game(GameSetupPipe setupPipe, Profile whiteProfile, Profile blackProfile, GameType type, long gameId,
        SpectatePermission spectatePermission)
    {
        // The core must exist before the Player wrappers, because they are built from _core.White
        // and _core.Black.
        _core = new Core.Game(setupPipe, type.ToGameplay(), gameId);
        whitePlayer = new Player(this, _core.White, whiteProfile);
        blackPlayer = new Player(this, _core.Black, blackProfile);
        this.type = type;
        this.gameId = gameId;
        this.spectatePermission = spectatePermission;
        created = java.lang.JavaSystem.CurrentTimeMillis();

        // Lets Of() and the core's IGamePlatform callbacks find this wrapper from the core game.
        _core.Platform = this;
        _core.Timers.Clock = JavaGameClock.Instance;

        // The core asks about its own player objects, so each one is mapped to its wrapper's
        // profile before UserRegistry is checked.
        _core.IsConnected = p => UserRegistry.IsConnected(PlayerFor(p).profile);
        // End setups stay enabled if at least one side is not a system profile; two system
        // profiles give false.
        _core.EndSetupsEnabled = !whiteProfile.IsSystemProfile() || !blackProfile.IsSystemProfile();

        _core.EffectsPosted += effects =>
        {
            // The effects are placed in a new List before posting.
            EffectsPoster.PostToPlayers(this, new List<Effect>(effects));
        };
        _core.MessagePosted += (int profileId, Update update) =>
        {
            // The update is sent only to the profile whose id the core supplied, found through
            // PlayerFor(int).
            GamePhase.Post(this, new GameplayUpdate(update), PlayerFor(profileId).profile);
        };
        _core.ActionHandling += action =>
        {
            SpectateService.Post(this, action);
        };

        // A non-robot profile makes the cast null, so AttachRobots gets null for that side.
        Robot robot1 = whiteProfile as Robot;
        Robot robot2 = blackProfile as Robot;
        if (robot1 != null) robot1.SetGame(this);
        if (robot2 != null) robot2.SetGame(this);
        _core.AttachRobots(robot1?.CoreRobot(), robot2?.CoreRobot());
    }

    /// <summary>
    /// Used only by Clone. Unlike the public constructor, it sets only Platform on the copied core,
    /// and it carries over the joined set profile by profile.
    /// </summary>
    Game(Game original, Core.Game copy)
    {
        _core = copy;
        whitePlayer = new Player(this, copy.White, original.whitePlayer.profile);
        blackPlayer = new Player(this, copy.Black, original.blackPlayer.profile);
        type = original.type;
        gameId = original.gameId;
        spectatePermission = original.spectatePermission;
        created = original.created;
        foreach (var profile in original.joined)
            joined.Add(profile);
        _core.Platform = this;
    }

    public static Game Of(Core.Game game)
    {
        // Returns null when the game is null or its Platform is not a battle Game.
        return game?.Platform as Game;
    }

    public Core.Game Core => _core;

    public void Start()
    {
        _core.Start();
    }

    public Player[] Players()
    {
        return new Player[]
        {
            whitePlayer, blackPlayer
        };
    }

    public Profile[] Profiles()
    {
        return new Profile[] { whitePlayer.profile, blackPlayer.profile };
    }

    public Player PlayerFor(PlayerColor color)
    {
        return color == PlayerColor.WHITE ? WhitePlayer() : BlackPlayer();
    }

    public Player PlayerFor(Core.Player player)
    {
        // Matching is by reference, so any other core player, or null, gives null.
        if (ReferenceEquals(player, _core.White)) return whitePlayer;
        if (ReferenceEquals(player, _core.Black)) return blackPlayer;
        return null;
    }

    Player PlayerFor(int profileId)
    {
        // Every id other than White's maps to black, including unknown ids: with White's id 5, id
        // 7 returns blackPlayer.
        if (_core.White.ProfileId != profileId) return blackPlayer;
        return whitePlayer;
    }

    public Player ActivePlayer()
    {
        return PlayerFor(_core.ActivePlayer);
    }

    public Player PassivePlayer()
    {
        return PlayerFor(_core.PassivePlayer);
    }

    public Player WhitePlayer()
    {
        return whitePlayer;
    }

    public Player BlackPlayer()
    {
        return blackPlayer;
    }

    public List<Unit> AllUnits()
    {
        return _core.AllUnits();
    }

    public TileSet Occupied()
    {
        return _core.Occupied();
    }

    public TileSet AllTiles()
    {
        return _core.AllTiles();
    }

    public UnitFilter UnitFilter()
    {
        return _core.UnitFilter();
    }

    public GamePhase StateHandler()
    {
        // Returns null when the core has no state handler.
        return _core.HasStateHandler ? GamePhase.Of(this) : null;
    }

    public RulesEngine RulesEngine()
    {
        return _core.Rules;
    }

    public void CheckGameOver()
    {
        _core.CheckGameOver();
    }

    public bool IsGameOver()
    {
        return _core.IsGameOver;
    }

    public bool IsSurrender()
    {
        return _core.IsSurrender;
    }

    public Player Winner()
    {
        return PlayerFor(_core.Winner);
    }

    public Player Loser()
    {
        return PlayerFor(_core.Loser);
    }

    public long GameId()
    {
        return gameId;
    }

    public GameType GetGameType()
    {
        return type;
    }

    public bool IsSimulation()
    {
        return _core.IsSimulation;
    }

    public bool IsSpectateClone()
    {
        return _core.IsSpectateClone;
    }

    public void SetSpectateClone()
    {
        _core.SetSpectateClone();
    }

    public List<SiftRule> SiftRules()
    {
        return _core.SiftRules;
    }

    public Game Clone()
    {
        return new Game(this, _core.Clone());
    }

    public long LastStateChange()
    {
        // Falls back to the creation time until the core reports a later change.
        return Math.Max(_core.LastStateChange(), created);
    }

    public void IncMessageId()
    {
        _core.IncMessageId();
    }

    public int MessageId()
    {
        return _core.MessageId();
    }

    public GameSetupPipe SetupPipe()
    {
        return _core.SetupPipe();
    }

    public int GetTurn()
    {
        return _core.Turn;
    }

    public SpectatePermission GetSpectatePermission()
    {
        return spectatePermission;
    }

    public JavaRandom Random()
    {
        return _core.Random;
    }

    public JavaRandom SimulationRandom()
    {
        return _core.SimulationRandom;
    }

    public Phase Phase()
    {
        return _core.CurrentPhase;
    }

    bool HasActiveSiftRuleFor(Player player)
    {
        // Only the first sift rule counts, and it is active only when it belongs to this player's
        // core player.
        return _core.SiftRules.Count != 0 && ReferenceEquals(_core.SiftRules[0].Player(), player.Core);
    }

    /// <summary>
    /// Always holds the player's own hand view, plus a second view of the sift cards while that
    /// player's sift rule is active.
    /// </summary>
    public List<Message> GetHandViews(Player player)
    {
        var list = new List<Message>();
        list.Add(new HandView(player));
        if (HasActiveSiftRuleFor(player)) list.Add(new HandView(_core.SiftRules[0]));
        return list;
    }

    internal List<Card> SiftCards(Player player)
    {
        // Returns an empty list rather than null when no sift applies to this player.
        if (!HasActiveSiftRuleFor(player)) return new List<Card>();
        return _core.SiftRules[0].GetCards();
    }

    public void Join(Profile profile)
    {
        joined.Add(profile);
    }

    public System.Collections.Generic.ICollection<Profile> Joined()
    {
        // Returns the live set, so later joins show up in the collection already returned.
        return joined;
    }

    public BattleEventSystem EventSystem()
    {
        return _core.EventSystem;
    }

    public override string ToString()
    {
        return "Game#" + gameId;
    }

    #region IGamePlatform Implementation

    void IGamePlatform.CreateSpectate(Core.Game game)
    {
        SpectateService.Create(this);
    }

    void IGamePlatform.GameStart(Core.Game game)
    {
        EventProducer.GameStart(this);
    }

    void IGamePlatform.InitGameState(Core.Game game)
    {
        // The same GameState object is posted to both profiles and then written to the game log.
        var gameState = new GameState(this);
        MessageCenter.Post(gameState, Profiles());
        GameLog.WriteGameState(this, gameState);
    }

    void IGamePlatform.InitActiveResources(Core.Game game)
    {
        // Each player is sent the resources of their own deck only.
        foreach (var p in Players())
            GamePhase.Post(this, new ActiveResources(p.deck), p.profile);
    }

    void IGamePlatform.BeginTurn(Core.Game game, long nowMillis)
    {
        EventProducer.BeginTurn(this);
    }

    void IGamePlatform.EndTurn(Core.Game game, long timePassed)
    {
        EventProducer.EndTurn(this, timePassed);
    }

    void IGamePlatform.CardPlayed(Core.Game game, Card card)
    {
        EventProducer.CardPlayed(this, card);
    }

    void IGamePlatform.ActivateAbility(Core.Game game, AbilityRule ability)
    {
        EventProducer.ActivateAbility(this, ability);
    }

    void IGamePlatform.SacrificeFor(Core.Game game, Card card, SacrificeType sacrificeType)
    {
        EventProducer.SacrificeFor(this, card, sacrificeType);
    }

    void IGamePlatform.CardDrawn(Core.Game game, Core.Player player, Card card)
    {
        EventProducer.CardDrawn(this, PlayerFor(player), card);
    }

    void IGamePlatform.Mulligan(Core.Game game, Core.Player player)
    {
        EventProducer.Mulligan(this, PlayerFor(player));
    }

    void IGamePlatform.CreateUnit(Core.Game game, Unit unit)
    {
        EventProducer.CreateUnit(this, unit);
    }

    void IGamePlatform.ProduceEffects(Core.Game game, List<Effect> effects)
    {
        EffectsEventProducer.Produce(this, effects);
    }

    void IGamePlatform.SpectatePost(Core.Game game, List<Effect> effects)
    {
        SpectateService.Post(this, effects);
    }

    void IGamePlatform.EndGame(Core.Game game, Rewards rewards, bool sendEffects)
    {
        EndGamePhase.OnBegin(this, rewards, sendEffects);
    }

    #endregion

    /// <summary>
    /// Names must match the core enum's names, because GameTypeExtensions converts by name, and the
    /// MP_ prefix is what marks a type as multiplayer.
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
}
