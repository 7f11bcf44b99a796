/*
 * Turns each game action into the ordered list of effects it causes, running card and unit rules
 * until the board settles. Each entry point evaluates its rules and calls ProcessChanges to remove
 * destroyed units. It then passes the effects through EvalEventRules so that triggered rules can
 * react to them. Removed units wait in pendingRemovedUnits, so their after-death triggers still
 * run, and are disposed once event evaluation ends. EvalPlayCard opens the game's delayed-creation
 * window so that units spawned by reactions appear after the played card's own effects.
 */
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay {
    /// <summary>
    /// Evaluates a Rule when an AI or user action takes place.
    /// </summary>
    public sealed class RulesEngine {
        public RulesEngine(Game game) {
            this.game = game;
        }

        private Player Active {
            get { return game.ActivePlayer; }
        }

        private Player Passive {
            get { return game.PassivePlayer; }
        }

        public List<Effect> EvalInit() {
            var effects = EvalEventRules(game.SetupPipe().OnInit(game));
            effects.AddRange(ProcessChanges());
            return effects;
        }

        /// <summary>
        /// Processes everything which should happen at the beginning of the main phase.
        /// </summary>
        public List<Effect> EvalMainBegin() {
            // Rule holders are told of the new main phase before any phase rule runs; the flag
            // says whether they belong to the active player.
            foreach (var rules in Active.AllRules()) {
                rules.OnMainBegin(true);
            }
            foreach (var rules in Passive.AllRules()) {
                rules.OnMainBegin(false);
            }
            var effects = EvalPhases(Phase.MAIN_BEGIN);
            var units = new List<Effect>();
            // Only the active player's units update their countdowns, and those effects go through
            // event rules so that triggers can answer them.
            foreach (var unit in Active.Units()) {
                units.AddRange(unit.UpdateCountdownTurnBegin());
            }
            effects.AddRange(EvalEventRules(units));
            effects.AddRange(ProcessSiftRules());
            effects.AddRange(ProcessChanges());
            return effects;
        }

        public List<Effect> ProcessSiftRules() {
            var effects = new List<Effect>();
            var rules = game.SiftRules;
            int i = 0;
            // Works only at the head of the list. Each rule is marked inited once, which emits a
            // SiftUpdate outside simulations, and is removed when done. The first unfinished rule
            // stops the loop, so later rules wait. Example: with [A done, B unfinished, C], A is
            // inited and removed, B is inited, and C is left untouched.
            while (i < rules.Count) {
                var rule = rules[i];
                if (!rule.IsInited()) {
                    rule.SetInited();
                    if (!game.IsSimulation) effects.Add(new SiftUpdate(rule.Player(), rule.GetCards()));
                }
                if (!rule.IsDone()) break;
                rules.RemoveAt(i);
            }
            return effects;
        }

        /// <summary>
        /// Processes everything which should happen at the end of the main phase.
        /// </summary>
        public List<Effect> EvalMainEnd() {
            // Unlike EvalMainBegin, phase rules run before the holders are told that the phase is
            // ending.
            var effects = EvalPhases(Phase.MAIN_END);
            foreach (var rules in Active.AllRules()) {
                rules.OnMainEnd(true);
            }
            foreach (var rules in Passive.AllRules()) {
                rules.OnMainEnd(false);
            }
            foreach (var unit in Active.Units()) {
                effects.AddRange(unit.UpdateCountdownTurnEnd());
            }
            effects.AddRange(ProcessChanges());
            return effects;
        }

        public List<Effect> EvalAttack() {
            // Attack intent is set on each active unit before the three attack phases run in
            // order.
            foreach (var unit in Active.Units()) {
                unit.UpdateShouldAttack();
            }
            return EvalPhases(AttackPhases);
        }

        private static readonly Phase[] AttackPhases = {
            Phase.PRE_ATTACK,
            Phase.ATTACK,
            Phase.POST_ATTACK
        };

        public List<Effect> EvalAbility(Unit unit, AbilityRule ability, DataMap data) {
            // The activation effect comes first, so event rules see it before the ability's
            // results.
            var effects = new List<Effect> { new UnitActivateAbility(unit.Tile(), ability.DisplayName()) };
            effects.AddRange(ability.EvaluateSelected(data));
            effects.AddRange(ProcessChanges());
            effects.AddRange(ProcessSiftRules());
            return EvalEventRules(effects);
        }

        public List<Effect> EvalPlayCard(Card card, SelectableTileRule rule, DataMap data) {
            var effects = new List<Effect> { new CardPlayed(card, game.ActivePlayer.Color) };
            effects.AddRange(rule.EvaluateSelected(data));
            effects.AddRange(ProcessChanges());
            effects.AddRange(ProcessSiftRules());
            // Until Stop, unit creations are queued. Units spawned by reactions to CardPlayed
            // therefore appear only after the event rules finish. They are then created and run
            // through event rules themselves, and any sifts they start are processed.
            game.DelayedUnitCreation.Start();
            effects = EvalEventRules(effects);
            effects.AddRange(ProcessDelayedUnitCreations());
            effects.AddRange(ProcessSiftRules());
            game.DelayedUnitCreation.Stop();
            var persistent = rule as PersistentRule;
            if (persistent != null) {
                if (game.ActivePlayer.AddRule(persistent)) {
                    // Inserted at the front so that the rule shows as added before every other
                    // effect of the play; nothing is reported if AddRule returns false.
                    effects.Insert(0, new RuleAdded(card, game.ActivePlayer.Color, persistent.GetRoundsLeft()));
                }
            }
            else if (rule is SpellRule || rule is IncursionPlacement) {
                // Spells and incursion placements go to the graveyard once resolved; tokens never
                // do.
                if (!card.IsToken()) game.ActivePlayer.Graveyard.Push(card);
            }
            var more = game.SetupPipe().OnCardPlayed(game, card);
            if (more.Count > 0) effects.AddRange(EvalEventRules(more));
            return effects;
        }

        private List<Effect> EvalPhases(params Phase[] phases) {
            var effects = new List<Effect>();
            foreach (var phase in phases) {
                // CurrentPhase is set while a phase's rules run and reset to NONE afterwards, so
                // code outside phase evaluation sees NONE.
                game.CurrentPhase = phase;
                foreach (var rules in Active.AllRules()) {
                    // ToList iterates a snapshot of the rules. A rule runs again until it reports
                    // IsEvalDone or its holder is removed, and each pass settles changes and
                    // triggers before the next.
                    foreach (var rule in rules.PhaseRules(phase).ToList()) {
                        if (rules.IsRemoved() || !rule.IsActive()) continue;
                        rule.PreEval();
                        do {
                            var toAdd = new List<Effect>();
                            toAdd.AddRange(rule.Eval());
                            toAdd.AddRange(ProcessChanges());
                            effects.AddRange(EvalEventRules(toAdd));
                        } while (!rule.IsEvalDone() && !rules.IsRemoved());
                    }
                    // Yields nothing unless the delayed-creation window is open.
                    effects.AddRange(ProcessDelayedUnitCreations());
                }
                game.CurrentPhase = Phase.NONE;
            }
            return effects;
        }

        public List<Effect> EvalEventRules(List<Effect> toEvaluate) {
            var effects = new List<Effect>(toEvaluate);
            // Each round gives every event rule only the effects made by the previous round. The
            // loop stops when a round makes none, or after MaxEventIterations rounds. The returned
            // list starts with the input effects, and holders already removed may fire only rules
            // marked TriggerAfterDeath.
            for (var iteration = 0; toEvaluate.Count > 0 && iteration < MaxEventIterations; iteration++) {
                var toAdd = new List<Effect>();
                foreach (var rules in AllRulesIncludingRemoved()) {
                    foreach (var rule in rules.EventRules().ToList()) {
                        var newEffects = new List<Effect>();
                        foreach (var delta in toEvaluate) {
                            if (rules.IsRemoved() && !rule.TriggerAfterDeath()) continue;
                            if (!rule.IsTrigger(delta)) continue;
                            newEffects.AddRange(rule.Eval(delta));
                            newEffects.AddRange(ProcessChanges());
                        }
                        toAdd.AddRange(newEffects);
                    }
                }
                effects.AddRange(toAdd);
                toEvaluate = toAdd;
            }
            // Disposal waits until every round has finished, so dying units can react for the
            // whole evaluation.
            foreach (Unit unit in pendingRemovedUnits.ToList()) {
                unit.Dispose();
            }
            pendingRemovedUnits.Clear();
            PlayerStatsEvents.Produce(game, effects);
            return effects;
        }

        public int ApplyModifierRulesFor(ModifierType type, ModifierAttributes attributes, Unit unit, int val) {
            // The int is boxed for the shared overload and unboxed afterwards, so each rule
            // applied must return a boxed int or the cast throws.
            return (int) ApplyModifierRulesFor(type, attributes, unit, (object) val);
        }

        public T ApplyModifierRulesFor<T>(ModifierType type, ModifierAttributes attributes, Unit unit, T val) where T: class {
            return (T) ApplyModifierRulesFor(type, attributes, unit, (object) val);
        }

        public object ApplyModifierRulesFor(ModifierType type, ModifierAttributes attributes, Unit unit, object val) {
            // Rules apply in the order SortedModifierRules gives, and each receives the previous
            // output. Example: 3 through a rule adding 2 and then one doubling gives 10; the
            // reverse order gives 8.
            foreach (var rule in game.SortedModifierRules(type).ToList()) {
                if (!rule.AppliesTo(type, unit)) continue;
                val = rule.Modify(unit, type, attributes, val);
            }
            return val;
        }

        public void ProcessRemovedUnit(Unit unit) {
            // A unit is queued at most once, however often it is reported.
            if (!pendingRemovedUnits.Contains(unit)) pendingRemovedUnits.Add(unit);
        }

        public List<Effect> ProcessChanges() {
            var effects = new List<Effect>();
            bool changed;
            // Passes over both boards repeat until one finds no destroyed unit, so a unit
            // destroyed while another was being removed is also caught.
            do {
                changed = false;
                foreach (Unit unit in Active.Board.Units()) {
                    changed |= ProcessUnitChanges(unit, effects);
                }
                foreach (Unit unit in Passive.Board.Units()) {
                    changed |= ProcessUnitChanges(unit, effects);
                }
            } while (changed);
            // Dominion status, the change checkpoint (skipped in simulations) and the game-over
            // check run only after the board has settled.
            UpdateDominionEvents();
            if (!game.IsSimulation) effects.AddRange(changeDetector.Checkpoint(game));
            game.CheckGameOver();
            return effects;
        }

        private void UpdateDominionEvents() {
            isDominionWhiteActive = CheckDominionChanged(game.White, isDominionWhiteActive);
            isDominionBlackActive = CheckDominionChanged(game.Black, isDominionBlackActive);
        }

        /// <summary>
        /// An event is posted only when the status flips. Both flags start false, so the first
        /// check that finds Dominion posts one.
        /// </summary>
        private bool CheckDominionChanged(Player p, bool wasActive) {
            bool isActive = Dominion.IsDominion(p);
            if (isActive != wasActive) game.EventSystem.Post(new DominionChanged(p, isActive));
            return isActive;
        }

        public List<Effect> ProcessResourceChanges() {
            if (!game.IsSimulation) {
                return changeDetector.Checkpoint(game);
            }
            return new List<Effect>();
        }

        private bool ProcessUnitChanges(Unit unit, List<Effect> effects) {
            if (!unit.IsDestroyed()) return false;
            RemoveDestroyed(unit, effects);
            return true;
        }

        /// <summary>
        /// The unit is queued instead of disposed, so after-death triggers in EvalEventRules can
        /// still find it. Its card goes to its owner's graveyard unless it is a token.
        /// </summary>
        internal void RemoveDestroyed(Unit unit, List<Effect> effects) {
            unit.Tile().DestroyUnit(effects);
            ProcessRemovedUnit(unit);
            if (!unit.Card.IsToken()) unit.Player().Graveyard.Push(unit.Card);
        }

        private List<Effect> ProcessDelayedUnitCreations() {
            var effects = new List<Effect>();
            if (!game.DelayedUnitCreation.IsActive) return effects;
            // Each queued creation is made and settled on its own. Event rules may queue more
            // while the window is open, so MaxDelayedCreations caps the loop at 60 and Stop later
            // drops the rest.
            for (int i = 0; game.DelayedUnitCreation.Queue.Count > 0 && i < MaxDelayedCreations; i++) {
                var newEffects = new List<Effect>();
                newEffects.AddRange(game.DelayedUnitCreation.Queue.Dequeue().TryCreate());
                newEffects.AddRange(ProcessChanges());
                effects.AddRange(EvalEventRules(newEffects));
            }
            return effects;
        }

        private List<IRules> AllRulesIncludingRemoved() {
            // Pending units are appended to the game's holder list so that their rules take part
            // in event evaluation.
            var rulesList = game.AllRules();
            rulesList.AddRange(pendingRemovedUnits);
            return rulesList;
        }

        private readonly Game game;

        private bool isDominionWhiteActive;
        private bool isDominionBlackActive;

        private readonly List<Unit> pendingRemovedUnits = new List<Unit>();

        public const int MaxEventIterations  = 10;
        public const int MaxDelayedCreations = 60;

        private readonly ChangeDetector changeDetector = new ChangeDetector();
    }
}
