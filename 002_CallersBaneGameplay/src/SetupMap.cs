/*
 * Parses setup code into a list of functions and, at construction, turns each one into Setup
 * objects through SetupFactory. After that it answers queries in two ways. Typed getters filter
 * the built setups by type and optionally by seat, and GetOne allows at most one match, falling
 * back to a supplied default. Raw getters look up the first function with a given name and read
 * its arguments. Composite setups are flattened into their parts. Any failure while building a
 * setup surfaces as an ArgumentException that keeps the original message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay {
  public class SetupMap {
    private readonly List<Setup> setups = new List<Setup>();
    private readonly List<Function> functions;
    private readonly ISetupServices services;
    private readonly CardDatabase cards;

    public SetupMap(string setupCode, CardDatabase cards, ISetupServices services = null)
        : this(FunctionParserUtil.Parse(setupCode ?? ""), cards, services) {}

    private SetupMap(List<Function> functions, CardDatabase cards, ISetupServices services) {
      this.functions = functions;
      this.cards = cards;
      this.services = services ?? NoSetupServices.Instance;
      // The factory receives the already-resolved services, so the built setups and this map's own
      // defaults share one instance.
      var setupFactory = new SetupFactory(cards, this.services);
      foreach (var fun in functions) {
        try {
          var setup = setupFactory.Create(fun);
          // A null result comes from functions that are read raw, or from "nop".
          if (setup == null)
            continue;
          if (setup is ICompositeSetup composite)
            setups.AddRange(composite.Parts());
          else
            setups.Add(setup);
        } catch (Exception e) {
          // The input is user-provided, so wrap exceptions into a
          // user-friendly one.
          throw new ArgumentException(e.Message);
        }
      }
    }

    // Getters ---------------------------------------------------------

    public ProfileSetup GetProfileSetup(Target target) {
      return GetOne(target, (ProfileSetup)new DefaultProfileSetup());
    }

    public DeckSetup GetDeckSetup(Target target) {
      // Unlike GetOne, several deck setups for one seat are allowed. One is returned as is, two or
      // more are wrapped in DeckSetups, and none gives a DefaultDeckSetup for that seat.
      List<DeckSetup> l = Get<DeckSetup>(target);
      if (l.Count == 1)
        return l[0];
      if (l.Count >= 2)
        return new DeckSetups(l);
      return new DefaultDeckSetup(target, services);
    }

    public PlayerSetup GetPlayerSetup(Target target) {
      return GetOne(target, (PlayerSetup)new DefaultPlayerSetup());
    }

    public AvatarSetup GetAvatar(Target target) {
      return GetOne(target, (AvatarSetup)new DefaultAvatarSetup(services));
    }

    public IdolTypeSetup GetIdols(Target target) {
      return GetOne(target, (IdolTypeSetup)new DefaultIdolTypeSetup(services));
    }

    public BetSetup GetBet() {
      return GetOne(new BetSetup(0, services));
    }

    public TimerSetup GetTimerSetup() {
      return GetOne((TimerSetup)new DefaultTimerSetup());
    }

    public EndSetup GetEndSetup() {
      return GetOne((EndSetup)new DefaultEndSetup(services));
    }

    public NextGameSetup GetNextGameSetup() {
      return GetOne((NextGameSetup)new NoNextGameSetup());
    }

    public CustomGamePrecondition GetCustomGamePrecondition() {
      return GetOne((CustomGamePrecondition)new DefaultCustomGamePrecondition());
    }

    public bool RandomProfileStarts() {
      return GetOneFunction("starts") == null;
    }

    public AiDifficulty? GetDifficulty() {
      Function f = GetOneFunction("difficulty");
      return f == null ? (AiDifficulty?)null : SetupFactory.GetRobotDifficulty(f.ArgAsString(0));
    }

    public AiDifficulty? GetAiDifficulty() {
      // Only P2's profile is checked. The result is null unless that profile is an AiProfileSetup.
      return !(GetProfileSetup(Target.P2) is AiProfileSetup a) ? (AiDifficulty?)null : a.Difficulty;
    }

    public bool Profile1Starts() {
      Function f = GetOneFunction("starts");
      // Without a starts function, the starting player is chosen by RandomUtil.Rnd() < 0.5.
      // Otherwise P1 starts only if the function names P1.
      return f == null ? RandomUtil.Rnd() < 0.5 : f.ArgAsTarget(0) == Target.P1;
    }

    public int GetGoldReward() {
      Function f = GetOneFunction("gold");
      return f == null ? 0 : f.ArgAsInt(0);
    }

    public List<CardType> GetCardReward() {
      Function f = GetOneFunction("cardReward");
      if (f == null)
        return new List<CardType>();
      var r = new List<CardType>();
      // Each argument is a card name resolved through the card database.
      for (int i = 0; i < f.Args.Count; i++)
        r.Add(cards.FindByName(f.ArgAsString(i)));
      return r;
    }

    public string GetTitle() {
      Function f = GetOneFunction("title");
      return f == null ? null : f.ArgAsString(0);
    }

    public bool IsDaily() {
      return GetOneFunction("dailySeed") != null;
    }

    public int GetDailySeed() {
      // Call only when IsDaily is true. Without a dailySeed function the null lookup result is
      // dereferenced and throws.
      return GetOneFunction("dailySeed").ArgAsInt(0);
    }

    public List<EndCondition> GetEndConditions() {
      List<EndCondition> l = Get<EndCondition>();
      // Each seat that lacks a final end condition gets a DefaultEndCondition, so both seats end
      // up with one.
      if (!HasFinalConditionFor(l, Target.P1))
        l.Add((EndCondition)new DefaultEndCondition(Target.P1));
      if (!HasFinalConditionFor(l, Target.P2))
        l.Add((EndCondition)new DefaultEndCondition(Target.P2));
      if (l.Count < 2)
        throw new InvalidOperationException("Could not find two end conditions.");
      return l;
    }

    private static bool HasFinalConditionFor(List<EndCondition> endConditions, Target target) {
      foreach (EndCondition cur in endConditions) {
        if (cur.GetTarget() == target && cur.IsFinal())
          return true;
      }
      return false;
    }

    public long GetLabEntryId() {
      Function f = GetOneFunction("labEntry");
      return f == null ? 0L : f.ArgAsLong(0);
    }

    public int GetTowerLevelId() {
      Function f = GetOneFunction("towerLevel");
      return f == null ? 0 : f.ArgAsInt(0);
    }

    public int? GetCustomGameId() {
      Function f = GetOneFunction("customGameId");
      return f == null ? (int?)null : f.ArgAsInt(0);
    }

    public bool IsSinglePlayer() {
      return GetOneFunction("ai") != null;
    }

    public string GetFlavor() {
      Function f = GetOneFunction("flavor");
      return f == null ? null : f.ArgAsString(0);
    }

    // Utility getters -------------------------------------------------

    public T GetOne<T>(T def) where T : class {
      // Zero matches return def, and one match returns it. More than one throws, for example with
      // "More than one TimerSetup setup found. Found: 2."
      List<T> l = Get<T>();
      if (l.Count == 1)
        return l[0];
      if (l.Count > 1)
        throw new InvalidOperationException(
            "More than one " + SimpleName(typeof(T)) + " setup found. Found: " + l.Count + ".");
      return def;
    }

    public T GetOne<T>(Target target, T def) where T : class, TargetSetup {
      List<T> l = Get<T>(target);
      if (l.Count == 1)
        return l[0];
      if (l.Count > 1)
        throw new InvalidOperationException(
            "More than one " + SimpleName(typeof(T)) + " setup for target " + target + " found. Found: " + l.Count + ".");
      return def;
    }

    public List<T> Get<T>() where T : class {
      return setups.OfType<T>().ToList();
    }

    public List<T> Get<T>(Target target) where T : class, TargetSetup {
      // Only setups whose IsFor accepts the given seat are kept.
      return setups.OfType<T>().Where(s => s.IsFor(target)).ToList();
    }

    private Function GetOneFunction(string name) {
      // The first function with that name in source order wins, and later duplicates are ignored.
      foreach (var cur in functions) {
        if (cur.Name == name)
          return cur;
      }
      return null;
    }

    public List<CustomSetting> GetCustomSettings() {
      return Get<CustomSetting>();
    }

    public bool IsBorrowingCards(Target target) {
      if (IsBorrowingDeck(target))
        return true;
      // Beyond a single borrowed deck, a combined DeckSetups counts as borrowing if any of its
      // parts borrow cards.
      var eds = GetDeckSetup(target) as DeckSetups;
      return eds != null && eds.IsBorrowingCards();
    }

    public bool IsBorrowingDeck(Target target) {
      return IsBorrowedDeck(GetDeckSetup(target));
    }

    public static bool IsBorrowedDeck(DeckSetup ds) {
      // Both borrowed decks and explicit custom card lists count as borrowed.
      return ds is BorrowDeckSetup || ds is CustomDeckSetup;
    }

    public bool ShouldChooseDeck(Target target) {
      DeckSetup ds = GetDeckSetup(target);
      // A default or limited deck means the player picks a deck, and a combined DeckSetups
      // delegates the decision to its parts.
      if (ds is DefaultDeckSetup || ds is LimitedDeckSetup)
        return true;
      var eds = ds as DeckSetups;
      return eds != null && eds.ShouldChooseDeck();
    }

    public bool ChooseDifficulty() {
      return Has("chooseDifficulty");
    }

    public bool Has(string name) {
      return GetOneFunction(name) != null;
    }

    public string GetBackground() {
      Function f = GetOneFunction("background");
      return f == null ? null : f.ArgAsString(0);
    }

    public List<Function> Functions() {
      // Returns the internal list itself, so changes made by a caller affect this map.
      return functions;
    }

    public List<Setup> Setups() {
      return setups;
    }

    private static string SimpleName(Type t) {
      return t.Name;
    }
  }
}
