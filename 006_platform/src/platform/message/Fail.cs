/*
 * Failure reply carrying a text explanation and, when built from a request, that request's runtime
 * class name.
 */
namespace platform.message
{
  public class Fail : Message
  {
    public Fail(Message failedOp, string info)
    {
      this.op = failedOp.GetType().Name;
      this.info = info;
    }

    public Fail(string info)
    {
      this.info = info;
    }

    public string op;
    public string info;
  }
}
