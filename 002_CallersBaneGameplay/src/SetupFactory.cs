/*
 * Turns parsed setup functions into Setup objects by switching on the function name and reading
 * positional arguments through Function's typed accessors. Names that SetupMap later reads as raw
 * functions (gold, starts, title and so on) return null, as does "nop". Any other unknown name
 * throws. Setups that need card data receive the shared CardDatabase, and setups that need outside
 * state receive the ISetupServices. Unit-modifier wrappers such as firstUnitsOf call back into
 * Create for a nested function.
 */
using System;
using System.Globalization;
using System.Linq;

namespace CallersBane.Gameplay {
  public class SetupFactory {
    private readonly CardDatabase cards;
    private readonly ISetupServices services;

    public SetupFactory(CardDatabase cards, ISetupServices services = null) {
      this.cards = cards;
      // A null services argument falls back to NoSetupServices.Instance, so every setup built here
      // gets a non-null services object.
      this.services = services ?? NoSetupServices.Instance;
    }

    public Setup Create(Function f) {
      switch (f.Name) {
      // These names yield no Setup; SetupMap skips null results and reads these functions directly
      // by name through GetOneFunction.
      case "gold": return null;
      case "cardReward": return null;
      case "starts": return null;
      case "chooseDifficulty": return null;
      case "towerLevel": case "labEntry": case "dailySeed": case "title": return null;
      case "customGameId": return null;
      case "flavor": return null;
      case "background": return null;
      case "ai": {
        // The AI display name is an optional second argument that defaults to null.
        string name = f.ArgAsString(1, null);
        // A name containing a censored word is replaced with null rather than rejected.
        if (name != null && ChatCensor.IsCensored(name))
          name = null;
        return new AiProfileSetup(GetRobotDifficulty(f.ArgAsString(0)), name);
      }
      case "difficulty": {
        var difficulty = GetRobotDifficulty(f.ArgAsString(0));
        // For example "hard" maps to HARD, which is lowercased to "hard AI", capitalized, and
        // prefixed to give "Custom Hard AI". NONE gets the fixed name "Passive AI".
        string name = difficulty == AiDifficulty.NONE ? "Passive AI" :
            "Custom " + Capitalize(difficulty.ToString().ToLowerInvariant() + " AI");
        return new AiProfileSetup(difficulty, name);
      }
      case "tutorialPlayer":
        return new TutorialPlayerSetup(f.ArgAsInt(0), f.RestAsStringList(1), cards);
      case "wildPlayer":
        return new WildPlayerSetup(f.ArgAsTarget(0));
      case "avatar":
        return new CodedAvatarSetup(
            f.ArgAsTarget(0), f.ArgAsInt(1), f.ArgAsInt(2), f.ArgAsInt(3), f.ArgAsInt(4), f.ArgAsInt(5));
      case "outfit":
        return new OutfitAvatarSetup(f.ArgAsTarget(0), f.ArgAsString(1), services);
      // The single idol type argument is copied into all five idol slots, whereas idolTypes reads
      // five separate values.
      case "idolType": { short t = f.ArgAsShort(1); return new CodedIdolTypeSetup(f.ArgAsTarget(0), t, t, t, t, t); }
      case "idolTypes":
        return new CodedIdolTypeSetup(
            f.ArgAsTarget(0), f.ArgAsShort(1), f.ArgAsShort(2), f.ArgAsShort(3), f.ArgAsShort(4), f.ArgAsShort(5));
      case "deck":
        return new CustomDeckSetup(f.ArgAsTarget(0), f.RestAsShortList(1), cards);
      case "randomCards":
        return new RandomCardsSetup(f.ArgAsTarget(0), f.ArgAsInt(1), cards);
      case "chooseDeck":
        return new DefaultDeckSetup(f.ArgAsTarget(0), services);
      case "borrowDeck":
        return new BorrowDeckSetup(f.ArgAsTarget(0), f.ArgAsString(1), f.ArgAsString(2), services);
      case "borrowLabDeck":
        return new BorrowLabDeckSetup(f.ArgAsTarget(0), services);
      case "limitedDeck":
        return new LimitedDeckSetup(f.ArgAsTarget(0), services);
      case "tournamentDeck":
        return new TournamentDeckSetup(f.ArgAsTarget(0), services);
      case "ecClearAll":
        return new ClearAllEndCondition(f.ArgAsTarget(0));
      case "ecKillUnit":
        return new DestroyUnitEndCondition(f.ArgAsTarget(0), f.ArgAsInt(1), f.ArgAsInt(2));
      case "ecTurns":
        return new TurnEndCondition(f.ArgAsTarget(0), f.ArgAsInt(1));
      case "ecSurvive":
        return new SurviveToRoundCondition(f.ArgAsTarget(0), f.ArgAsInt(1));
      case "ecDestroyIdols":
        return new DestroyIdolsEndCondition(f.ArgAsTarget(0), f.ArgAsInt(1));
      case "timer":
        return new RoundTimerSetup(f.ArgAsInt(0));
      case "noTimer":
        // int.MaxValue is used as the round length so that the timer effectively never runs out.
        return new RoundTimerSetup(int.MaxValue);
      case "gameTimer":
        return new GameTimerSetup(f.ArgAsInt(0));
      case "accumulationTimer":
        return new FischerTimerSetup(f.ArgAsInt(0), f.ArgAsInt(1));
      case "bankTimer":
        return new BankTimerSetup(f.ArgAsInt(0), f.ArgAsInt(1));
      case "bronsteinTimer":
        return new BronsteinTimerSetup(f.ArgAsInt(0), f.ArgAsInt(1));
      case "byoyomiTimer":
        return new ByoYomiTimerSetup(f.ArgAsInt(0), f.ArgAsInt(1));
      case "hourglassTimer":
        return new HourglassTimerSetup(f.ArgAsInt(0));
      case "ruleSetting":
        // The setting is identified by name only and has an empty description, unlike "hide",
        // which supplies display text.
        return new CustomSetting(f.ArgAsString(0), "");
      case "limitlessWild":
        return new LimitlessWild();
      case "noWildSacrifice":
        return new NoWildSacrifice();
      case "mustComplete": // name uid
        return new MustCompleteGamePrecondition(f.ArgAsString(0), f.ArgAsString(1), services);
      case "nextGame": // name uid
        return new AuthorLevelNextGameSetup(f.ArgAsString(0), f.ArgAsString(1), services);
      case "bet":
        return new BetSetup(f.ArgAsInt(0), services);
      case "hide":
        return new CustomSetting("isHidden", "- This custom game is hidden!\n");
      case "unit": {
        // The argument count selects the overload: 4 arguments build a plain unit, 7 arguments
        // build a modded unit with init and cooldown. Any other count throws.
        if (f.Args.Count == 4) // target name ats hp
          return new AddUnitSetup(f.ArgAsTarget(0), f.ArgAsString(1), f.ArgAsInt(2), f.ArgAsInt(3), cards);
        if (f.Args.Count == 7) // target modItem name ats hp init cd
          return new AddModUnitSetup(
              f.ArgAsTarget(0), f.ArgAsString(1), f.ArgAsInt(2), f.ArgAsInt(3), f.ArgAsInt(4), f.ArgAsInt(5),
              f.ArgAsInt(6), cards);
        throw new InvalidOperationException(
            "Function '" + f.Name + "': Wrong number of arguments (4 or 7 expected)");
      }
      case "boss": // target name ats hp init cd showCd
        return new BossSetup(
            f.ArgAsTarget(0), f.ArgAsString(1), f.ArgAsInt(2), f.ArgAsInt(3), f.ArgAsInt(4), f.ArgAsInt(5),
            f.ArgAsBool(6), cards);
      case "idol":
        return new IdolSetup(f.ArgAsTarget(0), f.ArgAsInt(1), f.ArgAsInt(2));
      case "idols":
        return new IdolsSetup(f.ArgAsTarget(0), f.ArgAsInt(1));
      case "idolHp":
        return new IdolHpSetup(f.ArgAsTarget(0), f.ArgAsInt(1), f.ArgAsInt(2));
      case "champion": // target champion init cd ats hp atk def thp
        return new ChampionSetup(
            f.ArgAsTarget(0), f.ArgAsString(1), f.ArgAsInt(2), f.ArgAsInt(3), f.ArgAsInt(4), f.ArgAsInt(5),
            f.ArgAsInt(6), f.ArgAsInt(7), f.ArgAsInt(8), cards);
      case "say": // target Hero "What's going on?"
        return new SaySetup(f.ArgAsTarget(0), f.RestAsStringList(1));
      case "nemesis":
        return new NemesisSetup(
            f.ArgAsTarget(0), f.ArgAsString(1), f.ArgAsInt(2), f.ArgAsInt(3), f.ArgAsInt(4), f.ArgAsInt(5),
            f.ArgAsInt(6), f.ArgAsInt(7), f.ArgAsInt(8), cards);
      case "legend":
        return new LegendSetup(
            f.ArgAsTarget(0), f.ArgAsString(1), f.ArgAsInt(2), f.ArgAsInt(3), f.ArgAsInt(4), f.ArgAsInt(5),
            f.ArgAsInt(6), f.ArgAsInt(7), f.ArgAsInt(8), cards);
      case "flood": // cardId
        // All ground effects share GroundSetup. Flood passes zeros for everything but the card id,
        // and fire and blessing use only the last numeric slot.
        return new GroundSetup("flood", f.ArgAsInt(0), 0, 0, 0);
      case "rockfall": // cardId durabilityReduction (+)ats/hp
        return new GroundSetup("rockfall", f.ArgAsInt(0), f.ArgAsInt(1), f.ArgAsInt(2), f.ArgAsInt(3));
      case "fire":
        return new GroundSetup("fire", f.ArgAsInt(0), 0, 0, f.ArgAsInt(1));
      case "blessing": // cardId (*)hpPower
        return new GroundSetup("blessing", f.ArgAsInt(0), 0, 0, f.ArgAsInt(1));
      case "resources": // seat (ResourceType)* amount
        // With two arguments no resource type is given. Otherwise the second argument is
        // uppercased and matched against the ResourceType names.
        if (f.Args.Count == 2) // seat amount
          return new ResourcesSetup(f.ArgAsTarget(0), f.ArgAsInt(1));
        return new ResourcesSetup(
            f.ArgAsTarget(0), ResourceTypeValueOf(f.ArgAsString(1).ToUpperInvariant()), f.ArgAsInt(2));
      case "adventureEnd":
        return new AdventureEndSetup(services);
      case "limitedEnd":
        return new LimitedEndSetup(services);
      case "tournamentEnd":
        return new TournamentEndSetup(f.ArgAsLong(0), f.ArgAsInt(1), f.ArgAsInt(2), services);
      case "campaignEnd":
        return new CampaignEndSetup(f.ArgAsLong(0), f.ArgAsInt(1), services);
      case "towerEnd":
        return new TowerEndSetup(services);
      case "labEnd":
        return new LabEndSetup(services);
      case "armor":
        // The seat target is turned into a UnitFilter that selects the units owned by that seat's
        // profile.
        return new ArmorSetup(f.ArgAsTarget(0).UnitFilter());
      case "spell":
        return new SpellAtMainBeginSetup(f.ArgAsTarget(0), f.ArgAsString(1), f.ArgAsInt(2), cards);
      case "buffUnitCreated": // target modItem
        return new BuffUnitCreatedSetup(f.ArgAsTarget(0), f.ArgAsString(1), cards);
      case "buffUnit": // target modItem maxTimes batchSize
        return new BuffUnitSetup(f.ArgAsTarget(0), f.ArgAsString(1), f.ArgAsInt(2), f.ArgAsInt(3), cards);
      case "playCard": { // target cardName mana manaPerRound (target)?
        // Four arguments play the card without a target. Any other count reads a fifth argument as
        // the card's target.
        if (f.Args.Count == 4)
          return new PlayCardSetup(f.ArgAsTarget(0), f.ArgAsString(1), f.ArgAsInt(2), f.ArgAsInt(3), cards);
        return new PlayCardSetup(f.ArgAsTarget(0), f.ArgAsString(1), f.ArgAsInt(2), f.ArgAsInt(3), f.ArgAsTarget(4), cards);
      }
      case "curse": // filter
        return new CurseSetup(f.ArgAsTarget(0).UnitFilter());
      case "haste":
        return new HasteSetup(f.ArgAsTarget(0).UnitFilter());
      case "modBaseCd":
        return new ModBaseCdSetup(f.ArgAsTarget(0).UnitFilter(), f.ArgAsInt(1));
      case "modCd":
        return new ModCdSetup(f.ArgAsTarget(0).UnitFilter(), f.ArgAsInt(1));
      case "addMove":
        return new AddMoveSetup(f.ArgAsTarget(0).UnitFilter(), f.ArgAsInt(1));
      case "nonCombatArmor":
        return new NonCombatArmorSetup(f.ArgAsTarget(0).UnitFilter());
      case "piercing":
        return new PiercingSetup(f.ArgAsTarget(0).UnitFilter());
      case "poisonImmunity":
        return new PoisonImmunitySetup(f.ArgAsTarget(0).UnitFilter());
      case "relentless":
        return new RelentlessSetup(f.ArgAsTarget(0).UnitFilter());
      case "slayer":
        return new SlayerSetup(f.ArgAsTarget(0).UnitFilter());
      case "spiky":
        return new SpikySetup(f.ArgAsTarget(0).UnitFilter());
      case "inspireAp":
        // The amount is optional and defaults to 1 when the second argument is absent.
        return new InspireApSetup(f.ArgAsTarget(0).UnitFilter(), OptionalInt(f, 1, 1));
      case "dominionAp":
        return new DominionApSetup(f.ArgAsTarget(0).UnitFilter());
      case "incAp":
        return new IncApSetup(f.ArgAsTarget(0).UnitFilter(), OptionalInt(f, 1, 1));
      case "incHp":
        return new IncHpSetup(f.ArgAsTarget(0).UnitFilter(), OptionalInt(f, 1, 1));
      case "firstUnitsOf": // target n cfaction setup
        // The fourth argument is itself a function, such as haste, that is built into the
        // UnitSetup applied to the first n matching units.
        return new FirstUnitsSetup(f.ArgAsTarget(0), f.ArgAsInt(1), f.ArgAsString(2), InnerUnitSetup(f, 3));
      case "unitsOf":
        // int.MaxValue as the count means every matching unit is affected.
        return new FirstUnitsSetup(f.ArgAsTarget(0), int.MaxValue, f.ArgAsString(1), InnerUnitSetup(f, 2));
      case "drawCards":
        return new DrawCardsSetup(f.ArgAsTarget(0), f.ArgAsInt(1));
      case "spellDraw":
        return new SpellDrawSetup(f.ArgAsTarget(0), f.ArgAsInt(1));
      case "reviveFirst":
        return new ReviveFirstSetup(f.ArgAsTarget(0));
      case "nop":
        return null;
      default:
        // The message names the function, and SetupMap rewraps it as an ArgumentException for the
        // user.
        throw new InvalidOperationException(
            "Function '" + f.Name + "': The setup couldn't be created.");
      }
    }

    private static int OptionalInt(Function f, int i, int def) {
      // Missing trailing arguments yield def. For example, incAp with only a target gives 1.
      return i >= f.Args.Count ? def : f.ArgAsInt(i);
    }

    /// <summary>
    /// Builds the nested setup for firstUnitsOf or unitsOf at argument i. It requires the inner
    /// function to name the same seat as the outer one and to produce a UnitSetup.
    /// </summary>
    private UnitSetup InnerUnitSetup(Function f, int i) {
      Function fun = f.ArgAsFunction(i);
      if (fun.ArgAsTarget(0) != f.ArgAsTarget(0))
        throw new InvalidOperationException("Function '" + f.Name + "': " + fun.Name + " must be for the same seat.");

      // This recursive Create call means a nested function can be any setup name, so the type
      // check below rejects setups that are not unit setups.
      var us = Create(fun) as UnitSetup;
      if (us == null)
        throw new InvalidOperationException("Function '" + f.Name + "': " + fun.Name
            + " is not a unit setup (armor, haste, incAp, ...).");
      return us;
    }

    private static ResourceType ResourceTypeValueOf(string name) {
      // The match is an exact, case-sensitive compare against each constant's ToString, which is
      // why the caller uppercases first.
      foreach (ResourceType cur in ResourceTypes.All) {
        if (cur.ToString() == name)
          return cur;
      }
      throw new ArgumentException("No enum constant battle.Resources.ResourceType." + name);
    }

    // static utilities ---------------------------------------------------

    public static AiDifficulty GetRobotDifficulty(string robotNameOrDifficulty) {
      string name = robotNameOrDifficulty.ToLowerInvariant();
      if (name.Contains("none")) return AiDifficulty.NONE;
      if (name.Contains("easy")) return AiDifficulty.EASY;
      if (name.Contains("medium")) return AiDifficulty.MEDIUM;
      if (name.Contains("hard")) return AiDifficulty.HARD;
      if (name.Contains("tutorial")) return AiDifficulty.TUTORIAL;
      return AiDifficulty.HARD;
    }

    private static string Capitalize(string s) {
      // A null or empty string is returned unchanged. Otherwise only the first character is
      // uppercased with the invariant culture.
      return string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0], CultureInfo.InvariantCulture) + s.Substring(1);
    }
  }
}
