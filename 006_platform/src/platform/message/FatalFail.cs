/*
 * Fail subtype with the same two constructors, marked as fatal by its type alone.
 */
namespace platform.message
{
  public class FatalFail : Fail
  {
    public FatalFail(Message failedOp, string info) : base(failedOp, info)
    {
    }

    public FatalFail(string info) : base(info)
    {
    }
  }
}
