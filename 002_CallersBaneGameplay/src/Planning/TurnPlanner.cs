using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay.Planning
{
    /// <summary>
    /// Beam-search turn planner: expands legal actions breadth-first, keeps the best BeamWidth
    /// states per depth and returns the highest-scoring action list.
    /// </summary>
    public sealed class TurnPlanner : Ai
    {
        private readonly IPositionEvaluator evaluator;
        private readonly SearchBudget budget;
        private readonly ITimeSource clock;
        /// <summary>
        /// Null for the top-level planner; the reply planner gets a filter that admits only actions
        /// starting with "ability ".
        /// </summary>
        private readonly Func<string, bool> allows;
        /// <summary>
        /// Null when OpponentReplyEvaluations is zero or this instance is itself the reply planner,
        /// so nesting stops at one level.
        /// </summary>
        private readonly TurnPlanner reply;
        /// <summary>
        /// Remembered so a repeated request for the same starting board returns an empty list
        /// instead of replanning.
        /// </summary>
        private string lastStart;
        private string expectedEnd;

        public TurnPlanner(IPositionEvaluator evaluator, SearchBudget budget, ITimeSource clock)
            : this(evaluator, budget, clock, null)
        {
        }

        public PlannerStats Stats { get; } = new PlannerStats();

        private TurnPlanner(IPositionEvaluator evaluator, SearchBudget budget, ITimeSource clock, Func<string, bool> allows)
        {
            this.evaluator = evaluator ?? throw new ArgumentNullException(nameof(evaluator));
            this.budget = budget ?? throw new ArgumentNullException(nameof(budget));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
            this.allows = allows;
            // The opponent's reply: the same planner on its own bounded budget, limited to abilities.
            // The rollout must not recurse (RolloutTurns stays 0 below).
            if (allows == null && budget.OpponentReplyEvaluations > 0)
            {
                var answer = new SearchBudget
                {
                    MaxEvaluations = budget.OpponentReplyEvaluations,
                    BeamWidth = 2, MaxDepth = 4, RolloutTurns = 0,
                };
                // The reply planner passes a non-null filter, so its own constructor skips this
                // block and never builds a further reply.
                reply = new TurnPlanner(evaluator, answer, clock,
                    a => a.StartsWith("ability ", StringComparison.Ordinal));
            }
        }

        /// <summary>
        /// Always true, so the caller keeps asking for actions; GetActions returns an empty list
        /// when there is nothing new to play.
        /// </summary>
        public bool ShouldIterate() => true;

        public List<BattleAction> GetActions(Game game)
        {
            if (game == null) throw new ArgumentNullException(nameof(game));
            // Outside the main phase or after game over there is nothing to plan, and the empty
            // list leaves the remembered keys untouched.
            if (game.IsGameOver || game.PhaseType != GamePhaseType.Main) return new List<BattleAction>();
            string state = GameStateKey.Of(game);
            // Our own turn-ending death ability (or the engine's ordering around it) can hand us our main
            // phase again before the opponent acts. If our previous plan already ended on this exact board,
            // asking again would only reproduce a projection the live engine has already rejected.
            if (state == expectedEnd || state == lastStart)
            {
                // Cleared so that only one repeat is swallowed; lastStart still blocks the same
                // starting board.
                expectedEnd = null;
                return new List<BattleAction>();
            }
            lastStart = state;
            Plan plan = PlanTurn(game);
            // A plan stopped at a draw has no reliable end board, so no end key is expected for
            // it.
            expectedEnd = plan.StopsAtDraw ? null : plan.EndKey;
            return plan.Actions;
        }

        /// <summary>
        /// Public so the rollout can call it on the reply planner; it never touches lastStart or
        /// expectedEnd.
        /// </summary>
        public Plan PlanTurn(Game game)
        {
            if (game == null) throw new ArgumentNullException(nameof(game));
            long started = clock.NowMilliseconds;
            Stats.Plans++;
            var side = game.ActivePlayer.Color;
            var root = new Node(game.CloneForAi(), new List<BattleAction>(), false);
            root.Score = Score(root.Game, side);
            root.Key = GameStateKey.Of(root.Game);
            // With a draw ordering pending, doing nothing is not a finished turn, so the root is
            // not a candidate.
            bool drawPending = root.Game.SiftRules.Count > 0;   // a pending draw ordering is itself a concrete choice
            var completed = new List<Node>();
            if (!drawPending) completed.Add(root);
            // Shared across all depths, so a board reached by two different action orders is
            // expanded only once.
            var seen = new HashSet<string> { root.Key };
            var beam = new List<Node> { root };
            // The evaluation budget is measured from here because Stats.Evaluations accumulates
            // across every plan.
            long spentAtStart = Stats.Evaluations;
            bool exhausted = false;
            for (int depth = 0; depth < budget.MaxDepth && beam.Count > 0 && !exhausted; depth++)
            {
                var children = new List<Node>();
                foreach (var node in beam)
                {
                    // Running out of budget mid-depth keeps the children already built; they are
                    // still ranked below.
                    if (!Expand(node, side, seen, children, spentAtStart, started)) { exhausted = true; break; }
                }
                // A node that stopped at a draw can never be continued, and a true end is scored in
                // full. Keep both independently of the beam cut or an immediate draw pushes the true
                // terminal state out of the bounded search.
                beam = children.Where(c => !c.StopsAtDraw).OrderByDescending(c => c.Score).Take(budget.BeamWidth).ToList();
                completed.AddRange(children.Where(c => c.StopsAtDraw));
                completed.AddRange(beam);
            }
            if (exhausted) Stats.BudgetCutoffs++;
            Stats.SearchMilliseconds += clock.NowMilliseconds - started;
            // Only when the root was excluded and nothing else was reached; the empty plan carries
            // the root score.
            if (completed.Count == 0) return new Plan(new List<BattleAction>(), root.Score, false, root.Key);
            // Ties go to the earliest-added node, so shorter sequences win equal scores over
            // deeper ones.
            var best = completed.OrderByDescending(c => c.Score).First();
            return new Plan(best.Actions, best.Score, best.StopsAtDraw, best.Key);
        }

        private bool Expand(Node node, PlayerColor side, HashSet<string> seen, List<Node> children,
            long evaluationsBefore, long started)
        {
            // Hand ids before the action; a new id on our side marks a draw that ends this line.
            var handBefore = new HashSet<long>(node.Game.ActivePlayer.Hand.Cards.Select(c => c.Id));
            foreach (var action in node.Game.LegalActions())
            {
                // Ending the turn and mulligan are never searched; a plan finishes simply by
                // running out of actions.
                if (action == "end" || action == "mulligan") continue;
                if (allows != null && !allows(action)) continue;
                // The budget limits the number of copied states, checked before each copy is made.
                if (Stats.Evaluations - evaluationsBefore >= budget.MaxEvaluations) return false;
                if (budget.MaxMilliseconds > 0 && clock.NowMilliseconds - started >= budget.MaxMilliseconds) return false;
                // Each action is tried on its own copy so a failed or partial action cannot
                // corrupt the parent node.
                var copy = node.Game.CloneForAi();
                var parsed = BattleAction.Parse(copy, action);
                Stats.Evaluations++;
                // Failed or throwing actions still count against the evaluation budget.
                if (!TryHandle(parsed, copy)) continue;
                string key = GameStateKey.Of(copy);
                // A duplicate board is dropped even when its action list is different.
                if (!seen.Add(key)) continue;
                bool forced = (copy.ActivePlayer.Color == side &&
                               copy.ActivePlayer.Hand.Cards.Any(c => !handBefore.Contains(c.Id)))
                    // A death effect can return the active side to its own main phase before the
                    // opponent has acted. The returned phase is still only the tail of the action
                    // just chosen, so finish that plan instead of searching a fictitious reply.
                    || copy.ActivePlayer.Color != side;
                children.Add(new Node(copy, new List<BattleAction>(node.Actions) { parsed },
                    forced)
                { Score = Score(copy, side), Key = key });
            }
            return true;
        }

        /// <summary>
        /// With RolloutTurns at zero this is the static evaluation; otherwise the rollout average,
        /// falling back to static evaluation on a simulation error.
        /// </summary>
        private double Score(Game game, PlayerColor side)
        {
            if (budget.RolloutTurns <= 0) return evaluator.Evaluate(game, side);
            long started = clock.NowMilliseconds;
            double score;
            try { score = Rollout(game.CloneForAi(), side); }
            catch (InvalidOperationException) { Stats.SimulationErrors++; score = evaluator.Evaluate(game, side); }
            Stats.Rollouts++;
            Stats.RolloutMilliseconds += clock.NowMilliseconds - started;
            return score;
        }

        /// <summary>
        /// Plays both sides with the same evaluator and averages the evaluation over the rollout turns.
        /// </summary>
        private double Rollout(Game game, PlayerColor side)
        {
            // Simulation-only randomness must be per-clone so the rollout neither burns values the
            // real game would later roll nor skips them.
            game.ResetSimulationSeed();
            double total = 0;
            int counted = 0;
            for (int i = 0; i < budget.RolloutTurns; i++)
            {
                // Stops early at a pending draw ordering or when the turn cannot be ended; turns
                // played so far still count.
                if (game.SiftRules.Count > 0 || !EndPhase.NewMain().Handle(game)) break;
                // The opponent rebuttal goes through the same bounded planner the attacker uses.
                // RolloutTurns stays 0 inside that search: its recursion is the one-ply reply,
                // never a rollout of its rollout.
                // Always answer as we started the rollout: a death effect can hand back our own main
                // phase mid-line, and that is not a move the opponent is owed.
                if (reply != null && game.ActivePlayer.Color != side)
                {
                    foreach (var action in reply.PlanTurn(game).Actions)
                        if (!action.Handle(game)) break;
                }
                total += evaluator.Evaluate(game, side);
                counted++;
            }
            // With no completed turn the current board is evaluated, so the result is never a
            // division by zero.
            return counted == 0 ? evaluator.Evaluate(game, side) : total / counted;
        }

        private bool TryHandle(BattleAction action, Game copy)
        {
            // Only InvalidOperationException is treated as an illegal action; other exceptions
            // propagate.
            try { return action.Handle(copy); }
            catch (InvalidOperationException) { Stats.SimulationErrors++; return false; }
        }

        /// <summary>
        /// One search state: its board copy, the actions leading to it from the root, and whether
        /// the line must stop.
        /// </summary>
        private sealed class Node
        {
            public readonly Game Game;
            public readonly List<BattleAction> Actions;
            /// <summary>
            /// Set when the action drew us a card or passed control away; such nodes are never
            /// expanded.
            /// </summary>
            public readonly bool StopsAtDraw;
            public double Score;
            public string Key;
            public Node(Game game, List<BattleAction> actions, bool stopsAtDraw)
            {
                Game = game; Actions = actions; StopsAtDraw = stopsAtDraw;
            }
        }
    }
}
