/*
 * A search-tree node that holds a cloned game, its score, its depth, and the actions that led to
 * it from its parent.
 */
using System.Collections.Generic;
using CallersBane.Gameplay;

namespace CallersBane.Gameplay;

public class Node(Node parent, List<BattleAction> edges, Game game, double score, int depth)
{
    public readonly Node Parent = parent;
    public readonly List<BattleAction> Edges = edges;
    public readonly Game Game = game;
    public readonly double Score = score;
    public readonly int Depth = depth;

    /// <summary>
    /// Orders by descending score: a higher-scoring node compares as smaller, so an ascending sort
    /// puts the best node first.
    /// </summary>
    public int CompareTo(Node e)
    {
        if (Score < e.Score)
        {
            return 1;
        }

        if (Score > e.Score)
        {
            return -1;
        }

        return 0;
    }

    public override string ToString()
    {
        ActivateAbility ability = (ActivateAbility)Edges[0];
        Position pos = ability.Data.Pos1().Position;
        return ability.UnitPosition.Position + "=>" + pos + "(" + Score + ")";
    }
}
