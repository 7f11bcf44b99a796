/*
 * A chat effect holding a sender and text, serialized under a single "message" key as either a
 * caller-supplied object or a from/text dictionary.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public sealed class ChatEffect : Effect
	{
		public readonly string From;
		public readonly string Text;
		private readonly object message;

		public ChatEffect(string from, string text)
		{
			this.From = from;
			this.Text = text;
		}

		public ChatEffect(string from, string text, object message) : this(from, text)
		{
			this.message = message;
		}

		protected override void Fields(Dictionary<string, object> o)
		{
			o["message"] = message ?? new Dictionary<string, object> { { "from", From }, { "text", Text } };
		}
	}
}
