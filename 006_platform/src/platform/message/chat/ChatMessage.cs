using System;
using System.Text.RegularExpressions;
using platform.cli;
using platform.service;
using platform.service.chat;
using platform.service.moderator;

namespace platform.message.chat {
	/// <summary>
	/// Base for every chat message. It caps and escapes the text, routes slash commands to the CLI
	/// and applies mutes before a subclass delivers the message.
	/// </summary>
	public abstract class ChatMessage : ReceivableMessage {
		public const int MESSAGE_LENGTH_CAP = 512;

		protected internal string from;

		public string text;

		private string censoredText;

		public sealed override Message Handle() {
			// Messages built on the server already carry a sender name, so only messages from
			// clients fall back to the sender's profile name.
			if (from == null) from = sender.name;
			if (text == null) return Fail("Text argument not set in chat message.");

			//Cap message length
			if (text.Length > MESSAGE_LENGTH_CAP) text = text.Substring(0, MESSAGE_LENGTH_CAP);
			//Escape tags so the client can't render them
			text = TagPattern.Replace(text, "[$1]");

			//Handle CLI message
			if (IsCliMessage(text)) {
				// A slash command never reaches other players, even when the sender is muted. Its
				// response is the reply, so it is written after the command's changes are committed.
				return Cli.Handle(sender, text);
			}

			//Check if the user is muted
			var ms = ModeratorService.UpdateMute(sender);
			// A positive value means a mute is still running, and the text is dropped with a
			// notice sent only to the sender.
			if (ms > 0) {
				MessageCenter.Post(new CliResponse(false, ModeratorService.MuteMessage(ms)), sender);
				return null;
			}

			// The censored copy is kept only when it differs from the text, so null means nothing
			// needed censoring.
			if (censoredText == null) {
				censoredText = ChatService.Censor(text);
				if (censoredText.Equals(text)) censoredText = null;
			}

			return HandleChatMessage();
		}

		public abstract Message HandleChatMessage();

		public ChatMessage() {}
		
		public ChatMessage(string from, string text) {
			this.from = from;
			this.text = text;
			censoredText = ChatService.Censor(text);
			if (censoredText.Equals(text)) censoredText = null;
		}
		
		private bool IsCliMessage(string text) {
			return text.StartsWith("/", StringComparison.Ordinal);
		}

		private static readonly Regex TagPattern = new Regex("<([^\n\r\u0085\u2028\u2029]*?)>", RegexOptions.CultureInvariant);
	}
}
