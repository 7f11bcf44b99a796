/*
 * Reply text for a command or whisper; success is marked NonSerialized.
 */
using System;

namespace platform.message.chat {
	public class CliResponse : Message {
		[NonSerialized]
		public readonly bool success;
		internal string text;

		public CliResponse(bool success, string text) {
			this.success = success;
			this.text = text;
		}
	}
}
