/*
 * Allows a fixed number of uses. Use consumes one and returns false when none are left, Reset
 * restores the starting count, and Once gives a single use.
 */
namespace CallersBane.Gameplay {

public sealed class UseCounter
{
    private readonly int maxUsages;
    private int usesLeft;

    public UseCounter(int count)
    {
        maxUsages = count;
        usesLeft = count;
    }

    public bool Use()
    {
        if (usesLeft == 0)
            return false;

        usesLeft--;
        return true;
    }

    public bool CanUse()
    {
        return usesLeft > 0;
    }

    public void Reset()
    {
        usesLeft = maxUsages;
    }

    public static UseCounter Once()
    {
        return new UseCounter(1);
    }
}
}
