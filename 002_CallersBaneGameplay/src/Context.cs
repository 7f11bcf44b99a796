/*
 * Holds the state of one breadth-first search: the open queue, the candidate children of the node
 * being expanded, and the best node seen. It also keeps score bit patterns used to skip duplicate
 * children. All scores are taken for the player who was active when the search began.
 */
using System.Collections.Generic;
using System.Linq;
using static CallersBane.Gameplay.AiUtil;

namespace CallersBane.Gameplay;

internal class Context
{
    public readonly ScoreEvaluator ScoreEvaluator;
    public readonly PlayerColor ScoreColor;
    public readonly HashSet<long> Ignore = [];
    public readonly List<Node> Queue = [];
    public readonly List<Node> Candidates = [];
    public readonly int MaxDepth;
    public Node Best;
    private Node parent;
    private int nextDepth;

    public Context(Game game, ScoreEvaluator scoreEvaluator, int maxDepth)
    {
        ScoreEvaluator = scoreEvaluator;
        ScoreColor = game.ActivePlayer.Board.Color;
        Best = new(null, null, game, scoreEvaluator.Ocillate(game, ScoreColor), 0);
        MaxDepth = maxDepth;
        Queue.Add(Best);
    }

    public void Reset(Node parent)
    {
        Candidates.Clear();
        this.parent = parent;
        nextDepth = parent.Depth + 1;
    }

    public void AddNode(Game game, List<BattleAction> edges, bool ignoreSameScores)
    {
        // Children at the final depth are scored with the overwrite variant, and all others with
        // plain Ocillate.
        double score = CalcScore(game, ScoreColor, nextDepth == MaxDepth);
        // Ignore is never cleared by Reset, so a score already seen anywhere earlier in the search
        // suppresses the child.
        if (!ignoreSameScores || Ignore.Add(DoubleToLongBits(score)))
        {
            Candidates.Add(new Node(parent, [.. edges], game, score, nextDepth));
        }
    }

    public List<BattleAction> GetBestPath()
    {
        var path = new List<BattleAction>();
        // Walks parent links from Best up to the root and prepends each node's edges, so the
        // actions come out in play order. This leaves Best pointing at the root.
        while (Best.Parent != null)
        {
            path.InsertRange(0, Best.Edges);
            Best = Best.Parent;
        }
        return path;
    }

    public void PushCandidatesToQueue(int branching)
    {
        // CompareTo is descending, so the highest scores come first, and only the top branching
        // candidates are queued.
        StableSort(Candidates, (a, b) => a.CompareTo(b));
        int min = System.Math.Min(Candidates.Count, branching);
        Queue.AddRange(Candidates.GetRange(0, min));
    }

    private double CalcScore(Game game, PlayerColor color, bool overwrite)
    {
        if (!overwrite)
            return ScoreEvaluator.Ocillate(game, color);
        return ScoreEvaluator.OcillateOverwriteGame(game, color);
    }
}
