/*
 * Delivers an in-game chat line to the game's players, and also to spectators and the game log
 * when the game allows spectate chat. In multiplayer games, it checks the text for greetings that
 * unlock the GLHF and GG achievements. It returns null, so the sender gets no separate reply.
 */
using System;
using System.Collections.Generic;
using battle;
using CallersBane.Gameplay;
using platform.service;
using platform.service.achievement;
using platform.service.spectate;

namespace platform.message.chat {
	public class GameChatMessage : ChatMessage {
		public GameChatMessage() {}

		public GameChatMessage(string from, string text) {
			this.from = from;
			this.text = text;
		}

		public override Message HandleChatMessage() {
			var game = GameRegistry.GameFor(sender);
			if (game == null) return Fail("Trying to send a chat message to a missing game.");

			// Players receive the line even when spectators can't see chat.
			MessageCenter.Post(this, game.Profiles());
			if (game.GetSpectatePermission().IsChatAllowed()) {
				var ce = new List<Effect>{ new ChatEffect(from, text, this) };
				SpectateService.Post(game, ce);
				global::battle.util.GameLog.WriteChatMessage(game, this);
			}
			if (game.GetGameType().IsMultiplayer()) {
				string lower;
				// A greeting in the first two turns of a live multiplayer game earns GLHF. Only
				// the winning player can earn GG, and only after the game is over.
				if (game.GetTurn() <= 2 && !game.IsGameOver()) {
					// Matching is by lowercase prefix, so "GLHF all" counts but a greeting placed
					// later in the text doesn't.
					lower = java.lang.JString.ToLowerCase(text);
					// Example: "Good luck, have fun!" lowercases to a listed prefix and unlocks
					// GLHF.
					if (lower.StartsWith("glhf", StringComparison.Ordinal) || lower.StartsWith("gl hf", StringComparison.Ordinal) || lower.StartsWith("gl, hf", StringComparison.Ordinal) ||
							lower.StartsWith("gl & hf", StringComparison.Ordinal) || lower.StartsWith("good luck, have fun", StringComparison.Ordinal) || lower.StartsWith("good luck have fun", StringComparison.Ordinal)) {
							Achievements.GLHF.Unlock(sender);
					}
				} else if (game.IsGameOver() && sender.Equals(game.Winner().profile)) {
					lower = java.lang.JString.ToLowerCase(text);
					if (lower.StartsWith("gg", StringComparison.Ordinal) || lower.StartsWith("g g", StringComparison.Ordinal) || lower.StartsWith("good game", StringComparison.Ordinal)) {
						Achievements.GG.Unlock(sender);
					}
				}
			}

			return null;
		}
	}
}
