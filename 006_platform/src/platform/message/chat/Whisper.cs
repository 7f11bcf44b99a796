/*
 * Sends private messages between profiles. A whisper is delivered live when
 * ServerProfile.FindForWhisper finds the target, and it is saved as a WhisperEntity otherwise.
 * DoWhisper serves system and profile whispers started by server code, returning a status text, or
 * null after live delivery. A received Whisper relays itself to the target's server and echoes
 * back to the sender. WhisperStored posts a saved whisper to its recipient.
 */
using System;
using platform.model.entity;
using platform.model.entity.chat;
using platform.service;
using platform.service.chat;
using platform.service.friend;
using platform.service.relay;

namespace platform.message.chat {
	using Server = platform.model.entity.Server;
	public class Whisper : ChatMessage {
		private string toProfileName;

		public static string SystemWhisper(string toProfileName, string message) {
			return DoWhisper(null, toProfileName, message);
		}

		public static string DoWhisper(Profile from, string toProfileName, string message) {
			if (ServerProfile.FindForWhisper(toProfileName) != null) { //Online
				if (from == null) {
					//system whisper
					var to = Profile.FindByNameIgnoreCase(toProfileName);
					// System whispers skip the block and relay steps, go straight to the recipient
					// and show System as the sender.
					MessageCenter.Post(new Whisper(to.name, message, "System"), to);
				} else {
					var whisper = new Whisper(toProfileName, message, from.name);
					whisper.Init();
					MessageCenter.Receive(whisper);
				}
				return null;
			}
			
			//Offline
			var toProfile = Profile.FindByNameIgnoreCase(toProfileName);
			if (toProfile == null) return "Could not find the user '" + toProfileName + "'.";
			
			new WhisperEntity(from, toProfile, message).Save();
			return "The user is offline, your message will be delivered when '" + toProfile.name + "' logs in.";
		}

		public static void WhisperStored(string fromName, Profile to, string text) {
			MessageCenter.Post(new Whisper(to.name, text, fromName), to);
		}

		public Whisper() {}

		/// <summary>
		/// The base constructor sets from and text and precomputes the censored text.
		/// </summary>
		public Whisper(string toName, string text, string fromName) : base(fromName, text) {
			toProfileName = toName;
		}

		public override Message HandleChatMessage() {
			if (toProfileName == null) throw new ArgumentException("The argument toProfileName is missing.");
			if (text == null) throw new ArgumentException("The argument text is missing.");
			if (toProfileName.Length == 0) throw new ArgumentException("The argument toProfileName is an empty string.");
			if (text.Length == 0) throw new ArgumentException("The argument text is an empty string.");

			var targetServerProfile = ServerProfile.FindForWhisper(toProfileName);
			if (targetServerProfile == null) {//Is the user online, and was the whisper not shadowbanned?
				var toProfile = Profile.FindByNameIgnoreCase(toProfileName);
				if (toProfile == null) return new CliResponse(false, "Could not find the user '" + toProfileName + "'.");
				new WhisperEntity(sender, toProfile, text).Save();
				// The reply's success flag is false even though the message was stored for later
				// delivery.
				return new CliResponse(false, "The user is offline, your message will be delivered when '" + toProfileName + "' logs in.");
			}

			// The target's server id comes from its ServerProfile; a server that can't be found is
			// an error.
			var server = Server.Find(targetServerProfile.ServerId());
			if (server == null) throw new InvalidOperationException("Could not find the server for a whisper, server id: " + targetServerProfile.ServerId());
			var toProfile2 = Profile.FindByName(targetServerProfile.ProfileName());
			// Whispering oneself, or being blocked by the target, skips the relay, but the sender
			// still gets the echo.
			if (!sender.Equals(toProfile2) && !FriendService.HasBlocked(toProfile2, sender)) RelayService.Post(server, this, toProfile2.Id());
			//else: Shadowbanned
			return this;
		}
	}
}
