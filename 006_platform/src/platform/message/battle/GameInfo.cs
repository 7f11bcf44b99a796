/*
 * Builds the description of a battle that a player receives. It holds both player names, the game
 * type and id, the receiving player's color, the timers, the phase, both avatars and idol setups,
 * the background, the custom rules, the idol kill reward, the tower reference and snapshots of
 * both boards' idols. The constructor that takes a game and a player does all the work. Handle
 * builds a fresh instance for the sender, and JoinBattle builds one while holding the game's lock.
 * The parameterless constructor sets only the port, the empty idol lists and the reward multiplier
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Gameplay;
using platform.message.types;
using platform.model.entity;
using platform.model.entity.avatar;
using platform.model.entity.battle;
using platform.model.entity.challanges;
using platform.model.entity.idol;
using platform.model.entity.vars;
using platform.service.friend;
using battle;
using platform.service;
using JavaSystem = java.lang.JavaSystem;
using Game = battle.Game;
using AvatarEntity = platform.model.entity.avatar.AvatarEntity;
using IdolSetupEntity = platform.model.entity.idol.IdolSetupEntity;
using GameUtil = battle.GameUtil;

namespace platform.message.battle {
  using Server = platform.model.entity.Server;
  public class GameInfo : GameMessage {
    private string white;
    private string black;
    private string gameType;
    private long gameId;
    private PlayerColor? color;
    private int roundTimerSeconds; // if timers are enabled, number of seconds left in the current round
    private GamePhaseType? phase;
    private AvatarEntity whiteAvatar;
    private AvatarEntity blackAvatar;
    private IdolSetupEntity whiteIdolTypes;
    private IdolSetupEntity blackIdolTypes;
    private int rewardForIdolKill;
    private int port;
    private readonly List<Idol> whiteIdols;
    private readonly List<Idol> blackIdols;
    private int refId;
    public string background;
    private List<string> customSettings = new List<string>();
    /// <summary>
    /// This initializer runs for every instance before either constructor body, reading the
    /// configured server's Ip().
    /// </summary>
    string nodeId = Server.FindByConfigId().Ip();

    /// <summary>
    /// -1 marks these timer values as unset. They stay -1 unless the round timer is active and both
    /// players have bank timers.
    /// </summary>
    int turnSeconds = -1;
    int whiteBankSeconds = -1;
    int blackBankSeconds = -1;
    float maxTierRewardMultiplier = 0.5f;
    float[] tierRewardMultiplierDelta; // trm by tier

    /// <summary>
    /// Leaves the game-specific fields unset; only the other constructor fills them.
    /// </summary>
    public GameInfo()
    {
      port             = Server.FindByConfigId().port;
      whiteIdols       = new List<Idol>();
      blackIdols       = new List<Idol>();
      maxTierRewardMultiplier  = 0.5f;
      tierRewardMultiplierDelta = global::battle.Player.TierRewardMultiplierDelta;
    }

    public GameInfo(Game g, global::battle.Player p)
    {
      port = Server.FindByConfigId().port;
      whiteIdols = new List<Idol>();
      blackIdols = new List<Idol>();
      maxTierRewardMultiplier = 0.5f;
      tierRewardMultiplierDelta = global::battle.Player.TierRewardMultiplierDelta;

      GameSetupPipe setupPipe = g.SetupPipe();

      Profile whiteProf = GameUtil.WhiteProfile(g);
      Profile blackProf = GameUtil.BlackProfile(g);

      white              = whiteProf.name;
      black              = blackProf.name;
      gameType           = g.type.ToString();
      gameId             = g.GameId();
      color              = p.board.Color;
      TurnTimer timer = g.SetupPipe().Timer(g.WhitePlayer().Core);
      // The round timer is read from the white player's timer. Single-player games that use the
      // default timer report -1, which skips the bank timer block below.
      roundTimerSeconds = g.GetGameType().IsSingleplayer() && timer is DefaultTimerSetup.DefaultTimer 
        ? -1 
        : timer.SecondsLeft();
      // Turn and bank seconds are filled only when the white timer and the black timer are both
      // BankTimer instances. If either is not, all three stay -1.
      if (roundTimerSeconds >= 0) {
        BankTimer wt = timer as BankTimer;
        if (wt != null) {
          BankTimer bt = setupPipe.Timer(g.BlackPlayer().Core) as BankTimer;
          if (bt != null) {
            turnSeconds = wt.TurnSeconds;
            whiteBankSeconds = wt.BankSeconds;
            blackBankSeconds = bt.BankSeconds;
          }
        }
      }

      phase = g.StateHandler().Phase();

      // ToEntity converts the gameplay-side avatar and idol setup into platform entities, and a
      // null input gives a null field.
      whiteAvatar  = ToEntity(setupPipe.GetAvatar(g.WhitePlayer().Core));
      blackAvatar  = ToEntity(setupPipe.GetAvatar(g.BlackPlayer().Core));

      whiteIdolTypes = ToEntity(setupPipe.GetIdols(g.WhitePlayer().Core));
      blackIdolTypes = ToEntity(setupPipe.GetIdols(g.BlackPlayer().Core));

      background       = setupPipe.GetSetupMap().GetBackground();
      foreach (CustomSetting setting in setupPipe.GetCustomSettings()) {
        customSettings.Add(setting.Rule);
      }

      // The reward depends on the receiving player's opponent: a robot pays the AI idol reward and
      // a human pays the multiplayer one. Tower-like games keep 0.
      global::battle.Player pl = GameUtil.OpponentFor(p);
      rewardForIdolKill = 0;
      if (!g.GetGameType().IsTowerLike()) {
        rewardForIdolKill = pl.IsRobot() ? Vars.RewardIdolAi() : Vars.RewardIdolMulti();
      }

      bool tourney = setupPipe.GetSetupMap().GetEndSetup() is TournamentEndSetup;
      // The reward is zeroed in three cases: an unranked multiplayer game outside a tournament
      // when this profile may not receive the multiplayer challenge reward, a tower-like game
      // whose tower this profile has completed, and any limited multiplayer game.
      if ((g.type == Game.GameType.MP_UNRANKED && !tourney &&
           !GameStat.MayReceiveMultiplayerChallengeReward(p.profile)) ||
          (g.type.IsTowerLike() && TowerUnlockEntity.IsCompleted(p.profile, setupPipe.GetTowerId())) ||
          (g.type == Game.GameType.MP_LIMITED)) {
        rewardForIdolKill = 0;
      }

      // Games with a campaign end setup also carry no idol kill reward, whatever the checks above
      // decided.
      if(setupPipe.GetSetupMap().GetEndSetup() is CampaignEndSetup) {
        rewardForIdolKill = 0;
      }

      refId = setupPipe.GetTowerId();

      // Each idol is stored through Snapshot(), not as the board's own Idol object.
      foreach (Idol i in g.WhitePlayer().board.Idols) {
        whiteIdols.Add(i.Snapshot());
      }

      foreach (Idol i in g.BlackPlayer().board.Idols) {
        blackIdols.Add(i.Snapshot());
      }
    }

    /// <summary>
    /// Copies the avatar's body parts one field at a time. The necklace is looked up by profile id
    /// through a new NecklaceLookup over a new TournamentStore on every call.
    /// </summary>
    static AvatarEntity ToEntity(CallersBane.Gameplay.AvatarEntity a)
    {
      if (a == null)
        return null;

      return new AvatarEntity {
        profileId  = a.ProfileId,
        head       = a.Head,
        body       = a.Body,
        leg        = a.Leg,
        armBack    = a.ArmBack,
        armFront   = a.ArmFront,
        necklace   = new CallersBane.Server.Tournament.NecklaceLookup(new CallersBane.Server.Tournament.TournamentStore()).Shown(a.ProfileId)
      };
    }

    static IdolSetupEntity ToEntity(CallersBane.Gameplay.IdolSetupEntity s)
    {
      if (s == null)
        return null;

      IdolSetupEntity entity = new IdolSetupEntity {profileId = s.ProfileId};
      // The setup type is converted by name: the gameplay enum's name is parsed into the platform
      // enum. Both enums must therefore share member names, or Enum.Parse throws
      // ArgumentException.
      entity.type = (IdolSetupEntity.IdolSetupType) Enum.Parse(typeof(IdolSetupEntity.IdolSetupType), s.Type.ToString());
      // Each idol type is cast to a nullable short to build the list that SetIdolTypes receives.
      entity.SetIdolTypes(new List<short?>(from t in s.IdolTypes select (short?) t));
      return entity;
    }

    public override Message Handle()
    {
      // Uses the game resolved in GameMessage.Init and the sender's own side of it, so each
      // requester gets its own color and reward.
      return new GameInfo(game, GameUtil.PlayerFor(game, sender));
    }
  }
}
