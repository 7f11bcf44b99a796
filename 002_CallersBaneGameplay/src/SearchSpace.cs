/*
 * Describes what a breadth-first search may try: a set of action kinds, plus a per-depth branching
 * array whose length sets the search depth. With {10,2,1}, for example, ten children are kept
 * after the first expansion, two after the second and one after the third. The presets are static
 * and shared by everyone who uses them.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay;

public class SearchSpace
{
    public enum Space
    {
        Sacrifice = 0,
        PlayCard = 1,
        Ability = 2,
        Move = 3
    }

    public static readonly SearchSpace playSpace = new SearchSpace(new int[3]
    {
        15,
        2,
        1
    }, Space.PlayCard);

    public static readonly SearchSpace moveSpace = new SearchSpace(new int[3]
    {
        10,
        2,
        1
    }, Space.Move);

    public static readonly SearchSpace abilitySpace = new SearchSpace(new int[3]
    {
        15,
        2,
        1
    }, Space.Ability);

    public static readonly SearchSpace movePlayAbilitySpace = new SearchSpace(new int[3]
    {
        10,
        2,
        1
    }, Space.PlayCard, Space.Move, Space.Ability);

    public static readonly SearchSpace movePlayAbilitySpaceDev = new SearchSpace(new int[3]
    {
        10,
        2,
        1
    }, Space.PlayCard, Space.Move, Space.Ability);

    public static readonly SearchSpace playAbilitySpace = new SearchSpace(new int[3]
    {
        10,
        2,
        1
    }, Space.PlayCard, Space.Ability);

    public static readonly SearchSpace sacrificeSpace = new SearchSpace(new int[2]
    {
        15,
        2
    }, Space.Sacrifice);

    public static readonly SearchSpace movePredictSpace = new SearchSpace(new int[2]
    {
        10,
        2
    }, Space.Move);

    public static readonly SearchSpace playSacSpace = new SearchSpace(new int[2]
    {
        15,
        2
    }, Space.PlayCard, Space.Sacrifice);

    public static readonly SearchSpace playSacMoveSpace = new SearchSpace(new int[2]
    {
        15,
        2
    }, Space.PlayCard, Space.Sacrifice, Space.Move);

    private readonly HashSet<Space> spaces = [];
    private readonly int[] branching;

    /// <summary>
    /// The array is stored as given, and GetBranching() returns that same array, so changing it
    /// alters the preset for every search that uses it.
    /// </summary>
    public SearchSpace(int[] branching, params Space[] spaces)
    {
        this.branching = branching;
        foreach (Space s in spaces)
        {
            // Duplicate kinds collapse into one entry in the set.
            this.spaces.Add(s);
        }
    }

    public int GetBranching(int depth)
    {
        // Depth must be below GetMaxDepth; SearchAiBFS only asks for depths from 0 to length minus
        // one.
        return branching[depth];
    }

    public int[] GetBranching()
    {
        return branching;
    }

    public int GetMaxDepth()
    {
        return branching.Length;
    }

    public HashSet<Space> GetSpaces()
    {
        return spaces;
    }

    public bool Contains(Space space)
    {
        return spaces.Contains(space);
    }
}
