/*
 * Holds one content error or warning with its source, and formats it, for an error from source a
 * with message b, as "error: a: b".
 */
namespace CallersBane.Gameplay
{
	public sealed class ContentProblem
	{
		public readonly string Source;
		public readonly bool IsError;
		public readonly string Message;

		public ContentProblem(string source, bool isError, string message)
		{
			this.Source = source;
			this.IsError = isError;
			this.Message = message;
		}

		public override string ToString()
		{
			return (IsError ? "error: " : "warning: ") + Source + ": " + Message;
		}
	}
}
