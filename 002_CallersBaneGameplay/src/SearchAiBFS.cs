/*
 * An AI module that searches action sequences breadth-first on cloned games and returns the
 * best-scoring path. Each expansion tries every action in its search space and follows each with
 * every possible sift. Context then scores the children, and only the top few at each depth are
 * kept. Since ShouldIterate is always true, AiModules asks again after each path until an empty
 * one comes back or its cap is reached.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay;

public class SearchAiBFS(ScoreEvaluator scoreEvaluator, SearchSpace searchSpace) : Ai
{
    private readonly ScoreEvaluator scoreEvaluator = scoreEvaluator;
    private readonly SearchSpace searchSpace = searchSpace;
    private CardInfos cardInfos;

    public bool ShouldIterate()
    {
        return true;
    }

    public List<BattleAction> GetActions(Game game)
    {
        // Card infos are built once from the first game's active deck and reused on later calls.
        if (cardInfos == null)
        {
            cardInfos = new CardInfos(game.ActivePlayer.Deck.GetCards());
        }

        return Bfs(game);
    }

    private List<BattleAction> Bfs(Game rootGame)
    {
        Context ctx = new Context(rootGame, scoreEvaluator, searchSpace.GetMaxDepth());
        AddInitialSiftActions(rootGame, ctx);
        // The queue is FIFO, so nodes are expanded in depth order, and every dequeued node
        // competes for Best.
        while (ctx.Queue.Count > 0)
        {
            Node subRoot = ctx.Queue[0];
            ctx.Queue.RemoveAt(0);
            // Strictly greater, so ties keep the earlier node. If no node beats the root, the path
            // is empty.
            if (subRoot.Score > ctx.Best.Score)
            {
                ctx.Best = subRoot;
            }

            // Nodes at max depth are scored but not expanded, so with branching {10,2,1} a path
            // holds at most three non-sift actions.
            if (subRoot.Depth == searchSpace.GetMaxDepth())
            {
                continue;
            }

            ctx.Reset(subRoot);
            foreach (BattleAction action in GetPossibleActions(subRoot.Game))
            {
                Game newGame = subRoot.Game.CloneForAi();
                action.Handle(newGame);
                List<BattleAction> sift = SiftActions(newGame);
                // A child with no sift is deduplicated by score; a child that includes a sift is
                // always kept.
                if (sift.Count == 0)
                {
                    ctx.AddNode(newGame, [action], ignoreSameScores: true);
                }
                else
                {
                    // Each available sift makes its own two-action child, so one action can yield
                    // several nodes.
                    foreach (BattleAction sa in sift)
                    {
                        Game newGame3 = newGame.CloneForAi();
                        sa.Handle(newGame3);
                        ctx.AddNode(newGame3, [action, sa], ignoreSameScores: false);
                    }
                }
            }

            // The top N children join the queue, with N taken from the branching entry for the
            // parent's depth, e.g. 10 at depth 0.
            ctx.PushCandidatesToQueue(searchSpace.GetBranching(subRoot.Depth));
        }

        return ctx.GetBestPath();
    }

    private void AddInitialSiftActions(Game game, Context ctx)
    {
        List<BattleAction> sift = SiftActions(game);
        if (sift.Count == 0)
        {
            return;
        }

        // The root leaves the queue and is expanded only into sift children. It still stands as
        // Best until one of them scores higher.
        Node subRoot = ctx.Queue[0];
        ctx.Queue.RemoveAt(0);
        ctx.Reset(subRoot);
        foreach (BattleAction action in sift)
        {
            Game newGame = game.CloneForAi();
            action.Handle(newGame);
            ctx.AddNode(newGame, [action], ignoreSameScores: false);
        }

        ctx.PushCandidatesToQueue(searchSpace.GetBranching(subRoot.Depth));
    }

    private List<BattleAction> GetPossibleActions(Game game)
    {
        var actions = new List<BattleAction>();
        // Actions are gathered in the fixed order sacrifice, play, ability, move, whatever order
        // the space was declared in.
        if (searchSpace.Contains(SearchSpace.Space.Sacrifice))
        {
            actions.AddRange(SacrificeActions(game));
        }

        if (searchSpace.Contains(SearchSpace.Space.PlayCard))
        {
            actions.AddRange(PlayActions(game));
        }

        if (searchSpace.Contains(SearchSpace.Space.Ability))
        {
            actions.AddRange(AbilityActions(game));
        }

        if (searchSpace.Contains(SearchSpace.Space.Move))
        {
            actions.AddRange(MoveActions(game));
        }

        return actions;
    }

    private List<BattleAction> SiftActions(Game game)
    {
        var actions = new List<BattleAction>();
        foreach (Card card in game.ActivePlayer.SiftCards())
        {
            actions.Add(new SiftCard(card.Id));
        }

        return actions;
    }

    private List<BattleAction> PlayActions(Game game)
    {
        var actions = new List<BattleAction>();
        foreach (Card card in AiUtil.GetPlayableCards(game.ActivePlayer, 8))
        {
            actions.AddRange(PlayCardActions(game, card));
        }

        return actions;
    }

    private List<BattleAction> SacrificeActions(Game game)
    {
        if (game.HasSacrificedThisTurn)
        {
            return [];
        }

        var actions = new List<BattleAction>();
        // Each hand card gives two options: a sacrifice for cards, or a sacrifice for the first
        // resource in cardInfos' order.
        var resource = cardInfos.GetOrder()[0];
        foreach (Card card in game.ActivePlayer.Hand.GetCards())
        {
            actions.Add(SacrificeCard.ForCards(card));
            actions.Add(SacrificeCard.ForResource(card, resource));
        }

        return actions;
    }

    private List<BattleAction> AbilityActions(Game game)
    {
        var actions = new List<BattleAction>();
        foreach (Unit unit in game.ActivePlayer.Units())
        {
            foreach (var rule in unit.AbilityRules())
            {
                // Move rules are left to MoveActions, and inactive or unaffordable abilities are
                // skipped.
                if (rule.IsActive() && rule is not Move && game.ActivePlayer.Available.CanAfford(rule.Cost()))
                {
                    var stTiles = rule.GetSelectableTiles();
                    // An untargeted ability gives one action; a targeted one gives one action per
                    // selectable tile.
                    if (stTiles.HasNoSelectable())
                    {
                        actions.Add(new ActivateAbility(rule, unit));
                    }
                    else
                    {
                        foreach (Tile tile in stTiles.Tiles1())
                        {
                            actions.Add(new ActivateAbility(rule, unit, tile));
                        }
                    }
                }
            }
        }

        return actions;
    }

    private List<BattleAction> MoveActions(Game game)
    {
        var actions = new List<BattleAction>();
        foreach (Unit unit in game.ActivePlayer.Units())
        {
            var moveAbility = unit.MoveAbility();
            if (moveAbility.GetUsagesLeft() <= 0)
            {
                continue;
            }

            var tiles = moveAbility.GetSelectableTiles().Tiles1();
            if (tiles.IsEmpty())
            {
                continue;
            }

            foreach (Tile emptyTile in tiles)
            {
                actions.Add(new ActivateAbility(moveAbility, unit, emptyTile));
            }
        }

        return actions;
    }

    private List<BattleAction> PlayCardActions(Game game, Card card)
    {
        var sts = RuleFactory.CreateSelectableTileRuleFor(game, card).GetSelectableTiles();
        var tiles1 = sts.Tiles1();
        // Only non-unit cards use a second target set. If that set exists but is empty, the card
        // yields no actions.
        var tiles2 = card.IsUnit() ? null : sts.Tiles2();
        if (tiles2 != null && tiles2.IsEmpty())
        {
            return [];
        }

        // A null first-target set gives a single untargeted play.
        if (tiles1 == null)
        {
            return [new PlayCard(card, null, null)];
        }

        var actions = new List<BattleAction>();
        foreach (Tile tile in tiles1)
        {
            // For each first tile, a single second target comes from Choice rather than trying
            // every option.
            Tile tile2 = tiles2 != null ? tiles2.Choice() : null;
            actions.Add(new PlayCard(card, tile, tile2));
        }

        return actions;
    }
}
