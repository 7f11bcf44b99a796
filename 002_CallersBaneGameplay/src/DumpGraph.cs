/*
 * Collects search nodes and renders them as a GML-style graph. The output has one node block per
 * node, labelled with its score, then one edge block per node, drawn from its parent and labelled
 * with its first action. A single static instance, dg, is shared.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using CallersBane.Gameplay;

namespace CallersBane.Gameplay;

public class DumpGraph
{
    public static DumpGraph dg = new();

    private readonly List<Node> nodes = [];

    public List<Node> parentStack = [];

    public void AddNode(Node node)
    {
        nodes.Add(node);
    }

    public string Dump()
    {
        StringBuilder val = new StringBuilder();
        val.Append("graph");
        val.Append("\n");
        val.Append("[");
        val.Append("\n");
        foreach (Node node in nodes)
        {
            _ToNode(node, val);
        }

        foreach (Node node2 in nodes)
        {
            _ToEdge(node2, val);
        }

        val.Append("]");
        val.Append("\n");
        return val.ToString();
    }

    private static int Id(object o)
    {
        // Ids are identity hash codes, so two distinct nodes can in rare cases share an id.
        return RuntimeHelpers.GetHashCode(o);
    }

    private void _ToNode(Node node, StringBuilder sb)
    {
        sb.Append("node");
        sb.Append("\n");
        sb.Append("[");
        sb.Append("\n");
        sb.Append("id \"");
        sb.Append(Id(node));
        sb.Append("\"");
        sb.Append("\n");
        sb.Append("label \"");
        sb.Append(node.Score);
        sb.Append("\"");
        sb.Append("\n");
        sb.Append("]");
        sb.Append("\n");
    }

    private void _ToEdge(Node node, StringBuilder sb)
    {
        // A node without a stored parent takes its source from the top of parentStack and pops
        // that entry. When the stack is empty, such a node gets no edge.
        if (node.Parent == null && parentStack.Count == 0)
        {
            return;
        }

        int src;
        if (node.Parent == null)
        {
            src = Id(parentStack[parentStack.Count - 1]);
            parentStack.RemoveAt(parentStack.Count - 1);
        }
        else
        {
            src = Id(node.Parent);
        }

        sb.Append("edge");
        sb.Append("\n");
        sb.Append("[");
        sb.Append("\n");
        sb.Append("source \"" + src);
        sb.Append("\"");
        sb.Append("\n");
        sb.Append("target \"" + Id(node));
        sb.Append("\"");
        sb.Append("\n");
        sb.Append("label \"");
        // Every node that gets an edge needs at least one entry in Edges; only the first entry is
        // labelled.
        sb.Append(ToEdgeString(node.Edges[0]));
        sb.Append("\"");
        sb.Append("\n");
        sb.Append("]");
        sb.Append("\n");
    }

    private string ToEdgeString(BattleAction ba)
    {
        if (ba is ActivateAbility ability)
        {
            // Ability edges show the unit's card name and first target; any other action shows NA.
            return ability.Unit.Card.Type.Name + "=>" + ability.Data.Pos1();
        }
        return "NA";
    }
}
