namespace CallersBane.Gameplay
{
    /// <summary>
    /// Ward: the opponent's spells, enchantments and abilities cannot select this unit.
    /// </summary>
    public class WardUnit : NotSelectableByOpponent
    {
    }
}
