namespace CallersBane.Gameplay
{
  /// <summary>
  /// Increase countdown on this unit when it moves.
  /// </summary>
  public class IncCountdownOnMove : IncCountdownOnMoves
  {
    public override bool IsTrigger(MoveUnit e)
    {
      // Restricts the shared creature rule to moves of this unit only.
      return base.IsTrigger(e) && e.Unit.Equals(Unit());
    }
  }
}
