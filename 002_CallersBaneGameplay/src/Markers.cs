namespace CallersBane.Gameplay
{
    /// <summary>
    /// Base of the extra facts a modifier rule is given with the value it modifies.
    /// </summary>
    public abstract class ModifierAttributes
    {
    }

    /// <summary>
    /// The root of every setup of a game's setup script.
    /// </summary>
    public interface Setup
    {
    }

    /// <summary>
    /// A modifier rule applied after the others of its type.
    /// </summary>
    public interface ILateEvaluation
    {
    }

    /// <summary>
    /// A modifier rule applied before the others of its type.
    /// </summary>
    public interface IEarlyEvaluation
    {
    }

    /// <summary>
    /// Marks a modifier that makes its unit count as cursed.
    /// </summary>
    public interface CurseModifierMarker
    {
    }

    /// <summary>
    /// Marks an enchantment that poisons its unit; a heal removes it.
    /// </summary>
    public interface IPoisonEnchantment
    {
    }

    /// <summary>
    /// Marks an attack rule that hits from a distance.
    /// </summary>
    public interface IDistanceAttackRule
    {
    }

    /// <summary>
    /// Shared helpers of the rule files.
    /// </summary>
    public static class Util
    {
    }
}
