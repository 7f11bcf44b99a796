/*
 * A unit on the board. It keeps raw hp, attack (ap) and countdown (ac) values, the tile it stands
 * on, and two lists of enchantment rules. Reads of Hp, Ap and BaseAc pass through Game.Rules
 * modifier rules, so other effects can change what callers see without touching the stored
 * numbers. Damage, Heal, Kill and the AC setters change state and return Effect objects for the
 * caller to play out. Rule queries merge the unit's own RuleContainer with the rules of each start
 * buff and each disenchantable. The constructor is private, so units come only from CreateUnit,
 * which places the unit and builds its rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
  public sealed class Unit : IRules
  {
    public readonly Game Game;
    public readonly Card Card;
    /// <summary>
    /// Enchantments whose IsDisenchantable is true; RemoveEnchantments and RemoveDisenchantables
    /// clear from here, while startBuffs are dropped only in Dispose.
    /// </summary>
    private readonly List<EnchantmentRule> disenchantables = new List<EnchantmentRule>();
    private readonly List<EnchantmentRule> startBuffs = new List<EnchantmentRule>();

    /// <summary>
    /// Raw values before modifiers: Hp() and Ap() apply modifier rules when read, Ac() returns ac
    /// as stored.
    /// </summary>
    private int ap;
    private int ac;
    private int hp;
    /// <summary>
    /// Countdown that ResetAc restores to; starts at the card's printed Ac and moves only through
    /// ModifyBaseAc.
    /// </summary>
    private int modifiedBaseAc;
    /// <summary>
    /// Null once the unit is removed; validTile keeps the last non-null tile, so Tile() and
    /// Player() still answer after removal.
    /// </summary>
    private Tile tile;
    private Tile validTile;
    private bool isAttacking;
    /// <summary>
    /// Once set, Hp() reports 0 whatever the modifiers say.
    /// </summary>
    private bool isKilled;
    private RuleContainer ruleContainer;
    /// <summary>
    /// Appended last to the attack phase rules by AttackPhaseRules.
    /// </summary>
    private readonly PhaseRule attackDoneRule;
    private bool isBoss;
    /// <summary>
    /// Created lazily by ModifyHp and then reused, so each unit has at most one such rule.
    /// </summary>
    private IncHp hpModifier;

    private readonly SubTypesValue modifiedSubTypes;

    /// <summary>
    /// ruleContainer stays null here; CreateUnit assigns it right away, and Dispose, ModifyHp and
    /// the rule queries depend on that.
    /// </summary>
    private Unit(Game game, Card card)
    {
      Game = game ?? throw new System.ArgumentNullException(nameof(game));
      Card = card ?? throw new System.ArgumentNullException(nameof(card));

      ap = card.Type.Ap;
      ac = card.Type.Ac;
      hp = card.Type.Hp;
      modifiedBaseAc = card.Type.Ac;
      attackDoneRule = new AttackDone(this);
      this.modifiedSubTypes = new SubTypesValue(card.Type.SubTypeSet);
    }

    public bool IsToken()
    {
      return Card.IsToken();
    }

    public string GetName()
    {
      return Card.Type.Name;
    }

    public Tile Tile()
    {
      return validTile;
    }

    public bool IsRemoved()
    {
      return tile == null;
    }

    public Player Player()
    {
      return validTile.Board.Player;
    }

    public void SetBoss(bool boss)
    {
      isBoss = boss;
    }

    public bool IsBoss()
    {
      return isBoss;
    }

    /// <summary>
    /// Passing null marks the unit as removed for IsRemoved but leaves validTile unchanged.
    /// </summary>
    internal void SetTile(Tile t)
    {
      tile = t;
      if (t != null)
      {
        validTile = t;
      }
    }

    /// <summary>
    /// Tears down start buffs, then disenchantables, then the unit's own rules; enchantments with
    /// ShouldReturnCard put their cards in the graveyard.
    /// </summary>
    public void Dispose()
    {
      RemoveStartBuffs();
      RemoveDisenchantables();
      ruleContainer.OnRemove();
    }

    public void OnRemove()
    {
    }

    public List<Effect> Kill(Card sourceCard)
    {
      return Kill(null, sourceCard);
    }

    public List<Effect> Kill(Unit attacker)
    {
      return Kill(attacker, attacker.Card);
    }

    /// <summary>
    /// Deals the current effective hp as TERMINAL damage, which skips modifiers and leaves the unit
    /// at exactly 0. For example, Hp() 3 gives Damage(3), newHp 0 and a single TerminateUnit. At hp
    /// &lt;= 0 it only marks the unit killed, which avoids Damage's throw on a dead unit. isKilled
    /// is set after Damage so Hp() still returns the real value inside it.
    /// </summary>
    private List<Effect> Kill(Unit attacker, Card sourceCard)
    {
      int damageAmount = Hp();
      if (damageAmount <= 0)
      {
        isKilled = true;
        return new List<Effect>();
      }
      List<Effect> result = Damage(attacker, AttackType.UNDEFINED, DamageType.TERMINAL, damageAmount, sourceCard);
      isKilled = true;
      return result;
    }

    public List<Effect> Damage(AttackType at, DamageType dt, int amount, Card sourceCard)
    {
      return Damage(null, at, dt, amount, sourceCard);
    }

    public List<Effect> Damage(Unit attacker, AttackType attackType, DamageType damageType, int amount, Card sourceCard)
    {
      if (amount < 0)
      {
        throw new System.InvalidOperationException("Damage amount must be >= 0");
      }
      int origHp = Hp();
      if (origHp <= 0)
      {
        throw new System.InvalidOperationException("Unit is already dead");
      }
      DamageAttr modifierAttributes = new DamageAttr(attacker, damageType);
      // Terminal damage is applied exactly as given; any other type goes through the DAMAGE
      // modifier rules with modifierAttributes.
      int newDamageAmount = DamageTypes.IsTerminal(damageType) ? amount : Game.Rules.ApplyModifierRulesFor(ModifierType.DAMAGE, modifierAttributes, this, amount);
      // Signed difference between modified and requested damage: a request of 5 reduced to 3 gives
      // -2.
      int shieldAbsorption = newDamageAmount - amount;
      // Capped by the hp the unit had: 5 damage against 2 hp records 2.
      int hpAbsorption = Math.Min(origHp, newDamageAmount);
      // hp is raw but origHp includes HP modifiers. With raw hp 4 and a +2 modifier, origHp is 6;
      // 3 damage sets hp to 1 and reports newHp 3.
      hp -= newDamageAmount;
      int newHp = origHp - newDamageAmount;
      bool terminate = newHp <= 0;
      if (DamageTypes.IsTerminal(damageType) && !terminate)
      {
        throw new System.InvalidOperationException("DamageType is terminal but Unit didn't die");
      }
      List<Effect> result = new List<Effect>(2);
      // Non-terminal hits yield DamageUnit, plus TerminateUnit if lethal; terminal damage yields
      // only TerminateUnit.
      if (!DamageTypes.IsTerminal(damageType))
      {
        result.Add(new DamageUnit(attacker, Tile(), attackType, damageType, newDamageAmount, newHp, terminate, sourceCard,
          hpAbsorption, shieldAbsorption, modifierAttributes.DamageAmountBeforeAbsorption)
        );
      }
      if (terminate)
      {
        result.Add(new TerminateUnit(attacker, Tile(), attackType, damageType, newDamageAmount, newHp, sourceCard,
          hpAbsorption, shieldAbsorption, modifierAttributes.DamageAmountBeforeAbsorption)
        );
      }
      return result;
    }

    /// <summary>
    /// Heals by ReceivableHeal, i.e. back to the card's printed Hp.
    /// </summary>
    public List<Effect> Heal(Tile healer, Card sourceCard)
    {
      return Heal(healer, ReceivableHeal(), sourceCard);
    }

    public List<Effect> Heal(Tile healer, int amount, Card sourceCard)
    {
      if (amount < 0)
      {
        throw new System.InvalidOperationException("amount must be >= 0");
      }
      // Clamped to what the raw hp can take: base 5, hp 2 and a request of 10 heal 3. If raw hp is
      // above base, the negative room clamps to 0.
      amount = Math.Max(0, Math.Min(amount, ReceivableHeal()));
      hp += amount;
      bool poisonRemoved = amount > 0;
      // Iterates a copy because RemoveEnchantmentRule takes entries out of the lists; every poison
      // enchantment is removed, even on a 0 heal.
      foreach (EnchantmentRule er in EnchantmentRules().ToList())
      {
        if (er is IPoisonEnchantment)
        {
          RemoveEnchantmentRule(er);
          poisonRemoved = true;
        }
      }
      // The reported hp is Hp() after healing, so it includes modifiers.
      return new List<Effect>() { new HealUnit(healer, Tile(), amount, Hp(), sourceCard, poisonRemoved) };
    }

    /// <summary>
    /// When no SUBTYPES modifiers exist, the stored set answers directly; otherwise modifiers get a
    /// copy so the stored set stays unchanged.
    /// </summary>
    public bool IsSubType(SubType subType)
    {
      if (!this.Game.HasModifierRules(ModifierType.SUBTYPES))
      {
        return this.modifiedSubTypes.IsSubType(subType);
      }
      SubTypesValue subTypesValue = Game.Rules.ApplyModifierRulesFor(ModifierType.SUBTYPES, null, this, new SubTypesValue(this.modifiedSubTypes));
      return subTypesValue.IsSubType(subType);
    }

    public SortedSet<SubType> SubTypes()
    {
      if (!this.Game.HasModifierRules(ModifierType.SUBTYPES))
      {
        return this.modifiedSubTypes.SubTypes();
      }
      SubTypesValue subTypesValue = Game.Rules.ApplyModifierRulesFor(ModifierType.SUBTYPES, null, this, new SubTypesValue(this.modifiedSubTypes));
      return subTypesValue.SubTypes();
    }

    public SubTypesValue ModifiableSubTypes()
    {
      return this.modifiedSubTypes;
    }

    /// <summary>
    /// Caches whether the countdown is enabled and has reached 0; ShouldAttack and
    /// UpdateCountdownTurnEnd read this cache, so it must be refreshed after ac changes.
    /// </summary>
    public void UpdateShouldAttack()
    {
      isAttacking = AcEnabled() && Ac() <= 0;
    }

    public bool ShouldAttack()
    {
      return isAttacking;
    }

    /// <summary>
    /// Uses the printed Ac: a unit printed with 0 never counts down, whatever its current ac.
    /// </summary>
    public bool AcEnabled()
    {
      return Card.Type.Ac > 0;
    }

    public bool IsDestroyed()
    {
      return Hp() <= 0;
    }

    /// <summary>
    /// Uses raw hp, so HP modifiers neither add nor remove heal room.
    /// </summary>
    public int ReceivableHeal()
    {
      return Card.Type.Hp - hp;
    }

    public int Hp()
    {
      return isKilled ? 0 : Game.Rules.ApplyModifierRulesFor(ModifierType.HP, null, this, hp);
    }

    /// <summary>
    /// Ap never goes below 0, even when modifiers push it negative.
    /// </summary>
    public int Ap()
    {
      return Math.Max(Game.Rules.ApplyModifierRulesFor(ModifierType.AP, null, this, ap), 0);
    }

    public int Ac()
    {
      return ac;
    }

    public void ModifyAp(int diff)
    {
      ap += diff;
    }

    /// <summary>
    /// Leaves raw hp alone and adds diff to one IncHp rule created on the first non-zero call, so
    /// +2 then -1 gives a rule amount of 1. A zero diff creates no rule.
    /// </summary>
    public void ModifyHp(int diff)
    {
      if (diff == 0)
      {
        return;
      }
      if (hpModifier == null)
      {
        hpModifier = new IncHp(this, 0);
        ruleContainer.Add(hpModifier);
      }
      hpModifier.SetAmount(hpModifier.Amount() + diff);
    }

    public List<Effect> ModifyAc(int diff)
    {
      return SetAc(ac + diff);
    }

    /// <summary>
    /// Gives no effect when countdown is disabled or the clamped value equals the old one;
    /// otherwise ac is at least 0 and one UnitAcModified is reported.
    /// </summary>
    public List<Effect> SetAc(int value)
    {
      if (!AcEnabled())
      {
        return new List<Effect>();
      }

      int oldAc = ac;
      ac = Math.Max(value, 0);
      if (ac == oldAc)
      {
        return new List<Effect>();
      }

      return new List<Effect>() { new UnitAcModified(this, oldAc, ac) };
    }

    /// <summary>
    /// The reset is floored at 1, so a reset never leaves a unit already due to attack;
    /// BaseAcAttr(true) lets AC modifiers tell a reset apart from a plain BaseAc read.
    /// </summary>
    public List<Effect> ResetAc()
    {
      return SetAc(Math.Max(1, BaseAc(new BaseAcAttr(true))));
    }

    public int BaseAc()
    {
      return BaseAc(new BaseAcAttr(false));
    }

    private int BaseAc(BaseAcAttr attr)
    {
      return Math.Max(0, Game.Rules.ApplyModifierRulesFor(ModifierType.AC, attr, this, modifiedBaseAc));
    }

    public void ModifyBaseAc(int diff)
    {
      modifiedBaseAc += diff;
    }

    /// <summary>
    /// Counts down by one at turn start unless any rule source holds a NoCountdown game rule.
    /// </summary>
    public List<Effect> UpdateCountdownTurnBegin()
    {
      if (!HasGameRule(typeof(NoCountdown)))
      {
        return ModifyAc(-1);
      }
      return new List<Effect>();
    }

    /// <summary>
    /// Resets only units flagged by the last UpdateShouldAttack.
    /// </summary>
    public List<Effect> UpdateCountdownTurnEnd()
    {
      return isAttacking ? ResetAc() : new List<Effect>();
    }

    /// <summary>
    /// Counts only disenchantables of type ENCHANTMENT; start buffs and other types are left out.
    /// </summary>
    public int CountEnchantments()
    {
      return disenchantables.Count(er => er.GetEnchantmentType() == EnchantmentType.ENCHANTMENT);
    }

    public bool IsEnchanted()
    {
      return disenchantables.Any(er => er.GetEnchantmentType() == EnchantmentType.ENCHANTMENT);
    }

    /// <summary>
    /// Fresh list, start buffs first; callers may change it without touching the unit.
    /// </summary>
    public List<EnchantmentRule> EnchantmentRules()
    {
      List<EnchantmentRule> rules = new List<EnchantmentRule>(startBuffs);
      rules.AddRange(disenchantables);
      return rules;
    }

    /// <summary>
    /// Removes only ENCHANTMENT-type disenchantables and keeps other types; loops over a copy
    /// because it removes while iterating.
    /// </summary>
    public void RemoveEnchantments()
    {
      foreach (EnchantmentRule er in disenchantables.ToList())
      {
        if (er.GetEnchantmentType() == EnchantmentType.ENCHANTMENT)
        {
          er.OnRemove();
          if (er.ShouldReturnCard())
          {
            er.Player().Graveyard.Push(er.Card());
          }
          disenchantables.Remove(er);
        }
      }
    }

    public List<EnchantmentRule> Disenchantables()
    {
      return new List<EnchantmentRule>(disenchantables);
    }

    public void AddEnchantmentRule(EnchantmentRule e)
    {
      ListFor(e).Add(e);
    }

    /// <summary>
    /// OnRemove runs before the rule leaves its list, and the card goes to the graveyard after.
    /// </summary>
    public void RemoveEnchantmentRule(EnchantmentRule e)
    {
      e.OnRemove();
      ListFor(e).Remove(e);
      if (e.ShouldReturnCard())
      {
        e.Player().Graveyard.Push(e.Card());
      }
    }

    public void RemoveDisenchantables()
    {
      foreach (EnchantmentRule er in disenchantables)
      {
        er.OnRemove();
        if (er.ShouldReturnCard())
        {
          er.Player().Graveyard.Push(er.Card());
        }
      }
      disenchantables.Clear();
    }

    private void RemoveStartBuffs()
    {
      foreach (EnchantmentRule er in startBuffs)
      {
        er.OnRemove();
        if (er.ShouldReturnCard())
        {
          er.Player().Graveyard.Push(er.Card());
        }
      }
      startBuffs.Clear();
    }

    /// <summary>
    /// Lists disenchantables before start buffs, the reverse of the order the rule queries use, and
    /// only those with ShowEnchantmentTab.
    /// </summary>
    public List<EnchantmentInfo> EnchantmentInfos()
    {
      List<EnchantmentInfo> list = new List<EnchantmentInfo>();
      foreach (EnchantmentRule er in disenchantables)
      {
        if (er.ShowEnchantmentTab())
        {
          list.Add(er.GetEnchantmentInfo());
        }
      }
      foreach (EnchantmentRule er in startBuffs)
      {
        if (er.ShowEnchantmentTab())
        {
          list.Add(er.GetEnchantmentInfo());
        }
      }
      return list;
    }

    /// <summary>
    /// Decides which list an enchantment joins and is removed from, so IsDisenchantable should not
    /// change while the rule is attached.
    /// </summary>
    private List<EnchantmentRule> ListFor(EnchantmentRule e)
    {
      return e.IsDisenchantable() ? disenchantables : startBuffs;
    }

    public RuleContainer Rules()
    {
      return ruleContainer;
    }

    public bool HasAttackRule()
    {
      return ruleContainer.HasAttackRule();
    }

    /// <summary>
    /// Order is own rules, then start buffs, then disenchantables. The lists are copied first, so
    /// enchantments added or removed by a hook don't break the loop; ones added during it miss this
    /// call.
    /// </summary>
    public void OnMainBegin(bool isActiveTurn)
    {
      ruleContainer.OnMainBegin(isActiveTurn);
      foreach (EnchantmentRule r in startBuffs.ToList())
      {
        r.OnMainBegin(isActiveTurn);
      }
      foreach (EnchantmentRule r in disenchantables.ToList())
      {
        r.OnMainBegin(isActiveTurn);
      }
    }

    public void OnMainEnd(bool isActiveTurn)
    {
      ruleContainer.OnMainEnd(isActiveTurn);
      foreach (EnchantmentRule r in startBuffs.ToList())
      {
        r.OnMainEnd(isActiveTurn);
      }
      foreach (EnchantmentRule r in disenchantables.ToList())
      {
        r.OnMainEnd(isActiveTurn);
      }
    }

    /// <summary>
    /// Attack phase rules go through AttackPhaseRules for the override logic; other phases just
    /// concatenate own, start buff and disenchantable rules.
    /// </summary>
    public List<PhaseRule> PhaseRules(Phase p)
    {
      if (p == Phase.ATTACK)
      {
        return AttackPhaseRules();
      }
      List<PhaseRule> rules = new List<PhaseRule>(ruleContainer.PhaseRules(p));
      foreach (EnchantmentRule er in startBuffs)
      {
        rules.AddRange(er.Rules().PhaseRules(p));
      }
      foreach (EnchantmentRule er in disenchantables)
      {
        rules.AddRange(er.Rules().PhaseRules(p));
      }
      return rules;
    }

    private List<PhaseRule> AttackPhaseRules()
    {
      List<PhaseRule> rules = new List<PhaseRule>(ruleContainer.PhaseRules(Phase.ATTACK));
      foreach (EnchantmentRule er in startBuffs)
      {
        AddAttackPhaseRules(rules, er.Rules().PhaseRules(Phase.ATTACK));
      }
      foreach (EnchantmentRule er in disenchantables)
      {
        AddAttackPhaseRules(rules, er.Rules().PhaseRules(Phase.ATTACK));
      }

      // attackDoneRule is appended only outside simulations and only when some attack phase rule
      // exists.
      if (!Game.IsSimulation && rules.Count > 0)
      {
        rules.Add(attackDoneRule);
      }
      return rules;
    }

    /// <summary>
    /// Non-attack rules are appended. A new AttackRule takes the place of every earlier attack rule
    /// it CanOverride, and may so fill several slots; if it overrides none it is appended. The
    /// unit's own attack rules come first, so enchantment rules can replace them.
    /// </summary>
    private static void AddAttackPhaseRules(List<PhaseRule> rules, List<PhaseRule> newRules)
    {
      foreach (PhaseRule newRule in newRules)
      {
        if (!(newRule is AttackRule newAttackRule))
        {
          rules.Add(newRule);
          continue;
        }

        bool overrode = false;
        for (int i = 0; i < rules.Count; i++)
        {
          if (rules[i] is AttackRule oldAttackRule)
          {
            if (newAttackRule.CanOverride(oldAttackRule))
            {
              rules[i] = newAttackRule;
              overrode = true;
            }
          }
        }
        if (!overrode)
        {
          rules.Add(newRule);
        }
      }
    }

    /// <summary>
    /// Uses the full attack list, so overridden rules no longer count.
    /// </summary>
    public bool HasDistanceAttackRule()
    {
      return PhaseRules(Phase.ATTACK).Any(r => r is IDistanceAttackRule);
    }

    public bool HasDominionRule()
    {
      if (RuleUtil.HasDominion(ruleContainer))
      {
        return true;
      }
      foreach (EnchantmentRule er in EnchantmentRules())
      {
        // Checks the enchantment itself as well as its contained rules.
        if (RuleUtil.HasDominion(er) || RuleUtil.HasDominion(er.Rules()))
        {
          return true;
        }
      }
      return false;
    }

    public List<AbilityRule> AbilityRules()
    {
      List<AbilityRule> rules = new List<AbilityRule>(ruleContainer.AbilityRules());
      foreach (EnchantmentRule er in startBuffs)
      {
        rules.AddRange(er.Rules().AbilityRules());
      }
      foreach (EnchantmentRule er in disenchantables)
      {
        rules.AddRange(er.Rules().AbilityRules());
      }
      return rules;
    }

    public AbilityRule AbilityRule(string id)
    {
      // First rule whose Id matches, or null if none does.
      return AbilityRules().FirstOrDefault(r => r.Id() == id);
    }

    public Move MoveAbility()
    {
      return AbilityRules().OfType<Move>().FirstOrDefault();
    }

    /// <summary>
    /// Reads the max usages of the first Move ability found.
    /// </summary>
    public bool HasMoveAbility()
    {
      return MoveAbility().GetMaxUsages() > 0;
    }

    public List<EventRule> EventRules()
    {
      List<EventRule> rules = new List<EventRule>(ruleContainer.EventRules());
      foreach (EnchantmentRule er in startBuffs)
      {
        rules.AddRange(er.Rules().EventRules());
      }
      foreach (EnchantmentRule er in disenchantables)
      {
        rules.AddRange(er.Rules().EventRules());
      }
      return rules;
    }

    public List<ModifierRule> ModifierRules()
    {
      List<ModifierRule> rules = new List<ModifierRule>(ruleContainer.ModifierRules());
      foreach (EnchantmentRule er in startBuffs)
      {
        rules.AddRange(er.Rules().ModifierRules());
      }
      foreach (EnchantmentRule er in disenchantables)
      {
        rules.AddRange(er.Rules().ModifierRules());
      }
      return rules;
    }

    public bool HasGameRule(Type ruleType)
    {
      // Matches exact runtime type only; subclasses of ruleType do not count.
      if (ruleContainer.GameRules().Any(r => r.GetType() == ruleType))
      {
        return true;
      }
      foreach (EnchantmentRule er in disenchantables)
      {
        if (er.Rules().GameRules().Any(r => r.GetType() == ruleType))
        {
          return true;
        }
      }
      foreach (EnchantmentRule er in startBuffs)
      {
        if (er.Rules().GameRules().Any(r => r.GetType() == ruleType))
        {
          return true;
        }
      }
      return false;
    }

    public override string ToString()
    {
      return "[" + GetName() + " hp=" + Hp() + " ap=" + Ap() + " ac=" + Ac() + "]";
    }

    public static List<Effect> CreateUnit(Game game, Card card, Tile tile)
    {
      return CreateUnit(game, card, tile, null);
    }

    /// <summary>
    /// Order: place on the tile, build rules, let the callback veto, register with the platform if
    /// present, then gather effects. The list starts with SummonUnit, followed by callback effects,
    /// start buff effects from the rule factory and setup pipe effects.
    /// </summary>
    public static List<Effect> CreateUnit(Game game, Card card, Tile tile, IUnitCreated callback)
    {
      Unit unit = new Unit(game, card);
      tile.SetUnit(unit);

      unit.ruleContainer = RuleFactory.CreateRulesFor(game, card, unit);
      // On a veto the unit is taken off the tile and no effects are returned, even though its
      // rules were already built.
      if (callback != null && !callback.CanCreate(unit))
      {
        tile.UnsetUnit();
        // can't use unit anymore
        return new List<Effect>();
      }
      game.Platform?.CreateUnit(game, unit);

      List<Effect> events = new List<Effect>() { new SummonUnit(unit) };

      // call onCreate callback so rules can react
      if (callback != null)
      {
        events.AddRange(callback.OnUnitCreated(unit));
      }

      List<EnchantmentRule> enchantmentsFromFactory = RuleFactory.CreateEnchantmentRulesFor(game, unit);
      foreach (EnchantmentRule enchantmentRule in enchantmentsFromFactory)
      {
        events.AddRange(EnchantmentRule.StartbuffUnit(enchantmentRule, unit));
      }

      events.AddRange(game.SetupPipe().OnUnitCreated(unit));
      return events;
    }
  }
}
