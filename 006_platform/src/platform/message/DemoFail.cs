/*
 * Fail reply telling the user a feature requires the full game.
 */
namespace platform.message
{
  public class DemoFail : Fail
  {
    public DemoFail(Message failedOp) : base(failedOp, "You need to purchase the full game to use this feature.")
    {
    }
  }
}
