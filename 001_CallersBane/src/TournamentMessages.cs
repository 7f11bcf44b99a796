/*
 * Message types for tournaments, each a LobbyMessage with a parameterless constructor and, where
 * it carries data, one that sets its fields. Check-in sends a single deck string with a sideboard
 * array, while sideboarding sends both deck and sideboard as string arrays. The necklace message
 * carries only a hidden flag. TournamentInfoMessage is the only one marked server-to-client, and
 * it carries the TournamentState.
 */
using System;
using CallersBane.Client.Expansion.Tournament;

/// <summary>
/// Tournament traffic, both ways; the state of the tournament comes back as one message.
/// </summary>

public class TournamentSignUpMessage : LobbyMessage {
    public TournamentSignUpMessage() {
    }
}

public class TournamentWithdrawMessage : LobbyMessage {
    public TournamentWithdrawMessage() {
    }
}

public class TournamentNecklaceMessage : LobbyMessage {
    public bool hidden;
    public TournamentNecklaceMessage() {
    }
    public TournamentNecklaceMessage(bool hidden) {
        this.hidden = hidden;
    }
}

public class TournamentCheckInMessage : LobbyMessage {
    public String deck;
    /// <summary>
    /// Sideboard entries are sent as strings next to the single deck string.
    /// </summary>
    public String[] sideboard;
    public TournamentCheckInMessage() {
    }
    public TournamentCheckInMessage(String deck, String[] sideboard) {
        this.deck = deck;
        this.sideboard = sideboard;
    }
}

public class TournamentSideboardMessage : LobbyMessage {
    /// <summary>
    /// Unlike check-in, the deck here is an array of strings.
    /// </summary>
    public String[] deck;
    public String[] sideboard;
    public TournamentSideboardMessage() {
    }
    public TournamentSideboardMessage(String[] deck, String[] sideboard) {
        this.deck = deck;
        this.sideboard = sideboard;
    }
}

public class TournamentInfoMessage : LobbyMessage {
    [ServerToClient]
    public TournamentState tournament;
    public TournamentInfoMessage() {
    }
}

public class TournamentReadyMessage : LobbyMessage {
    public TournamentReadyMessage() {
    }
}
